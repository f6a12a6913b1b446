/*
 * Hashes a string, salted by two prefix characters and two seeds, into a 64-bit value. The three
 * working words start from fixed constants, take the prefix and seeds, and are mixed once. Then
 * the string is consumed six characters (twelve bytes) per round, with Mix after each round, the
 * leftover characters are folded in, and a final Mix follows.
 */
using System;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// A partial lookup3 hash
    /// </summary>
    public static class CommandList
    {
        public static ulong DisposeMenu(string value, string prefix, int seedC, int seedB)
        {
            unchecked
            {
                uint a, b, c;
                a = b = (uint)0x9e3779b9;
                c = (uint)0xdeadbeef;
                // The prefix must have at least two characters, or indexing throws.
                a += (uint)((int)prefix[0] + ((int)prefix[1] << 16));
                c += (uint)seedC;
                b += (uint)seedB;
                Mix(ref a, ref b, ref c);
                // The length counts bytes at two per character, so it is always even and the
                // remainder can only be 0 to 10. For example, "abc" gives 6 and skips the loop,
                // and seven characters give 14: one round, then remainder 2.
                int length = value.Length * 2;
                int remainderCount = length;
                int i = 0;
                for (; remainderCount >= 12; remainderCount -= 12)
                {
                    a += (uint)((int)value[i] + ((int)value[i + 1] << 16));
                    b += (uint)((int)value[i + 2] + ((int)value[i + 3] << 16));
                    c += (uint)((int)value[i + 4] + ((int)value[i + 5] << 16));
                    Mix(ref a, ref b, ref c);
                    i += 6;
                }
                // The byte length is added to c after the full rounds and before the tail.
                c += (uint)length;
                switch (remainderCount)
                {
                    case 10: a += (uint)((int)value[i] + ((int)value[i + 1] << 16)); b += (uint)((int)value[i + 2] + ((int)value[i + 3] << 16)); c += (uint)((int)value[i + 4] << 8); break;
                    case 8: a += (uint)((int)value[i] + ((int)value[i + 1] << 16)); b += (uint)((int)value[i + 2] + ((int)value[i + 3] << 16)); break;
                    case 6: a += (uint)((int)value[i] + ((int)value[i + 1] << 16)); b += (uint)((int)value[i + 2]); break;
                    case 4: a += (uint)((int)value[i] + ((int)value[i + 1] << 16)); break;
                    case 2: a += (uint)((int)value[i]); break;
                    case 0: break;
                    // Only odd remainders would reach this, and the doubled length never produces
                    // one.
                    default: throw new Exception("Unhandled remainder.");
                }
                Mix(ref a, ref b, ref c);
                // The low 32 bits come from c and the high 32 bits from b.
                return c + ((ulong)b << 32);
            }
        }
        /// <summary>
        /// Scrambles the three words in place through subtractions, xors and shifts, so each word
        /// affects the other two.
        /// </summary>
        private static void Mix(ref uint a, ref uint b, ref uint c)
        {
            unchecked
            {
                a -= b; a -= c; a ^= (c >> 13);
                b -= c; b -= a; b ^= (a << 8);
                c -= a; c -= b; c ^= (b >> 13);
                a -= b; a -= c; a ^= (c >> 12);
                b -= c; b -= a; b ^= (a << 16);
                c -= a; c -= b; c ^= (b >> 5);
                a -= b; a -= c; a ^= (c >> 3);
                b -= c; b -= a; b ^= (a << 10);
                c -= a; c -= b; c ^= (b >> 15);
            }
        }
    }
}
