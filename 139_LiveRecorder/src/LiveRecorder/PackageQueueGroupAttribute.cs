namespace LiveRecorder
{
    using PRIRORA.NetworkTypes.IODevice;

    /// <summary>
    /// Handler for when the <see cref="LiveRecorderSettings"/> object has been changed.
    /// </summary>
    /// <param name="settings">
    /// The object holding the data from Live Recorder.
    /// </param>
    internal delegate void RecorderSettingsChangedHandler(LiveRecorderSettings settings);
}
