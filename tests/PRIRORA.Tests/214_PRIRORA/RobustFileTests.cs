using System;
using System.IO;
using PRIRORA.TalbeVik.RobustFile;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.TalbeVik
{
    public class RobustFileTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "214-robust-" + Guid.NewGuid().ToString("N"));
        private string FilePath => Path.Combine(dir, "options.xml");

        public RobustFileTests()
        {
            // Corrupt copies are moved into the log folder.
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            Directory.CreateDirectory(SystemFilePaths.CurrentLogFileDir);
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private void Write(string text) => RobustFile.WriteData(FilePath, path => File.WriteAllText(path, text));

        [Fact]
        public void ReadGivesTheLastWrite()
        {
            Write("first");
            Write("second");

            Assert.Equal("second", RobustFile.ReadData(FilePath, path => File.ReadAllText(path)));
        }

        [Fact]
        public void OnlyTheNewestCopiesAreKept()
        {
            Write("1");
            Write("2");
            Write("3");

            Assert.Equal(new[] { "options_2.xml", "options_3.xml" },
                Array.ConvertAll(Directory.GetFiles(dir), Path.GetFileName).OrderForTest());
        }

        [Fact]
        public void CorruptNewestCopyFallsBackToTheOlderOne()
        {
            Write("good");
            Write("bad");

            string read = RobustFile.ReadData(FilePath, path =>
            {
                var text = File.ReadAllText(path);
                if (text == "bad") throw new FileCorruptException();
                return text;
            });

            Assert.Equal("good", read);
            Assert.False(File.Exists(Path.Combine(dir, "options_2.xml")));
        }

        [Fact]
        public void ReadingWithNoCopiesThrows()
        {
            Assert.False(RobustFile.Exists(FilePath));
            Assert.Throws<FileNotFoundException>(() => RobustFile.ReadData(FilePath, path => File.ReadAllText(path)));
        }

        [Fact]
        public void AllCopiesCorruptThrowsIOException()
        {
            Write("x");
            Assert.Throws<IOException>(() => RobustFile.ReadData<string>(FilePath, (string path) => null));
        }

        [Fact]
        public void OtherReadErrorsAreNotTakenForCorruption()
        {
            Write("data");
            Assert.Throws<InvalidOperationException>(() =>
                RobustFile.ReadData<string>(FilePath, (string path) => throw new InvalidOperationException()));
            Assert.True(RobustFile.Exists(FilePath));
        }
    }

    internal static class OrderExtensions
    {
        public static string[] OrderForTest(this string[] names)
        {
            Array.Sort(names, StringComparer.Ordinal);
            return names;
        }
    }
}
