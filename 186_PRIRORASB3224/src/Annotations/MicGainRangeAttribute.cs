/*
 * Gives mic gain parameters the MicGain limits of 2 to 46 dB and an initial value of 35 dB; the
 * compensation range attribute derives from this class.
 */
using PRIRORA.IODevice.Behaviours;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.SB_32_24.Annotations
{
    public class MicGainRangeAttribute : DecibelRangeAttribute
    {
        public override DecibelRange BuildRange()
        {
            return new DecibelRange
            {
                LowerLimitDecibels = MicGain.MinimumDecibels,
                UpperLimitDecibels = MicGain.MaximumDecibels
            };
        }

        public override float? InitialValue => MicGain.InitialValueDecibels;
    }
}
