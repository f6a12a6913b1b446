/*
 * Publishes an array snapshot of all hosted devices' settings. The value is seeded at construction
 * from the collection and resent whenever a device is integrated or removed. It is also resent
 * when a settings-typed input arrives as a refresh request. Each send rebuilds the array from the
 * collection's current contents.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace PRIRORA.IODevice.GenericControl
{
    public sealed class DevicesSettingsAssignerFunction : AssignerFunction
    {
        private readonly DeviceCollection _deviceCollection;
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource(nameof(DevicesSettingsAssignerFunction));
        
        public DevicesSettingsAssignerFunction(AssignerRegularity regularity, int regular, int index,
            DeviceCollection deviceCollection)
            : base("DevicesSettings", regularity, regular, index, DisplayAs.DisplayAsIODeviceSettings,
                new DevicesSettingsValueEventArgs(deviceCollection.Settings().ToArray()), InputValidity.InputValid,
                OutputValidity.OutputValid)
        {
            _deviceCollection = deviceCollection;
            _deviceCollection.HostedDeviceIntegrated += Collection_DeviceIntegrated;
            _deviceCollection.RemovedDevice += Collection_DeviceRemoved;
        }
        /// <summary>
        /// A new array is taken each time, so displays get the collection as it is at the moment of
        /// the event.
        /// </summary>
        private void SendSettings() =>
            SendToDisplays(new DevicesSettingsValueEventArgs(_deviceCollection.Settings().ToArray()));

        private void Collection_DeviceIntegrated(object sender, EventArgs e)
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0,
                @"{0} has been notified that hosted devices have changed", Id);
            SendSettings();
        }

        private void Collection_DeviceRemoved(object sender, DeviceEventArgs e)
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0,
                @"{0} has been notified that a hosted device has been removed.", Id);
            SendSettings();
        }

        protected override void Input(ValueEventArgs e)
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0,
                @"{0} got request to refresh", Id);
            // The refresh is logged before this type check, so other input is traced but ignored;
            // the contents of a settings input are never used, only its type.
            if (!(e is DevicesSettingsValueEventArgs)) return;

            SendSettings();
        }
    }
}
