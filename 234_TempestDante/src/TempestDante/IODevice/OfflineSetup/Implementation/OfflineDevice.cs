/*
 * Abstract base that implements IAppliesOfflineDevicesSettings explicitly. Applying a single
 * device's settings always throws NotSupportedException, and applying a collection does nothing,
 * unless a derived type reimplements the interface.
 */
using System;

using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    abstract class OfflineDevice : IAppliesOfflineDevicesSettings
    {
        protected OfflineDevice()
        {
        }

        ISpecifiesOfflineDevice IAppliesOfflineDevicesSettings.ApplySettings(OfflineDeviceSettings offlineDeviceSettings)
        {
            throw new NotSupportedException();
        }

        void IAppliesOfflineDevicesSettings.ApplySettings(OfflineDeviceSettingsCollection settings)
        {
        }
    }
}
