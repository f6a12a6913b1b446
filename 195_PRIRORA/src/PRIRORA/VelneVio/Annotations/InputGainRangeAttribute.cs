/*
 * Gain annotation for input channels that fixes the decibel range and a starting value.
 */
using PRIRORA.IODevice.Behaviours;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.VelneVio.Annotations
{
    public class InputGainRangeAttribute : DecibelRangeAttribute
    {
        public InputGainRangeAttribute():base() { }

        /// <summary>
        /// The range runs from 0 to 51 dB, so the initial 24 dB lies inside it.
        /// </summary>
        public override DecibelRange BuildRange() => new DecibelRange() { LowerLimitDecibels = 0, UpperLimitDecibels = 51 };
        public override float? InitialValue => 24f;
    }
}
