/*
 * Builds and drives the mono digital input channels of a slot, created pair by pair, and gives
 * each channel a local ownership enforcer and a label. The label is written at construction and
 * again whenever a browsing channel is assigned through ITransmittedChannel. RefreshName asks
 * DanteDeviceIO for a name derived from the browsing channel and falls back to the channel number
 * when that gives null. IOwnable reads its ownership context from the enforcer, and ownership is
 * tied to the local proxy assignment domain.
 */
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using System.ComponentModel.Composition.Hosting;
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using StringParameter = PRIRORA.IODevice.Parameter.DeviceParameter<string, string>;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.WelveZo.Ownership;
using Channel = SolteRen.Browsing.Channel;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using System.ComponentModel.Composition;
using PRIRORA.SB_32_24;

namespace SB_32_24.Driver
{
    /// <summary>
    /// Driver for one mono digital input channel. It is built in RENSAVIA pairs, and its label follows
    /// the network channel info it is given.
    /// </summary>
    internal sealed class DatabaseDictionaryBuilderType : AudioChannel<DigitalInputParameterId>,
        ITransmittedChannel, IOwnable
    {
        /// <summary>
        /// Starts null and changes only through the ITransmittedChannel setter, which also
        /// refreshes the label.
        /// </summary>
        private Channel browsingChannel;
        private readonly ushort channelNumber;
        private readonly LocalOwnershipEnforcer<DigitalInputParameterId> ownershipEnforcer;

        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("SB_32_24.Driver.DigitalInputChannelDriver", true);

        private DatabaseDictionaryBuilderType(IProvidesChannelDomains domainsProvider, ParameterRangeBuilder parameterRangeBuilder)
            : base(domainsProvider, parameterRangeBuilder)
        {
            // Fixed once from NetIO and the first net component, both available because the base
            // constructor has already run; First throws if there are no components.
            channelNumber
                = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO, NetComponents.First());
            // Created once per channel, and IOwnable.OwnershipContext reads through it, so it must
            // exist before that context is asked for.
            ownershipEnforcer = OwnershipExtensions.BuildLocalOwnershipEnforcer((DanteDeviceIO<DigitalInputParameterId>)this);
            // Naming runs after channelNumber is set because the fallback name comes from Number.
            // At this point browsingChannel is still null.
            RefreshName();
        }

        IOwnershipContext IOwnable.OwnershipContext
            => ownershipEnforcer.OwnershipContext;

        public static DatabaseDictionaryBuilderType[] BuildChannels(
            ResourceImporter resources, Slot slot, ushort channelCount)
        {
            ChannelPairBuilder pairBuilder = new ChannelPairBuilder();
            pairBuilder.resources = resources;
            pairBuilder.slot = slot;
            // Sixteen input channels give pairs 1 to 8. An odd count drops its last channel, and a
            // count of 0 or 1 returns an empty array. ToArray runs the lazy queries, so every
            // channel is constructed here.
            return (from pairNumber in Enumerable.Range(1, channelCount / 2)
                    from streamChannel in pairBuilder.BuildPair(pairNumber)
                    select streamChannel)
                .ToArray();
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
                // Every assignment rewrites the label, even one that sets the same channel again.
                RefreshName();
            }
        }

        /// <see cref="IChannel.Number"/>
        public override ushort Number => channelNumber;

        /// <summary>
        /// Looked up afresh on each access; RefreshName treats a null result as nothing to update.
        /// </summary>
        private StringDeviceParameter LabelParameter =>
            GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.AtomicLabel);

        public void RefreshName()
        {
            /*
             * Name this channel based on the channel information that we've been given from Dante. If we don't
             * have any channel information then use the channel number.
             */
            StringDeviceParameter label = LabelParameter;
            // Without a label parameter, no name is generated or applied.
            if (label != null)
            {label.ProcessNativeValue(GenerateName());
            }

        }

        private string GenerateName()
        {
            string name = DanteDeviceIO.GenerateNameFromChannel(browsingChannel);
            if (name == null)
            {
                // With channel 7 and no derived name the label becomes "7", formatted with the
                // invariant culture so the result does not depend on locale.
                name = Number.ToString(CultureInfo.InvariantCulture);
            }



            return name;
        }

        public override SeverityTraceSource Trace => traceSource;

        /// <summary>
        /// Every input channel reports the LocalProxyAssignment domain for ownership.
        /// </summary>
        public sealed override DomainId? OwnershipDomainId => DomainId.LocalProxyAssignment;

        private sealed class ChannelPairBuilder
        {
            public ResourceImporter resources;
            public Slot slot;

            public IEnumerable<DatabaseDictionaryBuilderType> BuildPair(int pairNumber)
            {
                ChannelBuilder channelBuilder = new ChannelBuilder();
                channelBuilder.pairBuilder = this;
                // One input-direction domains provider per pair, shared by every channel that pair
                // yields.
                channelBuilder.domainsProvider =
                      new RensaviaAudioChannelDomainsProvider(slot, (uint)pairNumber,
                          RoutingAssignerArgs.IoStyle.Input, 1);
                // Deferred query: channels are created only when the result is enumerated, which
                // BuildChannels does through ToArray.
                return from numberInPair in RensaviaAudioHelpers.NumbersInPair
                       select channelBuilder.BuildChannel(numberInPair);
            }

            private sealed class ChannelBuilder
            {
                public ChannelPairBuilder pairBuilder;
                public RensaviaAudioChannelDomainsProvider domainsProvider;

                public DatabaseDictionaryBuilderType BuildChannel(ushort numberInPair)
                {
                    // Each channel gets the domains provider for its position in the pair and the
                    // parameter range builder from the shared resources.
                    return new DatabaseDictionaryBuilderType(domainsProvider.GetDomainsProvider(numberInPair),
                        pairBuilder.resources.ParameterRangeBuilder);
                }
            }
        }
    }
}
