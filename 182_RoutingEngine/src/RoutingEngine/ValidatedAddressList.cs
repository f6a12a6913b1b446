using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Base class for list of addresses of sources and list of addresses of dests (that were validated).
    /// </summary>
    abstract class ValidatedAddressList
    {
        // The addresses that were validated.
        private ValidatedAddress[][] validatedAddresses;
        private ValidatedAddress[] flattenedAddresses;

        protected ValidatedAddressList(IEnumerable<ValidatedAddress[]> addresses)
        {
            Addresses = addresses.ToArray();
            // Only component-level results are kept for pairing, so the flattened list can be
            // shorter than the total of the nested arrays.
            FlattenedAddresses = Addresses.SelectMany(a => a).Where(a => a.Address.IsComponent).ToArray();
        }

        /// <summary>
        /// Gets or sets the validated addresses.
        /// </summary>
        public ValidatedAddress[][] Addresses
        {
            get { return validatedAddresses; }
            private set { validatedAddresses = value; }
        }

        /// <summary>
        /// Gets or sets the individual validated addresses that are component nodes.
        /// </summary>
        public ValidatedAddress[] FlattenedAddresses
        {
            get { return flattenedAddresses; }
            private set { flattenedAddresses = value; }
        }
    }
}
