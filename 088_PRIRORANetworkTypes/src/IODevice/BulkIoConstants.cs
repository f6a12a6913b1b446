namespace PRIRORA.NetworkTypes.IODevice
{
    /// <summary>
    /// Various constants used when handling bulk I/O devices.
    /// </summary>
    public static class BulkIOConstants
    {
        /// <summary>
        /// The number of Madi ports per each Madi card.
        /// </summary>
        public const int MaxPortsPerMadiCard = 4;

        /// <summary>
        /// The number of Madi ports per each Blacklight device with Madi ports.
        /// </summary>
        public const int MaxMadiPortsPerBlacklightPort = 2 * MaxPortsPerMadiCard;

        /// <summary>
        /// One mode of the Dante Connect device provides four Madi ports.
        /// </summary>
        public const int MaxMadiPortsPerDanteConnectDevice = 4;

        /// <summary>
        /// The number of Madi ports per each NDI module.
        /// </summary>
        public const int MaxMadiPortsPerNdiIoConfiguration = 4;

        /// <summary>
        /// The maximum number of Madi ports per FX loop port.
        /// </summary>
        public const int MaxMadiPortsPerFxLoopPort = 1;

        /// <summary>
        /// The maximum number of Madi ports per Dante Expansion module.
        /// </summary>
        public const int MaxMadiPortsPerDanteExpansionModule = 1;
    }
}
