using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.Platform;

namespace PatchRouting
{
    /// <summary>
    /// Class to find file attributes.
    /// </summary>
    class OutlineHelperOutlineAttribute : FileMetadataReader
    {
        /// <summary>
        /// Gets differing name without extensions.
        /// </summary>
        /// <param name="itemName">name of file to get name without extensions for</param>
        /// <returns>The name without extensions</returns>
        protected override string GetNameWithoutExtensions(string itemName)
        {
            // Only the final extension is removed, so "a.b.csv" becomes "a.b".
            return FileExtensionUtilsEx.GetNameWithoutFinalExtension(itemName);
        }

        /// <summary>
        /// Gets differing system file templates directory path.
        /// </summary>
        /// <returns> System file templates directory path</returns>
        protected override string GetSystemTemplatesDirPath()
        {
            // Templates are read from the executable's own directory.
            return PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory;
        }
    }
}
