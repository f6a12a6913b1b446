/*
 * Turns DSP CPU temperature readings into status-bar and log notifications for one device. The
 * constructor builds severity messages from the device's display name and creates two notifiers,
 * one forwarding to the status bar and one logging. It then sets the shared notification levels
 * and subscribes to the ResourceTree's userDataID event. Each received temperature becomes a
 * SensorReading that is passed to every notifier.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Assigner;
using PRIRORA.Blacklight;
using PRIRORA.Utils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.HardwareMonitorLib;
using OpenHardwareMonitor.Hardware;

namespace AudioEngine
{
	public class NetworkType
	{
		protected static readonly SeverityTraceSource HardwareMonitorTrace = new SeverityTraceSource("DspHardwareMonitor", true);

		/// Forwards a status message to the status bar
		private void OnStatusMessage(object sender, PRIRORA.NetworkTypes.MsgEventArgs e)
		{
			StatusBar.ServerDictionaryRegistryTree.DeployDeviceAndTestStream(e);
		}

		/// <summary>
		/// Holds the status notifier first and the log notifier second; both receive every reading.
		/// </summary>
		List<HardwareHealthNotifier> healthNotifiers;

		NotificationStrings notificationStrings;

		private void OnDspCpuTempsReceived(object sender, EventArgs e)
		{
			IntFloatDictionaryValueEventArgs tempArgs = e as IntFloatDictionaryValueEventArgs;

			// Event arguments of any other type are traced as an error and produce no updates.
			if (tempArgs == null)
			{
				HardwareMonitorTrace.TraceEvent(TraceEventType.Error, 0, "OnDspcpuTempsRecvd: Parameter cast is null");

				return;
			}

			int index = 0;

			foreach (KeyValuePair<int, float> dspCpuTemp in tempArgs.IntFloatDictionaryValue)
			{

				foreach (HardwareHealthNotifier healthNotifier in healthNotifiers)
				{
					SensorReading dspTempReading = new SensorReading(SensorType.Temperature, notificationLevels, dspCpuTemp.Value);

					// Only the dictionary's final entry is flagged; with three temperatures,
					// isLast is true when index is 2. An empty dictionary updates nothing.
					bool isLast = (index == tempArgs.IntFloatDictionaryValue.Count - 1);

					healthNotifier.Update(isLast, dspTempReading);
				}

				index++;
			}
		}

		PRIRORA.TalbeVik.HardwareMonitorLib.NotificationLevels notificationLevels;

		public NetworkType(EditorConverter userDesc)
		{
            string deviceSpecifier = userDesc.DisplayName;

			notificationStrings = new NotificationStrings();

			notificationStrings.Add(NotificationSeverity.Informational, deviceSpecifier + " temperature is normal");
			notificationStrings.Add(NotificationSeverity.Warning, deviceSpecifier + " temperature is high");
			notificationStrings.Add(NotificationSeverity.Error, deviceSpecifier + " temperature is very high");

			StatusMessageNotifier statusNotifier = new StatusMessageNotifier(new QuietAveragingNotificationFilter(180), notificationStrings);

			statusNotifier.MessageEventHandler += OnStatusMessage;

			healthNotifiers = new List<HardwareHealthNotifier>() {
				statusNotifier,
				new LogHardwareHealthNotifier(new AveragingNotificationFilter(), notificationStrings)
			};

			// Thresholds
			notificationLevels = new LowValueNotificationLevels(20.0f, 10.0f);

			// The subscription comes after the notifiers and levels are assigned, so a raised
			// event always finds them initialized.
			tree = new ResourceTree(userDesc);

			tree.userDataID += OnDspCpuTempsReceived;
		}

		ResourceTree tree;
	}
}
