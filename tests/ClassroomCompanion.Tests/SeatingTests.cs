/*
 * Tests the seating helpers: generating centred rows of desks, centring an existing layout, and
 * saving and loading favourites. The arithmetic in these tests takes the room centre as x 600 and
 * y 410. It also takes a desk as 140 wide and a table as 240 by 190, each before Scale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace ClassroomCompanion.Tests
{
    public class SeatingTests
    {
        [Fact]
        public void RowsAreCentredInTheRoomWithAWiderAisle()
        {
            // Four rows of five single-seat desks, with the aisle after column 2.
            var desks = V3.Rows(4, 5, 15, 2);
            Assert.Equal(20, desks.Count);
            Assert.All(desks, d => { Assert.Equal("Desk", d.Shape); Assert.Single(d.Seats); });
            Assert.Equal(4, desks.Select(d => d.Y).Distinct().Count());
            // The leftmost desk edge and the rightmost desk edge, at 140 times Scale wide, average
            // to 600.
            Assert.Equal(600, (desks.Min(d => d.X) + desks.Max(d => d.X + 140 * d.Scale)) / 2, 6);
            var xs = desks.Select(d => d.X).Distinct().OrderBy(x => x).ToList();
            Assert.Equal(5, xs.Count);
            // The gap between the second and third columns is the aisle, wider than the gap before
            // it. The two outer gaps are equal.
            Assert.True(xs[2] - xs[1] > xs[1] - xs[0]);
            Assert.Equal(xs[1] - xs[0], xs[4] - xs[3], 6);
            // An aisle at 5 with only five columns is rejected.
            Assert.ThrowsAny<Exception>(() => V3.Rows(4, 5, 15, 5));
        }

        [Fact]
        public void CenterMovesTheLayoutToTheMiddleOfTheRoom()
        {
            var items = new List<Furniture> { new Furniture { Shape = "Desk", X = 0, Y = 100 }, new Furniture { Shape = "Table", X = 300, Y = 200, Scale = 2 } };
            // Before centring, the bounds run from 0 to 300 + 480 = 780 across and from 100 to 200
            // + 380 = 580 down, so the centres are 390 and 340. The items therefore move 210 right
            // and 70 down and keep their 300 offset.
            V3.Center(items);
            double left = items[0].X, right = items[1].X + 240 * 2, top = items[0].Y, bottom = items[1].Y + 190 * 2;
            Assert.Equal(600, (left + right) / 2, 6); Assert.Equal(410, (top + bottom) / 2, 6);
            Assert.Equal(300, items[1].X - items[0].X, 6);
        }

        [Fact]
        public void FavoriteWithoutAssignmentsIsSharedAndEmpty()
        {
            var c = Data.Demo(); var desks = V3.Rows(2, 3, 10, 0); desks[0].Seats[0].StudentId = c.Students[0].Id;
            // With the flag false the favourite is shared: it has no class and blank seats. With
            // true it belongs to the class and keeps the assignments.
            var shared = V2.Favorite("Rows", c, desks, false); var plan = V2.Favorite("Plan", c, desks, true);
            Assert.Equal("", shared.ClassId); Assert.All(shared.Furniture, f => Assert.Equal("", f.Seats[0].StudentId));
            Assert.Equal(c.Id, plan.ClassId); Assert.Equal(c.Students[0].Id, plan.Furniture[0].Seats[0].StudentId);
            // The favourite holds copies, so moving the source desk afterwards leaves it
            // unchanged.
            desks[0].X = 999; Assert.NotEqual(999, plan.Furniture[0].X);
        }

        [Fact]
        public void LoadingClearsAndCountsSeatsOfStudentsNoLongerInTheClass()
        {
            var c = Data.Demo(); var desks = V3.Rows(2, 3, 10, 0);
            desks[0].Seats[0].StudentId = c.Students[0].Id; desks[1].Seats[0].StudentId = c.Students[1].Id;
            // Removing student 0 after saving leaves the plan pointing at an id no longer in the
            // class. Students[0] is now the old second student.
            var plan = V2.Favorite("Plan", c, desks, true); c.Students.RemoveAt(0);
            var loaded = V2.LoadFavorite(plan, c, out int missing);
            Assert.Equal(1, missing);
            // Only the stale seat is cleared and counted in missing. The loaded desks are copies,
            // so the stored plan keeps its id.
            Assert.Equal("", loaded[0].Seats[0].StudentId); Assert.Equal(c.Students[0].Id, loaded[1].Seats[0].StudentId);
            Assert.NotEqual("", plan.Furniture[0].Seats[0].StudentId);
        }
    }
}
