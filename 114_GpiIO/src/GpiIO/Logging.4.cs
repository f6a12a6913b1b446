/*
 * Holds one shared trace source named GpiIO, which ActionTokenRegistryTree exposes for logging.
 */
using PRIRORA.Severity;

namespace PRIRORA.GpiIO
{
    internal static class Logging
    {
        public static readonly SeverityTraceSource Source =
            new SeverityTraceSource("GpiIO", true);
    }
}
