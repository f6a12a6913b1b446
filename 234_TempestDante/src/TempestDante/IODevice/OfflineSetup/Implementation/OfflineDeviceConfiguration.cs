/*
 * Tracks which Dante device driver an offline-device configuration is bound to and whether that
 * driver is currently networked, meaning it has been browsed. The constructor and
 * ChangeLinkedDevice first check the new driver against the device link, then call
 * SetLinkedDevice. SetLinkedDevice moves the HasBeenBrowsedChanged subscription from the old
 * driver to the new one, updates the sticky WasEverNetworked flag, and raises IsNetworkedChanged
 * when the old and new networked states differ. Settings combines the linked driver's settings
 * with that flag, and Dispose drops all subscribers before unlinking the driver.
 */
using System;
using PRIRORA.IODevice.DeviceInfo;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

// ReSharper disable once CheckNamespace
namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// Holds the configuration for an offline device.
    /// </summary>
    internal sealed class OfflineDeviceConfiguration : IDisposable, ISpecifiesOfflineDevice
    {
        private readonly ushort uid;
        private readonly DeviceLink deviceLink;
        private DanteDeviceDriver linkedDevice;
        /// <summary>
        /// Sticky flag: once a linked driver reports HasBeenBrowsed it stays true, unless an
        /// explicit value is passed to SetLinkedDevice.
        /// </summary>
        private bool wasEverNetworked;
        private EventHandler<ConfigurationEventArgs> isNetworkedChanged;

        public OfflineDeviceConfiguration(ushort uid, DanteDeviceDriver device, bool? wasEverNetworked = null)
        {
            this.uid = uid;
            this.deviceLink = new DeviceLink(device);
            // A driver the device link refuses makes construction fail, so every instance starts
            // with an accepted driver.
            if (!this.deviceLink.ChangeVector(device))
                throw new ArgumentException("Device can not be linked", "device");
            SetLinkedDevice(device, wasEverNetworked);
        }

        /// <summary>
        /// Uniquely identifies this configuration.
        /// </summary>
        public ushort Uid
        {
            get { return uid; }
        }

        /// <summary>
        /// Link to the configured device.
        /// </summary>
        public IDeviceLink DeviceLink
        {
            get { return deviceLink; }
        }


        public OfflineDeviceSettings Settings
        {
            // A new snapshot is built on each read, so later changes to the driver or the flag do
            // not show up in a value already returned.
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
                var device = LinkedDevice;
                return device != null && device.HasBeenBrowsed;
            }
        }

        public bool WasEverNetworked
        {
            get { return wasEverNetworked; }
        }

        private void SetLinkedDevice(DanteDeviceDriver device, bool? everNetworked)
        {
            // Relinking the same driver returns early, so its handler is never subscribed twice.
            if (linkedDevice == device) return;
            var wasNetworked = false;
            var isNetworked = false;
            var previous = linkedDevice;
            if (previous != null)
            {
                previous.HasBeenBrowsedChanged -= OnHasBeenBrowsedChanged;
                wasNetworked = previous.HasBeenBrowsed;
            }
            linkedDevice = device;
            // An explicit everNetworked overrides the flag, and this holds even when device is
            // null.
            if (everNetworked.HasValue)
                wasEverNetworked = everNetworked.Value;
            if (linkedDevice != null)
            {
                // Without an explicit value the flag can only be raised. For example, false
                // becomes true when the new driver is already browsed, and it never goes back to
                // false.
                if (!everNetworked.HasValue)
                    wasEverNetworked = wasEverNetworked || linkedDevice.HasBeenBrowsed; // reflect if already networked
                isNetworked = linkedDevice.HasBeenBrowsed;
                linkedDevice.HasBeenBrowsedChanged += OnHasBeenBrowsedChanged;
                this.deviceLink.JoinCommand(linkedDevice);
            }
            // An event fires only when the networked state differs between the old and new
            // drivers. For example, unlinking a browsed driver gives true then false, so an event
            // is raised, while swapping between two unbrowsed drivers raises none.
            if (wasNetworked != isNetworked) OnIsNetworkedChanged();
        }


        public bool ChangeLinkedDevice(DanteDeviceDriver device, bool? everNetworked = null)
        {
            // The driver must differ from the current one and be accepted by the device link;
            // otherwise nothing changes and false is returned.
            if (LinkedDevice.Equals(device) || !this.deviceLink.ChangeVector(device))
                return false;
            SetLinkedDevice(device, everNetworked);
            return true;
        }

        /// <summary>
        /// Raised when the networked state of the linked device may have changed.
        /// </summary>
        public event EventHandler<ConfigurationEventArgs> IsNetworkedChanged
        {
            add
            {
                var handler = isNetworkedChanged;
                EventHandler<ConfigurationEventArgs> previous;
                do
                {
                    previous = handler;
                    var combined = (EventHandler<ConfigurationEventArgs>)Delegate.Combine(previous, value);
                    // CompareExchange stores combined only if the field still holds previous. If
                    // another thread changed the field in between, the loop retries with the newer
                    // handler list.
                    handler = System.Threading.Interlocked.CompareExchange(ref isNetworkedChanged, combined, previous);
                } while (!ReferenceEquals(handler, previous));
            }
            remove
            {
                var handler = isNetworkedChanged;
                EventHandler<ConfigurationEventArgs> previous;
                do
                {
                    previous = handler;
                    var remaining = (EventHandler<ConfigurationEventArgs>)Delegate.Remove(previous, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref isNetworkedChanged, remaining, previous);
                } while (!ReferenceEquals(handler, previous));
            }
        }

        private void OnIsNetworkedChanged()
        {
            var h = isNetworkedChanged;
            // The handler list is copied to a local first, so a concurrent unsubscribe cannot null
            // it between the check and the call.
            if (h != null) h(this, new ConfigurationEventArgs(Uid, LinkedDevice));
        }

        private void OnHasBeenBrowsedChanged(object sender, EventArgs e)
        {
            var device = sender as DanteDeviceDriver;
            if (device != null)
                wasEverNetworked |= device.HasBeenBrowsed;
            // The event is raised on every browse change, without comparing the old and new state.
            OnIsNetworkedChanged();
        }

        public override string ToString()
        {
            return string.Format("TempestDante.IODevice.OfflineSetup OfflineDeviceConfiguration [{0}][{1}]", Uid, LinkedDevice);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Subscribers are cleared first, so unlinking below notifies no one, and passing
                // false resets WasEverNetworked.
                isNetworkedChanged = null;
                SetLinkedDevice(null, false);
            }
        }
    }

}
