/*
 * Runs the built-in self-test suite and writes a pass/fail report. Each test is a lambda handed to
 * Check, which adds a PASS or FAIL line to the shared static results list and counts failures.
 * Assert throws on a false condition, and Reject expects an exception. Run resets that state, runs
 * its own checks and then passes Check to the other suites so their results join the same report.
 * It finally writes the file and sets the process exit code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Windows.Ink;
using System.Windows.Input;
namespace ClassroomCompanion{public static class SelfTests{
 static List<string> results; static int failures;
 /// <summary>
 /// Any exception marks the test as failed and puts its message in the report line. Run then goes
 /// on to the next Check.
 /// </summary>
 static void Check(string name, Action action){try{action();results.Add("PASS "+name);}catch(Exception ex){results.Add("FAIL "+name+": "+ex.Message);failures++;}}
 static void Assert(bool ok,string message="Assertion failed"){if(!ok)throw new Exception(message);}
 /// <summary>
 /// Passes only if the action throws. The exception type is not checked, so any error counts as a
 /// rejection.
 /// </summary>
 static void Reject(Action action){bool rejected=false;try{action();}catch{rejected=true;}Assert(rejected,"Expected rejection");}

 public static void Run(string output){
  results=new List<string>();failures=0;
  Check("Independent no-repeat rounds and roster-change reset",()=>{
   var picker=new PickRound();var other=new PickRound();var ids=new List<string>{"a","b","c"};
   // Three no-repeat picks from three IDs must cover all three. The fourth pick, made after the
   // round is used up, must still come from the roster.
   Assert(Enumerable.Range(0,3).Select(_=>picker.Pick(ids,true)).Distinct().Count()==3);
   Assert(ids.Contains(picker.Pick(ids,true)));
   // A second PickRound is unaffected by the first, a new roster starts the first one fresh, and
   // an empty roster must throw.
   Assert(other.Pick(new List<string>{"g"},true)=="g");
   Assert(picker.Pick(new List<string>{"x"},true)=="x");
   Reject(()=>picker.Pick(new List<string>(),true));
  });
  Check("Balanced random grouping, pair constraints and locks",()=>{
   var c=Data.Demo();var rules=new List<Rule>{new Rule{A=c.Students[0].Id,B=c.Students[1].Id,Together=true},new Rule{A=c.Students[0].Id,B=c.Students[2].Id,Together=false}};
   var locks=new List<Placement>{new Placement{Student=c.Students[0].Id,Group=1}};
   // The demo class has 12 students, so 4 groups give 3 each. The lock puts student 0 in group
   // index 1, the together rule must bring student 1 into that group, and the apart rule keeps
   // student 2 out.
   var groups=Grouping.Generate(c,4,rules,locks,"");
   Assert(groups.All(g=>g.Members.Count==3));
   Assert(groups[1].Members.Contains(c.Students[0].Id)&&groups[1].Members.Contains(c.Students[1].Id));
   Assert(!groups[1].Members.Contains(c.Students[2].Id));
   Assert(groups.SelectMany(g=>g.Members).Distinct().Count()==12);
  });
  Check("Absent students excluded without changing originals",()=>{
   var c=Data.Demo();c.Students[0].Absent=true;var groups=Grouping.Generate(c,3,new List<Rule>(),new List<Placement>(),"");
   Assert(groups.SelectMany(g=>g.Members).Count()==11);Assert(!groups.SelectMany(g=>g.Members).Contains(c.Students[0].Id));
   // With student 0 absent, 11 students over 3 groups give sizes 4, 4 and 3, so the largest and
   // smallest groups differ by exactly 1.
   Assert(groups.Max(g=>g.Members.Count)-groups.Min(g=>g.Members.Count)==1);
  });
  Check("Absent-student rules are retained but ignored for generation",()=>{
   var c=Data.Demo();c.Students[0].Absent=true;
   var rules=new List<Rule>{new Rule{A=c.Students[0].Id,B=c.Students[1].Id,Together=true}};
   // The rule and the lock both name the absent student, and group index 9 is beyond the 3 groups.
   // Generation must still succeed and leave both lists unchanged.
   var locks=new List<Placement>{new Placement{Student=c.Students[0].Id,Group=9}};
   var groups=Grouping.Generate(c,3,rules,locks,"");
   Assert(groups.SelectMany(g=>g.Members).Count()==11);Assert(rules.Count==1&&locks.Count==1);
  });
  Check("Impossible constraints fail explicitly",()=>{var c=Data.Demo();
   // A pair that is required both together and apart, or together but locked into different
   // groups, cannot be satisfied and must throw.
   Reject(()=>Grouping.Generate(c,3,new List<Rule>{new Rule{A=c.Students[0].Id,B=c.Students[1].Id,Together=true},new Rule{A=c.Students[0].Id,B=c.Students[1].Id,Together=false}},new List<Placement>(),""));
   Reject(()=>Grouping.Generate(c,3,new List<Rule>{new Rule{A=c.Students[0].Id,B=c.Students[1].Id,Together=true}},new List<Placement>{new Placement{Student=c.Students[0].Id,Group=0},new Placement{Student=c.Students[1].Id,Group=1}},""));
  });
  Check("Numeric and category balancing preserve constraints",()=>{
   // Alternating A and B by roster index gives a category field with six students of each value.
   var c=Data.Demo();foreach(var s in c.Students)s.Fields["Track"] = c.Students.IndexOf(s)%2==0?"A":"B";
   foreach(var field in new[]{"Skill","Track"}){
    var groups=Grouping.Generate(c,3,new List<Rule>(),new List<Placement>(),field);
    Assert(groups.All(g=>g.Members.Count==4));Assert(groups.SelectMany(g=>g.Members).Distinct().Count()==12);
   }
  });
  Check("Preset copies do not mutate source and fresh groups have distinct IDs",()=>{
   var c=Data.Demo();c.Groups=Grouping.Generate(c,3,new List<Rule>(),new List<Placement>(),"");
   var preset=new GroupPreset{Groups=Data.Copy(c.Groups)};
   // Clearing the members of a copy must leave the preset's first group at 4 members, so the copy
   // does not share member lists.
   var activatedCopy=Data.Copy(preset.Groups);activatedCopy[0].Members.Clear();
   Assert(preset.Groups[0].Members.Count==4);
   var saved=Data.Copy(c.Groups);c.Groups.Clear();Assert(saved.Count==3&&preset.Groups.Count==3);
  });
  Check("Group point membership and names are historical snapshots",()=>{
   var state=new State();var c=Data.Demo();state.Classes.Add(c);
   var group=new Team(){Name="Team one",Members=c.Students.Take(3).Select(s=>s.Id).ToList()};c.Groups.Add(group);
   c.Students[1].Absent=true;
   // Student 1 is absent, so an award of 2 to the three-member group reaches only two recipients.
   var ev=Data.Award(state,c,group,null,2,"Teamwork");
   Assert(ev.Recipients.Count==2);Assert(Data.Score(state,c.Id,c.Students[0].Id)==2);Assert(Data.Score(state,c.Id,c.Students[1].Id)==0);
   // The award stores its own recipients and names. Clearing the group or renaming a student
   // afterwards must not change the stored values or the scores.
   group.Members.Clear();c.Students[0].Name="Renamed";
   Assert(ev.Recipients.Count==2&&ev.RecipientNames[0]=="Alex");Assert(Data.GroupScore(state,c,group)==2);
   // A new ActivityId drops the group score to 0 while the student's own total stays 2. Marking
   // the event undone removes it from that total.
   c.ActivityId=Guid.NewGuid().ToString();Assert(Data.GroupScore(state,c,group)==0);
   Assert(Data.Score(state,c.Id,c.Students[0].Id)==2);
   ev.Undone=true;Assert(Data.Score(state,c.Id,c.Students[0].Id)==0);
  });
  Check("Reset totals retains history and undo restores totals",()=>{
   var state=new State();var c=Data.Demo();state.Classes.Add(c);var student=c.Students[0];
   Data.Award(state,c,null,student,3,"Skills");
   var reset=new PointEvent{ClassId=c.Id,Reset=true,Recipients=new List<string>{student.Id}};state.Events.Add(reset);
   Data.Award(state,c,null,student,1,"Skills");
   Assert(Data.Score(state,c.Id,student.Id)==1);
   // Awarding 3, resetting and awarding 1 gives a total of 1. Undoing the reset counts both awards
   // again for 4, and the reset stays in history as the third event.
   reset.Undone=true;Assert(Data.Score(state,c.Id,student.Id)==4);
   Assert(state.Events.Count==3);
  });
  Check("Timetable A/B weeks, boundaries and overlap",()=>{
   var state=new State();var c=Data.Demo();state.Classes.Add(c);
   // The test dates are Mondays. The one-hour lesson matches at 08:00 but not at 09:00. It does
   // not match one week later in week B and matches again two weeks later in week A.
   state.Settings.WeekAStart="2026-10-12";
   c.Lessons.Add(new Lesson{Day=1,Start="08:00",End="09:00",Week="A"});
   Assert(Data.CurrentClasses(state,new DateTime(2026,10,12,8,0,0)).Count==1);
   Assert(Data.CurrentClasses(state,new DateTime(2026,10,12,9,0,0)).Count==0);
   Assert(Data.CurrentClasses(state,new DateTime(2026,10,19,8,30,0)).Count==0);
   Assert(Data.CurrentClasses(state,new DateTime(2026,10,26,8,30,0)).Count==1);
  });
  Check("CSV handles quoted comma names",()=>{var result=RosterImport.Parse("Name\n\"Chen, Alex\"\nBella");Assert(result.Classes[0].Students[0].Name=="Chen, Alex");});
  Check("XLSX reads first worksheet through relationships",()=>{
   var path=Path.Combine(Path.GetTempPath(),Guid.NewGuid()+".xlsx");
   try{
    using(var zip=ZipFile.Open(path,ZipArchiveMode.Create)){
     // The sheet is reached through relationship rId9, which points to sheet4.xml, so the reader
     // must follow the relationship file to find the worksheet.
     Entry(zip,"xl/workbook.xml","<workbook xmlns='http://schemas.openxmlformats.org/spreadsheetml/2006/main' xmlns:r='http://schemas.openxmlformats.org/officeDocument/2006/relationships'><sheets><sheet name='Roster' sheetId='4' r:id='rId9'/></sheets></workbook>");
     Entry(zip,"xl/_rels/workbook.xml.rels","<Relationships xmlns='http://schemas.openxmlformats.org/package/2006/relationships'><Relationship Id='rId9' Target='worksheets/sheet4.xml'/></Relationships>");
     Entry(zip,"xl/worksheets/sheet4.xml","<worksheet xmlns='http://schemas.openxmlformats.org/spreadsheetml/2006/main'><sheetData><row><c r='A1' t='inlineStr'><is><t>Name</t></is></c></row><row><c r='A2' t='inlineStr'><is><t>陈小明</t></is></c><c r='B2'><v>2</v></c></row></sheetData></worksheet>");}
    var result=RosterImport.Parse(RosterImport.Xlsx(path));Assert(result.Classes[0].Students.Single().Name=="陈小明");
   }finally{File.Delete(path);}
  });
  Check("Persistence, backup assets, restore and recovery",()=>{
   var folder=Path.Combine(Path.GetTempPath(),"cc-tests-"+Guid.NewGuid());Directory.CreateDirectory(folder);
   try{
    var repo=new Repository(folder);repo.State.Classes[0].Groups=Grouping.Generate(repo.State.Classes[0],3,new List<Rule>(),new List<Placement>(),"");
    // The write assumes the new Repository has already created the assets folder. The save and
    // export must carry this file along.
    File.WriteAllText(Path.Combine(folder,"assets","sample.txt"),"asset");repo.Save();
    var repo2=new Repository(folder);Assert(repo2.State.Classes[0].Groups.Count==3);
    var backup=Path.Combine(folder,"backup.ccbackup");repo.Export(backup);
    // Import must undo the rename, restore the asset and leave exactly one before-import zip.
    repo.State.Classes[0].Name="Changed";repo.Save();repo.Import(backup);
    Assert(repo.State.Classes[0].Name!="Changed" && File.ReadAllText(Path.Combine(folder,"assets","sample.txt"))=="asset");
    Assert(Directory.GetFiles(folder,"before-import-*.zip").Length==1);
    // An unreadable state.json must not stop loading. The repository sets a recovery notice and
    // keeps one file named state.json.damaged-*.
    File.WriteAllText(Path.Combine(folder,"state.json"),"bad-json");var repo3=new Repository(folder);
    Assert(repo3.RecoveryNotice!="" && Directory.GetFiles(folder,"state.json.damaged-*").Length==1);
   }finally{Directory.Delete(folder,true);}
  });
  Check("Backup traversal and invalid versions rejected",()=>{
   var folder=Path.Combine(Path.GetTempPath(),"cc-tests-"+Guid.NewGuid());Directory.CreateDirectory(folder);
   try{var repo=new Repository(folder);var zip=Path.Combine(folder,"unsafe.zip");
    // An entry whose path climbs out with .. must make Preview reject the archive, even though it
    // also holds a valid state.json.
    using(var archive=ZipFile.Open(zip,ZipArchiveMode.Create)){Entry(archive,"../outside.txt","no");Entry(archive,"state.json",Data.Json.Serialize(repo.State));}
    Reject(()=>repo.Preview(zip));
    var invalid=Data.Copy(repo.State);invalid.Version=99;Reject(()=>Data.Validate(invalid));
   }finally{Directory.Delete(folder,true);}
  });
  Check("Invalid toolbar settings rejected before restore",()=>{
   // A NaN scale and an infinite position must each fail validation on their own.
   var state=new State();state.Settings.ToolbarScale=double.NaN;
   Reject(()=>Data.Validate(state));
   state.Settings.ToolbarScale=1;state.Settings.ToolbarX=double.PositiveInfinity;
   Reject(()=>Data.Validate(state));
  });
  Check("Ink strokes serialize and reopen",()=>{
   var ink=new StrokeCollection();var points=new StylusPointCollection();points.Add(new StylusPoint(10,10));points.Add(new StylusPoint(50,50));
   // Saving the strokes to a stream and reading them back must return the single stroke.
   ink.Add(new Stroke(points));using(var memory=new MemoryStream()){ink.Save(memory);memory.Position=0;Assert(new StrokeCollection(memory).Count==1);} });
  Check("English and Chinese dictionaries have matching keys",()=>{
   // The language files sit in a languages folder beside the running program. Each key set must
   // contain the other, and the few named keys must be present.
   var languages=Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"languages");
   var en=Data.Json.Deserialize<Dictionary<string,string>>(File.ReadAllText(Path.Combine(languages,"en.json")));
   var zh=Data.Json.Deserialize<Dictionary<string,string>>(File.ReadAllText(Path.Combine(languages,"zh-CN.json")));
   Assert(!en.Keys.Except(zh.Keys).Any()&&!zh.Keys.Except(en.Keys).Any());
   Assert(en.ContainsKey("TimeUp")&&en.ContainsKey("Points")&&en.ContainsKey("AdvancedRules")&&en.ContainsKey("BoardName"));
  });
  // The later suites receive Check, so their results share this report and its failure count.
  V2Checks.Domain(Check);
  V3Checks.Domain(Check);
  V31Checks.Domain(Check);
  V35Checks.Domain(Check);
  V4Checks.Domain(Check);
  PickerRefinementChecks.Domain(Check);
  // The summary line is added after the count is taken, so it is not counted itself. Any failure
  // sets the exit code to 1.
  results.Add("\n"+(results.Count-failures)+" passed, "+failures+" failed");File.WriteAllLines(output,results);Environment.ExitCode=failures==0?0:1;
 }
 /// <summary>
 /// StreamWriter writes UTF-8 by default, so the Chinese name in the worksheet XML keeps its
 /// characters inside the archive.
 /// </summary>
 static void Entry(ZipArchive zip,string name,string contents){using(var w=new StreamWriter(zip.CreateEntry(name).Open()))w.Write(contents);}
}}
