/*
 * Abstract base for IAppliesOfflineDevicesSettings in which applying a single device's settings
 * throws NotSupportedException and applying a whole settings collection does nothing.
 */
using System;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    internal abstract class OfflineDeviceSettingsApplierBase
        : IAppliesOfflineDevicesSettings
    {
        ISpecifiesOfflineDevice IAppliesOfflineDevicesSettings.ApplySettings(OfflineDeviceSettings settings)
        {
            throw new NotSupportedException();
        }

        void IAppliesOfflineDevicesSettings.ApplySettings(OfflineDeviceSettingsCollection settingsCollection)
        {
        }

        protected OfflineDeviceSettingsApplierBase()
        {
        }
    }
}
