/*
 * Sends an RGB LED's settings to its tile as small serial messages, with one override for each
 * setting the RgbLed base sends. Each override allocates a TxMessage for a fixed command byte,
 * writes this LED's number and the payload, and ends the message. It then queues the message on
 * the tile under the key that GetMessageKey gives for that same command byte.
 */
namespace USBTiles.Live
{
    using PRIRORA.TempestSerialProtocol;
    using PRIRORA.USBTiles;

    class ServerInfoGroupAttribute
        : RgbLed
    {
        /// <summary>Constructor</summary>
        /// <param name="handlerCount">The tile</param>
        public ServerInfoGroupAttribute(Tile handlerCount, int generatorList)
            : base(handlerCount, generatorList) { }

        protected override void SendLedValue()
        {
            TxMessage message = TxMessage.Allocate((byte)26);
            // The LED number comes first in every message, and the cast keeps only its low eight
            // bits, so LED 257 would go out as 1.
            message.AddByte((byte)m_num);

            // add led value:
            message.AddByte(LedValue);

            message.End();
            m_tile.QueueForSend(
                GetMessageKey((byte)26),
                message,
                false);
        }

        protected override void SendAltColour()
        {
            TxMessage message = TxMessage.Allocate((byte)25);
            message.AddByte((byte)m_num);

            // add alt colour:
            message.AddUShort(AltColour.GetBitValue());

            message.End();
            m_tile.QueueForSend(
                GetMessageKey((byte)25),
                message,
                false);
        }

        protected override void SendMainColour()
        {
            TxMessage message = TxMessage.Allocate((byte)24);
            message.AddByte((byte)m_num);

            // add main colour:
            message.AddUShort(MainColour.GetBitValue());

            message.End();
            m_tile.QueueForSend(
                GetMessageKey((byte)24),
                message,
                false);
        }

        /// <summary>
        /// The payload is the same as in SendMainColour, and only the command byte 41 differs.
        /// </summary>
        protected override void SendMainColourTransition()
        {
            TxMessage message = TxMessage.Allocate((byte)41);
            message.AddByte((byte)m_num);

            // add main colour:
            message.AddUShort(MainColour.GetBitValue());

            message.End();
            m_tile.QueueForSend(
                GetMessageKey((byte)41),
                message,
                false);
        }
    }
}
