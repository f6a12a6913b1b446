using System.Diagnostics;

namespace PRIRORA.Severity
{
    /// <summary>
    /// Class of static to standardize messages.
    /// </summary>
    public static class TemplateCollectionServerLayout
    {
        /// <summary>
        /// Class that standardizes about actions of the user.
        /// </summary>
        public static PRIRORA.Severity.SeverityTraceSource UserActionTrace { get; private set; }
        /// <summary>
        /// Class that standardizes about events of the software's system.
        /// </summary>
        public static PRIRORA.Severity.SeverityTraceSource SystemEventTrace { get; private set; }

        /// <summary>
        /// Class that standardizes about actions of the user.
        /// </summary>
        public static PRIRORA.Severity.SeverityTraceSource UserActionAlwaysTrace { get; private set; }
        /// <summary>
        /// Class that standardizes about events of the software's system.
        /// </summary>
        public static PRIRORA.Severity.SeverityTraceSource SystemEventAlwaysTrace { get; private set; }

        /// <summary>
        /// The two "Always" sources differ only in the last constructor argument, false instead of
        /// true.
        /// </summary>
        static TemplateCollectionServerLayout()
        {
            UserActionTrace = new PRIRORA.Severity.SeverityTraceSource("UserAction", SourceLevels.Information, true, true);
            SystemEventTrace = new PRIRORA.Severity.SeverityTraceSource("SystemEvent", SourceLevels.Information, true, true);
            UserActionAlwaysTrace = new PRIRORA.Severity.SeverityTraceSource("UserActionAlways", SourceLevels.Information, true, false);
            SystemEventAlwaysTrace = new PRIRORA.Severity.SeverityTraceSource("SystemEventAlways", SourceLevels.Information, true, false);
        }

        /// <summary>
        /// Calling this empty method forces the static constructor to run, so all four sources
        /// exist before first use.
        /// </summary>
        public static void PrintStub()
        {
        }
    }
}
