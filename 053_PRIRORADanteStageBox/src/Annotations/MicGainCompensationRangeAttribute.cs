/*
 * Reuses the mic gain range but starts the gain compensated trim 10 dB below plain mic gain.
 */
using PRIRORA.IODevice.Behaviours;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.DanteStageBox.Annotations
{
    public class MicGainCompensationRangeAttribute : MicGainRangeAttribute
    {
        public override float? InitialValue
        {
            get
            {
                // With the base initial value of 35 dB this gives 25 dB; a null base value stays
                // null.
                float? gainCompensatedTrimRemoteDefaultValue = base.InitialValue - 10.0f;
                return gainCompensatedTrimRemoteDefaultValue;
            }
        }
    }
}
