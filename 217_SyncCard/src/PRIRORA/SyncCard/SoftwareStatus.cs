namespace PRIRORA.SyncCard
{
    /// <summary>
    /// Software status defines
    /// per SYNSOFT 226
    /// </summary>
    public static class SoftwareStatus
    {
        /// <summary>
        /// Core program running
        /// </summary>
        public const byte CoreProgram = 0x00;

        /// <summary>
        /// Download active
        /// </summary>
        public const byte DownloadActive = 0x01;

        /// <summary>
        /// Main program running
        /// </summary>
        public const byte MainProgram = 0x02;

        /// <summary>
        /// Invalid
        /// </summary>
        public const byte Invalid = 0xff;
    }
}
