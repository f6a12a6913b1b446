namespace AudioEngine
{
    /// <summary>
    /// The setter receives whether the current sample rate allows a card firmware update.
    /// </summary>
    interface IFirmwareUpdateEnabled
    {
        /// <summary>
        /// Firmware cards can only be updated when the sample rate is 96 kHz.
        /// </summary>
        bool IsUpdateEnabled { set; }
    }
}
