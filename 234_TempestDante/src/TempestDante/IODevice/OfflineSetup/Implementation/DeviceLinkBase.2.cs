using System;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// Provides no-op (throws <see cref="NotSupportedException"/> instead) implementations for all methods of <see cref="IDeviceLink"/>.
    /// </summary>
    internal abstract class DeviceLinkBase : IDeviceLink
    {
        public abstract bool HasEverResolved { get; }

        /// <summary>
        /// Only HasEverResolved must be implemented; the other members throw NotSupportedException
        /// when read through the interface.
        /// </summary>
        DeviceLinkingContract IDeviceLink.Contract { get { throw new NotSupportedException(); } }

        DeviceResolutionData IDeviceLink.ResolutionData { get { throw new NotSupportedException(); } }

        DeviceSettings IDeviceLink.LinkSettings { get { throw new NotSupportedException(); } }
    }
}
