/*
 * A read-only pair of a resource and a network id with value semantics. Equality and hashing both
 * compare the two parts through their default comparers, so instances holding equal values behave
 * as the same key in hashed collections.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.DanteDotNet
{
    internal sealed class MemoryLoader<T0, T1> {
        private readonly T0 resourceValue;

        private readonly T1 networkIdValue;

        public MemoryLoader(T0 resource, T1 networkId)
        {
            this.resourceValue = resource;
            this.networkIdValue = networkId;
        }

        public T0 resource => resourceValue;

        public T1 networkId => networkIdValue;

        public override bool Equals(object value)
        {
            // The as cast yields null for any other type, including other generic arguments, so
            // those compare unequal.
            var other = value as MemoryLoader<T0, T1>;
            return other != null
                   && EqualityComparer<T0>.Default.Equals(resourceValue, other.resourceValue)
                   && EqualityComparer<T1>.Default.Equals(networkIdValue, other.networkIdValue);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiply-add wrap on overflow instead of throwing.
            unchecked
            {
                var hash = -1702389613;
                hash = hash * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(resourceValue);
                hash = hash * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(networkIdValue);
                return hash;
            }
        }

        public override string ToString()
        {
            // Null parts print as empty text, and doubled braces print literally: resource 5 with
            // a null networkId gives "{ resource = 5, networkId =  }".
            return string.Format((IFormatProvider)null, "{{ resource = {0}, networkId = {1} }}", resourceValue?.ToString(), networkIdValue?.ToString());
        }
    }
}
