/*
 * Supplies a file-metadata reader whose name stripping delegates to GetNameWithoutFinalExtension.
 * It reports the running executable's directory as the location of system templates.
 */
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;

namespace RecallableRouting
{
    class ConfigTreeDatabaseEditor : FileMetadataReader
    {
        public ConfigTreeDatabaseEditor()
        {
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
