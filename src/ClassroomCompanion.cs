/*
 * Registers self-checks and holds the toolbar docking math, the picker history record, and picker
 * sound playback with its settings panel. Each suite receives a test(name, action) callback, and
 * each action signals failure by throwing. Domain suites build their own State or Repository in a
 * temporary folder and delete it afterwards. Native suites drive real WPF windows of a running
 * CompanionApp and change its shared Config and class data, so several of them put the settings
 * back when they finish. Docking turns window and screen rectangles into an edge name and a 0–1
 * offset, and PickerAudio reads app.Config afresh on every Play.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Linq;

namespace ClassroomCompanion { public static class V31Checks { static void Assert(bool value) { if (!value) throw new Exception("Assertion failed"); }
public static void Domain(Action<string,Action> test){
// The first pick is stored in PickerRounds before Save, so a new Repository on the same folder
// must restore the round's used set and draw a different id. Export followed by Preview then
// expects both picks (used.Count 2) and the dated history entry inside the backup.
test("Picker progress and dated history persist through restart and backup",()=>{var d=Path.Combine(Path.GetTempPath(),"cc31-"+Guid.NewGuid());try{var r=new Repository(d);var ids=new List<string>{"a","b","c"};var round=new PickRound();var first=round.Pick(ids,true);r.State.PickerRounds["classstudents"]=round;r.State.PickerHistory.Add(new PickerEntry{ClassId="class",Id=first,Name="Saved name",At=DateTime.Now.AddDays(-1)});r.Save();r=new Repository(d);var second=r.State.PickerRounds["classstudents"].Pick(ids,true);Assert(first!=second&&r.State.PickerHistory.Count==1);var b=Path.Combine(d,"backup.zip");r.Export(b);var p=r.Preview(b);Assert(p.PickerRounds["classstudents"].used.Count==2&&p.PickerHistory[0].Name=="Saved name");}finally{Directory.Delete(d,true);}});
}
public static void Native(CompanionApp app,Action<string,Action> test){
// Forty students in a 950×700 window inside a ScrollViewer. The Fit class button is found by its
// localized caption and clicked through a routed Click event. The grid height multiplied by
// PointCardScale must fit within the viewport less 200. The roster and window are restored in
// finally.
test("Fit class keeps a 40-student roster within the teacher viewport",()=>{var old=app.Current.Students;System.Windows.Window w=null;try{app.Current.Students=Enumerable.Range(1,40).Select(n=>new Student{Name="Student "+n}).ToList();var p=new PointsWorkspace(app);var sv=new System.Windows.Controls.ScrollViewer{Content=p};w=new System.Windows.Window{Width=950,Height=700,Content=sv};app.ShowTeacher(w);w.UpdateLayout();var fit=V2Checks.Descendants<System.Windows.Controls.Button>(p).First(b=>(string)b.Content==app.T("FitClass"));fit.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));w.UpdateLayout();var grid=V2Checks.Descendants<System.Windows.Controls.Primitives.UniformGrid>(p).First();Assert(grid.ActualHeight*app.Config.PointCardScale<=sv.ViewportHeight-200);}finally{app.Current.Students=old;w?.Close();}});
// There must be one rotated Viewbox label per non-absent student, and even the long name must stay
// 125 wide and at most 24 high.
test("Wheel labels use bounded radial layouts for long names",()=>{var old=app.Current.Students[0].Name;try{app.Current.Students[0].Name="Alexandra Catherine Montgomery-Wellington";var w=new PickerWindow(app);var names=V2Checks.Descendants<System.Windows.Controls.Viewbox>((System.Windows.DependencyObject)w.Content).Where(v=>v.Child is System.Windows.Controls.TextBlock).ToList();Assert(names.Count==app.Current.Students.Count(x=>!x.Absent));Assert(names.All(v=>v.Width==125&&v.Height<=24&&v.RenderTransform is System.Windows.Media.RotateTransform));w.Close();}finally{app.Current.Students[0].Name=old;}});
// Animation and groups are switched off so the flicker path runs. The history count is checked
// right after the second launch, so the winner is recorded when the first launch starts and a
// launch while Busy adds nothing. Polling allows up to 20×200 ms for the picker to finish.
test("Flicker reserves one winner and ignores duplicate launches",()=>{app.Config.PickerAnimated=false;app.Config.PickerGroups=false;var before=app.Repo.State.PickerHistory.Count;app.LaunchPicker();Wait(100);if(!app.Picker.Busy)throw new Exception("Picker did not become busy");app.LaunchPicker();if(app.Repo.State.PickerHistory.Count!=before+1)throw new Exception("Duplicate launch changed history count: "+(app.Repo.State.PickerHistory.Count-before));for(int i=0;i<20&&app.Picker.Busy;i++)Wait(200);if(app.Picker.Busy)throw new Exception("Flicker did not finish");app.Picker.Close();app.Config.PickerAnimated=true;});
// One student pick and one group pick are added and the student round is advanced. Clearing
// student history must keep the group entry and empty the student round's used set.
test("Clear picker history affects only selected class and mode",()=>{app.RecordPick(false,"test","Test",false);app.RecordPick(true,"group","Group",false);app.Round(false).Pick(new List<string>{"test"},true);app.ClearPickerHistory(false);Assert(!app.Repo.State.PickerHistory.Any(x=>x.ClassId==app.Current.Id&&!x.Group));Assert(app.Repo.State.PickerHistory.Any(x=>x.ClassId==app.Current.Id&&x.Group));Assert(app.Round(false).used.Count==0);});
}
/// <summary>
/// Runs a nested dispatcher loop until the timer ticks, so layout, timers and picker animations
/// keep working while the test waits on the UI thread. PushFrame has to be called on a thread with
/// a Dispatcher.
/// </summary>
public static void Wait(int milliseconds){ var frame=new System.Windows.Threading.DispatcherFrame();var timer=new System.Windows.Threading.DispatcherTimer{Interval=TimeSpan.FromMilliseconds(milliseconds)};timer.Tick+=(s,e)=>{timer.Stop();frame.Continue=false;};timer.Start();System.Windows.Threading.Dispatcher.PushFrame(frame); }
}}
namespace ClassroomCompanion {
/// <summary>
/// One entry per pick. ClassId plus Group decide which entries a history clear for a class and mode
/// removes, and At defaults to the moment the entry is created.
/// </summary>
public class PickerEntry { public string ClassId="", Id="", Name=""; public bool Group, Manual; public DateTime At=DateTime.Now; }
}
namespace ClassroomCompanion {
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Media;

public static class Docking {
 /// <summary>
 /// Measures how far each side of the window is from the matching side of the screen. Example with
 /// screen 0–1920×0–1080 and window (4,220,100,500): the distances are 4, 1816, 220 and 360, so the
 /// result is Left. For window (250,250,700,54) the smallest distance is 250, which is over 32, so
 /// the result is Floating.
 /// </summary>
 public static string Edge(Rect screen,Rect window){
  double[] d={Math.Abs(window.Left-screen.Left),Math.Abs(window.Right-screen.Right),Math.Abs(window.Top-screen.Top),Math.Abs(window.Bottom-screen.Bottom)};
  // A strict less-than means a tie keeps the earlier edge in the order Left, Right, Top, Bottom.
  int n=0;for(int i=1;i<4;i++)if(d[i]<d[n])n=i;
  if(d[n]>32)return "Floating";return new[]{"Left","Right","Top","Bottom"}[n];
 }
 /// <summary>
 /// Maps the window's leading side to a fraction of the free travel and clamps it to 0–1. Example
 /// with origin 0, length 1000 and size 100: a center of 500 gives (500−50)/900 = 0.5, a center of
 /// −30 clamps to 0, and 2000 clamps to 1. Max(1, …) keeps the divisor positive when the window is
 /// as long as the edge.
 /// </summary>
 public static double Position(double center,double origin,double length,double size){return Math.Max(0,Math.Min(1,((center-origin)-size/2)/Math.Max(1,length-size)));}
}

public sealed class PickerAudio:IDisposable {
 /// <summary>
 /// One MediaPlayer is reused for every play and released only by Dispose.
 /// </summary>
 MediaPlayer player=new MediaPlayer();CompanionApp app;
 public PickerAudio(CompanionApp a){app=a;}
 /// <summary>
 /// Any earlier sound is stopped and closed first, so repeated picks restart the clip instead of
 /// overlapping. "System" uses the Windows asterisk sound without opening a file. Other choices map
 /// to a file name inside app.Assets, either builtin-&lt;lowercase name&gt;.wav or the stored
 /// custom name. A name that is empty or contains a directory part is refused without playing
 /// anything. A missing file produces a notice, not an exception.
 /// </summary>
 public void Play(){player.Stop();player.Close();var s=app.Config;if(!s.PickerSound)return;if(s.PickerAudio=="System"){SystemSounds.Asterisk.Play();return;}AudioAssets.Ensure(app.Assets);string file=s.PickerAudio=="Custom"?s.PickerCustomAudio:"builtin-"+s.PickerAudio.ToLowerInvariant()+".wav";if(string.IsNullOrEmpty(file)||System.IO.Path.GetFileName(file)!=file)return;string p=System.IO.Path.Combine(app.Assets,file);if(!File.Exists(p)){Ui.Notice(app.T("MissingMedia"));return;}player.Open(new Uri(p));player.Volume=s.PickerVolume;player.Play();}
 /// <summary>
 /// Stops without closing, so the same player can be opened again by Play.
 /// </summary>
 public void Stop(){player.Stop();}
 /// <summary>
 /// Closes the player.
 /// </summary>
 public void Dispose(){player.Close();}
}
public class PickerAudioOptions:StackPanel {
 /// <summary>
 /// The values array and the localized labels line up by index, so SelectedIndex maps straight back
 /// to a setting string. An unknown stored value gives IndexOf −1. Every change is saved at once.
 /// Choosing a file copies it with CopyAsset, stores the returned name and selects Custom (index
 /// 4). Preview forces PickerSound on for one play and restores it in finally. The panel's own
 /// player is disposed when the panel unloads.
 /// </summary>
 public PickerAudioOptions(CompanionApp app){var s=app.Config;var sound=new PickerAudio(app);Children.Add(Ui.Text(app.T("PickerAudio"),14));var values=new[]{"Applause","Bell","Chime","System","Custom"};var choice=Ui.Combo(new[]{app.T("Applause"),app.T("SoftBell"),app.T("ChimeAlarm"),app.T("SystemSound"),app.T("CustomAlarm")},Array.IndexOf(values,s.PickerAudio));Children.Add(choice);var name=Ui.Text(s.PickerCustomAudio,12,Ui.Muted);Children.Add(name);choice.SelectionChanged+=(x,e)=>{s.PickerAudio=values[choice.SelectedIndex];app.Save();};Children.Add(Ui.Row(Ui.Button(app.T("ChoosePickerSound"),()=>{string p=Ui.Open("Audio|*.wav;*.mp3;*.wma;*.m4a");if(p==null)return;s.PickerCustomAudio=app.CopyAsset(p);name.Text=s.PickerCustomAudio;s.PickerAudio="Custom";choice.SelectedIndex=4;app.Save();}),Ui.Button(app.T("PreviewAlarm"),()=>{var was=s.PickerSound;s.PickerSound=true;try{sound.Play();}finally{s.PickerSound=was;}})));var volume=new Slider{Minimum=0,Maximum=1,Value=s.PickerVolume,Margin=new Thickness(4,8,4,12)};volume.ValueChanged+=(x,e)=>{s.PickerVolume=volume.Value;app.Save();};Children.Add(volume);Unloaded+=(x,e)=>sound.Dispose();}
}
}
namespace ClassroomCompanion {
using System.Windows;
public static class V35Checks {
public static void Domain(Action<string,Action> test){
// Rectangles near each screen side must map to that side, one 250 units from every side must
// float, and far-off centers must clamp to 0 and 1.
test("Edge snap detects all edges, floating release and clamps position",()=>{var screen=new Rect(0,0,1920,1080);if(Docking.Edge(screen,new Rect(4,220,100,500))!="Left"||Docking.Edge(screen,new Rect(1818,100,100,500))!="Right"||Docking.Edge(screen,new Rect(200,2,700,54))!="Top"||Docking.Edge(screen,new Rect(200,1023,700,54))!="Bottom"||Docking.Edge(screen,new Rect(250,250,700,54))!="Floating")throw new Exception("Wrong edge");if(Docking.Position(-30,0,1000,100)!=0||Docking.Position(2000,0,1000,100)!=1)throw new Exception("Position not clamped");});
}
public static void Native(CompanionApp app,Action<string,Action> test){
// The work area is divided by the DPI factor M11, or 1 with no presentation source, to turn device
// pixels into WPF units before the toolbar is moved one unit from the left edge. After snapping,
// the toolbar must be Left and taller than wide, and Recover(false) must keep the stored offset.
test("Toolbar snaps, rotates, remembers edge offset and can undock",()=>{var bar=app.Toolbar;app.Config.DockEdge="Floating";bar.Build();var area=app.Screen(false).WorkingArea;var source=PresentationSource.FromVisual(bar);double scale=source==null?1:source.CompositionTarget.TransformToDevice.M11;bar.Left=area.Left/scale+1;bar.Top=area.Top/scale+40;bar.SnapAfterDrag();
// A second drag near the top must give a wide toolbar. The toolbar is then returned to Floating.
if(app.Config.DockEdge!="Left"||bar.Height<bar.Width)throw new Exception("Side rotation failed");double position=app.Config.DockPosition;bar.Recover(false);if(app.Config.DockPosition!=position)throw new Exception("Offset lost");bar.Left=area.Left/scale+150;bar.Top=area.Top/scale+1;bar.SnapAfterDrag();if(app.Config.DockEdge!="Top"||bar.Width<bar.Height)throw new Exception("Top rotation failed");app.Config.DockEdge="Floating";bar.Build();bar.Recover(false);});
// A copy of a validated copy must still hold the custom sound name and the dock offset.
test("Picker sound choices and custom asset survive persistence",()=>{var s=Data.Copy(app.Repo.State);s.Settings.PickerAudio="Custom";s.Settings.PickerCustomAudio="my-applause.wav";s.Settings.PickerVolume=.4;s.Settings.DockPosition=.2;Data.Validate(s);var d=Data.Copy(s);if(d.Settings.PickerCustomAudio!="my-applause.wav"||d.Settings.DockPosition!=.2)throw new Exception("Preferences lost");});
}
}
}
namespace ClassroomCompanion {

using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.IO.Compression;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

public static class V3Checks {
 static void Assert(bool value,string message="Assertion failed"){ if(!value) throw new Exception(message); }
 public static void Domain(Action<string,Action> test){
  // Class one gets a 3-point team award and class two a 7-point student award. Clearing class one
  // while keeping totals leaves only class two's event, yet member and team scores stay 3.
  test("History clearing retains totals, isolates classes and supports later awards/undo",()=>{
   var state=new State();var one=Data.Demo();var two=Data.Demo();state.Classes.Add(one);state.Classes.Add(two);
   var team=new Team{Name="Team",Members=one.Students.Take(2).Select(x=>x.Id).ToList()};one.Groups.Add(team);
   Data.Award(state,one,team,null,3,"Teamwork");Data.Award(state,two,null,two.Students[0],7,"Skills");
   V3.ClearHistory(state,new[]{one},true);
   Assert(state.Events.Count==1 && Data.Score(state,one.Id,one.Students[0].Id)==3 && Data.GroupScore(state,one,team)==3);
   // A later −1 award and its undo must apply on top of the retained 3.
   var late=Data.Award(state,one,team,null,-1,"Behavior");
   Assert(Data.Score(state,one.Id,one.Students[0].Id)==2 && Data.GroupScore(state,one,team)==2);
   late.Undone=true;Assert(Data.Score(state,one.Id,one.Students[0].Id)==3);
   Assert(Data.Score(state,two.Id,two.Students[0].Id)==7);
   // Clearing without keeping totals drops class one's retained balance to 0.
   V3.ClearHistory(state,new[]{one},false);
   Assert(Data.Score(state,one.Id,one.Students[0].Id)==0&&Data.GroupScore(state,one,team)==0);
  });
  test("Retained balances respect later resets and fresh group activities",()=>{
   var s=new State();var c=Data.Demo();s.Classes.Add(c);var p=c.Students[0];var g=new Team{Members=new List<string>{p.Id}};c.Groups.Add(g);
   // A retained 5 is zeroed by a later reset event and comes back when that reset is undone. A new
   // ActivityId starts group totals from 0.
   Data.Award(s,c,g,null,5,"Skills");V3.ClearHistory(s,new[]{c},true);
   var reset=new PointEvent{ClassId=c.Id,Reset=true,Recipients=new List<string>{p.Id}};s.Events.Add(reset);
   Assert(Data.Score(s,c.Id,p.Id)==0);reset.Undone=true;Assert(Data.Score(s,c.Id,p.Id)==5);
   c.ActivityId=Guid.NewGuid().ToString();Assert(Data.GroupScore(s,c,g)==0);
  });
  test("V2 migration preserves custom media and backs up original format",()=>{
   // The test expects migration of a version-2 state whose TimerMedia names an existing music.wav
   // asset to produce version 3, TimerMusic set to that file, an empty background and exactly one
   // before-v3-migration zip. Migrating a bare state with an mp4 must make it the background and
   // set music to Builtin.
   var d=Path.Combine(Path.GetTempPath(),"cc-v3-"+Guid.NewGuid());try{Directory.CreateDirectory(Path.Combine(d,"assets"));var old=new State{Version=2};old.Classes.Add(Data.Demo());old.Settings.TimerMedia="music.wav";File.WriteAllText(Path.Combine(d,"state.json"),Data.Json.Serialize(old));File.WriteAllText(Path.Combine(d,"assets","music.wav"),"audio");var r=new Repository(d);Assert(r.State.Version==3&&r.State.Settings.TimerMusic=="music.wav"&&r.State.Settings.TimerBackground=="");Assert(Directory.GetFiles(d,"before-v3-migration-*.zip").Length==1);var pure=new State{Version=2};pure.Settings.TimerMedia="clip.mp4";V3.Migrate(pure);Assert(pure.Settings.TimerBackground=="clip.mp4"&&pure.Settings.TimerMusic=="Builtin");}finally{Directory.Delete(d,true);}});
  test("Rows are centered on the room and desks are larger",()=>{
   foreach(var shape in new[]{Tuple.Create(4,5),Tuple.Create(3,4),Tuple.Create(6,6)}){
    var f=V3.Rows(shape.Item1,shape.Item2,15,2);
    var left=f.Min(x=>x.X);
    // The right edge of each desk is its X plus 140 times its scale.
    var right=f.Max(x=>x.X+140*x.Scale);
    // The row block must center on 600, and every desk must stay within 0–1200.
    Assert(Math.Abs(((left+right)/2)-600)<.001);
    Assert(f.Count==shape.Item1*shape.Item2 && f.All(x=>x.X>=0 && x.X+140*x.Scale<=1200));
   }
   // With the last argument 0, desks must be drawn larger than scale 1.
   Assert(V3.Rows(4,5,15,0)[0].Scale>1);
  });
  test("Built-in music and alarms are valid non-silent offline WAV files",()=>{
   var d=Path.Combine(Path.GetTempPath(),"cc-audio-"+Guid.NewGuid());try{
    AudioAssets.Ensure(d);
    // Checks the RIFF tag, the sample-rate field at byte 24 of the standard 44-byte WAV header, a
    // minimum size, and at least one non-zero byte of audio data.
    foreach(var p in Directory.GetFiles(d,"*.wav")){var b=File.ReadAllBytes(p);Assert(Encoding.ASCII.GetString(b,0,4)=="RIFF");Assert(BitConverter.ToInt32(b,24)==22050);Assert(b.Length>10000 && b.Skip(44).Any(x=>x!=0));}
    // Six files are expected. A second Ensure must leave builtin-soft.wav unwritten, so its
    // timestamp does not change.
    Assert(Directory.GetFiles(d).Length==6);var stamp=File.GetLastWriteTimeUtc(Path.Combine(d,"builtin-soft.wav"));AudioAssets.Ensure(d);Assert(stamp==File.GetLastWriteTimeUtc(Path.Combine(d,"builtin-soft.wav")));}
   finally{Directory.Delete(d,true);}
  });
 }
 public static void Native(CompanionApp app,Action<string,Action> test){
  // Each dock edge is built in turn. Side edges must be taller than wide and top or bottom edges
  // wider than tall, and the loop ends back at Floating.
  test("Left/right docks are vertical; top/bottom docks remain horizontal",()=>{foreach(var edge in new[]{"Left","Right","Top","Bottom"}){app.Config.DockEdge=edge;app.Toolbar.Build();Assert(edge=="Left"||edge=="Right"?app.Toolbar.Height>app.Toolbar.Width:app.Toolbar.Width>app.Toolbar.Height);}app.Config.DockEdge="Floating";app.Toolbar.Build();});
  test("Points use aligned multi-column cards and show group members",()=>{
   // Expanders are opened before layout so their content is realized and can be found in the
   // visual tree.
   var w=new PointsWorkspace(app);var win=new Window{Width=950,Height=750,Content=w};app.ShowTeacher(win);foreach(var e in V2Checks.Descendants<Expander>(win))e.IsExpanded=true;win.UpdateLayout();
   var grids=V2Checks.Descendants<System.Windows.Controls.Primitives.UniformGrid>((DependencyObject)win.Content).ToList();
   Assert(grids.Count==2&&grids.All(g=>g.Columns>=2));
   var text=V2Checks.Descendants<TextBlock>((DependencyObject)win.Content).Select(t=>t.Text).ToList();
   Assert(app.Current.Groups.Any(g=>g.Members.Any(id=>text.Any(t=>t.Contains(app.Current.Students.First(s=>s.Id==id).Name)))));
   win.Close();
  });
  // A 4-point event is added and the class history is cleared. Its events must be gone, the score
  // unchanged, and a before-history-clear backup present in app.Root.
  test("History clear creates a recovery backup before preserving totals",()=>{var c=app.Current;app.Repo.State.Events.Add(new PointEvent{ClassId=c.Id,Amount=4,Recipients=new List<string>{c.Students[0].Id},RecipientNames=new List<string>{c.Students[0].Name}});app.Save();int before=Data.Score(app.Repo.State,c.Id,c.Students[0].Id);var page=new PointsWorkspace(app);page.ClearRecords(false,true);Assert(!app.Repo.State.Events.Any(e=>e.ClassId==c.Id));Assert(Data.Score(app.Repo.State,c.Id,c.Students[0].Id)==before);Assert(Directory.GetFiles(app.Root,"before-history-clear-*.ccbackup").Length>0);});
  // Each theme is captured as the scene canvas's background plus its child count, read through the
  // private scene field. All three captures must differ.
  test("Timer theme changes immediately create distinct scenes",()=>{var timer=new TimerWindow(app);app.ShowActivity(timer,false);var items=new List<string>();foreach(var theme in new[]{"Ocean","Forest","Night"}){app.Config.TimerTheme=theme;app.Config.TimerBackground="";timer.ApplyPreferences();Assert(timer.ActiveTheme==theme);var d=(Grid)Field(timer,"scene");var viewbox=(Viewbox)d.Children[0];var c=(Canvas)viewbox.Child;items.Add(c.Background.ToString()+"/"+c.Children.Count);}
   Assert(items.Distinct().Count()==3);timer.Close();app.Config.TimerTheme="Ocean";});
  // Changing the theme while a 45-second countdown runs must keep the same deadline and leave the
  // music, alarm and video-sound settings untouched.
  test("Timer video, music and alarm preferences stay independent",()=>{app.Config.TimerMusic="None";app.Config.TimerAlarm="Chime";app.Config.TimerVideoSound=true;var timer=new TimerWindow(app);app.ShowActivity(timer,false);timer.Set(45);timer.Toggle();var deadline=(DateTime)Field(timer,"deadline");app.Config.TimerTheme="Forest";timer.ApplyPreferences();Assert((DateTime)Field(timer,"deadline")==deadline&&app.Config.TimerMusic=="None"&&app.Config.TimerAlarm=="Chime"&&app.Config.TimerVideoSound);timer.Close();app.Config.TimerMusic="Builtin";app.Config.TimerAlarm="Bell";app.Config.TimerTheme="Ocean";app.Config.TimerVideoSound=false;});
  test("Seating editor exposes zoom, fit and furniture sizing controls",()=>{
   var s=new SeatingWindow(app);app.ShowTeacher(s);s.UpdateLayout();
   // At least two sliders and a ScrollViewer must exist in the seating editor.
   var sliders=V2Checks.Descendants<Slider>((DependencyObject)s.Content).ToList();
   Assert(sliders.Count>=2);
   Assert(V2Checks.Descendants<ScrollViewer>((DependencyObject)s.Content).Any());
   s.Close();
  });
 }
 /// <summary>
 /// Reads a private instance field by reflection. If no field has that name, GetField returns null
 /// and GetValue throws.
 /// </summary>
 static object Field(object o,string name)=>o.GetType().GetField(name,System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.NonPublic).GetValue(o);
}
}
