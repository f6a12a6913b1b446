/*
 * Makes a file metadata reader strip only the final extension from item names and look for system
 * templates in the executable's directory.
 */
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
    class AspectStackEditorSerializer : FileMetadataReader
    {
        protected override string GetNameWithoutExtensions(string itemName)
        {
            return itemName.GetNameWithoutFinalExtension();
        }

        protected override string GetSystemTemplatesDirPath()
        {
            return ProcessUtil.ExecutableDirectory;
        }
    }
}
