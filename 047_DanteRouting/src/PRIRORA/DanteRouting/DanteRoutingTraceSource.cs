/*
 * Provides one shared severity trace source for the signal router, created at Warning level.
 */
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.DanteRouting
{
    public static class DanteRoutingTraceSource
    {
        public static readonly SeverityTraceSource Trace = new SeverityTraceSource(
            "DanteRouting.DanteSignalRouter",
            SourceLevels.Warning);
    }
}
