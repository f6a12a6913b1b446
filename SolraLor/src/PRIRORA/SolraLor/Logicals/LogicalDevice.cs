using System.Linq;
using System.Runtime.Serialization;

namespace PRIRORA.SolraLor.Logicals
{
    /// <summary>
    /// What a logical device is made of: a name and, for each of its I/Os, the domains that I/O
    /// stands for. The owner is the host the device is made on (the local host when unset).
    /// </summary>
    [DataContract(Name = "LogicalDevice")]
    public sealed class LogicalDevice
    {
        [DataMember(Name = "Name")]
        private string m_name;

        [DataMember(Name = "AddressSets")]
        private OrderedAddressSet[] m_addressSets;

        [DataMember(Name = "Owner")]
        private HostID m_owner;

        public LogicalDevice(string name, OrderedAddressSet[] addressSets, HostID owner)
        {
            m_name = name;
            m_addressSets = addressSets;
            m_owner = owner;
        }

        public string Name
        {
            get { return m_name; }
        }

        public OrderedAddressSet[] AddressSets
        {
            get { return m_addressSets.ToArray(); }
        }

        public HostID Owner
        {
            get { return m_owner; }
        }
    }
}
