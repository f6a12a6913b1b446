/*
 * Base settings applier whose explicit interface members fix its behavior: applying a single
 * settings entry throws NotSupportedException, while applying a collection returns without doing
 * anything.
 */
using System;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    internal abstract class OfflineDevicesSettingsApplierBase : IAppliesOfflineDevicesSettings
    {

        protected OfflineDevicesSettingsApplierBase() { }

        ISpecifiesOfflineDevice IAppliesOfflineDevicesSettings.ApplySettings(OfflineDeviceSettings settings)
        {
            throw new NotSupportedException();
        }

        void IAppliesOfflineDevicesSettings.ApplySettings(OfflineDeviceSettingsCollection settingsCollection)
        {
        }
    }
}
