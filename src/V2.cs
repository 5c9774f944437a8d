/*
 * Upgrades saved state from version 1 to version 2, infers attribute definitions from students'
 * free-form fields, validates settings, classes and seating favorites, scores how well a grouping
 * meets its criteria, keeps together/apart pair rules consistent, and saves, loads and recolours
 * groups and favorites. Migrate calls EnsureDefinitions for each class, and both EnsureDefinitions
 * and Balance rely on Number to decide whether text is numeric. AddPairRule builds a candidate
 * rule list and commits it only after ValidatePairRules accepts it. ApplyPalette likewise swaps in
 * the new palette, runs Validate, and restores the old palette if Validate throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ClassroomCompanion
{
    /// <summary>
    /// Validate accepts only Kind "Rating" or "Category" and requires finite Min and Max with Max
    /// strictly greater than Min.
    /// </summary>
    public class AttributeDefinition
    {
        public string Name = "";
        public string Kind = "Rating";
        public double Min = 1;
        public double Max = 5;
        public List<string> Categories = new List<string>();
    }

    /// <summary>
    /// Balance treats any Mode other than "Similar" as mixing, while Validate accepts only "Mixed"
    /// or "Similar".
    /// </summary>
    public class GroupCriterion
    {
        public string Field = "";
        public string Mode = "Mixed";
    }

    /// <summary>
    /// ClassId is left empty when Favorite saves a layout without student assignments.
    /// </summary>
    public class SeatingFavorite
    {
        public string Id = Guid.NewGuid().ToString();
        public string Name = "";
        public string ClassId = "";
        public List<Furniture> Furniture = new List<Furniture>();
    }

    public static class V2
    {
        public static void Migrate(State s)
        {
            // States already at version 2 or later are returned untouched, and only version 1 is
            // upgraded, so running Migrate twice is harmless.
            if (s.Version >= 2) return;
            if (s.Version != 1) throw new Exception("Unsupported version.");
            foreach (var c in s.Classes)
            {
                EnsureDefinitions(c);
                // A class gets an "Original seating" favorite only if it has seating and no
                // favorite already points at it.
                if (c.Seating.Count > 0 && !s.SeatingFavorites.Any(f => f.ClassId == c.Id))
                    s.SeatingFavorites.Add(new SeatingFavorite { Name = "Original seating", ClassId = c.Id, Furniture = Data.Copy(c.Seating) });
            }
            // Only the exact width 680 is changed; any other width is kept as it is.
            if (s.Settings.ToolbarWidth == 680) s.Settings.ToolbarWidth = 620;
            s.Version = 2;
        }

        public static void EnsureDefinitions(Classroom c)
        {
            // Every distinct field name across all students is considered; names that already have
            // a definition are skipped.
            foreach (var name in c.Students.SelectMany(s => s.Fields.Keys).Distinct())
            {
                if (c.Attributes.Any(a => a.Name == name)) continue;
                // Blank values are ignored, so a field that is blank for every student gives an
                // empty list and becomes a Category with no categories.
                var values = c.Students.Where(s => s.Fields.ContainsKey(name) && !string.IsNullOrWhiteSpace(s.Fields[name])).Select(s => s.Fields[name]).Distinct().ToList();
                double ignored;
                // A field is a Rating only if it has at least one value and every value passes
                // Number.
                bool rating = values.Count > 0 && values.All(v => Number(v, out ignored));
                var def = new AttributeDefinition { Name = name, Kind = rating ? "Rating" : "Category", Categories = rating ? new List<string>() : values };
                if (rating)
                {
                    // Parse cannot fail here, because every value already passed Number with the
                    // same culture.
                    var nums = values.Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToList();
                    // The range always spans at least 1 to 5, e.g. values 0 and 3 give Min 0 and
                    // Max 5, and values 2 and 8 give Min 1 and Max 8, so Max is always greater
                    // than Min.
                    def.Min = Math.Min(1, nums.Min());
                    def.Max = Math.Max(5, nums.Max());
                }
                c.Attributes.Add(def);
            }
        }

        /// <summary>
        /// Uses the invariant culture without thousands separators, so "3.5" parses but "3,5" does
        /// not; NaN and infinite results are rejected.
        /// </summary>
        public static bool Number(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) && !double.IsNaN(value) && !double.IsInfinity(value);
        }

        public static void Validate(State s)
        {
            // Comparisons with NaN are always false, so IdleOpacity needs its own NaN test to be
            // caught by the range check.
            if (s.SeatingFavorites == null || s.Settings.Palette == null || s.Settings.Palette.Count < 1 || s.Settings.Palette.Count > 24 || s.Settings.IdleOpacity < 0.05 || s.Settings.IdleOpacity > 1 || double.IsNaN(s.Settings.IdleOpacity) || s.Settings.ToastSeconds < 1 || s.Settings.ToastSeconds > 30 || !new[] { "Floating", "Top", "Bottom", "Left", "Right" }.Contains(s.Settings.DockEdge)) throw new Exception("Invalid appearance settings.");
            foreach (var color in s.Settings.Palette)
                if (color == null || color.Length != 7 || color[0] != '#' || !color.Skip(1).All(Uri.IsHexDigit)) throw new Exception("Invalid palette color.");
            foreach (var c in s.Classes)
            {
                if (c.Attributes == null || c.Criteria == null || c.GroupNumber < 1 || c.GroupNumber > 100) throw new Exception("Invalid class options.");
                var names = new HashSet<string>();
                foreach (var a in c.Attributes)
                {
                    // Attribute names must be unique within a class, compared case-sensitively by
                    // the HashSet.
                    if (a == null || string.IsNullOrWhiteSpace(a.Name) || !names.Add(a.Name) || a.Categories == null || !new[] { "Rating", "Category" }.Contains(a.Kind) || double.IsNaN(a.Min) || double.IsNaN(a.Max) || double.IsInfinity(a.Min) || double.IsInfinity(a.Max) || a.Max <= a.Min) throw new Exception("Invalid attribute definition.");
                }
                foreach (var g in c.Criteria)
                    if (g == null || !new[] { "Mixed", "Similar" }.Contains(g.Mode)) throw new Exception("Invalid grouping mode.");
            }
            // Each favorite needs a non-blank Id, and each piece of furniture must have finite
            // coordinates and at most 100 seats.
            foreach (var f in s.SeatingFavorites)
                if (f == null || string.IsNullOrWhiteSpace(f.Id) || f.Furniture == null) throw new Exception("Invalid seating favorite.");
                else foreach (var furniture in f.Furniture) if (furniture == null || furniture.Seats == null || furniture.Seats.Count > 100 || double.IsNaN(furniture.X) || double.IsNaN(furniture.Y) || double.IsInfinity(furniture.X) || double.IsInfinity(furniture.Y)) throw new Exception("Invalid favorite furniture.");
        }

        // Lower is better. Numeric values are normalized by the attribute's range so different rating scales compare fairly.
        public static double Balance(List<List<Student>> bins, List<GroupCriterion> criteria, List<AttributeDefinition> definitions)
        {
            double penalty = 0;
            foreach (var crit in criteria)
            {
                // Only students with a non-blank value for the field count. A criterion with none
                // adds no penalty but still counts in the divisor at the end.
                var all = bins.SelectMany(b => b).Where(s => s.Fields.ContainsKey(crit.Field) && !string.IsNullOrWhiteSpace(s.Fields[crit.Field])).ToList();
                if (all.Count == 0) continue;
                var def = definitions.FirstOrDefault(a => a.Name == crit.Field);
                // A matching definition decides the kind; without one, the field is numeric only
                // if every value parses.
                bool numeric = def != null ? def.Kind == "Rating" : all.All(s => Number(s.Fields[crit.Field], out _));
                if (numeric)
                {
                    Func<Student, double> value = s => double.Parse(s.Fields[crit.Field], CultureInfo.InvariantCulture);
                    // When a Rating definition exists, values that do not parse are dropped rather
                    // than failing the Parse call.
                    all = all.Where(s => Number(s.Fields[crit.Field], out _)).ToList();
                    if (all.Count == 0) continue;
                    // Values are scaled to 0..1 using the definition's range, or the observed
                    // range if there is no definition. The floor of 0.00001 avoids dividing by
                    // zero when all values are equal. For a 1 to 5 rating, a 4 becomes (4-1)/4 =
                    // 0.75.
                    double lo = def != null ? def.Min : all.Min(s => value(s)), range = Math.Max(0.00001, (def != null ? def.Max : all.Max(s => value(s))) - lo);
                    // Bins with no usable values are dropped so they do not pull the averages
                    // down.
                    var vals = bins.Select(b => b.Where(s => s.Fields.ContainsKey(crit.Field) && Number(s.Fields[crit.Field], out _)).Select(s => (value(s) - lo) / range).ToList()).Where(b => b.Count > 0).ToList();
                    // Similar scores the mean variance inside each bin, so bin [0, 1] adds 0.25.
                    // Mixed scores how far each bin's mean is from the overall mean, squared.
                    if (crit.Mode == "Similar") penalty += vals.Average(b => { double avg = b.Average(); return b.Average(v => Math.Pow(v - avg, 2)); });
                    else { double avg = all.Average(s => (value(s) - lo) / range); penalty += vals.Average(b => Math.Pow(b.Average() - avg, 2)); }
                }
                else
                {
                    List<string> tags = all.Select(s => s.Fields[crit.Field]).Distinct().ToList();
                    // Similar uses 1 minus the sum of squared tag shares: a single-tag bin scores
                    // 0 and a bin split evenly between two tags scores 0.5. Mixed sums each tag's
                    // squared share difference from the whole class and divides by the tag count.
                    var counts = bins.Select(b => b.Where(s => s.Fields.ContainsKey(crit.Field) && !string.IsNullOrWhiteSpace(s.Fields[crit.Field])).ToList()).Where(b => b.Count > 0).ToList();
                    if (crit.Mode == "Similar") penalty += counts.Average(b => 1 - tags.Sum(tag => Math.Pow((double)b.Count(s => s.Fields[crit.Field] == tag) / b.Count, 2)));
                    else penalty += counts.Average(b => tags.Sum(tag => Math.Pow((double)b.Count(s => s.Fields[crit.Field] == tag) / b.Count - (double)all.Count(s => s.Fields[crit.Field] == tag) / all.Count, 2)) / Math.Max(1, tags.Count));
                }
            }
            // The total is averaged over all criteria, including those skipped for lack of data.
            return criteria.Count == 0 ? 0 : penalty / criteria.Count;
        }

        public static void AddPairRule(Classroom c, List<string> ids, bool together)
        {
            // Repeated ids pass this check if two are distinct, but a pair of identical ids then
            // makes ValidatePairRules throw.
            if (ids.Distinct().Count() < 2) throw new Exception("Select at least two students.");
            // Rules are built on a copy so c.PairRules stays unchanged if validation throws.
            var next = Data.Copy(c.PairRules);
            for (int i = 0; i < ids.Count; i++)
                for (int j = i + 1; j < ids.Count; j++)
                {
                    // Together rules link only the first id to each other id, which already joins
                    // them all. Apart rules cover every pair, so ids A, B, C give A-B, A-C and
                    // B-C.
                    if (together && i > 0) continue;
                    string a = ids[i], b = ids[j];
                    // A pair already ruled with the same flag, in either order, is not added
                    // again.
                    if (!next.Any(r => (r.A == a && r.B == b || r.A == b && r.B == a) && r.Together == together)) next.Add(new Rule { A = a, B = b, Together = together });
                }
            ValidatePairRules(c, next);
            c.PairRules = next;
        }

        public static void ValidatePairRules(Classroom c, List<Rule> rules)
        {
            // Union-find over student ids: each student starts as its own parent. Duplicate
            // student ids make ToDictionary throw.
            var parent = c.Students.ToDictionary(s => s.Id, s => s.Id);
            Func<string, string> root = null; root = id => parent[id] == id ? id : root(parent[id]);
            foreach (var r in rules)
            {
                if (!parent.ContainsKey(r.A) || !parent.ContainsKey(r.B)) throw new Exception("A rule references a removed student.");
                if (r.A == r.B) throw new Exception("Choose different students.");
                // Each together rule merges the two students' sets.
                if (r.Together) parent[root(r.A)] = root(r.B);
            }
            // An apart rule conflicts when its students share a set, e.g. A-B and B-C together
            // with A-C apart.
            foreach (var r in rules.Where(r => !r.Together))
                if (root(r.A) == root(r.B)) throw new Exception("Together and apart rules conflict.");
        }

        public static bool MoveConflicts(Classroom c, string student, string destination)
        {
            // Maps each student to their group; a student listed in two groups makes ToDictionary
            // throw.
            var memberships = c.Groups.SelectMany(g => g.Members.Select(id => new { Id = id, Group = g.Id })).ToDictionary(x => x.Id, x => x.Group);
            // Simulates the move; a student who was not in any group is added.
            memberships[student] = destination;
            // Rules with a student outside every group are ignored, and an empty group id never
            // counts as sharing a group for apart rules.
            return c.PairRules.Any(r => memberships.ContainsKey(r.A) && memberships.ContainsKey(r.B) && (r.Together && memberships[r.A] != memberships[r.B] || !r.Together && memberships[r.A] != "" && memberships[r.A] == memberships[r.B]));
        }

        public static List<Furniture> Rows(int rows, int seats, double spacing, int aisle) { return V3.Rows(rows, seats, spacing, aisle); }

        public static SeatingFavorite Favorite(string name, Classroom c, List<Furniture> furniture, bool assignments)
        {
            var copy = Data.Copy(furniture);
            // Without assignments every seat's StudentId is cleared on the copy.
            if (!assignments) foreach (var item in copy) foreach (var seat in item.Seats) seat.StudentId = "";
            return new SeatingFavorite { Name = name, ClassId = assignments ? c.Id : "", Furniture = copy };
        }

        public static List<Furniture> LoadFavorite(SeatingFavorite favorite, Classroom c, out int missing)
        {
            var copy = Data.Copy(favorite.Furniture);
            var ids = new HashSet<string>(c.Students.Select(s => s.Id));
            missing = 0;
            // Seats naming students no longer in the class are emptied and counted in missing.
            foreach (var item in copy) foreach (var seat in item.Seats) if (seat.StudentId != "" && !ids.Contains(seat.StudentId)) { missing++; seat.StudentId = ""; }
            return copy;
        }

        public static void ApplyPalette(State s, List<string> colors)
        {
            var old = s.Settings.Palette;
            s.Settings.Palette = colors;
            // Validate checks the whole state, so any other invalid setting also rejects the
            // palette. The old palette is restored before rethrowing.
            try { Validate(s); }
            catch { s.Settings.Palette = old; throw; }
            foreach (var c in s.Classes)
            {
                // Colours cycle by index, so with three colours the fourth group gets colors[0].
                for (int i = 0; i < c.Groups.Count; i++) c.Groups[i].Color = colors[i % colors.Count];
                foreach (var preset in c.Presets)
                    for (int i = 0; i < preset.Groups.Count; i++) preset.Groups[i].Color = colors[i % colors.Count];
            }
        }
    }
}
