/*
 * Stores the per-input groups of validated addresses and, alongside them, a flat list of only the
 * component addresses across all groups.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
    internal abstract class ValidatedAddressSet
    {
        private ValidatedAddress[][] addresses;
        private ValidatedAddress[] flattenedAddresses;

        protected ValidatedAddressSet(IEnumerable<ValidatedAddress[]> addresses)
        {
            // ToArray runs the lazy validation here, so validation exceptions surface from the
            // constructor and the input is enumerated once.
            this.Addresses = addresses.ToArray();
            this.FlattenedAddresses = this.Addresses.SelectMany(group => group).Where(a => a.Address.IsComponent).ToArray();
        }

        public ValidatedAddress[][] Addresses
        {
            get { return addresses; }
            private set { addresses = value; }
        }

        public ValidatedAddress[] FlattenedAddresses
        {
            get { return flattenedAddresses; }
            private set { flattenedAddresses = value; }
        }
    }
}
