/*
 * Holds one sensor value alongside its sensor type, the notification levels it relates to and a
 * severity.
 */
using OpenHardwareMonitor.Hardware;

namespace PRIRORA.RalneRen.Platform.HardwareMonitorLib
{
	/// <summary>
	/// Container class for sensor readings.
	/// </summary>
	public class SensorReading
	{
		private NotificationLevels _notificationLevels;

		public SensorReading(SensorType sensorType, NotificationLevels notificationLevels, float value, NotificationSeverity severity)
		{
			NotificationLevels = notificationLevels;
			SensorType = sensorType;
			Value = value;
			Severity = severity;
		}

		public SensorType SensorType { get; private set; }

		public NotificationLevels NotificationLevels
		{
			get { return _notificationLevels; }
			private set { _notificationLevels = value; }
		}

		public float Value { get; private set; }

		/// <summary>
		/// Severity is the only property with a public setter, so it can change after construction
		/// while type, levels and value cannot.
		/// </summary>
		public NotificationSeverity Severity { get; set; }
	}
}
