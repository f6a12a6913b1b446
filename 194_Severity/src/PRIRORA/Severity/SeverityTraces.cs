using System.Diagnostics;

namespace PRIRORA.Severity
{
    /// <summary>
    /// Provide a high level static class to manage the various SeverityTraceSources
    /// </summary>
    public static class SeverityTraces
    {
        /// <summary>
        /// Used to record all user generated steps performed on the machine (INFO level) to the special trace file
        /// </summary>
        public static SeverityTraceSource UserActionTrace { get; private set; }

        /// <summary>
        /// Used to record non-user generated steps performed on the machine (INFO level) to the special trace file
        /// </summary>
        public static SeverityTraceSource SystemEventTrace { get; private set; }

        /// <summary>
        /// Used to record all user generated steps performed on the machine (INFO level) to the special trace file
        /// </summary>
        public static SeverityTraceSource UserActionAlwaysTrace { get; private set; }

        /// <summary>
        /// Used to record non-user generated steps performed on the machine (INFO level) to the special trace file
        /// </summary>
        public static SeverityTraceSource SystemEventAlwaysTrace { get; private set; }

        /// <summary>
        /// All four sources use the Information level; the Always variants differ from the others
        /// only in the fourth constructor argument.
        /// </summary>
        static SeverityTraces()
        {
            UserActionTrace = new SeverityTraceSource("UserAction", SourceLevels.Information, true, true);
            SystemEventTrace = new SeverityTraceSource("SystemEvent", SourceLevels.Information, true, true);
            UserActionAlwaysTrace = new SeverityTraceSource("UserActionAlways", SourceLevels.Information, true, false);
            SystemEventAlwaysTrace = new SeverityTraceSource("SystemEventAlways", SourceLevels.Information, true, false);
        }

        /// <summary>
        /// Calling this empty method makes sure the static constructor has run, so all four sources
        /// exist before the first trace is written.
        /// </summary>
        public static void Init() { return; }
    }
}
