using System;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// Contains offline device settings, capabilities, sources and networked statuses.
    /// Keeps track of offline device network status via its <see cref="DeviceLink"/>.
    /// </summary>
    internal sealed class OfflineDeviceConfiguration : IDisposable, ISpecifiesOfflineDevice
    {
        private readonly ushort uid;
        private readonly DeviceLink deviceLink;
        private DanteDeviceDriver linkedDevice;
        private bool wasEverNetworked;

        /// <summary>
        /// Constructs and initializes the configuration.
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="device"></param>
        /// <param name="wasNetworked">Indicates whether the device was network or not for tracking whether the device has ever been networked. Set to <c>null</c> to inherit value from <paramref name="device"/>.<see cref="DanteDeviceDriver.HasBeenBrowsed"/>.</param>
        public OfflineDeviceConfiguration(ushort uid, DanteDeviceDriver device, bool? wasNetworked = null)
        {
            this.uid = uid;
            this.deviceLink = new DeviceLink(device);
            // Throws ArgumentException when the device cannot be linked, so a constructed
            // configuration always has a linkable device at start.
            if (!this.deviceLink.NavigateLine(device)) throw new ArgumentException("Device can not be linked", "device");
            SetLinkedDevice(device, wasNetworked);
        }

        public ushort Uid
        {
            get { return uid; }
        }

        public IDeviceLink DeviceLink
        {
            get { return deviceLink; }
        }

        public OfflineDeviceSettings Settings
        {
            // A new settings snapshot is built on every read; it throws if no device is linked,
            // e.g. after Dispose.
            get { return new OfflineDeviceSettings(LinkedDeviceSettings, WasEverNetworked); }
        }

        private DeviceSettings LinkedDeviceSettings
        {
            get { return LinkedDevice.Settings; }
        }

        public DanteDeviceDriver LinkedDevice
        {
            get { return linkedDevice; }
        }

        /// <summary>
        /// Gets a value indicating whether the device is currently networked or not.
        /// </summary>
        public bool IsNetworked
        {
            get
            {
                var device = LinkedDevice;
                return device != null && device.HasBeenBrowsed;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the device has ever been networked or not
        /// </summary>
        public bool WasEverNetworked
        {
            get { return wasEverNetworked; }
        }

        private void SetLinkedDevice(DanteDeviceDriver device, bool? wasNetworked)
        {
            // Relinking the same device does nothing, including ignoring a supplied wasNetworked
            // value.
            if (linkedDevice == device) return;

            var wasBrowsed = false;
            var isBrowsed = false;

            var previousDevice = this.linkedDevice;
            if (previousDevice != null)
            {
                // Unsubscribes from the previous device so its browse changes no longer affect
                // this configuration.
                previousDevice.HasBeenBrowsedChanged -= DanteDeviceHasBeenNetworkedChanged;
                wasBrowsed = previousDevice.HasBeenBrowsed;
            }

            this.linkedDevice = device;

            // An explicit wasNetworked overrides history, even resetting it to false; a null value
            // only ever adds the new device's browsed state.
            if (wasNetworked.HasValue)
                wasEverNetworked = wasNetworked.Value;

            if (this.linkedDevice != null)
            {
                if (!wasNetworked.HasValue) wasEverNetworked = wasEverNetworked || this.linkedDevice.HasBeenBrowsed;
                isBrowsed = this.linkedDevice.HasBeenBrowsed;
                this.linkedDevice.HasBeenBrowsedChanged += DanteDeviceHasBeenNetworkedChanged;
                this.deviceLink.CheckMenu(this.linkedDevice);
            }

            // IsNetworkedChanged fires only when the browsed state differs between old and new
            // device, e.g. unbrowsed to browsed.
            if (wasBrowsed != isBrowsed) OnIsNetworkedChanged();
        }

        /// <summary>
        /// Attempts to link to the specified <see cref="DanteDeviceDriver"/>.
        /// </summary>
        /// <param name="device">The <see cref="DanteDeviceDriver"/> to attempt to link to.</param>
        /// <param name="wasNetworked">Indicates whether the device was network or not for tracking whether the
        /// device has ever been networked.
        /// Set to <c>null</c> to inherit value from <c>device.</c><see cref="DanteDeviceDriver.HasBeenBrowsed"/>.</param>
        /// <returns>A value indicating whether the specified device can be linked.</returns>
        public bool TryLinkDevice(DanteDeviceDriver device, bool? wasNetworked = null)
        {
            // Throws NullReferenceException when no device is linked; linking to the current
            // device returns false.
            if (LinkedDevice.Equals(device)) return false;

            if (!deviceLink.NavigateLine(device)) return false;

            SetLinkedDevice(device, wasNetworked);
            return true;
        }

        /// <summary>
        /// Occurs when <see cref="IsNetworked"/> changes.
        /// </summary>
        public event EventHandler<ConfigurationEventArgs> IsNetworkedChanged;

        private void OnIsNetworkedChanged()
        {
            var handler = IsNetworkedChanged;
            if (handler != null) handler(this, new ConfigurationEventArgs(Uid, LinkedDevice));
        }

        private void DanteDeviceHasBeenNetworkedChanged(object sender, EventArgs e)
        {
            // The flag only ever becomes true here; it is never cleared by a device going offline.
            var linkedDevice = sender as DanteDeviceDriver;
            if (linkedDevice != null)
                wasEverNetworked |= linkedDevice.HasBeenBrowsed;

            OnIsNetworkedChanged();
        }

        /// <summary>
        /// Returns the display text.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return String.Format("TempestDante.IODevice.OfflineSetup OfflineDeviceConfiguration [{0}][{1}]", Uid, LinkedDevice);
        }

        /// <summary>
        /// Finalizes this configuration and cleans up resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // Clears subscribers first so unlinking in SetLinkedDevice raises no
            // IsNetworkedChanged to outside listeners.
            if (!disposing) return;
            IsNetworkedChanged = null;
            // Passing false resets WasEverNetworked after disposal.
            SetLinkedDevice(null, false);
        }
    }
}
