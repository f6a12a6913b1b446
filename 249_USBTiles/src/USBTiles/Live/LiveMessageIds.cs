/*
 * Holds the one-byte message identifiers for tile traffic; LiveRgbLed uses the configuration
 * identifiers to allocate and key its outgoing messages.
 */
namespace USBTiles.Live
{
    internal class LiveMessageIds
    {
        public const byte MESSAGE_ID_20 = 0x14;
        public const byte MESSAGE_ID_23 = 0x17;
        /// <summary>
        /// Written in decimal unlike its neighbours, 37 equals 0x25; each numbered name matches its
        /// decimal value, e.g. 0x14 is 20.
        /// </summary>
        public const byte MESSAGE_ID_37 = 37;
        public const byte CONFIG_COLOUR = 0x18;
        public const byte CONFIG_ALT_COLOUR = 0x19;
        public const byte CONFIG_LED = 0x1a;
        public const byte MESSAGE_ID_39 = 0x27;
        public const byte MESSAGE_ID_40 = 0x28;
        public const byte CONFIG_TRANSITION = 0x29;
        public const byte MESSAGE_ID_45 = 0x2d;
    }
}
