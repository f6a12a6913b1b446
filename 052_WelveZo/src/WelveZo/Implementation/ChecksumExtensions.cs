/*
 * Computes a 32-bit rotate-and-add checksum over a sequence of words.
 */
using System.Collections.Generic;

using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class ChecksumExtensions
    {
        public static uint CalculateChecksum(this IEnumerable<uint> self)
        {
            PriroraAssert.Assert(self != null);
            // Holds the sum as a long, so the carry from an addition survives until the mask
            // removes it.
            long crc = 0;
            foreach (var word in self)
            {
                // Rotate the 32-bit checksum value one bit to the right.
                crc = (crc >> 1) + ((crc & 1) << 31);
                crc += word;
                crc = crc & 0xFFFFFFFF;
            }
            // For {1, 2} the checksum is 0x80000002.
            return (uint)crc;
        }
    }
}
