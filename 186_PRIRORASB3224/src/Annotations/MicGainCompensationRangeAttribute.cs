/*
 * Keeps the mic gain limits of 2 to 46 dB but moves the initial value 10 dB down, so 35 becomes
 * 25; a null base value stays null.
 */
namespace PRIRORA.SB_32_24.Annotations
{
    public class MicGainCompensationRangeAttribute : MicGainRangeAttribute
    {
        public override float? InitialValue
        {
            get
            {
                var initialValue = base.InitialValue;
                var minCompensationPoint = 10.0f;

                return initialValue - minCompensationPoint;
            }
        }
    }
}
