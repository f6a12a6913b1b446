using PRIRORA.Severity;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// A collection of properties for tracing and configuring options
    /// </summary>
    internal static class NodeOptions
    {
        /// <summary>
        /// Shared by every user of NodeOptions. It is created once, when the class is first used.
        /// </summary>
        private static readonly SeverityTraceSource _t = new SeverityTraceSource("EnumToSwitch");
        public static SeverityTraceSource Trace { get { return _t; } } ///< The trace source to use for displaying messages
    }
}
