using System;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// This abstract class is not intended to be used by end-users - please do not type-check against it in your code.
    /// </summary>
    internal abstract class PluginDictionaryDirectoryManager : IAppliesOfflineDevicesSettings
    {
        protected PluginDictionaryDirectoryManager()
        {
        }

        /// <summary>
        /// Explicit implementation, so this overload is reachable only through the interface; a
        /// single offline device setting always throws.
        /// </summary>
        ISpecifiesOfflineDevice IAppliesOfflineDevicesSettings.ApplySettings(OfflineDeviceSettings captionID)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A settings collection is accepted and silently ignored, so callers can pass groups
        /// without failing.
        /// </summary>
        void IAppliesOfflineDevicesSettings.ApplySettings(OfflineDeviceSettingsCollection captionID)
        {
        }
    }
}
