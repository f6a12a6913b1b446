/*
 * Holds the one shared trace source, TempestDante.Metering, that Subscriber writes to.
 */
using PRIRORA.Severity;

namespace PRIRORA.TempestDante.Metering
{
    internal static class Tracer
    {
        public static readonly SeverityTraceSource Source = new SeverityTraceSource("TempestDante.Metering");
    }
}
