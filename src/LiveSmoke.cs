/*
 * Smoke-tests a running app instance by driving its real windows and reaching their private fields
 * and methods through reflection. Each check is passed to a `run` wrapper that records a PASS or
 * FAIL line, and that same wrapper is handed to the further check classes. The results are then
 * written to the output file, and the process exit code shows whether any check failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace ClassroomCompanion {
    public static class LiveSmoke {
        public static void Run(CompanionApp app, string output) {
            app.Config.TimerMute=true;
            var lines=new List<string>();int failures=0;
            // Exceptions are caught inside the wrapper, so one failing check is recorded and
            // counted while the later checks still run.
            Action<string,Action>run=(name,action)=>{try{action();lines.Add("PASS "+name);}catch(Exception e){failures++;lines.Add("FAIL "+name+": "+e.Message);}};
            run("Native toolbar and notification icon initialize",()=>{if(!app.Toolbar.IsVisible||new System.Windows.Interop.WindowInteropHelper(app.Toolbar).Handle==IntPtr.Zero||!app.Tray.Visible)throw new Exception("Missing native window or tray icon.");});
            run("Toolbar collapse, restore and visibility",()=>{app.Toolbar.Hide();app.ShowToolbar();if(!app.Toolbar.IsVisible)throw new Exception("Toolbar did not restore.");});
            // Two languages times six pages gives twelve checks, and any window narrower than 300
            // after layout counts as broken.
            foreach(var language in new[]{"en","zh-CN"})foreach(var page in new[]{"Classes","Skills","Groups","Points","Seating","Settings"})run("Native teacher window "+language+" / "+page,()=>{app.Config.Language=language;app.LoadLanguage();var w=new ManagerWindow(app,page);app.Place(w,false,false);w.Show();w.UpdateLayout();if(w.ActualWidth<300)throw new Exception("Invalid window layout.");w.Close();});
            // The picker check below depends on this: groups are regenerated with 4 as the count
            // and no rules or placements, and picker mode index 1 must then yield exactly four
            // ids.
            app.Config.Language="en";app.LoadLanguage();app.Current.Groups=Grouping.Generate(app.Current,4,new List<Rule>(),new List<Placement>(),"");
            run("Student and group picker construct on classroom display",()=>{var w=new PickerWindow(app);app.ShowActivity(w,false);w.UpdateLayout();var mode=(System.Windows.Controls.ComboBox)Field(w,"mode");mode.SelectedIndex=1;var ids=(List<string>)Field(w,"ids");if(ids.Count!=4)throw new Exception("Group picker eligibility failed.");w.Close();});
            // The timer is set to 90, started with Toggle, and its deadline captured; cycling
            // modes 0, 1, 2, 1 must leave that deadline unchanged, and a deadline one second in
            // the past must set finished after Update.
            run("Timer modes preserve time; elapsed deadline finishes",()=>{var w=new TimerWindow(app);app.ShowActivity(w,false);((System.Windows.Controls.CheckBox)Field(w,"mute")).IsChecked=true;Invoke(w,"Set",90.0);Invoke(w,"Toggle");var d=(DateTime)Field(w,"deadline");foreach(var m in new[]{0,1,2,1})Invoke(w,"Mode",m);if((DateTime)Field(w,"deadline")!=d)throw new Exception("Mode changed deadline.");SetField(w,"deadline",DateTime.UtcNow.AddSeconds(-1));Invoke(w,"Update");if(!(bool)Field(w,"finished"))throw new Exception("Elapsed timer did not finish.");w.Close();});
            run("Whiteboard native window and editable document reopen",()=>{var w=new BoardWindow(app);app.ShowActivity(w,false);w.UpdateLayout();var doc=(BoardDocument)Invoke(w,"Document");Invoke(w,"Apply",Data.Copy(doc));w.Close();});
            // Two clusters at capacity 5 must produce two furniture items of five seats each.
            run("Seating templates create expected capacities",()=>{var w=new SeatingWindow(app);app.ShowActivity(w,false);((System.Windows.Controls.TextBox)Field(w,"clusters")).Text="2";((System.Windows.Controls.TextBox)Field(w,"capacity")).Text="5";Invoke(w,"Generate");var items=(List<Furniture>)Field(w,"furniture");if(items.Count!=2||items.Any(f=>f.Seats.Count!=5))throw new Exception("Incorrect seat capacities.");SetField(w,"dirty",false);w.Close();});
            V2Checks.Native(app,run);
            V3Checks.Native(app,run);
            V31Checks.Native(app,run);
            V35Checks.Native(app,run);
            V4Checks.Native(app,run);
            PickerRefinementChecks.Native(app,run);
            // The pass count is taken before the summary line is added, so 30 result lines with 2
            // failures prints "28 passed, 2 failed".
            lines.Add("\n"+(lines.Count-failures)+" passed, "+failures+" failed");
            File.WriteAllLines(output,lines);app.Config.Language="en";app.LoadLanguage();app.Quit();Environment.ExitCode=failures==0?0:1;
        }
        /// <summary>
        /// Looks up an instance field of any visibility on the runtime type; if the name is absent,
        /// GetField returns null and the call throws, which run records as a failure.
        /// </summary>
        static object Field(object instance,string name)=>instance.GetType().GetField(name,System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.Public|System.Reflection.BindingFlags.NonPublic).GetValue(instance);
        static void SetField(object instance,string name,object value)=>instance.GetType().GetField(name,System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.Public|System.Reflection.BindingFlags.NonPublic).SetValue(instance,value);
        /// <summary>
        /// Uses GetMethod with no parameter types, so an overloaded method name throws an
        /// ambiguous-match exception.
        /// </summary>
        static object Invoke(object instance,string name,params object[] args)=>instance.GetType().GetMethod(name,System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.Public|System.Reflection.BindingFlags.NonPublic).Invoke(instance,args);
    }
}
