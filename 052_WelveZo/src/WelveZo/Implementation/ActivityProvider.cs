/*
 * Folds a word sequence into a 32-bit checksum: for each word it rotates the running value right
 * by one bit, then adds the word.
 */
using System.Collections.Generic;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class ActivityProvider
    {
        public static uint ProcessIcon(this IEnumerable<uint> words)
        {
            var checksum = 0L;

            foreach (var word in words)
            {
                // Rotates right by one within 32 bits, so 3 becomes 0x80000001 before the word is
                // added.
                checksum = (checksum >> 1) + ((checksum & 1) << 31);

                checksum += word;

                checksum &= uint.MaxValue;
            }

            return (uint)checksum;
        }
    }
}
