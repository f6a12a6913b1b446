namespace SolteRen
{
    public partial class Format
    {
        /// <summary>
        /// Two formats are equal when their sample rates and encodings are.
        /// </summary>
        public bool Equals(Format other)
        {
            return other != null && m_sampleRate == other.m_sampleRate && m_encoding.Raw == other.m_encoding.Raw;
        }
    }
}
