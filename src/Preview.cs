/*
 * Renders screenshots of the app's windows to PNG files without showing them. Render drives one
 * CompanionApp through a fixed sequence and changes its current class, config and language between
 * captures. It passes each window to RenderWindow, which lays out the window's content off-screen
 * and encodes it. Later windows see the state set by earlier steps, so the order of the steps
 * decides what each image contains.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
namespace ClassroomCompanion{public static class Preview{
 public static void Render(CompanionApp app,string dir){
  // Generates 4 groups with no rules, locks or balancing field. The seating layout from V2.Rows
  // must have at least as many entries as there are students, or the loop below throws.
  Directory.CreateDirectory(dir);app.Current.Groups=Grouping.Generate(app.Current,4,new List<Rule>(),new List<Placement>(),"");app.Current.Seating=V2.Rows(4,5,15,2);
  // Puts student i in the first seat of seating entry i, so the seating capture shows a filled
  // room.
  for(var i=0;i<app.Current.Students.Count;i++)app.Current.Seating[i].Seats[0].StudentId=app.Current.Students[i].Id;
  app.Toolbar=new Toolbar(app);
  var manager=new ManagerWindow(app,"Groups");
  RenderWindow(manager,Path.Combine(dir,"teacher-workspace.png"));
  RenderWindow(manager,Path.Combine(dir,"teacher-workspace-150.png"),1.5);
  RenderWindow(app.Toolbar,Path.Combine(dir,"toolbar.png"));
  var pointsManager=new ManagerWindow(app,"Points");RenderWindow(pointsManager,Path.Combine(dir,"points.png"));
  // The same toolbar object is reused, so Build must follow each DockEdge change before the
  // capture reflects the new edge.
  app.Config.DockEdge="Left";app.Toolbar.Build();RenderWindow(app.Toolbar,Path.Combine(dir,"toolbar-left.png"));
  app.Config.DockEdge="Floating";app.Toolbar.Build();
  var picker=new PickerWindow(app);RenderWindow(picker,Path.Combine(dir,"picker.png"));
  // The long name is restored right after this capture, so later images show the normal roster.
  var originalName=app.Current.Students[0].Name;app.Current.Students[0].Name="Alexandra Catherine Montgomery-Wellington";
  var longNames=new PickerWindow(app);RenderWindow(longNames,Path.Combine(dir,"picker-long-names.png"));
  app.Current.Students[0].Name=originalName;
  var timer=new TimerWindow(app);RenderWindow(timer,Path.Combine(dir,"timer.png"));
  foreach(var theme in new[]{"Forest","Night"}){app.Config.TimerTheme=theme;timer.ApplyPreferences();RenderWindow(timer,Path.Combine(dir,"timer-"+theme+".png"));}
  var board=new BoardWindow(app);RenderWindow(board,Path.Combine(dir,"whiteboard.png"));
  var seating=new SeatingWindow(app);RenderWindow(seating,Path.Combine(dir,"seating.png"));
  // LoadLanguage runs before these windows are constructed. Windows built earlier keep their
  // English text.
  app.Config.Language="zh-CN";app.LoadLanguage();var zh=new ManagerWindow(app,"Skills");RenderWindow(zh,Path.Combine(dir,"skills.png"));
  var quickPicker=new QuickWindow(app,"Picker");RenderWindow(quickPicker,Path.Combine(dir,"picker-controls.png"));
  var quickTimer=new QuickWindow(app,"Timer");RenderWindow(quickTimer,Path.Combine(dir,"timer-controls.png"));
  var zhGroups=new ManagerWindow(app,"Groups");RenderWindow(zhGroups,Path.Combine(dir,"chinese.png"));RenderWindow(zhGroups,Path.Combine(dir,"chinese-150.png"),1.5);
  var zhSettings=new ManagerWindow(app,"Settings");RenderWindow(zhSettings,Path.Combine(dir,"settings-chinese.png"));
  var about=new Window{Width=850,Height=660,Background=Ui.Surface,Content=new AboutPanel(app)};
  RenderWindow(about,Path.Combine(dir,"about-chinese.png"));RenderWindow(about,Path.Combine(dir,"about-chinese-150.png"),1.5);
  var activitySettings=new SettingsPanel(app);activitySettings.SelectedIndex=2;
  RenderWindow(new Window{Width=900,Height=900,Background=Ui.Surface,Content=activitySettings},Path.Combine(dir,"activity-settings-chinese.png"));
  // Switches back to English for the remaining captures, while DockEdge and TimerTheme keep their
  // last values.
  app.Config.Language="en";app.LoadLanguage();
  RenderWindow(new Window{Width=850,Height=660,Background=Ui.Surface,Content=new AboutPanel(app)},Path.Combine(dir,"about-english.png"));
  app.Config.DockEdge="Right";app.Toolbar.Build();RenderWindow(app.Toolbar,Path.Combine(dir,"toolbar-right.png"));
 }
 /// <summary>
 /// Lays out the content at the window's Width and Height, then draws the background and the
 /// content into a bitmap. Density scales both pixels and DPI, so 850 by 660 at 1.5 gives a 1275 by
 /// 990 image at 144 DPI.
 /// </summary>
 public static void RenderWindow(Window w,string file,double density=1){
  var root=(FrameworkElement)w.Content;
  root.Measure(new Size(w.Width,w.Height));root.Arrange(new Rect(0,0,w.Width,w.Height));root.UpdateLayout();
  var visual=new DrawingVisual();
  using(var context=visual.RenderOpen()){
   context.DrawRectangle(w.Background,null,new Rect(0,0,w.Width,w.Height));
   context.DrawRectangle(new VisualBrush(root){ViewboxUnits=BrushMappingMode.Absolute,Viewbox=new Rect(0,0,w.Width,w.Height),Stretch=Stretch.Fill},null,new Rect(0,0,w.Width,w.Height));
  }
  var bitmap=new RenderTargetBitmap((int)(w.Width*density),(int)(w.Height*density),96*density,96*density,PixelFormats.Pbgra32);bitmap.Render(visual);
  var encoder=new PngBitmapEncoder();encoder.Frames.Add(BitmapFrame.Create(bitmap));using(var stream=File.Create(file))encoder.Save(stream);
 }
}}
