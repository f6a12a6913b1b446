namespace PRIRORA.UtilsLib
{
    #region Using Directives


    #endregion

    /// <summary>
    /// Computes hashes over strings
    /// </summary>
    public static class StringHasher
    {
        /// <summary>
        /// Computes a 64-bit Jenkins hash of a string.
        /// </summary>
        /// <param name="text">String to take hash from.</param>
        /// <returns>64-bit hash value.</returns>
        public static ulong ComputeHash(string text)
        {
            // Fixed seed, so the same text always gives the same hash across runs and processes.
            const uint InitialValue = 0xdeadbeef;

            int length = text.Length;
            // The length is part of the seed so strings that differ only in length hash
            // differently.
            uint a, b, c = a = b = (uint)(InitialValue + length);

            int index = 0;
            // Each round takes six UTF-16 chars, two packed into each 32-bit word (low char plus
            // high char shifted 16); for example, 14 chars give two rounds and a 2-char tail.
            while (index + 6 <= length)
            {
                a += text[index++] | (uint)text[index++] << 16;
                b += text[index++] | (uint)text[index++] << 16;
                c += text[index++] | (uint)text[index++] << 16;

                Mix(ref a, ref b, ref c);
            }

            // The remaining 0 to 5 chars fill a, b and c in the same low/high order; with no tail
            // only the final mix runs.
            if (index != length)
            {
                a += text[index++];
                if (index != length)
                {
                    a += (uint)text[index++] << 16;
                    if (index != length)
                    {
                        b += text[index++];
                        if (index != length)
                        {
                            b += (uint)text[index++] << 16;
                            if (index != length)
                            {
                                c += text[index++];
                            }
                        }
                    }
                }
            }

            Mix(ref a, ref b, ref c);

            // The result is b in the high 32 bits and c in the low 32 bits. A null text throws on
            // Length.
            return c | (ulong)b << 32;
        }

        /// <summary>
        /// Rotate bits left.
        /// </summary>
        /// <param name="value">
        /// Value to rotate.
        /// </param>
        /// <param name="bits">
        /// Number of bits to rotate.
        /// </param>
        /// <returns>
        /// Rotated value.
        /// </returns>
        private static uint RotateLeft(uint value, int bits)
        {
            // bits must lie between 1 and 31; the callers here use only 4, 6, 8, 16 and 19.
            return value << bits | value >> 32 - bits;
        }

        /// <summary>
        /// Mixes three 32-bit values reversibly.
        /// </summary>
        /// <param name="a">
        /// Number to mix.
        /// </param>
        /// <param name="b">
        /// Number to mix.
        /// </param>
        /// <param name="c">
        /// Number to mix.
        /// </param>
        private static void Mix(ref uint a, ref uint b, ref uint c)
        {
            // Each step is reversible, so distinct inputs stay distinct; the order and rotate
            // amounts define the hash values and must not change if stored hashes are to stay
            // valid.
            a = a - c;
            a = a ^ StringHasher.RotateLeft(c, 4);
            c = c + b;
            b = b - a;
            b = b ^ StringHasher.RotateLeft(a, 6);
            a = a + c;
            c = c - b;
            c = c ^ StringHasher.RotateLeft(b, 8);
            b = b + a;
            a = a - c;
            a = a ^ StringHasher.RotateLeft(c, 16);
            c = c + b;
            b = b - a;
            b = b ^ StringHasher.RotateLeft(a, 19);
            a = a + c;
            c = c - b;
            c = c ^ StringHasher.RotateLeft(b, 4);
            b = b + a;
        }
    }
}
