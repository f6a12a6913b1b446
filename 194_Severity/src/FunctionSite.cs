using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.Severity
{
    /// <summary>
    /// These trace sources output function site information whenever tracing is
    /// enabled for them
    /// </summary>
    public static class FunctionSite
    {
        /// <summary>
        /// Output function site information when UserAction tracing is enabled
        /// </summary>
        public static SeverityTraceSource UserActionTrace
        {
            get { return userActionTrace; }
            // The private setter means only this class can replace the source; the static
            // constructor is the only place that does.
            private set { userActionTrace = value; }
        }
        private static SeverityTraceSource userActionTrace;

        /// <summary>
        /// Output function site information when SystemEvent tracing is enabled
        /// </summary>
        public static SeverityTraceSource SystemEventTrace
        {
            get { return systemEventTrace; }
            private set { systemEventTrace = value; }
        }
        private static SeverityTraceSource systemEventTrace;

        /// <summary>
        /// Output function site information when SystemEventAlways tracing is enabled
        /// </summary>
        public static SeverityTraceSource SystemEventAlwaysTrace
        {
            get { return systemEventAlwaysTrace; }
            private set { systemEventAlwaysTrace = value; }
        }
        private static SeverityTraceSource systemEventAlwaysTrace;

        /// <summary>
        /// Runs once, before the first access to any member of this class. So the three properties
        /// below are already set when callers read them.
        /// </summary>
        static FunctionSite()
        {
            // All three sources use SourceLevels.Information, so events below that level are
            // filtered out.
            UserActionTrace = new SeverityTraceSource( "UserAction", SourceLevels.Information, true, true );
            SystemEventTrace = new SeverityTraceSource( "SystemEvent", SourceLevels.Information, true, true );
            // This source differs from the other two only in its last constructor argument, which
            // is false here.
            SystemEventAlwaysTrace = new SeverityTraceSource( "SystemEventAlways", SourceLevels.Information, true, false );
        }

        public static void NavigateWindow() { }
    }
}
