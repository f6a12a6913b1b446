/*
 * Immutable pair of two generic values with value equality, so two instances holding equal values
 * compare equal and hash alike; the string form lists both values by name.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.DanteDotNet
{
    internal sealed class TeltanexSettings<T, T2>
    {
        
        public TeltanexSettings(T networkId, T2 resource)
        {
            this.networkId = networkId;
            this.resource = resource;
        }
        public T networkId { get; }
        public T2 resource { get; }

        public override bool Equals(object value)
        {
            // A null or differently typed argument fails the as-cast, so it is never equal.
            TeltanexSettings<T, T2> other = value as TeltanexSettings<T, T2>;
            return other != null
                && EqualityComparer<T>.Default.Equals(networkId, other.networkId)
                && EqualityComparer<T2>.Default.Equals(resource, other.resource);
        }

        public override int GetHashCode()
        {
            // Unchecked keeps the multiply-add from throwing on overflow in a checked build,
            // letting the hash wrap.
            unchecked
            {
                int hash = -788459637 * -1521134295 + EqualityComparer<T>.Default.GetHashCode(networkId);
                return hash * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(resource);
            }
        }

        public override string ToString()
        {
            return string.Format((IFormatProvider)null, "{{ networkId = {0}, resource = {1} }}", networkId?.ToString(), resource?.ToString());
        }
    }
}
