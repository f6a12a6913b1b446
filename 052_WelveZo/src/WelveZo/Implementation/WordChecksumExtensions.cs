using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Checksum helpers for streams of words.
    /// </summary>
    internal static class WordChecksumExtensions
    {
        /// <summary>
        /// Computes a 32-bit rotating checksum over the specified words.
        /// </summary>
        /// <param name="words">The words to sum.</param>
        /// <returns>The checksum of <paramref name="words"/>.</returns>
        public static uint Checksum(this IEnumerable<uint> words)
        {
            // Empty input gives 0.
            PriroraAssert.Assert(words != null);
            long sum = 0L;
            foreach(uint word in words)
            {
                // Rotates the 32-bit sum right by one bit before adding, so word order affects the
                // result: {1, 2} gives 0x80000002, {2, 1} gives 2.
                sum = (sum >> 1) + ((sum & 1L) << 31);
                sum += word;
                // The long holds the carry from adding, and masking wraps the sum back to 32 bits.
                sum &= 0xFFFFFFFFL;
            }
            return (uint)sum;
        }
    }
}
