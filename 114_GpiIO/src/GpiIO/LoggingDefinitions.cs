namespace PRIRORA.GpiIO
{
    /// <summary>
    /// Holds the trace source used by this assembly.
    /// </summary>
    internal static class LoggingDefinitions 
    {
        /// <summary>
        /// The source of warning-related trace information.
        /// </summary>
        public static readonly global::PRIRORA.Severity.SeverityTraceSource TraceSource = new global::PRIRORA.Severity.SeverityTraceSource(@"GpiIO");
    }
}
