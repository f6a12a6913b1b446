namespace PRIRORA.DspIO
{
    using Severity;

    /// <summary>
    ///     Provides a warm and comforting place to store tracing information for the DspIO namespace.
    /// </summary>
    public static class Tracing
    {
        /// <summary>
        ///     Static, global DspIO TraceSource.
        /// </summary>
        public static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("DspIO");
    }
}
