using System;

namespace PRIRORA.SyncCard
{
    public class Status3Bits
    {
        /// <summary>
        /// Mixes single flag bits in the low nibble with frame-rate codes that fill the whole high
        /// nibble, so values cannot be combined as flags.
        /// </summary>
        public enum EStatus3Bits : byte
        {
            GoodVideoSyncs          =  0x2,   // [0000 xx1x]
            TimecodeLockedToRef     =  0x4,   // [0000 x1xx]
            /// <summary>
            /// Zero means 25 non-drop is reported whenever the high nibble is clear, including when
            /// no rate has been set.
            /// </summary>
            FrameRate25Ndf          =  0x0,   // [0000 xxxx]
            FrameRate30Ndf          = 0x10,   // [0001 xxxx]
            FrameRate24Ndf          = 0x20,   // [0010 xxxx]
            FrameRate25Df           = 0x30,   // [0011 xxxx]
            FrameRate30Df           = 0x40,   // [0100 xxxx]
            FrameRate24Df           = 0x50,   // [0101 xxxx]
        }

        /// <summary>
        /// Same high-nibble codes as the frame-rate members of EStatus3Bits, named by rate, for
        /// display.
        /// </summary>
        public enum Status3BitsTopBits : byte
        {
            FrameRate25             =  0x0,   // [0000 xxxx]
            FrameRate30             = 0x10,   // [0001 xxxx]
            FrameRate24             = 0x20,   // [0010 xxxx]
            FrameRate2498           = 0x30,   // [0011 xxxx]
            FrameRate2997           = 0x40,   // [0100 xxxx]
            FrameRate2398           = 0x50,   // [0101 xxxx]
        }

        /// <summary>
        /// Only the low nibble; the high nibble holds a frame-rate code, not flags.
        /// </summary>
        [Flags]
        public enum Status3BitsBottomBits : byte
        {
            UnusedA                 =  0x1,   // [0000 xxx1]
            GoodVideoSyncs          =  0x2,   // [0000 xx1x]
            TcLockedToRef           =  0x4,   // [0000 x1xx]
            UnusedB                 =  0x8,   // [0000 1xxx]
        }

        private readonly byte m_bits;        

        public Status3Bits(byte statusBits)
        {
            m_bits = statusBits;
        }

        /// <summary>
        /// Gets the Bottom Bits of the status 3 Bits
        /// </summary>
        public Status3BitsBottomBits BottomBits
        {
            // Equivalent to m_bits & 0x0F; each bit is masked separately so the four named flags
            // stay visible.
            get { return (Status3BitsBottomBits) (m_bits & (byte) Status3BitsBottomBits.UnusedA |
                                                  m_bits & (byte) Status3BitsBottomBits.GoodVideoSyncs |
                                                  m_bits & (byte) Status3BitsBottomBits.TcLockedToRef |
                                                  m_bits & (byte) Status3BitsBottomBits.UnusedB); }
        }

        /// <summary>
        /// Gets the frame rate description.
        /// </summary>
        /// <value>
        /// The frame rate description.
        /// </value>
        private string FrameRateName
        {
            get
            {
                // Formats the masked high nibble, e.g. 0x6A shows "Invalid frame rate data (60)".
                var result = string.Format("Invalid frame rate data ({0:X2})", m_bits & 0xF0);
                // IsDefined needs the exact underlying type, hence the cast to byte; passing an
                // int would throw.
                if (Enum.IsDefined(typeof(Status3BitsTopBits), (byte)(m_bits & 0xF0)))
                {
                    result = ((Status3BitsTopBits) ((byte) (m_bits & 0xF0))).ToString();
                }
                return result;
            }
        }

        /// <summary>
        /// Gets the bits
        /// </summary>
        public byte Bits
        {
            get { return m_bits; }
        }

        public bool IsBitSet(EStatus3Bits bits)
        {
                // Flag members (up to 0x4) are tested by bit; frame rates by equality on the high
                // nibble. FrameRate25Ndf (0) is also at or below the limit, so it is excluded and
                // tested by equality like the other frame rates.
                var result = (bits != EStatus3Bits.FrameRate25Ndf && bits <= EStatus3Bits.TimecodeLockedToRef)
                    ? (m_bits & (byte) bits) != 0
                    : (m_bits & 0xF0) == (byte) bits;
            return result;
        }

        public override string ToString()
        {
            // E.g. 0x26 gives "[GoodVideoSyncs, TcLockedToRef] FrameRate24".
            return "[" + BottomBits + "] " + FrameRateName;
        }
    }
}
