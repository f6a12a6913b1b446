using System;

namespace RouterCard.GenericControl
{
    /// <summary>
    /// Pairs an ADC with the control slot it is attached to.
    /// </summary>
    internal sealed class AdcSlotPair<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 adcValue;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 slotValue;
        /// <summary>
        /// Initializes an instance of the <see cref="AdcSlotPair{T0, T1}" /> class.
        /// </summary>
        /// <param name="adc">The value of the adc property.</param>
        /// <param name="slot">The value of the slot property.</param>
        [System.Diagnostics.DebuggerHidden]
        public AdcSlotPair(T0 adc, T1 slot)
        {
            // Both values are stored as given; a null is kept and compared as null by Equals.
            this.adcValue = adc;
            this.slotValue = slot;
        }

        /// <summary>
        /// Gets the adc.
        /// </summary>
        public T0 adc
        {
            get
            {
                return adcValue;
            }
        }

        /// <summary>
        /// Gets the slot.
        /// </summary>
        public T1 slot
        {
            get
            {
                return slotValue;
            }
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="value">The object to compare with the current object. </param>
        /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            System.Collections.IEqualityComparer comparer = System.Collections.Generic.EqualityComparer<T0>.Default;
            AdcSlotPair<T0, T1> other;
            // Equality is by value: both the ADC and the slot must match under their default
            // comparers, and a null or a different type gives false.
            return (!object.ReferenceEquals((object)null, other = (value as AdcSlotPair<T0, T1>))) ? (comparer.Equals((object)adcValue, (object)other.adcValue) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(slotValue, other.slotValue)) : false;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current object.</returns>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // The seed differs from the one in DeviceFunctions, but only equality within this type
            // relies on the hash.
            return (unchecked(452906208 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(adcValue)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(slotValue);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces print literal braces, so a pair shows as "{ adc = ..., slot = ... }".
            return string.Format((System.IFormatProvider)null, "{{ adc = {0}, slot = {1} }}", (object)adcValue, (object)slotValue);
        }
    }
}
