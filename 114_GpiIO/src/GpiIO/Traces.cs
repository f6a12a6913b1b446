namespace PRIRORA.GpiIO
{
    using PRIRORA.Severity;

    /// <summary>
    /// Trace sources of this assembly.
    /// </summary>
    internal static class Traces
    {
        /// <summary>
        /// The GPI IO trace source.
        /// </summary>
        public static readonly SeverityTraceSource GpiIO = new SeverityTraceSource("GpiIO");
    }
}
