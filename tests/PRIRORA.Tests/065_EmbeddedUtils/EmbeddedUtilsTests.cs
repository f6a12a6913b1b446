using System;
using System.IO;
using System.Reflection;
using PRIRORA.CmdInterp;
using PRIRORA.EmbeddedUtils;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.EmbeddedUtils
{
    [Collection("Console")]
    public class EmbeddedUtilsTests : IDisposable
    {
        /// <summary>
        /// Opens a suspendable file the way Create does on embedded Windows.
        /// </summary>
        private sealed class OpenedPersistentFile : PersistentFile
        {
            public OpenedPersistentFile(string path, FileMode mode, FileAccess access, FileShare share)
                : base(path, mode, access, share)
            {
            }
        }

        private readonly string path = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(path);
        }

        /// <summary>
        /// Runs the suspend or resume routine that EmbeddedConfig calls for every open persistent file.
        /// </summary>
        private static void RunForAllFiles(string routine)
        {
            typeof(PersistentFile).GetMethod(routine, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        }

        [Fact]
        public void TheEmbedInfoCommandReportsThatThisIsNotWindowsEmbedded()
        {
            Singleton<EmbeddedConfig>.Instance.Init();
            TextWriter oldOut = Console.Out;
            TextReader oldIn = Console.In;
            var output = new StringWriter();
            try
            {
                Console.SetIn(new StringReader("EMBED.INFO\n"));
                Console.SetOut(output);
                Singleton<Interp>.Instance.CmdInterpLoop();
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }

            Assert.Contains("Running on Windows Embedded: False", output.ToString());
            Assert.DoesNotContain("HORM", output.ToString());
        }

        [Fact]
        public void OffWindowsEmbeddedAFileIsOpenedAsAPlainFileStream()
        {
            using (Stream stream = PersistentFile.Create(path, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                Assert.IsType<FileStream>(stream);
                stream.WriteByte(42);
            }

            Assert.Equal(new byte[] { 42 }, File.ReadAllBytes(path));
        }

        [Fact]
        public void AnOpenPersistentFileWritesReadsAndSeeksLikeTheFileAndReleasesItWhenDisposed()
        {
            using (var stream = new OpenedPersistentFile(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                stream.Write(new byte[] { 1, 2, 3, 4 }, 1, 2);
                stream.Seek(0, SeekOrigin.Begin);

                Assert.Equal(2, stream.Length);
                Assert.Equal(2, stream.ReadByte());
                Assert.Equal(1, stream.Position);
            }

            using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
            }
            Assert.Equal(new byte[] { 2, 3 }, File.ReadAllBytes(path));
        }

        [Fact]
        public void AFileOpenedWithCreateKeepsItsDataAcrossSuspendAndResume()
        {
            using (var stream = new OpenedPersistentFile(path, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                stream.Write(new byte[] { 1, 2, 3 }, 0, 3);
                RunForAllFiles("DeleteFunction");
                stream.Write(new byte[] { 4 }, 0, 1);
                RunForAllFiles("BuildImage");
            }

            Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes(path));
        }

        [Fact]
        public void AFileClosedWhileSuspendedWritesItsDataOnResumeAndReleasesTheFile()
        {
            var stream = new OpenedPersistentFile(path, FileMode.Open, FileAccess.Write, FileShare.None);
            stream.Write(new byte[] { 1, 2 }, 0, 2);
            RunForAllFiles("DeleteFunction");
            stream.Write(new byte[] { 3 }, 0, 1);
            stream.Dispose();
            RunForAllFiles("BuildImage");

            using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
            }
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(path));
        }

        [Fact]
        public void AResumeWhileTheFileIsStillOpenKeepsWritingWhereItWas()
        {
            using (var stream = new OpenedPersistentFile(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                stream.Write(new byte[] { 1, 2, 3 }, 0, 3);
                RunForAllFiles("BuildImage");
                stream.Write(new byte[] { 4 }, 0, 1);
            }

            Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes(path));
        }
    }
}
