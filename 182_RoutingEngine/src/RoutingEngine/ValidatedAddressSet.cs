/*
 * Holds validation results both as the per-address branches from the validator and as one flat
 * list of component addresses.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
    internal abstract class ValidatedAddressSet
    {
        private ValidatedAddress[][] addresses;
        private ValidatedAddress[] flattenedAddresses;

        #region protected constructors

        protected ValidatedAddressSet(IEnumerable<ValidatedAddress[]> addressBranches)
        {
            Addresses = addressBranches.ToArray();
            // Enumerates the branches at once, so the validator's lazy work and its argument
            // errors happen here. Non-component addresses stay in Addresses but are dropped from
            // FlattenedAddresses.
            FlattenedAddresses = Addresses.SelectMany(activeAddressBranch => activeAddressBranch).Where(activeAddress => activeAddress.Address.IsComponent).ToArray();
        }

        #endregion

        #region public readonly properties

        public ValidatedAddress[][] Addresses
        {
            get => addresses;
            private set => addresses = value;
        }

        public ValidatedAddress[] FlattenedAddresses
        {
            get => flattenedAddresses;
            private set => flattenedAddresses = value;
        }

        #endregion
    }
}
