/*
 * Replaces each reading's severity with a state that changes only when the level set's hysteresis
 * rule says so. The previous state is carried from call to call. The value, sensor type and levels
 * pass through unchanged in a new reading.
 */
namespace PRIRORA.TalbeVik.HardwareMonitorLib
{
    public class HysteresisNotificationFilter : NotificationFilter
    {
        private readonly float hysteresisFactor;
        /// <summary>
        /// Starts at the default NotificationSeverity value. Since it holds state, each chain needs
        /// its own instance.
        /// </summary>
        private NotificationSeverity lastSeverity;
        public HysteresisNotificationFilter(float hysteresisFactor = 0.2f)
        {
            this.hysteresisFactor = hysteresisFactor;
        }
        public override SensorReading InputValue(bool frameEnd, SensorReading sensorReading)
        {
            if (sensorReading == null) return null;
            var sensorType = sensorReading.SensorType;
            var notificationLevels = sensorReading.NotificationLevels;
            float value = sensorReading.Value;

            // The incoming severity is ignored; only the value and the remembered state decide the
            // new one.
            lastSeverity = notificationLevels.SeverityHysteresis(value, lastSeverity, this.hysteresisFactor);
            return new SensorReading( sensorType, notificationLevels, value, lastSeverity);
        }
    }
    
}
