/*
 * Creates sixteen local ADC parameter slots, numbered 1 to 16, for one card instance and attaches
 * each ADC of the card driver to the slot at the same position.
 */
#region using

using System.Collections.Generic;
using System.Linq;
using PRIRORA.IOCard;
using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard.GenericControl;

#endregion

namespace LocalIO.GenericControl
{
    internal sealed class AdcParametersControlSlots
    {
        public AdcParametersControlSlots(CardDriver cardDriver, int miniInstanceNumber)
        {
            // Zip stops at the shorter sequence, so with 12 ADCs only slots 1 to 12 get an ADC,
            // and any ADC past the sixteenth is never attached.
            foreach (
                var m in
                    BuildSlots(miniInstanceNumber)
                        .Zip(cardDriver.Adcs, (slot, adc) => new
                        {
                            slot,
                            adc
                        }))
            {
                m.slot.AttachAdc(m.adc);
            }
        }

        private static IEnumerable<AdcParametersControlSlot> BuildSlots(int miniInstanceNumber)
        {
            return Enumerable
                .Range(1, 16)
                .Select(i => new AdcParametersControlSlot(AssignerRegularity.Local, miniInstanceNumber, 0, i));
        }
    }
}
