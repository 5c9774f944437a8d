/*
 * Checks the language files and embedded images that ship with the build. Language dictionaries
 * are read from the output folder. Keys in use are found by scanning source files for T( calls,
 * plus a hand-written list of keys built at runtime, which the scan cannot see. Branding images
 * are read from the manifest resources of the assembly that holds Data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ClassroomCompanion.Tests
{
    public class ResourceTests
    {
        static Dictionary<string, string> Language(string name)
        {
            return Data.Json.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "languages", name + ".json")));
        }

        /// <summary>Keys passed to T as a literal, or as the literal branches of a ternary.</summary>
        static IEnumerable<string> LiteralKeys(string code)
        {
            // The \b stops matches inside longer names ending in T, such as xT(, while T( after a
            // dot or a space still matches.
            foreach (Match call in Regex.Matches(code, @"\bT\("))
            {
                // Starts just past the opening bracket with depth 1 and walks forward to the
                // matching close bracket.
                int depth = 1, i = call.Index + call.Length; bool quoted = false;
                // Brackets inside string literals are ignored, and a backslash skips the next
                // character so an escaped quote does not end the string. The loop's i++ runs once
                // more after depth reaches 0, so i ends one past the closing bracket.
                for (; depth > 0; i++)
                    if (quoted) { if (code[i] == '\\') i++; else if (code[i] == '"') quoted = false; }
                    else if (code[i] == '"') quoted = true; else if (code[i] == '(') depth++; else if (code[i] == ')') depth--;
                // Takes the text between the brackets. For T("TimeUp") the body is "TimeUp",
                // quotes included.
                string body = code.Substring(call.Index + call.Length, i - 1 - call.Index - call.Length);
                var single = Regex.Match(body, "^\\s*\"([^\"]*)\"\\s*$");
                // A body that is a single literal gives its key. Otherwise, a body containing ?
                // gives each literal that follows a ? or a colon, so T(a ? "Yes" : "No") yields
                // Yes and No. Any other body yields nothing.
                if (single.Success) yield return single.Groups[1].Value;
                else if (body.Contains("?")) foreach (Match branch in Regex.Matches(body, "[?:]\\s*\"([^\"]*)\"")) yield return branch.Groups[1].Value;
            }
        }

        [Fact]
        public void BothLanguagesHoldTheSameKeysAndEveryKeyTheCodeLooksUp()
        {
            var en = Language("en"); var zh = Language("zh-CN");
            // Each language must hold exactly the other's keys, so only English needs checking
            // against the code below.
            Assert.Empty(en.Keys.Except(zh.Keys)); Assert.Empty(zh.Keys.Except(en.Keys));
            var src = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(src, "src", "ClassroomCompanion.csproj"))) src = Path.GetDirectoryName(src.TrimEnd(Path.DirectorySeparatorChar));
            // GetFiles without a search option reads only the top level of src.
            var used = Directory.GetFiles(Path.Combine(src, "src"), "*.cs").SelectMany(f => LiteralKeys(File.ReadAllText(f))).ToList();
            // A key known to be used shows that the scanner found calls at all.
            Assert.Contains("TimeUp", used);
            var tools = new[] { "Picker", "Timer", "Points", "Board", "Groups", "Seating", "Classes", "Settings" };
            // Keys built from variables are listed here because the scan cannot see them. Examples
            // are Toolbar plus a tool name and the seven DayOfWeek names, Sunday to Saturday.
            var composed = tools.Concat(tools.Select(t => "Toolbar" + t)).Concat(Enumerable.Range(0, 7).Select(d => ((DayOfWeek)d).ToString()))
                .Concat(new[] { "Floating", "Top", "Bottom", "Left", "Right", "Skills", "General", "Appearance", "Activities", "Backup", "About" })
                .Concat(new[] { "Language", "TeacherDisplay", "ActivityDisplay", "WeekAStart", "IdleOpacity", "DockEdge", "ToolbarSize", "ToolbarWidth", "VisibleTools", "AwardSound", "DeductionSound", "PointSoundVolume", "NotificationDuration", "PointCategoriesLines", "VideoVolume", "MusicVolume", "AlarmVolume" })
                .Concat(new[] { "Points", "AdvancedRules", "BoardName" });
            var missing = used.Concat(composed).Distinct().Where(k => !en.ContainsKey(k)).ToList();
            Assert.Empty(missing);
        }

        [Fact]
        public void TheAssemblyHoldsTheBrandingImages()
        {
            var assembly = typeof(Data).Assembly;
            // Resources are looked up by their manifest names, branding.png and branding.ico.
            using (var png = assembly.GetManifestResourceStream("branding.png"))
            {
                var head = new byte[8]; png.Read(head, 0, 8);
                // The first eight bytes must equal this fixed header.
                Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, head);
            }
            using (var ico = assembly.GetManifestResourceStream("branding.ico"))
            {
                var head = new byte[6]; ico.Read(head, 0, 6);
                // The first four bytes must equal the fixed header, and the fifth must be at least
                // 3.
                Assert.Equal(new byte[] { 0, 0, 1, 0 }, head.Take(4));
                Assert.True(head[4] >= 3);
            }
        }
    }
}
