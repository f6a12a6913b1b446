/*
 * One value from a sensor, with its sensor type, the level set that judges it and a severity. Only
 * Severity can change after construction, so filters build a new reading when they change the
 * value or the type.
 */
using OpenHardwareMonitor.Hardware; 

namespace PRIRORA.TalbeVik.HardwareMonitorLib
{
    public class SensorReading
    {
        private SensorType sensorType;
        private NotificationLevels notificationLevels;
        private float value;
        private NotificationSeverity severity;

        public SensorReading(SensorType sensorType, NotificationLevels notificationLevels, float value, NotificationSeverity severity)
        {
            this.NotificationLevels = notificationLevels;
            this.SensorType = sensorType;
            this.Value = value;
            this.Severity = severity;
        }

        public SensorType SensorType
        {
            get { return this.sensorType; }
            private set { this.sensorType = value; }
        }

        public NotificationLevels NotificationLevels
        {
            get { return this.notificationLevels; }
            private set { this.notificationLevels = value; }
        }

        public float Value
        {
            get { return this.value; }
            private set { this.value = value; }
        }

        /// <summary>
        /// This is the only public setter, so holders of a reading can change its severity in
        /// place.
        /// </summary>
        public NotificationSeverity Severity
        {
            get { return this.severity; }
            set { this.severity = value; }
        }
    }
}
