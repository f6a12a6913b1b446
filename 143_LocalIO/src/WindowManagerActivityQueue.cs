namespace
LocalIO.GenericControl
{
    using System.Collections.Generic;
    using System.Diagnostics;

    using PRIRORA.IOCard.Adc;
    using PRIRORA.RouterCard.GenericControl;

    /// <summary>
    /// Links an ADC control slot with an ADC input.
    /// </summary>
    internal sealed class
    AdcSlotPair
    <TSlot,TAdc>
    {
        /// <summary>
        /// Public constructor to link an ADC control slot with an ADC input.
        /// </summary>
        /// <param name="slot">The ADC control slot.</param>
        /// <param name="adc">The ADC input.</param>
        [DebuggerHidden]
        public
        AdcSlotPair(TSlot slot, TAdc adc)
        {
            // The pair is immutable after construction, so its hash code stays fixed while it sits
            // in a hashed collection.
            slotValue = slot;
            adcValue = adc;
        }

        /// <summary>
        /// Hidden from the debugger because the slot and adc properties already expose the same
        /// values.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TSlot
        slotValue;

        /// <summary>
        /// Hidden for the same reason as the slot field.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TAdc
        adcValue;

        /// <summary>
        /// The ADC control slot.
        /// </summary>
        public TSlot
        slot =>
            slotValue;

        /// <summary>
        /// The ADC input.
        /// </summary>
        public TAdc
        adc =>
            adcValue;

        /// <summary>
        /// Override the Equals method.
        /// </summary>
        /// <param name="obj">The object to which we compare this object.</param>
        /// <returns>True if this object is the same as <paramref name="obj"/>, false otherwise.</returns>
        [DebuggerHidden]
        public override bool
        Equals(object obj) =>
            obj is AdcSlotPair<TSlot, TAdc> c &&
            EqualityComparer<TSlot>.Default.Equals(slotValue, c.slotValue) &&
            EqualityComparer<TAdc>.Default.Equals(adcValue, c.adcValue);

        /// <summary>
        /// Override the GetHashCode method.
        /// </summary>
        /// <returns>The hash code for this object.</returns>
        [DebuggerHidden]
        public override int
        GetHashCode() =>
            (unchecked((-1616834080 * -1521134295) + EqualityComparer<TSlot>.Default.GetHashCode(slotValue)) * -1521134295) + EqualityComparer<TAdc>.Default.GetHashCode(adcValue);

        /// <summary>
        /// Override of the ToString method.
        /// </summary>
        /// <returns>The string representation of this object.</returns>
        [DebuggerHidden]
        public override string
        ToString() =>
            string.Format(null, "{{ slot = {0}, adc = {1} }}", new object[2] { slotValue != null ? slotValue.ToString() : null, adcValue != null ? adcValue.ToString() : null });
    }
}
