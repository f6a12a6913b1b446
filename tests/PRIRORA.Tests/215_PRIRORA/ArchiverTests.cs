using System;
using System.IO;
using System.Linq;
using System.Text;
using PRIRORA.TalbeVik.Platform.FileSystem;
using Xunit;

namespace PRIRORA.Tests.TalbeVikPlatform
{
    public class ArchiverTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "215-zip-" + Guid.NewGuid().ToString("N"));
        private readonly Archiver archiver = new Archiver();

        public ArchiverTests()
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
        public void ZippedDirectoryUnzipsAndKeepsItsComment()
        {
            var zip = Path.Combine(root, "show.zip");
            archiver.Zip(zip, MakeDir("show", "a.txt", "b.txt"), "backup of show");
            archiver.UnZip(zip, Path.Combine(root, "out"));

            Assert.Equal("backup of show", archiver.GetComment(zip));
            Assert.Equal("data of b.txt", File.ReadAllText(Path.Combine(root, "out", "b.txt")));

            archiver.SetComment(zip, "renamed");
            Assert.Equal("renamed", archiver.GetComment(zip));
        }

        [Fact]
        public void EntryWrittenFromAStreamIsReadBack()
        {
            var zip = Path.Combine(root, "entries.zip");
            archiver.Zip(zip, MakeDir("seed", "seed.txt"));

            archiver.WriteZipEntryViaStream(zip, "notes/n.txt", new MemoryStream(Encoding.UTF8.GetBytes("note")));
            var read = new MemoryStream();
            archiver.ReadZipEntryToStream(zip, "notes/n.txt", read);

            Assert.True(archiver.ZipEntryExists(zip, "notes/n.txt"));
            Assert.False(archiver.ZipEntryExists(zip, "notes/other.txt"));
            Assert.Equal("note", Encoding.UTF8.GetString(read.ToArray()));
        }

        [Fact]
        public void StreamDatasSkipNamesNotInTheArchiveAndStartAtTheBeginning()
        {
            var zip = Path.Combine(root, "datas.zip");
            archiver.Zip(zip, MakeDir("d", "x.txt"));

            var datas = archiver.TryGetZipEntryStreamDatas(zip, new[] { "x.txt", "missing.txt" }).ToList();

            Assert.Single(datas);
            Assert.Equal("x.txt", datas[0].ZipEntryPathName);
            Assert.Equal("data of x.txt", new StreamReader(datas[0].ZipEntryStream).ReadToEnd());
        }

        [Fact]
        public void EmptyOrMissingDirectoryIsNotZipped()
        {
            var zip = Path.Combine(root, "empty.zip");
            Assert.ThrowsAny<FileOpException>(() => archiver.Zip(zip, MakeDir("empty")));
            Assert.ThrowsAny<FileOpException>(() => archiver.Zip(zip, Path.Combine(root, "nowhere")));
            Assert.False(File.Exists(zip));
        }

        [Fact]
        public void MissingArchiveFailsAsAZipErrorExceptForTheComment()
        {
            var zip = Path.Combine(root, "absent.zip");

            var ex = Assert.ThrowsAny<FileOpException>(() => archiver.ReadZipEntryToStream(zip, "a", new MemoryStream()));
            Assert.IsType<FileNotFoundException>(ex.InnerException);
            Assert.ThrowsAny<FileOpException>(() => archiver.UnZip(" ", root));
            Assert.Equal("", archiver.GetComment(zip));
        }

        [Fact]
        public void MissingEntryIsReportedAsNotFound()
        {
            var zip = Path.Combine(root, "one.zip");
            archiver.Zip(zip, MakeDir("one", "only.txt"));

            var ex = Assert.ThrowsAny<FileOpException>(() => archiver.ReadZipEntryToStream(zip, "other.txt", new MemoryStream()));
            Assert.IsType<FileNotFoundException>(ex.InnerException);
        }
    }
}
