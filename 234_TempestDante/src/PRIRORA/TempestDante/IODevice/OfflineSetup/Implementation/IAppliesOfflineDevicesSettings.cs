namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// Interface for applying an <see cref="OfflineDeviceSettings"/> back to it origin offline setup configuration.
    /// </summary>
    /// <remarks>
    /// This interface exists for the purpose of hiding this method from the public interface of <see cref="IConfiguresOfflineDevices"/>.
    /// </remarks>
    public interface IAppliesOfflineDevicesSettings
    {
        /// <summary>
        /// Applies the <see cref="OfflineDeviceSettings"/> to it solution snapshot.
        /// </summary>
        /// <param name="offlineDeviceSettings">The <see cref="OfflineDeviceSettings"/>to apply.</param>
        /// <returns>The applied configuration or null if it could not be applied.</returns>
        ISpecifiesOfflineDevice ApplySettings(OfflineDeviceSettings offlineDeviceSettings);

        /// <summary>
        /// Applies the settings in the collection.
        /// </summary>
        /// <param name="settings">The settings to apply.</param>
        void ApplySettings(OfflineDeviceSettingsCollection settings);
    }
}
