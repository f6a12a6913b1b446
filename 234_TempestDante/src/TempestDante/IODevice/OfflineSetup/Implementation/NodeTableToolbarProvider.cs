using System;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// Base for a device link. Contract, ResolutionData and LinkSettings always throw; only
    /// HasEverResolved comes from the subclass.
    /// </summary>
    internal abstract class NodeTableToolbarProvider : IDeviceLink
    {
        /// <summary> Gets the contract variable              </summary>
        DeviceLinkingContract IDeviceLink.Contract
        { get { throw new NotSupportedException(); } }

        /// <summary> Gets the resolution data variable      </summary>
        DeviceResolutionData IDeviceLink.ResolutionData
        { get { throw new NotSupportedException(); } }

        /// <summary> Gets the link settings variable        </summary>
        DeviceSettings IDeviceLink.LinkSettings
        { get { throw new NotSupportedException(); } }

        /// <summary> Gets a value indicating whether
        /// the Dante device was resolved previously       </summary>
        public abstract bool HasEverResolved { get; }
    }
}
