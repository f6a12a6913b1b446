/*
 * Immutable pair of a resource and a network id with value equality, so it can serve as a
 * dictionary key or set member.
 */
namespace PRIRORA.DanteDotNet
{
    using System.Collections.Generic;

    internal sealed class ResourceNetworkPair<TResource, TNetworkId>
    {
        private readonly TResource resourceValue;
        private readonly TNetworkId networkIdValue;

        public ResourceNetworkPair(TResource resource, TNetworkId networkId)
        {
            this.resourceValue = resource;
            this.networkIdValue = networkId;
        }

        /// <summary>
        /// Lower-case property names appear in ToString output as they stand.
        /// </summary>
        public TResource resource
        {
            get
            {
                return this.resourceValue;
            }
        }

        public TNetworkId networkId
        {
            get
            {
                return this.networkIdValue;
            }
        }

        public override bool Equals(object value)
        {
            // Because the class is sealed, the cast succeeds only for a pair with the same type
            // arguments; null or other types give false.
            var other = value as ResourceNetworkPair<TResource, TNetworkId>;

            // The default comparers accept null values, so two pairs with null members compare
            // equal.
            return other != null && EqualityComparer<TResource>.Default.Equals(this.resourceValue, other.resourceValue) && EqualityComparer<TNetworkId>.Default.Equals(this.networkIdValue, other.networkIdValue);
        }

        public override int GetHashCode()
        {
            // Both member hashes are combined with fixed multipliers; unchecked lets overflow wrap
            // instead of throwing, and a null member hashes as 0.
            return unchecked(((-2027207899 * -1521134295 + EqualityComparer<TResource>.Default.GetHashCode(this.resourceValue)) * -1521134295) + EqualityComparer<TNetworkId>.Default.GetHashCode(this.networkIdValue));
        }

        public override string ToString()
        {
            // A null member prints as empty, for example "{ resource = , networkId = 2 }"; doubled
            // braces emit literal braces.
            return string.Format("{{ resource = {0}, networkId = {1} }}", this.resourceValue?.ToString(), this.networkIdValue?.ToString());
        }
    }
}
