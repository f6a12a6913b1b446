/*
 * Base for one stage of a notifier chain: return a reading to pass it on, or null to stop the
 * chain, with one trace source shared by all filters.
 */
using PRIRORA.Severity;

namespace PRIRORA.TalbeVik.HardwareMonitorLib
{
    public abstract class NotificationFilter 
    {
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("NotificationFilter");

        public abstract SensorReading InputValue(bool frameEnd, SensorReading sensorReading);
    }
}
