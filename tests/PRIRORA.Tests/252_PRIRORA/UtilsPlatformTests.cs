using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using PRIRORA.UtilsLib.Platform.Composition;
using Xunit;

namespace PRIRORA.Tests.UtilsPlatform
{
    public interface ITestBootstrapPart : IServerBootstrapComponent
    {
    }

    [Export(typeof(ITestBootstrapPart))]
    public class TestBootstrapPart : ServerBootstrapComponent, ITestBootstrapPart
    {
        public static int Constructed;

        public TestBootstrapPart()
        {
            Constructed++;
        }
    }

    public class CompositionTests
    {
        static readonly string TestAssembly = typeof(CompositionTests).Assembly.Location;

        [Fact]
        public void BootstrapPartsInTheFolderAreFoundAndConstructed()
        {
            var catalog = new SafeDirectoryCatalog(Path.GetDirectoryName(TestAssembly), Path.GetFileName(TestAssembly));
            using (var container = new CompositionContainer(catalog))
            using (var importer = new InitComponentImporter<ITestBootstrapPart>())
            {
                int before = TestBootstrapPart.Constructed;

                container.ComposeParts(importer);

                Assert.IsType<TestBootstrapPart>(importer.Components.Single());
                Assert.Equal(before + 1, TestBootstrapPart.Constructed);
            }
        }

        [Fact]
        public void FilesThatAreNotAssembliesAreSkippedButAMissingFolderIsAnError()
        {
            var folder = Path.Combine(Path.GetTempPath(), "prirora-catalog-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "broken.dll"), "not an assembly");

                using (var catalog = new SafeDirectoryCatalog(folder))
                {
                    Assert.Empty(catalog.Parts);
                }

                Assert.Throws<InvalidOperationException>(() => new SafeDirectoryCatalog(Path.Combine(folder, "missing")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
