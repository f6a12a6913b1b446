/*
 * Sends updates for one LED to its tile through three RgbLed overrides: each one allocates a
 * TxMessage with a command code, adds the LED number m_num and then the value, ends the message
 * and queues it on m_tile.
 */
using PRIRORA.DeviceManagement.IO.Leds;
using PRIRORA.TempestSerialProtocol;

namespace USBTiles.Live
{
    internal class LineServiceViewOptions: RgbLed
    {
    

        public LineServiceViewOptions(PRIRORA.USBTiles.Tile nameToken, int reasonCount): base(nameToken, reasonCount)
        {
           
        }

        protected override void SendLedValueToTile(byte ledValue)
        {
            // The same code, 26, is used for the message and its queue key, so change both
            // together.
            var msg = TxMessage.Allocate((byte)26);
            msg.AddByte((byte)m_num);
            msg.AddByte(ledValue);
            msg.End();
            m_tile.QueueForSend(GetMessageKey((byte)26), msg, false);
        }

        protected override void SendAltRgbToTile(Rgb rgbColour)
        {
            var msg = TxMessage.Allocate((byte)25);
            msg.AddByte((byte)m_num);
            // The colour is sent as GetBitValue's 16-bit value.
            msg.AddUShort(rgbColour.GetBitValue());
            msg.End();
            m_tile.QueueForSend(GetMessageKey((byte)25), msg, false);
        }

        protected override void SendMainRgbToTile(Rgb rgbColour)
        {
            var msg = TxMessage.Allocate((byte)24);
            msg.AddByte((byte)m_num);
            msg.AddUShort(rgbColour.GetBitValue());
            msg.End();
            m_tile.QueueForSend(GetMessageKey((byte)24), msg, false);
        }
    }
}
