/*
 * Holds an immutable pair of a port range and a new name, with value equality over both
 * components. In this program it pairs each MADI port range driver with the name it should be
 * given.
 */
using System;

namespace BulkIO.GenericControl
{
    internal sealed class RangeNamePair<T0,T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 portRangeValue;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 newNameValue;

        [System.Diagnostics.DebuggerHidden]
        public RangeNamePair(T0 portRange,
                T1 newName)
        {
            this.portRangeValue = portRange;
            this.newNameValue = newName;
        }

        public T0 portRange
        {
            [System.Diagnostics.DebuggerHidden]
            get
            {
                return this.portRangeValue;
            }
        }

        public T1 newName
        {
            [System.Diagnostics.DebuggerHidden]
            get
            {
                return this.newNameValue;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as-cast yields null for any other type, including a pair with different type
            // arguments, so such comparisons return false.
            var other = value as RangeNamePair<T0,T1>;
            return other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(portRangeValue, other.portRangeValue) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(newNameValue, other.newNameValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Uses the same seed-plus-multiplier mixing as the port pair but with its own seed, so
            // equal pairs get equal hashes; null components hash to zero through the default
            // comparer.
            return (unchecked(-617921513 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.portRangeValue)) * -1521134295
                + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.newNameValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // A null component becomes a null format argument and prints as empty text.
            return string.Format((System.IFormatProvider)null, "{{ portRange = {0}, newName = {1} }}",
                (object)this.portRangeValue != null ? this.portRangeValue.ToString() : null,
                (object)this.newNameValue != null ? this.newNameValue.ToString() : null);
        }
    }
}
