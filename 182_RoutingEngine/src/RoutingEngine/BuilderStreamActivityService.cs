/*
 * Stores address validation results in two shapes: the groups exactly as supplied, and a flat
 * array holding only the entries whose Address is a component. The constructor enumerates the
 * incoming sequence once, and both arrays are fixed after that because the setters are private.
 */
namespace PRIRORA.RoutingEngine
{
    using System.Collections.Generic;
    using System.Linq;
    
    
    internal abstract class BuilderStreamActivityService
    {
        
        private NetworkResolverActivityService[][] addresses;
        
        private NetworkResolverActivityService[] flattenedAddresses;
        
        protected BuilderStreamActivityService(IEnumerable<NetworkResolverActivityService[]> groups)
        {
            this.Addresses = Enumerable.ToArray(groups);
            // Group order and the order within each group are kept. For example, groups [[a, b],
            // [c]] where b is not a component give [a, c].
            this.FlattenedAddresses = Enumerable.ToArray(Enumerable.Where(Enumerable.SelectMany(this.Addresses, group => group), result => result.Address.IsComponent));
        }
        
        public NetworkResolverActivityService[][] Addresses
        {
            get
            {
                return this.addresses;
            }
            private set
            {
                this.addresses = value;
            }
        }
        
        public NetworkResolverActivityService[] FlattenedAddresses
        {
            get
            {
                return this.flattenedAddresses;
            }
            private set
            {
                this.flattenedAddresses = value;
            }
        }
    }
}
