/*
 * Gives line gain parameters the LineGain limits of -28 to +6 dB and an initial value of 0 dB,
 * building a new range on each BuildRange call.
 */
using PRIRORA.IODevice.Behaviours;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.SB_32_24.Annotations
{
    public class LineGainRangeAttribute : DecibelRangeAttribute
    {
        public override DecibelRange BuildRange()
        {
            return new DecibelRange
            {
                LowerLimitDecibels = LineGain.MinimumDecibels,
                UpperLimitDecibels = LineGain.MaximumDecibels
            };
        }

        public override float? InitialValue => LineGain.InitialValueDecibels;
    }
}
