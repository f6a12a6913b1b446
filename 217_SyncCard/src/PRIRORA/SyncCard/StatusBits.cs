namespace PRIRORA.SyncCard
{
    public abstract class StatusBits
    {
        /// <summary>
        /// Holds one raw status byte; each subclass fills it in its constructor and tests it
        /// against its own enum.
        /// </summary>
        protected byte m_bits;

        protected StatusBits()
        {
        }

        /// <summary>
        /// Check to see if the specified bit is set
        /// </summary>
        public bool IsBitSet(object bits)
        {
            // The argument is boxed and unboxed to byte, so only a byte value or a byte-backed
            // enum works; any other type throws InvalidCastException.
            return ((m_bits & (byte)bits) != 0);
        }

        /// <summary>
        /// Check to see if ANY of the specified bits are set
        /// </summary>
        public bool AnyBitsSet(object bits)
        {
            // Same test as IsBitSet: with a mask of several bits, true when at least one of them
            // is set, not all.
            return ((m_bits & (byte)bits) != 0);
        }
    }
}
