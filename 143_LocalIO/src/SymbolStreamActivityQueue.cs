namespace
LocalIO.GenericControl
{
    using System;
    using System.Linq;

    using PRIRORA.IOCard;
    using PRIRORA.IOCard.Adc;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RouterCard.GenericControl;

    /// <summary>
    /// Attaches the ADC inputs of a card to ADC control slots.
    /// </summary>
    internal sealed class
    AdcControlSlotBinder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AdcControlSlotBinder"/> class.
        /// </summary>
        /// <param name="driver">The card driver to which the ADCs belong.</param>
        /// <param name="cardNumber">Card number.</param>
        public
        AdcControlSlotBinder(CardDriver driver, int cardNumber)
        {
            // Zip stops at the shorter sequence, so at most 16 ADCs are attached and unused slots
            // stay unattached when there are fewer.
            var slotAdcPairs =
                from slotAdcPair in CreateControlSlots(cardNumber).Zip
                    (
                        driver.Adcs,
                        (slot, adc) => new AdcSlotPair<AdcParametersControlSlot, CardInput>(slot, adc)
                    )
                select slotAdcPair;

            foreach (var pair in slotAdcPairs)
            {
                pair.slot.AttachAdc(pair.adc);
            }
        }

        #region Static helper methods

        /// <summary>
        /// Generate an ADC control slot emitter.
        /// </summary>
        /// <param name="cardNumber">Card number.</param>
        /// <returns>ADC control slot emitter.</returns>
        private static
        System.Collections.Generic.IEnumerable<AdcParametersControlSlot>
        CreateControlSlots
        (
            int cardNumber
        )
        {
            // Input numbers run from 1 to 16 to give one slot for each ADC input.
            return
                Enumerable
                .Range(1, 16)
                .Select
                (
                    inputNumber =>
                        new
                        AdcParametersControlSlot
                        (
                            AssignerRegularity.Regular,
                            cardNumber,
                            0,
                            inputNumber
                        )
                );
        }

        #endregion Static helper methods
    }
}
