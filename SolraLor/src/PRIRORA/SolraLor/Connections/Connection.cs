using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.Redundancy;

namespace PRIRORA.SolraLor.Connections
{
    /// <summary>
    /// A link between two terminals that signals of the kinds it supports can be streamed over.
    /// A virtual connection runs over the network between streaming nodes; any other is a
    /// physical link to a device.
    /// </summary>
    [DataContract(Name = "Connection")]
    public sealed class Connection : NetEntity<ConnectionID>
    {
        [DataMember(Name = "Classification")]
        private Classification m_classification;

        [DataMember(Name = "SupportedSignals")]
        private Signals m_supportedSignals;

        [DataMember(Name = "Redundancy")]
        private RedundancyRank m_redundancy;

        [DataMember(Name = "IsVirtual")]
        private bool m_isVirtual;

        public Connection(ConnectionID id, Classification classification, Signals supportedSignals,
            RedundancyRank redundancy = RedundancyRank.Main, bool isVirtual = false)
            : base(id)
        {
            m_classification = classification;
            m_supportedSignals = supportedSignals;
            m_redundancy = redundancy;
            m_isVirtual = isVirtual;
            NetStatus = NetworkStatus.Online;
        }

        /// <summary>
        /// The connection's id.
        /// </summary>
        public ConnectionID NetID
        {
            get { return Id; }
        }

        public Terminal TerminalA
        {
            get { return Id.A; }
        }

        public Terminal TerminalB
        {
            get { return Id.B; }
        }

        public Terminal FromTerminal
        {
            get { return Id.From; }
        }

        public Terminal ToTerminal
        {
            get { return Id.To; }
        }

        public SignalFlows SignalFlows
        {
            get { return Id.SignalFlows; }
        }

        public Classification Classification
        {
            get { return m_classification; }
        }

        public Signals SupportedSignals
        {
            get { return m_supportedSignals; }
        }

        public RedundancyRank Redundancy
        {
            get { return m_redundancy; }
        }

        public bool IsVirtual
        {
            get { return m_isVirtual; }
        }

        /// <summary>
        /// The connection's two terminals, A then B.
        /// </summary>
        public Terminal[] GetTerminals()
        {
            return new[] { TerminalA, TerminalB };
        }

        public override string ToString()
        {
            return m_classification + " " + Id;
        }
    }
}
