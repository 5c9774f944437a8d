/*
 * Picks a random present student, or a group with at least one present member, and shows the
 * result on a spinning wheel or after a short flicker of names. Refresh rebuilds parallel id and
 * label lists from the classroom, and Draw turns them into one wheel wedge each. Pick asks the
 * app's round object for an id, records it, then runs an animation whose completion calls a shared
 * reveal step. The busy flag blocks overlapping picks until reveal clears it, and the closed flag
 * makes a late reveal do nothing. StartDraw copies the picker settings from app config into the
 * controls before picking.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Win32;
using Button = System.Windows.Controls.Button;
using TextBox = System.Windows.Controls.TextBox;

namespace ClassroomCompanion
{
    public class PickerWindow : Window
    {
        CompanionApp app; Classroom classroom;
        ComboBox mode; CheckBox noRepeat, sound, animated; Canvas wheel; Viewbox wheelView; TextBlock result, members; Button pick;
        bool busy, closed;
        PickerAudio pickerAudio;
        DispatcherTimer flicker;
        /// <summary>
        /// Parallel lists: position i in both refers to the same student or group, and Draw's wedge
        /// order and Pick's target index both rely on that pairing.
        /// </summary>
        List<string> ids = new List<string>(), labels = new List<string>();
        string T(string s) { return app.T(s); }
        public PickerWindow(CompanionApp a)
        {
            app = a; pickerAudio = new PickerAudio(a); classroom = a.Current; Title = T("Picker"); Width = 800; Height = 760; Background = Ui.Surface; FontFamily = new FontFamily("Segoe UI");
            var root = new DockPanel { Margin = new Thickness(24) };
            var options = new StackPanel { };
            DockPanel.SetDock(options, Dock.Top);
            options.Children.Add(Ui.Text(T("Picker"), 28, null));
            mode = Ui.Combo(new[] { T("Students"), T("Groups") }, 0);
            // Refresh touches pick, result and wheel, which are created later in this constructor,
            // so the null check skips any selection change that fires before then.
            mode.SelectionChanged += delegate { if (wheel != null) Refresh(); };
            options.Children.Add(mode);
            noRepeat = Ui.Check(T("NoRepeats"), true); sound = Ui.Check(T("Sound"), false); animated = Ui.Check(T("AnimatedWheel"), true);
            options.Children.Add(Ui.Row(noRepeat, sound, animated));
            root.Children.Add(options);
            var footer = new StackPanel();
            DockPanel.SetDock(footer, Dock.Bottom);
            result = Ui.Text(T("Ready"), 34, null); result.TextAlignment = TextAlignment.Center;
            footer.Children.Add(result);
            members = Ui.Text("", 18, Ui.Muted); members.TextAlignment = TextAlignment.Center;
            footer.Children.Add(members);
            pick = Ui.Button(T("Pick"), Pick, true);
            // Resets only the round for the mode now selected, where index 1 means groups.
            footer.Children.Add(Ui.Row(pick, Ui.Button(T("ResetRound"), delegate { app.Round(mode.SelectedIndex == 1).Reset(); result.Text = T("Ready"); }, false), Ui.Button(T("Close"), Close, false)));
            root.Children.Add(footer);
            wheel = new Canvas { Width = 400, Height = 400, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
                RenderTransformOrigin = new Point(.5, .5) };
            var chrome = new Grid { Width = 400, Height = 400 };
            chrome.Children.Add(wheel);
            chrome.Children.Add(new TextBlock { Text = "▼", FontSize = 28, Foreground = Ui.Ink, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, -10, 0, 0), IsHitTestVisible = false });
            wheelView = new Viewbox { Child = chrome, Stretch = Stretch.Uniform, MaxHeight = 420 };
            root.Children.Add(wheelView);
            Content = root;
            // The options panel and the last footer row (Pick, ResetRound, Close) are built and
            // then taken out of the layout; the controls still exist and hold state that StartDraw
            // sets and Pick reads.
            root.Children.Remove(options);
            footer.Children.RemoveAt(footer.Children.Count - 1);
            IsVisibleChanged += delegate { if (!IsVisible) pickerAudio.Stop(); };
            // Setting closed lets a pending reveal, fired by the animation or the timer after the
            // window closes, return early.
            Closed += delegate { closed = true; if (flicker != null) flicker.Stop(); pickerAudio.Dispose(); };
            result.TextWrapping = TextWrapping.Wrap;
            // ShowActivated false keeps the window from taking focus when it is shown.
            ShowActivated = false; Refresh(); PresentationMode();
        }
        public string ClassroomId { get { return classroom.Id; } }
        public bool Busy { get { return busy; } }
        /// <summary>
        /// Sizes the window from config: the animated layout is 800x760, otherwise 650 wide and 340
        /// high for groups or 260 for students. The window is only repositioned once it has loaded.
        /// </summary>
        void PresentationMode()
        {
            wheelView.Visibility = app.Config.PickerAnimated ? Visibility.Visible : Visibility.Collapsed;
            Width = app.Config.PickerAnimated ? 800 : 650;
            Height = app.Config.PickerAnimated ? 760 : app.Config.PickerGroups ? 340 : 260;
            result.FontSize = app.Config.PickerAnimated ? 34 : 54;
            if (IsLoaded) app.Place(this, true, false);
        }
        public void StartDraw() { StartDraw(null); }
        /// <summary>
        /// Ignored while a pick is running. Setting mode.SelectedIndex triggers Refresh through
        /// SelectionChanged when the index changes, and Pick refreshes again anyway.
        /// </summary>
        public void StartDraw(string forcedId)
        {
            if (busy) return;
            app.CancelDismiss(this);
            PresentationMode();
            mode.SelectedIndex = app.Config.PickerGroups ? 1 : 0;
            noRepeat.IsChecked = app.Config.PickerNoRepeat; animated.IsChecked = app.Config.PickerAnimated;
            sound.IsChecked = app.Config.PickerSound;
            Pick(forcedId);
        }
        /// <summary>
        /// Group mode lists only groups with at least one non-absent member, and student mode lists
        /// only non-absent students. An empty list disables pick and shows a message in place of
        /// Ready.
        /// </summary>
        void Refresh()
        {
            bool group = mode.SelectedIndex == 1;
            ids.Clear(); labels.Clear();
            if (group) foreach (var g in classroom.Groups.Where(g => classroom.Students.Any(s => !s.Absent && g.Members.Contains(s.Id)))) { ids.Add(g.Id); labels.Add(g.Name); }
            else foreach (var s in classroom.Students.Where(s => !s.Absent)) { ids.Add(s.Id); labels.Add(s.Name); }
            pick.IsEnabled = ids.Count > 0;
            result.Text = ids.Count == 0 ? T(group ? "NoGroups" : "NoPresentStudents") : T("Ready");
            members.Text = "";
            Draw();
        }
        /// <summary>
        /// The wheel is a 400x400 canvas centred at (200,200) with radius 190. Angles start at -90
        /// degrees so wedge 0 begins at the top, under the ▼ pointer, and wedges run clockwise.
        /// With 4 labels the slice is 90 degrees, and wedge 0 spans from the top to the right.
        /// </summary>
        void Draw()
        {
            wheel.Children.Clear();
            wheel.RenderTransform = new RotateTransform(0);
            string[] colors = { "#427CFF", "#8B62D5", "#18A395", "#EAA33F", "#DC6A91", "#398CAB" };
            if (labels.Count == 0) return;
            double slice = 360.0 / labels.Count;
            for (int i = 0; i < labels.Count; i++) {
                double start = (-90 + i * slice) * Math.PI / 180, end = (-90 + (i + 1) * slice) * Math.PI / 180;
                Point p1 = new Point(200 + 190 * Math.Cos(start), 200 + 190 * Math.Sin(start));
                Point p2 = new Point(200 + 190 * Math.Cos(end), 200 + 190 * Math.Sin(end));
                var geo = new StreamGeometry();
                using (StreamGeometryContext c = geo.Open()) {
                    // ArcTo cannot draw a full circle when start and end coincide, so a single
                    // label is drawn as two half-circle arcs.
                    if (labels.Count == 1) { c.BeginFigure(new Point(200, 10), true, true); c.ArcTo(new Point(200, 390), new Size(190, 190), 0, false, SweepDirection.Clockwise, true, false); c.ArcTo(new Point(200, 10), new Size(190, 190), 0, false, SweepDirection.Clockwise, true, false); }
                    else { c.BeginFigure(new Point(200, 200), true, true); c.LineTo(p1, true, false); c.ArcTo(p2, new Size(190, 190), 0, slice > 180, SweepDirection.Clockwise, true, false); }
                }
                wheel.Children.Add(new System.Windows.Shapes.Path { Data = geo, Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colors[i % colors.Length])), Stroke = Brushes.White, StrokeThickness = 2 });
                double mid = (start + end) / 2;
                var label = new TextBlock { Text = labels[i], Foreground = Brushes.White, FontWeight = FontWeights.SemiBold, FontSize = 16, TextAlignment = TextAlignment.Center };
                // Label height follows the wedge width: 110·sin(slice/2), clamped to 3..24, with
                // the half-angle capped at 90 degrees. For 4 labels, sin(45°)·110≈78 gives 24. For
                // 36 labels, sin(5°)·110≈9.6.
                double fit = Math.Max(3, Math.Min(24, 110 * Math.Sin(Math.Min(Math.PI / 2, slice * Math.PI / 360))));
                var container = new Viewbox { Width = 125, Height = fit, Stretch = Stretch.Uniform, Child = label, ToolTip = labels[i], RenderTransformOrigin = new Point(.5, .5) };
                double degrees = mid * 180 / Math.PI;
                // Labels lie along their wedge's radius, and on the left half (cos < 0) they turn
                // a further 180 degrees so the text is not upside down.
                container.RenderTransform = new RotateTransform(degrees + (Math.Cos(mid) < 0 ? 180 : 0));
                // Centres the 125-wide label box at radius 115 by offsetting half its width and
                // half its height.
                Canvas.SetLeft(container, 200 + 115 * Math.Cos(mid) - 62.5);
                Canvas.SetTop(container, 200 + 115 * Math.Sin(mid) - fit / 2);
                wheel.Children.Add(container);
            }
            var hub = new Ellipse { Width = 65, Height = 65, Fill = Brushes.White };
            // 200 − 65/2 = 167.5 centres the hub.
            Canvas.SetLeft(hub, 167.5);
            Canvas.SetTop(hub, 167.5);
            wheel.Children.Add(hub);
        }
        void Pick() { Pick(null); }
        void Pick(string forcedId)
        {
            if (busy) return;
            // If the app has switched classrooms, this window closes instead of picking from a
            // stale list.
            if (!ReferenceEquals(app.Current, classroom)) { Close(); return; }
            // Refreshing first makes the pick reflect absences as they are now.
            Refresh();
            if (ids.Count == 0) return;
            bool group = mode.SelectedIndex == 1;
            string id = forcedId == null ? app.Round(group).Pick(ids, noRepeat.IsChecked == true)
                : app.Round(group).Force(ids, noRepeat.IsChecked == true, forcedId);
            app.RecordPick(group, id, labels[ids.IndexOf(id)], forcedId != null);
            int index = ids.IndexOf(id);
            // Runs once the flicker or spin ends. It unlocks the controls, shows the label, lists
            // the present members for a group, and only while the window is visible shows the app
            // result, plays the sound and schedules the dismiss.
            Action reveal = delegate {
                if (closed) return;
                busy = false; mode.IsEnabled = true; pick.IsEnabled = true;
                result.Text = labels[index];
                members.Text = group ? string.Join(" · ", classroom.Students.Where(s => !s.Absent && classroom.Groups.First(g => g.Id == id).Members.Contains(s.Id)).Select(s => s.Name)) : "";
                if (IsVisible) {
                    app.ShowPickerResult(result.Text, members.Text);
                    if (sound.IsChecked == true) pickerAudio.Play();
                    app.ScheduleDismiss(this, app.Config.PickerHideSeconds);
                }
            };
            // Without animation, a 40 ms timer shows random labels for about 500 ms before
            // revealing the picked one.
            if (animated.IsChecked != true) {
                busy = true; pick.IsEnabled = false; mode.IsEnabled = false; members.Text = "";
                Stopwatch flickerWatch = Stopwatch.StartNew();
                flicker = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(40) };
                flicker.Tick += delegate {
                    result.Text = labels[Randomness.Next(labels.Count)];
                    if (flickerWatch.ElapsedMilliseconds >= 500) { flicker.Stop(); reveal(); }
                };
                flicker.Start();
                return;
            }
            busy = true; pick.IsEnabled = false; mode.IsEnabled = false; result.Text = "▼"; members.Text = "";
            // A fresh transform starting at 0 makes each spin begin with wedge 0 at the top.
            var rotate = new RotateTransform(0); wheel.RenderTransform = rotate;
            // Six full turns (2160) minus the picked wedge's centre angle bring that centre under
            // the pointer. For 4 ids and index 1: 2160 − 135 = 2025, which is −135 modulo 360.
            double end = 2160 - (index + 0.5) * 360.0 / ids.Count;
            var animation = new DoubleAnimation(0, end, TimeSpan.FromSeconds(3.4)) { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } };
            animation.Completed += delegate { reveal(); };
            rotate.BeginAnimation(RotateTransform.AngleProperty, animation);
        }
    }
    /// <summary>
    /// Plain data for a board, with defaults: Kind "board", Version 1, empty Background and
    /// Strokes, and an empty list of text items.
    /// </summary>
    public class BoardDocument
    {
        public string Kind = "board"; public int Version = 1; public string Background = ""; public string Strokes = ""; public List<BoardText> Text = new List<BoardText>();
    }
    /// <summary>
    /// A text item on the board, with its X and Y position and its string value.
    /// </summary>
    public class BoardText { public double X, Y; public string Value = ""; }
}
