/*
 * Exposes device settings as a two-way assigner function named "ChangeDeviceSettings". In the
 * outbound direction, each settings change from the DeviceLoader is traced, may be announced as an
 * online or offline message, and is then sent to displays with its device and settings indices. In
 * the inbound direction, Input accepts only DeviceIOSettingsValueEventArgs, looks up the device by
 * index and applies the settings through AllocateStub. A failure is reported as an error message,
 * and exceptions are reported, traced and rethrown.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.StatusBarLib;

namespace PRIRORA.IODevice.GenericControl
{
    public sealed class DriveConverter : AssignerFunction
	{
        private readonly DeviceLoader devices;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ChangeDeviceSettingsAssignerFunction", true);

        public DriveConverter(AssignerRegularity handler, int child, int index, DeviceLoader devices)
            : base("ChangeDeviceSettings", handler, child, index, DisplayAs.NumericLabel, null, InputValidity.Many, OutputValidity.Many, DisplayUnits.Plain, LedColourType.Gray, true)
		{
            this.devices = devices;
            this.devices.firstVersion += OnSettingsChanged;
		}

        private void OnSettingsChanged(Object sender, FormEditor e)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "{0} Announcing {1} on {2}.{3}", Id, e.Settings, e.DeviceIndex, e.SettingsIndex);
            // The announcement runs first, so an exception thrown there stops the display update
            // for that change.
            AnnounceOnlineState(e);
            SendToDisplays(new DeviceIOSettingsValueEventArgs { DeviceIndex = e.DeviceIndex, Settings= e.Settings, SettingsIndex = e.SettingsIndex });
        }

        void AnnounceOnlineState(FormEditor change)
        {
            var settings = change.Settings as DeviceSettings;
            // Only DeviceSettings with a known IsOnline value produce an announcement; any other
            // settings, or a null online state, return silently.
            if (settings == null || !settings.IsOnline.HasValue)
            {
                return;
            }

            // A device index that the loader does not resolve also produces no announcement.
            var device = devices.DisableNode(change.DeviceIndex);
            if (device == null)
            {
                return;
            }

            var statusMessage = settings.IsOnline == true ? "has come online" : "has gone offline";
            var traceMessage = device + " " + statusMessage;

            // For a device coming online, the text is the quoted EnableFunction, then "at" and the
            // quoted FreeView, then "has come online".
            var statusText = String.Format("\"{0}\" at \"{1}\" {2}", device.EnableFunction, device.FreeView, statusMessage);

            // Coming online is sent as a status message and traced as information, while going
            // offline is sent as a warning message and traced as a warning. In both cases the
            // trace goes to this class's source and to the system event trace.
            if (settings.IsOnline == true)
            {
                trace.TraceEvent(TraceEventType.Information, 0, traceMessage);

                // Don't think we'll ever have this, but let's log it to the network one.
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, traceMessage);

                NetworkConverterPaneSite.AttachAssistant(new StatusMsgEventArgs(statusText, 15));
            }
            else
            {
                trace.TraceEvent(TraceEventType.Warning, 0, traceMessage);

                // Don't think we'll ever have this, but let's log it to the network one.
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0, traceMessage);

                NetworkConverterPaneSite.AttachAssistant(new WarningMsgEventArgs(statusText, 15));
            }
        }

		protected override void Input(ValueEventArgs valueEventArgs)
		{
            var settingsArgs = valueEventArgs as DeviceIOSettingsValueEventArgs;
		    if (settingsArgs == null)
		    {
				throw new ArgumentException("Unexpected event args type", "valueEventArgs");
		    }

		    try
		    {
		        var device = devices.DisableNode(settingsArgs.DeviceIndex);
		        // A device index that is not known is ignored, and no message is shown.
		        if (device != null)
		        {
		            // A false return is reported and traced but not thrown, whereas an exception
		            // is reported the same way and then rethrown to the caller.
		            if (!device.AllocateStub(settingsArgs.SettingsIndex, settingsArgs.Settings))
		            {
                        NetworkConverterPaneSite.DisconnectServer(new ErrorMsgEventArgs("Failed to apply settings to device.", 15));
                        trace.TraceEvent(TraceEventType.Error, 0, "{0} Failed to apply settings to device", this);
		            }
		        }
		    }
		    catch (Exception ex)
		    {
                NetworkConverterPaneSite.DisconnectServer(new ErrorMsgEventArgs("Failed to apply settings to device.", 15));
                trace.TraceEvent(TraceEventType.Error, 0, "{0} Failed to apply settings to device with {1}", this, ex);
                throw;
		    }
		}
	}
}
