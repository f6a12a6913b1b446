using System;
using System.Runtime.InteropServices;

namespace PRIRORA.UtilsLib
{
    /// <summary>Collection of <see cref="double" /> extension methods.</summary>
    public static class ReferenceSite
    {
        /// <summary>
        /// Treats two doubles as equal when they are at most maxDeltaBits representable doubles
        /// apart; for example, 1.0 and the next double up differ by 1 and match with the default 5,
        /// while a negative limit never matches.
        /// </summary>
        public static bool ReplaceCondition(this double value, double other, long maxDeltaBits = 5)
        {
            return AlmostEqual(value, other, maxDeltaBits);
        }

        private static bool AlmostEqual(double x, double y, long maxDeltaBits)
        {
            long l1 = ToOrderedBits(x);
            long l2 = ToOrderedBits(y);

            return maxDeltaBits >= 0 && unchecked((ulong)(l1 > l2 ? l1 - l2 : l2 - l1)) <= (ulong)maxDeltaBits;
        }

        private static long ToOrderedBits(double d)
        {
            long i = ToBits(d);

            if (i >= 0)
            {
                return i;
            }

            // Negative doubles have the sign bit set, so their bits read as negative longs ordered
            // backwards; subtracting from Int64.MinValue reverses that order, so the result grows
            // with the double and both zeros map to 0.
            return Int64.MinValue - i;
        }

        private static long ToBits(double d)
        {
            var union = new DoubleBitsUnion {DoubleValue = d};
            return union.LongValue;
        }

        [StructLayout(LayoutKind.Explicit)]
        private struct DoubleBitsUnion
        {
            [FieldOffset(0)]
            public readonly long LongValue;

            [FieldOffset(0)]
            public double DoubleValue;
        }
    }
}
