namespace ConfigImportExport.ViewModels
{
    /// <summary>
    /// Discriminator for which file format the system is writing.
    /// </summary>
    public enum ExportFileMode
    {
        /// <summary>
        /// Csv is the first member, so it is the value of an unset ExportFileMode.
        /// </summary>
        Csv,
        Html
    }
}
