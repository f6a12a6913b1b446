/*
 * Writes each reading that reaches the end of its chain to a trace source at a level matching its
 * severity. The log line is the configured message text followed by the value, formatted for the
 * sensor type.
 */
namespace PRIRORA.TalbeVik.HardwareMonitorLib
{
    using Severity;
    using System.Collections.Generic;
    public class LogHardwareHealthNotifier : HardwareHealthNotifier
    {
        private readonly NotificationStrings messages;

        public LogHardwareHealthNotifier(List<NotificationFilter> filters, NotificationStrings messages)
            : base(filters)
        {
            this.messages = messages;
        }
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("LogHardwareHealthNotifier", System.Diagnostics.SourceLevels.Information);

        protected override void Notify(SensorReading sensorReading)
        {
            // The message text is kept out of the format string, so a brace in the text
            // is written as is. For example, "CPU hot" with 85.5f at Temperature gives
            // "CPU hot: 85.50C".
            float value = sensorReading.Value;
            // A new formats dictionary is built on every call; it is only used for the lookup.
            string valueFormat = new SensorValueFormats().GetValueOrDefault(sensorReading.SensorType);

            NotificationSeverity severity = sensorReading.Severity;
            // Normal maps to Information, Warning to Warning and Error to Error. Any other value
            // writes nothing.
            switch (severity)
            {
                case NotificationSeverity.Normal:
                    // The Dictionary indexer throws KeyNotFoundException if the messages lack this
                    // severity.
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, this.messages[severity] + ": " + string.Format(valueFormat, value));
                    break;
                case NotificationSeverity.Warning:
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, this.messages[severity] + ": " + string.Format(valueFormat, value));
                    break;
                case NotificationSeverity.Error:
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, this.messages[severity] + ": " + string.Format(valueFormat, value));
                    break;
                default:
                    break;
            }
        }
    }
}
