/*
 * Holds the line and mic gain limits in decibels, along with extension methods that configure a
 * DecibelRange from those limits and a shift.
 */
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

namespace PRIRORA.SB_16_12 {
    public static class LineGain {
        public const float MinimumDecibels = -28;
        public const float MaximumDecibels = 6;
        public const float InitialValueDecibels = 0;

        /// <summary>
        /// Asserts that the range is not null, then passes the maximum, the minimum and shift to
        /// Configure, in that order.
        /// </summary>
        public static void ConfigureLineGainRange(this DecibelRange decibelRange, bool autopad, float shift) {
            PriroraAssert.Assert(decibelRange != null);
            decibelRange.Configure(MaximumDecibels, MinimumDecibels, shift);
        }
    }

    public static class MicGain {
        public const float MinimumDecibels = 2;
        public const float MaximumDecibels = 46;
        public const float InitialValueDecibels = 35;
        /// <summary>
        /// PadAmountDecibels is negative, and MicGainPadAmountAttribute turns it into the positive
        /// value 30.
        /// </summary>
        public const float PadAmountDecibels = -30;

        public static void ConfigureMicGainRange(this DecibelRange decibelRange, bool autopad, float shift) {
            PriroraAssert.Assert(decibelRange != null);
            decibelRange.Configure(MaximumDecibels, MinimumDecibels, shift);
        }
    }
}
