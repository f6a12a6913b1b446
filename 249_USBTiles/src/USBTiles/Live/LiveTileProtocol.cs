/*
 * Holds the command bytes that open messages to a live tile; LiveRgbLed passes them to
 * TxMessage.Allocate and GetMessageKey. Values mix decimal and hex notation, so 0x19 is 25 and
 * 0x1a is 26.
 */
namespace USBTiles.Live
{
    using PRIRORA.SerialFramework;
    using PRIRORA.TempestSerialProtocol;
    using PRIRORA.USBTiles;

    internal class LiveTileProtocol
    {
        public const byte message20_c = 20;
        public const byte message23_c = 23;
        public const byte message37_c = 0x25;
        public const byte mainColour_c = 24;
        public const byte altColour_c = 0x19;
        public const byte ledValue_c = 0x1a;
        public const byte message39_c = 0x27;
        public const byte message40_c = 40;
        public const byte mainTransition_c = 0x29;
        public const byte message45_c = 0x2d;
    }
}
