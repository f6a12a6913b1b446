/*
 * Stubs the device-link interface: contract, resolution data and link settings all throw
 * NotSupportedException when read.
 */
using System;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.DraneNo.IODevice.OfflineSetup.Implementation;

namespace DraneNo.IODevice.OfflineSetup.Implementation
{
    internal abstract class ConnectionSettingsEditorSerializer : IDeviceLink
    {
        DeviceLinkingContract IDeviceLink.Contract => throw new NotSupportedException();
        DeviceResolutionData IDeviceLink.ResolutionData => throw new NotSupportedException();

        DeviceSettings IDeviceLink.LinkSettings => throw new NotSupportedException();

        /// <summary>
        /// HasEverResolved is the only member subclasses must supply, and it is public.
        /// </summary>
        public abstract bool HasEverResolved { get; }
    }
}
