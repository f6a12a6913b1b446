namespace PRIRORA.SyncCard
{
    /// <summary>
    /// Defines the reference signal for the genlock
    /// Main Defs GENREFMAP
    /// </summary>
    public enum TimecodeGeneratorReference
    {
        /// <summary>
        /// Xtal reference
        /// </summary>
        Xtal = 0,

        /// <summary>
        /// Video reference
        /// </summary>
        Video = 1,

        /// <summary>
        /// LTC reference
        /// </summary>
        Ltc = 2,

        /// <summary>
        /// MIDI Timecode reference
        /// </summary>
        Mtc = 3
    }
}
