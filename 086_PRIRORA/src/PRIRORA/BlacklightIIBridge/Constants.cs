namespace PRIRORA.BlacklightIIBridge
{
    /// <summary>
    /// Fixed values shared across the bridge: titles, default device name, supply and channel
    /// counts.
    /// </summary>
    public static class Constants
    {
        /// <summary>The title string for this bridge.</summary>
        public const string Title = "BLII Bridge";

        /// <summary>The user-friendly title string for this bridge.</summary>
        public const string UserFriendlyTitle = "Blacklight II Bridge";

        /// <summary>The default name to use for the device.</summary>
        public const string DefaultName = "PRIRORA-NetIO-BLII-Bridge";

        /// <summary>The number of PSUs.</summary>
        public const int PsuCount = 2;

        /// <summary>The number of audio channels that this device supports.</summary>
        public const int AudioChannelCount = 256;
    }
}
