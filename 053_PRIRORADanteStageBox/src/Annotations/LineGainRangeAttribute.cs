/*
 * Supplies the line gain decibel range and starting value by reading the LineGain constants, so
 * they match what ConfigureLineGainRange applies.
 */
using PRIRORA.IODevice.Behaviours;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.DanteStageBox.Annotations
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

        /// <summary>
        /// Reports 0 dB, which lies inside the -10 to 20 dB range that BuildRange returns.
        /// </summary>
        public override float? InitialValue
        {
            get
            {
                return LineGain.InitialValueDecibels;
            }
        }
    }
}
