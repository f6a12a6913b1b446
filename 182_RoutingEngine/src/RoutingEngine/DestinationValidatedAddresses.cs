/*
 * Builds the destination side of a route request by running the given validator over the
 * addresses, eagerly through the base constructor.
 */
using PRIRORA.SolraLor;
using System.Collections.Generic;

namespace PRIRORA.RoutingEngine
{
    internal sealed class DestinationValidatedAddresses : ValidatedAddressSet
    {
        #region public methods

        public DestinationValidatedAddresses(ProjectTreeSymbolSite validator, IEnumerable<Address> addresses)
            : base(validator.BuildValidatedAddresses(addresses))
        {
        }

        #endregion
    }
}
