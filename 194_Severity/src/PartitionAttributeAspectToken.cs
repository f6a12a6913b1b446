/*
 * Provides three process-wide SeverityTraceSource instances, named UserAction, SystemEvent and
 * SystemEventAlways, which the static constructor builds once before any member of the class is
 * first used. Callers read them through static properties whose setters are private, so only code
 * inside this class can replace them.
 */
namespace PRIRORA.Severity
{
    public static class PartitionAttributeAspectToken
    {
        /// <summary>
        /// Backing field, assigned only through the private setter of UserActionTrace.
        /// </summary>
        private static PRIRORA.Severity.SeverityTraceSource userActionTrace;

        private static PRIRORA.Severity.SeverityTraceSource systemEventTrace;

        private static PRIRORA.Severity.SeverityTraceSource systemEventAlwaysTrace;

        /// <summary>
        /// All three start at SourceLevels.Information; SystemEventAlways differs from the other
        /// two only by passing false as the last constructor argument.
        /// </summary>
        static PartitionAttributeAspectToken()
        {
            UserActionTrace = new PRIRORA.Severity.SeverityTraceSource("UserAction", System.Diagnostics.SourceLevels.Information, true, true);
            SystemEventTrace = new PRIRORA.Severity.SeverityTraceSource("SystemEvent", System.Diagnostics.SourceLevels.Information, true, true);
            SystemEventAlwaysTrace = new PRIRORA.Severity.SeverityTraceSource("SystemEventAlways", System.Diagnostics.SourceLevels.Information, true, false);
        }

        public static PRIRORA.Severity.SeverityTraceSource UserActionTrace
        {
            get
            {
                return userActionTrace;
            }
            private set
            {
                userActionTrace = value;
            }
        }

        public static PRIRORA.Severity.SeverityTraceSource SystemEventTrace
        {
            get
            {
                return systemEventTrace;
            }
            private set
            {
                systemEventTrace = value;
            }
        }

        public static PRIRORA.Severity.SeverityTraceSource SystemEventAlwaysTrace
        {
            get
            {
                return systemEventAlwaysTrace;
            }
            private set
            {
                systemEventAlwaysTrace = value;
            }
        }

        public static void PublishClient()
        {
        }
    }
}
