/*
 * Hosts a classroom tool as a WPF application that owns the repository-backed state, the tray
 * icon, the toolbar and the windows it opens, and routes toolbar keys to them. Windows go into two
 * lists: teacher windows placed on the configured teacher display, and activity windows placed on
 * the display chosen by V4.ActivityDisplay. Place sizes and centres both kinds, and Native
 * finishes the positioning. Awards, picker draws and timers save through Repo and read Config, so
 * the constructor builds Repo before loading language or windows. Display changes are queued onto
 * the dispatcher and handled by RecoverDisplays, which re-places or hides windows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Forms = System.Windows.Forms;

namespace ClassroomCompanion {
  public class CompanionApp : Application {
    public List<Window> TeacherWindows = new List<Window>();
    public Window Quick;
    public PickerWindow Picker;
    public BoardWindow Board;
    public SeatingWindow SeatingEditor;
    public NotificationQueue Notifications;
    public Window GroupView;
    public Window TotalsView;
    public Repository Repo;
    public Toolbar Toolbar;
    public Forms.NotifyIcon Tray;
    public bool Exiting;
    public Dictionary<string, string> Words = new Dictionary<string, string>();
    public List<Window> Activities = new List<Window>();
    public Window Manager;
    public TimerWindow Timer;
    public IntPtr PreviousApp;
    public string Root;
    public Window TeacherPickResult;
    /// <summary>
    /// Set while a picker draw is queued but not yet run; while it is true, further launches, mode
    /// toggles and forced picks return early.
    /// </summary>
    bool pickerLaunchPending;
    /// <summary>
    /// Holds one pending timed dismissal per window; ScheduleDismiss disposes any existing entry
    /// before adding a new one.
    /// </summary>
    Dictionary<Window, DismissDelay> dismissals = new Dictionary<Window, DismissDelay>();
    /// <summary>
    /// Device names recorded at startup or at the last RecoverDisplays; a longer list later means a
    /// display was added.
    /// </summary>
    string[] knownDisplays;
    System.Windows.Media.MediaPlayer pointsPlayer = new System.Windows.Media.MediaPlayer();
    /// <summary>
    /// True when teacher and activity screens resolve to the same device or identical bounds; with
    /// one monitor both fall back to the primary screen, so the result is true.
    /// </summary>
    public bool SharedScreen { get { return Screen(false).DeviceName == Screen(true).DeviceName || Screen(false).Bounds == Screen(true).Bounds; } }
    /// <summary>
    /// Prefers the most recently added visible active teacher window; otherwise a visible Quick,
    /// then a visible Manager, then the last visible teacher window; may return null.
    /// </summary>
    public Window TeacherOwner() { var active = TeacherWindows.LastOrDefault(w => w.IsVisible && w.IsActive); if (active == null && Quick != null && Quick.IsVisible) return Quick; if (active == null && Manager != null && Manager.IsVisible) return Manager; return active ?? TeacherWindows.LastOrDefault(w => w.IsVisible); }
    /// <summary>
    /// Registering the window lets TeacherOwner find it, and the Closed handler removes it again;
    /// placement runs before Show so the window opens on the teacher display.
    /// </summary>
    public void ShowTeacher(Window w) { w.Topmost = true; Place(w, false, false); TeacherWindows.Add(w); w.Closed += (s, e) => TeacherWindows.Remove(w); w.Show(); w.Activate(); }
    /// <summary>
    /// Only one quick window exists at a time. The toolbar hold taken here is released on close,
    /// and the identity check stops a replaced window from clearing the newer Quick reference.
    /// </summary>
    public void OpenQuick(string tool) { if (Quick != null) Quick.Close(); var w = new QuickWindow(this, tool); Quick = w; Toolbar.Hold(true); w.Closed += (s, e) => { if (Quick == w) Quick = null; Toolbar.Hold(false); }; ShowTeacher(w); }
    public void LaunchPicker() { LaunchPicker(null); }
    /// <summary>
    /// Counts groups with at least one present member, or present students, and throws the
    /// localized message when that is zero. A picker from another class is closed, and a busy one
    /// is left alone. The draw is queued at Loaded priority and runs only if the same picker is
    /// still current and visible; the finally clears the pending flag even if the draw throws.
    /// </summary>
    public void LaunchPicker(string studentId) { RequireClass(); if (pickerLaunchPending) return; int available = Config.PickerGroups ? Current.Groups.Count(g => Current.Students.Any(s => !s.Absent && g.Members.Contains(s.Id))) : Current.Students.Count(s => !s.Absent); if (available == 0) throw new Exception(T(Config.PickerGroups ? "NoGroups" : "NoPresentStudents")); if (Picker != null && Picker.ClassroomId != Current.Id) Picker.Close(); if (Picker != null && Picker.Busy) return; if (Picker == null) { var window = new PickerWindow(this); Picker = window; window.Closed += (s, e) => { if (Picker == window) Picker = null; }; ShowActivity(window, false); } else Picker.Show(); var target = Picker; pickerLaunchPending = true; target.Dispatcher.BeginInvoke(new Action(() => { try { if (Picker == target && target.IsVisible) Ui.Guard(() => target.StartDraw(studentId)); } finally { pickerLaunchPending = false; } }), System.Windows.Threading.DispatcherPriority.Loaded); }
    /// <summary>
    /// Accepts 1 to 86400 seconds and throws otherwise. Replacing a running timer needs
    /// confirmation, and false is returned if it is declined. Toggle is called only after the new
    /// duration and preferences are applied.
    /// </summary>
    public bool StartTimer(double seconds) { if (seconds < 1 || seconds > 86400) throw new Exception(T("PositiveNumber")); if (Timer != null && Timer.Running && !Ui.Confirm(T("ReplaceTimer"))) return false; if (Timer == null) { var window = new TimerWindow(this); Timer = window; window.Closed += (s, e) => { if (Timer == window) Timer = null; }; ShowActivity(window, false); } Timer.Show(); Timer.Set(seconds); Timer.ApplyPreferences(); Timer.Toggle(); return true; }
    /// <summary>
    /// The board fills the activity display while its controls sit in a separate teacher host
    /// tagged with the board; reopening only re-places both. Closing the host closes the board and
    /// cancels the host close if the board stayed open. Closing the board closes the host unless
    /// the host started the close, which avoids a second close.
    /// </summary>
    public void OpenBoard() { if (Board != null) { Place(Board, true, true); Board.Show(); var root = TeacherWindows.FirstOrDefault(candidate => candidate.Tag == Board); if (root != null) { Place(root, false, false); root.Show(); root.Activate(); } return; } var activity = new BoardWindow(this); Board = activity; ShowActivity(activity, true); var w = new Window { Title = T("Board"), Width = 680, Height = 360, Background = Ui.Surface, Tag = activity }; var panel = new System.Windows.Controls.StackPanel { Margin = new Thickness(20) }; panel.Children.Add(Ui.Text(T("BoardControls"), 24)); panel.Children.Add(Ui.Text(SharedScreen ? T("SharedScreen") : T("TeacherOnly"), 12, Ui.Muted)); panel.Children.Add(activity.TeacherControls); w.Content = new System.Windows.Controls.ScrollViewer { Content = panel }; var closingHost = false; var boardClosed = false; w.Closing += (s, e) => { if (boardClosed) return; closingHost = true; activity.Close(); if (!boardClosed) { e.Cancel = true; closingHost = false; } }; activity.Closed += (s, e) => { Board = null; boardClosed = true; if (!closingHost) w.Close(); }; ShowTeacher(w); }
    public void OpenSeating() { if (SeatingEditor != null) { Place(SeatingEditor, false, false); SeatingEditor.Show(); SeatingEditor.Activate(); return; } var w = new SeatingWindow(this); SeatingEditor = w; w.Closed += (s, e) => SeatingEditor = null; ShowTeacher(w); }
    /// <summary>
    /// The event from Data.Award is saved before it is queued for display; the notification queue
    /// is created on first use.
    /// </summary>
    public void Award(Classroom c, Team group, Student student, int amount, string category) { var e = Data.Award(Repo.State, c, group, student, amount, category); Save(); (Notifications ?? (Notifications = new NotificationQueue(this))).Enqueue(e, false); }
    /// <summary>
    /// Marks the event undone instead of removing it, then saves before the queue is told.
    /// </summary>
    public void UndoAward(PointEvent e) { if (e == null) return; e.Undone = true; Save(); (Notifications ?? (Notifications = new NotificationQueue(this))).Undo(e); }
    /// <summary>
    /// Replaces any open totals window; group scores come from Data.GroupScore and student scores
    /// from Data.Score by class and student id.
    /// </summary>
    public void ShowTotals(bool groups) { RequireClass(); if (TotalsView != null) TotalsView.Close(); var c = Current; var w = new Window { Title = T("Totals"), Width = 920, Height = 650, Background = Ui.Surface }; var panel = new System.Windows.Controls.StackPanel { Margin = new Thickness(32) }; panel.Children.Add(Ui.Text(c.Name + " · " + T(groups ? "GroupPoints" : "Totals"), 30)); var grid = new System.Windows.Controls.WrapPanel(); if (groups) foreach (var g in c.Groups) grid.Children.Add(TotalCard(g.Name, Data.GroupScore(Repo.State, c, g))); else foreach (var s in c.Students) grid.Children.Add(TotalCard(s.Name, Data.Score(Repo.State, c.Id, s.Id))); panel.Children.Add(grid); w.Content = new System.Windows.Controls.ScrollViewer { Content = panel }; TotalsView = w; w.Closed += (s, e) => { if (TotalsView == w) TotalsView = null; }; ShowActivity(w, false); }
    private UIElement TotalCard(string name, int score) { var panel = new System.Windows.Controls.StackPanel { Width = 180 }; panel.Children.Add(Ui.Text(name, 20)); panel.Children.Add(Ui.Text(score.ToString(), 40, Ui.Blue)); return Ui.Card(panel); }
    /// <summary>
    /// Closes activities in list order but stops at the first one still visible after Close,
    /// meaning its closing was cancelled.
    /// </summary>
    public void CloseClassroomWindows() { if (Notifications != null) { Notifications.Dispose(); Notifications = null; } foreach (var w in Activities.ToArray()) { w.Close(); if (w.IsVisible) break; } }
    public Dictionary<string, PickRound> Rounds { get { return Repo.State.PickerRounds; } }
    /// <summary>
    /// Falls back to the first class when no class matches the selected id; null only when there
    /// are no classes.
    /// </summary>
    public Classroom Current { get { return Repo.State.Classes.FirstOrDefault(c => c.Id == Repo.State.Settings.SelectedClass) ?? Repo.State.Classes.FirstOrDefault(); } }
    public Settings Config { get { return Repo.State.Settings; } }
    /// <summary>
    /// Shutdown is explicit because the app keeps running from the tray with no window open.
    /// Unhandled dispatcher exceptions are shown as a warning and marked handled, so the localized
    /// exceptions thrown by methods here reach the user without ending the app.
    /// </summary>
    public CompanionApp(string root) { Root = root; ShutdownMode = ShutdownMode.OnExplicitShutdown; Repo = new Repository(root); LoadLanguage(); InitWindows(); DispatcherUnhandledException += (s, e) => { System.Windows.MessageBox.Show(e.Exception.Message, T("App"), MessageBoxButton.OK, MessageBoxImage.Warning); e.Handled = true; }; }
    /// <summary>
    /// Loads the JSON word table for the configured language from the languages folder beside the
    /// executable, and uses en.json when that file is absent.
    /// </summary>
    public void LoadLanguage() { var selected = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "languages", Config.Language + ".json"); var english = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "languages", "en.json"); Words = File.Exists(selected) ? Data.Json.Deserialize<Dictionary<string, string>>(File.ReadAllText(selected)) : Data.Json.Deserialize<Dictionary<string, string>>(File.ReadAllText(english)); }
    /// <summary>
    /// A missing key returns the key itself, so an untranslated label shows its key instead of
    /// failing.
    /// </summary>
    public string T(string key) { return Words.ContainsKey(key) ? Words[key] : key; }
    public void Save() { Repo.Save(); }
    /// <summary>
    /// Tray icon and menu events come from Windows Forms, so each action is run through the WPF
    /// dispatcher.
    /// </summary>
    protected override void OnStartup(StartupEventArgs e) { base.OnStartup(e); Tray = new Forms.NotifyIcon { Icon = Branding.TrayIcon(), Visible = true, Text = "Classroom Companion" }; Tray.DoubleClick += (s, a) => Dispatcher.Invoke((Action)ShowToolbar); RefreshTray(); Toolbar = new Toolbar(this); Toolbar.Show(); Toolbar.Reveal();
      Microsoft.Win32.SystemEvents.DisplaySettingsChanged += DisplayChanged;
      // A one-minute timer keeps the toolbar's class display current; the smoke test takes its
      // output path from the last argument and runs once the dispatcher is idle.
      if (Repo.RecoveryNotice != "") Ui.Notice(Repo.RecoveryNotice); var timer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMinutes(1) }; timer.Tick += (s, a) => Toolbar.UpdateClass(); timer.Start(); if (e.Args.Contains("--smoke-test")) { var output = e.Args.Last(); Dispatcher.BeginInvoke((Action)(() => LiveSmoke.Run(this, output)), System.Windows.Threading.DispatcherPriority.ApplicationIdle); } }
    /// <summary>
    /// The event may arrive off the UI thread, so recovery is queued on the dispatcher instead of
    /// run here.
    /// </summary>
    private void DisplayChanged(object sender, EventArgs e) { Dispatcher.BeginInvoke((Action)RecoverDisplays); }
    public void RefreshTray() { if (Tray == null) return; var menu = new Forms.ContextMenuStrip(); menu.Items.Add(T("Show"), null, (s, e) => Dispatcher.Invoke((Action)ShowToolbar)); menu.Items.Add(T("Settings"), null, (s, e) => Dispatcher.Invoke((Action)(() => OpenManager("Settings")))); menu.Items.Add(T("Quit"), null, (s, e) => Dispatcher.Invoke((Action)Quit)); Tray.ContextMenuStrip = menu; }
    public void ShowToolbar() { if (Toolbar != null) { Toolbar.Show(); Toolbar.WindowState = WindowState.Normal; Toolbar.Reveal(); Native.Raise(Toolbar); } }
    /// <summary>
    /// Quitting stops if any teacher or activity window is still visible after Close. Only after
    /// that are state saved, the exit flag set, the display handler unhooked, the sound stopped and
    /// the tray icon disposed.
    /// </summary>
    public void Quit() { Ui.Guard(() => { foreach (var window in TeacherWindows.ToArray()) { window.Close(); if (window.IsVisible) return; } foreach (var window in Activities.ToArray()) { window.Close(); if (window.IsVisible) return; } Save(); Exiting = true; if (Notifications != null) Notifications.Dispose(); Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= DisplayChanged; StopPointSound(); Tray.Dispose(); Shutdown(); }); }
    /// <summary>
    /// Records the foreground window first so ShowActivity can return focus to it when an activity
    /// closes; unrecognised keys are passed to the manager as tab names.
    /// </summary>
    public void Tool(string key) { PreviousApp = Native.GetForegroundWindow(); if (key == "DismissStudent") { DismissStudentWindows(); return; } if (key == "Picker") { LaunchPicker(); return; } if (key == "Timer") { OpenQuick("Timer"); return; } if (key == "Board") { OpenBoard(); return; } if (key == "Seating") { RequireClass(); OpenSeating(); return; } OpenManager(key); }
    public void RequireClass() { if (Current == null) throw new Exception(T("CreateClassFirst")); }
    /// <summary>
    /// Only the Settings and Classes tabs open without a class; any open manager is closed and
    /// replaced by a new one.
    /// </summary>
    public void OpenManager(string tab) { if (tab != "Settings" && tab != "Classes") RequireClass(); if (Manager != null) Manager.Close(); Manager = new ManagerWindow(this, tab); Manager.Topmost = true; Place(Manager, false, false); Manager.Closed += (s, e) => Manager = null; Manager.Show(); Manager.Activate(); }
    /// <summary>
    /// The teacher screen is Config.TeacherDisplay. The activity screen comes from
    /// V4.ActivityDisplay, given all device names, the teacher device and the settings. Either
    /// falls back to the primary screen when no device name matches, for example after a monitor is
    /// unplugged.
    /// </summary>
    public Forms.Screen Screen(bool activity) { var preferred = activity ? V4.ActivityDisplay(Forms.Screen.AllScreens.Select(s => s.DeviceName).ToArray(), Screen(false).DeviceName, Config.ActivityDisplay, Config.AutoClassroomDisplay) : Config.TeacherDisplay; return Forms.Screen.AllScreens.FirstOrDefault(s => s.DeviceName == preferred) ?? Forms.Screen.PrimaryScreen; }
    /// <summary>
    /// Screen bounds are in device pixels, so they are divided by the DPI scale of the toolbar or
    /// window; at 150% a 1920-pixel width becomes 1280 units. Full windows go borderless over the
    /// whole bounds, while others shrink to leave a 30-unit margin and are centred in the working
    /// area. Non-toolbar windows are then positioned natively, deferred until their handle exists.
    /// </summary>
    public void Place(Window w, bool activity, bool full) { var screen = Screen(activity); if (full) w.WindowStyle = WindowStyle.None; var scale = 1.0; var source = PresentationSource.FromVisual(Toolbar ?? w); if (source != null) scale = source.CompositionTarget.TransformToDevice.M11; var b = full ? screen.Bounds : screen.WorkingArea; w.WindowState = WindowState.Normal; w.WindowStartupLocation = WindowStartupLocation.Manual; if (full) { w.Left = b.Left / scale; w.Top = b.Top / scale; w.Width = b.Width / scale; w.Height = b.Height / scale; } else { w.Width = Math.Min(w.Width, b.Width / scale - 30); w.Height = Math.Min(w.Height, b.Height / scale - 30); w.Left = b.Left / scale + (b.Width / scale - w.Width) / 2; w.Top = b.Top / scale + (b.Height / scale - w.Height) / 2; } if (w is Toolbar) return; var helper = new System.Windows.Interop.WindowInteropHelper(w); if (helper.Handle == IntPtr.Zero) w.SourceInitialized += (s, e) => Native.Position(w, screen, full); else Native.Position(w, screen, full); }
    /// <summary>
    /// Activities other than the board open without taking focus, so the teacher's foreground app
    /// keeps input. PreviousApp is captured now; on close, focus goes back to it only if this
    /// window still has focus, and any pending dismissal is released.
    /// </summary>
    public void ShowActivity(Window w, bool full) { Branding.Apply(w); w.Topmost = true; if (!(w is BoardWindow)) { w.ShowActivated = false; w.SourceInitialized += (s, e) => Native.NoActivate(w); } Place(w, true, full); Activities.Add(w); var returnTarget = PreviousApp; w.Closed += (s, e) => { Activities.Remove(w); ReleaseDismiss(w); if (returnTarget != IntPtr.Zero && Native.GetForegroundWindow() == new System.Windows.Interop.WindowInteropHelper(w).Handle) Native.SetForegroundWindow(returnTarget); }; w.Show(); }
    public string Assets { get { return Path.Combine(Root, "assets"); } }
    /// <summary>
    /// Copies the file into the assets folder under a new GUID name that keeps the extension, and
    /// returns only that name.
    /// </summary>
    public string CopyAsset(string path) { var name = Guid.NewGuid().ToString() + Path.GetExtension(path); File.Copy(path, Path.Combine(Assets, name)); return name; }
    /// <summary>
    /// Round keys are the class id plus "groups" or "students"; dropping a round makes the next
    /// draw start from the new membership, and a groups-only change keeps the student round.
    /// </summary>
    public void ChangedMembership(bool groupsOnly = false, Classroom classroom = null) { var changed = classroom ?? Current; if (changed != null) { Rounds.Remove(changed.Id + "groups"); if (!groupsOnly) Rounds.Remove(changed.Id + "students"); } Save(); }
    /// <summary>
    /// Creates and stores an empty round on first use; it needs a current class.
    /// </summary>
    public PickRound Round(bool group) { var key = Current.Id + (group ? "groups" : "students"); if (!Rounds.ContainsKey(key)) Rounds[key] = new PickRound(); return Rounds[key]; }
    /// <summary>
    /// Ignored while a draw is pending or busy; otherwise flips the mode, saves and rebuilds the
    /// toolbar to match.
    /// </summary>
    public void TogglePickerMode() { if (pickerLaunchPending || (Picker != null && Picker.Busy)) return; Config.PickerGroups = !Config.PickerGroups; Save(); Toolbar.Build(); Toolbar.Recover(false); }
    /// <summary>
    /// Validates the class and student with localized errors, then switches to student mode before
    /// launching, so the forced pick is drawn as a student.
    /// </summary>
    public void PickStudent(string classId, string studentId) { RequireClass(); if (Current.Id != classId) throw new Exception(T("SelectCardClass")); var student = Current.Students.FirstOrDefault(s => s.Id == studentId); if (student == null || student.Absent) throw new Exception(T("NoPresentStudents")); if (pickerLaunchPending || (Picker != null && Picker.Busy)) return; Config.PickerGroups = false; Save(); Toolbar.Build(); Toolbar.Recover(false); LaunchPicker(studentId); }
    /// <summary>
    /// Shown only when the teacher has a separate screen, and closes itself after 4 seconds. It is
    /// moved to the bottom-right of the teacher working area with a 16-unit margin after Show, when
    /// its DPI scale can be read.
    /// </summary>
    public void ShowPickerResult(string name, string members) { if (SharedScreen) return; if (TeacherPickResult != null) TeacherPickResult.Close(); var window = new Window { Title = T("PickerResult"), Width = 390, Height = 200, ShowActivated = false, ShowInTaskbar = false, Topmost = true, ResizeMode = ResizeMode.NoResize, WindowStyle = WindowStyle.ToolWindow, Background = Ui.Surface }; var panel = new System.Windows.Controls.StackPanel { Margin = new Thickness(18) }; panel.Children.Add(Ui.Text(T("PickerResult"), 13, Ui.Muted)); panel.Children.Add(Ui.Text(name, 26, Ui.Blue)); if (!string.IsNullOrEmpty(members)) panel.Children.Add(Ui.Text(members, 14, Ui.Muted)); window.Content = new System.Windows.Controls.ScrollViewer { Content = panel }; Branding.Apply(window); window.SourceInitialized += (s, e) => Native.NoActivate(window); Place(window, false, false); TeacherPickResult = window; TeacherWindows.Add(window); var timer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(4) }; timer.Tick += (s, e) => window.Close(); window.Closed += (s, e) => { timer.Stop(); TeacherWindows.Remove(window); if (TeacherPickResult == window) TeacherPickResult = null; }; window.Show(); var source = PresentationSource.FromVisual(window); var scale = source == null ? 1 : source.CompositionTarget.TransformToDevice.M11; var area = Screen(false).WorkingArea; window.Left = area.Right / scale - window.Width - 16; window.Top = area.Bottom / scale - window.Height - 16; timer.Start(); }
    public void RecordPick(bool group, string id, string name, bool manual = false) { Repo.State.PickerHistory.Add(new PickerEntry { ClassId = Current.Id, Group = group, Id = id, Name = name, Manual = manual }); Save(); }
    /// <summary>
    /// Resets the round and removes history entries only for the current class and the given mode.
    /// </summary>
    public void ClearPickerHistory(bool group) { Round(group).Reset(); Repo.State.PickerHistory.RemoveAll(e => e.ClassId == Current.Id && e.Group == group); Save(); }
    /// <summary>
    /// Records the current displays for RecoverDisplays and adds a style keyed by the Window type
    /// that sets the branding icon.
    /// </summary>
    public void InitWindows() { knownDisplays = Forms.Screen.AllScreens.Select(s => s.DeviceName).ToArray(); Resources.Add(typeof(Window), new Style(typeof(Window)) { Setters = { new Setter(Window.IconProperty, Branding.Image) } }); ResolveActivityDisplay(); }
    /// <summary>
    /// Saves only when the resolved activity display differs from the stored one.
    /// </summary>
    public void ResolveActivityDisplay() { var screens = Forms.Screen.AllScreens.Select(s => s.DeviceName).ToArray(); var teacher = Screen(false).DeviceName; var activity = V4.ActivityDisplay(screens, teacher, Config.ActivityDisplay, Config.AutoClassroomDisplay); if (activity != Config.ActivityDisplay) { Config.ActivityDisplay = activity; Save(); } }
    /// <summary>
    /// Teacher windows, Quick and the manager are hidden. Visible activities are re-placed only
    /// when a display was added and the teacher display is unset or still present; otherwise they
    /// are hidden, and timers are paused first. Full-screen is inferred from a borderless style,
    /// and the toolbar is then restored and rebuilt.
    /// </summary>
    public void RecoverDisplays() { var all = Forms.Screen.AllScreens; var names = all.Select(s => s.DeviceName).ToArray(); var displayAdded = knownDisplays != null && names.Length > knownDisplays.Length; var teacherAvailable = string.IsNullOrEmpty(Config.TeacherDisplay) || names.Contains(Config.TeacherDisplay); ResolveActivityDisplay(); if (Manager != null) Manager.Hide(); foreach (var window in TeacherWindows.ToArray()) window.Hide(); if (Quick != null) Quick.Hide(); foreach (var w in Activities.ToArray()) if (displayAdded && teacherAvailable && w.IsVisible) { if (w is TimerWindow) ((TimerWindow)w).ApplyPreferences(); else Place(w, true, w.WindowStyle == WindowStyle.None && !(w is Toolbar)); } else { if (w is TimerWindow) ((TimerWindow)w).PauseForDismiss(); w.Hide(); } knownDisplays = names; ShowToolbar(); Toolbar.Build(); Toolbar.Recover(false); Toolbar.UpdateClass(); }
    /// <summary>
    /// Stops any opacity animation and restores full opacity, so a partly faded window becomes
    /// solid again.
    /// </summary>
    public void CancelDismiss(Window w) { DismissDelay old; if (dismissals.TryGetValue(w, out old)) { old.Dispose(); dismissals.Remove(w); } w.BeginAnimation(UIElement.OpacityProperty, null); w.Opacity = 1; }
    /// <summary>
    /// Zero or negative seconds only cancel the existing dismissal.
    /// </summary>
    public void ScheduleDismiss(Window w, int seconds) { CancelDismiss(w); if (seconds <= 0) return; dismissals[w] = new DismissDelay(w, seconds); }
    public void ReleaseDismiss(Window w) { CancelDismiss(w); }
    /// <summary>
    /// The picker is closed, but other activities are only hidden with timers paused, so they can
    /// be shown again later.
    /// </summary>
    public void DismissStudentWindows() { if (Notifications != null) { Notifications.Dispose(); Notifications = null; } pointsPlayer.Stop(); if (Picker != null) Picker.Close(); foreach (var w in Activities.ToArray()) { CancelDismiss(w); if (w is TimerWindow) ((TimerWindow)w).PauseForDismiss(); w.Hide(); } }
    public void PlayPointSound(int amount) { if (!Config.ToastSound) return; PlayPointChoice(amount >= 0 ? Config.AwardSound : Config.DeductionSound); }
    /// <summary>
    /// Stops and closes the previous sound first; "None" only silences. Otherwise it plays
    /// builtin-&lt;kind&gt;.wav from the assets folder after AudioAssets.Ensure, at the configured
    /// volume.
    /// </summary>
    public void PlayPointChoice(string kind) { pointsPlayer.Stop(); pointsPlayer.Close(); if (kind == "None") return; AudioAssets.Ensure(Assets); pointsPlayer.Open(new Uri(Path.Combine(Assets, "builtin-" + kind.ToLowerInvariant() + ".wav"))); pointsPlayer.Volume = Config.PointSoundVolume; pointsPlayer.Play(); }
    public void StopPointSound() { pointsPlayer.Stop(); pointsPlayer.Close(); }
  }
}
