/*
 * Stores three colour channels and keeps a packed 16-bit copy, which the constructor and each
 * setter refresh.
 */
namespace PRIRORA.USBTiles
{
    /// <summary>
    /// Simple object to hold RGB values 0 - 15
    /// </summary>
    public class Rgb
    {
        private byte m_Red;
        private byte m_Green;
        private byte m_Blue;
        private ushort m_Value;

        public Rgb(byte red, byte green, byte blue)
        {
            m_Red = red;
            m_Green = green;
            m_Blue = blue;
            UpdateValue();
        }

        public byte Red
        {
            get
            {
                return m_Red;
            }
            set
            {
                m_Red = value;
                UpdateValue();
            }
        }

        public byte Green
        {
            get
            {
                return m_Green;
            }
            set
            {
                m_Green = value;
                UpdateValue();
            }
        }

        public byte Blue
        {
            get
            {
                return m_Blue;
            }
            set
            {
                m_Blue = value;
                UpdateValue();
            }
        }

        /// <summary>
        /// Equals the packed value of Rgb(0, 0, 0), because only the top nibble is set.
        /// </summary>
        public const ushort Off = 0xF000;

        private void UpdateValue()
        {
            // Only the low four bits of each channel are kept: red in bits 0-3, green in 4-7, blue
            // in 8-11, with the top nibble forced to F, so Rgb(15, 3, 0) packs to 0xF03F. A
            // channel set to 18 packs as 2, while its getter still returns 18.
            m_Value = (ushort)(0xF000 | (m_Blue & 0xF) << 8 | (m_Green & 0xF) << 4 | (m_Red & 0xF));
        }

        public ushort GetBitValue()
        {
            return m_Value;
        }
    }
}
