/*
 * Builds the timer settings panel, draws three animated backdrop scenes, and writes the built-in
 * sound files as WAV data generated in code. Every control in TimerOptions writes straight into
 * the shared Settings object and then calls Save, which persists the settings and re-applies them
 * to a running timer. TimerScenes.Create turns a theme name into a scaled, non-interactive canvas.
 * AudioAssets.Ensure writes any built-in sound that is not yet on disk before the alarm preview
 * plays.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace ClassroomCompanion
{
public class TimerOptions : StackPanel
{
 /// <summary>
 /// The preview player lives as long as the panel, so each new preview replaces the previous one,
 /// and it is closed when the panel unloads.
 /// </summary>
 CompanionApp app; MediaPlayer preview=new MediaPlayer(); TextBlock backgroundName,musicName,alarmName; ComboBox music,alarm;
 string T(string k){return app.T(k);}
 public TimerOptions(CompanionApp a)
 {
  app=a;Settings p=a.Config;
  var mode=Ui.Combo(new[]{T("Corner"),T("Popup"),T("Fullscreen")},Array.IndexOf(new[]{"Corner","Popup","Fullscreen"},p.TimerView));
  Children.Add(Ui.Text(T("DisplayMode"),13,Ui.Muted));Children.Add(mode);
  var theme=Ui.Combo(new[]{T("ThemeOcean"),T("ThemeForest"),T("ThemeNight")},Array.IndexOf(new[]{"Ocean","Forest","Night"},p.TimerTheme));
  Children.Add(theme);
  // Picking a theme clears any custom background, so the built-in scene for the new theme shows.
  theme.SelectionChanged+=(s,e)=>{p.TimerTheme=new[]{"Ocean","Forest","Night"}[theme.SelectedIndex];p.TimerBackground="";RefreshNames();Save();};
  mode.SelectionChanged+=(s,e)=>{p.TimerView=new[]{"Corner","Popup","Fullscreen"}[mode.SelectedIndex];Save();};
  var mute=Ui.Check(T("Mute"),p.TimerMute);mute.Click+=(s,e)=>{p.TimerMute=mute.IsChecked==true;Save();};Children.Add(mute);
  Children.Add(Ui.Text(T("BackgroundVideo"),18,null));
  backgroundName=Ui.Text("",12,Ui.Muted);Children.Add(backgroundName);
  Children.Add(Ui.Row(Ui.Button(T("ChooseBackground"),()=>{string file=Ui.Open("Background|*.png;*.jpg;*.jpeg;*.bmp;*.mp4;*.wmv;*.avi");if(file==null)return;p.TimerBackground=app.CopyAsset(file);RefreshNames();Save();},false),
   Ui.Button(T("ClearMedia"),()=>{p.TimerBackground="";RefreshNames();Save();},false)));
  var sound=Ui.Check(T("VideoSound"),p.TimerVideoSound);sound.Click+=(s,e)=>{p.TimerVideoSound=sound.IsChecked==true;Save();};
  Children.Add(sound);Children.Add(Volume("VideoVolume",p.TimerVideoVolume,v=>p.TimerVideoVolume=v));
  Children.Add(Ui.Text(T("BackgroundMusic"),18,null));
  music=Ui.Combo(new[]{T("SoftMusic"),T("None"),T("CustomMusic")},p.TimerMusic=="Builtin"?0:p.TimerMusic=="None"?1:2);
  musicName=Ui.Text("",12,Ui.Muted);Children.Add(music);Children.Add(musicName);
  // Choosing "custom" while the setting is still Builtin or None opens the file dialog. If a
  // custom path is already stored, the setting is kept as it is and only refreshed and saved.
  music.SelectionChanged+=(s,e)=>{if(music.SelectedIndex==0)p.TimerMusic="Builtin";else if(music.SelectedIndex==1)p.TimerMusic="None";else if(p.TimerMusic=="Builtin"||p.TimerMusic=="None"){ChooseMusic();return;}RefreshNames();Save();};
  Children.Add(Ui.Button(T("ChooseMusic"),ChooseMusic,false));
  Children.Add(Volume("MusicVolume",p.TimerMusicVolume,v=>p.TimerMusicVolume=v));
  Children.Add(Ui.Text(T("EndAlarm"),18,null));
  alarm=Ui.Combo(new[]{T("SoftBell"),T("ChimeAlarm"),T("PulseAlarm"),T("None"),T("CustomAlarm")},Array.IndexOf(new[]{"Bell","Chime","Pulse","None","Custom"},p.TimerAlarm));
  alarmName=Ui.Text("",12,Ui.Muted);Children.Add(alarm);Children.Add(alarmName);
  alarm.SelectionChanged+=(s,e)=>{p.TimerAlarm=new[]{"Bell","Chime","Pulse","None","Custom"}[alarm.SelectedIndex];RefreshNames();Save();};
  // Setting SelectedIndex to 4 fires the alarm handler, which writes "Custom" again and saves. The
  // stored path is set first, so the label shows the new file.
  Children.Add(Ui.Row(Ui.Button(T("ChooseAlarm"),()=>{string file=Ui.Open("Audio|*.wav;*.mp3;*.wma;*.m4a");if(file==null)return;p.TimerCustomAlarm=app.CopyAsset(file);p.TimerAlarm="Custom";alarm.SelectedIndex=4;RefreshNames();Save();},false),
   Ui.Button(T("PreviewAlarm"),Preview,false)));
  Children.Add(Volume("AlarmVolume",p.TimerAlarmVolume,v=>p.TimerAlarmVolume=v));
  RefreshNames();
  Unloaded+=(s,e)=>preview.Close();
 }
 /// <summary>
 /// The slider snaps to steps of 0.05 between 0 and 1. Each change is stored through the setter and
 /// saved at once.
 /// </summary>
 UIElement Volume(string title,double value,Action<double> set)
 {var panel=new StackPanel();panel.Children.Add(Ui.Text(T(title),12,Ui.Muted));var slider=new Slider{Minimum=0,Maximum=1,Value=value,TickFrequency=.05,IsSnapToTickEnabled=true,Margin=new Thickness(4,6,4,14)};slider.ValueChanged+=(s,e)=>{set(slider.Value);Save();};panel.Children.Add(slider);return panel;}
 /// <summary>
 /// Every change goes through here: the settings are persisted first, and then a running timer, if
 /// there is one, picks up the new values.
 /// </summary>
 void Save(){app.Save();if(app.Timer!=null)app.Timer.ApplyPreferences();}
 /// <summary>
 /// When the dialog is cancelled, the combo is set back to match the stored value. That fires the
 /// selection handler, which leaves Builtin or None as it was. On success, the copied file name is
 /// stored before the index changes.
 /// </summary>
 void ChooseMusic(){string file=Ui.Open("Audio|*.wav;*.mp3;*.wma;*.m4a");if(file==null){music.SelectedIndex=app.Config.TimerMusic=="Builtin"?0:app.Config.TimerMusic=="None"?1:2;return;}app.Config.TimerMusic=app.CopyAsset(file);music.SelectedIndex=2;RefreshNames();Save();}
 /// <summary>
 /// The null checks let this run even if a handler fires before all three labels have been created.
 /// </summary>
 void RefreshNames()
 {if(backgroundName!=null)backgroundName.Text=app.Config.TimerBackground==""?T("BuiltInScene"):app.Config.TimerBackground;
  if(musicName!=null)musicName.Text=app.Config.TimerMusic=="Builtin"?T("SoftMusic"):app.Config.TimerMusic=="None"?T("None"):app.Config.TimerMusic;
  if(alarmName!=null)alarmName.Text=app.Config.TimerAlarm=="Custom"?app.Config.TimerCustomAlarm:"";}
 /// <summary>
 /// The built-in WAV files are written first if any are missing, so the built-in alarms can always
 /// be found.
 /// </summary>
 void Preview()
 {AudioAssets.Ensure(app.Assets);Settings p=app.Config;
  string name=p.TimerAlarm=="Custom"?p.TimerCustomAlarm:(p.TimerAlarm=="Bell"?"builtin-bell.wav":p.TimerAlarm=="Chime"?"builtin-chime.wav":p.TimerAlarm=="Pulse"?"builtin-pulse.wav":"");
  // Any earlier preview is stopped and closed, even for "None". If the chosen file is gone, a
  // localized error is thrown.
  preview.Stop();preview.Close();if(name=="")return;string path=System.IO.Path.Combine(app.Assets,name);if(!File.Exists(path))throw new Exception(T("MissingMedia"));preview.Open(new Uri(path));preview.Volume=p.TimerAlarmVolume;preview.IsMuted=p.TimerMute;preview.Play();}
}
public static class TimerScenes
{
 /// <summary>
 /// Scenes are drawn on a fixed 1200×720 canvas. UniformToFill scales it to cover the host and
 /// crops any overflow. Hit testing is off so the backdrop never takes clicks. Any name other than
 /// Forest or Night gives Ocean.
 /// </summary>
 public static FrameworkElement Create(string theme)
 {Canvas canvas=new Canvas{Width=1200,Height=720,ClipToBounds=true,Tag=theme};
  if(theme=="Forest")Forest(canvas);else if(theme=="Night")Night(canvas);else Ocean(canvas);
  return new Viewbox{Child=canvas,Stretch=Stretch.UniformToFill,Tag=theme,IsHitTestVisible=false};
 }
 static void Shape(Canvas c,UIElement element,double x,double y){Canvas.SetLeft(element,x);Canvas.SetTop(element,y);c.Children.Add(element);}
 static void Ocean(Canvas c)
 {c.Background=new LinearGradientBrush(Color.FromRgb(72,171,202),Color.FromRgb(6,37,81),90);
  Shape(c,new Ellipse{Width=150,Height=150,Fill=new SolidColorBrush(Color.FromArgb(160,255,229,169))},900,65);
  // Five wave bands are stacked 62 px apart, from y=420 to y=668. Lower bands are more opaque,
  // with alpha running from 100 to 196. Each band drifts from -55 to 65 px and back, over a period
  // that grows from 6 s to 14 s, so the bands fall out of step.
  for(int i=0;i<5;i++){var wave=new System.Windows.Shapes.Path{Data=Geometry.Parse("M-200,0 Q-50,-75 120,0 T440,0 T760,0 T1080,0 T1400,0 L1400,500 L-200,500 Z"),Fill=new SolidColorBrush(Color.FromArgb((byte)(100+i*24),(byte)(15+i*4),(byte)(88-i*9),(byte)(145-i*13)))};var move=new TranslateTransform();wave.RenderTransform=move;move.BeginAnimation(TranslateTransform.XProperty,new DoubleAnimation(-55,65,TimeSpan.FromSeconds(6+i*2)){AutoReverse=true,RepeatBehavior=RepeatBehavior.Forever});Shape(c,wave,-50,420+i*62);}
 }
 static void Forest(Canvas c)
 {c.Background=new LinearGradientBrush(Color.FromRgb(110,155,121),Color.FromRgb(11,46,45),90);
  Shape(c,new Ellipse{Width=180,Height=180,Fill=new SolidColorBrush(Color.FromArgb(90,244,244,191))},810,75);
  // A tree path is 340 units tall, so the Y scale height/340 makes it exactly height tall. Its top
  // is then placed at 720-height, which puts its base on the bottom edge. For example, layer 0 and
  // i=1 give a height of 260+79=339. Later layers are larger, darker and raised 15 px each.
  for(int layer=0;layer<3;layer++)for(int i=0;i<12;i++){double x=i*117+layer*32-60;double height=260+((i*79+layer*53)%180);var tree=new System.Windows.Shapes.Path{Data=Geometry.Parse("M0,0 L80,130 L55,130 L110,230 L78,230 L140,340 L-140,340 L-78,230 L-110,230 L-55,130 L-80,130 Z"),Fill=new SolidColorBrush(Color.FromRgb((byte)(38-layer*10),(byte)(92-layer*18),(byte)(73-layer*12))),RenderTransform=new ScaleTransform(.7+layer*.2,height/340)};Shape(c,tree,x,720-height-layer*15);}
  // The modular arithmetic spreads the fireflies across the canvas in a fixed pattern. Their blink
  // periods cycle through 2 to 5 s.
  for(int i=0;i<14;i++){var firefly=new Ellipse{Width=5,Height=5,Fill=Brushes.LightGoldenrodYellow};firefly.BeginAnimation(UIElement.OpacityProperty,new DoubleAnimation(.15,.8,TimeSpan.FromSeconds(2+i%4)){AutoReverse=true,RepeatBehavior=RepeatBehavior.Forever});Shape(c,firefly,(i*137)%1200,280+(i*83)%400);}
 }
 static void Night(Canvas c)
 {c.Background=new LinearGradientBrush(Color.FromRgb(16,19,56),Color.FromRgb(56,35,88),90);
  // Every fifth star is larger and twinkles. The others stay at half opacity. Positions repeat in
  // the same way on every run and stay above y=570.
  for(int i=0;i<100;i++){var star=new Ellipse{Width=i%5==0?4:2,Height=i%5==0?4:2,Fill=Brushes.White,Opacity=.5};if(i%5==0)star.BeginAnimation(UIElement.OpacityProperty,new DoubleAnimation(.2,.95,TimeSpan.FromSeconds(2+i%4)){AutoReverse=true,RepeatBehavior=RepeatBehavior.Forever});Shape(c,star,(i*137+47)%1200,(i*79+31)%570);}
  // A second disc, close to the sky colour, covers most of the first disc and leaves only a sliver
  // of it visible.
  Shape(c,new Ellipse{Width=126,Height=126,Fill=new SolidColorBrush(Color.FromRgb(232,232,213))},900,80);Shape(c,new Ellipse{Width=118,Height=118,Fill=new SolidColorBrush(Color.FromRgb(24,23,62))},934,59);
  Shape(c,new System.Windows.Shapes.Path{Data=Geometry.Parse("M0,620 L200,450 L380,600 L640,395 L870,600 L1040,470 L1200,590 L1200,720 L0,720 Z"),Fill=new SolidColorBrush(Color.FromRgb(19,25,53))},0,0);
 }
}
public static class AudioAssets
{
 public static void Ensure(string root)
 {Directory.CreateDirectory(root);string[] names={"soft","bell","chime","pulse","applause","buzzer"};foreach(string name in names){string file=System.IO.Path.Combine(root,"builtin-"+name+".wav");if(!File.Exists(file))Write(file,name);}}
 public static void Write(string path,string kind)
 {double seconds=kind=="buzzer"?.35:kind=="applause"?3.0:kind=="soft"?24:kind=="chime"?3.5:2.5;int frames=(int)(seconds*22050);
  using(var stream=File.Create(path))using(var writer=new BinaryWriter(stream))
  {writer.Write(Encoding.ASCII.GetBytes("RIFF"));writer.Write(36+frames*2);writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
   writer.Write(16);writer.Write((short)1);writer.Write((short)1);writer.Write(22050);writer.Write(44100);writer.Write((short)2);writer.Write((short)16);
   // The fixed seed makes the applause noise the same each time it is written.
   writer.Write(Encoding.ASCII.GetBytes("data"));writer.Write(frames*2);Random random=new Random(351);double previous=0;double[] notes={261.6256,329.6276,391.9954,493.8833,523.2511,391.9954,329.6276,293.6648};
   for(int i=0;i<frames;i++)
   {double t=(double)i/22050;double value=0;
    // The linear ramps remove clicks. The buzzer fades in over 1/80 s and fades out over its last
    // 1/30 s.
    if(kind=="buzzer"){value=.22*(Math.Sin(2*Math.PI*145*t)+.35*Math.Sin(2*Math.PI*290*t)+.2*Math.Sin(2*Math.PI*435*t));value*=Math.Min(1,t*80)*Math.Min(1,(seconds-t)*30);}
    else if(kind=="applause"){double noise=random.NextDouble()*2-1;double hiss=noise-previous;previous=noise;for(int clap=0;clap<42;clap++){double start=clap*.061+(clap%5)*.009;double dt=t-start;if(dt>=0&&dt<.2)value+=hiss*.19*Math.Exp(-dt*38)*(1-Math.Exp(-dt*1100));}value*=Math.Min(1,t*12)*Math.Min(1,(seconds-t)*3);}
    else if(kind=="soft"){for(int n=0;n<notes.Length;n++){double dt=t-n*3;if(dt>=0)value+=.17*Math.Exp(-dt/3.2)*(1-Math.Exp(-dt*4))*(Math.Sin(2*Math.PI*notes[n]*dt)+.25*Math.Sin(2*Math.PI*notes[n]*2*dt));}value+=.025*Math.Sin(2*Math.PI*130.8128*t)+.018*Math.Sin(2*Math.PI*195.9977*t);value*=Math.Min(1,t/1.5)*Math.Min(1,(seconds-t)/2);}
    else {int count=kind=="chime"||kind=="pulse"?3:1;for(int n=0;n<count;n++){double dt=t-n*.55;if(dt<0)continue;double freq=kind=="pulse"?660:(kind=="chime"?notes[n+2]*2:784);double decay=kind=="pulse"?10:2.4;value+=.35*Math.Exp(-dt*decay)*(1-Math.Exp(-dt*120))*(Math.Sin(2*Math.PI*freq*dt)+.2*Math.Sin(2*Math.PI*freq*2.76*dt));}value*=Math.Min(1,(seconds-t)*10);}
    // Values are clamped to ±0.9 before being scaled to 16-bit, so overlapping notes cannot wrap
    // around.
    writer.Write((short)(Math.Max(-.9,Math.Min(.9,value))*32767));
   }
  }
 }
}
}
