/*
 * Builds the driver objects for a slot's digital input channels. CreateChannels goes through the
 * slot's channel pairs. For each pair it makes one domains provider, asks it for the domains of
 * each position in the pair, and builds one driver per position. Each driver fixes its mono
 * channel number when it is constructed. It keeps the ChannelName parameter in step with the
 * browsing channel it is bound to and uses the number as the name when none can be made from that
 * channel. It takes part in ownership through a local enforcer under the digital input domain.
 */
using System;
using System.Globalization;
using System.Linq;
using SolteRen.Browsing;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.SB_32_24;

namespace SB_32_24.Driver
{
    internal sealed class DigitalInputChannelDriver : AudioChannel<DigitalInputParameterId>, ITransmittedChannel, IOwnable
    {
        private Channel browsingChannel;
        private readonly ushort number;
        private readonly LocalOwnershipEnforcer<DigitalInputParameterId> ownershipEnforcer;

        private DigitalInputChannelDriver(IProvidesChannelDomains domainsProvider, ParameterRangeBuilder parameterRangeBuilder)
            : base(domainsProvider, parameterRangeBuilder)
        {
            // The number must be set before the RefreshName call below, because GenerateName falls
            // back to it. NetComponents.First() throws if there is no net component.
            number = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO, NetComponents.First());
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
            RefreshName();
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SB_32_24.Driver.DigitalInputChannelDriver");

        public static DigitalInputChannelDriver[] CreateChannels(ResourceImporter resourceImporter, Slot slot, ushort channelCount)
        {
            // Pairs are numbered from 1, and channelCount is halved with integer division. So a
            // count of 8 gives pairs 1 to 4, and an odd count leaves its last channel without a
            // driver.
            return Enumerable.Range(1, channelCount / 2)
                .SelectMany(
                    pair =>
                    {
                        // The drivers built for a pair share this one provider, and each takes the
                        // domains for its own position in the pair.
                        var pairDomains = new RensaviaAudioChannelDomainsProvider(slot, (uint)pair, RoutingAssignerArgs.IoStyle.Input,
                                                                             slotMaximumChannelsPerIoStyle: 1u);
                        return RensaviaAudioHelpers.NumbersInPair
                                              .Select(numberInPair =>
                                                      new DigitalInputChannelDriver(pairDomains.GetDomainsProvider(numberInPair),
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

        Channel ITransmittedChannel.BrowsingChannel
        {
            get
            {
                return browsingChannel;
            }
            set
            {
                browsingChannel = value;
                // The name is refreshed at once so the ChannelName parameter follows the newly
                // bound browsing channel.
                RefreshName();
            }
        }

        private StringDeviceParameter ChannelNameParameter
        {
            get { return GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.ChannelName); }
        }

        public void RefreshName()
        {
            var nameParameter = ChannelNameParameter;
            // Nothing is pushed when this channel has no ChannelName parameter.
            if (nameParameter != null)
            {
                nameParameter.ProcessNativeValue(GenerateName());
            }
        }

        private string GenerateName()
        {
            var name = DanteDeviceIO.GenerateNameFromChannel(browsingChannel);
            // For example, channel 3 with no name from its browsing channel is named "3".
            // Invariant culture keeps the digits the same in every locale.
            if (name == null)
            {
                name = Number.ToString(CultureInfo.InvariantCulture);
            }
            return name;
        }

        public override SeverityTraceSource Trace
        {
            get
            {
                return trace;
            }
        }

        public sealed override DomainId? OwnershipDomainId
        {
            get
            {
                return DomainId.DigitalInput;
            }
        }

        IOwnershipContext IOwnable.OwnershipContext
        {
            get { return ownershipEnforcer.OwnershipContext; }
        }
    }
}
