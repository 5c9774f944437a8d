using System;
using System.IO;
using Xunit;

namespace ClassroomCompanion.Tests
{
    public class DataFolderTests
    {
        [Fact]
        public void NewFolderGetsDemoClass()
        {
            var dir = Path.Combine(Path.GetTempPath(), "cc-" + Guid.NewGuid());
            try { var repo = new Repository(dir); Assert.Single(repo.State.Classes); Assert.Equal(12, new Repository(dir).State.Classes[0].Students.Count); }
            finally { Directory.Delete(dir, true); }
        }
    }
}
