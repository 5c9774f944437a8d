/*
 * Builds the WPF windows and panels for a classroom companion app. These are a quick-settings
 * window for the picker and timer tools, a queue that shows point-change toasts one at a time, and
 * a class workspace for editing the roster and timetable. Each piece holds a CompanionApp, reads
 * and writes app.Config or the current class, and calls app.Save. After edits it rebuilds or
 * refreshes the toolbar and workspace. Most visible text is looked up by key through app.T.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;

namespace ClassroomCompanion;

/// <summary>
/// Builds its content once in the constructor, based on the tool string: "Picker" gets picker
/// options, and any other value gets timer controls.
/// </summary>
public class QuickWindow : Window {
	private readonly CompanionApp app;
	private string T(string key) => app.T(key);
	public QuickWindow(CompanionApp a, string tool) {
		app = a;
		Title = T(tool);
		// A timer window is 360 high when no timer exists and 430 when one does, to fit the extra
		// control row. The picker window is 470.
		Width = 460; Height = tool == "Timer" ? app.Timer == null ? 360 : 430 : 470;
		Background = Ui.Surface; ResizeMode = ResizeMode.CanResize;
		var p = new StackPanel { Margin = new Thickness(22) };
		p.Children.Add(Ui.Text(T(tool == "Timer" ? "TimerControls" : "PickerOptions"), 26));
		p.Children.Add(Ui.Text(app.SharedScreen ? T("SharedScreen") : T("TeacherOnly"), 12, Ui.Muted));
		if (tool == "Picker") Picker(p); else Timer(p);
		Content = new ScrollViewer { Content = p, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
	}
	void Picker(StackPanel p) {
		// Index mapping: Groups at index 1 means PickerGroups is true. In the wheel combo, index 0
		// means animated.
		var groups = Ui.Combo(new[] { T("Students"), T("Groups") }, app.Config.PickerGroups ? 1 : 0);
		var wheel = Ui.Combo(new[] { T("AnimatedWheel"), T("Instant") }, app.Config.PickerAnimated ? 0 : 1);
		var repeat = Ui.Check(T("NoRepeats"), app.Config.PickerNoRepeat);
		var sound = Ui.Check(T("Sound"), app.Config.PickerSound);
		p.Children.Add(groups); p.Children.Add(wheel); p.Children.Add(repeat);
		p.Children.Add(Ui.Text(T("PickerHistoryHelp"), 12, Ui.Muted));
		p.Children.Add(sound);
		p.Children.Add(new AutoDismissOptions(app, "Picker"));
		p.Children.Add(new Expander { Header = T("PickerAudio"), Content = new PickerAudioOptions(app) });
		// Writes all four controls back to config on every call, not just the one that changed. It
		// then saves, rebuilds the toolbar and calls Toolbar.Recover(false).
		Action save = () => { app.Config.PickerGroups = groups.SelectedIndex == 1; app.Config.PickerAnimated = wheel.SelectedIndex == 0; app.Config.PickerNoRepeat = repeat.IsChecked == true; app.Config.PickerSound = sound.IsChecked == true; app.Save(); app.Toolbar.Build(); app.Toolbar.Recover(false); };
		// Every change saves at once, so closing the window without pressing Pick still keeps the
		// new settings.
		groups.SelectionChanged += (s, e) => save(); wheel.SelectionChanged += (s, e) => save();
		repeat.Click += (s, e) => save(); sound.Click += (s, e) => save();
		// Saving before LaunchPicker means the picker starts with the choices currently on screen.
		p.Children.Add(Ui.Button(T("Pick"), () => { save(); app.LaunchPicker(); Close(); }, true));
		var history = new StackPanel();
		// Shows only entries for the current class. Reverse puts the last-stored entries first,
		// and Take caps the list at 100.
		foreach (var e in app.Repo.State.PickerHistory.Where(e => e.ClassId == app.Current.Id).Reverse().Take(100))
			history.Children.Add(Ui.Text(e.At.ToLocalTime().ToString("g") + " · " + T(e.Group ? "Groups" : "Students") + " · " + e.Name + (e.Manual ? " · " + T("TeacherSelected") : ""), 12, Ui.Muted));
		p.Children.Add(new Expander { Header = T("History"), Content = history });
		// Clears only the history for the mode in the PickerGroups flag. On confirmation it closes
		// any open picker first, then closes this window.
		p.Children.Add(Ui.Row(Ui.Button(T("ClearPickerHistory"), () => { app.RequireClass(); if (Ui.Confirm(T("ClearPickerConfirm"))) { app.Picker?.Close(); app.ClearPickerHistory(app.Config.PickerGroups); Close(); } }, false), Ui.Button(T("DismissActivity"), () => app.Picker?.Close(), false)));
	}
	void Timer(StackPanel p) {
		p.Children.Add(new AutoDismissOptions(app, "Timer"));
		var presets = new WrapPanel();
		foreach (int seconds in app.Config.TimerPresets) {
			// Labels show minutes with at most one decimal, e.g. 90 seconds gives "1.5" and 300
			// gives "5". The window closes only when StartTimer returns true.
			var b = Ui.Button(((double)seconds / 60).ToString("0.#") + " " + T("Minutes"), () => { if (app.StartTimer(seconds)) Close(); }, true);
			b.MinWidth = 85; presets.Children.Add(b);
		}
		p.Children.Add(presets);
		var custom = Ui.Input("3"); custom.Width = 90;
		// Parses minutes in the current culture and converts them to seconds, e.g. 2.5 becomes
		// 150. Text that is not a number throws with the PositiveNumber message.
		p.Children.Add(Ui.Row(custom, Ui.Button(T("StartCustom"), () => { if (!double.TryParse(custom.Text, out double m)) throw new Exception(T("PositiveNumber")); if (app.StartTimer(m * 60)) Close(); }, false)));
		// This row exists only if a timer was running when the window was built. Start/pause
		// cancels any pending dismissal before showing and toggling the timer.
		if (app.Timer != null) p.Children.Add(Ui.Row(Ui.Button(T("StartPause"), () => { app.CancelDismiss(app.Timer); app.Timer.Show(); app.Timer.Toggle(); }, false), Ui.Button(T("Reset"), () => app.Timer.Set(app.Timer.Initial), false), Ui.Button(T("DismissActivity"), () => { app.Timer.Close(); Close(); }, false)));
		var extra = new Expander { Header = T("AppearanceAndAudio"), Content = new TimerOptions(app), IsExpanded = false, Margin = new Thickness(0, 16, 0, 0) };
		extra.Expanded += (s, e) => Height = 760;
		// Restores the same heights the constructor chose, so collapsing undoes the 760 set on
		// expand.
		extra.Collapsed += (s, e) => Height = app.Timer == null ? 360 : 430;
		p.Children.Add(extra);
	}
}

/// <summary>
/// One queued toast. Correction marks it as a reversal, shown with the amount negated.
/// </summary>
public class ToastItem { public PointEvent Event; public bool Correction; }
/// <summary>
/// Shows at most one toast at a time. Current is non-null while a toast is up, and Pending holds
/// the rest in order. Shown records every event id that has been displayed, so Undo knows whether a
/// correction is needed.
/// </summary>
public class NotificationQueue : IDisposable {
	readonly CompanionApp app;
	public List<ToastItem> Pending = new();
	public ToastItem Current;
	public HashSet<string> Shown = new();
	Window window; DispatcherTimer clock;
	public NotificationQueue(CompanionApp a) { app = a; }
	public void Enqueue(PointEvent e, bool correction) {
		// Reset events produce neither a toast nor a sound.
		if (e.Reset) return;
		// With toasts off, only the sound plays, with its sign flipped for a correction.
		if (!app.Config.ToastEnabled) { app.PlayPointSound(correction ? -e.Amount : e.Amount); return; }
		Pending.Add(new ToastItem { Event = Data.Copy(e), Correction = correction }); Advance();
	}
	/// <summary>
	/// An undone event still waiting in Pending is simply dropped, with no correction. If it is on
	/// screen or was shown before, its toast closes and a correction is queued. Finish may already
	/// have shown the next pending toast, so the correction goes behind it.
	/// </summary>
	public void Undo(PointEvent e) {
		Pending.RemoveAll(x => x.Event.Id == e.Id);
		if (Current?.Event.Id == e.Id) { Shown.Add(e.Id); Finish(); }
		if (Shown.Contains(e.Id)) Enqueue(e, true);
	}
	/// <summary>
	/// Stops the timer and closes the window before clearing Current. Advance then sees the slot as
	/// free and shows the next item.
	/// </summary>
	public void Finish() {
		if (clock != null) { clock.Stop(); clock = null; }
		if (window != null) { window.Close(); window = null; }
		Current = null; Advance();
	}
	void Advance() {
		// This guard keeps a second toast from opening while one is showing.
		if (Current != null || Pending.Count == 0) return;
		Current = Pending[0]; Pending.RemoveAt(0); Shown.Add(Current.Event.Id);
		var e = Current.Event; int value = Current.Correction ? -e.Amount : e.Amount;
		var panel = new StackPanel { Margin = new Thickness(28) };
		// The title is "Correction" for reversals. Otherwise it is the group name if one is set,
		// or else the recipients joined with commas.
		panel.Children.Add(Ui.Text(Current.Correction ? app.T("Correction") : e.GroupName != "" ? e.GroupName : string.Join(", ", e.RecipientNames), 22));
		// The format gives +5 for 5, -3 for -3 and 0 for 0. Zero and positive values are green,
		// negative ones red.
		panel.Children.Add(Ui.Text(value.ToString("+0;-0;0"), 54, value >= 0 ? new SolidColorBrush(Color.FromRgb(23, 148, 113)) : new SolidColorBrush(Color.FromRgb(192, 79, 99))));
		// A correction moves the recipients to the subtitle. A normal toast shows its category
		// there.
		panel.Children.Add(Ui.Text(Current.Correction ? (e.GroupName != "" ? e.GroupName : string.Join(", ", e.RecipientNames)) : e.Category, 15, Ui.Muted));
		window = new Window { Width = 410, Height = 245, WindowStyle = WindowStyle.None, ResizeMode = ResizeMode.NoResize, ShowInTaskbar = false, Background = Ui.Surface, Content = panel };
		app.ShowActivity(window, false); app.PlayPointSound(value);
		// Each toast closes itself after ToastSeconds through Finish, which also starts the next
		// one.
		clock = new DispatcherTimer { Interval = TimeSpan.FromSeconds(app.Config.ToastSeconds) };
		clock.Tick += (s, a) => Finish(); clock.Start();
	}
	/// <summary>
	/// Unlike Finish, this clears everything without calling Advance, so nothing more is shown.
	/// </summary>
	public void Dispose() { app.StopPointSound(); Pending.Clear(); clock?.Stop(); window?.Close(); Current = null; }
}
/// <summary>
/// Wraps a Student for two-way grid binding and raises PropertyChanged after each accepted write.
/// </summary>
public class RosterRow : INotifyPropertyChanged {
	public Student Student;
	private readonly CompanionApp app;
	public event PropertyChangedEventHandler PropertyChanged;
	public RosterRow(Student student, CompanionApp a) { Student = student; app = a; }
	/// <summary>
	/// A blank value or one over 150 characters throws. The grid column validates on exceptions, so
	/// this shows as a cell error. The length is checked before trimming, and the trimmed name is
	/// stored.
	/// </summary>
	public string Name { get => Student.Name; set { if (string.IsNullOrWhiteSpace(value) || value.Length > 150) throw new Exception("Enter a valid name."); Student.Name = value.Trim(); app.Save(); PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name")); } }
	/// <summary>
	/// Present is the inverse of Student.Absent. A change goes through ChangedMembership(false)
	/// rather than a plain Save.
	/// </summary>
	public bool Present { get => !Student.Absent; set { Student.Absent = !value; app.ChangedMembership(false); PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Present")); } }
}
/// <summary>
/// Holds display strings for one timetable row: the localized day name and week label. Saving
/// converts them back into Lesson values.
/// </summary>
public class ScheduleRow { public string Day { get; set; } public string Start { get; set; } public string End { get; set; } public string Week { get; set; } }
/// <summary>
/// Captures app.Current when constructed. Structural changes call the rebuild callback, so a fresh
/// workspace reflects the new state.
/// </summary>
public class ClassWorkspace : StackPanel {
	private readonly CompanionApp app;
	private readonly Classroom c;
	private readonly Action refresh;
	private string T(string key) => app.T(key);
	public ClassWorkspace(CompanionApp a, Action import, Action rebuild) {
		app = a; c = a.Current; refresh = rebuild;
		var toolbar = new WrapPanel();
		// A blank or cancelled name adds nothing. A new class becomes the selected one.
		toolbar.Children.Add(Ui.Button(T("NewClass"), () => { string name = Ui.Prompt(T("ClassName"), "", ""); if (string.IsNullOrWhiteSpace(name)) return; var x = new Classroom { Name = name }; app.Repo.State.Classes.Add(x); app.Config.SelectedClass = x.Id; app.Save(); app.Toolbar.UpdateClass(); refresh(); }, true));
		toolbar.Children.Add(Ui.Button(T("Import"), import, false));
		if (c != null) {
			toolbar.Children.Add(Ui.Button(T("Rename"), () => { string name = Ui.Prompt(T("ClassName"), c.Name, ""); if (!string.IsNullOrWhiteSpace(name)) { c.Name = name; app.Save(); app.Toolbar.UpdateClass(); refresh(); } }, false));
			// After a deletion, the selection moves to the first remaining class, or to "" when
			// none are left.
			toolbar.Children.Add(Ui.Button(T("DeleteClass"), () => { if (!Ui.Confirm(T("DeleteClassWarning"))) return; app.Repo.State.Classes.Remove(c); app.Config.SelectedClass = app.Repo.State.Classes.Count == 0 ? "" : app.Repo.State.Classes[0].Id; app.Save(); app.Toolbar.UpdateClass(); refresh(); }, false));
		}
		Children.Add(toolbar);
		// With no class selected, only the toolbar is shown.
		if (c == null) return;
		var tabs = new TabControl { Margin = new Thickness(0, 14, 0, 0), BorderThickness = new Thickness(0), Background = Brushes.Transparent };
		tabs.Items.Add(new TabItem { Header = T("Students"), Padding = new Thickness(14, 8, 14, 8), Content = Roster() });
		tabs.Items.Add(new TabItem { Header = T("Timetable"), Padding = new Thickness(14, 8, 14, 8), Content = Timetable() });
		Children.Add(tabs);
	}
	UIElement Roster() {
		var panel = new StackPanel { Margin = new Thickness(2, 12, 2, 0) };
		panel.Children.Add(Ui.Text(T("RosterGridHelp"), 12, Ui.Muted));
		// Rows wrap the class's own Student objects, so grid edits change the roster directly.
		var rows = c.Students.Select(s => new RosterRow(s, app)).ToList();
		var view = CollectionViewSource.GetDefaultView(rows);
		var search = Ui.Input("");
		search.ToolTip = T("SearchStudents");
		panel.Children.Add(search);
		var grid = new DataGrid { ItemsSource = view, AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false, MinHeight = 300, MaxHeight = 530, RowHeight = 38, ColumnHeaderHeight = 36, GridLinesVisibility = DataGridGridLinesVisibility.Horizontal, HorizontalGridLinesBrush = new SolidColorBrush(Color.FromRgb(227, 234, 245)), AlternatingRowBackground = Ui.Surface, FontSize = 13, BorderThickness = new Thickness(0), Background = Brushes.White };
		// The match is a case-insensitive substring test in the current culture. An empty search
		// matches every row. Open edits are committed first, as the view refuses a filter during an edit.
		search.TextChanged += (s, e) => { grid.CommitEdit(DataGridEditingUnit.Cell, true); grid.CommitEdit(DataGridEditingUnit.Row, true); view.Filter = o => ((RosterRow)o).Name.IndexOf(search.Text, StringComparison.CurrentCultureIgnoreCase) >= 0; };
		// Present updates on each click, while Name commits only when the cell loses focus.
		grid.Columns.Add(new DataGridCheckBoxColumn { Header = T("PresentCount"), Binding = new Binding("Present") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged }, Width = 85 });
		grid.Columns.Add(new DataGridTextColumn { Header = T("StudentName"), Binding = new Binding("Name") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus, ValidatesOnExceptions = true }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
		panel.Children.Add(grid);
		// Removes the selected ids from students, group members, pair rules and placements, and
		// empties their seats. This leaves no reference to a removed student anywhere. An empty
		// selection returns before the confirmation prompt.
		void Remove() {
			var selected = grid.SelectedItems.Cast<RosterRow>().Select(r => r.Student.Id).ToList();
			if (selected.Count == 0 || !Ui.Confirm(T("RemoveRosterStudents"))) return;
			c.Students.RemoveAll(s => selected.Contains(s.Id));
			foreach (Team g in c.Groups) g.Members.RemoveAll(selected.Contains);
			c.PairRules.RemoveAll(r => selected.Contains(r.A) || selected.Contains(r.B));
			c.Placements.RemoveAll(l => selected.Contains(l.Student));
			foreach (Furniture f in c.Seating) foreach (Seat seat in f.Seats) if (selected.Contains(seat.StudentId)) seat.StudentId = "";
			app.ChangedMembership(false); refresh();
		}
		// Splits on '\n' and trims, which also removes the '\r' of Windows line endings, then
		// drops empty lines. For example, "Ana\r\n\r\nBo" adds Ana and Bo. If any name exceeds 150
		// characters, the method throws before adding anything.
		panel.Children.Add(Ui.Row(Ui.Button(T("AddStudents"), () => { var dialog = new Window { Title = T("AddStudents"), Width = 440, Height = 390, Owner = app.Manager, WindowStartupLocation = WindowStartupLocation.CenterOwner, Background = Ui.Surface }; var p = new StackPanel { Margin = new Thickness(20) }; p.Children.Add(Ui.Text(T("NamesOnePerLine"), 15)); var input = Ui.Input("", 8); p.Children.Add(input); p.Children.Add(Ui.Button(T("AddStudents"), () => { var names = input.Text.Split('\n').Select(n => n.Trim()).Where(n => n != "").ToList(); if (names.Any(n => n.Length > 150)) throw new Exception(T("NameTooLong")); foreach (string n in names) c.Students.Add(new Student { Name = n }); app.ChangedMembership(false); dialog.Close(); refresh(); }, true)); dialog.Content = p; dialog.ShowDialog(); }, false), Ui.Button(T("RemoveSelected"), Remove, false)));
		return panel;
	}
	UIElement Timetable() {
		var panel = new StackPanel { Margin = new Thickness(2, 12, 2, 0) };
		// Indexes follow DayOfWeek, so 0 is Sunday. A Lesson's Day is stored as this index.
		string[] days = Enumerable.Range(0, 7).Select(i => T(((DayOfWeek)i).ToString())).ToArray();
		// The stored token "Every" is shown as the localized EveryWeek label. "A" and "B" are
		// shown as they are.
		var rows = c.Lessons.Select(l => new ScheduleRow { Day = days[l.Day], Start = l.Start, End = l.End, Week = l.Week == "Every" ? T("EveryWeek") : l.Week }).ToList();
		var grid = new DataGrid { ItemsSource = rows, AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false, MinHeight = 260, RowHeight = 40, ColumnHeaderHeight = 36, BorderThickness = new Thickness(0), Background = Brushes.White };
		grid.Columns.Add(new DataGridComboBoxColumn { Header = T("Day"), ItemsSource = days, SelectedItemBinding = new Binding("Day") { Mode = BindingMode.TwoWay }, Width = 150 });
		grid.Columns.Add(new DataGridTextColumn { Header = T("StartTime"), Binding = new Binding("Start"), Width = 120 });
		grid.Columns.Add(new DataGridTextColumn { Header = T("EndTime"), Binding = new Binding("End"), Width = 120 });
		grid.Columns.Add(new DataGridComboBoxColumn { Header = T("Week"), ItemsSource = new[] { T("EveryWeek"), "A", "B" }, SelectedItemBinding = new Binding("Week") { Mode = BindingMode.TwoWay }, Width = 130 });
		panel.Children.Add(grid);
		// New rows default to days[1], Monday, 08:00–09:00. Saving converts every row first and
		// throws on the first invalid one. A row is invalid if the day is unknown, a time does not
		// parse, the end is beyond a day, or the end is not after the start. c.Lessons is replaced
		// only when all rows pass. Times are normalised, so "9:5" is saved as "09:05".
		panel.Children.Add(Ui.Row(Ui.Button(T("AddLesson"), () => { grid.CommitEdit(DataGridEditingUnit.Cell, true); grid.CommitEdit(DataGridEditingUnit.Row, true); rows.Add(new ScheduleRow { Day = days[1], Start = "08:00", End = "09:00", Week = T("EveryWeek") }); grid.Items.Refresh(); }, false), Ui.Button(T("RemoveSelected"), () => { grid.CommitEdit(DataGridEditingUnit.Cell, true); grid.CommitEdit(DataGridEditingUnit.Row, true); foreach (var r in grid.SelectedItems.Cast<ScheduleRow>().ToList()) rows.Remove(r); grid.Items.Refresh(); }, false), Ui.Button(T("SaveTimetable"), () => { grid.CommitEdit(DataGridEditingUnit.Cell, true); grid.CommitEdit(DataGridEditingUnit.Row, true); var valid = new List<Lesson>(); foreach (ScheduleRow r in rows) { int d = Array.IndexOf(days, r.Day); if (d < 0 || !TimeSpan.TryParse(r.Start, out TimeSpan s) || !TimeSpan.TryParse(r.End, out TimeSpan e) || s < TimeSpan.Zero || e > TimeSpan.FromDays(1) || e <= s) throw new Exception(T("ValidLessonTime")); valid.Add(new Lesson { Day = d, Start = s.ToString(@"hh\:mm"), End = e.ToString(@"hh\:mm"), Week = r.Week == T("EveryWeek") ? "Every" : r.Week }); } c.Lessons = valid; app.Save(); app.Toolbar.UpdateClass(); Ui.Notice(T("Saved")); }, true)));
		return panel;
	}
}
