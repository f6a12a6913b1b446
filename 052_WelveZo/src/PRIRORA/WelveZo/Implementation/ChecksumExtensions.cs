/*
 * Computes a 32-bit rotating checksum over a word sequence: before each word is added, the running
 * value is rotated right by one bit, and any carry beyond 32 bits is dropped, so an empty sequence
 * gives 0.
 */
using System.Collections.Generic;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class ChecksumExtensions
    {
        public static uint ComputeChecksum(this IEnumerable<uint> words)
        {
            long checksum = 0L;
            foreach (uint word in words)
            {
                checksum = (checksum >> 1) + ((checksum & 1L) << 31);
                checksum += (long)(ulong)word;
                checksum &= 0xffffffffL;
            }
            return (uint)checksum;
        }
    }
}
