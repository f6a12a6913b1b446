/*
 * A decibel-range attribute for the compensating trims. BuildRange returns a fixed range of -100
 * to 100 dB, and InitialValue is not overridden.
 */
using PRIRORA.IODevice.Behaviours;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.SB_16_12.Annotations {
    public class GainCompensatingTrimRangeAttribute : DecibelRangeAttribute {
        public const float Min = -100;
        public const float Max = 100;

        public override DecibelRange BuildRange() {
            return new DecibelRange { LowerLimitDecibels = Min, UpperLimitDecibels = Max };
        }
    }
}
