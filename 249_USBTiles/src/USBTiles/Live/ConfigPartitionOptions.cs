/*
 * Sends a tile's option LED state by overriding three RgbLed hooks. Each hook builds a TxMessage
 * from a command byte, the LED number m_num and a payload, ends it, and queues it on the tile
 * under a key from GetMessageKey for that command.
 */
using PRIRORA.DeviceManagement.IO.Leds;
using PRIRORA.TempestSerialProtocol;
using PRIRORA.USBTiles;

namespace USBTiles.Live
{
    /// <summary>
    /// A nuanced facade to facilitate more simple management of a Tile's
    /// built-in "Option LEDs" (a.k.a. "Arcades") within collections of controls 
	/// </summary>
	internal class ConfigPartitionOptions : RgbLed
	{
        /// <summary>
        /// Command codes written as the first byte of each message. Each override uses exactly one
        /// of them.
        /// </summary>
        private const byte SetOptionColourCommand = 24;
        private const byte SetOptionColoursCommand = 25;
        private const byte DemoOptionCommand = 26;

        public ConfigPartitionOptions(Tile activeSession, int parentLock)
            : base(activeSession, parentLock) { }

        /// <summary>
        /// Sends the raw LED value as a single byte after the LED number, under the demo command.
        /// </summary>
        protected override void SendLedValueToTile(byte ledValue)
        {
            TxMessage cmd = TxMessage.Allocate(DemoOptionCommand);
            cmd.AddByte((byte)m_num);
            cmd.AddByte(ledValue);
            cmd.End();
            m_tile.QueueForSend(GetMessageKey(DemoOptionCommand), cmd, false);
        }

        protected override void SendAltRgbToTile(Rgb rgbColour)
        {
            TxMessage cmd = TxMessage.Allocate(SetOptionColoursCommand);
            cmd.AddByte((byte)m_num);
            // Packs the colour into 16 bits via GetBitValue, so the message carries two bytes of
            // colour rather than three.
            cmd.AddUShort(rgbColour.GetBitValue());
            cmd.End();
            m_tile.QueueForSend(GetMessageKey(SetOptionColoursCommand), cmd, false);
        }

        /// <summary>
        /// Same layout as the alternate-colour message, differing only in the command code.
        /// </summary>
        protected override void SendMainRgbToTile(Rgb rgbColour)

        {
            TxMessage cmd = TxMessage.Allocate(SetOptionColourCommand);
            cmd.AddByte((byte)m_num);
            cmd.AddUShort(rgbColour.GetBitValue());
            cmd.End();
            m_tile.QueueForSend(GetMessageKey(SetOptionColourCommand), cmd, false);
        }    
    }
}
