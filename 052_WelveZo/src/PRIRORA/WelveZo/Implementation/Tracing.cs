using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// There is one shared trace source for this library, named after its namespace.
    /// </summary>
    public static class Tracing
    {
        /// <summary>
        /// A trace source for providing information to developers in debug/release mode so that we can better
        /// trace bugs.
        /// </summary>
        public static readonly TraceSource TraceSource = new SeverityTraceSource("WelveZo.Implementation");
    }
}
