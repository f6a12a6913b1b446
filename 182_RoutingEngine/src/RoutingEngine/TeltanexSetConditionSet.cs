/*
 * Immutable pair of an object to assign and a terminal slot number with value equality: the
 * getters return the constructor arguments, and Equals, GetHashCode and ToString compare, mix and
 * print both, so equal pairs hash alike.
 */
using System;
using System.Collections.Generic;

using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    sealed class TeltanexSetConditionSet<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly T0 first;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly T1 second;

        [System.Diagnostics.DebuggerHidden]
        public TeltanexSetConditionSet(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }

        public T0 objectToAssign
        {
            get
            {
                return first;
            }
        }

        public T1 terminalSlotNumber
        {
            get
            {
                return second;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // Both elements must match under their default comparers; null or any other type fails
            // the as cast and yields false.
            var other = value as TeltanexSetConditionSet<T0, T1>;
            return other != null &&
                   System.Collections.Generic.EqualityComparer<T0>.Default.Equals(first, other.first) &&
                   System.Collections.Generic.EqualityComparer<T1>.Default.Equals(second, other.second);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Equal pairs always give equal hashes because only the element hashes and the fixed
            // constants feed the sum; unchecked keeps the wrapping multiply from throwing.
            return unchecked((1119516480 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(second));
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // For object O and slot 3 this gives "{ objectToAssign = O, terminalSlotNumber = 3 }"
            // in the current culture, as the provider is null.
            return string.Format(null, "{{ objectToAssign = {0}, terminalSlotNumber = {1} }}", first, second);
        }
    }
}
