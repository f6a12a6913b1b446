using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
    /// <summary>
    /// Implements a <see cref="FileMetadataReader"/> to give the PatchRouting program access to it's file system.
    /// </summary>
    class ConfigTypeDirectoryManager : FileMetadataReader
    {
        #region Construction
        public ConfigTypeDirectoryManager()
        {
        }
        #endregion // Construction

        /// <summary>
        /// Returns the item without any extensions
        /// </summary>
        protected override string GetNameWithoutExtensions(string itemName)
        {
            // Only the last extension is removed, so "a.b.csv" becomes "a.b".
            return FileExtensionUtilsEx.GetNameWithoutFinalExtension(itemName);
        }

        protected override string GetSystemTemplatesDirPath()
        {
            return ProcessUtil.ExecutableDirectory;
        }
    }
}
