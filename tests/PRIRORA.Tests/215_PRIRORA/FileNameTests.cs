using System;
using System.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Platform.FileSystem;
using Xunit;

namespace PRIRORA.Tests.TalbeVikPlatform
{
    public class FileNameTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "215-names-" + Guid.NewGuid().ToString("N"));

        public FileNameTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "Templates", "Mix"));
            Directory.CreateDirectory(Path.Combine(root, "Shows"));
            File.WriteAllText(Path.Combine(root, "Shows", "gig.v2.show"), "");
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>A metadata reader as a caller makes one: the final extension is dropped.</summary>
        private class ShowMetadataReader : FileMetadataReader
        {
            private readonly string templates;

            public ShowMetadataReader(string templates)
            {
                this.templates = templates;
            }

            protected override string GetNameWithoutExtensions(string itemName)
            {
                return itemName.GetNameWithoutFinalExtension();
            }

            protected override string GetSystemTemplatesDirPath()
            {
                return templates;
            }
        }

        private class LastDotNames : DisplayNameCreator
        {
            public override void MakeDisplayName(DirItem di)
            {
                SetNameAndExtension(di, di.ItemName.LastIndexOf('.'));
            }
        }

        [Fact]
        public void ExtensionsAreTakenFromTheRightEnd()
        {
            Assert.Equal("A", "A.B.C".GetNameWithNoExtensions());
            Assert.Equal("A.B", "A.B.C".GetNameWithoutFinalExtension());
            Assert.Equal(".C", "A.B.C".GetLastExtension());
            Assert.Equal(".B.C", "A.B.C".GetAllExtensions());
            Assert.Equal("README", "README".GetNameWithNoExtensions());
            Assert.Equal("", "README".GetLastExtension());
        }

        [Fact]
        public void SpecificExtensionIsRemovedOnlyAtTheEndAndNotWhenItIsTheWholeName()
        {
            Assert.Equal("a.show", "a.show.show".RemoveSpecificExtensionFromEnd(".show"));
            Assert.Equal("a.show.bak", "a.show.bak".RemoveSpecificExtensionFromEnd(".show"));
            Assert.Equal(".show", ".show".RemoveSpecificExtensionFromEnd(".show"));
        }

        [Fact]
        public void FilesGetADisplayNameAndTemplateFoldersAreMarked()
        {
            var reader = new ShowMetadataReader(Path.Combine(root, "Templates"));

            var file = reader.GetMetadata(new DirItem(new FileInfo(Path.Combine(root, "Shows", "gig.v2.show"))));
            var template = reader.GetMetadata(new DirItem(new DirectoryInfo(Path.Combine(root, "Templates", "Mix"))));
            var shows = reader.GetMetadata(new DirItem(new DirectoryInfo(Path.Combine(root, "Shows"))));

            Assert.Equal("gig.v2", file.DisplayName);
            Assert.True(template.IsSystemTemplateItem);
            Assert.False(shows.IsSystemTemplateItem);
        }

        [Fact]
        public void DisplayNameSplitsFilesButNotFolders()
        {
            var file = new DirItem(new FileInfo(Path.Combine(root, "Shows", "gig.v2.show")));
            var noDot = new DirItem { ItemName = "README", Attributes = FileAttributes.Normal };
            var folder = new DirItem(new DirectoryInfo(Path.Combine(root, "Shows")));
            var creator = new LastDotNames();

            creator.MakeDisplayName(file);
            creator.MakeDisplayName(noDot);
            creator.MakeDisplayName(folder);

            Assert.Equal("gig.v2", file.ItemNameWithoutExtension);
            Assert.Equal(".show", file.FileExtension);
            Assert.Equal("README", noDot.ItemNameWithoutExtension);
            Assert.Equal("", noDot.FileExtension);
            Assert.Equal("", folder.FileExtension);
        }
    }
}
