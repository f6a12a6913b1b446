/*
 * Holds the mic gain limits of 2 to 46 dB, the 35 dB initial value and the -30 dB pad amount, plus
 * an extension method that applies the limits to a DecibelRange. MicGainPadAmountAttribute takes
 * the pad's magnitude, 30.
 */
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

namespace PRIRORA.SB_32_24
{
    public static class MicGain
    {
        public const float MinimumDecibels = 02.00f;
        public const float MaximumDecibels = 46.00f;
        public const float InitialValueDecibels = 35.00f;
        public const float PadAmountDecibels = -30.00f;

        /// <summary>
        /// Asserts the range is not null, then passes the maximum, the minimum and the shift to
        /// Configure in that order.
        /// </summary>
        public static void ConfigureMicGainRange(this DecibelRange decibelRange, bool autopad, float shift)
        {
            PriroraAssert.Assert(decibelRange != null);
            decibelRange.Configure(MaximumDecibels, MinimumDecibels, shift);
        }
    }
}
