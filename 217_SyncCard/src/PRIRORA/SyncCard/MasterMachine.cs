namespace PRIRORA.SyncCard
{
    /// <summary>
    /// Defines the types of machines that the sync card can master RS-422/RS232 protocols
    /// Main Defs MTYPMAP
    /// </summary>
    public enum MasterMachine
    {
        /// <summary>
        /// RS422
        /// </summary>
        Rs422 = 0,

        /// <summary>
        /// Midi
        /// </summary>
        Midi = 1,

        /// <summary>
        /// Timecode LTC
        /// </summary>
        Reader = 2,

        /// <summary>
        /// Timecode Generated
        /// </summary>
        Generator = 3
    }
}
