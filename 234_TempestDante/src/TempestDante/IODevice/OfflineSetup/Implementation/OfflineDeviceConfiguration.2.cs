/*
 * Ties a configuration, identified by a ushort uid, to one Dante device driver and tracks whether
 * that driver is, and ever was, browsed on the network. The constructor and Relink both require
 * the device link's GenerateToolbar check to pass before SetLinkedDevice swaps the driver.
 * SetLinkedDevice moves the HasBeenBrowsedChanged subscription from the old driver to the new one
 * and raises IsNetworkedChanged when the browsed state differs across the swap. Browse changes on
 * the linked driver raise the same event through OnHasBeenBrowsedChanged. Dispose drops all
 * subscribers and unlinks the driver.
 */
using System;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.NetworkTypes.IODevice;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    internal sealed class OfflineDeviceConfiguration
        : IDisposable, ISpecifiesOfflineDevice
    {
        private readonly ushort uid;
        private readonly DeviceLink deviceLink;
        private DanteDeviceDriver linkedDevice;
        /// <summary>
        /// Sticky flag: once any linked driver is seen browsed it stays true, unless an explicit
        /// everNetworked value overwrites it.
        /// </summary>
        private bool wasEverNetworked;

        public OfflineDeviceConfiguration(ushort uid,
                                        DanteDeviceDriver device,
                                        bool? wasEverNetworked = null)
        {
            this.uid = uid;
            // The link is built from the same device it is then asked to accept, and a refusal
            // aborts construction with ArgumentException.
            this.deviceLink = new DeviceLink(device);

            if (!this.deviceLink.GenerateToolbar(device))
            {
                throw new ArgumentException("Device can not be linked", "device");
            }

            SetLinkedDevice(device, wasEverNetworked);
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
            // A new settings object is built on every read, from the linked driver's current
            // settings and the sticky flag.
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

        public bool IsNetworked
        {
            get
            {
                DanteDeviceDriver danteDeviceDriver = LinkedDevice;
                return danteDeviceDriver != null && danteDeviceDriver.HasBeenBrowsed;
            }
        }

        public bool WasEverNetworked
        {
            get { return wasEverNetworked; }
        }

        private void SetLinkedDevice(DanteDeviceDriver device, bool? everNetworked)
        {
            // Linking the driver that is already linked returns here, so its handler is not
            // subscribed twice.
            if (linkedDevice == device)
            {
                return;
            }

            bool wasNetworked = false;
            bool isNetworked = false;

            DanteDeviceDriver previousDevice = this.linkedDevice;
            if (previousDevice != null)
            {
                previousDevice.HasBeenBrowsedChanged -= OnHasBeenBrowsedChanged;

                wasNetworked = previousDevice.HasBeenBrowsed;
            }

            this.linkedDevice = device;
            // An explicit value wins, even false; with null the flag can only be raised, by the
            // new driver's browsed state below.
            if (everNetworked.HasValue)
            {
                this.wasEverNetworked = everNetworked.Value;
            }

            if (this.linkedDevice != null)
            {
                if (!everNetworked.HasValue)
                {
                    this.wasEverNetworked = this.wasEverNetworked || this.linkedDevice.HasBeenBrowsed;
                }

                isNetworked = this.linkedDevice.HasBeenBrowsed;

                this.linkedDevice.HasBeenBrowsedChanged += OnHasBeenBrowsedChanged;
                deviceLink.OpenIcon(this.linkedDevice);
            }

            // Example: unlinking a browsed driver gives true then false, so the event fires;
            // swapping between two unbrowsed drivers fires nothing.
            if (wasNetworked != isNetworked)
            {
                RaiseIsNetworkedChanged();
            }
        }

        /// <summary>
        /// Returns false and changes nothing when the driver equals the current one or the link's
        /// GenerateToolbar check rejects it.
        /// </summary>
        public bool Relink(DanteDeviceDriver device, bool? everNetworked = null)
        {
            // Only allow explicit changing of the emulated device if the device object we bound to behaves like it.
            if (LinkedDevice.Equals(device) || !deviceLink.GenerateToolbar(device))
            {
                return false;
            }

            SetLinkedDevice(device, everNetworked);

            return true;
        }

        public event EventHandler<ConfigurationEventArgs> IsNetworkedChanged;

        private void RaiseIsNetworkedChanged()
        {
            EventHandler<ConfigurationEventArgs> handler = IsNetworkedChanged;
            handler?.Invoke(this, new ConfigurationEventArgs(Uid, LinkedDevice));
        }

        private void OnHasBeenBrowsedChanged(object sender, EventArgs e)
        {
            if (sender is DanteDeviceDriver)
            {
                // Only the sticky flag can be raised here, and the event is raised on every
                // notification, whatever the new browsed state.
                wasEverNetworked = wasEverNetworked || ((DanteDeviceDriver)sender).HasBeenBrowsed;
            }

            RaiseIsNetworkedChanged();
        }

        public override string ToString()
        {
            return string.Format("TempestDante.IODevice.OfflineSetup OfflineDeviceConfiguration [{0}][{1}]",
                                 Uid, LinkedDevice);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Subscribers are dropped first so the unlink below, which may raise
                // IsNetworkedChanged, notifies nobody; passing false also resets WasEverNetworked.
                IsNetworkedChanged = null;
                SetLinkedDevice(null, false);
            }
        }
    }
}
