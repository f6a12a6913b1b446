/*
 * Turns changes to one RGB LED on a tile into serial messages. Each override allocates a message
 * for its command code, writes the LED number and then the value, ends the message, and queues it
 * on the tile under a key built from that command.
 */
namespace USBTiles.Live
{
    using PRIRORA.USBTiles;
    using PRIRORA.TempestSerialProtocol;

    class LiveRgbLed : RgbLed
    {
        public LiveRgbLed(Tile tile, int num) : base(tile, num)
        {
        }

        protected override void SendLedValue()
        {
            TxMessage txMessage = TxMessage.Allocate(LiveTileProtocol.ledValue_c);

            // The cast keeps only the low 8 bits of m_num, so LED numbers fit in 0 to 255; for
            // example, 257 would be sent as 1.
            txMessage.AddByte((byte)m_num);
            txMessage.AddByte(LedValue);
            txMessage.End();

            // Because the key comes from the command code, each of the four message kinds gets its
            // own key on the tile's send queue.
            m_tile.QueueForSend(GetMessageKey(LiveTileProtocol.ledValue_c), txMessage, false);
        }

        protected override void SendAltColour()
        {
            TxMessage txMessage = TxMessage.Allocate(LiveTileProtocol.altColour_c);

            txMessage.AddByte((byte)m_num);
            txMessage.AddUShort(AltColour.GetBitValue());
            txMessage.End();

            m_tile.QueueForSend(GetMessageKey(LiveTileProtocol.altColour_c), txMessage, false);
        }

        protected override void SendMainColour()
        {
            TxMessage txMessage = TxMessage.Allocate(LiveTileProtocol.mainColour_c);

            txMessage.AddByte((byte)m_num);
            txMessage.AddUShort(MainColour.GetBitValue());
            txMessage.End();

            m_tile.QueueForSend(GetMessageKey(LiveTileProtocol.mainColour_c), txMessage, false);
        }

        protected override void SendMainColourTransition()
        {
            TxMessage txMessage = TxMessage.Allocate(LiveTileProtocol.mainTransition_c);

            txMessage.AddByte((byte)m_num);
            // This sends the same colour value as SendMainColour; only the command code differs.
            txMessage.AddUShort(MainColour.GetBitValue());
            txMessage.End();

            m_tile.QueueForSend(GetMessageKey(LiveTileProtocol.mainTransition_c), txMessage, false);
        }
    }
}
