using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// This abstract class is not intended to be used by end-users - please do not type-check against it in your code.
    /// </summary>
    internal abstract class FileInfoDirectoryManager : IDeviceLink
    {
        /// <summary>
        /// Subclasses decide resolution status; the base class supplies no default.
        /// </summary>
        public abstract bool HasEverResolved { get; }

        protected FileInfoDirectoryManager()
        {
        }

        /// <summary>
        /// Contract, resolution data and link settings are explicit interface members that always
        /// throw NotSupportedException, so callers holding an IDeviceLink must not read them.
        /// </summary>
        DeviceLinkingContract IDeviceLink.Contract
        {
            get { throw new NotSupportedException(); }
        }

        DeviceResolutionData IDeviceLink.ResolutionData
        {
            get { throw new NotSupportedException(); }
        }

        PRIRORA.NetworkTypes.IODevice.DeviceSettings IDeviceLink.LinkSettings
        {
            get { throw new NotSupportedException(); }
        }
    }
}
