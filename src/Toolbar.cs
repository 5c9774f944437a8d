/*
 * A borderless, always-on-top toolbar window that does not take focus and launches classroom
 * tools. It can be dragged, snapped to a screen edge, faded when idle and optionally tucked into a
 * small grip. Build recreates all content from the app's config and recomputes the expanded size.
 * Reveal, Arm and Idle form a timer cycle that fades the bar and calls Tuck, and a later Reveal
 * rebuilds the full bar. Position lives in the shared config (DockEdge, DockPosition, ToolbarX/Y),
 * which is saved through the app. Global hotkeys registered on the window handle are answered in
 * Hook.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace ClassroomCompanion {
    public class Toolbar : Window {
        /// <summary>
        /// tucked means Content is currently the small grip, not the built toolbar. rebuilding
        /// keeps Arm from restarting the idle timer while Build runs. menuOpen is set through Hold.
        /// </summary>
        CompanionApp app; DispatcherTimer idle; HwndSource source; TextBlock classLabel; bool tucked, menuOpen, rebuilding; double expandedWidth, expandedHeight; Border shell;
        public Toolbar(CompanionApp a) {
            app=a; Branding.Apply(this); Title="Classroom Companion"; WindowStyle=WindowStyle.None; AllowsTransparency=true; Background=Brushes.Transparent; Topmost=true; ShowActivated=false; ShowInTaskbar=false; ResizeMode=ResizeMode.NoResize; Left=a.Config.ToolbarX; Top=a.Config.ToolbarY; FontFamily=new FontFamily("Segoe UI"); idle=new DispatcherTimer{Interval=TimeSpan.FromSeconds(2)}; idle.Tick+=(s,e)=>Idle(); Build();
            // A touch on a faded or tucked bar only reveals it, and marking it handled keeps that
            // same touch from pressing a button underneath.
            MouseEnter+=(s,e)=>Reveal(); MouseLeave+=(s,e)=>Arm(); GotKeyboardFocus+=(s,e)=>Reveal(); LostKeyboardFocus+=(s,e)=>Arm(); PreviewTouchDown+=(s,e)=>{if(Opacity<.95||tucked){Reveal();e.Handled=true;}};
            // The hotkeys use ids 100 to 106 on the digit keys 0 to 6, so Hook recovers the index
            // by subtracting 100. Placement runs here because the handle and DPI source only exist
            // after SourceInitialized.
            SourceInitialized+=(s,e)=>{Native.NoActivate(this);source=HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);source.AddHook(Hook);for(int i=0;i<7;i++) Native.RegisterHotKey(source.Handle,100+i,0x4006u,0x30u+(uint)i);Recover(false);Arm();};
            // Outside app exit, closing only hides the window, so the handle and its hotkeys stay
            // alive.
            Closing+=(s,e)=>{if(!app.Exiting){e.Cancel=true;Hide();}};
            Closed+=(s,e)=>{idle.Stop();if(source!=null)for(int i=0;i<7;i++)Native.UnregisterHotKey(source.Handle,100+i);};
        }
        public void Build() {
            rebuilding=true; bool vertical=app.Config.DockEdge=="Left"||app.Config.DockEdge=="Right";
            var row=new StackPanel{Orientation=vertical?Orientation.Vertical:Orientation.Horizontal,VerticalAlignment=VerticalAlignment.Center};
            // DragMove returns once the button is released. The cursor position arrives in device
            // pixels and is divided by the DPI factor, so at factor 1.5 a pixel x of 1500 becomes
            // 1000 before snapping.
            var grip=Ui.Text("⠿",18,Ui.Muted);grip.Margin=new Thickness(6,0,8,0);grip.Cursor=System.Windows.Input.Cursors.SizeAll;grip.ToolTip=app.T("MoveToolbar");grip.MouseLeftButtonDown+=(s,e)=>{Reveal();DragMove();var screen=System.Windows.Forms.Cursor.Position;var pointer=System.Windows.PresentationSource.FromVisual(this);double scale=pointer==null?1:pointer.CompositionTarget.TransformToDevice.M11;SnapAfterDrag(new Point(screen.X/scale,screen.Y/scale));};row.Children.Add(grip);
            string[] icons=new[]{"◉","◷","★","✎","▦","▤","☷","⚙"},keys=new[]{"Picker","Timer","Points","Board","Groups","Seating","Classes","Settings"};
            // Tools appear in config order. Names missing from keys are skipped, and a collapsed
            // bar shows none. Copying tool into k gives each click handler its own value.
            if(!app.Config.ToolbarCollapsed) foreach(string tool in app.Config.Tools){string k=tool;int index=Array.IndexOf(keys,k);if(index<0)continue;var b=Ui.Button(icons[index]+(app.Config.IconsOnly?"":" "+app.T("Toolbar"+k)),()=>app.Tool(k),false);b.ToolTip=app.T(k);b.FontSize=12;b.Padding=new Thickness(9,7,9,7);b.MinHeight=32;row.Children.Add(b);
                    // Picker is followed directly by a students/groups mode toggle and an options
                    // button.
                    if(k=="Picker"){var mode=Ui.Button(app.T(app.Config.PickerGroups?"Groups":"Students"),app.TogglePickerMode,false);mode.ToolTip=app.T("TogglePickerMode");mode.FontSize=11;mode.Padding=new Thickness(5,7,5,7);mode.Tag="PickerModeToggle";row.Children.Add(mode);var options=Ui.Button("⌄",()=>app.OpenQuick("Picker"),false);options.Padding=new Thickness(5,7,5,7);options.ToolTip=app.T("PickerOptions");row.Children.Add(options);}
                }
            var hide=Ui.Button("▣"+(app.Config.IconsOnly||app.Config.ToolbarCollapsed?"":" "+app.T("HideStudentShort")),app.DismissStudentWindows,false);hide.ToolTip=app.T("HideStudentWindows");hide.FontSize=12;hide.Padding=new Thickness(8,7,8,7);row.Children.Add(hide);var collapse=Ui.Button(app.Config.ToolbarCollapsed?"＋":"−",()=>{app.Config.ToolbarCollapsed=!app.Config.ToolbarCollapsed;app.Save();Build();Recover(false);},false);collapse.Padding=new Thickness(7,6,7,6);row.Children.Add(collapse);var close=Ui.Button("×",()=>{app.Save();Hide();},false);close.Padding=new Thickness(7,6,7,6);close.ToolTip=app.T("HideToolbar");row.Children.Add(close);
            shell=new Border{CornerRadius=new CornerRadius(16),Background=new SolidColorBrush(Color.FromRgb(247,249,254)),BorderBrush=new SolidColorBrush(Color.FromRgb(205,216,236)),BorderThickness=new Thickness(1),Padding=new Thickness(5),Child=new Viewbox{Child=row,Stretch=Stretch.Uniform,StretchDirection=StretchDirection.DownOnly}};
            double scale=app.Config.ToolbarScale;var wrapper=new Grid{LayoutTransform=new ScaleTransform(scale,scale)};wrapper.Children.Add(shell);Content=wrapper;
            // Expanded width is 135 when collapsed, 470 icons-only, otherwise ToolbarWidth clamped
            // to 490–900. For example, 1000 becomes 900, which is 1125 at scale 1.25. Vertical
            // docks use the measured row instead. Height is capped 12 below the working-area
            // height in DIPs.
            double width=app.Config.ToolbarCollapsed?135:app.Config.IconsOnly?470:Math.Max(490,Math.Min(900,app.Config.ToolbarWidth));row.Measure(new Size(double.PositiveInfinity,double.PositiveInfinity));expandedWidth=(vertical?Math.Max(80,row.DesiredSize.Width+12):width)*scale;expandedHeight=(vertical?row.DesiredSize.Height+12:54)*scale;var presentation=System.Windows.PresentationSource.FromVisual(this);double pixelScale=presentation==null?1:presentation.CompositionTarget.TransformToDevice.M11;expandedHeight=Math.Min(expandedHeight,app.Screen(false).WorkingArea.Height/pixelScale-12);Width=expandedWidth;Height=expandedHeight;classLabel=Ui.Text("",15,null);tucked=false;UpdateClass();rebuilding=false;Arm();
        }
        /// <summary>
        /// The tooltip shows the current class plus any classes the data reports for the present
        /// time.
        /// </summary>
        public void UpdateClass(){if(shell==null)return;var ready=Data.CurrentClasses(app.Repo.State,DateTime.Now);shell.ToolTip=(app.Current==null?app.T("NoClass"):app.Current.Name)+(ready.Count==0?"":" • "+app.T("Suggested")+": "+string.Join(", ",ready.Select(c=>c.Name)));}
        public void Hold(bool hold){menuOpen=hold;if(hold)Reveal();else Arm();}
        public void Reveal(){idle.Stop();BeginAnimation(OpacityProperty,new System.Windows.Media.Animation.DoubleAnimation(1,TimeSpan.FromMilliseconds(120)));
            if(tucked){Build();Recover(false);}
            Arm();
        }
        void Arm(){if(idle==null||rebuilding)return;idle.Stop();idle.Start();}
        /// <summary>
        /// While hovered, focused, held by a menu or with the quick panel visible, the timer just
        /// re-arms. Otherwise the bar fades to IdleOpacity, and it tucks only with AutoHide on and
        /// a docked edge.
        /// </summary>
        void Idle(){idle.Stop();bool activeMenu=IsMouseOver||IsKeyboardFocusWithin||menuOpen||(app.Quick!=null&&app.Quick.IsVisible);if(activeMenu){Arm();return;}BeginAnimation(OpacityProperty,new System.Windows.Media.Animation.DoubleAnimation(app.Config.IdleOpacity,TimeSpan.FromMilliseconds(240)));
            if(app.Config.AutoHide&&app.Config.DockEdge!="Floating")Tuck();
        }
        /// <summary>
        /// The grip is an 18×64 strip on side edges and 64×18 otherwise. Dock then keeps it flush
        /// against the edge.
        /// </summary>
        void Tuck(){if(tucked)return;tucked=true;var grip=Ui.Text("⠿",20,Ui.Blue);grip.HorizontalAlignment=HorizontalAlignment.Center;grip.VerticalAlignment=VerticalAlignment.Center;Content=new Border{Background=Brushes.White,BorderBrush=Ui.Blue,BorderThickness=new Thickness(1),CornerRadius=new CornerRadius(8),Child=grip};bool v=app.Config.DockEdge=="Left"||app.Config.DockEdge=="Right";Width=v?18:64;Height=v?64:18;Dock();}
        /// <summary>
        /// With center set, a null edge becomes Floating and a floating bar resets to 30,30.
        /// Floating positions are clamped into the working area: at x 2000 on a 1920-wide area with
        /// width 600, Left becomes 1320.
        /// </summary>
        public void Recover(bool center=true){if(center){app.Config.DockEdge=app.Config.DockEdge??"Floating";if(app.Config.DockEdge=="Floating"){app.Config.ToolbarX=30;app.Config.ToolbarY=30;}}if(app.Config.DockEdge=="Floating"){var screen=app.Screen(false);var presentation=System.Windows.PresentationSource.FromVisual(this);double scale=presentation==null?1:presentation.CompositionTarget.TransformToDevice.M11;var area=screen.WorkingArea;Left=Math.Max(area.Left/scale,Math.Min(app.Config.ToolbarX,area.Right/scale-Width));Top=Math.Max(area.Top/scale,Math.Min(app.Config.ToolbarY,area.Bottom/scale-Height));}else Dock();}
        public void SnapAfterDrag(){SnapAfterDrag(null);}
        /// <summary>
        /// The edge comes from the pointer when one is given, otherwise from the window box. Build
        /// runs before DockPosition is computed, so Width and Height are already the new docked
        /// size.
        /// </summary>
        public void SnapAfterDrag(Point? pointer){var b=app.Screen(false).WorkingArea;var p=PresentationSource.FromVisual(this);double pixel=p==null?1:p.CompositionTarget.TransformToDevice.M11;var screen=new Rect(b.Left/pixel,b.Top/pixel,b.Width/pixel,b.Height/pixel);var item=new Rect(Left,Top,Width,Height);string edge=pointer.HasValue?V4.SnapEdge(screen,item,pointer.Value):Docking.Edge(screen,item);app.Config.DockEdge=edge;if(edge=="Floating"){app.Config.ToolbarX=Left;app.Config.ToolbarY=Top;Build();Recover(false);}else{Build();bool vertical=edge=="Left"||edge=="Right";app.Config.DockPosition=Docking.Position(vertical?item.Top+item.Height/2:item.Left+item.Width/2,vertical?screen.Top:screen.Left,vertical?screen.Height:screen.Width,vertical?Height:Width);Dock();}app.Save();}
        /// <summary>
        /// DockPosition is a fraction of the free space along the edge: width 1920, toolbar 600 and
        /// position 0.5 give a left offset of 660.
        /// </summary>
        void Dock(){var b=app.Screen(false).WorkingArea;PresentationSource p=PresentationSource.FromVisual(this);double pixel=p==null?1:p.CompositionTarget.TransformToDevice.M11;string edge=app.Config.DockEdge;Left=edge=="Left"?b.Left/pixel:edge=="Right"?b.Right/pixel-Width:b.Left/pixel+Math.Max(0,b.Width/pixel-Width)*app.Config.DockPosition;Top=edge=="Top"?b.Top/pixel:edge=="Bottom"?b.Bottom/pixel-Height:b.Top/pixel+Math.Max(0,b.Height/pixel-Height)*app.Config.DockPosition;}
        /// <summary>
        /// Id 0 toggles the toolbar: it hides only when visible and fully opaque. Ids 1–6 open
        /// tools in this array's order, which differs from the toolbar's order. Only WM_HOTKEY is
        /// marked handled.
        /// </summary>
        IntPtr Hook(IntPtr h,int msg,IntPtr w,IntPtr l,ref bool handled){if(msg==Native.WM_HOTKEY){int id=w.ToInt32()-100;Ui.Guard(()=>{if(id==0){if(IsVisible&&Opacity>.95)Hide();else app.ShowToolbar();}else{Reveal();app.Tool(new[]{"Picker","Timer","Board","Groups","Points","Seating"}[id-1]);}});handled=true;}return IntPtr.Zero;}
    }
}
