namespace PRIRORA.TalbeVik.FileSystem
{
    /// <summary>
    /// How to treat exisiting files when writing data to a file.
    /// </summary>
    public enum WriteMode
    {
        /// <summary>
        /// Do not overwrite files, report error
        /// </summary>
        NoOverWrite,

        /// <summary>
        /// overwrite files.
        /// </summary>
        ForceOverwrite
    }
}
