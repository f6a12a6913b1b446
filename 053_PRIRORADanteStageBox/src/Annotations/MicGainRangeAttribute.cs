/*
 * Describes the mic gain control's limits and starting value from the MicGain constants: 1 to 55
 * dB, starting at 35 dB.
 */
using PRIRORA.IODevice.Behaviours;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.DanteStageBox.Annotations
{
    public class MicGainRangeAttribute : DecibelRangeAttribute
    {
        /// <summary>
        /// This lower limit leaves out the auto pad; ConfigureMicGainRange lowers the minimum it
        /// passes on when the pad is enabled.
        /// </summary>
        public override DecibelRange BuildRange()
        {
            return new DecibelRange 
            { 
                LowerLimitDecibels = MicGain.MinimumDecibels,
                UpperLimitDecibels = MicGain.MaximumDecibels
            };
        }

        public override float? InitialValue
        {
            get
            {
                return MicGain.InitialValueDecibels;
            }
        }
    }
}
