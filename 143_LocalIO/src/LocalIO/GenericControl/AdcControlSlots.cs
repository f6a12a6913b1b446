/*
 * Builds sixteen ADC parameter control slots for a card and attaches each one to one of the card
 * driver's ADC inputs, in order. The slots are made lazily while the zip is enumerated. Each slot
 * takes the card's user data as its identifier and its position, 1 to 16, as its index.
 */
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.IOCard;
using PRIRORA.LocalIO;
using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard.GenericControl;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LocalIO.GenericControl
{
    internal sealed class AdcControlSlots
    {
        public AdcControlSlots(CardDriver parent, int myData)
        {
            IEnumerable<AdcParametersControlSlot> slots = AdcControlSlots.CreateSlots(myData);
            Func<AdcParametersControlSlot, PRIRORA.IOCard.Adc.CardInput, SlotAdcPair<AdcParametersControlSlot, PRIRORA.IOCard.Adc.CardInput>> pairFactory = (slot, adc) => new SlotAdcPair<AdcParametersControlSlot, PRIRORA.IOCard.Adc.CardInput>(slot, adc);
            // Zip pairs slots and ADCs by position and stops at the shorter sequence. ADCs past
            // the sixteenth get no slot, and if there are fewer ADCs, the remaining slots are
            // never created.
            using (IEnumerator<SlotAdcPair<AdcParametersControlSlot, PRIRORA.IOCard.Adc.CardInput>> enumerator = slots.Zip(parent.Adcs, pairFactory).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    enumerator.Current.slot.AttachAdc(enumerator.Current.adc);
                }
            }
        }

        private static IEnumerable<AdcParametersControlSlot> CreateSlots(int myData)
        {
            return Enumerable.Range(1, 16).Select((Func<int, AdcParametersControlSlot>)(index => new AdcParametersControlSlot(AssignerRegularity.DetailTrace, myData, 0, index)));
        }
    }
}
