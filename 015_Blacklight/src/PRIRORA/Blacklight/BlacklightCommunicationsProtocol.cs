/*
 * Singleton TDM protocol, titled with the string Blacklight, that builds Blacklight connections
 * and reports channel capacity per signal type. Every connection shares one static Classification
 * and starts Offline. GetChannelCount caps audio by sample rate and product family and leaves
 * control, metering and data unbounded.
 */
using System;
using System.Net.NetworkInformation;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using Options;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.NetworkTypes.Redundancy;

namespace PRIRORA.Blacklight
{
    /// <summary>
    /// Manufactures Blacklight connections.
    /// </summary>
    public sealed class BlacklightCommunicationsProtocol : TdmCommunicationsProtocol
    {
        public const String Title = nameof(Blacklight);

        /// <summary>
        /// Builds Blacklight communications protocol instance.
        /// </summary>
        public BlacklightCommunicationsProtocol()
            : base(Title)
        {
        }

        /// <summary>
        /// Creates the shared instance on first access to Instance.
        /// </summary>
        static readonly Lazy< BlacklightCommunicationsProtocol > Lazy =
            new Lazy< BlacklightCommunicationsProtocol >();

        static readonly Classification Classification = new Classification(Title);

        public static BlacklightCommunicationsProtocol Instance
        {
            get { return Lazy.Value; }
        }

        public override Connection BuildConnection(
            ConnectionID id, RedundancyRank redundancy = RedundancyRank.Main)
        {
            // Every connection is built with the rank argument passed in (Main by default).
            var retVal = new Connection(
                id,
                Classification,
                SupportedSignals,
                redundancy,
                false);

            // New connections start as Offline until the network reports otherwise.
            retVal.NetStatus = NetworkStatus.Offline;

            return retVal;
        }

        /// <summary>
        /// Example: audio at or below the 48 kHz rate gives 256 in the live family and 512
        /// otherwise. Audio up to 96000 gives 256, and anything higher, such as 192000, gives 0.
        /// Signals not listed also give 0.
        /// </summary>
        public override Int32 GetChannelCount(Int32 sampleRateHz, Signals signal)
        {
            switch (signal)
            {
                case Signals.Audio:

                    if (sampleRateHz <= SampleRateHelper.Rate(SampleRate.Rate48000))
                    {
                        return Options.Options.IsLiveFamily ? 256 : 512;
                    }

                    if (sampleRateHz <= 96000)
                    {
                        return 256;
                    }

                    return 0;

                case Signals.Control:
                case Signals.Metering:
                case Signals.Data:

                    // Returns Int32.MaxValue, so these signals have no practical channel limit.
                    return Int32.MaxValue;

                default:

                    return 0;
            }
        }
    }
}
