namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// Interface for a configuration which specifies an offline Dante device.
    /// </summary>
    public interface ISpecifiesOfflineDevice
    {
        /// <summary>
        /// Gets the unique identifier for this offline configuration.
        /// </summary>
        /// <value>an integer.</value>
        ushort Uid { get; }

        /// <summary>
        /// Gets the <see cref="DeviceLink"/> used to reference the <see cref="DanteDeviceDriver"/>.  When this offline
        /// device is reassigned, and its settings are transferred to a device, the <see cref="DeviceLink"/> updates to
        /// continue to reference the same offline settings.
        /// </summary>
        /// <value>a value.</value>
        IDeviceLink DeviceLink { get; }

        /// <summary>
        /// Gets the stored settings containing non-default settings and capabilities of the specific Dante device to
        /// which this device configuration object is linked. (The settings which describe all other configurable
        /// aspects of this device configuration are specified elsewhere).
        /// </summary>
        /// <value>a value.</value>
        OfflineDeviceSettings Settings { get; }

        /// <summary>
        /// Gets the <see cref="DanteDeviceDriver"/> to which this configuration is linked.  Note that a
        /// <see cref="DanteDeviceDriver"/> doesn't need to be linked to an offline configuration, in which case
        /// the <see cref="DanteDeviceDriver"/> will be located and linked when the device is browsed on the network.
        /// </summary>
        /// <value>a device.</value>
        DanteDeviceDriver LinkedDevice { get; }

        /// <summary>
        /// Gets a value indicating whether this configuration's <see cref="LinkedDevice"/> (if it is assigned) is
        /// currently browsed on the network.
        /// </summary>
        /// <value>a value.</value>
        bool IsNetworked { get; }

        /// <summary>
        /// Gets a value indicating whether the <see cref="LinkedDevice"/> for this configuration has ever been browsed
        /// on the network.
        /// </summary>
        /// <value>a value.</value>
        bool WasEverNetworked { get; }

        /// <summary>
        /// Occurs when the networked status of this configuration has changed.<br/>
        /// NOTE: This event is automatically raised whenever <see cref="LinkedDevice"/> is set and its
        /// networked status differs from the its previous device.
        /// </summary>
        event System.EventHandler<ConfigurationEventArgs> IsNetworkedChanged;
    }
}
