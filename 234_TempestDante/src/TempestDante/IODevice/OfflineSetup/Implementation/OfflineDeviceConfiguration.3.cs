/*
 * Ties an offline configuration, identified by its ushort uid, to one live driver through a
 * DeviceLink, and tracks whether that driver is networked, meaning it has been browsed. Both the
 * constructor and Relink require the link's SortStream to accept the driver before SetLinkedDevice
 * moves the event subscription to it. IsNetworkedChanged fires when a relink changes the networked
 * state and whenever the linked driver reports a browse change. WasEverNetworked only rises unless
 * an explicit value is passed, and Dispose drops subscribers and unlinks.
 */
using System;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    internal sealed class OfflineDeviceConfiguration : IDisposable, ISpecifiesOfflineDevice
    {
        private readonly ushort uid;
        private readonly DeviceLink deviceLink;
        private DanteDeviceDriver linkedDevice;
        /// <summary>
        /// Sticky flag: once true it stays true unless SetLinkedDevice receives an explicit value,
        /// as Dispose does with false.
        /// </summary>
        private bool wasEverNetworked;

        public OfflineDeviceConfiguration(ushort uid, DanteDeviceDriver device, bool? wasEverNetworked = null)
        {
            this.uid = uid;
            deviceLink = new DeviceLink(device);
            // If SortStream rejects the driver, the constructor throws before any subscription is
            // made, so no event handler is left attached.
            if (!deviceLink.SortStream(device))
            {
                throw new ArgumentException("Device can not be linked", "device");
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
                // Builds a new snapshot on each read; it reads LinkedDevice.Settings, so it needs
                // a linked driver, and after Dispose LinkedDevice is null.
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

        private void SetLinkedDevice(DanteDeviceDriver device, bool? everNetworked)
        {
            // Linking the same driver again returns early, which also prevents a second
            // subscription to its event.
            if (linkedDevice == device)
            {
                return;
            }
            var wasNetworked = false;
            var isNetworked = false;
            var previousDevice = linkedDevice;
            // The old driver is unsubscribed first so its later browse changes stop reaching this
            // configuration; its browsed state is kept to compare with the new driver's.
            if (previousDevice != null)
            {
                previousDevice.HasBeenBrowsedChanged -= OnHasBeenBrowsedChanged;
                wasNetworked = previousDevice.HasBeenBrowsed;
            }
            linkedDevice = device;
            // An explicit value overrides the flag, even lowering it; with null the flag only
            // gains the new driver's browsed state below.
            if (everNetworked.HasValue)
            {
                wasEverNetworked = everNetworked.Value;
            }
            if (linkedDevice != null)
            {
                if (!everNetworked.HasValue)
                {
                    wasEverNetworked = wasEverNetworked || linkedDevice.HasBeenBrowsed;
                }
                isNetworked = linkedDevice.HasBeenBrowsed;
                linkedDevice.HasBeenBrowsedChanged += OnHasBeenBrowsedChanged;
                // JoinCondition runs only for a non-null driver, so unlinking to null skips it.
                deviceLink.JoinCondition(linkedDevice);
            }
            // Fires only on a real change, e.g. an unbrowsed old driver and a browsed new one
            // (false to true); two browsed drivers raise nothing.
            if (wasNetworked != isNetworked)
            {
                OnIsNetworkedChanged();
            }
        }

        public bool Relink(DanteDeviceDriver device, bool? everNetworked = null)
        {
            // LinkedDevice is used without a null check, so Relink needs a linked driver; it
            // returns false for the same driver or one SortStream rejects, leaving the current
            // link unchanged.
            if (LinkedDevice.Equals(device) || !deviceLink.SortStream(device))
            {
                return false;
            }
            SetLinkedDevice(device, everNetworked);
            return true;
        }

        private void OnIsNetworkedChanged()
        {
            // Copies the delegate to a local before the null test, so a handler removed between
            // the test and the call cannot cause a null invocation.
            var handler = IsNetworkedChanged;
            if (handler != null)
            {
                handler(this, new ConfigurationEventArgs(Uid, LinkedDevice));
            }
        }

        private void OnHasBeenBrowsedChanged(object sender, EventArgs e)
        {
            // A sender that is not a driver still raises IsNetworkedChanged but cannot change the
            // sticky flag.
            var device = sender as DanteDeviceDriver;
            if (device != null)
            {
                wasEverNetworked |= device.HasBeenBrowsed;
            }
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
                // Handlers are cleared before unlinking, so the change raised by
                // SetLinkedDevice(null, false) reaches no one; the false also resets
                // WasEverNetworked.
                IsNetworkedChanged = null;
                SetLinkedDevice(null, false);
            }
        }
    }
}
