/*
 * Abstract device link base where subclasses supply only HasEverResolved, and the contract,
 * resolution data and link settings throw NotSupportedException when read through IDeviceLink.
 */
using System;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.JalveVik.Device;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    internal abstract class ConnectionContextMemoryResolver : IDeviceLink
    {
        public abstract bool			HasEverResolved		{ get; }

        DeviceLinkingContract IDeviceLink.Contract
            => throw new NotSupportedException();

        DeviceResolutionData IDeviceLink.ResolutionData
            => throw new NotSupportedException();

        DeviceSettings IDeviceLink.LinkSettings
            => throw new NotSupportedException();
    }
}
