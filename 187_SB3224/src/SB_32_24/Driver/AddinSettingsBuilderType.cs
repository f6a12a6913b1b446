/*
 * Builds the mono digital output channel drivers for a slot, pair by pair, and gives each one a
 * fixed channel number and a shared trace source. BuildChannels hands the resources and slot to
 * one pair builder. That builder makes an output-direction domains provider for each pair and a
 * channel for each number in the pair, and the results are flattened into one array.
 */
using PRIRORA.TempestDante.IODevice;
using PRIRORA.Severity;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.NetworkTypes;

namespace SB_32_24.Driver
{
    /// <summary>
    /// Driver for one mono digital output channel, built in RENSAVIA pairs. Unlike the input driver, it
    /// has no ownership and no naming.
    /// </summary>
    internal sealed class AddinSettingsBuilderType : AudioChannel<DigitalOutputParameterId>
    {
        private readonly ushort channelNumber;

        private AddinSettingsBuilderType(IProvidesChannelDomains domainsProvider, ParameterRangeBuilder parameterRangeBuilder)
            : base(domainsProvider, parameterRangeBuilder)
        {
            // Set once, after the base constructor has run, from NetIO and the first net
            // component; First throws if the component sequence is empty.
            channelNumber
                = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO, NetComponents.First());
        }

        /// <summary>
        /// Static, so every output channel returns this same instance from Trace.
        /// </summary>
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("SB_32_24.Driver.DigitalOutputChannelDriver", true);

        public static AddinSettingsBuilderType[] BuildChannels(
            ResourceImporter resources, Slot slot, ushort channelCount)
        {
            ChannelPairBuilder pairBuilder = new ChannelPairBuilder();
            pairBuilder.resources = resources;
            pairBuilder.slot = slot;
            // A channel count of 32 asks for pairs 1 to 16. An odd count loses its last channel,
            // and a count below 2 gives an empty array. ToArray forces every lazily built channel
            // to be constructed here.
            return (from pairNumber in Enumerable.Range(1, channelCount / 2)
                    from streamChannel in pairBuilder.BuildPair(pairNumber)
                    select streamChannel)
                .ToArray();
        }

        /// <see cref="IChannel.Number"/>
        public override ushort Number => channelNumber;

        public override SeverityTraceSource Trace => traceSource;

        private sealed class ChannelPairBuilder
        {
            public ResourceImporter resources;
            public Slot slot;

            public IEnumerable<AddinSettingsBuilderType> BuildPair(int pairNumber)
            {
                ChannelBuilder channelBuilder = new ChannelBuilder();
                channelBuilder.pairBuilder = this;
                channelBuilder.domainsProvider =
                      new RensaviaAudioChannelDomainsProvider(slot, (uint)pairNumber,
                          RoutingAssignerArgs.IoStyle.Output, 1);
                // Deferred query: the channels of a pair are constructed only when BuildChannels
                // enumerates it.
                return from numberInPair in RensaviaAudioHelpers.NumbersInPair
                       select channelBuilder.BuildChannel(numberInPair);
            }

            private sealed class ChannelBuilder
            {
                public ChannelPairBuilder pairBuilder;
                public RensaviaAudioChannelDomainsProvider domainsProvider;

                public AddinSettingsBuilderType BuildChannel(ushort numberInPair)
                {
                    return new AddinSettingsBuilderType(domainsProvider.GetDomainsProvider(numberInPair),
                        pairBuilder.resources.ParameterRangeBuilder);
                }
            }
        }
    }

}
