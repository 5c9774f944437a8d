/*
 * Builds the group screen for the app's current classroom. It has a toolbar for generating,
 * presets, presenting and clearing, a card per group that takes drag-and-drop and menu moves, and
 * an expander for pair rules and skill criteria. All editing works on the classroom `c`, captured
 * once in the constructor. Each change mutates `c`, then calls `app.Save` or
 * `app.ChangedMembership`, then rebuilds the cards or rules from scratch. Generation runs
 * `Grouping.Generate` on a background task against a `Data.Copy` snapshot. `GroupsDirty` is set by
 * generating, moving and renaming, and cleared by saving or loading a preset or by clearing;
 * generating and loading ask before replacing dirty groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ClassroomCompanion
{
    /// <summary>
    /// The panel's children, in order, are the toolbar, the auto-dismiss expander, the status line,
    /// the card area and the advanced expander. `Clear` inserts its undo button at index 1, just
    /// below the toolbar.
    /// </summary>
    public class GroupWorkspace : StackPanel
    {
        private CompanionApp app;
        private Classroom c;
        private WrapPanel cards;
        private TextBlock status;
        private TextBox number;
        private ComboBox sizeMode;
        private StackPanel rulesHost;
        private Expander advancedPanel;
        /// <summary>
        /// Set before the await in `Generate` and reset in its finally block, so a second click
        /// while a run is pending returns at once.
        /// </summary>
        private bool generating;
        /// <summary>
        /// `cleared`, `clearedActivity` and `clearedDirty` hold what the latest `Clear` removed,
        /// and the undo button's delegate reads them. A new `Clear` overwrites them and removes the
        /// earlier button.
        /// </summary>
        private List<Team> cleared;
        private string clearedActivity;
        private bool clearedDirty;
        private Button undoClear;
        /// <summary>
        /// Forwards to `app.T`; every visible label in this panel goes through it.
        /// </summary>
        private string T(string s) { return app.T(s); }

        public GroupWorkspace(CompanionApp a)
        {
            app = a;
            c = a.Current;
            // With no current classroom the constructor returns before creating any control, so
            // every field stays null. Because `c` is read only here, later changes to
            // `app.Current` are not seen by this instance.
            if (c == null) return;
            V2.EnsureDefinitions(c);
            var bar = new WrapPanel { Margin = new Thickness(0, 0, 0, 12) };
            number = Ui.Input(c.GroupNumber.ToString(), 1); number.Width = 55; number.Margin = new Thickness(3);
            // Index 0 means the number is a group count and index 1 means it is a target size.
            // This mirrors `c.GroupBySize`, and `Generate` writes the choice back.
            sizeMode = Ui.Combo(new[] { T("NumberOfGroups"), T("TargetSizeShort") }, c.GroupBySize ? 1 : 0); sizeMode.Width = 155; sizeMode.Margin = new Thickness(3);
            bar.Children.Add(number); bar.Children.Add(sizeMode);
            bar.Children.Add(Ui.Button(T("GenerateShort"), Generate, true));
            // Reshuffle runs the same `Generate` handler as the Generate button; each run produces
            // a new grouping and a new activity id.
            bar.Children.Add(Ui.Button(T("Reshuffle"), Generate, false));
            bar.Children.Add(Ui.Button(T("PresetShort"), PresetMenu, false));
            bar.Children.Add(Ui.Button(T("ShowToClass"), Present, false));
            bar.Children.Add(Ui.Button(T("ClearShort"), Clear, false));
            bar.Children.Add(Ui.Button(T("RulesAndSkills"), delegate { advancedPanel.IsExpanded = true; advancedPanel.BringIntoView(); }, false));
            Children.Add(bar);
            Children.Add(new Expander { Header = T("AutoDismiss"), Content = new AutoDismissOptions(app, "Groups") });
            status = Ui.Text("", 12, Ui.Muted); Children.Add(status);
            cards = new WrapPanel(); Children.Add(cards);
            var advanced = new StackPanel();
            rulesHost = new StackPanel(); advanced.Children.Add(rulesHost);
            advanced.Children.Add(CriteriaEditor());
            advancedPanel = new Expander { Header = T("AdvancedGrouping"), Content = advanced, Margin = new Thickness(0, 18, 0, 10) };
            Children.Add(advancedPanel);
            // Runs last because `RenderRules` needs `rulesHost`, and `RenderCards` needs `cards`
            // and `status`.
            RenderRules(); RenderCards();
        }

        /// <summary>
        /// Builds one checkbox and mode row per attribute. A checked box means one `GroupCriterion`
        /// exists for that attribute name. Combo index 0 stores mode "Mixed" and index 1 stores
        /// "Similar"; "Rating" attributes only get different labels. With no attributes it shows
        /// only a hint.
        /// </summary>
        private UIElement CriteriaEditor()
        {
            var panel = new StackPanel { Margin = new Thickness(0, 14, 0, 0) }; panel.Children.Add(Ui.Text(T("SkillsGrouping"), 18, null));
            if (c.Attributes.Count == 0) { panel.Children.Add(Ui.Text(T("AddSkillsFirst"), 13, Ui.Muted)); return panel; }
            foreach (var a in c.Attributes)
            {
                var attr = a;
                var existing = c.Criteria.FirstOrDefault(x => x.Field == attr.Name);
                var check = Ui.Check(attr.Name, existing != null); check.Width = 170;
                // Starts on index 1 only when a criterion exists and its mode is exactly
                // "Similar"; otherwise it starts on Mixed.
                var mode = Ui.Combo(new[] { T(attr.Kind == "Rating" ? "MixedLevels" : "MixedCategories"), T(attr.Kind == "Rating" ? "SimilarLevels" : "SimilarCategories") }, existing == null || existing.Mode != "Similar" ? 0 : 1);
                mode.Width = 220;
                Action save = delegate
                {
                    // Removing before adding means repeated clicks never leave two criteria for
                    // one field, and unchecking simply removes it.
                    c.Criteria.RemoveAll(x => x.Field == attr.Name);
                    if (check.IsChecked == true) c.Criteria.Add(new GroupCriterion { Field = attr.Name, Mode = mode.SelectedIndex == 0 ? "Mixed" : "Similar" });
                    app.Save();
                };
                check.Click += delegate { save(); }; mode.SelectionChanged += delegate { save(); };
                panel.Children.Add(Ui.Row(check, mode));
            }
            panel.Children.Add(Ui.Text(T("GroupingModesHelp"), 12, Ui.Muted));
            return panel;
        }

        private async void Generate()
        {
            if (generating) return;
            try
            {
                // Accepts only whole numbers from 1 to 100. The thrown message reaches the user
                // through the catch block's `Ui.Notice`.
                int count; if (!int.TryParse(number.Text, out count) || count < 1 || count > 100) throw new Exception(T("PositiveNumber"));
                c.GroupNumber = count; c.GroupBySize = sizeMode.SelectedIndex == 1;
                // In size mode the number is a target size and becomes a group count over present
                // students. For example, 23 present with size 4 gives ceil(5.75) = 6 groups. With
                // no one present this yields 0.
                count = c.GroupBySize ? (int)Math.Ceiling(c.Students.Count(x => !x.Absent) / (double)count) : count;
                // Asks only when there are groups changed since the last preset save, load or
                // clear. Returning here still runs finally, so the panel is re-enabled.
                if (c.GroupsDirty && c.Groups.Count > 0 && !Ui.Confirm(T("ReplaceGroupsWarning"))) return;
                // Warns when any criterion's field is missing or blank for any present student.
                if (c.Criteria.Any(x => c.Students.Any(s => !s.Absent && (!s.Fields.ContainsKey(x.Field) || string.IsNullOrWhiteSpace(s.Fields[x.Field])))) && !Ui.Confirm(T("IncompleteSkills"))) return;
                app.Save();
                // Disabling the whole panel blocks moves and edits on the live classroom while the
                // background run works from the snapshot.
                generating = true; IsEnabled = false; status.Text = T("Generating");
                var snapshot = Data.Copy(c);
                // Rules, placements and criteria all come from the snapshot, so the background
                // task reads none of `c`.
                var groups = await Task.Run(() => Grouping.Generate(snapshot, count, snapshot.PairRules, snapshot.Placements, snapshot.Criteria));
                // Names are 1-based, and colours cycle through the palette by index. With 4
                // palette colours, the fifth group gets colour 0 again.
                for (int i = 0; i < groups.Count; i++) { groups[i].Name = T("GroupLabel") + " " + (i + 1); groups[i].Color = app.Config.Palette[i % app.Config.Palette.Count]; }
                // A fresh `ActivityId` marks this as a new grouping; `RenderCards` then rebuilds
                // the view from `c.Groups`.
                c.Groups = groups; c.ActivityId = Guid.NewGuid().ToString(); c.GroupsDirty = true; app.ChangedMembership(true, c); RenderCards();
            }
            catch (Exception ex) { Ui.Notice(ex.Message); }
            finally { generating = false; IsEnabled = true; }
        }

        /// <summary>
        /// Called from drops and chip menus, always wrapped in `Ui.Guard`. An empty `groupId`
        /// leaves the student unassigned. An unknown student id returns silently, while a locked
        /// student throws.
        /// </summary>
        public void Move(string id, string groupId)
        {
            var student = c.Students.FirstOrDefault(s => s.Id == id); if (student == null) return;
            if (c.Placements.Any(l => l.Student == id)) throw new Exception(T("UnlockFirst"));
            if (V2.MoveConflicts(c, id, groupId) && !Ui.Confirm(T("MoveRuleConflict"))) return;
            // Removing the id from every group first keeps each student in at most one group.
            foreach (var g in c.Groups) g.Members.Remove(id);
            if (groupId != "") { var target = c.Groups.FirstOrDefault(g => g.Id == groupId); if (target == null) throw new Exception(T("NoGroups")); target.Members.Add(id); }
            c.GroupsDirty = true; app.ChangedMembership(true, c); RenderCards();
        }

        /// <summary>
        /// Discards and rebuilds every card, so all handlers below close over the current
        /// `c.Groups` objects.
        /// </summary>
        private void RenderCards()
        {
            cards.Children.Clear();
            foreach (var g in c.Groups)
            {
                var group = g;
                var panel = new StackPanel { Width = 242 };
                var name = Ui.Input(group.Name, 1); name.FontWeight = FontWeights.SemiBold; name.BorderThickness = new Thickness(0); name.Background = Brushes.Transparent;
                // Applies on focus loss and ignores blank or unchanged text. The name is trimmed
                // when stored, and only `app.Save` is called because membership is unchanged.
                name.LostKeyboardFocus += delegate { if (!string.IsNullOrWhiteSpace(name.Text) && name.Text != group.Name) { group.Name = name.Text.Trim(); c.GroupsDirty = true; app.Save(); } }; panel.Children.Add(name);
                // The first number counts every member id. The second counts only ids matching a
                // student who is not absent.
                panel.Children.Add(Ui.Text(group.Members.Count + " " + T("Students") + " · " + group.Members.Count(id => c.Students.Any(s => s.Id == id && !s.Absent)) + " " + T("PresentCount"), 12, Ui.Muted));
                foreach (var member in group.Members)
                {
                    var id = member;
                    var student = c.Students.FirstOrDefault(s => s.Id == id);
                    // Member ids with no matching student get no chip but still count in the first
                    // number above.
                    if (student != null) panel.Children.Add(StudentChip(student, group));
                }
                if (group.Members.Count == 0) panel.Children.Add(Ui.Text(T("DropStudentsHere"), 13, Ui.Muted));
                var border = Ui.Card(panel); border.Width = 280; border.Margin = new Thickness(0, 4, 12, 12); border.BorderBrush = PaletteBrush(group.Color);
                border.AllowDrop = true;
                border.Drop += delegate (object s, DragEventArgs e)
                {
                    // Accepts only the "ClassroomStudent" format, which `StudentChip` fills with
                    // the dragged student's id.
                    if (e.Data.GetDataPresent("ClassroomStudent")) { Ui.Guard(delegate { Move((string)e.Data.GetData("ClassroomStudent"), group.Id); }); e.Handled = true; }
                };
                cards.Children.Add(border);
            }
            // Unassigned means in no group, absent or not. The card also appears when there are no
            // groups, so a drop target always exists.
            var free = c.Students.Where(s => !c.Groups.Any(g => g.Members.Contains(s.Id))).ToList();
            if (free.Count > 0 || c.Groups.Count == 0)
            {
                var panel = new StackPanel { Width = 242 }; panel.Children.Add(Ui.Text(T("Unassigned"), 18, null));
                foreach (var s in free) panel.Children.Add(StudentChip(s, null));
                var border = Ui.Card(panel); border.Width = 280; border.Margin = new Thickness(0, 4, 12, 12);
                border.AllowDrop = true;
                border.Drop += delegate (object s, DragEventArgs e)
                {
                    if (e.Data.GetDataPresent("ClassroomStudent")) { Ui.Guard(delegate { Move((string)e.Data.GetData("ClassroomStudent"), ""); }); e.Handled = true; }
                };
                cards.Children.Add(border);
            }
            var sizes = c.Groups.Select(g => g.Members.Count).ToList();
            // `sizes.Max()` runs only when groups exist, because of the conditional. "Uneven"
            // means the largest and smallest member counts differ by more than one: sizes 5, 5, 3
            // differ by 2 and are flagged, while 5 and 4 are not.
            status.Text = c.Groups.Count == 0 ? T("GroupsReadyHint") : c.Groups.Count + " " + T("Groups") + " · " + c.Students.Count(s => !s.Absent) + " " + T("PresentCount") + (sizes.Max() - sizes.Min() > 1 ? " · " + T("UnevenSizes") : "");
        }

        /// <summary>
        /// `group` is null for chips on the unassigned card, which get no lock button.
        /// </summary>
        private UIElement StudentChip(Student student, Team group)
        {
            var top = new DockPanel();
            var menu = Ui.Button("⋯", delegate
            {
                var m = new ContextMenu();
                // The menu is built when opened, so it lists the groups as they are at click time.
                foreach (var target in c.Groups) { var destination = target; var item = new MenuItem { Header = T("MoveTo") + " " + target.Name }; item.Click += delegate { Ui.Guard(delegate { Move(student.Id, destination.Id); }); }; m.Items.Add(item); }
                var none = new MenuItem { Header = T("Unassigned") }; none.Click += delegate { Ui.Guard(delegate { Move(student.Id, ""); }); }; m.Items.Add(none);
                m.IsOpen = true;
            }, false);
            menu.Padding = new Thickness(5, 2, 5, 2); menu.MinHeight = 28; DockPanel.SetDock(menu, Dock.Right); top.Children.Add(menu);
            if (group != null)
            {
                var locked = c.Placements.Any(l => l.Student == student.Id);
                var lockButton = Ui.Button(locked ? "🔒" : "🔓", delegate
                {
                    if (c.Placements.Any(l => l.Student == student.Id)) c.Placements.RemoveAll(l => l.Student == student.Id);
                    else c.Placements.Add(new Placement { Student = student.Id, Group = c.Groups.IndexOf(group) });
                    app.Save(); RenderCards();
                }, false);
                lockButton.ToolTip = T(locked ? "UnlockStudent" : "LockStudent"); lockButton.Padding = new Thickness(5, 2, 5, 2); lockButton.MinHeight = 28; DockPanel.SetDock(lockButton, Dock.Right); top.Children.Add(lockButton);
            }
            var label = Ui.Text((student.Name) + (student.Absent ? " · " + T("Absent") : ""), 13, student.Absent ? Ui.Muted : Ui.Ink); label.TextTrimming = TextTrimming.CharacterEllipsis; label.TextWrapping = TextWrapping.NoWrap;
            top.Children.Add(label);
            var chip = new Border { Background = student.Absent ? Ui.Surface : new SolidColorBrush(Color.FromRgb(242, 246, 253)), CornerRadius = new CornerRadius(8), Margin = new Thickness(0, 3, 0, 3), Padding = new Thickness(9, 2, 3, 2), Child = top };
            Point origin = new Point();
            chip.PreviewMouseLeftButtonDown += delegate (object s, MouseButtonEventArgs e) { origin = e.GetPosition(chip); };
            // A drag starts only once the pointer has moved more than 7 units from the press point
            // with the left button held, so plain clicks on the chip's buttons still work.
            chip.MouseMove += delegate (object s, MouseEventArgs e) { if (e.LeftButton == MouseButtonState.Pressed && (e.GetPosition(chip) - origin).Length > 7) DragDrop.DoDragDrop(chip, new DataObject("ClassroomStudent", student.Id), DragDropEffects.Move); };
            return chip;
        }

        /// <summary>
        /// One displayed rule card: a set of students and the pair rules among them, all of one
        /// kind.
        /// </summary>
        private class RuleCard { public bool Together; public List<Rule> Edges = new List<Rule>(); public List<string> Students = new List<string>(); }
        /// <summary>
        /// Handles together rules first, then apart rules. Each pass takes a connected component of
        /// one kind's rules, starting from the first remaining rule's two students. It keeps adding
        /// both ends of any rule touching the set until nothing new joins.
        /// </summary>
        private List<RuleCard> RuleCards()
        {
            var cards = new List<RuleCard>(); bool growing;
            foreach (var together in new[] { true, false })
            {
                var pool = c.PairRules.Where(r => r.Together == together).ToList();
                while (pool.Count > 0)
                {
                    var nodes = new HashSet<string> { pool[0].A, pool[0].B };
                    do { growing = false; foreach (var r in pool.Where(r => nodes.Contains(r.A) || nodes.Contains(r.B))) { if (nodes.Add(r.A)) growing = true; if (nodes.Add(r.B)) growing = true; } } while (growing);
                    // Every rule touching the component has both ends in it after the loop, so
                    // this empties the component from the pool and the while loop ends.
                    var edges = pool.Where(r => nodes.Contains(r.A) && nodes.Contains(r.B)).ToList(); pool.RemoveAll(edges.Contains);
                    // An apart set is one card only when every pair is ruled, that is n(n-1)/2
                    // edges. For example, A-B, B-C and A-C among 3 students make 3 edges and one
                    // card. A-B and B-C alone make 2 of 3, so each becomes its own card.
                    if (together || edges.Count == nodes.Count * (nodes.Count - 1) / 2) cards.Add(new RuleCard { Edges = edges, Students = nodes.ToList(), Together = together });
                    else foreach (var edge in edges) cards.Add(new RuleCard { Edges = new List<Rule> { edge }, Students = new List<string> { edge.A, edge.B }, Together = false });
                }
            }
            return cards;
        }

        private void RenderRules()
        {
            rulesHost.Children.Clear();
            rulesHost.Children.Add(Ui.Row(Ui.Text(T("PairRules"), 18, null), Ui.Button(T("AddRule"), delegate { EditRules(null); }, false)));
            foreach (var card in RuleCards())
            {
                var ruleCard = card;
                var panel = new DockPanel();
                // Deleting a card removes every rule it grouped.
                var actions = Ui.Row(Ui.Button(T("Edit"), delegate { EditRules(ruleCard); }, false), Ui.Button("×", delegate { foreach (var edge in ruleCard.Edges) c.PairRules.Remove(edge); app.Save(); RenderRules(); }, false));
                DockPanel.SetDock(actions, Dock.Right); panel.Children.Add(actions);
                // Ids with no matching student still show, under the "MissingStudent" text.
                var namesText = string.Join(" · ", ruleCard.Students.Select(id => { var s = c.Students.FirstOrDefault(st => st.Id == id); return s != null ? s.Name : T("MissingStudent"); }));
                panel.Children.Add(Ui.Text(namesText + "\n" + T(ruleCard.Together ? "KeepTogether" : "KeepApart"), 13, null));
                rulesHost.Children.Add(Ui.Card(panel));
            }
            rulesHost.Children.Add(Ui.Text(T("RuleChipHelp"), 12, Ui.Muted));
        }

        /// <summary>
        /// With `editing` null this adds new rules. Otherwise the dialog preselects that card's
        /// students and replaces its rules on confirm.
        /// </summary>
        private void EditRules(RuleCard editing)
        {
            var dialog = new Window { Title = T("PairRules"), Width = 520, Height = 610, Owner = app.Manager, Background = Ui.Surface, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            var root = new DockPanel { Margin = new Thickness(20) };
            var header = new StackPanel(); header.Children.Add(Ui.Text(T("SelectStudents"), 24, null));
            var search = Ui.Input("", 1); header.Children.Add(search); DockPanel.SetDock(header, Dock.Top); root.Children.Add(header);
            var list = new ListBox { SelectionMode = SelectionMode.Multiple, BorderThickness = new Thickness(0), Background = Brushes.Transparent };
            foreach (var student in c.Students)
            {
                // When names repeat, the first four characters of the id are appended so entries
                // can be told apart.
                var item = new ListBoxItem { Content = student.Name + (c.Students.Count(s => s.Name == student.Name) > 1 ? " · " + student.Id.Substring(0, 4) : ""), Tag = student.Id, Padding = new Thickness(10), Margin = new Thickness(0, 2, 0, 2) };
                if (editing != null && editing.Students.Contains(student.Id)) item.IsSelected = true;
                list.Items.Add(item);
            }
            // Filtering only hides items, so students already selected stay selected while hidden.
            search.TextChanged += delegate { foreach (ListBoxItem item in list.Items) item.Visibility = ((string)item.Content).IndexOf(search.Text, StringComparison.CurrentCultureIgnoreCase) >= 0 ? Visibility.Visible : Visibility.Collapsed; };
            var footer = new StackPanel();
            footer.Children.Add(Ui.Text(T("RuleSelectionHelp"), 12, Ui.Muted));
            Action<bool> add = delegate (bool together)
            {
                var selected = list.SelectedItems.Cast<ListBoxItem>().Select(i => (string)i.Tag).ToList();
                var backup = c.PairRules.ToList();
                // The old rules go first so an edit replaces the card instead of adding beside it.
                if (editing != null) foreach (var edge in editing.Edges) c.PairRules.Remove(edge);
                try { V2.AddPairRule(c, selected, together); app.Save(); }
                catch { c.PairRules = backup; throw; }
                dialog.Close(); RenderRules();
            };
            footer.Children.Add(Ui.Row(Ui.Button(T("KeepTogether"), delegate { add(true); }, true), Ui.Button(T("KeepApart"), delegate { add(false); }, false)));
            DockPanel.SetDock(footer, Dock.Bottom); root.Children.Add(footer); root.Children.Add(list); dialog.Content = root; dialog.ShowDialog();
        }

        /// <summary>
        /// The menu is built each time it opens, listing the presets that exist at that moment.
        /// </summary>
        private void PresetMenu()
        {
            var m = new ContextMenu();
            var save = new MenuItem { Header = T("SavePreset") }; save.Click += delegate
            {
                Ui.Guard(delegate
                {
                    if (c.Groups.Count == 0) throw new Exception(T("NoGroups"));
                    var name = Ui.Prompt(T("PresetName"), "", ""); if (string.IsNullOrWhiteSpace(name)) return;
                    var existingPreset = c.Presets.FirstOrDefault(p => p.Name == name);
                    // A matching name overwrites only after confirmation; names compare exactly.
                    if (existingPreset != null && !Ui.Confirm(T("OverwritePreset"))) return;
                    if (existingPreset == null) { existingPreset = new GroupPreset { Name = name }; c.Presets.Add(existingPreset); }
                    // Stores `Data.Copy` of the groups rather than the live list. Saving counts as
                    // a clean state, so `GroupsDirty` is cleared.
                    existingPreset.Groups = Data.Copy(c.Groups);
                    c.GroupsDirty = false; app.Save();
                });
            };
            m.Items.Add(save);
            foreach (var pr in c.Presets)
            {
                var preset = pr; var root = new MenuItem { Header = preset.Name };
                var load = new MenuItem { Header = T("Load") };
                load.Click += delegate { Ui.Guard(delegate
                {
                    if (c.GroupsDirty && !Ui.Confirm(T("ReplaceGroupsWarning"))) return;
                    var validIds = new HashSet<string>(c.Students.Select(st => st.Id));
                    // Counts member ids in the preset that no current student has, and only
                    // reports them.
                    var missing = preset.Groups.SelectMany(g => g.Members).Count(id => !validIds.Contains(id));
                    if (missing > 0) Ui.Notice(T("MissingPresetStudents") + ": " + missing);
                    c.Groups = Data.Copy(preset.Groups);
                    foreach (var group in c.Groups)
                    {
                        // Each loaded group gets a new id and loses members no longer in the
                        // class. Locks are cleared, since they point at group positions from the
                        // previous grouping.
                        group.Id = Guid.NewGuid().ToString();
                        group.Members.RemoveAll(id => !validIds.Contains(id));
                    }
                    c.Placements.Clear(); c.ActivityId = Guid.NewGuid().ToString(); c.GroupsDirty = false; app.ChangedMembership(true, c); RenderCards();
                }); };
                root.Items.Add(load);
                var rename = new MenuItem { Header = T("Rename") }; rename.Click += delegate { Ui.Guard(delegate { var name = Ui.Prompt(T("PresetName"), preset.Name, ""); if (!string.IsNullOrWhiteSpace(name)) { preset.Name = name; app.Save(); } }); };
                root.Items.Add(rename);
                var del = new MenuItem { Header = T("Delete") }; del.Click += delegate { Ui.Guard(delegate { if (Ui.Confirm(T("DeletePreset"))) { c.Presets.Remove(preset); app.Save(); } }); }; root.Items.Add(del);
                m.Items.Add(root);
            }
            m.IsOpen = true;
        }

        /// <summary>
        /// Does nothing without groups or confirmation. The undo delegate restores groups, locks,
        /// activity id and dirty flag from what was captured just before clearing.
        /// </summary>
        private void Clear()
        {
            if (c.Groups.Count == 0) return;
            if (!Ui.Confirm(T("ClearGroupsWarning"))) return;
            cleared = Data.Copy(c.Groups); clearedActivity = c.ActivityId; clearedDirty = c.GroupsDirty; var oldLocks = Data.Copy(c.Placements);
            c.Groups.Clear(); c.Placements.Clear(); c.ActivityId = Guid.NewGuid().ToString(); c.GroupsDirty = false; app.ChangedMembership(true, c); RenderCards();
            var undo = Ui.Button(T("UndoClear"), delegate
            {
                // Undo asks first if groups were made after clearing, because restoring replaces
                // them.
                if (c.Groups.Count > 0 && !Ui.Confirm(T("ReplaceGroupsWarning"))) return;
                c.Groups = cleared; c.Placements = oldLocks; c.ActivityId = clearedActivity; c.GroupsDirty = clearedDirty; app.ChangedMembership(true, c); RenderCards();
                Children.Remove(undoClear); undoClear = null;
            }, false);
            // Index 1 places the button directly below the toolbar row. The previous clear's button
            // goes, so only this one is shown.
            if (undoClear != null) Children.Remove(undoClear);
            undoClear = undo; Children.Insert(1, undo);
        }

        private void Present()
        {
            // Any open presentation closes first, even when the check below then throws, so at
            // most one is tracked in `app.GroupView`.
            if (app.GroupView != null) app.GroupView.Close();
            if (c.Groups.Count == 0) throw new Exception(T("NoGroups"));
            var w = new Window { Title = T("Groups"), Width = 1040, Height = 720, Background = Ui.Surface };
            var panel = new StackPanel { Margin = new Thickness(30) }; panel.Children.Add(Ui.Text(c.Name, 30, null));
            var wrap = new WrapPanel();
            foreach (var g in c.Groups)
            {
                var inner = new StackPanel { Width = 210 }; inner.Children.Add(Ui.Text(g.Name, 24, PaletteBrush(g.Color)));
                // Lists only present students, so absent members are left out of the shown groups.
                foreach (var s in c.Students.Where(s => !s.Absent && g.Members.Contains(s.Id))) inner.Children.Add(Ui.Text(s.Name, 20, null));
                var card = Ui.Card(inner); card.Margin = new Thickness(0, 0, 12, 12); wrap.Children.Add(card);
            }
            panel.Children.Add(wrap); w.Content = new ScrollViewer { Content = panel };
            // The Closed handler clears `app.GroupView` only if it still points at this window.
            app.GroupView = w; w.Closed += delegate { if (app.GroupView == w) app.GroupView = null; }; app.ShowActivity(w, false);
            app.ScheduleDismiss(w, app.Config.GroupsHideSeconds);
        }

        /// <summary>
        /// Any colour string `ColorConverter` cannot parse falls back to `Ui.Blue`.
        /// </summary>
        private static System.Windows.Media.Brush PaletteBrush(string color)
        {
            try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(color)); }
            catch { return Ui.Blue; }
        }
    }
}
