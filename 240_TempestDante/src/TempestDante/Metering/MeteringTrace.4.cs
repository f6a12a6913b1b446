/*
 * Holds one shared trace source named after the metering namespace.
 */
using PRIRORA.Severity;

namespace TempestDante.Metering
{
    internal static class MeteringTrace
    {
        public static readonly SeverityTraceSource Source = new SeverityTraceSource("TempestDante.Metering");
    }
}
