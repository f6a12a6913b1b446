/*
 * Base for device links that leaves HasEverResolved abstract. Its contract, resolution-data and
 * link-settings members are explicit interface implementations that throw NotSupportedException
 * when read through IDeviceLink.
 */
using System;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    internal abstract class DeviceLinkBase : IDeviceLink
    {
        protected DeviceLinkBase() { }

        public abstract bool HasEverResolved { get; }

        DeviceLinkingContract IDeviceLink.Contract { get { throw new NotSupportedException(); } }

        DeviceResolutionData IDeviceLink.ResolutionData { get { throw new NotSupportedException(); } }

        DeviceSettings IDeviceLink.LinkSettings { get { throw new NotSupportedException(); } }
    }
}
