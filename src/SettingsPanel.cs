/*
 * Builds a tabbed settings panel whose controls start from the values in app.Config and write back
 * only when a tab's save or apply button is pressed. Each tab method keeps its controls in locals
 * captured by its button lambdas. The only state kept on the panel is the app reference and the
 * palette working copy. Saving writes the fields to Config, calls app.Save, then rebuilds whatever
 * depends on them, such as the toolbar, tray or language. Invalid input throws an exception with a
 * translated message before any Config field is changed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.CSharp.RuntimeBinder;
using FormsScreen = System.Windows.Forms.Screen;
using WinForms = System.Windows.Forms;
namespace ClassroomCompanion {
public class SettingsPanel : TabControl {
 /// <summary>
 /// palette holds the edited group colours until they are applied; the preset buttons replace the
 /// whole list, and render reads this field, so it draws the replacement.
 /// </summary>
 CompanionApp app; List<string> palette;
 string T(string key) { return app.T(key); }
 /// <summary>
 /// All tab contents are built once here, so every control shows the Config values of the moment
 /// the panel was created.
 /// </summary>
 public SettingsPanel(CompanionApp a) { app=a; BorderThickness=new Thickness(0); Background=Brushes.Transparent; Add("General",General());Add("Appearance",Appearance());Add("Activities",Activities());Add("Backup",Backup());Add("About",new AboutPanel(app)); }
 /// <summary>
 /// The vertical scrollbar appears only when a tab's content is taller than the visible area.
 /// </summary>
 void Add(string title,UIElement content) { Items.Add(new TabItem{Header=T(title),Padding=new Thickness(14,9,14,9),Content=new ScrollViewer{Content=content,VerticalScrollBarVisibility=ScrollBarVisibility.Auto}}); }
 StackPanel Panel() { return new StackPanel{Margin=new Thickness(10,18,10,16)}; }
 /// <summary>
 /// Puts a muted translated label directly above its control in the stack.
 /// </summary>
 void Field(StackPanel p,string title,UIElement control) { p.Children.Add(Ui.Text(T(title),13,Ui.Muted));p.Children.Add(control); }
 UIElement General() {
  // Only "zh-CN" selects the second entry; any other stored value, null included, shows English.
  // Saving maps index 0 back to "en".
  var p=Panel(); string[] languages={"English","简体中文"}; var lang=Ui.Combo(languages,app.Config.Language=="zh-CN"?1:0);Field(p,"Language",lang);
  // Screens are listed as a 1-based position plus device name. If a saved display is no longer
  // connected, FindIndex gives -1 and Math.Max turns it into 0, so the first screen is
  // preselected.
  var screens=FormsScreen.AllScreens;var names=screens.Select((s,i)=>(i+1)+" • "+s.DeviceName);var teacher=Ui.Combo(names,Math.Max(0,Array.FindIndex(screens,s=>s.DeviceName==app.Config.TeacherDisplay)));var activity=Ui.Combo(names,Math.Max(0,Array.FindIndex(screens,s=>s.DeviceName==app.Config.ActivityDisplay)));Field(p,"TeacherDisplay",teacher);Field(p,"ActivityDisplay",activity);
  var auto=Ui.Check(T("AutoClassroomDisplay"),app.Config.AutoClassroomDisplay);p.Children.Add(auto);
  var anchor=Ui.Input(app.Config.WeekAStart,1);Field(p,"WeekAStart",anchor);
  // The checkbox reflects whether the shortcut file exists, not a Config value.
  var startup=Ui.Check(T("LaunchWithWindows"),File.Exists(StartupPath()));p.Children.Add(startup);
  // The anchor must parse exactly as yyyy-MM-dd and fall on a Monday; another format or a Tuesday
  // throws before anything changes. ResolveActivityDisplay runs after all three display fields are
  // set. LoadLanguage follows Save so the new language is used. The screens array is the one
  // captured at build time, so the combo indices line up with it.
  p.Children.Add(Ui.Button(T("SaveSettings"),()=>{DateTime monday;if(!DateTime.TryParseExact(anchor.Text,"yyyy-MM-dd",CultureInfo.InvariantCulture,DateTimeStyles.None,out monday)||monday.DayOfWeek!=DayOfWeek.Monday)throw new Exception(T("MondayRequired"));app.Config.Language=lang.SelectedIndex==0?"en":"zh-CN";app.Config.TeacherDisplay=screens[teacher.SelectedIndex].DeviceName;app.Config.ActivityDisplay=screens[activity.SelectedIndex].DeviceName;app.Config.AutoClassroomDisplay=auto.IsChecked==true;app.ResolveActivityDisplay();app.Config.WeekAStart=anchor.Text;Startup(startup.IsChecked==true);app.Save();app.LoadLanguage();app.RefreshTray();app.Toolbar.Build();app.Toolbar.Recover(false);app.OpenManager("Settings");},true));
  p.Children.Add(Ui.Text(T("ShortcutsHelp"),12,Ui.Muted));return p;
 }
 UIElement Appearance() {
  // The slider snaps to 0.05 steps from 0.05 to 1; the label shows the value as a truncated
  // percentage, e.g. 0.5 gives "50%".
  var p=Panel();var opacity=new Slider{Minimum=.05,Maximum=1,Value=app.Config.IdleOpacity,TickFrequency=.05,IsSnapToTickEnabled=true,Margin=new Thickness(4,8,4,12)};var opacityText=Ui.Text(((int)(opacity.Value*100))+"%");opacity.ValueChanged+=(s,e)=>opacityText.Text=((int)(opacity.Value*100))+"%";Field(p,"IdleOpacity",opacity);p.Children.Add(opacityText);
  // The combo shows translated names, but their positions match docks, and the apply handler
  // relies on that to map the index back.
  string[] docks={"Floating","Top","Bottom","Left","Right"};var dock=Ui.Combo(docks.Select(d=>T(d)).ToArray(),Array.IndexOf(docks,app.Config.DockEdge));Field(p,"DockEdge",dock);
  var auto=Ui.Check(T("AutoHide"),app.Config.AutoHide);var icons=Ui.Check(T("IconsOnly"),app.Config.IconsOnly);p.Children.Add(auto);p.Children.Add(icons);
  var zoom=new Slider{Minimum=.7,Maximum=1.8,Value=app.Config.ToolbarScale,TickFrequency=.1,IsSnapToTickEnabled=true,Margin=new Thickness(4,8,4,12)};Field(p,"ToolbarSize",zoom);
  // A stored width outside 400–900 is clamped for display, e.g. 1000 shows as 900, and applying
  // then saves 900.
  var width=new Slider{Minimum=400,Maximum=900,Value=Math.Min(900,Math.Max(400,app.Config.ToolbarWidth)),TickFrequency=25,IsSnapToTickEnabled=true};Field(p,"ToolbarWidth",width);
  // Configured tools come first in their saved order, followed by any of the eight known keys not
  // yet configured, unchecked. Tag keeps the untranslated key because the visible content is a
  // translated checkbox.
  var list=new ListBox{Height=230,Background=Brushes.White,BorderThickness=new Thickness(0)};var ordered=app.Config.Tools.Concat(new[]{"Picker","Timer","Points","Board","Groups","Seating","Classes","Settings"}.Where(k=>!app.Config.Tools.Contains(k))).ToList();foreach(var key in ordered){var check=Ui.Check(T(key),app.Config.Tools.Contains(key));list.Items.Add(new ListBoxItem{Content=check,Tag=key});}
  Field(p,"VisibleTools",list);p.Children.Add(Ui.Row(Ui.Button("↑",()=>Reorder(list,-1),false),Ui.Button("↓",()=>Reorder(list,1),false)));
  // Tools is rebuilt in list order from checked items only. Settings is appended last if it was
  // unchecked, so the saved list always contains it.
  p.Children.Add(Ui.Button(T("ApplyAppearance"),()=>{app.Config.IdleOpacity=opacity.Value;app.Config.DockEdge=new[]{"Floating","Top","Bottom","Left","Right"}[dock.SelectedIndex];app.Config.AutoHide=auto.IsChecked==true;app.Config.IconsOnly=icons.IsChecked==true;app.Config.ToolbarScale=zoom.Value;app.Config.ToolbarWidth=width.Value;app.Config.Tools=list.Items.Cast<ListBoxItem>().Where(i=>((CheckBox)i.Content).IsChecked==true).Select(i=>(string)i.Tag).ToList();if(!app.Config.Tools.Contains("Settings"))app.Config.Tools.Add("Settings");app.Save();app.Toolbar.Build();app.Toolbar.Recover(false);app.Toolbar.Reveal();},true));
  // ColorTranslator.ToHtml returns a name for known colours, e.g. Red gives "Red", so anything not
  // starting with "#" is rewritten as hex, here "#FF0000". Edits stay in this working copy
  // until the group colours are applied.
  palette=app.Config.Palette.ToList();var colors=new WrapPanel();Action render=null;render=()=>{colors.Children.Clear();for(int i=0;i<palette.Count;i++){int index=i;var b=Ui.Button("●",()=>{using(var d=new WinForms.ColorDialog()){d.Color=System.Drawing.ColorTranslator.FromHtml(palette[index]);if(d.ShowDialog(new DialogOwner(Ui.Owner))==WinForms.DialogResult.OK){palette[index]=System.Drawing.ColorTranslator.ToHtml(d.Color);if(!palette[index].StartsWith("#"))palette[index]="#"+d.Color.R.ToString("X2")+d.Color.G.ToString("X2")+d.Color.B.ToString("X2");render();}}},false);b.Foreground=new SolidColorBrush((Color)ColorConverter.ConvertFromString(palette[i]));b.FontSize=28;b.ToolTip=T("ChooseColor");colors.Children.Add(b);} };render();p.Children.Add(Ui.Text(T("GroupColors"),20));p.Children.Add(Ui.Text(T("PaletteHelp"),12,Ui.Muted));p.Children.Add(colors);
  // The preset buttons only replace and redraw the working copy. Nothing is stored until
  // ApplyGroupColors, which passes a fresh copy of the list before saving.
  p.Children.Add(Ui.Row(Ui.Button(T("CalmPalette"),()=>{palette=new List<string>{"#5575E8","#8C6AD8","#20A58D","#E8A649","#D96A91","#3896B1"};render();},false),Ui.Button(T("BrightPalette"),()=>{palette=new List<string>{"#2563EB","#DB2777","#059669","#D97706","#7C3AED","#0891B2"};render();},false),Ui.Button(T("ApplyGroupColors"),()=>{V2.ApplyPalette(app.Repo.State,palette.ToList());app.Save();Ui.Notice(T("Saved"));},false)));return p;
 }
 /// <summary>
 /// Direction -1 moves the selected item up and +1 moves it down. The call is ignored when nothing
 /// is selected or the move would leave the list, e.g. index 0 with -1. The selection follows the
 /// item, so repeated clicks keep moving it.
 /// </summary>
 void Reorder(ListBox list,int direction){var index=list.SelectedIndex;if(index<0||index+direction<0||index+direction>=list.Items.Count)return;var item=list.Items[index];list.Items.RemoveAt(index);list.Items.Insert(index+direction,item);list.SelectedIndex=index+direction;}
 UIElement Activities() {
  var p=Panel();
  p.Children.Add(Ui.Row(Ui.Button(T("PickerOptions"),()=>app.OpenQuick("Picker"),false),Ui.Button(T("TimerControls"),()=>app.OpenQuick("Timer"),false)));
  p.Children.Add(Ui.Text(T("TimerPresetsHelp"),13,Ui.Muted));
  // seconds is a working copy of the presets. Rows show minutes with up to two decimals, e.g. 90
  // gives "1.5" and 100 gives "1.67".
  var presets=new ListBox{Height=150,BorderThickness=new Thickness(0),Background=Brushes.White};var seconds=app.Config.TimerPresets.ToList();Action render=()=>{presets.Items.Clear();foreach(var s in seconds)presets.Items.Add((s/60.0).ToString("0.##")+" "+T("Minutes"));};render();p.Children.Add(presets);
  // Input is in minutes, from one second (1/60) up to 1440, and is stored as rounded seconds, e.g.
  // 2.5 becomes 150. Duplicates are allowed. Delete can use the list's selected index directly,
  // because render adds exactly one row per entry in the same order.
  var input=Ui.Input("3",1);input.Width=80;p.Children.Add(Ui.Row(input,Ui.Button(T("AddPreset"),()=>{double m;if(!double.TryParse(input.Text,out m)||m<1/60.0||m>1440)throw new Exception(T("PositiveNumber"));seconds.Add((int)Math.Round(m*60));render();},false),Ui.Button(T("Delete"),()=>{if(presets.SelectedIndex>=0){seconds.RemoveAt(presets.SelectedIndex);render();}},false)));
  // Each kind gets a collapsible AutoDismissOptions section of its own.
  foreach(var kind in new[]{"Picker","Timer","Groups"}) p.Children.Add(new Expander{Header=T(kind)+" · "+T("AutoDismiss"),Content=new AutoDismissOptions(app,kind)});
  // The duration combo lists 1 to 15 seconds. The preselected index is ToastSeconds-1 capped at
  // 14, so a stored 20 shows "15", and saving stores index+1.
  var enabled=Ui.Check(T("PointNotifications"),app.Config.ToastEnabled);var sound=Ui.Check(T("Sound"),app.Config.ToastSound);var duration=Ui.Combo(Enumerable.Range(1,15).Select(n=>n+" "+T("Seconds")),Math.Min(14,app.Config.ToastSeconds-1));p.Children.Add(enabled);p.Children.Add(sound);
  // soundNames runs parallel to soundKinds. The preview buttons play the currently selected choice
  // even if it has not been saved.
  string[] soundKinds={"Chime","Bell","Buzzer","None"};string[] soundNames={T("ChimeAlarm"),T("SoftBell"),T("Buzzer"),T("None")};var award=Ui.Combo(soundNames,Array.IndexOf(soundKinds,app.Config.AwardSound));var deduct=Ui.Combo(soundNames,Array.IndexOf(soundKinds,app.Config.DeductionSound));Field(p,"AwardSound",award);Field(p,"DeductionSound",deduct);p.Children.Add(Ui.Row(Ui.Button(T("PreviewAwardSound"),()=>app.PlayPointChoice(soundKinds[award.SelectedIndex]),false),Ui.Button(T("PreviewDeductionSound"),()=>app.PlayPointChoice(soundKinds[deduct.SelectedIndex]),false)));var volume=new Slider{Minimum=0,Maximum=1,Value=app.Config.PointSoundVolume,Margin=new Thickness(4,8,4,12)};Field(p,"PointSoundVolume",volume);Field(p,"NotificationDuration",duration);
  var categories=Ui.Input(string.Join("\n",app.Config.Categories),4);Field(p,"PointCategoriesLines",categories);
  // Category lines are trimmed, which also drops a trailing \r, then blank lines are removed and
  // duplicates keep their first occurrence. Saving needs at least one category and one timer
  // preset.
  p.Children.Add(Ui.Button(T("SaveSettings"),()=>{var cats=categories.Text.Split('\n').Select(c=>c.Trim()).Where(c=>c!="").Distinct().ToList();if(cats.Count==0)throw new Exception(T("CategoryRequired"));if(seconds.Count==0)throw new Exception(T("AddPreset"));app.Config.TimerPresets=seconds.ToList();app.Config.ToastEnabled=enabled.IsChecked==true;app.Config.ToastSound=sound.IsChecked==true;app.Config.AwardSound=soundKinds[award.SelectedIndex];app.Config.DeductionSound=soundKinds[deduct.SelectedIndex];app.Config.PointSoundVolume=volume.Value;app.Config.ToastSeconds=duration.SelectedIndex+1;app.Config.Categories=cats;app.Save();Ui.Notice(T("Saved"));},true));return p;
 }
 UIElement Backup() {
  var p=Panel();p.Children.Add(Ui.Text(T("BackupHelp"),14,Ui.Muted));
  // Export deletes any existing file at the chosen path first. Import shows the backup's class and
  // history counts before asking for confirmation. It closes the teacher and activity windows
  // through array copies of those collections, and stops if any window is still visible after
  // Close. Notifications are disposed before the data is replaced.
  p.Children.Add(Ui.Row(Ui.Button(T("ExportBackup"),()=>{var path=Ui.Save("Classroom backup|*.ccbackup","Classroom-"+DateTime.Now.ToString("yyyyMMdd-HHmmss")+".ccbackup");if(path==null)return;if(File.Exists(path))File.Delete(path);app.Repo.Export(path);Ui.Notice(T("Saved"));},true),Ui.Button(T("ImportBackup"),()=>{var path=Ui.Open("Classroom backup|*.ccbackup;*.zip");if(path==null)return;var preview=app.Repo.Preview(path);if(!Ui.Confirm(T("ImportBackupWarning")+"\n"+preview.Classes.Count+" "+T("Classes")+", "+preview.Events.Count+" "+T("History")))return;foreach(var w in app.TeacherWindows.ToArray()){w.Close();if(w.IsVisible)return;}foreach(var w in app.Activities.ToArray()){w.Close();if(w.IsVisible)return;}if(app.Notifications!=null){app.Notifications.Dispose();app.Notifications=null;}app.Repo.Import(path);app.LoadLanguage();app.RefreshTray();app.Toolbar.Build();app.OpenManager("Settings");},false)));
  // The data folder path is quoted so paths containing spaces open correctly.
  p.Children.Add(Ui.Text(T("DataFolder")+"\n"+app.Root,12,Ui.Muted));p.Children.Add(Ui.Button(T("OpenDataFolder"),()=>Process.Start("explorer.exe","\""+app.Root+"\""),false));return p;
 }
 /// <summary>
 /// Wraps a WPF window's handle so a WinForms dialog can take it as its owner; a null window gives
 /// a zero handle.
 /// </summary>
 class DialogOwner:WinForms.IWin32Window{public IntPtr Handle{get;private set;}public DialogOwner(Window w){Handle=w==null?IntPtr.Zero:new System.Windows.Interop.WindowInteropHelper(w).Handle;}}
 string StartupPath(){return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup),"Classroom Companion.lnk");}
 /// <summary>
 /// Disabling deletes the shortcut if it exists. Enabling creates it, or overwrites an existing
 /// one, through the WScript.Shell COM object via dynamic. The shortcut points at the running
 /// assembly and passes the current data root with --data.
 /// </summary>
 void Startup(bool enabled){var path=StartupPath();if(!enabled){if(File.Exists(path))File.Delete(path);return;}dynamic shell=Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));dynamic link=shell.CreateShortcut(path);link.TargetPath=Assembly.GetExecutingAssembly().Location;link.Arguments="--data \""+app.Root+"\"";link.WorkingDirectory=AppDomain.CurrentDomain.BaseDirectory;link.Save();}
}
}
