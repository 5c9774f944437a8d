/*
 * Tests the settings rules in State: validation of the defaults and of single bad values, palette
 * changes that recolour groups and presets, and the choice of activity display. It also covers the
 * docking helpers that decide which screen edge the toolbar snaps to. Each validation case changes
 * one field of a fresh State, so a throw can be traced to that field alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Xunit;

namespace ClassroomCompanion.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void DefaultsPassAndEachBadSettingIsRejected()
        {
            // A default State must pass; any throw here fails the test.
            Data.Validate(new State());
            var broken = new Dictionary<string, Action<State>>
            {
                ["unknown version"] = s => s.Version = 99,
                ["NaN toolbar scale"] = s => s.Settings.ToolbarScale = double.NaN,
                ["bad palette colour"] = s => s.Settings.Palette = new List<string> { "#12345G" },
                ["hide delay over 3600"] = s => s.Settings.GroupsHideSeconds = 3601,
                ["negative hide delay"] = s => s.Settings.PickerHideSeconds = -1,
                ["unknown timer alarm"] = s => s.Settings.TimerAlarm = "Siren",
            };
            // Each case starts from the defaults, so only its one broken field can cause the
            // rejection. The key names the case in the failure message.
            foreach (var change in broken)
            {
                var state = new State(); change.Value(state);
                Assert.True(Throws(() => Data.Validate(state)), change.Key + " was accepted");
            }
        }

        [Fact]
        public void PaletteColoursCycleOverGroupsAndPresets()
        {
            var s = new State(); var c = Data.Demo(); s.Classes.Add(c);
            // Twelve demo students go into three groups, and a copy goes into a preset so both
            // lists can be checked.
            c.Groups = Grouping.Generate(c, 3, new List<Rule>(), new List<Placement>(), "");
            c.Presets.Add(new GroupPreset { Groups = Data.Copy(c.Groups) });
            var members = c.Groups[0].Members.ToList();
            V2.ApplyPalette(s, new List<string> { "#123456", "#654321" });
            // Two colours cycle over three groups: first, second, then first again.
            Assert.Equal(new[] { "#123456", "#654321", "#123456" }, c.Groups.Select(g => g.Color));
            Assert.Equal(new[] { "#123456", "#654321", "#123456" }, c.Presets[0].Groups.Select(g => g.Color));
            // Recolouring must not reshuffle the members.
            Assert.Equal(members, c.Groups[0].Members);
        }

        [Fact]
        public void InvalidPaletteIsRejectedAndTheOldOneKept()
        {
            var s = new State(); var old = s.Settings.Palette;
            Assert.ThrowsAny<Exception>(() => V2.ApplyPalette(s, new List<string> { "#123456", "blue" }));
            // The same list instance is kept, so a bad colour leaves the palette untouched rather
            // than half changed.
            Assert.Same(old, s.Settings.Palette);
        }

        [Fact]
        public void AutomaticActivityDisplayKeepsTheClassOffTheTeachersScreen()
        {
            // With the flag true and two displays, D2 is returned rather than the D1 passed in.
            // Unknown names also give D2.
            Assert.Equal("D2", V4.ActivityDisplay(new[] { "D1", "D2" }, "D1", "D1", true));
            Assert.Equal("D2", V4.ActivityDisplay(new[] { "D1", "D2" }, "gone", "gone", true));
            // With the flag false, the passed D1 stands. With only one display, D1 is returned
            // even though D2 was passed.
            Assert.Equal("D1", V4.ActivityDisplay(new[] { "D1", "D2" }, "D1", "D1", false));
            Assert.Equal("D1", V4.ActivityDisplay(new[] { "D1" }, "D1", "D2", true));
        }

        [Fact]
        public void PointerNearAnEdgeWinsOverTheWindowRectangle()
        {
            // The window runs from 1850 to 2530 and overhangs the 1920-wide area, so by its
            // rectangle alone it floats.
            Rect area = new Rect(0, 0, 1920, 1080), overhanging = new Rect(1850, 200, 680, 54);
            Assert.Equal("Floating", Docking.Edge(area, overhanging));
            // A pointer at 1915 is 5 from the right edge, and that decides the edge. A pointer in
            // the middle falls back to the rectangle, which touches the left edge.
            Assert.Equal("Right", V4.SnapEdge(area, overhanging, new Point(1915, 220)));
            Assert.Equal("Left", V4.SnapEdge(area, new Rect(4, 220, 100, 500), new Point(900, 500)));
        }

        [Fact]
        public void WindowsNearAnEdgeDockAndFarOnesFloat()
        {
            var area = new Rect(0, 0, 1920, 1080);
            Assert.Equal("Left", Docking.Edge(area, new Rect(4, 220, 100, 500)));
            // A window 250 from the nearby edges floats.
            Assert.Equal("Floating", Docking.Edge(area, new Rect(250, 250, 700, 54)));
        }

        [Fact]
        public void DockPositionIsClampedAlongTheEdge()
        {
            // Results are clamped to the range 0 to 1. The expected 500/900 equals (550 - 50) /
            // (1000 - 100).
            Assert.Equal(0, Docking.Position(-30, 0, 1000, 100));
            Assert.Equal(1, Docking.Position(2000, 0, 1000, 100));
            Assert.Equal(500.0 / 900, Docking.Position(550, 0, 1000, 100), 6);
        }

        /// <summary>
        /// Catches any exception, unlike Assert.Throws, so each case can carry its own failure
        /// message.
        /// </summary>
        static bool Throws(Action a) { try { a(); return false; } catch { return true; } }
    }
}
