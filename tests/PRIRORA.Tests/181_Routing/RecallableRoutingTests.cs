using System;
using System.IO;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.FileBrowser;
using Xunit;

namespace PRIRORA.Tests.RoutingViewModels
{
    /// <summary>
    /// The patch routing browser (RecallableRoutingViewModel) suggests its Save As name as
    /// DisplayConversion.GetUniqueFileName over its left pane's listing; the view model itself derives its
    /// name rule from WPF's ValidationRule, which Mono lacks, so the naming is joined here as it joins it:
    /// the listing of a real folder made into the panes' nodes.
    /// </summary>
    public class RecallableRoutingTests
    {
        [Fact]
        public void ThePatchBrowsersSuggestedNameIsTheFirstThatNoCsvOfTheFolderHasWithoutCase()
        {
            var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "RecallableRoutingTests." + Guid.NewGuid().ToString("N")));
            try
            {
                File.WriteAllText(Path.Combine(root.FullName, "Gala Input Patch.csv"), "");
                File.WriteAllText(Path.Combine(root.FullName, "gala input patch 1.CSV"), "");
                File.WriteAllText(Path.Combine(root.FullName, "Gala Input Patch 2.txt"), "");
                var nodes = new FsNodeViewModelCreator().MakeFsNodeVms(root.GetFileSystemInfos()
                    .Select(info => info is FileInfo file ? new DirItem(file) : new DirItem((DirectoryInfo)info)));

                Assert.Equal("Gala Input Patch 2", DisplayConversion.GetUniqueFileName(nodes, "Gala Input Patch", ".csv", true));
                Assert.Equal("Gala Input Patch 1", DisplayConversion.GetUniqueFileName(nodes, "Gala Input Patch", ".csv", false));
            }
            finally
            {
                root.Delete(true);
            }
        }
    }
}
