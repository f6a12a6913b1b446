/*
 * Builds sixteen ADC parameter control slots, numbered 1 to 16, for one card and attaches each of
 * the card's ADCs to a slot in order; the instance keeps no reference to them.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IOCard;
using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard.GenericControl;

namespace LocalIO.GenericControl
{
    internal sealed class AdcControlSlots
    {
        public AdcControlSlots(CardDriver card, int cardNumber)
        {
            // Zip pairs slot 1 with the first ADC, slot 2 with the second, and so on, stopping at
            // whichever sequence ends first, so ADCs beyond the sixteenth get no slot.
            foreach (var control in
                CreateSlots(cardNumber).Zip(card.Adcs, (slot, adc) => new {slot, adc}))
            {
                control.slot.AttachAdc(control.adc);
            }
        }

        private static IEnumerable<AdcParametersControlSlot> CreateSlots(int cardNumber)
        {
            return Enumerable.Range(1, 16).Select(index => new AdcParametersControlSlot(AssignerRegularity.Project, cardNumber, 0, index));
        }
    }
}
