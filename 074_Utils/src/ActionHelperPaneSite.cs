/*
 * Computes a 64-bit hash from a string's UTF-16 characters alone, so equal strings hash equally in
 * every process. Characters are packed two per 32-bit word into three accumulators, six characters
 * per round, with Mix scrambling them between rounds and once at the end.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public static class ActionHelperPaneSite
    {
        /// <summary>
        /// Deterministic String HashCode Function
        /// </summary>
        public static ulong LoadMenuItem(string childHandler)
        {
            unchecked
            {
                // A null string throws here; an empty string skips the loop and the tail and
                // returns the mixed seed.
                var length = childHandler.Length;
                // Folding the length into the seed keeps strings that differ only by trailing zero
                // characters apart.
                var seed = length + (int) 0xdeadbeef;
                uint second = (uint) seed;
                uint first = (uint) seed;
                uint third = (uint) seed;
                int i = 0;
                while (i + 6 <= length)
                {
                    first += childHandler[i++] | ((uint) childHandler[i++] << 16);
                    second += childHandler[i++] | ((uint) childHandler[i++] << 16);
                    third += childHandler[i++] | ((uint) childHandler[i++] << 16);
                    Mix(ref first, ref second, ref third);
                }

                // Up to five leftover characters fill first, then second, then third in the same
                // low/high layout; for length 8 the loop takes six and the last two go into first.
                if (i != length)
                {
                    first += childHandler[i++];
                    if (i != length)
                    {
                        first += (uint) childHandler[i++] << 16;
                        if (i != length)
                        {
                            second += childHandler[i++];
                            if (i != length)
                            {
                                second += (uint) childHandler[i++] << 16;
                                if (i != length)
                                {
                                    third += childHandler[i++];
                                }
                            }
                        }
                    }
                }

                Mix(ref first, ref second, ref third);
                // third gives the low 32 bits and second the high 32 bits; first is dropped.
                return third | ((ulong) second << 32);
            }
        }

        static uint Rotate(uint value, int shift) => value << shift | value >> (32 - shift);

        static void Mix(ref uint first, ref uint second, ref uint third)
        {
            first -= third;
            first ^= Rotate(third, 4);
            third += second;
            second -= first;
            second ^= Rotate(first, 6);
            first += third;
            third -= second;
            third ^= Rotate(second, 8);
            second += first;
            first -= third;
            first ^= Rotate(third, 16);
            third += second;
            second -= first;
            second ^= Rotate(first, 19);
            first += third;
            third -= second;
            third ^= Rotate(second, 4);
            second += first;
        }
    }
}
