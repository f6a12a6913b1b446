using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.SolraLor.Logicals
{
    /// <summary>
    /// The domains one I/O of a logical device stands for, in the order of their indices: each
    /// becomes one component of the I/O.
    /// </summary>
    [DataContract(Name = "OrderedAddressSet")]
    public sealed class OrderedAddressSet
    {
        [DataMember(Name = "Addresses")]
        private Address[] m_addresses;

        [DataMember(Name = "FormatId")]
        private FormatId m_formatId = FormatId.NoFormatId;

        public OrderedAddressSet(IDictionary<ushort, Domain> domainsByIndex)
        {
            m_addresses = domainsByIndex.OrderBy(entry => entry.Key).Select(entry => entry.Value.Address).ToArray();
        }

        /// <summary>
        /// The addresses, in order.
        /// </summary>
        public Address[] Addresses
        {
            get { return m_addresses.ToArray(); }
        }

        /// <summary>
        /// The format the set's signals are in.
        /// </summary>
        public FormatId FormatId
        {
            get { return m_formatId; }
            set { m_formatId = value; }
        }
    }
}
