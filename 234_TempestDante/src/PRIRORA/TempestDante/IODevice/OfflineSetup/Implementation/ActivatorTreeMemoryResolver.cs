/*
 * Abstract base that implements the offline settings interface explicitly: applying one settings
 * object always throws NotSupportedException, and applying a collection does nothing.
 */
using System;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.JalveVik.Device;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    internal abstract class ActivatorTreeMemoryResolver : IAppliesOfflineDevicesSettings
    {
        ISpecifiesOfflineDevice IAppliesOfflineDevicesSettings.ApplySettings(OfflineDeviceSettings settings)
            => throw new NotSupportedException();

        void IAppliesOfflineDevicesSettings.ApplySettings(OfflineDeviceSettingsCollection settings)
        {
        }
    }
}
