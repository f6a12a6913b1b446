/*
 * Builds the driver objects for a slot's digital output channels, pair by pair in the same way as
 * the input side but with the output IO style. Each driver takes its mono channel number from its
 * net IO and first net component at construction and reports it as Number. All instances share one
 * trace source. Unlike the input driver, it keeps no name parameter and no ownership enforcer.
 */
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using System;
using PRIRORA.IODevice.Control;
using PRIRORA.NetworkTypes;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
    internal sealed class DigitalOutputChannelDriver : AudioChannel<DigitalOutputParameterId>
    {
        private readonly ushort number;

        private DigitalOutputChannelDriver(IProvidesChannelDomains domainsProvider, ParameterRangeBuilder parameterRangeBuilder)
            : base(domainsProvider, parameterRangeBuilder)
        {
            // NetComponents.First() throws when the channel has no net component.
            number = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO, NetComponents.First());
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SB_32_24.Driver.DigitalOutputChannelDriver");

        public static DigitalOutputChannelDriver[] CreateChannels(ResourceImporter resourceImporter, Slot slot, ushort channelCount)
        {
            // channelCount / 2 drops any odd remainder, so a count of 6 gives pairs 1 to 3. Each
            // pair becomes one driver per entry of NumbersInPair, in pair order.
            return Enumerable.Range(1, channelCount / 2)
                .SelectMany(
                    pair =>
                    {
                        var pairDomains = new RensaviaAudioChannelDomainsProvider(slot, (uint)pair, RoutingAssignerArgs.IoStyle.Output,
                                                                             slotMaximumChannelsPerIoStyle: 1u);
                        return RensaviaAudioHelpers.NumbersInPair
                                              .Select(numberInPair =>
                                                      new DigitalOutputChannelDriver(pairDomains.GetDomainsProvider(numberInPair),
                                                                                     resourceImporter.ParameterRangeBuilder));
                    }).ToArray();
        }

        public override ushort Number
        {
            get
            {
                return number;
            }
        }

        public override SeverityTraceSource Trace
        {
            get
            {
                return trace;
            }
        }
    }
}
