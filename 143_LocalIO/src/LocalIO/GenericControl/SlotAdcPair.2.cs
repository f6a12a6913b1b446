/*
 * An immutable generic pair with value equality. It joins a control slot and an ADC input while
 * they are zipped together. Two pairs are equal when both members are equal under the default
 * comparers, and the hash is built from the same two members.
 */
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace LocalIO.GenericControl
{
    internal sealed class SlotAdcPair<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 slotValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 adcValue;

        [DebuggerHidden]
        public SlotAdcPair(T0 slot, T1 adc)
        {
            this.slotValue = slot;
            this.adcValue = adc;
        }

        public T0 slot
        {
            [DebuggerHidden]
            get
            {
                return this.slotValue;
            }
        }

        public T1 adc
        {
            [DebuggerHidden]
            get
            {
                return this.adcValue;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as cast gives null for null, for another type, and for a pair with different
            // type arguments, so all of these compare unequal.
            SlotAdcPair<T0, T1> other = value as SlotAdcPair<T0, T1>;
            if (other == null)
            {
                return false;
            }
            // The default comparers accept null members, so two pairs whose members are both null
            // are equal.
            return EqualityComparer<T0>.Default.Equals(this.slotValue, other.slotValue)
                && EqualityComparer<T1>.Default.Equals(this.adcValue, other.adcValue);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The hash is (seed + h(slot)) * -1521134295 + h(adc). It wraps on overflow under
            // unchecked, and swapping the members gives a different hash.
            int hash = unchecked(-1616834080 * -1521134295);
            hash = unchecked((hash + EqualityComparer<T0>.Default.GetHashCode(this.slotValue)) * -1521134295);
            return unchecked(hash + EqualityComparer<T1>.Default.GetHashCode(this.adcValue));
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces print as literal braces. A null member prints as empty, as in "{ slot
            // = , adc = X }".
            return string.Format((IFormatProvider)null, "{{ slot = {0}, adc = {1} }}", new object[]
            {
                this.slotValue?.ToString(),
                this.adcValue?.ToString()
            });
        }
    }
}
