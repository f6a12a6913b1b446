using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.FileBrowser
{
    /// <summary>
    /// Turns what the file browser function sends into what the panes show.
    /// </summary>
    public static class DisplayConversion
    {
        private const string NewFolderName = "New Folder";

        /// <summary>
        /// One selectable disk per drive; the drive that holds the browsed folder is selected.
        /// </summary>
        public static List<SelectableDiskInfoViewModel> GetSelectableDisks(IEnumerable<DriveItem> drives,
            DirItem browseDir)
        {
            return drives.Select(drive => new SelectableDiskInfoViewModel(drive.SystemName)
                                          {
                                              Selected = (browseDir != null) && string.Equals(drive.SystemName,
                                                             browseDir.ItemRoot, StringComparison.OrdinalIgnoreCase)
                                          }).ToList();
        }

        /// <summary>
        /// "New Folder", or the first of "New Folder 1", "New Folder 2", ... that no item of the
        /// folder is named (names compared without case, as the file system does).
        /// </summary>
        public static string GetNextUniqueFolderName(IEnumerable<FileSystemNodeViewModel> dirContents)
        {
            var names = new HashSet<string>((dirContents ?? Enumerable.Empty<FileSystemNodeViewModel>())
                .Select(node => node.Name).Where(name => name != null), StringComparer.OrdinalIgnoreCase);
            var folderName = NewFolderName;
            for (var i = 1; names.Contains(folderName); i++)
            {
                folderName = NewFolderName + " " + i.ToString(CultureInfo.InvariantCulture);
            }

            return folderName;
        }

        /// <summary>
        /// A bare file name (no suffix) that, with the suffix, names no item of the folder: the name itself,
        /// else the first of "name 1", "name 2", .... ignoreCase compares the names as the file system does
        /// (181's patch browser, whose Save As rule compares without case); otherwise they must match exactly.
        /// </summary>
        public static string GetUniqueFileName(this IEnumerable<FileSystemNodeViewModel> dirContents, string name,
            string suffix, bool ignoreCase)
        {
            var names = new HashSet<string>((dirContents ?? Enumerable.Empty<FileSystemNodeViewModel>())
                .Select(node => node.Name).Where(itemName => itemName != null),
                ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
            var fileName = name;
            for (var i = 1; names.Contains(fileName + suffix); i++)
            {
                fileName = name + " " + i.ToString(CultureInfo.InvariantCulture);
            }

            return fileName;
        }
    }
}
