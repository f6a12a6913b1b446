/*
 * Holds one shared severity trace source, named for the metering namespace, for metering code.
 */
using PRIRORA.Severity;

namespace TempestDante.Metering
{
    internal static class MeteringUtils
    {
        public static readonly SeverityTraceSource SeveritySource = new SeverityTraceSource("TempestDante.Metering");
    } // MeteringUtils
} // TempestDante.Metering
