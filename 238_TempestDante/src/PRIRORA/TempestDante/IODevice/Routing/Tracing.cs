/*
 * Provides one shared severity trace source that routing code in this namespace can log through.
 */
using PRIRORA.Severity;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    public static class Tracing
    {
        public static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource("TempestDante.IODevice.Routing");
    }
}
