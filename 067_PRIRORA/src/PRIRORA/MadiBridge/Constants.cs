namespace PRIRORA.MadiBridge {
    /// <summary>
    /// Fixed device values; the counts size the channel, GPI, GPO and power supply sets.
    /// </summary>
    public static class Constants {
        /// <summary>
        /// The device title.
        /// </summary>
        public const string Title = "MADI Bridge";

        /// <summary>
        /// The device's default name.
        /// </summary>
        public const string DefaultName = "Acme-MADI-Bridge";

        /// <summary>
        /// The number of audio channels.
        /// </summary>
        public const int AudioChannelCount = 64;

        /// <summary>
        /// The number of GP input interfaces.
        /// </summary>
        public const int GpiInputCount = 4;

        /// <summary>
        /// The number of GP output interfaces.
        /// </summary>
        public const int GpiOutputCount = 4;

        /// <summary>
        /// The number of power supplies.
        /// </summary>
        public const int PsuCount = 2;
    }
}
