/*
 * Checks Data.CurrentClasses against lessons in A and B weeks. The Week A start day is a Monday. A
 * Day 1 lesson runs in A weeks and a Day 0 (Sunday) lesson in B weeks. Weeks alternate both
 * forward and backward from the start.
 */
using System;
using Xunit;

namespace ClassroomCompanion.Tests
{
    public class TimetableTests
    {
        [Fact]
        public void WeekALessonsFollowWeekAStartBothWaysAndEndExclusively()
        {
            var state = new State(); var c = Data.Demo(); state.Classes.Add(c);
            state.Settings.WeekAStart = "2026-10-12";
            c.Lessons.Add(new Lesson { Day = 1, Start = "08:00", End = "09:00", Week = "A" });
            c.Lessons.Add(new Lesson { Day = 0, Start = "10:00", End = "11:00", Week = "B" });
            Func<DateTime, int> current = now => Data.CurrentClasses(state, now).Count;
            // A lesson counts from its start time; at its end time it no longer does.
            Assert.Equal(1, current(new DateTime(2026, 10, 12, 8, 0, 0)));
            Assert.Equal(0, current(new DateTime(2026, 10, 12, 9, 0, 0)));
            // One week on is a B week, and two weeks on is an A week again.
            Assert.Equal(0, current(new DateTime(2026, 10, 19, 8, 30, 0)));
            Assert.Equal(1, current(new DateTime(2026, 10, 26, 8, 30, 0)));
            // The Sunday just before the start falls in a B week, while the Sunday after it still
            // belongs to the start's A week, so weeks run Monday to Sunday.
            Assert.Equal(1, current(new DateTime(2026, 10, 11, 10, 30, 0)));
            Assert.Equal(0, current(new DateTime(2026, 10, 18, 10, 30, 0)));
            // Two weeks before the start is also an A week. A Tuesday has no lesson.
            Assert.Equal(1, current(new DateTime(2026, 9, 28, 8, 30, 0)));
            Assert.Equal(0, current(new DateTime(2026, 10, 13, 8, 30, 0)));
        }
    }
}
