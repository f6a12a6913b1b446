using System.Runtime.Serialization;

namespace PRIRORA.SolraLor.Domains
{
    /// <summary>
    /// One channel of an I/O: the unit routes are made between.
    /// </summary>
    [DataContract(Name = "Component")]
    public sealed class Component : Domain, ICarriesSignals, ISumsSignals
    {
        [DataMember(Name = "CarriedSignals")]
        private Signals m_carriedSignals;

        [DataMember(Name = "SummingCount")]
        private uint m_summingCount;

        public Component(Io io, ushort index, string name, Signals carriedSignals, uint summingCount)
            : base(io, new Address(io.Address.HostID, io.Address.SubHost, io.Address.Slot, io.Address.IOStyle, io.Address.IO, index), name)
        {
            m_carriedSignals = carriedSignals;
            m_summingCount = summingCount;
        }

        /// <summary>
        /// The number of this component on its input or output.
        /// </summary>
        public ushort Index
        {
            get { return Address.Component; }
        }

        public Signals CarriedSignals
        {
            get { return m_carriedSignals; }
        }

        public uint SummingCount
        {
            get { return m_summingCount; }
        }
    }
}
