/*
 * Builds the grouped and flattened results by running source validation over the given addresses.
 */
namespace PRIRORA.RoutingEngine
{
    using System.Collections.Generic;

    using SolraLor;

    internal sealed class ValidatedSources : ValidatedAddresses
    {
        public ValidatedSources(SourceAddressValidator validator, IEnumerable<Address> addresses)
            : base(validator.Validate(addresses))
        {
        }
    }
}
