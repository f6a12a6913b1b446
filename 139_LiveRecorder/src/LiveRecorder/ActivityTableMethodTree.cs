namespace LiveRecorder
{
    using PRIRORA.NetworkTypes.IODevice;

    /// <summary>
    /// Represents a method which is called when a setting has changed on the LiveRecorder device.
    /// </summary>
    /// <param name="settings">The device settings instance given when the method is called.</param>
    internal delegate void SettingsChangedHandler(LiveRecorderSettings settings);
}
