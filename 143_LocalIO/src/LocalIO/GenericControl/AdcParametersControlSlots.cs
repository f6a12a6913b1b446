/*
 * Pairs sixteen ADC parameter control slots for the given card, numbered 1 to 16, with the card
 * driver's ADCs in order, attaching each ADC to its slot once at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.RouterCard.GenericControl;
using PRIRORA.IOCard;
using PRIRORA.IOCard.Adc;

namespace LocalIO.GenericControl
{
    sealed class AdcParametersControlSlots
    {
        public AdcParametersControlSlots(CardDriver cardDriver, int cardNumber)
        {
            // Zip stops at the shorter sequence, so with 8 ADCs, slots 9 to 16 get no ADC, and any
            // ADC past the sixteenth gets no slot.
            foreach (var output in CreateSlots(cardNumber).Zip(cardDriver.Adcs, (slot, adc) => new { slot, adc }))
            {
                output.slot.AttachAdc(output.adc);
            }
        }

        private static IEnumerable<AdcParametersControlSlot> CreateSlots(int cardNumber)
        {
            return Enumerable.Range(1, 16).Select(slotNumber => new AdcParametersControlSlot(PRIRORA.NetworkTypes.AssignerRegularity.PerInternalIO, cardNumber, 0, slotNumber));
        }
    }
}
