using System.Collections.Generic;
using PRIRORA.ConfigImportExport.ViewModels;
using Xunit;

namespace PRIRORA.Tests.ConfigImportExportViewModels
{
    /// <summary>
    /// The import's path search, as the import target runs it when path names carry their format:
    /// names whose suffixes spell a format's legs become one path of that format, the rest mono.
    /// </summary>
    public class MultiLegPathSearcherTests
    {
        [Fact]
        public void LegSuffixesJoinNamesIntoOneFormattedPath()
        {
            var paths = new MultiLegPathSearcher().FindMultiLegPaths(new List<string> { "Vox L", "Vox R", "Kick" });

            Assert.Equal(2, paths.Count);
            Assert.Equal("Vox", paths[0].Name);
            Assert.Equal(2, paths[0].FormatIdData.NumComponents);
            Assert.Equal("Kick", paths[1].Name);
            Assert.Equal(1, paths[1].FormatIdData.NumComponents);
        }
    }
}
