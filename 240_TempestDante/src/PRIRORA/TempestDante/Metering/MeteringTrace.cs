using PRIRORA.Severity;

namespace PRIRORA.TempestDante.Metering
{
    /// <summary>
    /// Holds the trace source of the metering infrastructure.
    /// </summary>
    internal static class MeteringTrace
    {
        /// <summary>
        /// Statically initialized trace source for the metering infrastructure to log to.
        /// </summary>
        public static readonly SeverityTraceSource Source = new SeverityTraceSource("TempestDante.Metering");
    }
}
