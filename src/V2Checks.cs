/*
 * Self-checks for the classroom companion, in two suites that each receive a caller-supplied test
 * delegate taking a name and a body. Domain checks data-level behaviour: migration, seating
 * layouts and favorites, grouping balance, pair rules, palettes and backup round trips. It uses
 * demo data and temporary directories. Native drives live WPF windows belonging to a shared
 * CompanionApp and changes its config and state, restoring most of it at the end of each check. A
 * check fails by throwing through Assert or Reject. Reflection helpers reach private members, and
 * Descendants walks the visual tree to prove which controls a window contains.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;

namespace ClassroomCompanion
{
    public static class V2Checks
    {
        /// <summary>
        /// Failure is reported only by throwing, so the test delegate sees a failed check as an
        /// exception carrying this message.
        /// </summary>
        static void Assert(bool condition, string message="Assertion failed") { if (!condition) throw new Exception(message); }
        /// <summary>
        /// Any exception type counts as a rejection. The Assert sits outside the try, so when the
        /// action returns normally its "Expected rejection" exception reaches the caller instead of
        /// being swallowed.
        /// </summary>
        static void Reject(Action action) { bool rejected=false; try { action(); } catch { rejected=true; } Assert(rejected, "Expected rejection"); }
        /// <summary>
        /// Each domain check is handed to the test delegate as a named lambda; none of them needs
        /// the running app.
        /// </summary>
        public static void Domain(Action<string, Action> test)
        {
            test("V3 migration backs up v1 and preserves awards, assets, colors and seating", () =>
            {
                // A Guid in the folder name keeps repeated runs apart. The assets subfolder exists
                // so the check can confirm that the migration backup includes it.
                var dir=Path.Combine(Path.GetTempPath(), "cc-v2-"+Guid.NewGuid()); Directory.CreateDirectory(Path.Combine(dir,"assets"));
                try
                {
                    // Builds a version 1 state by hand, with a free-text field, generated groups
                    // with one custom color, and a 4 by 5 row layout, so each of these must
                    // survive migration.
                    var old=new State { Version=1 };
                    var cls=Data.Demo(); old.Classes.Add(cls); cls.Students[0].Fields["Working style"]="Quiet";
                    cls.Groups=Grouping.Generate(cls,3,new List<Rule>(),new List<Placement>(),""); cls.Groups[0].Color="#123456";
                    cls.Seating=V2.Rows(4,5,15,2);
                    // The event returned here is compared by Id after migration, and the score
                    // must still be 4.
                    var e=Data.Award(old,cls,null,cls.Students[0],4,"Skills");
                    File.WriteAllText(Path.Combine(dir,"state.json"),Data.Json.Serialize(old));
                    File.WriteAllText(Path.Combine(dir,"assets","test.ccboard"),"board");
                    // Constructing the repository over a folder holding a version 1 state.json is
                    // what performs the migration checked below.
                    var r=new Repository(dir);
                    Assert(r.State.Version==3);
                    Assert(r.State.Events[0].Id==e.Id && Data.Score(r.State,cls.Id,cls.Students[0].Id)==4);
                    Assert(r.State.Classes[0].Groups[0].Color=="#123456");
                    Assert(r.State.Classes[0].Attributes.Any(d=>d.Name=="Skill" && d.Kind=="Rating"));
                    // The "Working style" category is expected to come from the free-text Fields
                    // entry set on the first student.
                    Assert(r.State.Classes[0].Attributes.Any(d=>d.Name=="Working style" && d.Kind=="Category"));
                    // The old Rows(4,5,…) seating becomes exactly one favorite with 4 × 5 = 20
                    // pieces of furniture.
                    Assert(r.State.SeatingFavorites.Single().Furniture.Count==20);
                    // Single() throws on zero or several matches, so exactly one backup zip must
                    // exist.
                    string backup=Directory.GetFiles(dir,"before-v3-migration-*.zip").Single();
                    using (var z=System.IO.Compression.ZipFile.OpenRead(backup))
                    {
                        // The zipped state.json must still be the unmigrated version 1 document.
                        using (var s=new StreamReader(z.GetEntry("state.json").Open())) Assert(Data.Json.Deserialize<State>(s.ReadToEnd()).Version==1);
                        Assert(z.GetEntry("assets/test.ccboard")!=null);
                    }
                    // Opening the already migrated folder a second time must not write another
                    // backup.
                    new Repository(dir); Assert(Directory.GetFiles(dir,"before-v3-migration-*.zip").Length==1);
                }
                finally { Directory.Delete(dir,true); }
            });
            test("Traditional rows create exactly four rows of five individual desks", () =>
            {
                // Four rows of five gives 20 single-seat desks.
                var f=V2.Rows(4,5,15,2); Assert(f.Count==20 && f.All(x=>x.Shape=="Desk" && x.Seats.Count==1));
                Assert(f.Select(x=>x.Y).Distinct().Count()==4 && f.Select(x=>x.X).Distinct().Count()==5);
                // With sorted distinct X positions, the gap between the second and third columns
                // must be wider than the gap between the first and second.
                var xs=f.Select(x=>x.X).Distinct().OrderBy(x=>x).ToList(); Assert(xs[2]-xs[1]>xs[1]-xs[0]);
                // Changing only the last argument from 2 to 5 must make Rows throw.
                Reject(()=>V2.Rows(4,5,15,5));
            });
            test("Seating favorites isolate empty layouts, named plans and missing students", () =>
            {
                // A 2 by 3 layout with only its first seat assigned, to the first demo student.
                var c=Data.Demo(); var f=V2.Rows(2,3,10,0); f[0].Seats[0].StudentId=c.Students[0].Id;
                // The last flag selects the kind of favorite. With false it is a class-free
                // layout: empty ClassId and cleared seats. With true it is a named plan that keeps
                // the class id and the assignments.
                var global=V2.Favorite("Rows",c,f,false); var plan=V2.Favorite("Literature Circle",c,f,true);
                Assert(global.ClassId=="" && global.Furniture[0].Seats[0].StudentId==""); Assert(plan.ClassId==c.Id && plan.Furniture[0].Seats[0].StudentId==c.Students[0].Id);
                // Moving the source desk after saving must not move the plan's desk, so the
                // favorite holds its own copy. Removing the student then leaves the plan's
                // assignment pointing at nobody.
                f[0].X=999; Assert(plan.Furniture[0].X!=999); c.Students.RemoveAt(0);
                // Loading reports one missing student and blanks that seat in the returned layout,
                // while the stored plan keeps its assignment.
                int missing; var applied=V2.LoadFavorite(plan,c,out missing); Assert(missing==1 && applied[0].Seats[0].StudentId==""); Assert(plan.Furniture[0].Seats[0].StudentId!="");
            });
            test("Mixed and similar rating objectives prefer opposite arrangements", () =>
            {
                var c=Data.Demo(); c.Students=c.Students.Take(6).ToList();
                // Three students rated 1 and three rated 5. EnsureDefinitions runs after the
                // values are set and before c.Attributes is passed to Balance.
                for(int i=0;i<6;i++) c.Students[i].Fields["Skill"]=i<3?"1":"5";
                V2.EnsureDefinitions(c);
                var same=new List<List<Student>>{c.Students.Take(3).ToList(),c.Students.Skip(3).ToList()};
                // Each team mixes both ratings (1,1,5 and 1,5,5), whereas "same" splits them into
                // all-1 and all-5 teams.
                var mixedTeams=new List<List<Student>>{new List<Student>{c.Students[0],c.Students[1],c.Students[3]}, new List<Student>{c.Students[2],c.Students[4],c.Students[5]}};
                var mixed=new List<GroupCriterion>{new GroupCriterion{Field="Skill",Mode="Mixed"}};
                var similar=new List<GroupCriterion>{new GroupCriterion{Field="Skill",Mode="Similar"}};
                // A lower Balance score is better. Mixed mode must prefer the mixed teams, and
                // Similar mode, on the next line, must prefer the uniform ones.
                Assert(V2.Balance(mixedTeams,mixed,c.Attributes)<V2.Balance(same,mixed,c.Attributes));
                Assert(V2.Balance(same,similar,c.Attributes)<V2.Balance(mixedTeams,similar,c.Attributes));
                // With Similar on Skill and two groups of three, generation must reach the all-1
                // and all-5 split exactly.
                var generated=Grouping.Generate(c,2,new List<Rule>(),new List<Placement>(),similar);
                Assert(generated.All(g=>c.Students.Where(s=>g.Members.Contains(s.Id)).Select(s=>s.Fields["Skill"]).Distinct().Count()==1));
            });
            test("Multiple mixed/similar fields retain hard constraints and ignore missing values", () =>
            {
                var c=Data.Demo(); c.Students=c.Students.Take(6).ToList();
                for(int i=0;i<6;i++) c.Students[i].Fields["Track"]=i%2==0?"A":"B";
                // Tracks alternate A, B, A…; the first student loses Skill so that a missing value
                // must be tolerated.
                c.Students[0].Fields.Remove("Skill"); V2.EnsureDefinitions(c);
                var criteria=new List<GroupCriterion>{new GroupCriterion{Field="Skill",Mode="Mixed"},new GroupCriterion{Field="Track",Mode="Similar"}};
                // Hard constraints: students 0 and 1 must be together, and student 0 is pinned to
                // group index 1.
                var rules=new List<Rule>{new Rule{A=c.Students[0].Id,B=c.Students[1].Id,Together=true}};
                var teams=Grouping.Generate(c,2,rules,new List<Placement>{new Placement{Student=c.Students[0].Id,Group=1}},criteria);
                // Soft criteria must not override the together rule or the placement, and six
                // students in two groups must split 3 and 3.
                Assert(teams[1].Members.Contains(c.Students[0].Id) && teams[1].Members.Contains(c.Students[1].Id));
                Assert(teams.All(g=>g.Members.Count==3));
                double b=V2.Balance(teams.Select(g=>c.Students.Where(s=>g.Members.Contains(s.Id)).ToList()).ToList(),criteria,c.Attributes);
                // A missing Skill value must not turn the balance score into NaN or infinity.
                Assert(!double.IsNaN(b) && !double.IsInfinity(b));
            });
            test("Multi-student rules reject transitive contradictions without partial mutation", () =>
            {
                var c=Data.Demo(); var ids=c.Students.Take(3).Select(s=>s.Id).ToList();
                // Adding "together" for three students stores two rules. Repeating the same call
                // adds nothing.
                V2.AddPairRule(c,ids,true); Assert(c.PairRules.Count==2); V2.AddPairRule(c,ids,true); Assert(c.PairRules.Count==2);
                // Marking students 1 and 2 apart contradicts their link through the together
                // rules. The call must throw and leave the rule count untouched.
                Reject(()=>V2.AddPairRule(c,new List<string>{ids[1],ids[2]},false)); Assert(c.PairRules.Count==2);
                // Apart for three students stores three rules, one per pair.
                c.PairRules.Clear(); V2.AddPairRule(c,ids,false); Assert(c.PairRules.Count==3);
            });
            test("Palette application updates groups and presets without changing memberships", () =>
            {
                // The preset holds its own copy of the groups, so the palette must be written to
                // both the live groups and the preset groups.
                var s=new State(); var c=Data.Demo(); c.Groups=Grouping.Generate(c,3,new List<Rule>(),new List<Placement>(),""); c.Presets.Add(new GroupPreset{Groups=Data.Copy(c.Groups)}); s.Classes.Add(c);
                // Two colors for three groups. Group 0 takes the first color and preset group 1
                // the second, while memberships stay as they were.
                var before=c.Groups[0].Members.ToList(); V2.ApplyPalette(s,new List<string>{"#123456","#654321"});
                Assert(c.Groups[0].Color=="#123456" && c.Presets[0].Groups[1].Color=="#654321");
                Assert(before.SequenceEqual(c.Groups[0].Members));
                // An invalid color is rejected, and the palette saved by the previous call stays
                // in place.
                Reject(()=>V2.ApplyPalette(s,new List<string>{"bad"})); Assert(s.Settings.Palette[0]=="#123456");
            });
            test("V2 backup restores preferences, fields and seating favorites", () =>
            {
                var dir=Path.Combine(Path.GetTempPath(),"cc-v2-"+Guid.NewGuid());
                try
                {
                    // A new repository in an empty folder still provides Classes[0], which the
                    // changes below rely on.
                    var r=new Repository(dir); r.State.Settings.IdleOpacity=.4; r.State.Settings.DockEdge="Left"; r.State.Settings.PickerGroups=true;
                    r.State.Classes[0].Criteria.Add(new GroupCriterion{Field="Skill",Mode="Similar"});
                    r.State.SeatingFavorites.Add(V2.Favorite("Rows",r.State.Classes[0],V2.Rows(4,5,10,0),false));
                    string b=Path.Combine(dir,"v2.zip"); r.Export(b);
                    // Flipping PickerGroups after export proves that Import restores it, and the
                    // remaining settings are checked too.
                    r.State.Settings.PickerGroups=false; r.Import(b);
                    Assert(r.State.Settings.PickerGroups && r.State.Settings.IdleOpacity==.4 && r.State.Settings.DockEdge=="Left");
                    Assert(r.State.SeatingFavorites.Single().Furniture.Count==20 && r.State.Classes[0].Criteria.Single().Mode=="Similar");
                }
                finally { Directory.Delete(dir,true); }
            });
        }

        /// <summary>
        /// These checks create and close real windows on the shared app, so they need the thread
        /// that owns its windows and must run one at a time.
        /// </summary>
        public static void Native(CompanionApp app, Action<string, Action> test)
        {
            test("Student picker and timer displays contain no configuration buttons", () =>
            {
                var picker=new PickerWindow(app); var timer=new TimerWindow(app);
                // Classroom-facing picker and timer windows must contain no buttons, and the
                // picker no combo boxes either.
                Assert(!Descendants<Button>((DependencyObject)picker.Content).Any());
                Assert(!Descendants<ComboBox>((DependencyObject)picker.Content).Any());
                Assert(!Descendants<Button>((DependencyObject)timer.Content).Any());
                picker.Close(); timer.Close();
            });
            test("Teacher picker preferences are saved without launching an activity", () =>
            {
                // UpdateLayout builds the visual tree so Descendants can find the two combo boxes.
                var w=new QuickWindow(app,"Picker"); app.ShowTeacher(w); w.UpdateLayout();
                var boxes=Descendants<ComboBox>((DependencyObject)w.Content).ToList(); Assert(boxes.Count==2);
                // Changing the selections writes straight into app.Config with no launch step. The
                // settings are restored and saved afterwards.
                boxes[0].SelectedIndex=1; boxes[1].SelectedIndex=1;
                Assert(app.Config.PickerGroups && !app.Config.PickerAnimated);
                w.Close(); app.Config.PickerGroups=false; app.Config.PickerAnimated=true; app.Save();
            });
            test("Picker launches immediately from saved preferences and timer starts on selection", () =>
            {
                app.Config.PickerGroups=true; app.Config.PickerAnimated=false; app.LaunchPicker();
                // Waits 1700 ms so the picker can open and choose.
                V31Checks.Wait(1700); Assert(app.Picker!=null);
                // Reads the private "mode" and "result" fields. Groups mode (index 1) must be
                // preselected, and the result must be one of the current group names.
                var mode=(ComboBox)Get(app.Picker,"mode"); var result=(TextBlock)Get(app.Picker,"result");
                Assert(mode.SelectedIndex==1 && app.Current.Groups.Any(g=>g.Name==result.Text));
                app.Picker.Close(); app.Config.PickerGroups=false; app.Config.PickerAnimated=true;
                // StartTimer returns true, and the timer runs immediately with 120 as its starting
                // value.
                Assert(app.StartTimer(120)); Assert(app.Timer.Running && app.Timer.Initial==120); app.Timer.Close();
            });
            test("Toolbar idle fading, menu hold and docking reveal restore full toolbar", () =>
            {
                // Clearing any running opacity animation lets the private Idle step set the
                // opacity that is measured after 400 ms.
                app.Toolbar.BeginAnimation(UIElement.OpacityProperty,null); Invoke(app.Toolbar,"Idle");
                // Hover or keyboard focus is accepted instead, because a real pointer over the
                // toolbar keeps it fully visible.
                V31Checks.Wait(400); Assert(Math.Abs(app.Toolbar.Opacity-app.Config.IdleOpacity)<.01 || app.Toolbar.IsMouseOver || app.Toolbar.IsKeyboardFocusWithin,"Idle opacity: "+app.Toolbar.Opacity+", hover: "+app.Toolbar.IsMouseOver);
                // Holding the toolbar for an open menu must clear the private tucked flag.
                app.Toolbar.Hold(true); Assert(!(bool)Get(app.Toolbar,"tucked"),"Toolbar remained tucked after menu opened"); app.Toolbar.Hold(false);
                app.Config.DockEdge="Left"; app.Config.AutoHide=true;
                Invoke(app.Toolbar,"Tuck");
                // When docked left with auto-hide, tucking shrinks the toolbar to an 18-pixel
                // strip unless the pointer is over it.
                Assert(Math.Abs(app.Toolbar.Width-18)<1 || app.Toolbar.IsMouseOver,"Tucked width: "+app.Toolbar.Width+", hover: "+app.Toolbar.IsMouseOver);
                app.Toolbar.Reveal(); Assert(app.Toolbar.Height>app.Toolbar.Width,"Side toolbar is not vertical");
                // Returns the toolbar to floating without auto-hide and rebuilds it.
                app.Config.DockEdge="Floating"; app.Config.AutoHide=false; app.Toolbar.Build();
            });
            test("Skill paste validates the whole block before committing and supports bulk columns", () =>
            {
                var c=app.Current; V2.EnsureDefinitions(c);
                var editor=new SkillEditor(app); var w=new Window{Width=900,Height=600,Content=editor}; app.ShowTeacher(w);
                // The text is pasted from row 0, column 0; each newline-separated value goes to
                // the next student.
                editor.PasteValues(0,0,"2\n4");
                Assert(c.Students[0].Fields["Skill"]=="2" && c.Students[1].Fields["Skill"]=="4");
                // 999 is out of range, so the whole block is refused, including the valid 3, and
                // the first student keeps 2.
                Reject(()=>editor.PasteValues(0,0,"3\n999")); Assert(c.Students[0].Fields["Skill"]=="2");
                w.Close();
            });
            test("Group drag/move rejects locked students and preserves class records", () =>
            {
                var c=app.Current; c.Groups=Grouping.Generate(c,3,new List<Rule>(),new List<Placement>(),"");
                // A placement pins the student to group 0, which must block the move. Clearing
                // placements lets the same move succeed.
                string student=c.Groups[0].Members[0]; c.Placements.Add(new Placement{Student=student,Group=0});
                var p=new GroupWorkspace(app); Reject(()=>p.Move(student,c.Groups[1].Id));
                c.Placements.Clear(); p.Move(student,c.Groups[1].Id);
                Assert(!c.Groups[0].Members.Contains(student) && c.Groups[1].Members.Contains(student));
            });
            test("Award notifications queue without focusing and undo cancels or corrects", () =>
            {
                var q=new NotificationQueue(app); app.Config.ToastEnabled=true; app.Config.ToastSound=false;
                var one=new PointEvent{Amount=2,RecipientNames=new List<string>{"Alex"}};
                var two=new PointEvent{Amount=-1,RecipientNames=new List<string>{"Bella"}};
                q.Enqueue(one,false); q.Enqueue(two,false);
                // The first enqueued event becomes Current and the second waits in Pending.
                Assert(q.Current.Event.Id==one.Id && q.Pending.Single().Event.Id==two.Id);
                // Undoing the pending event just drops it. Undoing the displayed one leaves a
                // Current toast marked as a correction.
                q.Undo(two); Assert(q.Pending.Count==0); q.Undo(one);
                Assert(q.Current!=null && q.Current.Correction); q.Dispose();
            });
            test("Seating teacher editor publishes an independent read-only snapshot", () =>
            {
                var w=new SeatingWindow(app); app.ShowTeacher(w);
                // Replaces the private furniture list, renders it, then opens the classroom view.
                Set(w,"furniture",V2.Rows(4,5,10,0)); Invoke(w,"Render"); Invoke(w,"ShowLayout");
                var classroom=(Window)Get(w,"classroomView"); Assert(classroom!=null && classroom.IsVisible);
                Assert(!Descendants<Button>((DependencyObject)classroom.Content).Any());
                var image=(System.Windows.Controls.Image)Get(w,"classroomImage"); var original=image.Source;
                var furniture=(List<Furniture>)Get(w,"furniture"); furniture[0].X+=30;
                // Editing and re-rendering must leave the classroom image untouched. Only Publish
                // swaps in a new Source.
                Invoke(w,"Render"); Assert(ReferenceEquals(original,image.Source));
                Invoke(w,"Publish"); Assert(!ReferenceEquals(original,image.Source));
                classroom.Close(); w.Close();
            });
            test("Whiteboard tools stay teacher-side and controller closure safely closes the board", () =>
            {
                app.OpenBoard(); var board=app.Board;
                // The board's controller is the teacher window whose Tag is the board itself.
                var controls=app.TeacherWindows.First(w=>w.Tag==board);
                Assert(Descendants<Button>((DependencyObject)controls.Content).Any());
                Assert(!Descendants<Button>((DependencyObject)board.Content).Any());
                // Closing the controller must also hide the board and clear app.Board.
                controls.Close(); Assert(app.Board==null && !board.IsVisible);
            });
            test("Display recovery hides private panels until explicitly reopened", () =>
            {
                app.OpenManager("Groups"); var picker=new QuickWindow(app,"Picker"); app.ShowTeacher(picker);
                // Calls the private DisplayChanged handler with a null sender, then lets queued
                // dispatcher work run before checking visibility.
                Invoke(app,"DisplayChanged",null,EventArgs.Empty); Pump();
                Assert(!app.Manager.IsVisible && app.TeacherWindows.All(w=>!w.IsVisible)); Assert(app.Toolbar.IsVisible);
                picker.Close(); app.Manager.Close();
            });
            test("Background grouping resets only its class's group selection round", () =>
            {
                var first=app.Current; var second=new Classroom{Name="Another class"};
                app.Repo.State.Classes.Add(second); app.Config.SelectedClass=second.Id;
                var firstRound=new PickRound(); var secondRound=new PickRound();
                // Round keys join a class id with "groups" or "students". Only the first class's
                // groups round should be removed. The second class's groups round and the first
                // class's students round are kept for identity checks.
                app.Rounds[second.Id+"groups"]=firstRound; app.Rounds[first.Id+"groups"]=new PickRound(); app.Rounds[first.Id+"students"]=secondRound;
                // The first class changes while the second is selected, as happens during
                // background grouping.
                app.ChangedMembership(true,first);
                Assert(!app.Rounds.ContainsKey(first.Id+"groups"));
                Assert(ReferenceEquals(app.Rounds[second.Id+"groups"],firstRound) && ReferenceEquals(app.Rounds[first.Id+"students"],secondRound));
                // Restores the selected class, removes the extra class and its round, and saves.
                app.Config.SelectedClass=first.Id; app.Repo.State.Classes.Remove(second); app.Rounds.Remove(second.Id+"groups"); app.Save();
            });
        }
        /// <summary>
        /// Reads a private instance field by name. GetField returns null for an unknown name, so
        /// the GetValue call then throws.
        /// </summary>
        static object Get(object o,string name)
        {
            return o.GetType().GetField(name,BindingFlags.Instance|BindingFlags.NonPublic).GetValue(o);
        }
        /// <summary>
        /// Runs a nested message loop that ends once the dispatcher reaches ApplicationIdle, so
        /// work queued at higher priority is processed first.
        /// </summary>
        static void Pump()
        {
            var frame=new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,new Action(()=>{ frame.Continue=false; }));
            Dispatcher.PushFrame(frame);
        }
        static void Set(object o,string name,object value) { o.GetType().GetField(name,BindingFlags.Instance|BindingFlags.NonPublic).SetValue(o,value); }
        /// <summary>
        /// DeclaredOnly limits the search to methods declared on the object's own runtime type.
        /// Extra arguments map to parameters in order, as in the (null, EventArgs.Empty) handler
        /// call.
        /// </summary>
        static object Invoke(object o,string name,params object[] values) { return o.GetType().GetMethod(name,BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.DeclaredOnly).Invoke(o,values); }
        /// <summary>
        /// Lazy, depth-first walk of the visual tree only, so content that has not been laid out
        /// yet is not found. A null root yields nothing.
        /// </summary>
        public static IEnumerable<T> Descendants<T>(DependencyObject root) where T:DependencyObject
        {
            if(root==null) yield break;
            for(int i=0;i<VisualTreeHelper.GetChildrenCount(root);i++)
            {
                var child=VisualTreeHelper.GetChild(root,i);
                if(child is T t) yield return t;
                foreach(var nested in Descendants<T>(child)) yield return nested;
            }
        }
    }
}
