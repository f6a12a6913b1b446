/*
 * Provides four shared SeverityTraceSource instances. The static constructor builds them once,
 * when the class is first used, and exposes them through properties that only that constructor can
 * assign.
 */
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.Severity
{
    /// <summary>
    /// 操作日志
    /// </summary>
    public static class OperationTrace
    {
        /// <summary>
        /// 操作日志 - 用户操作
        /// </summary>
        public static SeverityTraceSource UserActionTrace
        {
            get;
            private set;
        }

        /// <summary>
        /// 操作日志 - 系统事件
        /// </summary>
        public static SeverityTraceSource SystemEventTrace
        {
            get;
            private set;
        }

        /// <summary>
        /// 操作日志 - 用户操作（Always）
        /// </summary>
        public static SeverityTraceSource UserActionAlwaysTrace
        {
            get;
            private set;
        }

        /// <summary>
        /// 操作日志 - 系统事件（Always）
        /// </summary>
        public static SeverityTraceSource SystemEventAlwaysTrace
        {
            get;
            private set;
        }

        static OperationTrace()
        {
            // Information level lets Critical, Error, Warning and Information events through and
            // drops Verbose ones. Both ordinary sources pass true for the last two arguments.
            UserActionTrace = new SeverityTraceSource("UserAction", SourceLevels.Information, true, true);
            SystemEventTrace = new SeverityTraceSource("SystemEvent", SourceLevels.Information, true, true);

            // The Always sources differ from the pair above only in passing false as the fourth
            // argument.
            UserActionAlwaysTrace = new SeverityTraceSource("UserActionAlways", SourceLevels.Information, true, false);
            SystemEventAlwaysTrace = new SeverityTraceSource("SystemEventAlways", SourceLevels.Information, true, false);
        }

        public static void Unregister()
        {
        }
    }
}
