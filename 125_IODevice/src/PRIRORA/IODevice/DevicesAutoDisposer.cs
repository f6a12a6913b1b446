/*
 * Removes and disposes auto-detected devices that have gone offline. The constructor subscribes to
 * the collection's SettingsChanged event. Each settings change that names a device index is looked
 * up as a device, and only a device that was auto-detected and is offline gets removed.
 */
using System.Diagnostics;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice
{
    public sealed class DevicesAutoDisposer
    {
        private readonly DeviceCollection deviceCollection;

        public DevicesAutoDisposer(DeviceCollection deviceCollection)
        {
            this.deviceCollection = deviceCollection;
            this.deviceCollection.SettingsChanged += OnSettingsChanged;
        }

        private void OnSettingsChanged(object sender, SettingsEventArgs e)
        {
            // Settings of another type, or device settings without an index, cannot name a device
            // and are ignored.
            if (!(e.Settings is DeviceSettings deviceSettings) || !deviceSettings.Index.HasValue)
                return;

            var device = deviceCollection.GetDevice(deviceSettings.Index.Value);
            if (device == null)
                return;

            if (device.WasAutoDetected && !device.IsOnline)
                RemoveAndDispose(device);
        }

        private void RemoveAndDispose(DeviceDriverBase device)
        {
            // If removal fails, the device stays in the collection, so it is left undisposed.
            if (deviceCollection.Remove(device, DeviceCollection.RemovalPolicy.Try) != DeviceCollection.Result.Success)
            {
                DeviceCollection.Trace.TraceEvent(TraceEventType.Warning, 0,
                    "{0} Auto-detected device went offline but still could not be removed", this);
                return;
            }

            device.Dispose();
        }
    }
}
