using System;

namespace PRIRORA.TalbeVik.HardwareMonitorLib
{
    /// <summary>
    /// Passes on an average only when its severity differs from the last one notified, or when the
    /// interval has passed and the current raw reading is above DETAIL.
    /// </summary>
    public class QuietAveragingNotificationFilter : AveragingNotificationFilter {

        private readonly int _intervalMs;
        private SensorReading _lastNotifiedReading;
        private int _lastNotificationTime;

        /// <summary>
        /// Notifies only when the averge value has crossed a notification boundary, with a guaranteed notification
        /// every intervalMs even if the reading is not boundary-crossing.
        /// </summary>
        /// <param name="intervalNumSeconds"></param>
        public QuietAveragingNotificationFilter(int intervalNumSeconds = 180)
        {
            // With the default of 180 seconds this is 180000 ms; it overflows for inputs above
            // about 2147483 seconds.
            _intervalMs = intervalNumSeconds * 1000;
        }

        public override SensorReading InputValue(bool frameEnd, SensorReading sensorReading)
        {
            var avgReading = base.InputValue(frameEnd, sensorReading);
            if (avgReading == null)
            {
                return null;
            }
            // Nothing is reported until the first average above DETAIL, so a quiet start gives no
            // notifications.
            if (_lastNotifiedReading == null && avgReading.Severity == NotificationSeverity.Normal)
            {
                // Don't notify if things are detail severity all the way
                return null;
            }

            // TickCount wraps around about every 24.9 days; the int subtraction gives the correct
            // elapsed time across one wrap.
            var now = Environment.TickCount;
            // && binds tighter than ||, so the interval test applies only when severity is
            // unchanged, and it checks the raw input reading rather than the average.
            if (_lastNotifiedReading == null || avgReading.Severity != _lastNotifiedReading.Severity || (now - _lastNotificationTime) >= _intervalMs && sensorReading.Severity > NotificationSeverity.Normal)
            {
                _lastNotificationTime = now;
                return _lastNotifiedReading = avgReading;
            }

            return null;
        }
    }
}
