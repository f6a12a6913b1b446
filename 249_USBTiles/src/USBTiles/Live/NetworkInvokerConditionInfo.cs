/*
 * Builds the serial messages that carry one LED's state to a tile. LiveMessageIds holds the
 * one-byte message ids. LiveRgbLed overrides the base LED's send hooks. Each hook allocates a
 * TxMessage for an id, writes the LED number as a single byte and then one value, closes the
 * message, and queues it on the owning tile under a key derived from that id.
 */
#pragma warning disable

namespace USBTiles.Live {
    /// <summary>
    /// Each constant is a one-byte message id passed to TxMessage.Allocate; LiveRgbLed uses ids 24,
    /// 25, 26 and 41.
    /// </summary>
    internal class LiveMessageIds {

        public const byte Message20 = 20;
        public const byte Message23 = 23;
        public const byte Message37 = 37;
        public const byte SetMainColour = 24;
        public const byte SetAltColour = 25;
        public const byte SetLedValue = 26;
        public const byte Message39 = 39;
        public const byte Message40 = 40;
        public const byte MainColourTransition = 41;
        public const byte Message45 = 45;
        
    }

    /// <summary>
    /// Internal class for the LedDisplay that represents a single LED
    /// </summary>
    internal class LiveRgbLed : PRIRORA.USBTiles.RgbLed {
        
        public LiveRgbLed(PRIRORA.USBTiles.Tile tile, int ledNumber) : base(tile, ledNumber) {
        
        }

        /// <summary>
        /// Payload is the LED number byte followed by the one-byte LedValue.
        /// </summary>
        protected override void SendLedValue() {
            PRIRORA.TempestSerialProtocol.TxMessage txMsg = PRIRORA.TempestSerialProtocol.TxMessage.Allocate(LiveMessageIds.SetLedValue);
            txMsg.AddByte((byte)m_num);
            txMsg.AddByte(LedValue);
            txMsg.End();
            m_tile.QueueForSend(GetMessageKey(LiveMessageIds.SetLedValue), txMsg, false);
        }

        /// <summary>
        /// Payload is the LED number byte followed by AltColour's bit value as an unsigned 16-bit
        /// field.
        /// </summary>
        protected override void SendAltColour() {
            PRIRORA.TempestSerialProtocol.TxMessage txMsg = PRIRORA.TempestSerialProtocol.TxMessage.Allocate(LiveMessageIds.SetAltColour);
            txMsg.AddByte((byte)m_num);
            txMsg.AddUShort(AltColour.GetBitValue());
            txMsg.End();
            m_tile.QueueForSend(GetMessageKey(LiveMessageIds.SetAltColour), txMsg, false);
        }

        protected override void SendMainColour() {
            PRIRORA.TempestSerialProtocol.TxMessage txMsg = PRIRORA.TempestSerialProtocol.TxMessage.Allocate(LiveMessageIds.SetMainColour);
            txMsg.AddByte((byte)m_num);
            txMsg.AddUShort(MainColour.GetBitValue());
            txMsg.End();
            m_tile.QueueForSend(GetMessageKey(LiveMessageIds.SetMainColour), txMsg, false);
        }

        /// <summary>
        /// Same payload as SendMainColour; only the message id differs, 41 instead of 24.
        /// </summary>
        protected override void SendMainColourTransition() {
            PRIRORA.TempestSerialProtocol.TxMessage txMsg = PRIRORA.TempestSerialProtocol.TxMessage.Allocate(LiveMessageIds.MainColourTransition);
            txMsg.AddByte((byte)m_num);
            txMsg.AddUShort(MainColour.GetBitValue());
            txMsg.End();
            m_tile.QueueForSend(GetMessageKey(LiveMessageIds.MainColourTransition), txMsg, false);
        }
        
    }
}
