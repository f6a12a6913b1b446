/*
 * Specializes FileMetadataReader so that item names lose only their final extension and system
 * templates are looked up in the executable's own directory.
 */
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
    class BuilderTreeMethodTree : FileMetadataReader
    {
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
