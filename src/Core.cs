/*
 * Keeps a classroom app's saved state as one JSON file under a root folder, alongside an assets
 * folder. It checks that state before every write and rebuilds point totals by replaying a
 * point-event log over stored balances. It also works out which classes are in session from an A/B
 * week cycle and draws random students without repeats. The Repository constructor loads, recovers
 * or seeds the state and must run first. Save, Export and Import all go through Validate, so
 * invalid state never reaches disk.
 */
namespace ClassroomCompanion;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Web.Script.Serialization;

public static class Data
{
 /// <summary>
 /// Serializer limits are raised so large states and deeply nested records can round-trip.
 /// </summary>
 public static JavaScriptSerializer Json=new JavaScriptSerializer{MaxJsonLength=100000000,RecursionLimit=150};
 /// <summary>
 /// Deep-copies by a JSON round-trip, so only members the serializer handles survive the copy.
 /// </summary>
 public static T Copy<T>(T v){return Json.Deserialize<T>(Json.Serialize(v));}
 /// <summary>
 /// Throws on the first problem it finds and never repairs anything. Versions 1 to 3 are accepted,
 /// with extra checks for version 2 and up.
 /// </summary>
 public static void Validate(State s){if(s==null||(s.Version!=1&&s.Version!=2&&s.Version!=3)||s.Settings==null||s.Classes==null||s.Events==null)throw new Exception("Unsupported or invalid backup version.");
  if(s.Version>=2)V2.Validate(s);
  if(s.Version==3)V3.Validate(s);
  var ids=new HashSet<string>();foreach(var c in s.Classes){if(c==null||string.IsNullOrWhiteSpace(c.Id)||!ids.Add(c.Id)||c.Students==null||c.Groups==null||c.Presets==null||c.Seating==null||c.Lessons==null||c.PairRules==null||c.Placements==null)throw new Exception("Invalid class records.");var sids=new HashSet<string>();foreach(var st in c.Students){if(st==null||string.IsNullOrWhiteSpace(st.Id)||!sids.Add(st.Id)||string.IsNullOrWhiteSpace(st.Name)||st.Fields==null)throw new Exception("Invalid student records.");}
   ValidateTeams(c.Groups);
   foreach(var p in c.Presets){if(p==null||p.Groups==null)throw new Exception("Invalid preset.");ValidateTeams(p.Groups);}
   // Lesson times must parse, fall within one day and have the end strictly after the start. Day
   // is 0 to 6, matching DayOfWeek with Sunday as 0.
   foreach(var le in c.Lessons){TimeSpan a,b;if(le.Day<0||le.Day>6||!TimeSpan.TryParse(le.Start,out a)||!TimeSpan.TryParse(le.End,out b)||a<TimeSpan.Zero||b>TimeSpan.FromDays(1)||b<=a||!new[]{"Every","A","B"}.Contains(le.Week))throw new Exception("Invalid lesson time.");}
   foreach(var f in c.Seating)if(f==null||f.Seats==null||double.IsNaN(f.X)||double.IsInfinity(f.X)||double.IsNaN(f.Y)||double.IsInfinity(f.Y)||f.Seats.Count>100)throw new Exception("Invalid seating plan.");}
  foreach(var e in s.Events)if(e==null||e.Recipients==null||e.RecipientNames==null)throw new Exception("Invalid point history.");
  if(double.IsNaN(s.Settings.ToolbarScale)||double.IsInfinity(s.Settings.ToolbarScale)||s.Settings.ToolbarScale<0.7||s.Settings.ToolbarScale>1.8||double.IsNaN(s.Settings.ToolbarWidth)||s.Settings.ToolbarWidth<110||s.Settings.ToolbarWidth>5000||double.IsNaN(s.Settings.ToolbarX)||double.IsInfinity(s.Settings.ToolbarX)||double.IsNaN(s.Settings.ToolbarY)||double.IsInfinity(s.Settings.ToolbarY))throw new Exception("Invalid toolbar settings.");
  if(s.Settings.Tools==null||s.Settings.TimerPresets==null||s.Settings.Categories==null||s.Settings.TimerPresets.Any(t=>t<1||t>86400))throw new Exception("Invalid settings.");
 }
 /// <summary>
 /// Group ids must be unique within one list, and a member id may appear in only one group of that
 /// list. Presets are checked separately, so the same student can sit in a live group and in a
 /// preset.
 /// </summary>
 private static void ValidateTeams(List<Team> groups){var ids=new HashSet<string>();var names=new HashSet<string>();foreach(var g in groups){if(g==null||string.IsNullOrWhiteSpace(g.Id)||!ids.Add(g.Id)||g.Members==null)throw new Exception("Invalid groups.");foreach(var m in g.Members){if(!names.Add(m))throw new Exception("A student appears in more than one group.");}}}
 public static Classroom Demo()
 {
  var c=new Classroom{Name="Demo • 示例班级"};string[] names={"Alex","Bella","Charlie","Daisy","Ethan","Freya","Grace","Henry","Iris","Jack","Kai","Lily"};
  foreach(var n in names){var st=new Student{Name=n};st.Fields["Skill"]=((c.Students.Count%3)+1).ToString();c.Students.Add(st);}
  return c;
 }
 /// <summary>
 /// Starts from the stored balance, or 0, and replays the class's non-undone events in list order.
 /// A reset event zeroes the running total. For example, balance 5, then +2, reset, +3 gives 3.
 /// </summary>
 public static int Score(State s,string cid,string sid)
 {
  var c=s.Classes.FirstOrDefault(z=>z.Id==cid);
  var baseScore=c!=null&&c.PointBalances.ContainsKey(sid)?c.PointBalances[sid]:0;
  foreach(var e in s.Events.Where(e=>e.ClassId==cid&&!e.Undone&&e.Recipients.Contains(sid))){if(e.Reset)baseScore=0;else baseScore+=e.Amount;}
  return baseScore;
 }
 /// <summary>
 /// The stored group balance counts only while the recorded activity is still the current one.
 /// Reset events are skipped here rather than zeroing the total, so with balance 4 and events +2
 /// and +3 in the current activity the result is 9.
 /// </summary>
 public static int GroupScore(State s,Classroom c,Team g)
 {
  var total=c.GroupBalanceActivity==c.ActivityId&&c.GroupBalances.ContainsKey(g.Id)?c.GroupBalances[g.Id]:0;
  total+=s.Events.Where(e=>!e.Undone&&e.ClassId==c.Id&&e.GroupId==g.Id&&e.ActivityId==c.ActivityId&&!e.Reset).Sum(e=>e.Amount);
  return total;
 }
 public static PointEvent Award(State s, Classroom c, Team g, Student st, int amount, string category)
 {
  // Without a group, the single student is credited even if absent. With a group, only present
  // members are credited. Recipient ids and names are stored on the event, so later roster changes
  // don't alter its history.
  var members=g==null?new List<Student>{st}:c.Students.Where(x=>!x.Absent && g.Members.Contains(x.Id)).ToList();if(members.Count==0)throw new Exception("No present students in this group.");var e=new PointEvent{ClassId=c.Id,GroupId=g==null?"":g.Id,GroupName=g==null?"":g.Name,ActivityId=c.ActivityId,Amount=amount,Category=category,Recipients=members.Select(x=>x.Id).ToList(),RecipientNames=members.Select(x=>x.Name).ToList()};s.Events.Add(e);return e;
 }
 public static List<Classroom> CurrentClasses(State s, DateTime now)
 {
  DateTime week;
  if(!DateTime.TryParseExact(s.Settings.WeekAStart,"yyyy-MM-dd",CultureInfo.InvariantCulture,DateTimeStyles.None,out week))week=new DateTime(2026,10,12);
  // Whole weeks since the A-week start use floor, and ((weeks%2+2)%2) keeps negative counts at 0
  // or 1. For example, 3 days before the start gives -1, which is week B.
  int weeks=(int)Math.Floor((now.Date-week.Date).TotalDays/7);var current=((weeks%2+2)%2)==0?"A":"B";
  // Start is inclusive and End is exclusive, so back-to-back lessons never both match.
  return s.Classes.Where(c=>c.Lessons.Any(l=>l.Day==(int)now.DayOfWeek && (l.Week=="Every"||l.Week==current) && now.TimeOfDay>=TimeSpan.Parse(l.Start) && now.TimeOfDay<TimeSpan.Parse(l.End))).ToList();
 }
}

public class Repository
{
 public string Root; public State State; public string RecoveryNotice="";
 public Repository(string root)
 {
  Root=Path.GetFullPath(root);Directory.CreateDirectory(Root);Directory.CreateDirectory(Path.Combine(Root,"assets"));
  string f=Path.Combine(Root,"state.json");
  if(File.Exists(f))
  {
   try{State=Data.Json.Deserialize<State>(File.ReadAllText(f));Data.Validate(State);}
   catch(Exception ex){string previous=f+".previous";if(!File.Exists(previous))throw new Exception("Cannot read saved data. Original files were preserved. "+ex.Message);State=Data.Json.Deserialize<State>(File.ReadAllText(previous));Data.Validate(State);File.Copy(f,f+".damaged-"+Guid.NewGuid(),false);RecoveryNotice="Recovered the previous saved copy. The damaged file was preserved.";}
   if(State.Version<3)
   {
    // Before an older state is migrated, the unmigrated state and all assets are zipped, so the
    // upgrade can be undone by hand.
    string backup=Path.Combine(Root,"before-v3-migration-"+DateTime.Now.ToString("yyyyMMdd-HHmmss-fff")+".zip");
    using(var z=ZipFile.Open(backup,ZipArchiveMode.Create))
    {
     var e=z.CreateEntry("state.json");
     using(var w=new StreamWriter(e.Open()))w.Write(Data.Json.Serialize(State));
     foreach(var file in Directory.GetFiles(Path.Combine(Root,"assets"),"*",SearchOption.AllDirectories))
       z.CreateEntryFromFile(file,"assets/"+file.Substring(Path.Combine(Root,"assets").Length+1).Replace('\\','/'));
    }
    V3.Migrate(State);Save();
   }
  }
  else {State=new State();var c=Data.Demo();V2.EnsureDefinitions(c);State.Classes.Add(c);State.Settings.SelectedClass=c.Id;Save();}
 }
 public void Save()
 {
  Data.Validate(State);
  string f=Path.Combine(Root,"state.json");string tmp=f+".tmp";
  // The data is written to a temp file and flushed through to disk, so a crash leaves the old
  // state.json intact.
  using(var fs=new FileStream(tmp,FileMode.Create,FileAccess.Write,FileShare.None)){using(var w=new StreamWriter(fs)){w.Write(Data.Json.Serialize(State));w.Flush();fs.Flush(true);} }
  // File.Replace keeps the former file as .previous, which the constructor falls back to on a bad
  // load.
  if(File.Exists(f))File.Replace(tmp,f,f+".previous");else File.Move(tmp,f);
 }
 /// <summary>
 /// Saves first so the archive holds the current state and not an older file.
 /// </summary>
 public void Export(string path){Save();using(var z=ZipFile.Open(path,ZipArchiveMode.Create)){z.CreateEntryFromFile(Path.Combine(Root,"state.json"),"state.json");foreach(string f in Directory.GetFiles(Path.Combine(Root,"assets"),"*",SearchOption.AllDirectories))z.CreateEntryFromFile(f,"assets/"+f.Substring(Path.Combine(Root,"assets").Length+1).Replace('\\','/'));}}

 public State Preview(string file)
 {
  using(var z=ZipFile.OpenRead(file)){
    // Uncompressed sizes are summed across entries and capped at 1 GiB. Names with "..", a colon
    // or a leading slash are refused before anything is read.
    long total=0;foreach(var e in z.Entries){total+=e.Length;if(total>1024L*1024*1024||e.FullName.Contains("..")||e.FullName.Contains(":")||e.FullName.StartsWith("/")||e.FullName.StartsWith("\\"))throw new Exception("Unsafe or oversized backup.");}
    var stateEntry=z.GetEntry("state.json");if(stateEntry==null||stateEntry.Length>50_000_000)throw new Exception("Missing or oversized state.json.");
    // Validates both before and after migration, so migration sees only well-formed input and its
    // output must also pass.
    using(var r=new StreamReader(stateEntry.Open())){var s=Data.Json.Deserialize<State>(r.ReadToEnd());Data.Validate(s);V3.Migrate(s);Data.Validate(s);return s;}
  }
 }
 public void Import(string path)
 {
  var incoming=Preview(path); // validate before replacing
  string backup=Path.Combine(Root,"before-import-"+DateTime.Now.ToString("yyyyMMdd-HHmmss-fff")+".zip");Export(backup);
  // Stage assets first.
  string staging=Path.Combine(Root,"import-"+Guid.NewGuid());Directory.CreateDirectory(staging);
  try{
    using(var z=ZipFile.OpenRead(path))
      foreach(var e in z.Entries.Where(x=>x.FullName.StartsWith("assets/")&&!x.FullName.EndsWith("/"))) {
        // The full path is resolved and must stay inside the staging folder, as a second guard
        // against escaping entries.
        string target=Path.GetFullPath(Path.Combine(staging,e.FullName));
        if(!target.StartsWith(staging+Path.DirectorySeparatorChar,StringComparison.OrdinalIgnoreCase))throw new Exception("Invalid backup path.");
        Directory.CreateDirectory(Path.GetDirectoryName(target));e.ExtractToFile(target,true);
      }
    // Swap at directory level: old assets remain recoverable until a complete new asset set is in place.
    string assets=Path.Combine(Root,"assets"),previous=Path.Combine(Root,"assets-before-"+Guid.NewGuid());
    Directory.Move(assets,previous);
    try{
      string importedAssets=Path.Combine(staging,"assets");
      if(Directory.Exists(importedAssets))Directory.Move(importedAssets,assets);else Directory.CreateDirectory(assets);
      var oldState=State;State=incoming;
      try{Save();}catch{State=oldState;throw;}
    }catch{if(Directory.Exists(assets))Directory.Move(assets,Path.Combine(Root,"failed-assets-"+Guid.NewGuid()));Directory.Move(previous,assets);throw;}
  } finally { if(Directory.Exists(staging))Directory.Delete(staging,true);}
 }
}

public static class Randomness
{
 static RandomNumberGenerator rng=RandomNumberGenerator.Create();
 /// <summary>
 /// Uses rejection sampling to avoid modulo bias. The limit is the largest multiple of max that
 /// fits, so for max 10 the top five uint values are redrawn.
 /// </summary>
 public static int Next(int max){if(max<=0)throw new ArgumentException();byte[] b=new byte[4];uint u,limit=uint.MaxValue-(uint.MaxValue%(uint)max);do{rng.GetBytes(b);u=BitConverter.ToUInt32(b,0);}while(u>=limit);return (int)(u%(uint)max);}
}
public class PickRound
{
 /// <summary>
 /// The fingerprint is the sorted id list joined with "|". Any change to the eligible set clears
 /// the used list.
 /// </summary>
 public string fingerprint="";public List<string> used=new List<string>();
 public void Reset(){used.Clear();fingerprint="";}
 public string Force(List<string> ids,bool noRepeat,string winner)
 {
  if(!ids.Contains(winner))throw new Exception("Student is not eligible.");
  string print=string.Join("|",ids.OrderBy(x=>x));
  if(print!=fingerprint){used.Clear();fingerprint=print;}
  // A forced winner counts as used under no-repeat. When everyone has already been used, the round
  // restarts first.
  if(noRepeat){if(ids.All(x=>used.Contains(x)))used.Clear();if(!used.Contains(winner))used.Add(winner);}
  return winner;
 }
 public string Pick(List<string> ids,bool noRepeat)
 {
  if(ids.Count==0)throw new Exception("No eligible entries.");
  string print=string.Join("|",ids.OrderBy(x=>x));
  if(print!=fingerprint){used.Clear();fingerprint=print;}
  // Once everyone has been drawn, the round restarts with the full list.
  var pool=ids.Where(x=>!noRepeat||!used.Contains(x)).ToList();if(pool.Count==0){used.Clear();pool=ids.ToList();}
  string chosen=pool[Randomness.Next(pool.Count)];if(noRepeat)used.Add(chosen);return chosen;
 }
}
