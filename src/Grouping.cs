/*
 * Splits a classroom's present students into a given number of balanced teams. Together rules
 * merge students into bundles with a union-find map, and apart rules are checked against those
 * bundles. A depth-first search then places bundles into groups, honouring locks, apart rules and
 * size limits, and keeps the lowest-cost full assignment. The search shares its mutable bins, best
 * result and node counter through closures.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ClassroomCompanion
{
    public static class Grouping
    {
        /// <summary>
        /// A null or empty field yields no criteria, so the first valid assignment found is
        /// accepted.
        /// </summary>
        public static List<Team> Generate(Classroom c, int count, List<Rule> rules, List<Placement> locks, string field)
        {
            return Generate(c, count, rules, locks, string.IsNullOrEmpty(field) ? new List<GroupCriterion>() : new List<GroupCriterion>{ new GroupCriterion{Field=field} });
        }
        public static List<Team> Generate(Classroom c, int count, List<Rule> rules, List<Placement> locks, List<GroupCriterion> criteria)
        {
            var students = c.Students.Where(x=>!x.Absent).ToList();
            if(count<1||count>students.Count)throw new Exception("Group count must be between 1 and the number of present students.");
            var allIds=new HashSet<string>(c.Students.Select(x=>x.Id));
            // An id missing from the whole roster fails the call, while rules and locks naming
            // absent students are dropped on the next line.
            if(rules.Any(r=>!allIds.Contains(r.A)||!allIds.Contains(r.B))||locks.Any(l=>!allIds.Contains(l.Student)))throw new Exception("Remove rules referencing deleted students.");
            var ids=new HashSet<string>(students.Select(x=>x.Id));
            rules=rules.Where(r=>ids.Contains(r.A)&&ids.Contains(r.B)).ToList();locks=locks.Where(l=>ids.Contains(l.Student)).ToList();
            if(rules.Any(r=>!ids.Contains(r.A)||!ids.Contains(r.B)))throw new Exception("Rules must reference present students.");
            if(locks.Any(l=>!ids.Contains(l.Student) || l.Group<0 || l.Group>=count))throw new Exception("Invalid locked placement.");
            // Each id starts as its own parent, and root follows parent links recursively until an
            // id points to itself.
            var parent=students.ToDictionary(s=>s.Id,s=>s.Id); Func<string,string> root=null; root=x=>parent[x]==x?x:root(parent[x]);
            // Chains of together rules merge transitively into one set.
            foreach(var r in rules.Where(r=>r.Together))parent[root(r.A)]=root(r.B);
            foreach(var r in rules.Where(r=>!r.Together)) if(root(r.A)==root(r.B))throw new Exception("Together and apart rules conflict.");
            var bundles=students.GroupBy(s=>root(s.Id)).Select(g=>g.ToList()).ToList();
            // Example: 10 students in 3 groups give min 3 and max 4.
            int min=students.Count/count;
            int max=(int)Math.Ceiling(students.Count/(double)count);
            if(bundles.Any(b=>b.Count>max))throw new Exception("A together set is too large for balanced groups.");
            List<List<Student>> best=null;double bestCost=double.MaxValue;int nodes=0;bool exhausted=false;
            var bins=Enumerable.Range(0,count).Select(i=>new List<Student>()).ToList();
            // Locked bundles go first and larger ones next, so the most constrained choices sit
            // near the top of the search.
            bundles=bundles.OrderByDescending(b=>locks.Any(l=>b.Any(s=>s.Id==l.Student))).ThenByDescending(b=>b.Count).ThenBy(b=>Randomness.Next(1000000)).ToList();
            Action<int> search = null;
            search = idx=>{
                // Past 180000 visited nodes the flag makes every pending level return.
                if(++nodes>180000){exhausted=true;return;}
                // The best result is deep-copied because bins keeps changing as the search
                // backtracks.
                if(idx==bundles.Count){if(bins.Any(b=>b.Count<min))return;var cost=V2.Balance(bins,criteria,c.Attributes);if(cost<bestCost){bestCost=cost;best=bins.Select(b=>b.ToList()).ToList();}return;}
                var bundle=bundles[idx];
                var required=locks.Where(l=>bundle.Any(s=>s.Id==l.Student)).Select(l=>l.Group).Distinct().ToList();
                // Locks sending one bundle's members to different groups make this branch
                // impossible.
                if(required.Count>1)return;
                var order=Enumerable.Range(0,count).OrderBy(i=>bins[i].Count).ThenBy(i=>Randomness.Next(10000));
                foreach(var i in order){
                    if(required.Count==1 && required[0]!=i)continue;
                    if(bins[i].Count+bundle.Count>max)continue;
                    if(rules.Any(r=>!r.Together&&((bundle.Any(s=>s.Id==r.A)&&bins[i].Any(s=>s.Id==r.B))||(bundle.Any(s=>s.Id==r.B)&&bins[i].Any(s=>s.Id==r.A)))))continue;
                    // Removing the same count from the end undoes exactly this addition, since
                    // deeper levels restore their own additions first.
                    bins[i].AddRange(bundle);search(idx+1);bins[i].RemoveRange(bins[i].Count-bundle.Count,bundle.Count);
                    // With no criteria the first valid result wins, and otherwise a near-zero cost
                    // ends the search. Each caller level repeats this check, so the whole search
                    // unwinds.
                    if(best!=null && (criteria.Count==0 || bestCost<0.00000001))return;if(exhausted)return;
                }
            };
            search(0);
            if(best==null)throw new Exception(exhausted ? "Search limit reached. Try fewer constraints or smaller classes." : "These rules cannot produce balanced groups. Adjust locks or pair rules.");
            var colors=new[]{"#427CFF","#9A65DE","#16A394","#E89B31","#E56883","#338FA6"};
            // Colours cycle, so group 7 reuses the first.
            return best.Select((b,i)=>new Team{Name="Group "+(i+1),Color=colors[i%colors.Length],Members=b.Select(s=>s.Id).ToList()}).ToList();
        }
        /// <summary>
        /// If every value parses as an invariant-culture number, this scores the spread of group
        /// means; otherwise it treats values as categories, with a missing value counting as the
        /// empty string.
        /// </summary>
        static double Balance(List<List<Student>> bins,string field)
        {
            if(string.IsNullOrWhiteSpace(field))return 0;
            bool numeric=bins.SelectMany(b=>b).All(s=>s.Fields.ContainsKey(field) && double.TryParse(s.Fields[field],NumberStyles.Float,CultureInfo.InvariantCulture,out _));
            // Example: group means of 2 and 4 around an overall mean of 3 give 1 + 1 = 2.
            if(numeric){var avg=bins.SelectMany(b=>b).Average(s=>double.Parse(s.Fields[field],CultureInfo.InvariantCulture));return bins.Sum(b=>Math.Pow(b.Average(s=>double.Parse(s.Fields[field],CultureInfo.InvariantCulture))-avg,2));}
            var cats=bins.SelectMany(b=>b).Select(s=>s.Fields.ContainsKey(field)?s.Fields[field]:"").Distinct();
            // A category spread evenly across the groups adds zero.
            return cats.Sum(t=>{var counts=bins.Select(b=>(double)b.Count(s=>(s.Fields.ContainsKey(field)?s.Fields[field]:"")==t)/b.Count).ToList();return counts.Sum(x=>Math.Pow(x-counts.Average(),2));});
        }
    }
}
