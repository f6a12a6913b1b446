/*
 * Specializes FileMetadataReader by delegating name trimming to
 * FileExtensionUtilsEx.GetNameWithoutFinalExtension and by using the executable's directory as the
 * system templates directory.
 */
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.Platform.FileSystem;

namespace PatchRouting
{
    internal class ResourceConverterDriveConverter : FileMetadataReader
    {
        public ResourceConverterDriveConverter()
        { }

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
