using System.Linq;
using System.Runtime.Serialization;

namespace PRIRORA.SolraLor.Domains
{
    /// <summary>
    /// A part of a host that holds slots, numbered within the host.
    /// </summary>
    [DataContract(Name = "SubHost")]
    public sealed class SubHost : Domain, IHasSubDomains
    {
        public SubHost(Host host, ushort index, string name)
            : base(host, new Address(host.Address.HostID, index), name)
        {
        }

        /// <summary>
        /// This sub host or the domain under it at the address, or null.
        /// </summary>
        public Domain Get(Address address)
        {
            return SelfAndDescendants().FirstOrDefault(domain => domain.Address == address);
        }

        /// <summary>
        /// How the domains under this one are arranged.
        /// </summary>
        public PRIRORA.NetworkTypes.IODevice.Arrangement ArrangementOfSubDomains
        {
            get { return Arrangement; }
        }
    }
}
