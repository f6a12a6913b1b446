using System;
using System.IO;
using System.Reflection;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Tests.RalneRenPlatform;
using Xunit;

namespace PRIRORA.Tests.ProjectLib
{
    /// <summary>
    /// The metadata reader that a show load runs first (the load's ReadMetadata makes it on the show's folder).
    /// </summary>
    public class ReadMetadataWorkElementTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "100-readmeta-" + Guid.NewGuid().ToString("N"));

        public ReadMetadataWorkElementTests() => Directory.CreateDirectory(root);

        public void Dispose() => Directory.Delete(root, true);

        private static WorkElement MakeReader(WorkElement parent, string dir)
        {
            Type type = typeof(WorkElement).Assembly.GetType("PRIRORA.ProjectLib.ReadMetadataWorkElement", true);
            return (WorkElement)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new object[] { parent, dir }, null);
        }

        [Fact]
        public void AShowFromAModelThisConsoleCannotLoadIsRefusedWithItsReason()
        {
            _ = ConsoleModelViewer.Made;
            var saved = new XmlMetadataWrapper { Metadata = new ProjectMetadata(Model.Unknown, SampleRate.Rate96000) };
            ((IPerformsFileSystemOperations)saved).SaveToFileSystem(root);
            var reader = MakeReader(new DummyWorkElement(4, "load"), root);

            var ex = Assert.ThrowsAny<InvalidOperationException>(() => reader.Run());

            Assert.StartsWith("Cannot load a showfile from Unknown on ", ex.Message);
            Assert.IsType<InvalidDataException>(ex.InnerException);
            Assert.Empty(reader.OutputData);
        }

        [Fact]
        public void AMissingShowFolderIsReportedAsMissingMetadata()
        {
            var reader = MakeReader(new DummyWorkElement(5, "load"), Path.Combine(root, "none"));

            var ex = Assert.ThrowsAny<InvalidOperationException>(() => reader.Run());

            Assert.Equal("Cannot find the metadata for this show.", ex.Message);
            Assert.IsType<DirectoryNotFoundException>(ex.InnerException);
        }

        [Fact]
        public void ShowDataNamingBankOrSwapMetadataResolvesToTheNetworkTypesClasses()
        {
            Type type = typeof(WorkElement).Assembly.GetType("PRIRORA.ProjectLib.DataResolver", true);
            var resolver = (System.Runtime.Serialization.DataContractResolver)Activator.CreateInstance(type, true);

            Assert.Equal(typeof(BankMetadata), resolver.ResolveName("BankMetadata", "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib", typeof(object), null));
            Assert.Equal(typeof(SwapMetaData), resolver.ResolveName("SwapMetaData", "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes", typeof(object), null));
        }
    }
}
