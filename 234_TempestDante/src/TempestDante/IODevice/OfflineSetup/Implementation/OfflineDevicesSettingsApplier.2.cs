/*
 * Turns stored offline device settings into registered offline devices. The collection overload
 * feeds each entry to the single-entry overload. That overload reads the linked device settings,
 * builds a driver from them with PublishLine, and adds the driver to the registry along with its
 * browsed flag. It returns the resulting offline device, or null when either step has nothing to
 * give.
 */
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    ///   Applies settings for offline <see cref="DanteDeviceDriver"/>s.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IAppliesOfflineDevicesSettings))]
    internal sealed class OfflineDevicesSettingsApplier : IAppliesOfflineDevicesSettings
    {
        #region Constructors

        [ImportingConstructor]
        private OfflineDevicesSettingsApplier(WindowSerializerMethodTree deviceDriverCreator,
                                              ConnectionQueueMethodTree offlineDeviceRegistry)
        {
            this.deviceDriverCreator = deviceDriverCreator;
            this.offlineDeviceRegistry = offlineDeviceRegistry;
        }

        #endregion

        #region Methods

        /// <summary>
        ///   Applies the offline devices contained in the application configuration.
        /// </summary>
        public void ApplySettings(OfflineDeviceSettingsCollection settings)
        {
            foreach (OfflineDeviceSettings offlineDeviceSettings in settings)
            {
                // The returned offline device is dropped, so entries yielding null are skipped
                // without any report.
                ApplySettings(offlineDeviceSettings);
            }
        }

        /// <summary>
        ///   Applies the offline devices settings from the application configuration.
        /// </summary>
        public ISpecifiesOfflineDevice ApplySettings(OfflineDeviceSettings offlineDeviceSettings)
        {
            PRIRORA.NetworkTypes.IODevice.DeviceSettings deviceSettings = offlineDeviceSettings.LinkedDeviceSettings;

            // With no linked settings there is nothing to build a driver from, so the registry is
            // never touched.
            if (deviceSettings == null)
                return null;

            DanteDeviceDriver device = deviceDriverCreator.PublishLine(deviceSettings);

            // A null driver from PublishLine also ends the call before anything is registered.
            if (device == null)
                return null;

            // The flag recording whether the linked device was ever browsed is passed to the
            // registry together with the driver.
            ISpecifiesOfflineDevice offlineDevice = offlineDeviceRegistry.AddDanteDevice(
                device, offlineDeviceSettings.HasLinkedDeviceEverBeenBrowsed);

            return offlineDevice;
        }

        #endregion

        #region Fields

        private readonly WindowSerializerMethodTree deviceDriverCreator;

        private readonly ConnectionQueueMethodTree offlineDeviceRegistry;

        #endregion
    }
}
