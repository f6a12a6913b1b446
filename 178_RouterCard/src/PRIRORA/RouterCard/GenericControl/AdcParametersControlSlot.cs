using PRIRORA.IOCard.Adc;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RouterCard.GenericControl
{
    /// <summary>
    /// One numbered ADC parameter slot of a rack: it offers the gain function of the slot on the
    /// net and points it at the ADC input that is attached to the slot (none while detached).
    /// </summary>
    public class AdcParametersControlSlot
    {
        private readonly AdcGainAssignerFunction gainFunction;

        public AdcParametersControlSlot(AssignerRegularity regularity, int regular, int index, int slotNumber)
        {
            gainFunction = new AdcGainAssignerFunction(new FunctionId("AdcGain" + slotNumber, regularity, regular, index));
        }

        public void AttachAdc(CardInput adc)
        {
            gainFunction.AdcInput = adc;
        }

        public void DetachAdc()
        {
            gainFunction.AdcInput = null;
        }
    }
}
