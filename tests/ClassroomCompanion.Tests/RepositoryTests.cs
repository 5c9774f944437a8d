/*
 * Tests Repository, which keeps the app's State in state.json in a data folder next to an assets
 * folder. It can recover from a damaged file, export and import backups, preview a backup zip and
 * migrate older state versions. A second Repository on the same folder stands for reopening the
 * app, so what reached disk is checked, not only what sits in memory.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace ClassroomCompanion.Tests
{
    public class RepositoryTests
    {
        [Fact]
        public void NewFolderGetsTheDemoClassAndReopensWithIt()
        {
            using (var dir = new TempFolder())
            {
                // An empty folder is seeded with the demo class of twelve students, which also
                // becomes the selected class.
                var repo = new Repository(dir.Path);
                var demo = repo.State.Classes.Single();
                Assert.Equal(12, demo.Students.Count);
                Assert.Equal(demo.Id, repo.State.Settings.SelectedClass);
                // Reopening must load the saved file: the same class id comes back and no recovery
                // notice is set.
                var reopened = new Repository(dir.Path);
                Assert.Equal(demo.Id, reopened.State.Classes.Single().Id);
                Assert.Equal("", reopened.RecoveryNotice);
            }
        }

        [Fact]
        public void DamagedStateReopensFromThePreviousCopyAndKeepsTheDamagedFile()
        {
            using (var dir = new TempFolder())
            {
                var repo = new Repository(dir.Path);
                // Saving after the first open leaves an earlier copy for recovery to use.
                repo.State.Classes[0].Name = "Saved twice"; repo.Save();
                // Overwriting the live file with text that is not JSON forces the recovery path on
                // the next open.
                File.WriteAllText(dir.File("state.json"), "bad-json");
                var recovered = new Repository(dir.Path);
                // A non-empty notice reports that recovery happened, and the class id matches the
                // saved state.
                Assert.NotEqual("", recovered.RecoveryNotice);
                Assert.Equal(repo.State.Classes[0].Id, recovered.State.Classes.Single().Id);
                // The damaged text is kept in a state.json.damaged-* file.
                Assert.Equal("bad-json", File.ReadAllText(Directory.GetFiles(dir.Path, "state.json.damaged-*").Single()));
            }
        }

        [Fact]
        public void DamagedStateWithoutPreviousCopyThrowsAndLeavesTheFile()
        {
            using (var dir = new TempFolder())
            {
                // File.WriteAllText does not create folders, so the folder is made before the bad
                // file is written.
                Directory.CreateDirectory(dir.Path);
                File.WriteAllText(dir.File("state.json"), "bad-json");
                // With no earlier copy there is nothing to recover from, so opening throws and the
                // bad file stays as it was.
                Assert.ThrowsAny<Exception>(() => new Repository(dir.Path));
                Assert.Equal("bad-json", File.ReadAllText(dir.File("state.json")));
            }
        }

        [Fact]
        public void ExportThenImportBringsBackClassesSettingsAndAssets()
        {
            using (var dir = new TempFolder())
            {
                var repo = new Repository(dir.Path);
                string name = repo.State.Classes[0].Name, asset = Path.Combine(dir.Path, "assets", "sample.txt");
                // The assets folder exists after the first open, so a file can be written into it
                // directly.
                repo.State.Settings.IdleOpacity = .4; File.WriteAllText(asset, "asset");
                var backup = dir.File("backup.ccbackup"); repo.Export(backup);
                // The name, the setting and the asset all change and are saved after the export,
                // so the import has something to undo.
                repo.State.Classes[0].Name = "Changed"; repo.State.Settings.IdleOpacity = .9; File.WriteAllText(asset, "changed"); repo.Save();
                repo.Import(backup);
                Assert.Equal(name, repo.State.Classes[0].Name);
                Assert.Equal(.4, repo.State.Settings.IdleOpacity);
                Assert.Equal("asset", File.ReadAllText(asset));
                // A fresh Repository sees the imported name, so the import was also written to
                // disk.
                Assert.Equal(name, new Repository(dir.Path).State.Classes[0].Name);
                // Importing first saves the current data as a single before-import-*.zip.
                Assert.Single(Directory.GetFiles(dir.Path, "before-import-*.zip"));
            }
        }

        [Fact]
        public void PreviewRejectsEntriesOutsideTheFolderAndZipsWithoutState()
        {
            using (var dir = new TempFolder())
            {
                var repo = new Repository(dir.Path);
                string unsafeZip = dir.File("unsafe.zip"), empty = dir.File("empty.zip");
                // The ../x entry would land outside the data folder. The zip is rejected even
                // though it holds a valid state.json.
                using (var zip = ZipFile.Open(unsafeZip, ZipArchiveMode.Create)) { TempFolder.Entry(zip, "../x", "no"); TempFolder.Entry(zip, "state.json", Data.Json.Serialize(repo.State)); }
                // This zip has an asset but no state.json, so there is no state to preview.
                using (var zip = ZipFile.Open(empty, ZipArchiveMode.Create)) TempFolder.Entry(zip, "assets/a.txt", "a");
                Assert.ThrowsAny<Exception>(() => repo.Preview(unsafeZip));
                Assert.ThrowsAny<Exception>(() => repo.Preview(empty));
            }
        }

        [Fact]
        public void Version1FolderIsBackedUpAndMigratedOnce()
        {
            using (var dir = new TempFolder())
            {
                Directory.CreateDirectory(Path.Combine(dir.Path, "assets"));
                var old = new State { Version = 1 }; var c = Data.Demo(); old.Classes.Add(c);
                // Adds a text field, a 2 by 3 seating of six desks and an upper-case audio
                // extension, so each migration step has something to act on.
                c.Students[0].Fields["Working style"] = "Quiet"; c.Seating = V2.Rows(2, 3, 15, 0); old.Settings.TimerMedia = "song.MP3";
                File.WriteAllText(dir.File("state.json"), Data.Json.Serialize(old));
                File.WriteAllText(Path.Combine(dir.Path, "assets", "song.MP3"), "audio");
                // Opening a version-1 folder migrates it to version 3 in one go.
                var repo = new Repository(dir.Path);
                Assert.Equal(3, repo.State.Version);
                // The old class seating becomes one favourite tied to the class, holding all six
                // desks.
                var favorite = repo.State.SeatingFavorites.Single();
                Assert.Equal(c.Id, favorite.ClassId); Assert.Equal(6, favorite.Furniture.Count);
                var kinds = repo.State.Classes[0].Attributes.ToDictionary(a => a.Name, a => a.Kind);
                // Skill is typed as a rating, and the added Working style field as a category.
                Assert.Equal("Rating", kinds["Skill"]); Assert.Equal("Category", kinds["Working style"]);
                // The .MP3 extension is matched regardless of case, so the media becomes timer
                // music and the background stays empty.
                Assert.Equal("song.MP3", repo.State.Settings.TimerMusic); Assert.Equal("", repo.State.Settings.TimerBackground);
                // The pre-migration backup holds the untouched version-1 state and the asset.
                using (var zip = ZipFile.OpenRead(Directory.GetFiles(dir.Path, "before-v3-migration-*.zip").Single()))
                using (var reader = new StreamReader(zip.GetEntry("state.json").Open()))
                {
                    Assert.Equal(1, Data.Json.Deserialize<State>(reader.ReadToEnd()).Version);
                    Assert.NotNull(zip.GetEntry("assets/song.MP3"));
                }
                // Opening again finds version 3, so no second backup is made.
                new Repository(dir.Path);
                Assert.Single(Directory.GetFiles(dir.Path, "before-v3-migration-*.zip"));
            }
        }

        [Fact]
        public void Version2TimerMediaThatIsNotAudioBecomesTheBackground()
        {
            var state = new State { Version = 2 }; state.Settings.TimerMedia = "clip.mp4";
            // Migrate works on a State in memory. A version-2 video file moves to the background,
            // and the music falls back to Builtin.
            V3.Migrate(state);
            Assert.Equal(3, state.Version);
            Assert.Equal("clip.mp4", state.Settings.TimerBackground);
            Assert.Equal("Builtin", state.Settings.TimerMusic);
        }
    }
}
