/*
 * Sets up temperature monitoring for the GpuAti hardware type against thresholds supplied by the
 * caller. It registers a single logging notifier that reduces each frame with FrameOperation.Max,
 * unlike the mean used for the FPP reader.
 */
using System;
using System.Collections.Generic;
using OpenHardwareMonitor.Hardware;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Platform.HardwareMonitorLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen.Platform.HardwareMonitorLib
{
	public class GpuTemperatureSensorReader : SensorReader
	{
		protected NotificationStrings m_cpuTempMessages;

		public EventHandler<MsgEventArgs> m_messageEventHandler;

		public GpuTemperatureSensorReader(float warningThreshold, float errorThreshold) : base(HardwareType.GpuAti, SensorType.Temperature)
		{
			m_description = "GPU Temperature";
			m_cpuTempMessages = new NotificationStrings()
			{
				{ NotificationSeverity.Normal, "GPU temperature is normal" },
				{ NotificationSeverity.Warning, "GPU temperature is high" },
				{ NotificationSeverity.Error, "GPU temperature is very high" }
			};

			// The thresholds pass unchecked into high-value levels, so their ordering is left to
			// HighValueNotificationLevels.
			HighValueNotificationLevels levels = new HighValueNotificationLevels(warningThreshold, errorThreshold);

			var healthLogCpuWarning = new LogHardwareHealthNotifier(new List<NotificationFilter> { new FrameNotificationFilter(FrameOperation.Max), new HysteresisNotificationFilter(0.200f), new QuietingNotificationFilter(60) }, m_cpuTempMessages);
			var notifiers = new List<HardwareHealthNotifier> { healthLogCpuWarning };

			SetNotification(levels, notifiers);
		}

		private void SortVector(object nameToken, MsgEventArgs reasonCount)
		{
			// With no subscribers the message is dropped, and the sender is replaced by this
			// reader.
			m_messageEventHandler?.Invoke(this, reasonCount);
		}
	}
}
