/*
 * Holds the line gain limits of -10 to 20 dB with a 0 dB starting value, and applies them to a
 * DecibelRange.
 */
using PRIRORA.IODevice.Behaviours;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;


namespace PRIRORA.DanteStageBox
{
    public static class LineGain
    {
        public const float MinimumDecibels = -10;

        public const float MaximumDecibels = 20;

        public const float InitialValueDecibels = 0;

        /// <summary>
        /// The limits passed do not depend on autopad; only shift varies between calls.
        /// </summary>
        public static void ConfigureLineGainRange(this DecibelRange decibelRange, bool autopad, float shift)
        {
            decibelRange.Configure(MaximumDecibels, MinimumDecibels, shift);
        }
    }
}
