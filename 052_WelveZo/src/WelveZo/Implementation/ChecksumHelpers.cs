using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class ChecksumHelpers
    {
        /// <summary>
        /// Computes the check sum of a sequence of unsigned ints.
        /// Before each word is added, the running sum is rotated right by one bit
        /// within 32 bits, and the sum is kept to 32 bits.
        /// </summary>
        /// <returns>The check sum.</returns>
        public static uint ComputeChecksum(this IEnumerable<uint> words)
        {
            PriroraAssert.Assert(words != null);

            // A long accumulator leaves room for the carry out of bit 31 when a word is added; the
            // mask afterwards drops it.
            var checksum = 0L;
            foreach (var word in words)
            {
                // Rotate right by one: bit 0 moves to bit 31. Example: 0x00000003 becomes
                // 0x80000001.
                checksum = (checksum >> 1) + ((checksum & 1) << 31);
                checksum += word;
                checksum &= 0xFFFFFFFF;
            }

            return (uint) checksum;
        }
    }
}
