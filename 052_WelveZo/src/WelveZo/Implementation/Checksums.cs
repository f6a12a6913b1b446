/*
 * Folds 32-bit values into a checksum: before each addition the running sum is rotated right by
 * one bit within 32 bits, and the total is kept to 32 bits.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class Checksums
    {
        public static UInt32 ComputeChecksum(this IEnumerable<uint> values)
        {
            UInt64 sum = 0;

            foreach (UInt32 i in values)
            {
                sum = sum >> 1 | ((UInt64)(sum & 1) << 31);
                sum += i;
                sum &= 0xFFFFFFFF;
            }

            return (UInt32)sum;
        }
    }
}
