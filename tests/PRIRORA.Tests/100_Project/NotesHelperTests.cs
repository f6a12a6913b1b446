using System;
using System.IO;
using PRIRORA.ProjectLib;
using Xunit;

namespace PRIRORA.Tests.ProjectLib
{
    public class NotesHelperTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "100-notes-" + Guid.NewGuid().ToString("N"));
        private readonly NotesHelper notes = new NotesHelper();

        public NotesHelperTests() => Directory.CreateDirectory(root);

        public void Dispose() => Directory.Delete(root, true);

        [Fact]
        public void ExportedNotesFileReadsBackAndAMissingOrBrokenFileReadsEmpty()
        {
            var file = Path.Combine(root, "export.xml");
            var broken = Path.Combine(root, "broken.xml");
            File.WriteAllText(broken, "<ArchiveNotes><UserEditable");

            notes.WriteUserNotesToXmlFile(file, "Band A, Band B");

            Assert.Equal("Band A, Band B", notes.ReadUserNotesFromXmlFile(file));
            Assert.Equal("", notes.ReadUserNotesFromXmlFile(Path.Combine(root, "none.xml")));
            Assert.Equal("", notes.ReadUserNotesFromXmlFile(broken));
        }
    }
}
