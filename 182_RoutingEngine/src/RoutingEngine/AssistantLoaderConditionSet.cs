/*
 * Immutable pair of a route and a source address, handed back unchanged by the two getters.
 * Equals, GetHashCode and ToString all work element by element, so two pairs built from equal
 * values compare equal and hash alike, as keys or groups in hashed collections need.
 */
using System;
using System.Collections.Generic;

using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    sealed class AssistantLoaderConditionSet<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly T0 first;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly T1 second;

        [System.Diagnostics.DebuggerHidden]
        public AssistantLoaderConditionSet(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }

        public T0 route
        {
            get
            {
                return first;
            }
        }

        public T1 sourceAddress
        {
            get
            {
                return second;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as cast gives null for any other type, including another generic instantiation,
            // so such values are unequal. Each element is compared with its type's default
            // comparer, which treats two nulls as equal.
            var other = value as AssistantLoaderConditionSet<T0, T1>;
            return other != null &&
                   System.Collections.Generic.EqualityComparer<T0>.Default.Equals(first, other.first) &&
                   System.Collections.Generic.EqualityComparer<T1>.Default.Equals(second, other.second);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Mixes both element hashes into a fixed seed by multiply and add; unchecked lets the
            // products wrap instead of throwing OverflowException, and a null element contributes
            // 0.
            return unchecked((-1770956012 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(second));
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // For elements R and A this prints "{ route = R, sourceAddress = A }"; doubled braces
            // escape to single ones and the null provider means current culture formatting.
            return string.Format(null, "{{ route = {0}, sourceAddress = {1} }}", first, second);
        }
    }
}
