namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Attributes that can be recorded for a print job.
    /// </summary>
    public enum CommandLoader
    {
        /// <summary>
        ///     Printer system type.
        /// </summary>
        PrinterSystemType,

        /// <summary>
        ///     The software (such as print driver) name and version.
        /// </summary>
        Software,

        /// <summary>
        ///     Information about the version of the control file.
        /// </summary>
        ControlFileVersion,

        /// <summary>
        ///     Control File name sent to the printer.
        /// </summary>
        ControlFileName,

        /// <summary>
        ///     Browse charge sheet for this job.
        /// </summary>
        BrowseChargeSheet,

        /// <summary>
        ///     Browse data file.
        /// </summary>
        BrowseDataFile,

        /// <summary>
        ///     Cover sheet (the first page of the banner) for this job.
        /// </summary>
        CoverSheet,

        /// <summary>
        ///     Color plane name.
        /// </summary>
        ColorPlane,

        /// <summary>
        ///     If true, Ghostscript dropped one or more showpage.
        /// </summary>
        DroppedShowpage
    }
}
