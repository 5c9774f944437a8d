/*
 * Covers how points are awarded and totalled from the events in State. Absent members are skipped,
 * and a reset event cuts off earlier points until it is undone. Group totals restart for each
 * activity, and cleared history can keep its totals. Flipping Undone on an event already held in
 * s.Events changes the totals on the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace ClassroomCompanion.Tests
{
    public class PointsTests
    {
        /// <summary>
        /// Builds a state holding one demo class, plus a team of its first members students added
        /// to c.Groups. A members value of 0 gives an empty team for single-student tests.
        /// </summary>
        static (State, Classroom, Team) Class(int members)
        {
            var s = new State(); var c = Data.Demo(); s.Classes.Add(c);
            var team = new Team { Name = "Team", Members = c.Students.Take(members).Select(x => x.Id).ToList() }; c.Groups.Add(team);
            return (s, c, team);
        }

        [Fact]
        public void GroupAwardSkipsAbsentMembersAndFailsWhenNoneIsPresent()
        {
            var (s, c, team) = Class(3);
            c.Students[1].Absent = true;
            // Passing the team and a null student awards the whole team. The returned event lists
            // only the present members.
            var e = Data.Award(s, c, team, null, 2, "Teamwork");
            Assert.Equal(new[] { c.Students[0].Name, c.Students[2].Name }, e.RecipientNames);
            Assert.Equal(2, Data.Score(s, c.Id, c.Students[0].Id));
            Assert.Equal(0, Data.Score(s, c.Id, c.Students[1].Id));
            // The group total is 2, the points of one award, not 4 for the two recipients.
            Assert.Equal(2, Data.GroupScore(s, c, team));
            foreach (var st in c.Students.Take(3)) st.Absent = true;
            // With every member absent there is no recipient, so the award throws and adds no
            // event. Only the earlier event remains.
            Assert.ThrowsAny<Exception>(() => Data.Award(s, c, team, null, 1, "Teamwork"));
            Assert.Single(s.Events);
        }

        [Fact]
        public void ResetZeroesTotalsAndUndoingItBringsThemBack()
        {
            var (s, c, _) = Class(0); var student = c.Students[0];
            Data.Award(s, c, null, student, 3, "Skills");
            // The reset is added by hand between two awards: 3 before it and 1 after, so the score
            // is 1.
            var reset = new PointEvent { ClassId = c.Id, Reset = true, Recipients = new List<string> { student.Id } }; s.Events.Add(reset);
            Data.Award(s, c, null, student, 1, "Skills");
            Assert.Equal(1, Data.Score(s, c.Id, student.Id));
            reset.Undone = true;
            // Undoing the reset counts both awards again: 3 + 1 = 4.
            Assert.Equal(4, Data.Score(s, c.Id, student.Id));
        }

        [Fact]
        public void NewActivityRestartsGroupTotalsButNotStudentTotals()
        {
            var (s, c, team) = Class(2);
            Data.Award(s, c, team, null, 5, "Teamwork");
            // A new activity id leaves earlier events in place, but group totals count only the
            // current activity.
            c.ActivityId = Guid.NewGuid().ToString();
            Assert.Equal(0, Data.GroupScore(s, c, team));
            Assert.Equal(5, Data.Score(s, c.Id, c.Students[0].Id));
        }

        [Fact]
        public void ClearingHistoryKeepsTotalsOnlyWhenAsked()
        {
            var (s, c, team) = Class(2); var other = Data.Demo(); s.Classes.Add(other);
            Data.Award(s, c, team, null, 3, "Teamwork"); Data.Award(s, other, null, other.Students[0], 7, "Skills");
            // Clears only class c, with totals kept. The other class's event is untouched.
            V3.ClearHistory(s, new[] { c }, true);
            Assert.DoesNotContain(s.Events, e => e.ClassId == c.Id);
            Assert.Equal(3, Data.Score(s, c.Id, c.Students[0].Id));
            // Totals of 3 survive even though no event for c remains in s.Events.
            Assert.Equal(3, Data.GroupScore(s, c, team));
            Assert.Equal(7, Data.Score(s, other.Id, other.Students[0].Id));
            var later = Data.Award(s, c, team, null, -1, "Behavior");
            // A later award of -1 builds on the kept total: 3 - 1 = 2.
            Assert.Equal(2, Data.GroupScore(s, c, team));
            later.Undone = true;
            Assert.Equal(3, Data.Score(s, c.Id, c.Students[0].Id));
            V3.ClearHistory(s, new[] { c }, false);
            // Clearing without keeping totals drops the carried totals to zero.
            Assert.Equal(0, Data.Score(s, c.Id, c.Students[0].Id));
            Assert.Equal(0, Data.GroupScore(s, c, team));
        }
    }
}
