namespace PRIRORA.TalbeVik.HardwareMonitorLib {
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using OpenHardwareMonitor.Hardware;

    /// <summary>
    /// фильтр-усреднитель показаний датчиков в пределах кадра
    /// </summary>
    public class AveragingNotificationFilter : NotificationFilter {
        /// <summary>
        /// Список показаний текущего кадра
        /// </summary>
        private readonly List<SensorReading> readings = new List<SensorReading>();

        /// <summary>
        /// Объект для блокировки
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Инициализирует новый экземпляр
        /// </summary>
        public AveragingNotificationFilter() {
        }

        /// <summary>
        /// Readings collect across calls until frameEnd is true, and only then is one averaged
        /// reading returned. Every call before that returns null.
        /// </summary>
        public override SensorReading InputValue(bool frameEnd, SensorReading sensorReading) {
            // A null reading is dropped without being added, so it does not count toward the
            // frame.
            if (sensorReading == null)
                return null;

            lock (syncRoot) {
                readings.Add(sensorReading);
                if (frameEnd == false)
                    return null;

                SensorType sensorType = readings.First().SensorType;
                // All readings in a frame must share one sensor type. A mismatch returns null and
                // clears the list, so the bad readings do not stay in the next frame.
                if (readings.Any(r => r.SensorType != sensorType)) {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Invalid frame: inconsistent SensorTypes");
                    readings.Clear();
                    return null;
                }

                NotificationLevels notificationLevels = readings.First().NotificationLevels;
                // The same holds for notification levels: on a mismatch the frame is cleared.
                if (readings.Any(r => r.NotificationLevels != notificationLevels)) {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Invalid frame: inconsistent NotificationLevels");
                    readings.Clear();
                    return null;
                }

                // This is the mean of every reading in the frame, for example 40, 50 and 60 giving
                // 50. Count is at least one here because the current reading was just added.
                var average = readings.Sum(s => s.Value) / readings.Count;
                // Clearing after a successful average starts the next frame empty.
                readings.Clear();

                // Severity comes from the averaged value, not from the individual readings.
                var averageNotificationSeverity = notificationLevels.Severity(average);
                return new SensorReading(sensorType, notificationLevels, average, averageNotificationSeverity);
            }
        }
    }
}
