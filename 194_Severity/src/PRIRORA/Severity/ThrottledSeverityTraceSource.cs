using System.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.Severity
{
    /// <summary>
    /// A <see cref="SeverityTraceSource"/> whose events pass only while its throttle lets them
    /// (a <see cref="MaxCountThrottler"/> passes the first few and holds back the rest), so a
    /// fault that repeats fast does not flood the log.
    /// </summary>
    public class ThrottledSeverityTraceSource : SeverityTraceSource
    {
        private readonly IThrottles m_throttle;

        public ThrottledSeverityTraceSource(string name, SourceLevels defaultLevel, IThrottles throttle)
            : base(name, defaultLevel)
        {
            m_throttle = throttle;
        }

        public new void TraceEvent(TraceEventType eventType, int id, string message)
        {
            if (!m_throttle.ShouldThrottle())
            {
                base.TraceEvent(eventType, id, message);
            }
        }

        public new void TraceEvent(TraceEventType eventType, int id, string format, params object[] args)
        {
            if (!m_throttle.ShouldThrottle())
            {
                base.TraceEvent(eventType, id, format, args);
            }
        }
    }
}
