/*
 * Carries device settings between a DeviceCollection and settings displays in both directions.
 * Each SettingsChanged event from the collection is traced, reported on the status bar when it
 * carries an online state, and forwarded to displays with its device and settings indices. Input
 * goes the other way: settings from a display are applied to the device at the given index.
 * Failures are shown on the status bar and traced, and exceptions are rethrown after being
 * reported.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;

namespace PRIRORA.IODevice.GenericControl
{

    public sealed class ChangeDeviceSettingsAssignerFunction : AssignerFunction
    {
        public ChangeDeviceSettingsAssignerFunction(AssignerRegularity regularity, int functionRegular, int index, DeviceCollection deviceCollection)

            : base("ChangeDeviceSettings", regularity, functionRegular, index, DisplayAs.DisplayAsIODeviceSettings, null, InputValidity.InputValid, OutputValidity.OutputValid)
        {
            this.deviceCollection = deviceCollection;

            // Through this subscription the collection holds a reference to this function for as
            // long as the subscription lasts.
            this.deviceCollection.SettingsChanged += this.OnSettingsChanged;
        }

        private readonly DeviceCollection deviceCollection;
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("ChangeDeviceSettingsAssignerFunction", SourceLevels.Information);
        private void OnSettingsChanged(object sender, SettingsEventArgs args)
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} Announcing {1} on {2}.{3}", Id, args.Settings, args.DeviceIndex, args.SettingsIndex);

            // Status reporting runs before forwarding, and the event is forwarded to displays
            // whether or not anything was reported.
            this.ReportOnlineState(args);

            this.SendToDisplays(new DeviceIOSettingsValueEventArgs { DeviceIndex = args.DeviceIndex, Settings = args.Settings, SettingsIndex = args.SettingsIndex });
        }
        private void ReportOnlineState(SettingsEventArgs args)
        {
            // Only DeviceSettings with a known online state are reported; other settings types, or
            // a null IsOnline, skip reporting.
            if (args.Settings is DeviceSettings e && e.IsOnline.HasValue)
            {
                var driver = this.deviceCollection.GetDevice(args.DeviceIndex);
                // A device index with no device gives no report.
                if (driver == null)
                {
                    return;
                }

                var i = "has " + (e.IsOnline.Value ? "come online" : "gone offline");

                // The trace text uses the driver's string form, while the status message quotes
                // Name and Host. For example, with IsOnline false the message reads "<Name>" at
                // "<Host>" has gone offline.
                var name = $"{driver}" + " " + i;
                var message = $"\"{driver.Name}\" at \"{driver.Host}\" {i}";

                // Coming online goes out as information and a long status message; going offline
                // goes out as a warning in both places.
                if (e.IsOnline.Value)
                {
                    Trace.TraceEvent(TraceEventType.Information, 0, name);
                    StatusBar.SendMessage(new StatusMsgEventArgs(message, NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Long));
                }
                else
                {
                    Trace.TraceEvent(TraceEventType.Warning, 0, name);
                    StatusBar.SendMessage(new WarningMsgEventArgs(message, NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Long));
                }
            }
        }
        protected override void Input(ValueEventArgs valueEventArgs)
        {
            // Only DeviceIOSettingsValueEventArgs are handled; any other type throws
            // ArgumentException outside the try block, so it is not reported on the status bar.
            if (valueEventArgs is DeviceIOSettingsValueEventArgs e)
            {
                try
                {
                    var driver = this.deviceCollection.GetDevice(e.DeviceIndex);
                    // An index without a device is ignored without any message.
                    if (driver != null)
                    {
                        // A false result from ApplySettings is reported but not thrown, unlike an
                        // exception, which is rethrown.
                        if (!driver.ApplySettings(e.SettingsIndex, e.Settings))
                        {
                            StatusBar.SendErrorMessage(new ErrorMsgEventArgs("Failed to apply settings to device.", NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Long));
                            Trace.TraceEvent(TraceEventType.Error, 0, "{0} Failed to apply settings to device", this);
                        }
                        else
                        {
                            var isDevice = e.Settings as DeviceSettings;
                            // When the applied settings are DeviceSettings carrying a Name, the
                            // driver's current Name is then sent to the remote device.
                            if (isDevice?.Name != null) {
                              driver.ApplyNameToRemoteDevice(driver.Name);
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    StatusBar.SendErrorMessage(new ErrorMsgEventArgs("Failed to apply settings to device.", NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Long));
                    Trace.TraceEvent(TraceEventType.Error, 0, "{0} Failed to apply settings to device with {1}", this, exception);

                    // Rethrowing passes the original exception to the caller after the user has
                    // been told.
                    throw;
                }
            }
            else
            {
                throw
                    new ArgumentException("Unexpected event args type",
                        nameof(valueEventArgs));
            }
        }
    }
}
