/*
 * Wraps one general status byte from the card. Each EStatusGBits member is a single bit from 0x01
 * to 0x40, so members can be OR-ed and tested with the inherited IsBitSet and AnyBitsSet; bit 0x80
 * has no name.
 */
namespace PRIRORA.SyncCard
{
    /// <summary>
    /// The byte is stored once in the constructor and never changed, so one instance describes one
    /// received status byte.
    /// </summary>
    public class StatusGBits : StatusBits
    {
        //******************************************************************************
        //* DEFINE BIT FOR THE GENERAL STATUS MESSAGE 
        //******************************************************************************
        public enum EStatusGBits : byte
        {
            VideoSyncs                      = 0x01,
            GeneratorLockedToReference      = 0x02,
            ReceivingMidiInformation        = 0x04,
            ReceivingMidiQfTimecode         = 0x08,
            ReceivingTimecode               = 0x10,
            ReceivingIncDecTimecode         = 0x20,
            Rs422RxReceived                 = 0x40,
        }


        public StatusGBits(byte statusBits)
        {
            m_bits = statusBits;
        }

        public byte Bits
        {
            get { return m_bits; }
        }
    }
}
