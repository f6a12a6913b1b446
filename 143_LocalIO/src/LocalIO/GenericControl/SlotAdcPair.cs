using System.Collections.Generic;

namespace LocalIO.GenericControl
{
    /// <summary>
    /// Simple class that pairs an ADC control slot with an ADC input.
    /// Used to attach ADCs at specific slots on the router card.
    /// </summary>
    /// <typeparam name="TSlot">The type of the slot.</typeparam>
    /// <typeparam name="TAdc">The type of the ADC.</typeparam>
    internal sealed class SlotAdcPair<TSlot, TAdc>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly TSlot slotValue;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly TAdc adcValue;

        [System.Diagnostics.DebuggerHidden]
        public SlotAdcPair(TSlot slot, TAdc adc)
        {
            this.slotValue = slot;
            this.adcValue = adc;
        }

        public TSlot slot
        {
            get { return slotValue; }
        }

        public TAdc adc
        {
            get { return adcValue; }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // A null or a pair of other type arguments is never equal; both fields are compared
            // with their default comparers, so null fields compare equal to null.
            if (!(value is SlotAdcPair<TSlot, TAdc> other)) return false;
            return EqualityComparer<TSlot>.Default.Equals(slotValue, other.slotValue)
                   && EqualityComparer<TAdc>.Default.Equals(adcValue, other.adcValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Combines both hashes with the usual multiply-and-add scheme; unchecked lets the
            // products wrap instead of throwing, so any slot and adc values give a hash.
            return unchecked((-1616834080 * -1521134295 + EqualityComparer<TSlot>.Default.GetHashCode(slotValue)) *
                    -1521134295 + EqualityComparer<TAdc>.Default.GetHashCode(adcValue));
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Null slot or adc values print as empty text rather than throwing.
            return string.Format(null, "{{ slot = {0}, adc = {1} }}", slotValue?.ToString(), adcValue?.ToString());
        }
    }
}
