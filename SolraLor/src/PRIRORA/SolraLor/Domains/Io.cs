using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.SolraLor.Domains
{
    /// <summary>
    /// An input or output of a slot: a source or a destination of routes, made of components.
    /// </summary>
    [DataContract(Name = "Io")]
    public sealed class Io : Domain, ICarriesSignals, ISumsSignals, IHasSubDomains
    {
        [DataMember(Name = "CarriedSignals")]
        private Signals m_carriedSignals;

        [DataMember(Name = "SummingCount")]
        private uint m_summingCount;

        [DataMember(Name = "DefaultName")]
        private string m_defaultName;

        public Io(Slot slot, ushort index, IoStyle ioStyle, string name, Signals carriedSignals, uint summingCount)
            : base(slot, new Address(slot.Address.HostID, slot.Address.SubHost, slot.Address.Slot, ioStyle, index), name)
        {
            m_carriedSignals = carriedSignals;
            m_summingCount = summingCount;
            m_defaultName = name;
        }

        /// <summary>
        /// The name the I/O was built with, which a cleared name falls back to.
        /// </summary>
        public string DefaultName
        {
            get { return m_defaultName; }
        }

        /// <summary>
        /// The number of this input or output on its slot.
        /// </summary>
        public ushort Index
        {
            get { return Address.IO; }
        }

        public IoStyle IOStyle
        {
            get { return Address.IOStyle; }
        }

        public Signals CarriedSignals
        {
            get { return m_carriedSignals; }
        }

        public uint SummingCount
        {
            get { return m_summingCount; }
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
