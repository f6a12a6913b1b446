/*
 * Stubs the offline-settings interface: applying settings for a single device always throws, while
 * applying a whole collection silently does nothing.
 */
using System;
using PRIRORA.DraneNo.IODevice.OfflineSetup.Implementation;

namespace DraneNo.IODevice.OfflineSetup.Implementation
{
    internal abstract class ActionQueueEditorSerializer : IAppliesOfflineDevicesSettings
    {
        /// <summary>
        /// Both overloads are explicit implementations, so callers reach them only through the
        /// interface.
        /// </summary>
        ISpecifiesOfflineDevice IAppliesOfflineDevicesSettings.ApplySettings(OfflineDeviceSettings parentUri)
        {
            throw new NotSupportedException();
        }

        void IAppliesOfflineDevicesSettings.ApplySettings(OfflineDeviceSettingsCollection parentUri)
        {

        }
    }
}
