namespace PRIRORA.WelveZo
{
    /// <summary>
    /// A channel colour as red, green and blue parts of one byte each.
    /// </summary>
    public struct Colour
    {
        private readonly byte m_red;
        private readonly byte m_green;
        private readonly byte m_blue;

        public Colour(byte red, byte green, byte blue)
        {
            m_red = red;
            m_green = green;
            m_blue = blue;
        }

        public byte Red
        {
            get { return m_red; }
        }

        public byte Green
        {
            get { return m_green; }
        }

        public byte Blue
        {
            get { return m_blue; }
        }
    }
}
