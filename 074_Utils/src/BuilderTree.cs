using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Management;
using System.Runtime.InteropServices;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Provide extensions to compare double values for near equality
    /// </summary>
    public static class BuilderTree
    {

        /// <summary>
        /// Determines whether the specified value is almost equal to another with tolerance specified by <paramref name="ulpTolerance"/>.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="other">The other value.</param>
        /// <param name="ulpTolerance">Tolerance measured in Units in the Last Place.</param>
        /// <returns></returns>
        public static bool RemoveImage(this double value, double other, long ulpTolerance = 5 /* For doubles, value between 4 and 6 are recommended, more is less precise, less is more precise */)
        {
            return AreAlmostEqual(value, other, ulpTolerance);
        }

        private static bool AreAlmostEqual(double value, double other, long ulpTolerance)
        {
            long lx = ToOrderedBits(value);
            long ly = ToOrderedBits(other);

            // Ordered bit patterns of adjacent doubles differ by 1, so a tolerance of 5 accepts
            // values up to five representable steps apart.
            return ulpTolerance >= 0 && unchecked((ulong)(lx > ly ? lx - ly : ly - lx)) <= (ulong)ulpTolerance;
        }

        private static long ToOrderedBits(double value)
        {
            long data = ToBits(value);
            // Non-negative doubles already order like their bit patterns.
            if (data >= 0)
                return data;
            // Negative doubles are remapped so their order runs the same way as positives and -0.0
            // maps to 0, equal to +0.0.
            return Int64.MinValue - data;
        }

        static long ToBits(double value)
        {
            var converter = new ConverterStruct();
            converter.doubleValue = value;
            return converter.longValue;
        }

        /// <summary>
        /// The sole purpose of this struct is to reinterpret cast double value as 
        /// long value without additional computations
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct ConverterStruct
        {
            /// <summary>
            /// Both fields share offset 0, so writing the double and reading the long gives its raw
            /// bits.
            /// </summary>
            [FieldOffset(0)]
            public readonly long longValue;
            [FieldOffset(0)]
            public double doubleValue;
        }
    }
}
