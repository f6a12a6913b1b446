/*
 * Exposes one shared SeverityTraceSource named "GpiIO" to code within this assembly.
 */
using PRIRORA.Severity;

namespace PRIRORA.GpiIO
{
    internal static class StubQueueMethodTree {
        public static readonly SeverityTraceSource outputCollection = new SeverityTraceSource("GpiIO");
    }
}
