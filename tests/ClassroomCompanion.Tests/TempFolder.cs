using System;
using System.IO;

namespace ClassroomCompanion.Tests
{
    /// <summary>A fresh folder under the temp path, deleted on Dispose.</summary>
    public sealed class TempFolder : IDisposable
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cc-tests-" + Guid.NewGuid());
        public string File(string name) { return System.IO.Path.Combine(Path, name); }
        public void Dispose() { if (Directory.Exists(Path)) Directory.Delete(Path, true); }
    }
}
