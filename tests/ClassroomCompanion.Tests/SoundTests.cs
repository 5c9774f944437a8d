/*
 * Checks that AudioAssets.Ensure writes six builtin-*.wav files into a folder and leaves existing
 * files alone on a second call.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace ClassroomCompanion.Tests
{
    public class SoundTests
    {
        [Fact]
        public void SixAudibleWavFilesAreWrittenOnceAt22050Hz()
        {
            using (var dir = new TempFolder())
            {
                AudioAssets.Ensure(dir.Path);
                var files = Directory.GetFiles(dir.Path, "builtin-*.wav");
                Assert.Equal(6, files.Length);
                foreach (var file in files)
                {
                    var b = File.ReadAllBytes(file);
                    // Each file has the RIFF and WAVE tags, a value of 1 at offset 20 and a sample
                    // rate of 22050 at offset 24.
                    Assert.Equal("RIFF", Encoding.ASCII.GetString(b, 0, 4)); Assert.Equal("WAVE", Encoding.ASCII.GetString(b, 8, 4));
                    Assert.Equal(1, BitConverter.ToInt16(b, 20)); Assert.Equal(22050, BitConverter.ToInt32(b, 24));
                    // The size at offset 40 covers every byte after the 44-byte header. At least
                    // one sample byte must be non-zero, so the file is not silent.
                    Assert.Equal(b.Length - 44, BitConverter.ToInt32(b, 40));
                    Assert.Contains(b.Skip(44), x => x != 0);
                }
                // Overwriting one file and calling Ensure again shows that existing files are not
                // rewritten.
                File.WriteAllText(dir.File("builtin-bell.wav"), "kept");
                AudioAssets.Ensure(dir.Path);
                Assert.Equal("kept", File.ReadAllText(dir.File("builtin-bell.wav")));
            }
        }
    }
}
