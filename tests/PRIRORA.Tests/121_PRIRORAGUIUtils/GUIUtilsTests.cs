using System;
using System.IO;
using System.Linq;
using PRIRORA.GUIUtils;
using Xunit;
using PageFormat = PRIRORA.GUIUtils.OverviewGuiUtils.OverviewScreenPageFormat;

namespace PRIRORA.Tests.GUIUtils
{
    /// <summary>
    /// The path-name categories (a folder each under a root, renamed by the root's Sort.txt) and the
    /// predefined names each category folder lists in its names.txt. Both are process-wide singletons.
    /// </summary>
    public class PathNameCategoryTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "GUIUtilsCategories" + Guid.NewGuid().ToString("N"));

        public PathNameCategoryTests()
        {
            Directory.CreateDirectory(Path.Combine(_root, "Drums"));
            Directory.CreateDirectory(Path.Combine(_root, "Keys"));
            Directory.CreateDirectory(Path.Combine(_root, "Vox"));
            File.WriteAllText(Path.Combine(_root, NameMapper.DefaultMapFileName), "# folder display-name\n\nVox Vocals\n");
            File.WriteAllText(Path.Combine(_root, "Drums", "names.txt"), "Kick\n\n   \nSnare\n");
            CategoryNames.Instance.Init(_root);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        [Fact]
        public void CategoriesAreTheRootsFoldersUnderTheirSortTxtNames()
        {
            Assert.Equal(new[] { CategoryNames.WildcardName, "Drums", "Keys", "Vocals" }, CategoryNames.Instance.UIFilterNames);
            Assert.Equal(Path.Combine(_root, "Vox"), CategoryNames.Instance.GetDirPathFromMappedCategoryName("Vocals"));
            Assert.False(CategoryNames.Instance.CategoryNameExists("Vox"));
            Assert.Throws<InvalidOperationException>(() => CategoryNames.Instance.GetDirPathFromMappedCategoryName("Vox"));
            Assert.Throws<FileNotFoundException>(() => CategoryNames.Instance.Init(Path.Combine(_root, "missing")));

            // Without a map file every name stands as it is.
            var noMap = NameMapper.LoadMap(Path.Combine(_root, "missing.txt"));
            Assert.Empty(noMap);
            Assert.Equal("Vox", NameMapper.GetMappedName(noMap, "Vox"));
        }

        [Fact]
        public void PredefinedNamesAreReadFromEachCategorysNamesFile()
        {
            var names = new PredefinedPathNames();
            names.Init();

            Assert.Equal(new[] { "Kick", "Snare" }, names.GetNamesForCategory("Drums"));
            // A category folder without names.txt, and an unknown category, give no names.
            Assert.Empty(names.GetNamesForCategory("Vocals"));
            Assert.Empty(names.GetNamesForCategory("Strings"));
            Assert.Equal(new[] { "Kick", "Snare" }, names.GetAllNames().OrderBy(n => n));
        }
    }

    public class OverviewPagingTests
    {
        [Fact]
        public void PagingButtonsShowPageNumbersOrTheItemRangeOfEachPage()
        {
            var items = OverviewGuiUtils.CreatePagingButtons(1, 3, PageFormat.Item, 8);
            Assert.Equal(new[] { 1, 2, 3 }, items.Select(b => b.Item1));
            Assert.Equal(new[] { "1-\u200B8", "9-\u200B16", "17-\u200B24" }, items.Select(b => b.Item2));

            Assert.Equal(new[] { "2", "3" }, OverviewGuiUtils.CreatePagingButtons(2, 3, PageFormat.Page).Select(b => b.Item2));
            // Item ranges need the page size.
            Assert.Equal(string.Empty, OverviewGuiUtils.GetPageButtonContentStr(2, PageFormat.Item));
        }
    }
}
