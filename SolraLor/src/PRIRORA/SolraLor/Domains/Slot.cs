using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.SolraLor.Domains
{
    /// <summary>
    /// A device (a card, a unit, a logical device) within a sub-host, holding its I/Os.
    /// </summary>
    [DataContract(Name = "Slot")]
    public sealed class Slot : Domain, IHasSubDomains
    {
        public Slot(SubHost subHost, ushort index, string name, Arrangement arrangement = Arrangement.Unspecified)
            : base(subHost, new Address(subHost.Address.HostID, subHost.Address.SubHost, index), name)
        {
            Arrangement = arrangement;
        }

        /// <summary>
        /// How the domains under this slot are arranged.
        /// </summary>
        public Arrangement ArrangementOfSubDomains
        {
            get { return Arrangement; }
            set { Arrangement = value; }
        }

        /// <summary>
        /// The domain directly under this slot at the given address, or null.
        /// </summary>
        public Domain Get(Address address)
        {
            foreach (Domain subDomain in SubDomains)
            {
                if (subDomain.Address == address)
                    return subDomain;
            }
            return null;
        }
    }
}
