/*
 * Holds one shared SeverityTraceSource named "DspIO", created once with the class and exposed as a
 * static field.
 */
using PRIRORA.Severity;

namespace DspIO
{
    public static class WindowInvokerRegistryTree
    {
        #region trace source

        public static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("DspIO", true);

        #endregion
    }
}
