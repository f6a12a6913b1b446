/*
 * Immutable pair exposing its two constructor values as TransparentIdentifier and destAddress.
 * Equals, GetHashCode and ToString each combine both elements, so equal pairs act as one key in
 * hashed collections.
 */
using System;
using System.Collections.Generic;

using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    sealed class EditorManagerConditionSet<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly T0 first;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly T1 second;

        [System.Diagnostics.DebuggerHidden]
        public EditorManagerConditionSet(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }

        public T0 TransparentIdentifier
        {
            get
            {
                return first;
            }
        }

        public T1 destAddress
        {
            get
            {
                return second;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // Null or a value of another type fails the as cast and compares unequal; each element
            // uses its type's default comparer.
            var other = value as EditorManagerConditionSet<T0, T1>;
            return other != null &&
                   System.Collections.Generic.EqualityComparer<T0>.Default.Equals(first, other.first) &&
                   System.Collections.Generic.EqualityComparer<T1>.Default.Equals(second, other.second);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Order matters: the first hash is multiplied once more than the second, so swapping
            // the elements usually changes the result; unchecked lets the products wrap.
            return unchecked((-678130487 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(second));
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // With elements A and B this yields "{ <>h__TransparentIdentifier0 = A, destAddress =
            // B }"; the doubled braces escape to single ones.
            return string.Format(null, "{{ <>h__TransparentIdentifier0 = {0}, destAddress = {1} }}", first, second);
        }
    }
}
