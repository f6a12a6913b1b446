/*
 * Shared trace source named TempestDante.Metering, which MeteringSubscriber writes its events to.
 */
using System.Diagnostics;
using PRIRORA.Severity;

namespace TempestDante.Metering
{
    internal static class MeteringTrace
    {
        public static readonly TraceSource Source = new SeverityTraceSource("TempestDante.Metering", true);
    }
}
