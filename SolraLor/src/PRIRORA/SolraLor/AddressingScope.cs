using System;
using System.Linq;
using System.Runtime.Serialization;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// The addresses a routing query is limited to. <see cref="Any"/> limits it to none: every
    /// address is in its scope. An address is in a scope of addresses when it is one of them, lies
    /// inside one or holds one, so a query can walk down the domain tree to them.
    /// </summary>
    [DataContract(Name = "AddressingScope")]
    public sealed class AddressingScope
    {
        /// <summary>
        /// The scope that holds every address.
        /// </summary>
        public static readonly AddressingScope Any = new AddressingScope(null);

        [DataMember(Name = "Addresses")]
        private Address[] m_addresses;

        private AddressingScope(Address[] addresses)
        {
            m_addresses = addresses;
        }

        /// <summary>
        /// A scope of the given addresses.
        /// </summary>
        public static AddressingScope Build(Address[] addresses)
        {
            return new AddressingScope(addresses ?? Array.Empty<Address>());
        }

        /// <summary>
        /// The addresses of the scope; null for <see cref="Any"/>.
        /// </summary>
        public Address[] Addresses
        {
            get { return m_addresses; }
        }

        public bool AddressIsInScope(IAddressed addressed)
        {
            if (m_addresses == null)
            {
                return true;
            }

            Address address = addressed.Address;
            return m_addresses.Any(scoped => scoped.EqualsOrNests(address) || address.Nests(scoped));
        }
    }
}
