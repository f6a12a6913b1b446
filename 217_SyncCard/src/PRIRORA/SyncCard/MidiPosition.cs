namespace PRIRORA.SyncCard
{
    /// <summary>
    /// When the Sync Card is in MIDI controlling mode, defines whether the Sync Card transmits the truncated
    /// locate messages or the large (and potentially less supported) full positional data
    /// </summary>
    /// <remarks>
    /// Per MTCPOS address from SYNSOFT 244 Page 11
    /// </remarks>
    public enum MidiPosition
    {
        /// <summary>
        /// Mode to send full positional messages
        /// </summary>
        MtcFull = 0,

        /// <summary>
        /// Mode to send truncated locate messages - more widely supported by MIDI enabled multitrack recorders
        /// </summary>
        MtcLocate = 1
    }
}
