namespace RecallableRouting
{
    using PRIRORA.TalbeVik.FileSystem;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Finds the template by name.
    /// </summary>
    internal class MemoryTokenConditionSet : FileMetadataReader
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryTokenConditionSet"/> class.
        /// </summary>
        public MemoryTokenConditionSet()
        {
        }

        /// <summary>
        /// Gets the name of the file without extension.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        protected override string GetNameWithoutExtensions(string itemName)
        {
            // Only the last extension is removed, so "a.b.csv" gives "a.b".
            return FileExtensionUtilsEx.GetNameWithoutFinalExtension(itemName);
        }

        /// <summary>
        /// Gets the system templates dir path.
        /// </summary>
        protected override string GetSystemTemplatesDirPath()
        {
            // System templates are looked up in the executable's own directory.
            return ProcessUtil.ExecutableDirectory;
        }
    }
}
