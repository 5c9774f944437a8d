/*
 * Builds the points screen for the app's current classroom: a toolbar, amount and category inputs,
 * a grid of student cards, a collapsible grid of group cards, action buttons and a history list.
 * Each card's plus and minus buttons call Award, which passes a signed amount to app.Award and
 * then calls Refresh. Refresh rereads totals and events from app.Repo.State and writes them into
 * score labels kept in a dictionary, so the cards are built once and only their text changes.
 * LayoutColumns rescales both grids and recomputes their column counts on resize and on slider
 * change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
namespace ClassroomCompanion
{
    public class PointsWorkspace : StackPanel
    {
        /// <summary>
        /// c is the classroom current when the panel is built. If it is null, the constructor stops
        /// early and the grids and history stay null.
        /// </summary>
        CompanionApp app; Classroom c;
        UniformGrid students, groups; TextBox amount; ComboBox category; StackPanel history;
        /// <summary>
        /// Keys are "s" or "g" plus the id. Refresh indexes them directly, so each student and
        /// group must have had a card built at construction.
        /// </summary>
        Dictionary<string, System.Windows.Controls.TextBlock> scores = new Dictionary<string, System.Windows.Controls.TextBlock>();
        string T(string k) { return app.T(k); }
        public PointsWorkspace(CompanionApp a)
        {
            // LayoutColumns checks for the null grids that this early return leaves behind.
            app = a; c = a.Current; if (c == null) return;
            var tools = new WrapPanel(); tools.Children.Add(Ui.Button(T("ShowStudentTotals"), () => app.ShowTotals(false))); tools.Children.Add(Ui.Button(T("ShowGroupTotals"), () => app.ShowTotals(true)));
            var size = new Slider() { Minimum = .35, Maximum = 1.4, Value = app.Config.PointCardScale, Width = 125, Margin = new Thickness(8) }; tools.Children.Add(Ui.Text(T("CardSize"), 12)); tools.Children.Add(size); size.ValueChanged += (s, e) => { app.Config.PointCardScale = size.Value; app.Save(); LayoutColumns(); };
            // The target height is the viewport height minus 250, but at least 100, or 420 when no
            // ScrollViewer encloses the panel. The scale starts at 1.1 and shrinks by 8% per step
            // (1.1, 1.012, 0.931…), for at most 32 steps and never below .35. Each change fires
            // ValueChanged, which saves and relays out, and UpdateLayout refreshes ActualHeight
            // before the next test.
            tools.Children.Add(Ui.Button(T("FitClass"), () => { var v = FindViewer(); double target = v == null ? 420 : Math.Max(100, v.ViewportHeight - 250); size.Value = 1.1; UpdateLayout(); for (int k = 0; k < 32 && students.ActualHeight * size.Value > target && size.Value > .35; k++) { size.Value = Math.Max(.35, size.Value * .92); UpdateLayout(); } }));
            Children.Add(tools);
            amount = Ui.Input("1", 1); amount.Width = 65; category = Ui.Combo(app.Config.Categories, 0); category.MinWidth = 170;
            Children.Add(Ui.Row(Ui.Text(T("Amount"), 13), amount, category));
            // Absent students get a subtitle, and each card awards plus or minus one unit of the
            // entered amount.
            students = new UniformGrid() { Columns = app.Config.PointsColumns }; foreach (var student in c.Students) students.Children.Add(Card(student.Name, student.Id, student.Absent ? T("Absent") : "", false, () => Award(student, null, 1), () => Award(student, null, -1))); Children.Add(students);
            groups = new UniformGrid() { Columns = app.Config.PointsColumns };
            // Member ids with no matching student are dropped from the member line.
            foreach (var group in c.Groups) { var names = group.Members.Select(id => c.Students.FirstOrDefault(s => s.Id == id)).Where(s => s != null).Select(s => s.Name + (s.Absent ? " (" + T("Absent") + ")" : "")); groups.Children.Add(Card(group.Name, group.Id, string.Join(" · ", names), true, () => Award(null, group, 1), () => Award(null, group, -1))); }
            Children.Add(new Expander() { Header = T("GroupPoints"), Content = groups, Margin = new Thickness(0, 6, 0, 6) });
            // Undo takes the newest event of this class that is not already undone. Reset does not
            // delete events: it appends a Reset event naming every student and gives the class a
            // new ActivityId.
            Children.Add(Ui.Row(Ui.Button(T("UndoLastAward"), () => { var last = app.Repo.State.Events.LastOrDefault(x => x.ClassId == c.Id && !x.Undone); if (last != null) { app.UndoAward(last); Refresh(); } }), Ui.Button(T("ResetTotals"), () => { if (Ui.Confirm(T("ResetWarning"))) { app.Repo.State.Events.Add(new PointEvent { ClassId = c.Id, Reset = true, Recipients = c.Students.Select(s => s.Id).ToList(), RecipientNames = c.Students.Select(s => s.Name).ToList(), Category = "Reset" }); c.ActivityId = Guid.NewGuid().ToString(); app.Save(); Refresh(); } }), Ui.Button(T("ExportHistory"), Export), Ui.Button(T("ClearHistory"), ClearDialog)));
            history = new StackPanel(); Children.Add(new Expander() { Header = T("History"), Content = history, Margin = new Thickness(0, 14, 0, 0) });
            SizeChanged += (s, e) => LayoutColumns(); Refresh();
        }
        UIElement Card(string name, string id, string members, bool group, Action plus, Action minus)
        {
            var panel = new StackPanel(); var title = new TextBlock { Text = name, FontSize = 15, FontWeight = FontWeights.SemiBold, Foreground = Ui.Ink, TextTrimming = TextTrimming.CharacterEllipsis, Margin = new Thickness(0, 0, 0, 4) };
            // Only student cards get the pick button, and it is disabled when the student is
            // absent. The id comes from c.Students, so First finds a match.
            var header = new DockPanel(); if (!group) { var pick = SmallButton("◎", () => app.PickStudent(c.Id, id), false); pick.ToolTip = T("PickThisStudent"); pick.Tag = "PickStudent:" + id; pick.Padding = new Thickness(3, 0, 3, 0); pick.MinHeight = 22; pick.MinWidth = 22; pick.IsEnabled = !c.Students.First(s => s.Id == id).Absent; DockPanel.SetDock(pick, System.Windows.Controls.Dock.Right); header.Children.Add(pick); } header.Children.Add(title); panel.Children.Add(header);
            if (group) panel.Children.Add(new TextBlock { Text = members, TextWrapping = TextWrapping.Wrap, FontSize = 12, Foreground = Ui.Muted, MinHeight = 42, ToolTip = members }); else if (members != "") panel.Children.Add(Ui.Text(members, 10, Ui.Muted));
            // The label shows "0" until Refresh fills in the real total.
            var score = Ui.Text("0", 23, Ui.Blue); scores[(group ? "g" : "s") + id] = score; var top = new DockPanel(); DockPanel.SetDock(score, System.Windows.Controls.Dock.Left); top.Children.Add(score); var buttons = Ui.Row(SmallButton("−", minus, false), SmallButton("＋", plus, true)); buttons.HorizontalAlignment = System.Windows.HorizontalAlignment.Right; top.Children.Add(buttons); panel.Children.Add(top);
            var card = Ui.Card(panel); card.Padding = new Thickness(9); card.Margin = new Thickness(0, 2, 5, 3); card.MinHeight = group ? 120 : 68; return card;
        }
        Button SmallButton(string text, Action action, bool primary) { var b = Ui.Button(text, action, primary); b.Padding = new Thickness(6, 2, 6, 2); b.MinHeight = 28; b.MinWidth = 28; b.Margin = new Thickness(1); return b; }
        /// <summary>
        /// Walks up the visual tree. Returns null when there is no enclosing ScrollViewer, for
        /// example before the panel is attached.
        /// </summary>
        ScrollViewer FindViewer() { for (DependencyObject d = this; d != null; d = VisualTreeHelper.GetParent(d)) { if (d is ScrollViewer) return (ScrollViewer)d; } return null; }
        void LayoutColumns()
        {
            if (students == null || groups == null) return;
            // The width is treated as at least 300, and there are always at least 2 columns. For
            // example, at width 990 and scale 1, students get 990/165 = 6 columns and groups get
            // floor(990/240) = 4.
            double s = app.Config.PointCardScale; int columns = Math.Max(2, (int)(Math.Max(300, ActualWidth) / (165 * s))); students.Columns = columns; groups.Columns = Math.Max(2, (int)(Math.Max(300, ActualWidth) / (240 * s)));
            students.LayoutTransform = new System.Windows.Media.ScaleTransform(s, s); groups.LayoutTransform = new System.Windows.Media.ScaleTransform(s, s);
        }
        void Award(Student student, Team group, int sign)
        {
            // The amount must be an integer from 1 to 1000, otherwise this throws with a localized
            // message. The sign picks the direction: an amount of 5 with the minus button gives
            // -5.
            int n; if (!int.TryParse(amount.Text, out n) || n < 1 || n > 1000) throw new Exception(T("PositiveNumber")); app.Award(c, group, student, sign * n, category.SelectedItem as string ?? ""); Refresh();
        }
        public void Refresh()
        {
            foreach (var student in c.Students) scores["s" + student.Id].Text = Data.Score(app.Repo.State, c.Id, student.Id).ToString();
            foreach (var group in c.Groups) scores["g" + group.Id].Text = Data.GroupScore(app.Repo.State, c, group).ToString();
            // Reversed so the newest events come first, capped at 150 entries.
            history.Children.Clear(); var events = app.Repo.State.Events.Where(e => e.ClassId == c.Id).Reverse().Take(150).ToList(); if (events.Count == 0) history.Children.Add(Ui.Text(T("NoHistory"), 13, Ui.Muted));
            // The "+0;-0;0" format always shows the sign, for example +3 or -2.
            foreach (var e in events) history.Children.Add(Ui.Text(e.At.ToLocalTime().ToString("g") + "  " + (e.Reset ? T("ResetTotals") : e.Amount.ToString("+0;-0;0") + " " + e.Category + " · " + e.GroupName + " " + string.Join(", ", e.RecipientNames)) + (e.Undone ? " [" + T("Undone") + "]" : ""), 12, Ui.Muted));
        }
        /// <summary>
        /// A null path means the save dialog was cancelled. Every field is quoted with inner quotes
        /// doubled. Times use the round-trip "o" format. All of this class's events are exported,
        /// not just the 150 shown.
        /// </summary>
        void Export() { string path = Ui.Save("CSV|*.csv", "points.csv"); if (path == null) return; Func<string, string> q = v => "\"" + (v ?? "").Replace("\"", "\"\"") + "\""; var rows = new List<string> { "Time,Class,Group,Amount,Category,Recipients,Undone,Reset" }; foreach (var e in app.Repo.State.Events.Where(x => x.ClassId == c.Id)) rows.Add(string.Join(",", new[] { e.At.ToString("o"), c.Name, e.GroupName, e.Amount.ToString(), e.Category, string.Join("; ", e.RecipientNames), e.Undone.ToString(), e.Reset.ToString() }.Select(q))); File.WriteAllLines(path, rows, Encoding.UTF8); }
        void ClearDialog()
        {
            // Scope index 1 means all classes. The keep-totals box starts checked.
            var w = new Window { Title = T("ClearHistory"), Width = 480, Height = 360, Owner = app.Manager, WindowStartupLocation = WindowStartupLocation.CenterOwner, Background = Ui.Surface }; var p = new StackPanel { Margin = new Thickness(22) }; p.Children.Add(Ui.Text(T("ClearHistory"), 24)); var scope = Ui.Combo(new[] { c.Name, T("AllClasses") }, 0); var keep = Ui.Check(T("KeepTotals"), true); p.Children.Add(scope); p.Children.Add(keep); p.Children.Add(Ui.Text(T("ClearHistoryHelp"), 13, Ui.Muted)); p.Children.Add(Ui.Button(T("ClearHistory"), () => { if (!Ui.Confirm(T("ClearHistoryConfirm"))) return; ClearRecords(scope.SelectedIndex == 1, keep.IsChecked == true); w.Close(); Refresh(); }, true)); w.Content = p; w.ShowDialog();
        }
        public void ClearRecords(bool all, bool keep)
        {
            // A timestamped backup, down to milliseconds, is exported before anything is cleared.
            // When all is set, the event list is also emptied entirely. Notifications are disposed
            // and set to null before saving.
            app.Repo.Export(Path.Combine(app.Root, "before-history-clear-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".ccbackup")); V3.ClearHistory(app.Repo.State, all ? app.Repo.State.Classes : new List<Classroom> { c }, keep); if (all) app.Repo.State.Events.Clear(); if (app.Notifications != null) { app.Notifications.Dispose(); app.Notifications = null; } app.Save();
        }
    }
}
