/*
 * Turns changes to one RGB LED on a tile into Tempest serial protocol messages by overriding the
 * send hooks that RgbLed calls. Each hook allocates a message of its own type, writes this LED's
 * index as one byte followed by the value, closes the message and queues it on the owning tile.
 */
using PRIRORA.DeviceManagement;
using PRIRORA.DeviceManagement.IO.Leds;
using PRIRORA.SerialFramework;
using PRIRORA.TempestSerialProtocol;
using PRIRORA.USBTiles;

namespace USBTiles.Live
{
    internal class ActivatorSetBookmarkConverter : RgbLed
    {
        /// <summary>
        /// Passes both arguments unchanged to RgbLed; the m_tile and m_num fields used below are
        /// inherited from it.
        /// </summary>
        public ActivatorSetBookmarkConverter(Tile parentUri, int cancelAvailable) : base(parentUri, cancelAvailable)
        {
        }

        protected override void SendLedValue()
        {
            var txMessage = PRIRORA.TempestSerialProtocol.TxMessage.Allocate((byte)TempestMessageTypes.SENDSINGLERGBLEDRAWVALUE);
            // The index is cast to one byte, so only values 0–255 reach the device as given.
            txMessage.AddByte((byte)m_num);
            txMessage.AddByte(LedValue);
            txMessage.End();
            // The queue key is derived from this message type through the inherited GetMessageKey.
            m_tile.QueueForSend(GetMessageKey((byte)TempestMessageTypes.SENDSINGLERGBLEDRAWVALUE), txMessage, false);
        }

        protected override void SendAltColour()
        {
            var txMessage = PRIRORA.TempestSerialProtocol.TxMessage.Allocate((byte)TempestMessageTypes.SENDSINGLERGBLEDALTCOLOUR);
            txMessage.AddByte((byte)m_num);
            // Colours go out as the 16-bit value from GetBitValue, unlike the single raw byte sent
            // above.
            txMessage.AddUShort(AltColour.GetBitValue());
            txMessage.End();
            m_tile.QueueForSend(GetMessageKey((byte)TempestMessageTypes.SENDSINGLERGBLEDALTCOLOUR), txMessage, false);
        }

        protected override void SendMainColour()
        {
            var txMessage = PRIRORA.TempestSerialProtocol.TxMessage.Allocate((byte)TempestMessageTypes.SENDSINGLERGBLEDCOLOUR);
            txMessage.AddByte((byte)m_num);
            txMessage.AddUShort(MainColour.GetBitValue());
            txMessage.End();
            m_tile.QueueForSend(GetMessageKey((byte)TempestMessageTypes.SENDSINGLERGBLEDCOLOUR), txMessage, false);
        }

        protected override void SendMainColourTransition()
        {
            // Carries the same MainColour payload as SendMainColour; only the message type
            // differs.
            var txMessage = PRIRORA.TempestSerialProtocol.TxMessage.Allocate((byte)TempestMessageTypes.SENDSINGLERGBLEDTRANSITIONCOLOUR);
            txMessage.AddByte((byte)m_num);
            txMessage.AddUShort(MainColour.GetBitValue());
            txMessage.End();
            m_tile.QueueForSend(GetMessageKey((byte)TempestMessageTypes.SENDSINGLERGBLEDTRANSITIONCOLOUR), txMessage, false);
        }
    }
}
