/*
 * Ties an offline device configuration, identified by a ushort uid, to one Dante device driver at
 * a time and reports when that driver's browsed state changes. The constructor checks the driver
 * through a DeviceLink and links it. Relink swaps in another driver, and Dispose links null, which
 * unsubscribes from the last driver. While a driver is linked, the class listens to its
 * HasBeenBrowsedChanged event, keeps a sticky wasEverNetworked flag and raises IsNetworkedChanged
 * with the uid and the current driver.
 */
namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    using System;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

    /// <summary>
    /// Offline device configuration that is linked to a device driver and keeps track of whether
    /// that device has ever been networked.
    /// </summary>
    internal sealed class LinkedOfflineDeviceConfiguration : ISpecifiesOfflineDevice, IDisposable
    {
        public LinkedOfflineDeviceConfiguration (ushort uid, DanteDeviceDriver d, bool? everNetworked = null)
        {
            this.uid = uid;
            this.deviceLink = new DeviceLink (d);

            // A driver the DeviceLink refuses to show is rejected before any event subscription is
            // made, so a failed construction leaves no handler attached to the driver.
            if (!this.deviceLink.ShowTreeNode (d))
            {
                throw new ArgumentException ("Device can not be linked", "device");
            }

            this.LinkDevice (d, everNetworked);
        }

        public ushort Uid { get { return this.uid; } }

        public IDeviceLink DeviceLink
        {
            get
            {
                return this.deviceLink;
            }
        }

        public OfflineDeviceSettings Settings
        {
            get
            {
                // A new OfflineDeviceSettings is built on each read, so it reflects the linked
                // driver's settings and the ever-networked flag at that moment.
                return new OfflineDeviceSettings (this.LinkedSettings, this.WasEverNetworked);
            }
        }

        private PRIRORA.NetworkTypes.IODevice.DeviceSettings LinkedSettings
        {
            get
            {
                return this.LinkedDevice.Settings;
            }
        }

        public DanteDeviceDriver LinkedDevice
        {
            get
            {
                return this.linkedDevice;
            }
        }

        public bool IsNetworked
        {
            get
            {
                DanteDeviceDriver dev = this.LinkedDevice;
                return (dev != null) && dev.HasBeenBrowsed;
            }
        }

        public bool WasEverNetworked
        {
            get
            {
                return this.wasEverNetworked;
            }
        }

        private void LinkDevice (DanteDeviceDriver device, bool? everNetworked)
        {
            // Linking the driver already held does nothing: there is no resubscription, no
            // AddSelection call and no event.
            if (this.linkedDevice == device)
            {
                return;
            }

            bool oldInclusionState = false;
            bool newInclusionState = false;
            DanteDeviceDriver oldDeviceDriver = this.linkedDevice;
            if (oldDeviceDriver != null)
            {
                oldDeviceDriver.HasBeenBrowsedChanged -= this.OnHasBeenBrowsedChanged;
                oldInclusionState = oldDeviceDriver.HasBeenBrowsed;
            }
            this.linkedDevice = device;
            // An explicit everNetworked value overwrites the flag. When it is null, the flag can
            // only be raised below, never cleared. Dispose passes false, so a disposed
            // configuration reads as never networked.
            if (everNetworked.HasValue)
            {
                this.wasEverNetworked = everNetworked.Value;
            }

            // update adapter state
            if (this.linkedDevice != null)
            {
                if (!everNetworked.HasValue)
                {
                    this.wasEverNetworked |= this.linkedDevice.HasBeenBrowsed;
                }

                newInclusionState = this.linkedDevice.HasBeenBrowsed;
                this.linkedDevice.HasBeenBrowsedChanged += this.OnHasBeenBrowsedChanged;
                this.deviceLink.AddSelection (this.linkedDevice);
            }

            // The event fires only when the browsed state differs between the old and new driver,
            // and a missing driver counts as false. For example, a browsed old driver (true)
            // replaced by an unbrowsed one (false) raises it, but two browsed drivers do not.
            if (oldInclusionState != newInclusionState)
            {
                this.OnIsNetworkedChanged ();
            }
        }

        public bool Relink (DanteDeviceDriver device, bool? everNetworked = null)
        {
            // Returns false and changes nothing when the driver is already linked or the
            // DeviceLink will not show it.
            if (this.LinkedDevice.Equals (device) || !this.deviceLink.ShowTreeNode (device))
            {
                return false;
            }

            this.LinkDevice (device, everNetworked);
            return true;
        }

        /// <summary>
        /// Occurs when the networked state of the linked device changes.
        /// </summary>
        public event EventHandler<ConfigurationEventArgs> IsNetworkedChanged;

        private void OnIsNetworkedChanged ()
        {
            if (this.IsNetworkedChanged != null)
            {
                this.IsNetworkedChanged (this, new ConfigurationEventArgs (this.Uid, this.LinkedDevice));
            }
        }

        private void OnHasBeenBrowsedChanged (object sender, EventArgs e)
        {
            DanteDeviceDriver changed = sender as DanteDeviceDriver;
            if (changed != null)
            {
                // Once a browsed state of true is seen, the flag stays true, and a later false
                // does not clear it.
                this.wasEverNetworked |= changed.HasBeenBrowsed;
            }

            // Raised on every browsed-state change, including when the sender is not a
            // DanteDeviceDriver.
            this.OnIsNetworkedChanged ();
        }

        public override string ToString ()
        {
            return string.Format ("TempestDante.IODevice.OfflineSetup OfflineDeviceConfiguration [{0}][{1}]", this.Uid,
                                  this.LinkedDevice);
        }

        public void Dispose ()
        {
            this.Dispose (true);
        }

        private void Dispose (bool disposing)
        {
            if (disposing)
            {
                this.IsNetworkedChanged = null; // not really neccessary 
                // Because the event was cleared on the line above, any networked-state change
                // caused by unlinking here reaches no subscriber.
                this.LinkDevice (null, false); // free LinkedDevice & unsubscribe eventhandling
            }
        }

        private readonly ushort uid;
        private readonly DeviceLink deviceLink;
        private DanteDeviceDriver linkedDevice;
        private bool wasEverNetworked = false;
    }
}
