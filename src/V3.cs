/*
 * Migrates saved state up to schema version 3 and checks its settings, turns score history into
 * stored balances, and lays out and centres desk rows on a canvas 1200 units wide. It also picks
 * the screen that shows class activities, snaps a dragged toolbar to a nearby screen edge, fades
 * and hides windows after a delay, and builds the auto-hide and About panels. V3.Validate runs
 * V4.Validate first, so both sets of settings rules must pass. Migrate depends on V2.Migrate to
 * bring older state to version 2 first. V4Checks holds self-tests passed to a caller-supplied test
 * callback: Domain covers pure logic, and Native drives live windows and reaches private members
 * by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Web.Script.Serialization;
using System.Xml.Linq;

namespace ClassroomCompanion {
    public static class V3 {
        /// <summary>
        /// Returns at once for version 3 state; otherwise V2.Migrate must leave version 2, or it
        /// throws. The version is set only at the end, so state that throws keeps its old version.
        /// </summary>
        public static void Migrate(State s) {
            if (s.Version == 3) return;
            V2.Migrate(s);
            if (s.Version != 2) throw new Exception("Unsupported version.");
            // The single TimerMedia file is routed by its lowercased extension: "Song.MP3" gives
            // ".mp3" and becomes TimerMusic, while any other extension becomes TimerBackground.
            if (!string.IsNullOrEmpty(s.Settings.TimerMedia)) {
                string ext = Path.GetExtension(s.Settings.TimerMedia).ToLowerInvariant();
                if (new[] { ".mp3", ".wav", ".wma", ".m4a" }.Contains(ext)) s.Settings.TimerMusic = s.Settings.TimerMedia;
                else s.Settings.TimerBackground = s.Settings.TimerMedia;
            }
            s.Version = 3;
        }

        /// <summary>
        /// Throws on the first broken rule and returns nothing when all pass. NaN is tested
        /// separately because comparisons with NaN are false, so a NaN would slip through the range
        /// checks.
        /// </summary>
        public static void Validate(State s) {
            Settings p = s.Settings;
            V4.Validate(p);
            // A media name passes only if Path.GetFileName leaves it unchanged, which rejects any
            // value that carries directory parts.
            if (double.IsNaN(p.DockPosition) || p.DockPosition < 0 || p.DockPosition > 1
                || double.IsNaN(p.PickerVolume) || p.PickerVolume < 0 || p.PickerVolume > 1
                || !new[] { "Applause", "Bell", "Chime", "System", "Custom" }.Contains(p.PickerAudio)
                || p.PickerCustomAudio == null || Path.GetFileName(p.PickerCustomAudio) != p.PickerCustomAudio) {
                throw new Exception("Invalid docking or picker sound settings.");
            }
            // Every picker round entry needs a non-null value and a non-null used collection. Card
            // scale must stay within 0.35 to 1.4.
            if (s.PickerRounds == null || s.PickerHistory == null || s.PickerRounds.Any(x => x.Value == null || x.Value.used == null)
                || double.IsNaN(p.PointCardScale) || p.PointCardScale < 0.35 || p.PointCardScale > 1.4) {
                throw new Exception("Invalid picker history or card size.");
            }
            if (p.PointsColumns < 2 || p.PointsColumns > 3
                || !new[] { "Ocean", "Forest", "Night" }.Contains(p.TimerTheme)
                || !new[] { "Bell", "Chime", "Pulse", "Custom", "None" }.Contains(p.TimerAlarm)) throw new Exception("Invalid timer or points settings.");
            foreach (double volume in new[] { p.TimerMusicVolume, p.TimerVideoVolume, p.TimerAlarmVolume })
                if (double.IsNaN(volume) || volume < 0 || volume > 1) throw new Exception("Invalid audio volume.");
            foreach (string media in new[] { p.TimerBackground, p.TimerMusic, p.TimerCustomAlarm })
                if (media == null || Path.GetFileName(media) != media) throw new Exception("Invalid media path.");
            // Every classroom needs both balance maps, which ClearHistory fills.
            foreach (Classroom c in s.Classes) if (c.PointBalances == null || c.GroupBalances == null) throw new Exception("Invalid score balances.");
        }

        /// <summary>
        /// Computes every balance for every target class before replacing any, so each score is
        /// read from unchanged state. With keepTotals false, every student and group starts again
        /// at 0. Duplicate student or group ids make ToDictionary throw before anything has
        /// changed.
        /// </summary>
        public static void ClearHistory(State s, IEnumerable<Classroom> classes, bool keepTotals) {
            List<Classroom> target = classes.ToList();
            var points = new Dictionary<string, Dictionary<string, int>>();
            var groups = new Dictionary<string, Dictionary<string, int>>();
            foreach (Classroom c in target) {
                points[c.Id] = c.Students.ToDictionary(st => st.Id, st => keepTotals ? Data.Score(s, c.Id, st.Id) : 0);
                groups[c.Id] = c.Groups.ToDictionary(g => g.Id, g => keepTotals ? Data.GroupScore(s, c, g) : 0);
            }
            foreach (Classroom c in target) {
                // GroupBalanceActivity records the class's current ActivityId alongside the new
                // group balances.
                c.PointBalances = points[c.Id]; c.GroupBalances = groups[c.Id]; c.GroupBalanceActivity = c.ActivityId;
            }
            HashSet<string> ids = new HashSet<string>(target.Select(c => c.Id));
            // Drops events for the cleared classes only; events of other classes stay.
            s.Events.RemoveAll(e => ids.Contains(e.ClassId));
        }

        /// <summary>
        /// Lays out rows × seats desks of base size 140×86, scaled to fit, with an optional aisle
        /// inserted before seat index aisle (0 means no aisle). Example rows=5, seats=6,
        /// spacing=20, aisle=3: scale=min(1.4, 1080/1025≈1.054, 620/550≈1.127)≈1.054, gap=45,
        /// w≈147.5, total≈1160&gt;1120, so fit≈0.965 and scale≈1.017, gap≈43.4, total≈1120.
        /// </summary>
        public static List<Furniture> Rows(int rows, int seats, double spacing, int aisle) {
            if (rows < 1 || rows > 20 || seats < 1 || seats > 20 || spacing < 0 || spacing > 100 || aisle < 0 || aisle >= seats) throw new Exception("Choose valid rows, seats, spacing and aisle.");
            // The first scale guess budgets 160 per seat, 65 for an aisle and 110 per row. Capping
            // at 1.4 keeps small layouts from growing large.
            double scale = Math.Min(1.4, Math.Min(1080.0 / (seats * 160 + (aisle > 0 ? 65 : 0)), 620.0 / (rows * 110)));
            double gap = 40 + spacing * .25;
            double w = 140 * scale, h = 86 * scale, pitch = w + gap, rowPitch = h + gap;
            double total = seats * w + (seats - 1) * gap + (aisle > 0 ? 50 : 0);
            double rowHeight = rows * h + (rows - 1) * gap;
            // If the real width, with gaps and aisle, exceeds 1120 or the height exceeds 660,
            // everything including gap and aisle is shrunk by the same factor so it fits both
            // limits.
            if (total > 1120 || rowHeight > 660) {
                double fit = Math.Min(1120.0 / total, 660.0 / rowHeight);
                scale *= fit; gap *= fit; w = 140 * scale; h = 86 * scale; pitch = w + gap; rowPitch = h + gap;
                total = seats * w + (seats - 1) * gap + (aisle > 0 ? 50 * fit : 0);
                rowHeight = rows * h + (rows - 1) * gap;
            }
            // extra is the aisle width after any shrinking, or 0 without an aisle.
            double extra = total - (seats * w + (seats - 1) * gap);
            // Centres the block across 1200 and within a 660-high band that starts at 80.
            double left = (1200 - total) / 2, top = 80 + (660 - rowHeight) / 2;
            var result = new List<Furniture>();
            // Desks at seat index aisle and beyond are pushed right by the aisle width. Each desk
            // gets one empty seat.
            for (int r = 0; r < rows; r++) for (int s = 0; s < seats; s++)
                result.Add(new Furniture { Shape = "Desk", X = left + s * pitch + (aisle > 0 && s >= aisle ? extra : 0), Y = top + r * rowPitch, Scale = scale, Seats = new List<Seat> { new Seat() } });
            return result;
        }

        /// <summary>
        /// Shifts all items so their joint bounding box is centred on (600, 410), the middle of the
        /// band Rows uses. Desks count as 140×86 and every other shape as 240×190, times each
        /// item's Scale.
        /// </summary>
        public static void Center(List<Furniture> items) {
            if (items.Count == 0) return;
            double l = items.Min(f => f.X), t = items.Min(f => f.Y), r = items.Max(f => f.X + (f.Shape == "Desk" ? 140 : 240) * f.Scale), b = items.Max(f => f.Y + (f.Shape == "Desk" ? 86 : 190) * f.Scale);
            double dx = 600 - (l + r) / 2, dy = 410 - (t + b) / 2;
            foreach (Furniture f in items) { f.X += dx; f.Y += dy; }
        }
    }


    public static class V4 {
        /// <summary>
        /// Picks the screen for class activities. A teacher screen not in the list falls back to
        /// the first screen. In automatic mode with more than one screen, a missing selection, or
        /// one equal to the teacher screen, moves to the first other screen: ["D1","D2"], teacher
        /// "D1", selected "D1" gives "D2". Otherwise a listed selection wins, or the first screen
        /// does; an empty list gives "".
        /// </summary>
        public static string ActivityDisplay(string[] screens, string teacher, string selected, bool automatic) {
            if (screens.Length == 0) return "";
            if (!screens.Contains(teacher)) teacher = screens[0];
            if (automatic && screens.Length > 1 && (!screens.Contains(selected) || selected == teacher)) return screens.First(s => s != teacher);
            return screens.Contains(selected) ? selected : screens[0];
        }

        /// <summary>
        /// Measures the pointer's absolute distance to each edge line of the area, so a pointer
        /// just outside still counts. On ties the earlier edge wins (Left, Right, Top, Bottom).
        /// Within 32 units that edge is returned; otherwise Docking.Edge decides from the window
        /// rectangle.
        /// </summary>
        public static string SnapEdge(Rect area, Rect window, Point pointer) {
            double[] distances = { Math.Abs(pointer.X - area.Left), Math.Abs(pointer.X - area.Right), Math.Abs(pointer.Y - area.Top), Math.Abs(pointer.Y - area.Bottom) };
            int index = Array.IndexOf(distances, distances.Min());
            return distances[index] <= 32 ? new[] { "Left", "Right", "Top", "Bottom" }[index] : Docking.Edge(area, window);
        }

        /// <summary>
        /// Checks the three auto-hide delays (0–3600 seconds) and the award and deduction sounds
        /// with their volume (0–1).
        /// </summary>
        public static void Validate(Settings p) {
            foreach (int delay in new[] { p.PickerHideSeconds, p.TimerHideSeconds, p.GroupsHideSeconds })
                if (delay < 0 || delay > 3600) throw new Exception("Auto-hide must be 0–3600 seconds.");
            if (!new[] { "Chime", "Bell", "Buzzer", "None" }.Contains(p.AwardSound) || !new[] { "Chime", "Bell", "Buzzer", "None" }.Contains(p.DeductionSound) || double.IsNaN(p.PointSoundVolume) || p.PointSoundVolume < 0 || p.PointSoundVolume > 1) throw new Exception("Invalid points sound settings.");
        }
    }

    public static class Branding {
        /// <summary>
        /// Loaded once on first access and then reused; there is no locking.
        /// </summary>
        static BitmapSource image;
        public static BitmapSource Image {
            get {
                if (image == null) using (Stream s = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("branding.png")) {
                    // OnLoad decodes the whole image before the stream is disposed. Freezing makes
                    // the bitmap immutable so it can be shared across threads.
                    image = BitmapFrame.Create(s, BitmapCreateOptions.None, BitmapCacheOption.OnLoad); image.Freeze();
                }
                return image;
            }
        }
        public static System.Drawing.Icon TrayIcon() {
            // Reads the embedded icon on every call and returns a clone, so the caller owns and
            // disposes the result while the loaded original is disposed here.
            using (Stream s = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("branding.ico")) using (var icon = new System.Drawing.Icon(s)) return (System.Drawing.Icon)icon.Clone();
        }
        public static void Apply(Window w) { w.Icon = Image; }
    }

    /// <summary>
    /// One-shot countdown that fades a window from opacity 1 to 0 over 250 ms and then hides it.
    /// Closing or hiding the window, or calling Dispose, cancels it. Dispose can be called more
    /// than once, and it restores opacity and detaches the window handlers.
    /// </summary>
    public sealed class DismissDelay : IDisposable {
        DispatcherTimer timer;
        bool disposed;
        Window window;
        public DismissDelay(Window w, int seconds) {
            window = w;
            timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(seconds) };
            timer.Tick += (s, e) => Fade();
            window.Closed += Closed;
            window.IsVisibleChanged += Visible;
            timer.Start();
        }
        void Closed(object s, EventArgs e) { Dispose(); }
        /// <summary>
        /// Fires on both show and hide but disposes only on hide. The Hide inside Fade also comes
        /// through here, so Dispose has already run by the time the completion handler calls it
        /// again.
        /// </summary>
        void Visible(object s, DependencyPropertyChangedEventArgs e) { if (!window.IsVisible) Dispose(); }
        void Fade() {
            timer.Stop();
            var animation = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(250));
            animation.Completed += (s, e) => {
                // If Dispose ran during the fade, the window stays shown instead of being hidden
                // late.
                if (!disposed) {
                    window.Hide();
                    // The animation is cleared before Opacity is set because a running or held
                    // animation overrides a local value.
                    window.BeginAnimation(UIElement.OpacityProperty, null);
                    window.Opacity = 1;
                    Dispose();
                }
            };
            window.BeginAnimation(UIElement.OpacityProperty, animation);
        }
        public void Dispose() {
            if (disposed) return;
            disposed = true;
            timer.Stop();
            window.BeginAnimation(UIElement.OpacityProperty, null);
            window.Opacity = 1;
            window.Closed -= Closed;
            window.IsVisibleChanged -= Visible;
        }
    }

    /// <summary>
    /// Edits one tool's auto-hide delay: "Picker", "Timer", or any other tool name for Groups.
    /// </summary>
    public class AutoDismissOptions : StackPanel {
        public AutoDismissOptions(CompanionApp app, string tool) {
            int value = tool == "Picker" ? app.Config.PickerHideSeconds : tool == "Timer" ? app.Config.TimerHideSeconds : app.Config.GroupsHideSeconds;
            Children.Add(Ui.Text(app.T("AutoDismiss"), 14));
            Children.Add(Ui.Text(app.T(tool == "Timer" ? "TimerDismissHelp" : "ActivityDismissHelp"), 12, Ui.Muted));
            TextBox seconds = Ui.Input(value.ToString(), 1); seconds.Width = 85;
            Children.Add(Ui.Row(seconds, Ui.Button(app.T("Save"), () => {
                int parsed;
                // Uses the same 0–3600 bounds as V4.Validate. Bad input throws a localized message
                // before any setting changes.
                if (!int.TryParse(seconds.Text, out parsed) || parsed < 0 || parsed > 3600) throw new Exception(app.T("DismissBounds"));
                if (tool == "Picker") app.Config.PickerHideSeconds = parsed;
                else if (tool == "Timer") app.Config.TimerHideSeconds = parsed;
                else app.Config.GroupsHideSeconds = parsed;
                app.Save(); Ui.Notice(app.T("Saved"));
            }, false)));
        }
    }

    public class AboutPanel : StackPanel {
        public AboutPanel(CompanionApp app) {
            Margin = new Thickness(18);
            Children.Add(new Image { Source = Branding.Image, Width = 100, Height = 100, HorizontalAlignment = HorizontalAlignment.Left });
            Children.Add(Ui.Text(app.T("App"), 27)); Children.Add(Ui.Text("v4.0", 18, Ui.Blue)); Children.Add(Ui.Text("© 2026 Quarovel Pelnoro", 16));
            Children.Add(Ui.Text(app.T("AboutApp"), 15, Ui.Muted));
            Children.Add(Ui.Text(app.T("AboutCreator"), 21)); Children.Add(Ui.Text("Quarovel Pelnoro", 17)); Children.Add(Ui.Text(app.T("CreatorBio"), 14, Ui.Muted));
        }
    }

    public static class V4Checks {
        /// <summary>
        /// Throws with the given reason when the condition fails.
        /// </summary>
        static void Assert(bool ok, string reason) { if (!ok) throw new Exception(reason); }
        /// <summary>
        /// Each case is passed to the callback as a name and a body that throws to signal failure.
        /// </summary>
        public static void Domain(Action<string, Action> test) {
            test("Automatic classroom display promotes single-screen fallback and respects explicit choices", () => {
                Assert(V4.ActivityDisplay(new[] { "D1" }, "D1", "D2", true) == "D1", "Single fallback");
                Assert(V4.ActivityDisplay(new[] { "D1", "D2" }, "D1", "D1", true) == "D2", "Promote second");
                Assert(V4.ActivityDisplay(new[] { "D1", "D2", "D3" }, "D1", "D3", true) == "D3", "Preserve third");
                Assert(V4.ActivityDisplay(new[] { "D1", "D2" }, "D1", "D1", false) == "D1", "Manual override");
                // A teacher screen that is not listed is treated as D1, and the unlisted selection
                // is then promoted to D2.
                Assert(V4.ActivityDisplay(new[] { "D1", "D2" }, "missing", "missing", true) == "D2", "Missing configuration");
            });
            test("Pointer-edge snapping handles a toolbar extending beyond the right edge", () => {
                // The toolbar spans 1850 to 2530, past the 1920 edge, so Docking.Edge reports
                // Floating and only pointer distance can return Right.
                Rect area = new Rect(0, 0, 1920, 1080), toolbar = new Rect(1850, 200, 680, 54);
                Assert(Docking.Edge(area, toolbar) == "Floating", "Regression setup");
                Assert(V4.SnapEdge(area, toolbar, new Point(1915, 220)) == "Right", "Right release");
                // On a screen from -1920 to 0, the pointer at -3 is 3 units from the right edge.
                Assert(V4.SnapEdge(new Rect(-1920, 0, 1920, 1080), new Rect(-100, 300, 680, 54), new Point(-3, 330)) == "Right", "Negative screen coordinates");
            });
            test("V4 activity preferences round trip and reject invalid settings", () => {
                State s = new State(); s.Settings.PickerHideSeconds = 4; s.Settings.TimerHideSeconds = 7; s.Settings.GroupsHideSeconds = 9;
                s.Settings.ToastSound = true; s.Settings.AwardSound = "Chime"; s.Settings.DeductionSound = "Buzzer";
                State copy = Data.Copy(s); Data.Validate(copy);
                // AutoClassroomDisplay is never set here, so this expects it to be true by default
                // after the copy.
                Assert(copy.Settings.GroupsHideSeconds == 9 && copy.Settings.AutoClassroomDisplay && copy.Settings.DeductionSound == "Buzzer", "Round trip");
                copy.Settings.TimerHideSeconds = -1; bool rejected = false;
                try { Data.Validate(copy); } catch { rejected = true; }
                Assert(rejected, "Negative hide delay accepted");
            });
        }
        /// <summary>
        /// Each case changes app.Config and shared windows and sets them back at its end, so a
        /// failing case can leave settings changed for later cases.
        /// </summary>
        public static void Native(CompanionApp app, Action<string, Action> test) {
            test("Book and Spark branding and bilingual About page are embedded", () => {
                Assert(Branding.Image.PixelWidth > 0, "No logo");
                using (var icon = Branding.TrayIcon()) Assert(icon.Width > 0, "No tray icon");
                foreach (string language in new[] { "en", "zh-CN" }) {
                    app.Config.Language = language; app.LoadLanguage();
                    AboutPanel about = new AboutPanel(app);
                    Assert(V2Checks.Descendants<TextBlock>(about).Any(t => t.Text == "© 2026 Quarovel Pelnoro"), "Copyright missing");
                    Assert(V2Checks.Descendants<TextBlock>(about).Any(t => t.Text == app.T("AboutCreator")), "Creator heading missing");
                }
                app.Config.Language = "en"; app.LoadLanguage();
            });
            test("Right-edge pointer drop rotates toolbar and retains position after reveal", () => {
                Toolbar tb = app.Toolbar; app.Config.DockEdge = "Floating"; tb.Build();
                var area = app.Screen(false).WorkingArea;
                var source = PresentationSource.FromVisual(tb);
                // M11 is device pixels per WPF unit; dividing the working-area values by it
                // converts them to the units that Left, Top and the pointer use.
                double scale = source == null ? 1 : source.CompositionTarget.TransformToDevice.M11;
                tb.Left = (area.Right - 15) / scale; tb.Top = (area.Top + 180) / scale;
                tb.SnapAfterDrag(new Point((area.Right - 3) / scale, (area.Top + 190) / scale));
                Assert(app.Config.DockEdge == "Right" && tb.Height > tb.Width, "Not vertical");
                double position = app.Config.DockPosition;
                // Reveal and Recover must keep the vertical shape and the stored dock position.
                tb.Reveal(); tb.Recover(false);
                Assert(tb.Height > tb.Width && app.Config.DockPosition == position, "Reveal lost orientation");
                app.Config.DockEdge = "Floating"; tb.Build(); tb.Recover(false);
            });
            test("Picker auto-hide starts after reveal and can be relaunched", () => {
                app.Config.PickerAnimated = false; app.Config.PickerGroups = false; app.Config.PickerHideSeconds = 1;
                app.LaunchPicker(); V31Checks.Wait(150);
                Assert(app.Picker.Busy && app.Picker.IsVisible, "Hidden before result");
                // The 1 s delay plus the 250 ms fade should finish within this wait.
                V31Checks.Wait(1950); Assert(!app.Picker.IsVisible && !app.Picker.Busy, "Picker did not hide");
                app.LaunchPicker(); V31Checks.Wait(100);
                Assert(app.Picker.IsVisible && app.Picker.Opacity > .95, "Picker did not reopen");
                app.Picker.Close(); app.Config.PickerHideSeconds = 0; app.Config.PickerAnimated = true;
            });
            test("Timer auto-hide waits until completion; reset cancels stale dismissal", () => {
                app.Config.TimerHideSeconds = 1; app.StartTimer(60);
                TimerWindow timer = app.Timer; V31Checks.Wait(1300);
                Assert(timer.IsVisible && timer.Running, "Running timer hidden");
                // Sets the private deadline one second in the past and calls the private Update so
                // the 60 s timer finishes at once; renaming either member breaks this case.
                var field = typeof(TimerWindow).GetField("deadline", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                field.SetValue(timer, DateTime.UtcNow.AddSeconds(-1));
                typeof(TimerWindow).GetMethod("Update", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(timer, null);
                V31Checks.Wait(1500); Assert(!timer.IsVisible, "Finished timer did not hide");
                // Restarting after the hide must show the window at full opacity, not carry over a
                // faded state.
                timer.Show(); timer.Set(30); timer.Toggle(); V31Checks.Wait(200);
                Assert(timer.IsVisible && timer.Running && timer.Opacity > .95, "Restart failed");
                timer.Close(); app.Config.TimerHideSeconds = 0;
            });
            test("Groups display respects its independent auto-hide delay", () => {
                app.Config.GroupsHideSeconds = 1;
                GroupWorkspace groups = new GroupWorkspace(app);
                // Present is private and is reached by reflection.
                typeof(GroupWorkspace).GetMethod("Present", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(groups, null);
                Window display = app.GroupView; Assert(display.IsVisible, "No group display"); V31Checks.Wait(1500);
                Assert(!display.IsVisible, "Groups did not hide"); display.Close(); app.Config.GroupsHideSeconds = 0;
            });
            test("Hide-class control hides activities, pauses timer and keeps teacher controls", () => {
                Window teacher = new Window { Width = 400, Height = 300, Content = new TextBlock { Text = "Teacher" } };
                app.ShowTeacher(teacher); app.StartTimer(60); TimerWindow timer = app.Timer;
                Window activity = new Window { Width = 300, Height = 200, Content = new TextBlock { Text = "Class" } }; app.ShowActivity(activity, false);
                app.DismissStudentWindows();
                // Hiding student windows must hide and pause the timer and the activity window
                // while the teacher window stays visible.
                Assert(!activity.IsVisible && !timer.IsVisible && !timer.Running && teacher.IsVisible, "Dismissal routing failed");
                Assert(V2Checks.Descendants<Button>((DependencyObject)app.Toolbar.Content).Any(b => (b.ToolTip as string) == app.T("HideStudentWindows")), "Toolbar button missing");
                QuickWindow qw = new QuickWindow(app, "Timer"); app.ShowTeacher(qw);
                var start = V2Checks.Descendants<Button>((DependencyObject)qw.Content).First(b => (b.Content as string) == app.T("StartPause"));
                start.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                // Start/Pause in the quick window must both resume the hidden timer and show it
                // again.
                Assert(timer.IsVisible && timer.Running, "Hidden timer did not resume visibly");
                qw.Close(); activity.Close(); timer.Close(); teacher.Close();
            });
            test("Replacing an automatic dismissal cancels the previous countdown", () => {
                Window w = new Window { Width = 300, Height = 200 }; app.ShowActivity(w, false);
                // The 1 s countdown is cancelled at 600 ms. At 1500 ms in total it would have
                // faded the window, while the new 3 s countdown has not yet fired.
                app.ScheduleDismiss(w, 1); V31Checks.Wait(600); app.CancelDismiss(w); app.ScheduleDismiss(w, 3); V31Checks.Wait(900);
                Assert(w.IsVisible && w.Opacity > .95, "Stale fade hid window"); w.Close();
            });
        }
    }
}
