/*
 * Checks that PickRound draws each id once per round, starts a fresh round when the list of ids
 * changes, and records forced picks as used. The round's used list carries state between Pick and
 * Force calls, so each test works on a single instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace ClassroomCompanion.Tests
{
    public class PickerTests
    {
        [Fact]
        public void NoRepeatUntilTheRoundIsUsedUp()
        {
            var ids = new List<string> { "a", "b", "c" }; var round = new PickRound();
            Assert.Equal(3, Enumerable.Range(0, 3).Select(_ => round.Pick(ids, true)).Distinct().Count());
            Assert.Contains(round.Pick(ids, true), ids);
            // The fourth pick from three ids opened a new round, so only that pick is recorded.
            Assert.Single(round.used);
            // An empty list has nothing to draw from, so the call must throw.
            Assert.ThrowsAny<Exception>(() => round.Pick(new List<string>(), true));
        }

        [Fact]
        public void ChangedRosterStartsANewRound()
        {
            var round = new PickRound();
            round.Pick(new List<string> { "a", "b", "c" }, true); round.Pick(new List<string> { "a", "b", "c" }, true);
            // The ids differ from the earlier list, so the two earlier picks are dropped from
            // used.
            Assert.Equal("d", round.Pick(new List<string> { "d" }, true));
            Assert.Equal(new[] { "d" }, round.used);
        }

        [Fact]
        public void ForcedWinnerCountsAsUsedAndIneligibleIdsAreRejected()
        {
            var ids = new List<string> { "a", "b", "c" }; var round = new PickRound();
            Assert.Equal("b", round.Force(ids, true, "b"));
            // With b already spent, the remaining two picks must be a and c.
            Assert.DoesNotContain("b", new[] { round.Pick(ids, true), round.Pick(ids, true) });
            Assert.ThrowsAny<Exception>(() => round.Force(ids, true, "missing"));
        }
    }
}
