/*
 * Drives one colour site of a tile's options toolbox as an RGB LED: each override builds a serial
 * message with the site number and new value, ends it, and queues it on the owning tile under a
 * key built from that message type.
 */
namespace USBTiles.Live
{
    using PRIRORA.DeviceManagement;
    using PRIRORA.DeviceManagement.IO.Leds;
    using PRIRORA.TempestSerialProtocol;
    using PRIRORA.USBTiles;

    class TreeNodeOptionsToolboxSite : RgbLed
    {
        public TreeNodeOptionsToolboxSite(Tile tile, int num)
            : base(tile, num) { }

        /// <summary>
        /// The payload is the site number byte followed by the raw LED value byte.
        /// </summary>
        protected override void SendLedValueToTile(byte ledValue)
        {

            TxMessage message = TxMessage.Allocate((byte)MessageType.OptionsToolbox_SetSiteColour);
            message.AddByte((byte)m_num);
            message.AddByte(ledValue);
            message.End();

            m_tile.QueueForSend(GetMessageKey((byte)MessageType.OptionsToolbox_SetSiteColour), message, false);
        }

        protected override void SendAltRgbToTile(Rgb rgbColour)
        {
            TxMessage message = TxMessage.Allocate((byte)MessageType.OptionsToolbox_SetSiteAltColour);
            message.AddByte((byte)m_num);
            // The colour goes out as one 16-bit value from GetBitValue, after the site byte.
            message.AddUShort(rgbColour.GetBitValue());
            message.End();

            m_tile.QueueForSend(GetMessageKey((byte)MessageType.OptionsToolbox_SetSiteAltColour), message, false);
        }

        protected override void SendMainRgbToTile(Rgb rgbColour)
        {
            TxMessage message = TxMessage.Allocate((byte)MessageType.OptionsToolbox_SetSiteMainColour);
            message.AddByte((byte)m_num);
            message.AddUShort(rgbColour.GetBitValue());
            message.End();

            // Same layout as the alternate colour; only the message type, also used for the queue
            // key, differs.
            m_tile.QueueForSend(GetMessageKey((byte)MessageType.OptionsToolbox_SetSiteMainColour), message, false);
        }
    }
}
