/*
 * Holds the line gain limits of -28 to +6 dB and the 0 dB initial value, plus an extension method
 * that applies them to a DecibelRange.
 */
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

namespace PRIRORA.SB_32_24
{
    public static class LineGain
    {
        public const float MinimumDecibels = -28.00f;
        public const float MaximumDecibels = 06.00f;
        public const float InitialValueDecibels = 00.00f;

        /// <summary>
        /// Asserts the range is not null, then calls Configure with the maximum first, the minimum
        /// second and the caller's shift third.
        /// </summary>
        public static void ConfigureLineGainRange(this DecibelRange decibelRange, bool autopad, float shift)
        {
            PriroraAssert.Assert(decibelRange != null);
            decibelRange.Configure(MaximumDecibels, MinimumDecibels, shift);
        }
    }
}
