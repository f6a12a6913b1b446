/*
 * Attaches each of a card's ADC inputs, in order, to a control slot for the given card number,
 * with slots numbered from 1 upward.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.RouterCard;
using PRIRORA.IOCard;
using PRIRORA.IOCard.Adc;
using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard.GenericControl;
using PRIRORA.RouterCard.GenericControl.Functions;

namespace LocalIO.GenericControl
{
    internal sealed class EditorInfoMethodTree
    {
        public EditorInfoMethodTree(CardDriver outputCollection, int childWrapper)
        {
            // Zip stops at the shorter sequence, so with 8 ADCs only slots 1 to 8 are attached,
            // and ADCs beyond the sixteenth get no slot.
            foreach (var r in PublishLine(childWrapper).Zip(outputCollection.Adcs,
                (slot, adc) => new DeviceScopeMethodTree<AdcParametersControlSlot, CardInput>(slot, adc)))
            {
                r.slot.AttachAdc(r.adc);
            }
        }

        private static IEnumerable<AdcParametersControlSlot> PublishLine(int outputCollection)
        {
            // Range(1, 16) yields slot numbers 1 through 16.
            return Enumerable.Range(1, 16).Select(x => new AdcParametersControlSlot(AssignerRegularity.Absolute, outputCollection, 0, x));
        }
    }
}
