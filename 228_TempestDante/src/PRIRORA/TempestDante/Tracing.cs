using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.TempestDante
{
    /// <summary>
    /// Exported TraceSources for configuring TempestDante's.
    /// </summary>
    public static class Tracing
    {
        /// <summary>
        /// Severity – TraceSource for system events such as startup and
        /// shutdown of a service.
        /// </summary>
        public static readonly TraceSource SystemEventsTraceSource =
            SeverityTraces.SystemEventTrace;
    }
}
