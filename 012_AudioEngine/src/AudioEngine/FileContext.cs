/*
 * Turns DSP CPU temperature readings into health notifications. The constructor builds the three
 * severity texts from the site's display name, sets up a status-message notifier and a log
 * notifier that share those texts, and subscribes to a temperature stream for the site. Each batch
 * of temperatures is fed to both notifiers. Status messages raised by the first notifier are
 * forwarded to ToolboxScopeServerLayout.QuoteReference.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.HardwareMonitorLib;
using PRIRORA.StatusBarLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace AudioEngine {
	public class FileContext
	{
		protected static readonly PRIRORA.Severity.SeverityTraceSource nextPropStore = new PRIRORA.Severity.SeverityTraceSource("DspHardwareMonitor", true);

		private List<HardwareHealthNotifier> notifiers;

		private NotificationStrings notificationStrings;

		private NotificationLevels notificationLevels;

		private TreeNodeStream temperatureStream;

		public FileContext(FormSite site)
		{
			string displayName = site.DisplayName;
			NotificationStrings item = new NotificationStrings()
			{
				{ NotificationSeverity.Normal, string.Concat(displayName, " temperature is normal") },
				{ NotificationSeverity.Warning, string.Concat(displayName, " temperature is high") },
				{ NotificationSeverity.Error, string.Concat(displayName, " temperature is very high") }
			};
			this.notificationStrings = item;
			StatusMessageNotifier statusNotifier = new StatusMessageNotifier(new QuietAveragingNotificationFilter(180), this.notificationStrings);
			statusNotifier.MessageEventHandler += new EventHandler<MsgEventArgs>(this.OnStatusMessage);
			List<HardwareHealthNotifier> hardwareHealthNotifiers = new List<HardwareHealthNotifier>()
			{
				statusNotifier,
				new LogHardwareHealthNotifier(new AveragingNotificationFilter(), this.notificationStrings)
			};
			this.notifiers = hardwareHealthNotifiers;
			this.notificationLevels = new LowValueNotificationLevels(20f, 10f);
			this.temperatureStream = new TreeNodeStream(site);
			this.temperatureStream.firstName += new EventHandler<IntFloatDictionaryValueEventArgs>(this.OnDspCpuTempsReceived);
		}

		private void OnStatusMessage(object sender, MsgEventArgs e)
		{
			ToolboxScopeServerLayout.QuoteReference(e);
		}

		private void OnDspCpuTempsReceived(object sender, EventArgs e)
		{
			IntFloatDictionaryValueEventArgs intFloatDictionaryValueEventArg = e as IntFloatDictionaryValueEventArgs;
			// The handler takes plain EventArgs, so a payload of any other type is traced and
			// dropped.
			if (intFloatDictionaryValueEventArg == null)
			{
				FileContext.nextPropStore.TraceEvent(TraceEventType.Error, 0, "OnDspcpuTempsRecvd: Parameter cast is null");
				return;
			}
			// Only the values are used, and the keys are ignored. The first argument to Update is
			// true only for the last entry, so three readings give false, false, true.
			int index = 0;
			foreach (KeyValuePair<int, float> keyValuePair in intFloatDictionaryValueEventArg.IntFloatDictionaryValue)
			{
				foreach (HardwareHealthNotifier hardwareHealthNotifier in this.notifiers)
				{
					// A new SensorReading is built for each notifier, so the notifiers never share
					// one reading object.
					SensorReading sensorReading = new SensorReading(OpenHardwareMonitor.Hardware.SensorType.Temperature, this.notificationLevels, keyValuePair.Value);
					hardwareHealthNotifier.Update(index == intFloatDictionaryValueEventArg.IntFloatDictionaryValue.Count - 1, sensorReading);
				}
				index++;
			}
		}
	}
}
