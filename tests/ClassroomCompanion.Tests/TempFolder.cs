using System;
using System.IO;
using System.IO.Compression;

namespace ClassroomCompanion.Tests
{
    /// <summary>A fresh folder under the temp path, deleted on Dispose, and a zip entry writer.</summary>
    public sealed class TempFolder : IDisposable
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cc-tests-" + Guid.NewGuid());
        public string File(string name) { return System.IO.Path.Combine(Path, name); }
        public static void Entry(ZipArchive zip, string name, string text) { using (var w = new StreamWriter(zip.CreateEntry(name).Open())) w.Write(text); }
        public void Dispose() { if (Directory.Exists(Path)) Directory.Delete(Path, true); }
    }
}
