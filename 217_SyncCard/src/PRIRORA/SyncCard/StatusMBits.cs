/*
 * Holds the card's main status byte. Unlike the other status types, EStatusMBits values 0, 1 and 2
 * are consecutive codes rather than separate bits, and Core is zero.
 */
namespace PRIRORA.SyncCard
{
    /// <summary>
    /// The raw byte is available through Bits, so it can be compared directly with an EStatusMBits
    /// value.
    /// </summary>
    public class StatusMBits : StatusBits
    {
        //******************************************************************************
        //* DEFINE BIT FOR THE CURRENT MAIN STATUS MESSAGE 
        //******************************************************************************
        public enum EStatusMBits : byte
        {
            Core                = 0x00,
            Download            = 0x01,
            Main                = 0x02,
        }


        public StatusMBits(byte statusBits)
        {
            m_bits = statusBits;
        }

        public byte Bits
        {
            get { return m_bits; }
        }
    }
}
