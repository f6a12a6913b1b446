/*
 * Exposes one static severity trace source, created once, through which library code writes its
 * diagnostics.
 */
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib
{
    internal static class Tracing
    {
        public static SeverityTraceSource Trace { get { return traceSource; } }
        static readonly SeverityTraceSource traceSource = new SeverityTraceSource("EnumToReal");
    }
}
