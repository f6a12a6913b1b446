#region Using Directives

using System;

using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

#endregion Using Directives

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary> An Assistant Loader Options. </summary>
    internal sealed class AssistantLoaderViewOptions : IDisposable, ISpecifiesOfflineDevice
    {
        #region Data

        /// <summary> The link used to reference the device. </summary>
        private readonly DeviceLink m_deviceLink;

        /// <summary> The device to which this configuration is linked. </summary>
        private DanteDeviceDriver m_linkedDevice;

        /// <summary> Whether the linked device has ever been browsed on the network. </summary>
        private bool m_linkedDeviceHasEvereverBeenBrowsed;

        #endregion Data

        #region Constructors

        /// <summary> Initializes a new instance of the AssistantLoaderOptions class.
        /// <para></para></summary>
        public AssistantLoaderViewOptions(ushort uid, DanteDeviceDriver device, bool? overrideHasEverBeenBrowsed = null)
        {
            // Uid is set before any event can be raised, because OnHasBeenNetworkedChanged puts it
            // into ConfigurationEventArgs.
            Uid = uid;
            m_deviceLink = new DeviceLink(device);
            // The link must resolve to the same device it was built from. If it does not, the
            // constructor throws before any handler is attached, so a failed construction leaves
            // nothing subscribed.
            if (!m_deviceLink.ResolveToDevice(device))
            {
                throw new ArgumentException("Device can not be linked", nameof(device));
            }
            // m_linkedDevice is still null at this point, so InitializeDevice always subscribes to
            // the device. It raises IsNetworkedChanged only when the device is already browsed,
            // and at that moment no listener can have been attached yet.
            InitializeDevice(device, overrideHasEverBeenBrowsed);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the unique identifier for this offline configuration.
        /// </summary>
        /// <value>an integer.</value>
        public ushort Uid { get; }

        /// <summary>
        /// Gets the <see cref="DeviceLink"/> used to reference the <see cref="DanteDeviceDriver"/>.  When this offline
        /// device is reassigned, and its settings are transferred to a device, the <see cref="DeviceLink"/> updates to
        /// continue to reference the same offline settings.
        /// </summary>
        /// <value>a value.</value>
        public IDeviceLink DeviceLink => m_deviceLink;

        /// <summary>
        /// Gets the stored settings containing non-default settings and capabilities of the specific Dante device to
        /// which this device configuration object is linked. (The settings which describe all other configurable
        /// aspects of this device configuration are specified elsewhere).
        /// </summary>
        /// <value>a value.</value>
        public OfflineDeviceSettings Settings => new OfflineDeviceSettings(DeviceSettings, WasEverNetworked);

        /// <summary>
        /// Gets the device settings for the linked <see cref="DanteDeviceDriver"/>.
        /// </summary>
        private DeviceSettings DeviceSettings => LinkedDevice.Settings;

        /// <summary>
        /// Gets the <see cref="DanteDeviceDriver"/> to which this configuration is linked.  Note that a
        /// <see cref="DanteDeviceDriver"/> doesn't need to be linked to an offline configuration, in which case
        /// the <see cref="DanteDeviceDriver"/> will be located and linked when the device is browsed on the network.
        /// </summary>
        /// <value>a device.</value>
        public DanteDeviceDriver LinkedDevice => m_linkedDevice;

        /// <summary>
        /// Gets a value indicating whether this configuration's <see cref="LinkedDevice"/> (if it is assigned) is
        /// currently browsed on the network.
        /// </summary>
        /// <value>a value.</value>
        public bool IsNetworked => LinkedDevice?.HasBeenBrowsed == true;

        /// <summary>
        /// Gets a value indicating whether the <see cref="LinkedDevice"/> for this configuration has ever been browsed
        /// on the network.
        /// </summary>
        /// <value>a value.</value>
        public bool WasEverNetworked => m_linkedDeviceHasEvereverBeenBrowsed;

        #endregion Properties

        #region Event Handlers

        /// <summary> Links this configuration to the specified device and updates its networked status.
        /// <para></para></summary>
        private void InitializeDevice(DanteDeviceDriver device, bool? overrideHasEverBeenBrowsed)
        {
            // Relinking the same device would subscribe the handler a second time, so a repeated
            // call returns without changing anything.
            if (m_linkedDevice == device)
            {
                return;
            }

            bool oldLinkedDeviceIsNetworked = false;
            bool newLinkedDeviceIsNetworked = false;
            if (m_linkedDevice != null)
            {
                m_linkedDevice.HasBeenBrowsedChanged -= HandleHasBeenNetworkedChanged;
                // The old device's browsed state is captured before the swap, so the change can be
                // detected across the two devices. For example, an old device that was browsed and
                // a new one that is not counts as a change.
                oldLinkedDeviceIsNetworked = m_linkedDevice.HasBeenBrowsed;
            }

            m_linkedDevice = device;

            if (overrideHasEverBeenBrowsed.HasValue)
            {                
                // An explicit override wins even when the new device is null. Dispose relies on
                // this by passing false, which clears the flag.
                m_linkedDeviceHasEvereverBeenBrowsed = overrideHasEverBeenBrowsed.Value;
            }

            if (m_linkedDevice != null)
            {
                if (!overrideHasEverBeenBrowsed.HasValue)
                {
                    // Without an override the flag is sticky and only ever moves from false to
                    // true. For example, if it is already true, a new device that has not been
                    // browsed leaves it true.
                    m_linkedDeviceHasEvereverBeenBrowsed = m_linkedDeviceHasEvereverBeenBrowsed || m_linkedDevice.HasBeenBrowsed;
                }

                newLinkedDeviceIsNetworked = m_linkedDevice.HasBeenBrowsed;
                m_linkedDevice.HasBeenBrowsedChanged += HandleHasBeenNetworkedChanged;
                // Resolution data is refreshed from the new device, so later matching is done
                // against the device that is currently linked.
                m_deviceLink.TrySetResolutionDataFromDevice(m_linkedDevice);
            }

            // The event fires only when the networked state differs between the old and new link.
            // Swapping one browsed device for another browsed device raises nothing.
            if (oldLinkedDeviceIsNetworked != newLinkedDeviceIsNetworked)
            {
                OnHasBeenNetworkedChanged();
            }
        }

        /// <summary>
        /// Reassigns the linked device.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="overrideHasEverBeenBrowsed">If non-null, the HasEverBeenNetworked status will be set to this boolean value.</param>
        /// <returns>Returns true if the linked device was updated.</returns>
        public bool ReassignLinkedDevice(DanteDeviceDriver device, bool? overrideHasEverBeenBrowsed = null)
        {
            // This dereferences LinkedDevice without a null check, so it assumes a device is still
            // linked. If the link cannot resolve to the new device, nothing changes and the method
            // returns false.
            if (LinkedDevice.Equals(device) || !m_deviceLink.ResolveToDevice(device))
            {
                return false;
            }
            InitializeDevice(device, overrideHasEverBeenBrowsed);
            return true;
        }

        /// <summary>
        /// Occurs when the networked status of this configuration has changed.<br/>
        /// NOTE: This event is automatically raised whenever <see cref="LinkedDevice"/> is set and its
        /// networked status differs from the its previous device.
        /// </summary>
        public event EventHandler<ConfigurationEventArgs> IsNetworkedChanged;

        /// <summary> Raises the event.
        /// <para></para></summary>
        private void OnHasBeenNetworkedChanged()
        {
            IsNetworkedChanged?.Invoke(this, new ConfigurationEventArgs(Uid, LinkedDevice));
        }

        /// <summary> Handles the device network status changed event.
        /// <para></para></summary>
        /// <param name="sender"> The event sender. </param>
        /// <param name="e">      Event information to send to registered event handlers. </param>
        private void HandleHasBeenNetworkedChanged(object sender, EventArgs e)
        {
            if (sender is DanteDeviceDriver device)
            {
                // A device dropping off the network never clears the ever-browsed flag. Only a
                // transition to browsed can set it.
                m_linkedDeviceHasEvereverBeenBrowsed = m_linkedDeviceHasEvereverBeenBrowsed || device.HasBeenBrowsed;
            }
            OnHasBeenNetworkedChanged();
        }

        #endregion Event Handlers

        #region Methods

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        public override string ToString()
        {
            return $@"TempestDante.IODevice.OfflineSetup OfflineDeviceConfiguration [{Uid}][{LinkedDevice}]";
        }

        /// <summary>
        /// Performs application-defined tasks associated with releasing or resetting resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary> Dispose implementation.
        /// <para></para></summary>
        /// <param name="isUserDisposing"> true if is user disposing. </param>
        private void Dispose(bool isUserDisposing)
        {
            if (isUserDisposing)
            {
                // Listeners are detached first, so the unlinking below does not notify anyone.
                IsNetworkedChanged = null;
                // Passing null unsubscribes from the linked device's events, and passing false
                // resets the ever-browsed flag.
                InitializeDevice(null, false);
            }
        }

        #endregion Methods
    }
}
