/*
 * Specializes FileMetadataReader with two overrides: item names are trimmed through
 * FileExtensionUtilsEx.GetNameWithoutFinalExtension, and the system templates directory is taken
 * from ProcessUtil.ExecutableDirectory.
 */
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
    internal class PartitionStackActivityQueue : FileMetadataReader
    {
        public PartitionStackActivityQueue()
        {
            // no code here
        }

        protected override string GetNameWithoutExtensions(string itemName)
        {
            return FileExtensionUtilsEx.GetNameWithoutFinalExtension(itemName);
        }

        protected override string GetSystemTemplatesDirPath()
        {
            return ProcessUtil.ExecutableDirectory;
        }
    }
}
