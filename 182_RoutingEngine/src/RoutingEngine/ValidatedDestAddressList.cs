using System.Collections.Generic;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Lists of dest addresses of components that were validated for adding routes to a given domain or subdomains.
    /// </summary>
    sealed class ValidatedDestAddressList : ValidatedAddressList
    {
        /// <summary>
        /// Results are built eagerly through the generator, so bad addresses throw during
        /// construction.
        /// </summary>
        public ValidatedDestAddressList(BuilderTreeActivityQueue generator, IEnumerable<Address> addresses)
            : base(generator.BuildValidatedAddresses(addresses)) { }
    }
}
