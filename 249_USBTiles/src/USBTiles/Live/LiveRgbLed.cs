/*
 * Sends one RGB LED's state to its tile as messages. Each override allocates a message tagged with
 * a configuration identifier, writes the LED number as one byte, then a one-byte level or a 16-bit
 * colour, ends the message and queues it on the tile.
 */
using PRIRORA.DeviceManagement;
using PRIRORA.TempestSerialProtocol;

namespace USBTiles.Live
{
    internal class LiveRgbLed : PRIRORA.DeviceManagement.IO.Leds.RgbLed
    {
        public LiveRgbLed(PRIRORA.USBTiles.Tile tile, int num) : base(tile, num)
        {

        }

        protected override void SendLedValue()
        {
            TxMessage m_outputMessage = TxMessage.Allocate(LiveMessageIds.CONFIG_LED);
            // The cast keeps only the low eight bits of the LED number, so 257 would go out as 1.
            m_outputMessage.AddByte((byte)m_num);
            m_outputMessage.AddByte(LedValue);
            m_outputMessage.End();
            // The key comes from the same identifier used to allocate the message, keeping key and
            // message kind paired.
            m_tile.QueueForSend(GetMessageKey(LiveMessageIds.CONFIG_LED), m_outputMessage, false);
        }

        protected override void SendAltColour()
        {
            TxMessage m_outputMessage = TxMessage.Allocate(LiveMessageIds.CONFIG_ALT_COLOUR);
            m_outputMessage.AddByte((byte)m_num);
            // The colour follows the LED number as the 16-bit value returned by GetBitValue.
            m_outputMessage.AddUShort(AltColour.GetBitValue());
            m_outputMessage.End();
            m_tile.QueueForSend(GetMessageKey(LiveMessageIds.CONFIG_ALT_COLOUR), m_outputMessage, false);
        }

        protected override void SendMainColour()
        {
            TxMessage m_outputMessage = TxMessage.Allocate(LiveMessageIds.CONFIG_COLOUR);
            m_outputMessage.AddByte((byte)m_num);
            m_outputMessage.AddUShort(MainColour.GetBitValue());
            m_outputMessage.End();
            m_tile.QueueForSend(GetMessageKey(LiveMessageIds.CONFIG_COLOUR), m_outputMessage, false);
        }

        protected override void SendMainColourTransition()
        {
            // The payload matches SendMainColour, but the transition identifier makes the tile
            // receive it as a different message kind.
            TxMessage m_outputMessage = TxMessage.Allocate(LiveMessageIds.CONFIG_TRANSITION);
            m_outputMessage.AddByte((byte)m_num);
            m_outputMessage.AddUShort(MainColour.GetBitValue());
            m_outputMessage.End();
            m_tile.QueueForSend(GetMessageKey(LiveMessageIds.CONFIG_TRANSITION), m_outputMessage, false);
        }
    }

}
