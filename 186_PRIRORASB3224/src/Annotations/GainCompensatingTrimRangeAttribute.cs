/*
 * Gives compensating trim parameters a fixed range of -100 to +100 dB, building a new DecibelRange
 * on each call; unlike the gain range attributes it keeps the base InitialValue.
 */
using PRIRORA.IODevice.Behaviours;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.SB_32_24.Annotations
{
    public class GainCompensatingTrimRangeAttribute : DecibelRangeAttribute
    {
        public const float Min = -100f;
        public const float Max = 100f;

        public override DecibelRange BuildRange()
        {
            return new DecibelRange
            {
                LowerLimitDecibels = Min,
                UpperLimitDecibels = Max
            };
        }
    }
}
