/*
 * Holds validation results both in their original groups and as one flat list of component
 * addresses. Both arrays are built once in the constructor.
 */
namespace PRIRORA.RoutingEngine
{
    using System.Collections.Generic;
    using System.Linq;

    internal abstract class ValidatedAddresses
    {
        private ValidatedAddress[][] addresses;

        private ValidatedAddress[] flattenedAddresses;

        protected ValidatedAddresses(IEnumerable<ValidatedAddress[]> addresses)
        {
            // Calling ToArray forces the lazy Validate sequence here, so any ArgumentException
            // from it is thrown from this constructor.
            this.Addresses = addresses.ToArray();
            this.FlattenedAddresses =
                this.Addresses.SelectMany(group => group).Where(address => address.Address.IsComponent).ToArray();
        }

        public ValidatedAddress[][] Addresses
        {
            get { return this.addresses; }

            private set { this.addresses = value; }
        }

        public ValidatedAddress[] FlattenedAddresses
        {
            get { return this.flattenedAddresses; }

            private set { this.flattenedAddresses = value; }
        }
    }
}
