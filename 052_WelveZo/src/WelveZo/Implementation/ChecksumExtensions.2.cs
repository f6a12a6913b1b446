/*
 * Folds a sequence of 32-bit words into one 32-bit checksum, rotating the running value right by
 * one bit before each word is added.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class ChecksumExtensions
    {
        public static UInt32 ComputeChecksum(this IEnumerable<UInt32> words)
        {
            Int64 checksum = 0;
            foreach (UInt32 word in words)
            {
                // For words 1 then 2: 0 + 1 gives 1, which rotates to 0x80000000, and adding 2
                // gives 0x80000002.
                checksum = ( checksum >> 1 ) + ( ( checksum & 1 ) << 31 );
                checksum += word;
                // Masking to 32 bits drops the carry from the addition, so the Int64 accumulator
                // always fits the final UInt32 cast.
                checksum &= 0xFFFFFFFF;
            }
            return ( UInt32 )checksum;
        }
    }
}
