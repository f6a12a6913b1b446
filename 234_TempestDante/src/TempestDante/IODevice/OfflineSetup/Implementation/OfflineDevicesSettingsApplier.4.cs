namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    using System.ComponentModel.Composition;

    using global::PRIRORA.TempestDante.IODevice;
    using global::PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

    /// <summary>
    /// Manages applying offline device settings.
    /// </summary>
    [Export(typeof(IAppliesOfflineDevicesSettings))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class OfflineDevicesSettingsApplier : IAppliesOfflineDevicesSettings
    {
        /// <summary>
        /// Manages connectivity to offline devices in the active device source.
        /// </summary>
        private readonly ActionLoaderGroupAttribute connectionManager;

        /// <summary>
        /// Provides a basis for applying offline device settings to live dante devices.
        /// </summary>
        private readonly ClientOptionsGroupAttribute deviceProducer;

        /// <summary>
        /// Initializes a new instance of this type.
        /// </summary>
        /// <param name="connectionManager">
        /// A manager of connections to offline dante devices in the active device source.
        /// </param>
        /// <param name="deviceProducer">
        /// A provider of producers of dante devices capable of applying settings.
        /// </param>
        [ImportingConstructor]
        private OfflineDevicesSettingsApplier(ActionLoaderGroupAttribute connectionManager, ClientOptionsGroupAttribute deviceProducer)
        {
            // Both collaborators come from the container, and this part is shared, so one instance
            // serves every caller.
            this.connectionManager = connectionManager;
            this.deviceProducer = deviceProducer;
        }

        /// <summary>
        /// Applies all offline device settings within the specified collection.
        /// </summary>
        /// <param name="settings">
        /// The offline device settings collection.
        /// </param>
        public void ApplySettings(OfflineDeviceSettingsCollection settings)
        {
            // Each entry is applied on its own and any returned device is discarded, so entries
            // without a live match are skipped silently rather than stopping the loop.
            foreach (var settingsEntry in settings)
            {
                // An exception from one entry ends the loop, leaving the entries after it
                // unapplied.
                this.ApplySettings(settingsEntry);
            }
        }

        /// <summary>
        /// Applies the specified offline device settings to the linked device.
        /// </summary>
        /// <param name="offlineDeviceSettings">
        /// The offline device settings.
        /// </param>
        /// <returns>
        /// The offline device the settings were applied to, or null if there is none.
        /// </returns>
        public ISpecifiesOfflineDevice ApplySettings(OfflineDeviceSettings offlineDeviceSettings)
        {
            // Get a device settings instance.
            var deviceSettings = offlineDeviceSettings.LinkedDeviceSettings;
            
            // If the device settings are null, return null.
            if (deviceSettings == null)
            {
                // Settings that were never linked to a device are skipped, so no driver lookup is
                // attempted for them.
                return null;
            }

            // Get the driver that is within the underlying device source, details are resolved from the DeviceSettings
            // instance; if it is not found, then exit.
            var dante = this.connectionManager.ClearServer(deviceSettings);
            // A device known only offline has no live counterpart in the active source, so nothing
            // is applied and null is returned rather than creating a device.
            if (dante == null)
            {
                // Null here means the same as having no linked settings, so callers cannot tell
                // the two cases apart.
                return null;
            }

            // Create a device from the DeviceSettings instance, to apply them.
            return this.deviceProducer.AddDanteDevice(dante, offlineDeviceSettings.HasLinkedDeviceEverBeenBrowsed);
        }
    }
}
