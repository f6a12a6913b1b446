/*
 * Receives device settings as an assigner input and applies each one to a single device host. An
 * entry whose Classification is None clears the device at its index, while any other entry is
 * forced onto the host through the device manager. Each entry is handled on its own: an exception
 * is traced as an error and the remaining entries are still applied. Clears report success or
 * failure to the displays as two-second status messages, whereas forces are only traced.
 */
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.AssignerLib;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using System;

namespace PRIRORA.BulkIO.GenericControl
{
	/// <summary>
	/// This class is an assigner function that is responsible for receiving device settings and forcing or clearing
	/// the relevant device.
	/// </summary>
	internal sealed class StoreLayout : AssignerFunction
	{
		#region Constants

		public const int currentUrlAndlastLog = 0;

		#endregion Constants

		#region Fields

		private readonly IHostsDevices devicesHost;
		private readonly DeviceManager deviceManager;
		/// <summary>
		/// Trace output appears under the source name given here, at Information level and above.
		/// </summary>
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SetDeviceAssignerFunction", System.Diagnostics.SourceLevels.Information);

		#endregion Fields

		#region Constructors / finalizers

		/// <summary>
		/// The function displays as multi-value text with custom units and starts with no initial
		/// value.
		/// </summary>
		public StoreLayout(AssignerRegularity regularity, int instance, int index, IHostsDevices devicesHost, DeviceManager deviceManager) : base("SetDevice",
				regularity, instance, index, DisplayAs.MultiValueText, null, displayUnits: DisplayUnits.Custom)
		{
			this.devicesHost = devicesHost;
			this.deviceManager = deviceManager;
		}

		#endregion Constructors / finalizers

		#region Methods

        /// <summary>
        /// A missing index is treated as slot 0.
        /// </summary>
        private static int ValueOrZero(int? value)
		{
			if (!value.HasValue)
			{
				return 0;
			}
			return value.Value;
		}

		protected override void Input(ValueEventArgs valueEventArgs)
		{
			// Any other argument type, or null, fails the cast and is rejected with
			// ArgumentException before any device is touched.
			var multiArgs = valueEventArgs as DevicesSettingsValueEventArgs;
			if (multiArgs is null)
			{
				throw new ArgumentException("Unexpected event args type", nameof(valueEventArgs));
			}

			foreach (DeviceSettings settings in multiArgs.DevicesSettings)
			{
				ApplyDeviceSettings(settings);
			}
		}

		private void ApplyDeviceSettings(DeviceSettings settings)
		{
			// Catching here keeps one faulty entry from stopping the rest of the batch.
			try
			{
				if (settings.Classification.Equals(Classification.None))
				{
					ClearDeviceAt(settings.Index);
				}
				else
				{
					ForceDeviceSettings(settings);
				}
			}
			catch (Exception ex)
			{
				traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Error setting device {0}: {1}", settings, ex);
			}
		}

		private void ForceDeviceSettings(DeviceSettings settings)
		{
			// The manager returns whether the force succeeded; both outcomes are traced at
			// Information level and neither one sends a display message.
			if (deviceManager.ForceDevice(settings, devicesHost.Id))
			{
				int deviceIndex = ValueOrZero(settings.Index);
				traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Forced \"{0}\" at {1}.{2}", settings.Classification, devicesHost, deviceIndex);
				return;
			}
			traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Failed to force \"{0}\" at {1}.{2}", settings.Classification, devicesHost, ValueOrZero(settings.Index));
		}

		private void ClearDeviceAt(int? index)
		{
			// A null index clears slot 0.
			ushort deviceIndex = (ushort)ValueOrZero(index);
			DeviceDriverBase deviceAtIndex = devicesHost.GetDeviceAtIndex(deviceIndex);
			// An empty slot is left alone and sends no message.
			if (deviceAtIndex is null)
			{
				return;
			}
			string str = string.Format("{0} (\"{1}\")", deviceAtIndex.Classification, deviceAtIndex.Name);
			string str1;
			// The removal policy passed here tells the manager how to treat function names that
			// belong to other devices.
			if (deviceManager.ClearDevice(devicesHost.Id, deviceIndex, DeviceCollection.RemovalPolicy.FunctionNamesFromOtherDevices))
			{
				str1 = string.Format("Cleared {0} at {1}.{2}", str, devicesHost, deviceIndex);
				// On success, the same text goes to the displays for two seconds and to the trace,
				// for example "Cleared X ("Y") at host.3".
				SendMessage(new MsgEventArgs(str1, MsgAssignerArgs.StatusMessageDuration.TwoSeconds, default));
				traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, str1);
				return;
			}
			string str2 = string.Format("Failed to clear \"{0}\"", deviceAtIndex);
			// On failure, a two-second warning goes to the displays and a matching warning goes to
			// the trace.
			SendMessage(new WarningMsgEventArgs(str2, MsgAssignerArgs.StatusMessageDuration.TwoSeconds, default));
			traceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, str2);
		}

		#endregion Methods
	}
}
