using System;
using System.IO;
using System.Text;
using PRIRORA.TalbeVik.FileSystem;
using Xunit;

namespace PRIRORA.Tests.TalbeVik
{
    public class FileSystemTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "214-fs-" + Guid.NewGuid().ToString("N"));

        public FileSystemTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private string MakeDir(string name, params string[] files)
        {
            var dir = Path.Combine(root, name);
            Directory.CreateDirectory(dir);
            foreach (var file in files)
                File.WriteAllText(Path.Combine(dir, file), "data of " + file);
            return dir;
        }

        [Fact]
        public void ZippedDirectoryUnzipsWithItsComment()
        {
            var source = MakeDir("show", "a.txt", "b.txt");
            var zip = Path.Combine(root, "show.zip");
            var archiver = new Archiver();

            archiver.Zip(zip, source, "backup of show");
            archiver.UnZip(zip, Path.Combine(root, "out"));

            Assert.Equal("backup of show", archiver.GetComment(zip));
            Assert.Equal("data of b.txt", File.ReadAllText(Path.Combine(root, "out", "b.txt")));
        }

        [Fact]
        public void ZipEntryIsWrittenAndReadThroughStreams()
        {
            var zip = Path.Combine(root, "entries.zip");
            var archiver = new Archiver();
            archiver.Zip(zip, MakeDir("seed", "seed.txt"));

            archiver.WriteZipEntryViaStream(zip, "notes/n.txt", new MemoryStream(Encoding.UTF8.GetBytes("note")));
            var read = new MemoryStream();
            archiver.ReadZipEntryToStream(zip, "notes/n.txt", read);

            Assert.True(archiver.ZipEntryExists(zip, "notes/n.txt"));
            Assert.Equal("note", Encoding.UTF8.GetString(read.ToArray()));
        }

        [Fact]
        public void ZippingAnEmptyOrMissingDirectoryFails()
        {
            var archiver = new Archiver();
            Assert.ThrowsAny<FileOpException>(() => archiver.Zip(Path.Combine(root, "e.zip"), MakeDir("empty")));
            Assert.ThrowsAny<FileOpException>(() => archiver.Zip(Path.Combine(root, "m.zip"), Path.Combine(root, "missing")));
        }

        [Fact]
        public void CommentOfAnUnreadableArchiveIsEmpty()
        {
            var notZip = Path.Combine(root, "not.zip");
            File.WriteAllText(notZip, "plain text");
            Assert.Equal("", new Archiver().GetComment(notZip));
        }

        [Fact]
        public void CsvRowsReadBackWithQuotedFields()
        {
            var csv = Path.Combine(root, "rows.csv");
            using (var writer = new CsvDataWriter(csv, true))
            {
                writer.WriteRowData(new[] { "Fader 1", "a,b", "say \"hi\"" });
                writer.WriteRowData(new[] { "Fader 2", "", "x" });
            }

            var data = new CsvDataReader(csv).ReadDataFromFile().Data;

            Assert.Equal(new[] { "Fader 1", "a,b", "say \"hi\"" }, data[0]);
            Assert.Equal(new[] { "Fader 2", "", "x" }, data[1]);
        }

        [Fact]
        public void MissingCsvFileReadsAsNoData()
        {
            Assert.Null(new CsvDataReader(Path.Combine(root, "none.csv")).ReadDataFromFile());
        }

        [Serializable]
        public class Scene
        {
            public string Name;
            public System.Collections.Generic.List<string> Cues;
        }

        private static MemoryStream Binary(object value)
        {
            var s = new MemoryStream();
            new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(s, value);
            s.Position = 0;
            return s;
        }

        [Fact]
        public void BinaryEntryOfItsObjectTypeIsRead()
        {
            var data = new SerializedObjectZipHelper.ObjectData { ObjectId = "b", ObjectType = typeof(Scene), Serializer = SerializerType.Binary };

            Assert.True(data.Deserialize(Binary(new Scene { Name = "verse", Cues = new System.Collections.Generic.List<string> { "intro" } })));
            Assert.Equal("intro", ((Scene)data.TheObject).Cues[0]);
        }

        [Fact]
        public void BinaryEntryHoldingAnotherTypeIsRefused()
        {
            var data = new SerializedObjectZipHelper.ObjectData { ObjectId = "b", ObjectType = typeof(Scene), Serializer = SerializerType.Binary };

            Assert.Throws<System.Runtime.Serialization.SerializationException>(
                () => data.Deserialize(Binary(new System.Collections.Hashtable { { "Name", "verse" } })));
        }
    }
}
