/*
 * Creates sixteen ADC control slots for one card and attaches the card's ADCs to them in order, so
 * slot 1 gets the first ADC, slot 2 the second, and so on.
 */
namespace LocalIO.GenericControl {
    #region Using Directives

    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RouterCard.GenericControl;

    #endregion

    /// <summary>
    /// A container for methods to build the ADC listing.
    /// </summary>
    internal sealed class AdcSlotBinder {
        #region Constructors

        public AdcSlotBinder(IOCard.AddinLoaderRegistryTree ioCard, int cardNumber) {
            var slots = CreateSlots(cardNumber);
            var adcs = ioCard.Adcs;
            // Zip stops at the shorter sequence. With fewer than 16 ADCs the extra slots get none,
            // and any ADC past the sixteenth is left unattached.
            foreach (var pair in slots.Zip(adcs, (slot, adc) => new { slot, adc })) {
                pair.slot.AttachAdc(pair.adc);
            }
        }

        private static IEnumerable<AdcParametersControlSlot> CreateSlots(int cardNumber) {
            return Enumerable.Range(1, 16).Select(slotNumber => new AdcParametersControlSlot(AssignerRegularity.Complex, cardNumber, 0, slotNumber));
        }

        #endregion
    }
}
