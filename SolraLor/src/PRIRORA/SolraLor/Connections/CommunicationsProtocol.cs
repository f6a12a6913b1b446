using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.Connections
{
    /// <summary>
    /// A protocol connections can carry (MADI, Dante, ...): what it supports and how its
    /// connections are made and their channels allocated. Each protocol, once made, is known to
    /// the <see cref="CommunicationsProtocolRegistry"/> by its title.
    /// </summary>
    public abstract class CommunicationsProtocol
    {
        private readonly string m_title;

        protected CommunicationsProtocol(string title)
        {
            m_title = title;
            Singleton<CommunicationsProtocolRegistry>.Instance.Register(this);
        }

        public string Title
        {
            get { return m_title; }
        }

        public abstract Signals SupportedSignals { get; }

        /// <summary>
        /// Allocates the protocol's channels; none by default.
        /// </summary>
        public virtual IAllocatesChannels ChannelAllocator
        {
            get { return null; }
        }

        /// <summary>
        /// How many channels of the signal a connection carries at the sample rate; none by
        /// default.
        /// </summary>
        public virtual int GetChannelCount(int sampleRateHz, Signals signal)
        {
            return 0;
        }

        public abstract Connection BuildConnection(ConnectionID id, RedundancyRank redundancy = RedundancyRank.Main);

        public override string ToString()
        {
            return m_title;
        }
    }
}
