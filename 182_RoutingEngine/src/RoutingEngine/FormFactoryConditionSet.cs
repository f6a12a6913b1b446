/*
 * Immutable pair of a route-typed value and a result-typed value, read back through Route and
 * Result, and compared, hashed and printed element by element so equal pairs count as the same
 * key.
 */
using System;
using System.Collections.Generic;

using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    sealed class FormFactoryConditionSet<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly T0 first;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly T1 second;

        [System.Diagnostics.DebuggerHidden]
        public FormFactoryConditionSet(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }

        public T0 Route
        {
            get
            {
                return first;
            }
        }

        public T1 Result
        {
            get
            {
                return second;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // Equal only to another instance of exactly this instantiation whose Route and Result
            // both match under the default comparers; two null elements match each other.
            var other = value as FormFactoryConditionSet<T0, T1>;
            return other != null &&
                   System.Collections.Generic.EqualityComparer<T0>.Default.Equals(first, other.first) &&
                   System.Collections.Generic.EqualityComparer<T1>.Default.Equals(second, other.second);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // A null element hashes as 0 through the default comparer, so a pair of two nulls
            // still hashes without throwing; unchecked lets the multiplications overflow silently.
            return unchecked((-1713756704 * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(second));
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // For route R and result Ok the text is "{ Route = R, Result = Ok }", formatted with
            // the current culture because the provider is null.
            return string.Format(null, "{{ Route = {0}, Result = {1} }}", first, second);
        }
    }
}
