/*
 * Abstract base that satisfies IDeviceLink explicitly but supports none of its members. Reading
 * Contract, ResolutionData or LinkSettings through the interface throws NotSupportedException.
 * Only HasEverResolved is left for derived classes to supply.
 */
using PRIRORA.NetworkTypes.IODevice;
using System;
using PRIRORA.DraneNo.IODevice.OfflineSetup.Implementation;

namespace DraneNo.IODevice.OfflineSetup.Implementation
{
    internal abstract class EditorFactoryPartitionOptions : IDeviceLink
    {
        DeviceLinkingContract IDeviceLink.Contract
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        DeviceResolutionData IDeviceLink.ResolutionData
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        DeviceSettings IDeviceLink.LinkSettings
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// This is the one member whose behaviour is left to the derived class; the explicit
        /// interface members above cannot be overridden there.
        /// </summary>
        public abstract bool HasEverResolved { get; }
    }
}
