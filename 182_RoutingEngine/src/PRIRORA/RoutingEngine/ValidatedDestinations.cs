/*
 * Builds the grouped and flattened results by running destination validation over the given
 * addresses.
 */
namespace PRIRORA.RoutingEngine
{
    using System.Collections.Generic;

    using SolraLor;

    internal sealed class ValidatedDestinations : ValidatedAddresses
    {
        public ValidatedDestinations(DestinationAddressValidator validator, IEnumerable<Address> addresses)
            : base(validator.Validate(addresses))
        {
        }
    }
}
