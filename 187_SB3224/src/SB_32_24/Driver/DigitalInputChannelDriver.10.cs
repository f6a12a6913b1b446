using System;
using System.Globalization;
using System.Linq;

using SolteRen.Browsing;

using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace SB_32_24.Driver
{
    /// <summary>
    /// Defines a driver for a digital input channel.
    /// </summary>
    internal sealed class DigitalInputChannelDriver :
        AudioChannel<DigitalInputParameterId>, ITransmittedChannel, IOwnable
    {
        /// <summary>
        /// Severity trace source for digital input channel driver instances.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(
            "SB_32_24.Driver.DigitalInputChannelDriver");

        /// <summary>
        /// Channel provided for browsing. This is updated by the browser as Dante network changes
        /// are discovered.
        /// </summary>
        private Channel browsingChannel;

        /// <summary>
        /// The unique mono channel number of this driver.
        /// </summary>
        private readonly ushort monoChannelNumber;

        /// <summary>
        /// The local ownership enforcement strategy for this class.
        /// </summary>
        private readonly LocalOwnershipEnforcer<DigitalInputParameterId> ownershipEnforcer;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="domainsProvider">The provider of the channel domains.</param>
        /// <param name="parameterRangeBuilder">The parameter builder to be used.</param>
        private DigitalInputChannelDriver(
            IProvidesChannelDomains domainsProvider, ParameterRangeBuilder parameterRangeBuilder)
            : base(domainsProvider, parameterRangeBuilder)
        {
            // Reads the first net component, so the domains provider must supply at least one.
            this.monoChannelNumber = RensaviaAudioHelpers.GetMonoChannelNumber(
                this.NetIO, this.NetComponents.First());
            // Built before RefreshName so ownership is in place when the name is first written.
            this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
            this.RefreshName();
        }

        /// <summary>
        /// The context that determines which domains this object must acquire ownership in in order to
        /// use the device.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext
        {
            get { return ((LocalOwnershipEnforcer)this.ownershipEnforcer).OwnershipContext; }
        }

        /// <summary>
        /// Returns an array containing an input driver for each RENSAVIA input channel on the device.
        /// </summary>
        /// <param name="builderProvider">A provider for parameter builders.</param>
        /// <param name="slot">The ID of the device slot.</param>
        /// <param name="channelCount">The number of RENSAVIA channels to provide drivers for.</param>
        /// <returns>An RENSAVIA input driver for each channel.</returns>
        public static DigitalInputChannelDriver[] BuildChannels(
            ResourceImporter builderProvider, Slot slot, ushort channelCount)
        {
            // Channels are built in pairs, so an odd count drops the last channel; a count of 5
            // gives 2 pairs and 4 drivers.
            return Enumerable.Range(1, channelCount / 2)
                .SelectMany(pairNumber =>
                {
                    // One provider per pair, shared by both drivers of that pair.
                    RensaviaAudioChannelDomainsProvider pairProvider = new RensaviaAudioChannelDomainsProvider(
                        slot, (uint)pairNumber, IoStyle.Input, 1);
                    return RensaviaAudioHelpers.NumbersInPair.Select(
                        numberInPair => new DigitalInputChannelDriver(
                            pairProvider.GetDomainsProvider(numberInPair),
                            builderProvider.ParameterRangeBuilder));
                })
                .ToArray();
        }

        /// <summary>
        /// Stores the browsing channel that this channel driver corresponds to (this connection
        /// may not remain accurate if Dante network characteristics change due to Tx/Rx channel
        /// renames and different interplay).
        /// </summary>
        Channel ITransmittedChannel.BrowsingChannel
        {
            get
            {
                return this.browsingChannel;
            }
            set
            {
                this.browsingChannel = value;
                this.RefreshName();
            }
        }

        /// <summary>
        /// Gets the channel number.
        /// </summary>
        /// <remarks>
        /// RENSAVIA audio parameter builders generate two channel drivers per instance: one for each
        /// channel in the pair. This property is overridden to expose a
        /// single unique channel number for the channel driver.</remarks>
        public override ushort Number
        {
            get
            {
                // Fixed at construction, so it also serves as the fallback name from the start.
                return this.monoChannelNumber;
            }
        }

        /// <summary>
        /// Gets the name of the channel.
        /// </summary>
        private StringDeviceParameter ChannelNameParameter
        {
            get { return this.GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.ChannelName); }
        }

        /// <summary>
        /// This method triggers a refresh of the channel name.
        /// </summary>
        public void RefreshName()
        {
            StringDeviceParameter channelNameParameter = this.ChannelNameParameter;
            if (channelNameParameter != null)
            {
                channelNameParameter.ProcessNativeValue(this.GenerateName());
            }
        }

        /// <summary>
        /// This method generates the name of the channel.
        /// </summary>
        /// <returns>The name of the channel derived from the router.</returns>
        private string GenerateName()
        {
            // This is done to handle the fact that the name can be null in cases where
            // no channel is connected. We default back to the numerical representation.
            return DanteDeviceIO.GenerateNameFromChannel(this.browsingChannel)
                ?? this.Number.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the severity trace source for this class.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get { return traceSource; }
        }

        /// <summary>
        /// Gets the domain ID for this driver.
        /// </summary>
        public sealed override DomainId? OwnershipDomainId
        {
            // Uses the RENSAVIA metering domain rather than the analogue IO domain used by the analogue
            // inputs; sealed so it cannot be overridden.
            get { return DomainId.RensaviaMetering; }
        }
    }
}
