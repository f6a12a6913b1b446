namespace PRIRORA.SyncCard
{
    /// <summary>
    /// Defines whether the Sync Card should transmit MIDI time code messages
    /// </summary>
    /// <remarks>
    /// Per MTCTL address from SYNSOFT 244 Page 11
    /// </remarks>
    public enum MidiTimeCodeEnableDisable
    {
        /// <summary>
        /// Enable Midi timecode out under all circumstances
        /// </summary>
        Enable = 0,

        /// <summary>
        /// Disable Midi timecode out
        /// </summary>
        Disable = 1
    }
}
