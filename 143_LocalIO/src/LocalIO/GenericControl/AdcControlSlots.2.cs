/*
 * Builds sixteen ADC parameter control slots for one card, indexed 1 to 16, and attaches each slot
 * in order to one of the card driver's ADCs.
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
        public AdcControlSlots(CardDriver cardDriver, int cardNumber)
        {
            // Zip stops at the shorter sequence. With fewer than 16 ADCs the later slots get no
            // ADC, and any ADCs past the sixteenth are ignored.
            foreach (var pair in AdcControlSlots.CreateSlots(cardNumber).Zip(cardDriver.Adcs, (slot, adc) => new { slot, adc }))
            {
                pair.slot.AttachAdc(pair.adc);
            }
        }

        private static IEnumerable<AdcParametersControlSlot> CreateSlots(int cardNumber)
        {
            return from index in Enumerable.Range(1, 16)
            select new AdcParametersControlSlot(AssignerRegularity.Mediocre, cardNumber, 0, index);
        }
    }
}
