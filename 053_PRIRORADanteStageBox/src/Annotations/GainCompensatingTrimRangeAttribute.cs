/*
 * Declares a fixed decibel range of -100 to 100 for the gain compensating trim control.
 */
using PRIRORA.IODevice.Behaviours;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.DanteStageBox.Annotations
{
    public class GainCompensatingTrimRangeAttribute : DecibelRangeAttribute
    {
        public const float Min = -100f;

        public const float Max = 100f;

        /// <summary>
        /// Min and Max feed both limits, so changing either constant moves the range.
        /// </summary>
        public override DecibelRange BuildRange() => new DecibelRange { LowerLimitDecibels = Min, UpperLimitDecibels = Max };
    }
}
