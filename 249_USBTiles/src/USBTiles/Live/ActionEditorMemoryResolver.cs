/*
 * Drives one RGB LED on a tile over the serial protocol by overriding four send hooks from RgbLed.
 * Each hook allocates a message under its own command byte from TemplateTokenMemoryResolver,
 * writes the LED number as one byte and then its payload, ends the message, and queues it on the
 * tile.
 */
using PRIRORA.TempestSerialProtocol;
using PRIRORA.USBTiles;

namespace USBTiles.Live
{
    class ActionEditorMemoryResolver : RgbLed
    {
        public ActionEditorMemoryResolver(Tile tile, int ledNumber)
            : base(tile, ledNumber)
        {
        }

        protected override void SendLedValue()
        {
            // The LED value is sent under command 26, with the payload written as a single byte
            // after the LED number.
            TxMessage message = TxMessage.Allocate(TemplateTokenMemoryResolver.rootGenerator);
            message.AddByte((byte)m_num);
            message.AddByte(this.LedValue);
            message.End();
            // The queue key comes from GetMessageKey with the same command byte that the message
            // was allocated with.
            m_tile.QueueForSend(this.GetMessageKey(TemplateTokenMemoryResolver.rootGenerator), message, false);
        }

        protected override void SendAltColour()
        {
            TxMessage message = TxMessage.Allocate(TemplateTokenMemoryResolver.childSession);
            message.AddByte((byte)m_num);
            // Colours are packed into a ushort by GetBitValue, so colour messages carry three
            // payload bytes where the LED value message carries two.
            message.AddUShort(this.AltColour.GetBitValue());
            message.End();
            m_tile.QueueForSend(this.GetMessageKey(TemplateTokenMemoryResolver.childSession), message, false);
        }

        protected override void SendMainColour()
        {
            TxMessage message = TxMessage.Allocate(TemplateTokenMemoryResolver.lastUri);
            message.AddByte((byte)m_num);
            message.AddUShort(this.MainColour.GetBitValue());
            message.End();
            m_tile.QueueForSend(this.GetMessageKey(TemplateTokenMemoryResolver.lastUri), message, false);
        }

        protected override void SendMainColourTransition()
        {
            TxMessage message = TxMessage.Allocate(TemplateTokenMemoryResolver.activeCancel);
            message.AddByte((byte)m_num);
            // The payload matches SendMainColour; only the command byte differs, 41 here against
            // 24.
            message.AddUShort(this.MainColour.GetBitValue());
            message.End();
            m_tile.QueueForSend(this.GetMessageKey(TemplateTokenMemoryResolver.activeCancel), message, false);
        }
    }
}
