using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Lists of source addresses of components that were validated for adding routes to a given domain or subdomains.
    /// </summary>
    sealed class ValidatedSourceAddressList : ValidatedAddressList
    {
        /// <summary>
        /// Validation runs here through the generator, so an invalid address throws during
        /// construction.
        /// </summary>
        public ValidatedSourceAddressList(ConfigInvokerActivityQueue generator, IEnumerable<Address> addresses)
            : base(generator.BuildValidatedAddresses(addresses))
        {
        }
    }
}
