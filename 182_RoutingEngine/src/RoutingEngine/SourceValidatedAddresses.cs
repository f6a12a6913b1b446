/*
 * Builds the source side of a route request by running the given validator over the addresses,
 * eagerly through the base constructor.
 */
using PRIRORA.SolraLor;
using System.Collections.Generic;

namespace PRIRORA.RoutingEngine
{
    internal sealed class SourceValidatedAddresses : ValidatedAddressSet
    {
        #region public methods

        public SourceValidatedAddresses(OutlineEditorSymbolSite validator, IEnumerable<Address> addresses)
            : base(validator.BuildValidatedAddresses(addresses))
        {
        }

        #endregion
    }
}
