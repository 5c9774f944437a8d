/*
 * Builds a WPF panel for editing a classroom's pair rules and locked group placements, both kept
 * as lists on the classroom. The constructor builds selectors over the present students. Each
 * button handler changes one of those lists, calls app.Save, then calls Render. Render rebuilds
 * both list panels from scratch, giving every row a remove button that saves and re-renders the
 * same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace ClassroomCompanion
{
    public class GroupRulesPanel : StackPanel
    {
        private CompanionApp app;
        private Classroom classroom;
        /// <summary>
        /// The handlers below change whatever lists the classroom exposes here, in place.
        /// </summary>
        public List<Rule> Rules { get { return classroom.PairRules; } }
        public List<Placement> Locks { get { return classroom.Placements; } }
        private string T(string s) { return app.T(s); }
        /// <summary>
        /// Falls back to the translated MissingStudent label when no classroom student has the id.
        /// </summary>
        private string StudentLabel(string id)
        {
            Student s = classroom.Students.FirstOrDefault(x => x.Id == id);
            return s != null ? s.Name : T("MissingStudent");
        }
        private StackPanel ruleList = new StackPanel();
        private StackPanel lockList = new StackPanel();
        public GroupRulesPanel(CompanionApp a, Classroom c)
        {
            app = a;
            classroom = c;
            // Absent students are left out, and combo indexes map straight into this list, so its
            // order must match the combo items.
            List<Student> students = c.Students.Where(s => !s.Absent).ToList();
            Children.Add(Ui.Text(T("PairRules"), 14, Ui.Muted));
            ComboBox first = Ui.Combo(students.Select(s => s.Name + " · " + s.Id.Substring(0, 4)), 0);
            ComboBox relation = Ui.Combo(new[] { T("KeepTogether"), T("KeepApart") }, 0);
            // Preselects the second student, or the first if only one exists; with no students the
            // index is -1.
            ComboBox second = Ui.Combo(students.Select(s => s.Name + " · " + s.Id.Substring(0, 4)), Math.Min(1, students.Count - 1));
            Children.Add(first); Children.Add(relation); Children.Add(second);
            Children.Add(Ui.Button(T("AddPairRule"), delegate
            {
                if (first.SelectedIndex < 0 || second.SelectedIndex < 0) return;
                Student x = students[first.SelectedIndex]; Student y = students[second.SelectedIndex];
                if (x.Id == y.Id) throw new Exception(T("DifferentStudents"));
                // Skips the add when a rule with the same A, the same B in that order, and the
                // same relation already exists.
                if (Rules.Any(r => r.A == x.Id && r.B == y.Id && r.Together == (relation.SelectedIndex == 0))) return;
                V2.AddPairRule(classroom, new List<string> { x.Id, y.Id }, relation.SelectedIndex == 0);
                app.Save(); Render();
            }));
            Children.Add(ruleList);
            Children.Add(Ui.Text(T("LockedPlacements"), 14, Ui.Muted));
            ComboBox person = Ui.Combo(students.Select(s => s.Name + " · " + s.Id.Substring(0, 4)), 0);
            TextBox number = Ui.Input("1", 1); number.Width = 65;
            Children.Add(person);
            Children.Add(Ui.Row(Ui.Text(T("GroupNumber"), 15, null), number, Ui.Button(T("LockStudent"), delegate
            {
                if (person.SelectedIndex < 0) return;
                // Accepts groups 1 to 100; typing 3 stores Group 2, and Render adds 1 back for
                // display.
                int n; if (!int.TryParse(number.Text, out n) || n < 1 || n > 100) throw new Exception(T("PositiveNumber"));
                string id = students[person.SelectedIndex].Id;
                // Dropping any earlier lock first leaves this student with a single placement.
                Locks.RemoveAll(l => l.Student == id);
                Locks.Add(new Placement { Student = id, Group = n - 1 });
                app.Save(); Render();
            })));
            Children.Add(lockList);
            Children.Add(Ui.Text(T("AbsentRulesHelp"), 12, Ui.Muted));
            Render();
        }
        private void Render()
        {
            ruleList.Children.Clear();
            foreach (Rule r in Rules.ToArray())
            {
                // Each iteration's own local gives every remove button the rule of its row.
                Rule rule = r;
                ruleList.Children.Add(Ui.Row(Ui.Text(StudentLabel(rule.A) + "  " + T(rule.Together ? "KeepTogether" : "KeepApart") + "  " + StudentLabel(rule.B), 13, null), Ui.Button("×", delegate { Rules.Remove(rule); app.Save(); Render(); })));
            }
            lockList.Children.Clear();
            foreach (Placement l in Locks.ToArray())
            {
                Placement placement = l;
                lockList.Children.Add(Ui.Row(Ui.Text(StudentLabel(placement.Student) + " → " + T("GroupNumber") + " " + (placement.Group + 1), 13, null), Ui.Button("×", delegate { Locks.Remove(placement); app.Save(); Render(); })));
            }
        }
    }
}
