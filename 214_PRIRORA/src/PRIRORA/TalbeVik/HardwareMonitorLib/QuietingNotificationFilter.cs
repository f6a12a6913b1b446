/*
 * Lets a reading through only when its severity changes, or when a non-normal severity repeats
 * after a quiet interval. The interval is measured with Environment.TickCount in milliseconds, and
 * the stored severity and timestamp update on every pass.
 */
using System;

namespace PRIRORA.TalbeVik.HardwareMonitorLib
{
    public class QuietingNotificationFilter : NotificationFilter
    {
        private readonly int intervalNumMilliseconds;
        NotificationSeverity lastSeverity;
        private int lastNotificationTimestamp;
        public QuietingNotificationFilter(int intervalNumSeconds = 180)
        {
            // The interval is converted from seconds to milliseconds; the default 180 becomes
            // 180000.
            this.intervalNumMilliseconds = intervalNumSeconds * 1000;
        }
        public override SensorReading InputValue(bool frameEnd, SensorReading sensorReading)
        {
            if (sensorReading == null) return null;

            int now = Environment.TickCount;
            if(sensorReading.Severity == this.lastSeverity)
            {
                // Two readings in a row at Normal or below are never repeated. A repeated higher
                // severity waits for the full interval, so with 60 s a second Warning at 30 s is
                // dropped and one at 61 s passes.
                if (now - this.lastNotificationTimestamp < this.intervalNumMilliseconds || sensorReading.Severity <= NotificationSeverity.Normal) return null;
            }

            // The timestamp is reset on every pass, so each repeat waits a full interval from the
            // last one let through.
            this.lastNotificationTimestamp = now;
            this.lastSeverity = sensorReading.Severity;

            return sensorReading;
        }
    }
}
