/*
 * Holds one shared severity trace source, created once and exposed through a read-only property.
 */
using PRIRORA.Severity;

namespace PRIRORA.Assigner
{
    internal static class Tracing
    {
        private static readonly SeverityTraceSource source = new SeverityTraceSource("EnumToSwitch");

        public static SeverityTraceSource Source
        {
            get { return source; }
        }
    }
}
