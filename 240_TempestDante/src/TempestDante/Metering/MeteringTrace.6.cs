using PRIRORA.Severity;
namespace TempestDante.Metering
{
    /// <summary>
    /// Global logging facilities used by the metering code.
    /// </summary>
    internal static class MeteringTrace
    {
        /// <summary>
        /// The trace source available
        /// to the metering code.
        /// </summary>
        public static readonly SeverityTraceSource Source =
            new SeverityTraceSource("TempestDante.Metering");
    }
}
