/*
 * Singleton MADI protocol, reached through Instance because the constructor is private. It reports
 * support for all signals and shares one MadiChannelAllocator. It gives per-signal channel counts,
 * which the allocator uses to size its slot range. It also builds connections that start in the
 * ConnectionDown state.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.BulkIO
{
    /// <summary>
    /// Subclassing of the base CommunicationsProtocol class for I/O that uses MADI (RENSAVIA10).
    /// </summary>
    public class MadiCommunicationsProtocol : CommunicationsProtocol
    {
        public const string Title = "MADI";
        private MadiCommunicationsProtocol()
            : base(Title)
        {
        }
        static readonly PRIRORA.SolraLor.Connections.Classification connectionClassification = new PRIRORA.SolraLor.Connections.Classification(Title);
        static readonly IAllocatesChannels channelAllocator = new MadiChannelAllocator();
        /// <summary>
        /// Declared after the classification and allocator fields, so static initialization in
        /// textual order sets them before this instance exists.
        /// </summary>
        public static readonly MadiCommunicationsProtocol Instance = new MadiCommunicationsProtocol();
        public override Signals SupportedSignals
        {
            get
            {
                return Signals.All;
            }
        }
        public override IAllocatesChannels ChannelAllocator
        {
            get { return MadiCommunicationsProtocol.channelAllocator; }
        }

        /// <summary>
        /// Audio at 48 kHz or below gives 56 channels and at 96 kHz or below gives 28. Above that,
        /// for example 192000 Hz, it gives 0. Metering gives 32, and both UMC signals give 16. Any
        /// other signal gives 0. The sample rate is ignored for every non-audio signal.
        /// </summary>
        public int GetChannelCount(int sampleRateHz, Signals signal)
        {
            switch(signal)
            {
                case Signals.Metering:
                    return 32;
                case Signals.Audio:
                    if(sampleRateHz <= 48000)
                    {
                        return 56;
                    }
                    else if(sampleRateHz <= 96000)
                    {
                        return 28;
                    }
                    else
                    {
                        return 0;
                    }
                case Signals.UMCMaster:
                    return 16;
                case Signals.UMCBackup:
                    return 16;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Every connection is created with all signals and the MADI classification. It is marked
        /// ConnectionDown until its status is changed elsewhere. Redundancy defaults to Primary.
        /// </summary>
        public override Connection BuildConnection(ConnectionID id, RedundancyRank redundancy = RedundancyRank.Primary)
        {
            var connection = new Connection(id, connectionClassification, this.SupportedSignals, redundancy);
            ((NetEntity<ConnectionID>)connection).NetStatus = NetworkStatus.ConnectionDown;
            return connection;
        }
    }
}
