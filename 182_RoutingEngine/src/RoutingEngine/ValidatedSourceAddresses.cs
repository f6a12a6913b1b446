/*
 * Source-side address set, filled from the given validator's ValidateAddresses result. Validation
 * runs during construction.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine
{
    internal sealed class ValidatedSourceAddresses : ValidatedAddressSet
    {
        public ValidatedSourceAddresses(PartitionSettingsMethodTree validator, IEnumerable<Address> addresses)
            : base(validator.ValidateAddresses(addresses))
        {
        }
    }
}
