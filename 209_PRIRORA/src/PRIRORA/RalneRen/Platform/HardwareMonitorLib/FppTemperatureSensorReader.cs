/*
 * Sets up CPU temperature monitoring against thresholds supplied by the caller, and feeds readings
 * to two notifiers that share one set of severity messages. Only the first notifier's message
 * events are passed on, through this reader's public handler, with this reader given as the
 * sender.
 */
using System;
using System.Collections.Generic;
using OpenHardwareMonitor.Hardware;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Platform.HardwareMonitorLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen.Platform.HardwareMonitorLib
{
	public class FppTemperatureSensorReader : SensorReader
	{
		protected NotificationStrings m_cpuTempMessages;

		public EventHandler<MsgEventArgs> m_messageEventHandler;

		public FppTemperatureSensorReader(float warningThreshold, float errorThreshold) : base(HardwareType.CPU, SensorType.Temperature)
		{
			m_description = "FPP CPU Temperature";
			m_cpuTempMessages = new NotificationStrings()
			{
				{ NotificationSeverity.Normal, "FPP temperature is normal" },
				{ NotificationSeverity.Warning, "Elevated FPP temperature" },
				{ NotificationSeverity.Error, "FPP temperature is high" }
			};

			// Levels come straight from the constructor's thresholds, and no range check happens
			// here.
			HighValueNotificationLevels levels = new HighValueNotificationLevels(warningThreshold, errorThreshold);

			// This notifier gets a sustained-severity filter and a longer quieting value, which
			// the logging notifier below does not have.
			var tempNotifier = new TemperedStatusMessageNotifier(new List<NotificationFilter> { new FrameNotificationFilter(FrameOperation.Mean), new HysteresisNotificationFilter(0.200f), new SustainedSeverityNotificationFilter(TimeSpan.FromMinutes(10), 85.0f), new QuietingNotificationFilter(180) }, m_cpuTempMessages);

			// Without this subscription, messages from the temperature notifier would never reach
			// subscribers of m_messageEventHandler.
			tempNotifier.m_messageEventHandler += SortVector;

			var healthLogCpuWarning = new LogHardwareHealthNotifier(new List<NotificationFilter> { new FrameNotificationFilter(FrameOperation.Mean), new HysteresisNotificationFilter(0.200f), new QuietingNotificationFilter(60) }, m_cpuTempMessages);

			var notifiers = new List<HardwareHealthNotifier> { tempNotifier, healthLogCpuWarning };

			SetNotification(levels, notifiers);
		}

		private void SortVector(object nameToken, MsgEventArgs reasonCount)
		{
			// With no subscribers the message is dropped; the event args pass through unchanged.
			m_messageEventHandler?.Invoke(this, reasonCount);
		}
	}
}
