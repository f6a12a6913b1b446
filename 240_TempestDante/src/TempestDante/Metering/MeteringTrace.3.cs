/*
 * Holds the shared trace source used for metering diagnostics.
 */
using PRIRORA.Severity;

namespace TempestDante.Metering
{
    internal static class MeteringTrace
    {
        public static readonly SeverityTraceSource Source = new SeverityTraceSource("TempestDante.Metering");
    }
}
