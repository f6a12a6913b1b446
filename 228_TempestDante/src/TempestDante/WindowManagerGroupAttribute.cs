/*
 * Immutable generic pair with value equality; DeviceGroupAttribute uses it to carry each
 * environment together with its filters through a query.
 */
namespace PRIRORA.TempestDante
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    internal sealed class WindowManagerGroupAttribute<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T0 environmentValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T1 nodeFiltersValue;

        [DebuggerHidden]
        public WindowManagerGroupAttribute(T0 environment, T1 nodeFilters)
        {
            this.environmentValue = environment;
            this.nodeFiltersValue = nodeFilters;
        }

        public T0 environment
        {
            get
            {
                return environmentValue;
            }
        }

        public T1 nodeFilters
        {
            get
            {
                return nodeFiltersValue;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // A null, a non-pair object or a pair with other type arguments fails the as-cast and
            // compares unequal; each component is compared with its type's default comparer.
            var other = value as WindowManagerGroupAttribute<T0, T1>;
            return other != null
                   && EqualityComparer<T0>.Default.Equals(environmentValue, other.environmentValue)
                   && EqualityComparer<T1>.Default.Equals(nodeFiltersValue, other.nodeFiltersValue);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Combines the two component hashes by multiply-and-add in unchecked arithmetic, so
            // equal pairs hash alike; a null component adds the default comparer's hash for null,
            // which is zero.
            return (unchecked(152760140 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(environmentValue)) * -1521134295 +
                   EqualityComparer<T1>.Default.GetHashCode(nodeFiltersValue);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Null components print as empty text, for example { environment = , nodeFilters = x
            // }; the doubled braces are format escapes for literal braces.
            return string.Format(
                null,
                "{{ environment = {0}, nodeFilters = {1} }}",
                new object[] { environmentValue?.ToString(), nodeFiltersValue?.ToString() });
        }
    }
}
