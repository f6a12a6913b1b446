using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Math = System.Math;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// DoubleFinder.
    /// </summary>
    public static class RegistryList
    {
        /// <summary>
        /// Returns true if the double is within a small number of representable steps (default 5) of the target.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        /// <param name="maxSteps">The allowed distance in representable steps.</param>
        /// <returns></returns>
        public static bool BatchBuildMenu(this double source, double target, long maxSteps = 5L)
        {
            return AreClose(source, target, maxSteps);
        }

        [StructLayout(LayoutKind.Explicit)]
        private struct DoubleBits
        {
            [FieldOffset(0)]
            public readonly long Bits;

            [FieldOffset(0)]
            public double Value;
        }

        /// <summary>
        /// Compares the ordered bit patterns of both values.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <param name="maxSteps"></param>
        /// <returns></returns>
        private static bool AreClose(double source, double target, long maxSteps)
        {
            long sourceBits = ToOrderedBits(source);
            long targetBits = ToOrderedBits(target);
            // With ordered bits, neighbouring doubles differ by 1, so the distance counts
            // representable steps. 1.0 and the next double up give 1, and +0.0 and -0.0 give 0.
            ulong distance = unchecked((ulong)(sourceBits > targetBits ? sourceBits - targetBits : targetBits - sourceBits));
            return maxSteps >= 0 && distance <= (ulong)maxSteps;
        }

        /// <summary>
        /// Maps the bits of a double to a value ordered like the doubles themselves.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        private static long ToOrderedBits(double source)
        {
            long i = ToBits(source);
            if (i >= 0)
                return i;
            // For negative doubles, long.MinValue - i maps the sign-magnitude bits onto a scale
            // that rises like the values. -0.0 maps to 0.
            return long.MinValue - i;
        }

        /// <summary>
        /// Gets the raw bits of the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        private static long ToBits([SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters")]double source)
        {
            DoubleBits bits = default(DoubleBits);
            bits.Value = source;
            return bits.Bits;
        }
    }
}
