/*
 * Sends this LED's settings to its tile as serial-protocol messages. Each override allocates a
 * message with its own opcode, writes the LED number as one byte and then the value, closes the
 * message with End, and queues it on the tile under a key built from that opcode. The
 * set-main-colour and animate-main-colour paths carry the same payload and differ only in opcode.
 */
namespace USBTiles.Live
{
    class StreamInfoConditionSet : PRIRORA.USBTiles.RgbLed
    {
        private const byte SetConditionSetMainColourOp = 24;
        private const byte SetConditionSetAltColourOp = 25;
        private const byte SetConditionSetLedValueOp = 26;
        private const byte AnimateConditionSetMainColourOp = 41;

        #region Constructors

        /// <summary>
        /// Passes both arguments straight to the base constructor and keeps no state of its own.
        /// </summary>
        public StreamInfoConditionSet(PRIRORA.USBTiles.Tile wrapperLength, int wrapperAvailable)
            : base(wrapperLength, wrapperAvailable)
        {
        }

        #endregion
        
        #region TEMPEST specific code

        protected override void SendLedValue()
        {
            PRIRORA.TempestSerialProtocol.TxMessage txMessage = PRIRORA.TempestSerialProtocol.TxMessage.Allocate(SetConditionSetLedValueOp);
            // The (byte) cast keeps only the low eight bits of m_num, so an LED number above 255
            // wraps; for example, 256 is sent as 0.
            txMessage.AddByte((byte)m_num);
            txMessage.AddByte(LedValue);
            txMessage.End();

            m_tile.QueueForSend(GetMessageKey(SetConditionSetLedValueOp), txMessage, false);
        }


        protected override void SendAltColour()
        {
            PRIRORA.TempestSerialProtocol.TxMessage txMessage = PRIRORA.TempestSerialProtocol.TxMessage.Allocate(SetConditionSetAltColourOp);
            txMessage.AddByte((byte)m_num);
            // The colour is sent as the 16-bit value from GetBitValue, written with AddUShort.
            txMessage.AddUShort(AltColour.GetBitValue());
            txMessage.End();

            m_tile.QueueForSend(GetMessageKey(SetConditionSetAltColourOp), txMessage, false);
        }


        protected override void SendMainColour()
        { 
            PRIRORA.TempestSerialProtocol.TxMessage txMessage = PRIRORA.TempestSerialProtocol.TxMessage.Allocate(SetConditionSetMainColourOp);
            txMessage.AddByte((byte)m_num);
            txMessage.AddUShort(MainColour.GetBitValue());
            txMessage.End();

            m_tile.QueueForSend(GetMessageKey(SetConditionSetMainColourOp), txMessage, false);
        }


        protected override void SendMainColourTransition()
        {
            PRIRORA.TempestSerialProtocol.TxMessage txMessage = PRIRORA.TempestSerialProtocol.TxMessage.Allocate(AnimateConditionSetMainColourOp);
            txMessage.AddByte((byte)m_num);
            txMessage.AddUShort(MainColour.GetBitValue());
            txMessage.End();

            m_tile.QueueForSend(GetMessageKey(AnimateConditionSetMainColourOp), txMessage, false);
        }
        #endregion
    }
}
