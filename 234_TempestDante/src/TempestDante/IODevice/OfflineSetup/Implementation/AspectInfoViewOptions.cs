#region Using Directives

using System;

using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

#endregion Using Directives

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// This class only exists to kludge together functionality that used to be provided only by
    /// the partially-constructed <see cref="DanteDeviceDriver"/>, which worked during its construction
    /// process because assumptions were made in the <see cref="DeviceLink"/> class that a
    /// <see cref="DanteDeviceDriver"/> is only referenced after its construction is completed.
    /// Creating a more formal contract in <see cref="DeviceLink"/> would, presumably, have required
    /// a considerable amount of additional machinery.
    /// </summary>
    internal abstract class AspectInfoViewOptions : IDeviceLink
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AspectInfoViewOptions"/> class.
        /// </summary>
        protected AspectInfoViewOptions()
        {
        }

        /// <summary>
        /// Gets a value indicating whether a <see cref="DanteDeviceDriver"/> associated with this <see cref="DeviceLink"/>
        /// matches the <see cref="DeviceResolutionData"/> at any time in the past.  This is useful because the cached
        /// resolution data may no longer match the data of the linked device, for instance, if the linked device's data
        /// has been updated after having been browsed on the network.  This property is useful in establishing whether
        /// a cached settings snapshot is from the linked device in its preferred state or whether it is from a previously
        /// browsed version of the device.
        /// </summary>
        public abstract bool HasEverResolved { get; }

        /// <summary>
        /// Gets the <see cref="DeviceLinkingContract"/>; not supported by this class.
        /// </summary>
        /// <exception cref="NotSupportedException">Thrown always.</exception>
        DeviceLinkingContract IDeviceLink.Contract => throw new NotSupportedException();

        /// <summary>
        /// Gets the <see cref="DeviceResolutionData"/>; not supported by this class.
        /// </summary>
        /// <exception cref="NotSupportedException">Thrown always.</exception>
        DeviceResolutionData IDeviceLink.ResolutionData => throw new NotSupportedException();

        /// <summary>
        /// Gets the snapshot of settings of the linked device; not supported by this class.
        /// </summary>
        /// <exception cref="NotSupportedException">Thrown always.</exception>
        DeviceSettings IDeviceLink.LinkSettings => throw new NotSupportedException();
    }
}
