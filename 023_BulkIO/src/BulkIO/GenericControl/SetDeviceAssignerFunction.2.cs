/*
 * Applies device settings to one device host through a DeviceManager. Each entry in an incoming
 * event clears the device at its index when its classification is None. Any other entry forces the
 * described device onto the host. Results are traced, and clear results are also sent to displays
 * as status messages.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using DevicesSettingsValueEventArgs = PRIRORA.NetworkTypes.IODevice.DevicesSettingsValueEventArgs;
using DeviceSettings = PRIRORA.NetworkTypes.IODevice.DeviceSettings;
using DeviceClassification = PRIRORA.NetworkTypes.IODevice.Classification;

namespace BulkIO.GenericControl
{
	internal sealed class SetDeviceAssignerFunction : AssignerFunction
	{
    public const int DefaultDeviceIndex=0;
	  private readonly IHostsDevices deviceHost;
		private readonly DeviceManager deviceMgr;

		/// <summary> Initializes a new instance of the <see cref="SetDeviceAssignerFunction"/> class. </summary>
		public SetDeviceAssignerFunction(AssignerRegularity regularity, int cardLocation, int index, IHostsDevices deviceHost, DeviceManager deviceMgr)
			: base("SetDevice", regularity, cardLocation, index, DisplayAs.BtnMomentarySetValue, null, InputValidity.Discrete, OutputValidity.EventDriven, DisplayUnits.None)
		{
			this.deviceHost = deviceHost;
			this.deviceMgr  = deviceMgr;
		}

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("SetDeviceAssignerFunction", SourceLevels.Information);

		/// <summary>
		/// A missing index maps to DefaultDeviceIndex, so null becomes 0 and 3 stays 3.
		/// </summary>
		private static int ToDeviceIndex(int? value) { return value.HasValue ? value.Value : DefaultDeviceIndex; }

		/// <inheritdoc />
		protected override void Input(ValueEventArgs valueEventArgs)
		{
			var setDeviceEvent = valueEventArgs as DevicesSettingsValueEventArgs;
			// Any args type other than DevicesSettingsValueEventArgs throws before any device is
			// handled.
			if (!(valueEventArgs is DevicesSettingsValueEventArgs))
			{
			  throw new ArgumentException("Unexpected event args type", "valueEventArgs");
			}

			// Entries are handled in order. processDevice traces any failure as an error, so one
			// bad entry does not stop the rest.
			foreach (var device in setDeviceEvent.DevicesSettings)
				processDevice(device);
		}
		private void processDevice(DeviceSettings settings)
		{
			try
			{
        // Classification None means no device, so the slot at that index is cleared.
        if (settings.Classification.Equals(DeviceClassification.None))
					clearDevice(settings.Index);
        else forceDevice(settings);
			}
			catch (Exception e)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "Error setting device {0}: {1}", settings, e);
			}
		}

		private void forceDevice(DeviceSettings info)
		{
		  // Both outcomes of ForceDevice are traced only at Information level, and no status
		  // message is sent.
		  if (deviceMgr.ForceDevice(info, deviceHost.Id))
			{
        var which = ToDeviceIndex(info.Index);
				trace.TraceEvent(TraceEventType.Information, 0, "Forced \"{0}\" at {1}.{2}", info.Classification, deviceHost, which);
			}
			else
      {
        trace.TraceEvent(TraceEventType.Information, 0, "Failed to force \"{0}\" at {1}.{2}", info.Classification, deviceHost, ToDeviceIndex(info.Index));
			}
		}

		private void clearDevice(int? deviceIndex)
		{
      // The cast is unchecked, so indices beyond the ushort range wrap; 65537 becomes 1.
      var idx = unchecked((ushort) ToDeviceIndex(deviceIndex));
		  var device = deviceHost.GetDeviceAtIndex(idx);
			// An empty slot has nothing to clear, so the method returns with no message or trace.
			if (device == null)
				return;

      // Built from the device found before the clear, so the messages name what was there.
      var message = string.Format("{0} (\"{1}\")", device.Classification, device.Name);

      // Success sends a two-second status message and an Information trace. Failure sends a
      // two-second warning and a Warning trace.
      if (deviceMgr.ClearDevice(deviceHost.Id, idx))
			{
				var message1 = string.Format("Cleared {0} at {1}.{2}", message, deviceHost, idx);
				SendMessage(new MsgEventArgs(message1, MsgAssignerArgs.StatusMessageDuration.TwoSeconds));
				trace.TraceEvent(TraceEventType.Information, 0, message1);
			}
			else
			{
        var message1 = string.Format("Failed to clear \"{0}\"", device);
				SendMessage(new WarningMsgEventArgs(message1, MsgAssignerArgs.StatusMessageDuration.TwoSeconds));
				trace.TraceEvent(TraceEventType.Warning, 0, message1);
			}
		}
	}
}
