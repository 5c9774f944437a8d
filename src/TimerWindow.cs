/*
 * A WPF countdown window that stacks a themed scene, an optional looping image or video background
 * and a dimming overlay beneath a large clock and status line. A 150 ms dispatcher timer calls
 * Update, which recomputes the time left from a UTC deadline while running. When the time reaches
 * zero, Update pauses media, plays the alarm unless muted and asks the app to schedule a dismiss.
 * Set and Toggle change the running state and keep video and music in step with it.
 * ApplyPreferences pushes the app's config onto the scene, volumes, background, music and window
 * size.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ClassroomCompanion {
 /// <summary>
 /// Times are in seconds; the default of 300 matches the initial "05:00" text, and deadline is only
 /// meaningful while running. loadedMusic and loadedBackground hold the asset ids now loaded so
 /// unchanged choices skip reloading.
 /// </summary>
 public class TimerWindow : Window { CompanionApp app; DispatcherTimer tick; TextBlock clock, status; DateTime deadline; double remaining=300, initial=300; bool running, finished; CheckBox mute; Grid stage, scene; MediaElement media; MediaPlayer musicPlayer=new MediaPlayer(), alarmPlayer=new MediaPlayer(); string loadedMusic="", loadedBackground=""; public string ActiveTheme="";
 public TimerWindow(CompanionApp a){app=a;Title=a.T("Timer");Width=720;Height=590;Background=Ui.Ink;ShowActivated=false;AudioAssets.Ensure(a.Assets);mute=new CheckBox{IsChecked=a.Config.TimerMute};
  stage=new Grid{ClipToBounds=true};scene=new Grid();stage.Children.Add(scene);
  media=new MediaElement{LoadedBehavior=MediaState.Manual,UnloadedBehavior=MediaState.Stop,Stretch=Stretch.UniformToFill,Visibility=Visibility.Collapsed,IsHitTestVisible=false};
  // The video loops by rewinding on end but only replays while the countdown runs, so a paused or
  // finished timer leaves it still.
  media.MediaEnded+=(s,e)=>{media.Position=TimeSpan.Zero;if(running)media.Play();};media.MediaFailed+=(s,e)=>{media.Visibility=Visibility.Collapsed;Warn(a.T("MediaFailed"));};stage.Children.Add(media);
  // Overlay of black at alpha 45 of 255 darkens any background behind the text.
  stage.Children.Add(new Border{Background=new SolidColorBrush(Color.FromArgb(45,0,0,0)),IsHitTestVisible=false});
  var panel=new StackPanel{VerticalAlignment=VerticalAlignment.Center,Margin=new Thickness(24)};
  clock=Ui.Text("05:00",110,Brushes.White);clock.TextAlignment=TextAlignment.Center;clock.FontFamily=new FontFamily("Segoe UI Light");panel.Children.Add(new Viewbox{Child=clock,MaxHeight=200,Stretch=Stretch.Uniform});
  status=Ui.Text(a.T("Ready"),20,Brushes.White);status.TextAlignment=TextAlignment.Center;panel.Children.Add(status);stage.Children.Add(panel);Content=stage;
  musicPlayer.MediaEnded+=(s,e)=>{musicPlayer.Position=TimeSpan.Zero;if(running)musicPlayer.Play();};musicPlayer.MediaFailed+=(s,e)=>Warn(a.T("MusicFailed"));alarmPlayer.MediaFailed+=(s,e)=>Warn(a.T("AlarmFailed"));
  // Hiding the window pauses it through PauseForDismiss, so a hidden timer does not keep counting
  // down.
  tick=new DispatcherTimer{Interval=TimeSpan.FromMilliseconds(150)};tick.Tick+=(s,e)=>Update();tick.Start();IsVisibleChanged+=(s,e)=>{if(!IsVisible)PauseForDismiss();};Closed+=(s,e)=>{tick.Stop();media.Stop();media.Source=null;musicPlayer.Close();alarmPlayer.Close();};ApplyPreferences();}
 public void PauseForDismiss(){if(running)Toggle();alarmPlayer.Stop();media.Pause();musicPlayer.Pause();}
 public bool Running{get{return running;}}public double Initial{get{return initial;}}
 void Warn(string message){Dispatcher.BeginInvoke((Action)delegate{Ui.Notice(message);});}
 /// <summary>
 /// Accepts 1 to 86400 seconds; anything else throws after the pending dismiss is already
 /// cancelled. For example, Set(90) shows "01:30", paused, with the alarm stopped.
 /// </summary>
 public void Set(double seconds){app.CancelDismiss(this);if(seconds<1||seconds>86400)throw new Exception(app.T("PositiveNumber"));initial=remaining=seconds;running=false;finished=false;media.Pause();musicPlayer.Pause();alarmPlayer.Stop();Update();}
 /// <summary>
 /// A finished timer restarts from initial; because Update already cleared running, it then falls
 /// into the start branch. Pausing freezes remaining from the deadline, and starting sets a new
 /// deadline of now plus remaining.
 /// </summary>
 public void Toggle(){app.CancelDismiss(this);if(finished){remaining=initial;finished=false;alarmPlayer.Stop();}if(running){remaining=Math.Max(0,(deadline-DateTime.UtcNow).TotalSeconds);running=false;media.Pause();musicPlayer.Pause();}else{deadline=DateTime.UtcNow.AddSeconds(remaining);running=true;if(media.Source!=null)media.Play();if(loadedMusic!="")musicPlayer.Play();}Update();}
 /// <summary>
 /// Ceiling keeps 0.2 s showing as 00:01, so 00:00 appears only at zero. From one hour the clock
 /// uses hours, minutes and seconds: 3725 s gives 01:02:05. The finish branch runs once because it
 /// clears running.
 /// </summary>
 void Update(){if(running){remaining=Math.Max(0,(deadline-DateTime.UtcNow).TotalSeconds);if(remaining<=0){running=false;finished=true;media.Pause();musicPlayer.Pause();if(mute.IsChecked!=true)PlayAlarm();app.ScheduleDismiss(this,app.Config.TimerHideSeconds);}}var span=TimeSpan.FromSeconds(Math.Ceiling(remaining));clock.Text=span.TotalHours>=1?((int)span.TotalHours).ToString("00")+":"+span.Minutes.ToString("00")+":"+span.Seconds.ToString("00"):((int)span.TotalMinutes).ToString("00")+":"+span.Seconds.ToString("00");status.Text=app.T(finished?"TimeUp":running?"Running":"Paused");}
 /// <summary>
 /// "Builtin" maps to builtin-soft.wav and "None" to no music; any other value is used as a file
 /// name. Views map to Corner 0, Fullscreen 2 and anything else 1.
 /// </summary>
 public void ApplyPreferences(){var s=app.Config;mute.IsChecked=s.TimerMute;scene.Children.Clear();scene.Children.Add(TimerScenes.Create(s.TimerTheme));ActiveTheme=s.TimerTheme;media.IsMuted=s.TimerMute||!s.TimerVideoSound;media.Volume=s.TimerVideoVolume;musicPlayer.IsMuted=s.TimerMute;musicPlayer.Volume=s.TimerMusicVolume;alarmPlayer.IsMuted=s.TimerMute;alarmPlayer.Volume=s.TimerAlarmVolume;ApplyBackground(s.TimerBackground);string m=s.TimerMusic=="Builtin"?"builtin-soft.wav":s.TimerMusic=="None"?"":s.TimerMusic;if(m!=loadedMusic){musicPlayer.Stop();musicPlayer.Close();loadedMusic="";string p=Asset(m);if(p!=""){musicPlayer.Open(new Uri(p));loadedMusic=m;if(running)musicPlayer.Play();}}Mode(s.TimerView=="Corner"?0:s.TimerView=="Fullscreen"?2:1);}
 /// <summary>
 /// Ids with any directory part are rejected, so only files directly in the assets folder load; a
 /// missing file warns and yields "".
 /// </summary>
 string Asset(string id){if(string.IsNullOrEmpty(id))return"";if(Path.GetFileName(id)!=id)throw new Exception("Invalid media path."); string p=Path.Combine(app.Assets,id);if(File.Exists(p))return p;Warn(app.T("MissingMedia"));return"";}
 /// <summary>
 /// Only an already loaded video returns early. An image replaces the theme scene and is read fully
 /// at load; other extensions go to the video element.
 /// </summary>
 void ApplyBackground(string asset){if(asset==loadedBackground&&media.Source!=null)return;loadedBackground=asset;media.Stop();media.Source=null;media.Visibility=Visibility.Collapsed;stage.Background=null;string p=Asset(asset);if(p=="")return;string ext=Path.GetExtension(p).ToLowerInvariant();if(new[]{".png",".jpg",".jpeg",".bmp"}.Contains(ext)){var image=new BitmapImage();image.BeginInit();image.UriSource=new Uri(p);image.CacheOption=BitmapCacheOption.OnLoad;image.EndInit();scene.Children.Clear();scene.Children.Add(new Image{Source=image,Stretch=Stretch.UniformToFill});return;}media.Source=new Uri(p);media.Visibility=Visibility.Visible;if(running)media.Play();}
 /// <summary>
 /// Clearing loadedBackground forces a reload even when the asset is unchanged.
 /// </summary>
 public void UseMedia(string asset){app.Config.TimerBackground=asset;loadedBackground="";ApplyPreferences();}
 /// <summary>
 /// Unrecognized alarm names fall back to the bell.
 /// </summary>
 public void PlayAlarm(){var s=app.Config;alarmPlayer.Stop();alarmPlayer.Close();if(s.TimerAlarm=="None")return;string a=s.TimerAlarm=="Custom"?s.TimerCustomAlarm:s.TimerAlarm=="Chime"?"builtin-chime.wav":s.TimerAlarm=="Pulse"?"builtin-pulse.wav":"builtin-bell.wav";string p=Asset(a);if(p!=""){alarmPlayer.Open(new Uri(p));alarmPlayer.Volume=s.TimerAlarmVolume;alarmPlayer.IsMuted=s.TimerMute;alarmPlayer.Play();}}
 /// <summary>
 /// The working area is in device pixels, so it is divided by the DPI scale. At 150%, a right edge
 /// of 2880 px gives Left = 1920 - 340 - 12 = 1568.
 /// </summary>
 public void Mode(int mode){WindowStyle=mode==2?WindowStyle.None:WindowStyle.SingleBorderWindow;if(mode==2){app.Place(this,true,true);return;}Width=mode==0?340:720;Height=mode==0?240:590;app.Place(this,true,false);if(mode==0){var s=app.Screen(true);var presentation=PresentationSource.FromVisual(this);double scale=presentation==null?1:presentation.CompositionTarget.TransformToDevice.M11;Left=s.WorkingArea.Right/scale-Width-12;Top=s.WorkingArea.Top/scale+12;}}
}}
