#region Using Directives

using PRIRORA.NetworkTypes.IODevice;

#endregion Using Directives

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// A bridge to a Dante device driver which may not be immanently available.  This
    /// type is used as a property by value of the configuration offline device paradigm.
    /// </summary>
    public interface IDeviceLink
    {
        /// <summary>
        /// Gets a value indicating whether a <see cref="DanteDeviceDriver"/> associated with this <see cref="DeviceLink"/>
        /// matches the <see cref="DeviceResolutionData"/> at any time in the past.  This is useful because the cached
        /// resolution data may no longer match the data of the linked device, for instance, if the linked device's data
        /// has been updated after having been browsed on the network.  This property is useful in establishing whether
        /// a cached settings snapshot is from the linked device in its preferred state or whether it is from a previously
        /// browsed version of the device.
        /// </summary>
        bool HasEverResolved { get; }

        /// <summary>
        /// Gets the <see cref="DeviceLinkingContract"/> used to match a <see cref="DanteDeviceDriver"/> with this
        /// offline device's linked device.
        /// </summary>
        /// <value>a contract.</value>
        DeviceLinkingContract Contract { get; }

        /// <summary>
        /// Gets data about matching criteria which resulted in automatically acquiring a reference to
        /// the <see cref="DanteDeviceDriver"/>, or a string that appropriately describes the state when the
        /// reference was lost.
        /// </summary>
        /// <value>a value.</value>
        DeviceResolutionData ResolutionData { get; }

        /// <summary>
        /// Gets the snapshot of settings of the linked device from an instance in time when the device's capabilities
        /// were known and when offline device settings were preserved (typically either upon the device becoming
        /// un-networked, or at the time the offline configurations are saved).
        /// </summary>
        DeviceSettings LinkSettings { get; }
    }
}
