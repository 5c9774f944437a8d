/*
 * Shared WPF helpers and the program entry point. Ui builds styled controls, dialogs and message
 * boxes, parenting the dialogs to Ui.Owner when the running CompanionApp supplies one. It routes
 * button clicks through Guard, so an exception becomes a warning box rather than an unhandled
 * crash. Native wraps user32 and shcore calls that change a window's style, raise it, and place it
 * in physical pixels scaled by the monitor's DPI. Main picks a data folder and takes a mutex tied
 * to that folder, then builds CompanionApp and either renders a preview or runs the app.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace ClassroomCompanion {
    public static class Ui {
        public static Brush Ink=new SolidColorBrush(Color.FromRgb(28,42,66)),Blue=new SolidColorBrush(Color.FromRgb(56,104,235));
        public static Brush Muted=new SolidColorBrush(Color.FromRgb(102,119,143)),Surface=new SolidColorBrush(Color.FromRgb(243,246,251));
        /// <summary>
        /// Prefers the app's TeacherOwner window and falls back to its Toolbar. It is null when the
        /// current Application is not a CompanionApp, and every helper below then shows ownerless
        /// boxes.
        /// </summary>
        public static Window Owner { get { CompanionApp app=Application.Current as CompanionApp; return app!=null ? (app.TeacherOwner() ?? (Window)app.Toolbar) : null; } }
        public static void Notice(string text) { if(Owner!=null) MessageBox.Show(Owner,text,"Classroom Companion",MessageBoxButton.OK,MessageBoxImage.Information); else MessageBox.Show(text,"Classroom Companion"); }
        public static TextBlock Text(string text,double size=15,Brush brush=null) { return new TextBlock{Text=text,FontSize=size,Foreground=brush??Ink,TextWrapping=TextWrapping.Wrap,Margin=new Thickness(0,6,0,8)}; }
        public static Button Button(string text,Action action,bool primary=false) {
            Button b=new Button{Content=text,Padding=new Thickness(13,8,13,8),Margin=new Thickness(3),MinHeight=34,FontSize=13,FontWeight=FontWeights.SemiBold,Background=primary?Blue:Brushes.White,Foreground=primary?Brushes.White:Ink,BorderBrush=new SolidColorBrush(Color.FromRgb(224,230,240)),BorderThickness=new Thickness(1),Cursor=Cursors.Hand};
            // Replaces the default button chrome with a Border of corner radius 9. Its background,
            // border brush and padding are bound to the button's own properties, so the primary
            // and plain colours set above still show.
            FrameworkElementFactory border=new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.CornerRadiusProperty,new CornerRadius(9));
            border.SetBinding(Border.BackgroundProperty,new System.Windows.Data.Binding("Background"){RelativeSource=new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent)});
            border.SetBinding(Border.BorderBrushProperty,new System.Windows.Data.Binding("BorderBrush"){RelativeSource=new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent)});
            border.SetValue(Border.BorderThicknessProperty,new Thickness(1));
            border.SetBinding(Border.PaddingProperty,new System.Windows.Data.Binding("Padding"){RelativeSource=new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent)});
            FrameworkElementFactory presenter=new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetValue(FrameworkElement.HorizontalAlignmentProperty,HorizontalAlignment.Center);presenter.SetValue(FrameworkElement.VerticalAlignmentProperty,VerticalAlignment.Center);border.AppendChild(presenter);
            // Hover dims the button to opacity 0.82 and disabled dims it to 0.4. These template
            // triggers replace the default chrome's own visual states.
            var template=new ControlTemplate(typeof(Button)){VisualTree=border};var over=new Trigger{Property=UIElement.IsMouseOverProperty,Value=true};over.Setters.Add(new Setter(UIElement.OpacityProperty,0.82));template.Triggers.Add(over);var dis=new Trigger{Property=UIElement.IsEnabledProperty,Value=false};dis.Setters.Add(new Setter(UIElement.OpacityProperty,0.4));template.Triggers.Add(dis);b.Template=template;
            // Each click runs inside Guard, so an action that throws shows its message instead of
            // ending the process.
            b.Click+=delegate{ Guard(action); }; return b;
        }
        /// <summary>
        /// Catches every exception type and shows only e.Message. The caller gets no signal that
        /// the action failed.
        /// </summary>
        public static void Guard(Action a){try{a();}catch(Exception e){ if(Owner!=null) MessageBox.Show(Owner,e.Message,"Classroom Companion",MessageBoxButton.OK,MessageBoxImage.Exclamation);else MessageBox.Show(e.Message,"Classroom Companion",MessageBoxButton.OK,MessageBoxImage.Exclamation); } }
        /// <summary>
        /// A multi-line box gets a fixed height of 23 per line, so lines=4 gives 92. A single-line
        /// box leaves Height as NaN so it sizes to content.
        /// </summary>
        public static TextBox Input(string value="",int lines=1) { return new TextBox{Text=value,Padding=new Thickness(9),Margin=new Thickness(0,3,0,10),MinHeight=40,AcceptsReturn=lines>1,TextWrapping=lines>1?TextWrapping.Wrap:TextWrapping.NoWrap,VerticalScrollBarVisibility=ScrollBarVisibility.Auto,Height=lines>1?lines*23:double.NaN}; }
        /// <summary>
        /// Clamps the requested index into range: selected=7 with three items selects index 2, and
        /// -1 selects 0. An empty list leaves nothing selected.
        /// </summary>
        public static ComboBox Combo(IEnumerable<string> values,int selected=0) { var c=new ComboBox{Margin=new Thickness(0,3,0,9),Padding=new Thickness(8),MinHeight=38}; foreach(string v in values) c.Items.Add(v); if(c.Items.Count>0) c.SelectedIndex=Math.Min(Math.Max(0,selected),c.Items.Count-1); return c; }
        public static CheckBox Check(string text,bool value=false) { return new CheckBox{Content=text,IsChecked=value,Margin=new Thickness(4,9,4,9),Foreground=Ink}; }
        public static StackPanel Row(params UIElement[] children) { var s=new StackPanel{Orientation=Orientation.Horizontal}; foreach(var child in children) s.Children.Add(child); return s; }
        public static Border Card(UIElement content) { return new Border{Background=Brushes.White,CornerRadius=new CornerRadius(12),Padding=new Thickness(18),Margin=new Thickness(0,5,0,12),BorderBrush=new SolidColorBrush(Color.FromRgb(224,231,242)),BorderThickness=new Thickness(1),Child=content}; }
        public static bool Confirm(string text) { return (Owner!=null?MessageBox.Show(Owner,text,"Classroom Companion",MessageBoxButton.YesNo,MessageBoxImage.Question):MessageBox.Show(text,"Classroom Companion",MessageBoxButton.YesNo,MessageBoxImage.Question))==MessageBoxResult.Yes; }
        public static string Prompt(string title,string value="",string help="") {
            // result is set only by OK, so Cancel or closing the window returns null, while OK on
            // an empty box returns "". An empty help shows the title as the prompt text.
            string result=null; var dialog=new Window{Title=title,Width=440,Height=260,WindowStartupLocation=WindowStartupLocation.CenterScreen,Background=Surface,Topmost=true}; var body=new StackPanel{Margin=new Thickness(20)}; body.Children.Add(Text(help==""?title:help));var input=Input(value);body.Children.Add(input);body.Children.Add(Row(Button("OK",delegate{result=input.Text;dialog.Close();},true),Button("Cancel / 取消",dialog.Close))); dialog.Content=body;
            // Centres on Owner when there is one, otherwise asks the app to place the dialog.
            // ShowDialog blocks until the window closes.
            if(Owner!=null){dialog.Owner=Owner;dialog.WindowStartupLocation=WindowStartupLocation.CenterOwner;} else { CompanionApp app=Application.Current as CompanionApp;if(app!=null)app.Place(dialog,false,false);} dialog.ShowDialog(); return result;
        }
        /// <summary>
        /// Returns null unless the dialog reports true, so cancel and close look the same to
        /// callers.
        /// </summary>
        public static string Open(string filter) { var d=new Microsoft.Win32.OpenFileDialog{Filter=filter}; return (Owner!=null?d.ShowDialog(Owner):d.ShowDialog())==true?d.FileName:null; }
        public static string Save(string filter,string name) { var d=new Microsoft.Win32.SaveFileDialog{Filter=filter,FileName=name}; return (Owner!=null?d.ShowDialog(Owner):d.ShowDialog())==true?d.FileName:null; }
    }
    public static class Native {
        [DllImport("user32.dll")] static extern IntPtr MonitorFromPoint(Point p,uint flags);
        [DllImport("shcore.dll")] static extern int GetDpiForMonitor(IntPtr monitor,int type,out uint x,out uint y);
        [DllImport("user32.dll")] static extern bool SetWindowPos(IntPtr hwnd,IntPtr after,int x,int y,int cx,int cy,uint flags);
        [DllImport("user32.dll")] public static extern bool RegisterHotKey(IntPtr hwnd,int id,uint mod,uint key);
        [DllImport("user32.dll")] public static extern bool UnregisterHotKey(IntPtr hwnd,int id);
        [DllImport("user32.dll", EntryPoint="GetWindowLong")] static extern int GetWindowLong32(IntPtr h,int n);[DllImport("user32.dll", EntryPoint="SetWindowLong")] static extern int SetWindowLong32(IntPtr h,int n,int value);
        [DllImport("user32.dll", EntryPoint="GetForegroundWindow")] public static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll", EntryPoint="SetForegroundWindow")] public static extern bool SetForegroundWindow(IntPtr h);
        public const int WM_HOTKEY=0x0312;
        /// <summary>
        /// Reads the window long at index -20, ORs in one flag bit and writes it back. The window's
        /// handle must already exist for this to have any effect.
        /// </summary>
        public static void NoActivate(Window w) { IntPtr h=new WindowInteropHelper(w).Handle;SetWindowLong32(h,-20,GetWindowLong32(h,-20)|0x08000000); }
        /// <summary>
        /// Does nothing until the window has a handle, so it must be called after the window is
        /// shown.
        /// </summary>
        public static void Raise(Window w) { IntPtr h=new WindowInteropHelper(w).Handle;if(h!=IntPtr.Zero)SetWindowPos(h,new IntPtr(-1),0,0,0,0,0x53); }
        /// <summary>
        /// Sizes and centres a window in device pixels, using the full screen bounds when full is
        /// true and the working area otherwise.
        /// </summary>
        public static void Position(Window w,System.Windows.Forms.Screen screen,bool full) {
            IntPtr h=new WindowInteropHelper(w).Handle;if(h==IntPtr.Zero)return;
            System.Drawing.Rectangle b=full?screen.Bounds:screen.WorkingArea;
            // Queries the DPI of the monitor at the area's centre and converts it to a scale, so
            // 144 DPI gives 1.5. Any failure or non-zero result keeps scale 1.
            uint dx,dy;double scale=1;try{if(GetDpiForMonitor(MonitorFromPoint(new Point{X=b.Left+b.Width/2,Y=b.Top+b.Height/2},2),0,out dx,out dy)==0)scale=dx/96.0;}catch{}
            // Non-full windows take the WPF size times the scale, capped 24 pixels short of the
            // area. A 900-wide window at 1.5 wants 1350 and fits a 1920 area unchanged.
            int ch=full?b.Width:Math.Min((int)Math.Round(w.Width*scale),b.Width-24),cv=full?b.Height:Math.Min((int)Math.Round(w.Height*scale),b.Height-24);
            // Centres by splitting the leftover space. With a 1920-wide area and ch=1350, the left
            // edge sits 285 pixels in.
            SetWindowPos(h,IntPtr.Zero,b.Left+(b.Width-ch)/2,b.Top+(b.Height-cv)/2,ch,cv,0x14);
        }
        /// <summary>
        /// Sequential layout lets this struct be passed by value where MonitorFromPoint expects a
        /// native point.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)] public struct Point { public int X,Y; }
    }
    public static class Program {
        [STAThread] public static void Main(string[] args) {
            try {
                // The self-test mode returns before any data folder, mutex or window is created,
                // writing results to args[1] or to test-results.txt.
                if(args.Length>0&&args[0]=="--self-test") {string path=args.Length>1?args[1]:"test-results.txt";SelfTests.Run(path);return;}
                string root=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"ClassroomCompanion");
                string marker=Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"data-location.txt");
                // A data-location.txt beside the executable overrides the default folder, and a
                // relative path in it is resolved against the executable's directory.
                if(File.Exists(marker)){string target=File.ReadAllText(marker).Trim();root=Path.GetFullPath(Path.IsPathRooted(target)?target:Path.Combine(AppDomain.CurrentDomain.BaseDirectory,target));}
                // The loop does not stop at the first match, so a later --data beats an earlier
                // one, and both beat the marker file.
                for(int i=0;i<args.Length-1;i++) if(args[i]=="--data") root=Path.GetFullPath(args[i+1]);
                // The mutex name depends on the data folder, so two instances with different
                // folders can run side by side, while a second launch on the same folder is
                // refused.
                using(Mutex mutex=new Mutex(false,"Local\\ClassroomCompanion-"+StableKey(root))) {
                    // WaitOne(0) does not wait; it fails at once when another process holds the
                    // mutex.
                    if(!mutex.WaitOne(0)){System.Windows.MessageBox.Show("Classroom Companion is already running. Use its system tray icon.");return;}
                    try{CompanionApp app=new CompanionApp(root);
                            // Preview mode treats the last argument as its output path and returns
                            // without running the message loop.
                            if(args.Contains("--render-preview")) {Preview.Render(app,args.Last());return;}
                            app.Run();
                    }finally{mutex.ReleaseMutex();}
                }
            } catch(Exception e){MessageBox.Show(e.Message,"Classroom Companion",MessageBoxButton.OK,MessageBoxImage.Error);}
        }
        /// <summary>
        /// Hashes the lowercased path with SHA-256 into 64 hex characters. Paths differing only in
        /// letter case therefore share one mutex.
        /// </summary>
        static string StableKey(string root) {using(var sha=System.Security.Cryptography.SHA256.Create())return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(root.ToLowerInvariant()))).Replace("-","");}
    }
}
