/*
 * Links one offline configuration, identified by its uid, to a live device driver and reports when
 * the networked state of that link changes. The constructor and ResolveOutline both pass the
 * device through the link's OpenCondition check and then SetLinkedDevice. SetLinkedDevice moves
 * the browsed-state subscription from the old driver to the new one and registers the new driver
 * with the link. IsNetworked follows the linked driver's browsed flag, while WasEverNetworked is a
 * sticky flag that only an explicit value can clear. Dispose drops all listeners and unlinks the
 * driver.
 */
namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    using System;

    using PRIRORA.NetworkTypes.IODevice;

    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

    internal sealed class MenuItemProviderToolbarProvider : IDisposable, ISpecifiesOfflineDevice
    {
        private readonly ushort uid;
        private readonly DeviceLink deviceLink;
        private DanteDeviceDriver linkedDevice;
        private bool wasEverNetworked;

        public MenuItemProviderToolbarProvider(
                ushort uid,
                DanteDeviceDriver device,
                bool? wasEverNetworked = null)
        {
            this.uid = uid;
            deviceLink = new DeviceLink(device);

            // Construction fails with ArgumentException when the link refuses the device, so no
            // instance exists for a device the link rejected.
            if (!deviceLink.OpenCondition(device))
            {
                throw new ArgumentException("Device can not be linked", nameof(device));
            }

            SetLinkedDevice(device, wasEverNetworked);
        }

        public event EventHandler<ConfigurationEventArgs> IsNetworkedChanged;

        public ushort Uid
        {
            get
            {
                return uid;
            }
        }

        public IDeviceLink DeviceLink
        {
            get
            {
                return deviceLink;
            }
        }

        public OfflineDeviceSettings Settings
        {
            get
            {
                // Builds a new snapshot on every read from the linked driver's current settings
                // and the sticky flag.
                return new OfflineDeviceSettings(LinkedDeviceSettings, WasEverNetworked);
            }
        }

        private DeviceSettings LinkedDeviceSettings
        {
            get
            {
                return LinkedDevice.Settings;
            }
        }

        public DanteDeviceDriver LinkedDevice
        {
            get
            {
                return linkedDevice;
            }
        }

        public bool IsNetworked
        {
            get
            {
                var device = LinkedDevice;
                return device != null && device.HasBeenBrowsed;
            }
        }

        public bool WasEverNetworked
        {
            get
            {
                return wasEverNetworked;
            }
        }

        /// <summary>
        /// A networked value that is passed in overwrites the sticky flag, while null ORs in the
        /// new driver's browsed state. The change event fires only when the old and new drivers
        /// differ in browsed state. Swapping a browsed driver for an unbrowsed one raises it, but
        /// swapping two browsed drivers does not.
        /// </summary>
        private void SetLinkedDevice(DanteDeviceDriver device, bool? networked)
        {
            if (linkedDevice == device)
            {
                return;
            }

            var wasNetworked = false;
            var isNetworked = false;

            if (linkedDevice != null)
            {
                linkedDevice.HasBeenBrowsedChanged -= OnHasBeenBrowsedChanged;
                wasNetworked = linkedDevice.HasBeenBrowsed;
            }

            linkedDevice = device;

            if (networked.HasValue)
            {
                wasEverNetworked = networked.Value;
            }

            if (linkedDevice != null)
            {
                if (networked == null)
                {
                    wasEverNetworked |= linkedDevice.HasBeenBrowsed;
                }

                isNetworked = linkedDevice.HasBeenBrowsed;
                linkedDevice.HasBeenBrowsedChanged += OnHasBeenBrowsedChanged;
                deviceLink.RegisterTreeNode(linkedDevice);
            }

            if (wasNetworked != isNetworked)
            {
                OnIsNetworkedChanged();
            }
        }

        public bool ResolveOutline(DanteDeviceDriver device, bool? networked = null)
        {
            // Returns false without relinking when the device equals the current one or the link
            // refuses it. True means the link moved, and any networked-state change has already
            // been raised.
            if (LinkedDevice.Equals(device) || !deviceLink.OpenCondition(device))
            {
                return false;
            }

            SetLinkedDevice(device, networked);

            return true;
        }

        private void OnIsNetworkedChanged()
        {
            var handler = IsNetworkedChanged;
            handler?.Invoke(this, new ConfigurationEventArgs(Uid, LinkedDevice));
        }

        /// <summary>
        /// Raises the change event on every browsed-state change of the linked driver. This handler
        /// only ever sets the sticky flag and never clears it.
        /// </summary>
        private void OnHasBeenBrowsedChanged(object sender, EventArgs e)
        {
            var device = sender as DanteDeviceDriver;

            if (device != null)
            {
                wasEverNetworked |= device.HasBeenBrowsed;
            }

            OnIsNetworkedChanged();
        }

        public override string ToString()
        {
            return string.Format(
                    "TempestDante.IODevice.OfflineSetup OfflineDeviceConfiguration [{0}][{1}]",
                    Uid,
                    LinkedDevice);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Listeners are cleared first, so the change event raised while unlinking below
                // reaches no one. Passing false also resets the sticky flag.
                IsNetworkedChanged = null;
                SetLinkedDevice(null, false);
            }
        }
    }
}
