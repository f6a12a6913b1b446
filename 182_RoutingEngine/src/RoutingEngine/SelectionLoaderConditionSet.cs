/*
 * Immutable pair holding a destination leg and source legs, returned unchanged by its getters;
 * equality, hashing and text all depend on both elements, so the pair works as a composite key.
 */
using System;
using System.Collections.Generic;

using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    sealed class SelectionLoaderConditionSet<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly T0 first;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly T1 second;

        [System.Diagnostics.DebuggerHidden]
        public SelectionLoaderConditionSet(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }

        public T0 destLeg
        {
            get
            {
                return first;
            }
        }

        public T1 sourceLegs
        {
            get
            {
                return second;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // A different generic instantiation is a different type, so the as cast fails and the
            // result is false even when the elements match.
            var other = value as SelectionLoaderConditionSet<T0, T1>;
            return other != null &&
                   System.Collections.Generic.EqualityComparer<T0>.Default.Equals(first, other.first) &&
                   System.Collections.Generic.EqualityComparer<T1>.Default.Equals(second, other.second);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // The seed is multiplied and added to the first hash, and that sum is multiplied again
            // before the second is added; unchecked wraps the overflow.
            return unchecked((-88786782 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(second));
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Elements D and S print as "{ destLeg = D, sourceLegs = S }"; doubled braces escape
            // to literal ones.
            return string.Format(null, "{{ destLeg = {0}, sourceLegs = {1} }}", first, second);
        }
    }
}
