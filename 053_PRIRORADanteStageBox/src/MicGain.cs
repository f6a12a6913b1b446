/*
 * Holds the mic gain limits, starting value and pad amount, and applies them to a DecibelRange,
 * lowering the floor when auto pad is enabled.
 */
using PRIRORA.IODevice.Behaviours;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.DanteStageBox
{
    public static class MicGain
    {
        public const float MinimumDecibels = 1f;

        public const float MaximumDecibels = 55f;

        public const float InitialValueDecibels = 35f;

        public const float PadAmountDecibels = -20f;

        public static void ConfigureMicGainRange(this DecibelRange decibelRange, bool autoPadEnableState, float shift)
        {
            float minimumMicGain = MinimumDecibels;

            // With auto pad enabled the floor drops by the 20 dB pad, so 1 + (-20) gives -19 dB,
            // while the 55 dB ceiling stays unchanged.
            if (autoPadEnableState)
            {
                minimumMicGain += PadAmountDecibels;
            }

            decibelRange.Configure(MaximumDecibels, minimumMicGain, shift);
        }
    }
}
