/*
 * Holds one severity trace source, created once when the class is first used, and exposes it
 * read-only.
 */
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib {
    internal static class AssignerTrace {
        private static readonly SeverityTraceSource trace
                                                                                = new SeverityTraceSource("EnumToSwitch");

        public static SeverityTraceSource Trace => trace;
    }
}
