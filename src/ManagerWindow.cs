/*
 * Builds a two-column teacher workspace: a left column with a class selector and page buttons, and
 * a scrolling body whose contents depend on the current page string. Every page switch, class
 * change or committed import updates state and calls Build, which recreates the whole visual tree.
 * Build remembers each page's scroll position and restores it after layout. Most pages hand off to
 * separate workspace controls, while roster import, CSV export and startup shortcuts are handled
 * here. The file also holds picker checks that raise button clicks and read private fields to
 * verify forced draws, mode toggling and absent-student rules.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ClassroomCompanion {
/// <summary>
/// The rendering flag is true while Build constructs controls, so the class selector's handler
/// ignores selection events raised during construction instead of saving and rebuilding again.
/// </summary>
public class ManagerWindow : Window { CompanionApp app; StackPanel body, navigation; string page; ComboBox classSelect; bool rendering;
string T(string s)=>app.T(s); Classroom C=>app.Current;
/// <summary>
/// offsets maps a page name to its last vertical scroll position, and renderedPage names the page
/// whose position pageScroll currently holds.
/// </summary>
ScrollViewer pageScroll; Dictionary<string,double> offsets=new Dictionary<string,double>(); string renderedPage="";
public ManagerWindow(CompanionApp a,string initial){app=a;page=initial;Title = T("App") + " • " + T("TeacherWorkspace");Width=1060;Height=760;MinWidth=700;MinHeight=500;Background=Ui.Surface;FontFamily=new FontFamily("Segoe UI");Build();}
/// <summary>
/// The outgoing offset must be saved before anything is rebuilt, because the old ScrollViewer is
/// discarded; an empty renderedPage on the first build skips saving.
/// </summary>
public void Build(){if(pageScroll!=null&&renderedPage!="")offsets[renderedPage]=pageScroll.VerticalOffset;renderedPage=page;rendering=true;var root=new DockPanel();
 var nav=new StackPanel{Width=176,Margin=new Thickness(18,22,18,18)}; DockPanel.SetDock(nav,Dock.Left); nav.Children.Add(Ui.Text("CLASSROOM",12,Ui.Blue)); nav.Children.Add(Ui.Text(T("TeacherWorkspace"),21));
 // FindIndex returns -1 when the saved class id is absent, and Math.Max turns that into the first
 // class. The handler maps the combo index straight into the Classes list, which relies on the
 // items being added in list order.
 classSelect=Ui.Combo(app.Repo.State.Classes.Select(c=>c.Name),Math.Max(0,app.Repo.State.Classes.FindIndex(c=>c.Id==app.Config.SelectedClass))); classSelect.SelectionChanged+=(s,e)=>{if(rendering||classSelect.SelectedIndex<0)return;app.Config.SelectedClass=app.Repo.State.Classes[classSelect.SelectedIndex].Id;app.Save();app.Toolbar.UpdateClass();Build();}; nav.Children.Add(classSelect);
 navigation=new StackPanel{Margin=new Thickness(0,12,0,16)}; foreach(var p in new[]{"Classes","Skills","Groups","Points","Seating","Settings"}){string key=p;var b=Ui.Button(T(key),()=>{page=key;Build();},page==p);b.HorizontalContentAlignment=HorizontalAlignment.Left;b.Margin=new Thickness(0,3,0,3);navigation.Children.Add(b);}
 nav.Children.Add(navigation); nav.Children.Add(Ui.Text(app.SharedScreen?T("SharedScreen"):T("TeacherOnly"),11,Ui.Muted)); nav.Children.Add(Ui.Button(T("CloseDisplaysShort"),()=>app.CloseClassroomWindows(),false));
 root.Children.Add(new Border{Background=Brushes.White,Child=nav});
 pageScroll=new ScrollViewer{VerticalScrollBarVisibility=ScrollBarVisibility.Auto,HorizontalScrollBarVisibility=ScrollBarVisibility.Disabled}; body=new StackPanel{Margin=new Thickness(28,24,28,24)}; pageScroll.Content=body; root.Children.Add(pageScroll); Content=root;
 // Settings shows its own subtitle; other pages show the current class name, or a prompt when no
 // class exists.
 body.Children.Add(Ui.Text(T(page),30));body.Children.Add(Ui.Text(page=="Settings"?T("PreferencesSubtitle"):C==null?T("CreateClassFirst"):C.Name,13,Ui.Muted));
 // Any page name not matched falls through to Settings.
 if(page=="Classes")Classes();else if(page=="Skills")body.Children.Add(new SkillEditor(app));else if(page=="Groups")Groups();else if(page=="Points")Points();else if(page=="Seating")Seating();else Settings();rendering=false;
 // Restoring is deferred to Loaded priority so the new content has been measured first; scrolling
 // immediately could be clamped against an empty extent.
 if(offsets.TryGetValue(page,out double offset))pageScroll.Dispatcher.BeginInvoke(new Action(()=>pageScroll.ScrollToVerticalOffset(offset)),System.Windows.Threading.DispatcherPriority.Loaded);}
void Label(string key)=>body.Children.Add(Ui.Text(T(key),14,Ui.Muted));
/// <summary>
/// Classes passes Import and Build as callbacks so the workspace can open the import dialog and
/// refresh this window.
/// </summary>
void Classes(){body.Children.Add(new ClassWorkspace(app,Import,Build));}void EditFields(Student st){page="Skills";Build();}
/// <summary>
/// Excel files are converted to text by RosterImport.Xlsx, other files are read as plain text.
/// Commit stays disabled until Preview parses at least one class. Any edit to the text clears the
/// parsed result, so only previewed text can be committed. Preview lists at most eight warnings.
/// After commit, the first imported class becomes the selected one.
/// </summary>
void Import(){var w=new Window{Title=T("Import"),Width=660,Height=610,Owner=this,WindowStartupLocation=WindowStartupLocation.CenterOwner,Background=Ui.Surface};var p=new StackPanel{Margin=new Thickness(20)};p.Children.Add(Ui.Text(T("ImportHelp"),15));var input=Ui.Input("",9);p.Children.Add(input);p.Children.Add(Ui.Button(T("ChooseFile"),()=>{var f=Ui.Open("Roster (*.txt;*.csv;*.xlsx)|*.txt;*.csv;*.xlsx");if(f!=null)input.Text=Path.GetExtension(f).Equals(".xlsx",StringComparison.OrdinalIgnoreCase)?RosterImport.Xlsx(f):File.ReadAllText(f);},false));var preview=Ui.Text("");p.Children.Add(preview);ImportResult parsed=null;var commit=Ui.Button(T("ImportConfirmed"),()=>{if(parsed==null)return;foreach(var imported in parsed.Classes)app.Repo.State.Classes.Add(imported);app.Config.SelectedClass=parsed.Classes.First().Id;app.Save();app.Toolbar.UpdateClass();w.Close();Build();},true);commit.IsEnabled=false;input.TextChanged+=(s,e)=>{parsed=null;commit.IsEnabled=false;};p.Children.Add(Ui.Row(Ui.Button(T("Preview"),()=>{parsed=RosterImport.Parse(input.Text);preview.Text=string.Join("\n",parsed.Classes.Select(c=>c.Name+": "+c.Students.Count+" "+T("Students")))+"\n"+string.Join("\n",parsed.Warnings.Take(8));commit.IsEnabled=parsed.Classes.Count>0;},false),commit));w.Content=new ScrollViewer{Content=p};w.ShowDialog();}
/// <summary>
/// Groups and Points add nothing when there is no current class.
/// </summary>
void Groups(){if(C!=null)body.Children.Add(new GroupWorkspace(app));}void Points(){if(C!=null)body.Children.Add(new PointsWorkspace(app));}
/// <summary>
/// Every field is quoted and inner quotes are doubled, and null becomes empty; a category of He
/// said "hi" is written as "He said ""hi""". Times use the round-trip "o" format, and recipients
/// are joined with "; ". Only events of the current class are exported.
/// </summary>
void ExportHistory(){var f=Ui.Save("CSV|*.csv","points.csv");if(f==null)return;Func<string,string> q=s=>"\""+(s??"").Replace("\"","\"\"")+"\"";var rows=new List<string>{"Time,Class,Group,Amount,Category,Recipients,Undone,Reset"};foreach(var e in app.Repo.State.Events.Where(e=>e.ClassId==C.Id))rows.Add(string.Join(",",new[]{e.At.ToString("o"),C.Name,e.GroupName,e.Amount.ToString(),e.Category,string.Join("; ",e.RecipientNames),e.Undone.ToString(),e.Reset.ToString()}.Select(q)));File.WriteAllLines(f,rows,System.Text.Encoding.UTF8);}

/// <summary>
/// With no current class, the page shows only its title and subtitle.
/// </summary>
void Seating(){if(C==null)return;
 body.Children.Add(Ui.Text(T("SeatingV2Help"),14,Ui.Muted));body.Children.Add(Ui.Button(T("OpenSeatingEditor"),app.OpenSeating,true));
}
void Settings()=>body.Children.Add(new SettingsPanel(app));
string StartupPath()=>Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup),"Classroom Companion.lnk");
/// <summary>
/// Disabling deletes the shortcut if present. Enabling creates a .lnk through the WScript.Shell COM
/// object via dynamic, pointing at the running assembly with a quoted --data argument for app.Root.
/// </summary>
void SetStartup(bool enable){var p=StartupPath();if(!enable){if(File.Exists(p))File.Delete(p);return;}dynamic shell=Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));dynamic l=shell.CreateShortcut(p);l.TargetPath=Assembly.GetExecutingAssembly().Location;l.Arguments="--data \""+app.Root+"\"";l.WorkingDirectory=AppDomain.CurrentDomain.BaseDirectory;l.Save();}
}

public static class PickerRefinementChecks {
 static void Assert(bool value,string message){if(!value)throw new Exception(message);}
 /// <summary>
 /// Forcing "b" in a no-repeat round must mark it used, so the next two picks from three ids never
 /// return it. Forcing an id not in the list must throw. Data.Copy must keep the Manual flag.
 /// </summary>
 public static void Domain(Action<string,Action> test){test("Teacher-selected draws preserve no-repeat progress and reject ineligible entries",()=>{
  var ids=new List<string>{"a","b","c"};var round=new PickRound();Assert(round.Force(ids,true,"b")=="b","Wrong winner");Assert(!Enumerable.Range(0,2).Select(i=>round.Pick(ids,true)).Contains("b"),"Forced pick was not marked used");
  bool rejected=false;try{round.Force(ids,true,"missing");}catch{rejected=true;}Assert(rejected,"Ineligible pick accepted");
  var history=Data.Copy(new PickerEntry{Manual=true,Name="Chosen"});Assert(history.Manual,"History marker lost");
 });}
 public static void Native(CompanionApp app,Action<string,Action> test){
  // The toggle is found by its Tag and clicked via RaiseEvent. ReferenceEquals confirms the
  // student round instance survives the switch to group mode.
  test("Toolbar mode toggle is one click and preserves independent rounds",()=>{app.Config.PickerGroups=false;app.Toolbar.Build();var round=app.Round(false);var toggle=V2Checks.Descendants<Button>((DependencyObject)app.Toolbar.Content).First(b=>b.Tag as string=="PickerModeToggle");toggle.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));Assert(app.Config.PickerGroups,"Mode did not switch");Assert(ReferenceEquals(round,app.Round(false)),"Student round reset");app.TogglePickerMode();Assert(!app.Config.PickerGroups,"Mode did not switch back");});
  // Runs once without and once with animation, waiting 850 or 3900 ms for the draw. The displayed
  // result is read from the window's private "result" field by reflection. History must grow by
  // exactly one entry marked Manual.
  test("Points-card chosen student wins both flicker and wheel without duplicate launches",()=>{var cls=app.Current;var student=cls.Students.First(s=>!s.Absent);foreach(var animated in new[]{false,true}){app.Config.PickerAnimated=animated;var workspace=new PointsWorkspace(app);var button=V2Checks.Descendants<Button>(workspace).First(b=>b.Tag as string=="PickStudent:"+student.Id);var previousHistory=app.Repo.State.PickerHistory.Count;button.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));app.LaunchPicker();V31Checks.Wait(animated?3900:850);Assert(app.Picker!=null&&!app.Picker.Busy,"Draw did not finish");var text=(TextBlock)typeof(PickerWindow).GetField("result",BindingFlags.Instance|BindingFlags.NonPublic).GetValue(app.Picker);Assert(text.Text==student.Name,"Wrong result");Assert(app.Repo.State.PickerHistory.Count==previousHistory+1&&app.Repo.State.PickerHistory.Last().Manual,"Wrong history");app.Picker.Close();}
   // Restores animation to on after both passes.
   if(app.TeacherPickResult!=null)app.TeacherPickResult.Close();app.Config.PickerAnimated=true;});
  // Temporarily marks the first student absent, then restores the original flag.
  test("Absent students cannot be selected from points cards",()=>{var student=app.Current.Students[0];bool absent=student.Absent;student.Absent=true;var workspace=new PointsWorkspace(app);var button=V2Checks.Descendants<Button>(workspace).First(b=>b.Tag as string=="PickStudent:"+student.Id);Assert(!button.IsEnabled,"Absent card enabled");bool rejected=false;try{app.PickStudent(app.Current.Id,student.Id);}catch{rejected=true;}Assert(rejected,"Absent forced pick accepted");student.Absent=absent;});
  // On a shared screen no teacher result window may be opened; otherwise one must exist.
  test("Teacher result echo is suppressed on shared screens; About includes supplied bio",()=>{app.ShowPickerResult("Test result","");Assert(app.SharedScreen?app.TeacherPickResult==null:app.TeacherPickResult!=null,"Wrong display routing");if(app.TeacherPickResult!=null)app.TeacherPickResult.Close();
   // Checks the About panel in both languages, then switches back to English.
   foreach(var lang in new[]{"en","zh-CN"}){app.Config.Language=lang;app.LoadLanguage();Assert(V2Checks.Descendants<TextBlock>(new AboutPanel(app)).Any(t=>t.Text==app.T("CreatorBio")),"Biography absent");}app.Config.Language="en";app.LoadLanguage();});
 }
}
}
