/*
 * Wraps one track-arm status byte. Each ETrackArmStatusBits member is a separate bit from 0x01 to
 * 0x40. For example, A1 | A2 = 0x03 can be passed to AnyBitsSet.
 */
namespace PRIRORA.SyncCard
{
    public class TrackArmStatusBits : StatusBits
    {
        public enum ETrackArmStatusBits : byte
        {
            A1              = 0x01,
            A2              = 0x02,
            A3              = 0x04,
            A4              = 0x08,
            Video           = 0x10,
            Assemble        = 0x20,
            /// <summary>
            /// 0x40 is the highest named bit, and 0x80 has no member.
            /// </summary>
            InsertFlag      = 0x40,
        }


        public TrackArmStatusBits(byte statusBits)
        {
            m_bits = statusBits;
        }


        public byte Bits
        {
            get { return m_bits; }
        }
    }
}
