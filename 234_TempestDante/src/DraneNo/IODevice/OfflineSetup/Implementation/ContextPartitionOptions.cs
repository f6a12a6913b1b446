/*
 * Abstract base implementing IAppliesOfflineDevicesSettings explicitly: applying one settings
 * object throws NotSupportedException, while applying a collection silently does nothing.
 */
using System;
using PRIRORA.DraneNo.IODevice.OfflineSetup.Implementation;

namespace DraneNo.IODevice.OfflineSetup.Implementation
{
    internal abstract class ContextPartitionOptions : IAppliesOfflineDevicesSettings
    {
        ISpecifiesOfflineDevice IAppliesOfflineDevicesSettings.ApplySettings(
          OfflineDeviceSettings settings)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The empty body means any collection passed in, including null, is accepted and ignored
        /// without error.
        /// </summary>
        void IAppliesOfflineDevicesSettings.ApplySettings(OfflineDeviceSettingsCollection settingsCollection)
        {
        }
    }
}
