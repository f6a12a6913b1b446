/*
 * Creates sixteen ADC parameter control slots for one card and attaches the driver's ADC inputs to
 * them in order, so the first slot gets the first ADC; the slots are not kept by this class.
 */
using System.Linq;
using PRIRORA.IOCard;
using PRIRORA.IOCard.Adc;
using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard.GenericControl;

namespace LocalIO.GenericControl
{
    internal sealed class AdcParametersControlSlots
    {
        public AdcParametersControlSlots(CardDriver driver, int cardNumber)
        {
            // Zip pairs by position and stops at the shorter sequence, so with fewer than 16 ADCs
            // the later slots get no ADC, and any ADC past the sixteenth is skipped.
            foreach (var v in Enumerable.Zip(BuildSlots(cardNumber), driver.Adcs, (slot, adc) => new SlotAdcPair<AdcParametersControlSlot, CardInput>(slot, adc)))
            {
                v.slot.AttachAdc(v.adc);
            }
        }

        private static System.Collections.Generic.IEnumerable<AdcParametersControlSlot> BuildSlots(int cardNumber)
        {
            // Slot numbers run 1 to 16.
            return Enumerable.Range(1, 16).Select(slotNumber => new AdcParametersControlSlot(AssignerRegularity.Gpio, cardNumber, 0, slotNumber));
        }
    }
}
