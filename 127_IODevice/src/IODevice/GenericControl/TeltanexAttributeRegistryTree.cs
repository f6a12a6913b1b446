/*
 * Carries device settings in both directions between a device collection and list-view displays.
 * Each queryCache event from the collection is traced, checked for an online or offline state that
 * is logged and shown on the status bar, and forwarded to the displays as a
 * DeviceIOSettingsValueEventArgs. Input takes the opposite path: it looks up the device by index
 * and asks it to apply the settings at the given settings index. When that fails, it reports the
 * failure on the status bar and in the trace.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// An assigner function that updates the device settings of a device.
    /// </summary>
    public sealed class TeltanexAttributeRegistryTree : AssignerFunction
    {
        static readonly SeverityTraceSource trace = new SeverityTraceSource("ChangeDeviceSettingsAssignerFunction", true);
        readonly ActivatorContextRegistryTree devices;

        public TeltanexAttributeRegistryTree(AssignerRegularity regularity, int index, int subIndex,
                                                      ActivatorContextRegistryTree devices) :
            base("ChangeDeviceSettings", regularity, index, subIndex, DisplayAs.ListView,
                 InputValidity: InputValidity.DeviceSettings,
                 OutputValidity: OutputValidity.Text,
                 OutputUnits: DisplayUnits.None)
        {
            this.devices = devices;

            this.devices.queryCache += OnSettingsChanged;
        }

        void OnSettingsChanged(object sender, ViewLoaderRegistryTree args)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "{0} Announcing {1} on {2}.{3}", Id, args.Settings,
                                   args.DeviceIndex, args.SettingsIndex);

            // Trigger any alert if the device came on or offline
            ReportOnlineState(args);

            // Forwarded whether or not an online report was made, so displays receive every
            // settings change.
            SendToDisplays(new DeviceIOSettingsValueEventArgs
            {
                DeviceIndex = args.DeviceIndex,
                Settings = args.Settings,
                SettingsIndex = args.SettingsIndex
            });
        }

        void ReportOnlineState(ViewLoaderRegistryTree args)
        {
            var deviceSettings = args.Settings as DeviceSettings;
            // Settings of another type, or an IsOnline left null, carry no online state, so
            // nothing is reported.
            if (deviceSettings == null || deviceSettings.IsOnline == null)
            {
                return;
            }

            var device = devices.SortForm(args.DeviceIndex);
            // An index the collection does not resolve to a device also skips the report instead
            // of failing.
            if (device == null)
            {
                return;
            }

            var state = deviceSettings.IsOnline.Value ? "has come online" : "has gone offline";
            var traceText = device + " " + state;
            // For example, a device whose addressPosition is X and whose
            // IncreaseBookmarkAndTestStream is Y, going offline, gives the text "X" at "Y" has
            // gone offline.
            var statusText = string.Format("\"{0}\" at \"{1}\" {2}", device.addressPosition,
                                       device.IncreaseBookmarkAndTestStream, state);

            //Write new message in trace view
            if (deviceSettings.IsOnline.Value)
            {
                // Coming online is logged as Information to this source and to the system event
                // trace, and is shown as a status message. Going offline uses Warning and a
                // warning message instead.
                trace.TraceEvent(TraceEventType.Information, 0, traceText);
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, traceText);
                StatusBar.ServerDictionaryRegistryTree.DeployDeviceAndTestStream(new StatusMsgEventArgs(statusText, 0xf));
            }
            else
            {
                trace.TraceEvent(TraceEventType.Warning, 0, traceText);
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0, traceText);
                StatusBar.ServerDictionaryRegistryTree.DeployDeviceAndTestStream(new WarningMsgEventArgs(statusText, 0xf));
            }
        }

        protected override void Input(ValueEventArgs valueEventArgs)
        {
            var settingsEventArgs = valueEventArgs as DeviceIOSettingsValueEventArgs;
            if (settingsEventArgs != null)
            {
                try
                {
                    var device = devices.SortForm(settingsEventArgs.DeviceIndex);
                    // A device that is not found is skipped without error; only a false result
                    // from PublishResource triggers the failure report.
                    if (device != null && !device.PublishResource(settingsEventArgs.SettingsIndex, settingsEventArgs.Settings))
                    {
                        StatusBar.ServerDictionaryRegistryTree.BuildGroupAndTestStream(new ErrorMsgEventArgs("Failed to apply settings to device.",
                                                                                              0xf));
                        trace.TraceEvent(TraceEventType.Error, 0, "{0} Failed to apply settings to device", this);
                    }
                }
                catch (Exception e)
                {
                    StatusBar.ServerDictionaryRegistryTree.BuildGroupAndTestStream(new ErrorMsgEventArgs("Failed to apply settings to device.",
                                                                                          0xf));
                    trace.TraceEvent(TraceEventType.Error, 0, "{0} Failed to apply settings to device with {1}", this, e);
                    // Rethrown after reporting, so the caller still sees the exception after the
                    // status bar and trace have recorded it.
                    throw;
                }
            }
            else
            {
                // Any other argument type is rejected, because only DeviceIOSettingsValueEventArgs
                // carries a device index and a settings index.
                throw new ArgumentException("Unexpected event args type", "valueEventArgs");
            }
        }
    }
}
