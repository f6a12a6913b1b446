/*
 * Drives one RGB LED on a tile by turning its plain value and its main and alternate colours into
 * serial messages. Each override builds a message of type code, LED number byte and payload,
 * closes it with End, then queues it on the tile under a key from GetMessageKey.
 */
using PRIRORA.DeviceManagement.IO.Indicators;
using PRIRORA.DeviceManagement.IO.Leds;
using PRIRORA.TempestSerialProtocol;
using PRIRORA.USBTiles;

namespace USBTiles.Live
{
    internal class ActivatorServiceToolbarProvider : RgbLed
    {
        /// <summary>
        /// Message type codes for the three payloads; each is also passed to GetMessageKey to form
        /// the queue key.
        /// </summary>
        private const byte LampRgbPrimaryValueMessageType = 24;
        private const byte LampRgbSecondaryValueMessageType = 25;
        private const byte LampLedValueMessageType = 26;

        public ActivatorServiceToolbarProvider(Tile tile, int ledNumber) : base(tile, ledNumber)
        {
        }

        protected override void SendLedValueToTile(byte ledValue)
        {
            var message = TxMessage.Allocate(LampLedValueMessageType);
            // The cast keeps only the low 8 bits of the LED number.
            message.AddByte((byte)this.m_num);
            message.AddByte(ledValue);
            message.End();

            this.m_tile.QueueForSend(this.GetMessageKey(LampLedValueMessageType), message, false);
        }

        protected override void SendAltRgbToTile(Rgb rgbColour)
        {
            var message = TxMessage.Allocate(LampRgbSecondaryValueMessageType);
            message.AddByte((byte)this.m_num);
            // The colour is sent as one 16-bit value from GetBitValue, not as three separate
            // bytes.
            message.AddUShort(rgbColour.GetBitValue());
            message.End();

            this.m_tile.QueueForSend(this.GetMessageKey(LampRgbSecondaryValueMessageType), message, false);
        }

        protected override void SendMainRgbToTile(Rgb rgbColour)
        {
            // Same layout as the alternate colour; only the message type differs.
            var message = TxMessage.Allocate(LampRgbPrimaryValueMessageType);
            message.AddByte((byte)this.m_num);
            message.AddUShort(rgbColour.GetBitValue());
            message.End();

            this.m_tile.QueueForSend(this.GetMessageKey(LampRgbPrimaryValueMessageType), message, false);
        }
    }
}
