/*
 * Base class for offline device settings appliers. Applying one device's settings through the
 * interface throws NotSupportedException, while applying a whole collection does nothing.
 */
using System;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// Provides no-op implementations of all <see cref="IAppliesOfflineDevicesSettings"/> methods.
    /// </summary>
    internal abstract class OfflineDevicesSettingsApplierBase : IAppliesOfflineDevicesSettings
    {
        ISpecifiesOfflineDevice IAppliesOfflineDevicesSettings.ApplySettings(OfflineDeviceSettings settings)
        {
            throw new NotSupportedException();
        }

        void IAppliesOfflineDevicesSettings.ApplySettings(OfflineDeviceSettingsCollection settings) { }
    }
}
