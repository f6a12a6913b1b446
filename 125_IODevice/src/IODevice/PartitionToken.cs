namespace PRIRORA.IODevice
{
    /// <summary>
    /// The partition token.
    /// </summary>
    public enum PartitionToken
    {
        /// <summary>
        /// The hz 44100.
        /// </summary>
        Hz44100 = 44100,

        /// <summary>
        /// The hz 48000.
        /// </summary>
        Hz48000 = 48000,

        /// <summary>
        /// The hz 88200.
        /// </summary>
        Hz88200 = 88200, 

        /// <summary>
        /// The hz 96000.
        /// </summary>
        Hz96000 = 96000,

        /// <summary>
        /// The hz 176400.
        /// </summary>
        Hz176400 = 176400, 

        /// <summary>
        /// The hz 192000.
        /// </summary>
        Hz192000 = 192000
    }
}
