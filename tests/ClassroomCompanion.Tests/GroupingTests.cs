/*
 * Exercises Grouping.Generate, which splits a class's present students into a requested number of
 * groups under pair rules, fixed placements and an optional criterion. It also covers the
 * pair-rule and move checks that work on saved groups. Each test builds a fresh class from
 * Data.Demo, so changes such as marking a student absent never reach another test. The empty rule
 * and placement lists are shared by tests that need none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace ClassroomCompanion.Tests
{
    public class GroupingTests
    {
        /// <summary>
        /// Shared empty lists; no test adds to them, so one instance serves every test.
        /// </summary>
        static readonly List<Rule> NoRules = new List<Rule>();
        static readonly List<Placement> NoLocks = new List<Placement>();

        [Fact]
        public void GroupsAreEvenAndHoldOnlyPresentStudents()
        {
            // The demo class has twelve students. With the first absent, eleven remain, so three
            // groups come out as 4, 4 and 3. Sizes are compared sorted because group order is not
            // fixed.
            var c = Data.Demo(); c.Students[0].Absent = true;
            var groups = Grouping.Generate(c, 3, NoRules, NoLocks, "");
            Assert.Equal(new[] { 3, 4, 4 }, groups.Select(g => g.Members.Count).OrderBy(n => n));
            // Members are ids. Their sorted union must equal every student but the absent first
            // one, so nobody is dropped or placed twice.
            Assert.Equal(c.Students.Skip(1).Select(s => s.Id).OrderBy(x => x), groups.SelectMany(g => g.Members).OrderBy(x => x));
            // Twelve groups cannot all be filled from eleven present students, so the call must
            // throw.
            Assert.ThrowsAny<Exception>(() => Grouping.Generate(c, 12, NoRules, NoLocks, ""));
        }

        [Fact]
        public void TogetherApartAndLocksAreKept()
        {
            // With six students there are three groups of two. The together rule and the lock put
            // s0 with s1 in group 0. s2 is locked to group 2, and the apart rules keep s3 and s4
            // away from it, which leaves s5 as its partner.
            var c = Data.Demo(); c.Students = c.Students.Take(6).ToList(); var s = c.Students;
            var rules = new List<Rule> { new Rule { A = s[0].Id, B = s[1].Id, Together = true }, new Rule { A = s[2].Id, B = s[3].Id }, new Rule { A = s[4].Id, B = s[2].Id } };
            var locks = new List<Placement> { new Placement { Student = s[0].Id, Group = 0 }, new Placement { Student = s[2].Id, Group = 2 } };
            // The same expectations are checked over twenty runs, so the rules must hold on every
            // run rather than by luck once.
            for (int run = 0; run < 20; run++)
            {
                var groups = Grouping.Generate(c, 3, rules, locks, "");
                Assert.Equal(new[] { s[0].Id, s[1].Id }.OrderBy(x => x), groups[0].Members.OrderBy(x => x));
                Assert.Equal(new[] { s[2].Id, s[5].Id }.OrderBy(x => x), groups[2].Members.OrderBy(x => x));
            }
        }

        [Fact]
        public void ConflictingRulesAndImpossibleLocksAreRejected()
        {
            var c = Data.Demo(); var s = c.Students;
            var together = new Rule { A = s[0].Id, B = s[1].Id, Together = true };
            // A together rule and an apart rule on the same pair, given in reverse order,
            // contradict each other.
            Assert.ThrowsAny<Exception>(() => Grouping.Generate(c, 3, new List<Rule> { together, new Rule { A = s[1].Id, B = s[0].Id } }, NoLocks, ""));
            // Locking a together pair into different groups cannot be met.
            Assert.ThrowsAny<Exception>(() => Grouping.Generate(c, 3, new List<Rule> { together }, new List<Placement> { new Placement { Student = s[0].Id, Group = 0 }, new Placement { Student = s[1].Id, Group = 1 } }, ""));
            // Group index 3 is out of range for three groups, which are numbered 0 to 2.
            Assert.ThrowsAny<Exception>(() => Grouping.Generate(c, 3, NoRules, new List<Placement> { new Placement { Student = s[0].Id, Group = 3 } }, ""));
            // Twelve students in four groups allows three per group, so locking four into group 0
            // overflows it.
            Assert.ThrowsAny<Exception>(() => Grouping.Generate(c, 4, NoRules, s.Take(4).Select(x => new Placement { Student = x.Id, Group = 0 }).ToList(), ""));
        }

        [Fact]
        public void SimilarOnARatingPutsEqualValuesTogether()
        {
            var c = Data.Demo(); c.Students = c.Students.Take(6).ToList();
            // Alternate students get Skill 1 and 5, three of each, so two groups of three can each
            // be uniform.
            for (int i = 0; i < 6; i++) c.Students[i].Fields["Skill"] = i % 2 == 0 ? "1" : "5";
            V2.EnsureDefinitions(c);
            // The criterion names the Skill field filled in above, after EnsureDefinitions has run
            // on the class.
            var groups = Grouping.Generate(c, 2, NoRules, NoLocks, new List<GroupCriterion> { new GroupCriterion { Field = "Skill", Mode = "Similar" } });
            // Each group must hold a single distinct Skill value.
            Assert.All(groups, g => Assert.Single(c.Students.Where(s => g.Members.Contains(s.Id)).Select(s => s.Fields["Skill"]).Distinct()));
        }

        [Fact]
        public void AContradictingRuleIsRejectedAndLeavesTheRulesUnchanged()
        {
            var c = Data.Demo(); var ids = c.Students.Take(3).Select(s => s.Id).ToList();
            // A together rule over three ids is stored here as two pair rules, not three.
            V2.AddPairRule(c, ids, true);
            Assert.Equal(2, c.PairRules.Count);
            // The list reference is kept so the failed call can be shown to leave the very same
            // list, not a rebuilt one.
            var before = c.PairRules;
            // Ids 1 and 2 are already linked together through id 0, so keeping them apart
            // contradicts the rules and must throw.
            Assert.ThrowsAny<Exception>(() => V2.AddPairRule(c, new List<string> { ids[1], ids[2] }, false));
            Assert.Same(before, c.PairRules); Assert.Equal(2, c.PairRules.Count);
            // After clearing, an apart rule over the same three ids yields three rules, one per
            // pair.
            c.PairRules.Clear(); V2.AddPairRule(c, ids, false);
            Assert.Equal(3, c.PairRules.Count);
        }

        [Fact]
        public void AMoveThatBreaksARuleIsSeen()
        {
            var c = Data.Demo(); var s = c.Students;
            // Group 0 holds s0 and s1 and group 1 holds s2. Groups are addressed by their Id in
            // the calls below.
            c.Groups = new List<Team> { new Team { Members = { s[0].Id, s[1].Id } }, new Team { Members = { s[2].Id } } };
            c.PairRules.Add(new Rule { A = s[0].Id, B = s[1].Id, Together = true });
            c.PairRules.Add(new Rule { A = s[0].Id, B = s[2].Id, Together = false });
            // s3 has no rules, so moving it conflicts with nothing.
            Assert.False(V2.MoveConflicts(c, s[3].Id, c.Groups[1].Id));
            // Moving s1 would split it from s0. Moving s2 into group 0 would put it with s0
            // against the apart rule.
            Assert.True(V2.MoveConflicts(c, s[1].Id, c.Groups[1].Id));
            Assert.True(V2.MoveConflicts(c, s[2].Id, c.Groups[0].Id));
        }
    }
}
