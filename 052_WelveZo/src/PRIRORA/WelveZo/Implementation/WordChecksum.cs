/*
 * Computes a 32-bit rotate-and-add checksum: the running value is rotated right by one bit before
 * each word is added, then masked to 32 bits; empty input gives 0.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class WordChecksum
    {
        public static UInt32 ComputeChecksum(this IEnumerable<UInt32> words)
        {
            unchecked
            {
                Int64 checksum = 0;

                foreach (UInt32 word in words)
                {
                    // The low bit moves to bit 31, so 3 becomes 0x80000001.
                    checksum = (checksum >> 1) + ((checksum & 1) << sizeof(Int32) * 8 - 1);
                    checksum += word;
                    checksum &= UInt32.MaxValue;
                }

                return (UInt32)checksum;
            }
        }
    }
}
