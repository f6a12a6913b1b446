/*
 * Compares doubles by how many representable values lie between them, allowing at most maxUlps
 * steps.
 */
using System.Runtime.InteropServices;
using System;

namespace PRIRORA.UtilsLib
{
    public static class TeltanexContext
    {
        public static bool LoadCommand(this double value, double other, long maxUlps = 5L)
        {
            return AlmostEqual(value, other, maxUlps);
        }

        private static bool AlmostEqual(double value, double other, long maxUlps)
        {
            long x = ToOrderedBits(value);
            long y = ToOrderedBits(other);
            // A negative maxUlps always fails. The unchecked difference cast to ulong is exact
            // even across zero, because ordered values differ by less than 2^64.
            return maxUlps >= 0 && unchecked((ulong)(x > y ? x - y : y - x)) <= (ulong)maxUlps;
        }

        private static long ToOrderedBits(double value)
        {
            long x = ToBits(value);
            // Remaps negative bit patterns so the order follows the numeric value: -0.0, whose
            // bits are long.MinValue, maps to 0 like +0.0, and the negative double nearest zero
            // maps to -1.
            return x >= 0L ? x : long.MinValue - x;
        }

        private static long ToBits(double value)
        {
            var converter = new DoubleBits { Value = value };
            return converter.Bits;
        }

        [StructLayout(LayoutKind.Explicit)]
        private struct DoubleBits
        {
            [FieldOffset(0)] public readonly long Bits;
            [FieldOffset(0)] public double Value;
        }
    }
}
