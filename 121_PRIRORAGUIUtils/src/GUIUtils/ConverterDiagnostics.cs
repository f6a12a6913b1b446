namespace GUIUtils
{
    /// <summary>
    /// This static class shares the diagnostic stream
    /// used by the GUI value converters.
    /// </summary>
    static class ConverterDiagnostics
    {
        /// <summary>
        /// All converters write to this one named stream, so a listener configured for "Converters"
        /// sees their errors together.
        /// </summary>
        public static PRIRORA.Severity.SeverityTraceSource Source
            = new PRIRORA.Severity.SeverityTraceSource("Converters", true);
    }
}
