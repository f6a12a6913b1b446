namespace SB_32_24.Driver
{
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SB_32_24;
    using PRIRORA.Severity;
    using PRIRORA.TalbeVik.IO;
using RensaviaAudioHelpers = PRIRORA.TalbeVik.IO.RensaviaAudioHelpers;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Ownership;
    using PRIRORA.UtilsLib;
    using System;
    using System.Linq;

    /// <summary>
    /// This class represents the digital input channels.
    /// </summary>
    internal sealed class DigitalInputChannelDriver : AudioInputChannel<DigitalInputParameterId>, ITransmittedChannel, IOwnable
    {
        /// <summary>
        /// Cached once because the mono number depends on the pair and the position within it,
        /// which do not change.
        /// </summary>
        private readonly ushort channelNumber;
        /// <summary>
        /// Disposed nowhere in this class.
        /// </summary>
        private readonly LocalOwnershipEnforcer<DigitalInputParameterId> ownershipEnforcer;
        /// <summary>
        /// Initializes a new instance of the <see cref="DigitalInputChannelDriver"/> class.
        /// </summary>
        /// <param name="domainsProvider">The domain provider.</param>
        private DigitalInputChannelDriver(IProvidesChannelDomains domainsProvider)
            : base(domainsProvider)
        {
            // Derived from the pair index and the first component's index; it overrides Number
            // below.
            this.channelNumber = RensaviaAudioHelpers.GetMonoChannelNumber(this.NetIO.Index, this.NetComponents.First().Index);
            // Built before RefreshName so ownership is in place before the name is published.
            this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer();

            this.RefreshName();
        }

        /// <summary>
        /// Static and shared by all digital inputs; its name keeps the older driver name.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SB_32_24.Driver.DigitalInputChannelDriver");

        /// <inheritdoc/>
        IOwnershipContext IOwnable.OwnershipContext => this.ownershipEnforcer.OwnershipContext;

        /// <summary>
        /// Create and return a range array of <see cref="DigitalInputChannelDriver" />
        /// (limited to the size specified in the device object.)
        /// </summary>
        /// <param name="slot">The slot for these channels.</param>
        /// <param name="count">number of entries in returned array.</param>
        /// <returns>array as specified by <paramref name="count" /> of newly
        /// created
        ///          <see cref="DigitalInputChannelDriver" />.
        /// </returns>
        public static DigitalInputChannelDriver[] CreateChannels(Slot slot, ushort count)
        {
            // Checked before the lazy pipeline dereferences slot.
            PriroraAssert.Assert(slot != null, "slot != null");
            // Channels come in pairs: count / 2 providers each yield NumbersInPair channels, so
            // count 8 gives pairs 1 to 4. An odd count drops its last channel, and the length
            // assertion then fails.
            DigitalInputChannelDriver[] returnValue = Enumerable.Range(1, count / 2)
                                            .SelectMany(
                                             pair =>
                                             {
                                                 // One provider is shared by both channels of a pair,
                                                 // so the two channels get domains from the same pair
                                                 // index.
                                                 RensaviaAudioChannelDomainsProvider provider = new RensaviaAudioChannelDomainsProvider(slot, (uint)pair, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Input, 1u);
                                                 return RensaviaAudioHelpers.NumbersInPair.Select(number => new DigitalInputChannelDriver(provider.GetDomainsProvider(number)));
                                             })
                                            .ToArray();
            // Holds only if count is even and NumbersInPair has two entries.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null), "returnValue.All(!null)");

            return returnValue;
        }

        /// <inheritdoc/>
        public override ushort Number => this.channelNumber;

        /// <summary>
        /// Gets the channel name parameter.
        /// </summary>
        /// <value>Name parameter</value>
        public override StringDeviceParameter NameParameter
        {
            get
            {
                StringDeviceParameter returnValue = this.GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.Name);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Gets the channel label parameter.
        /// </summary>
        /// <value>Label parameter</value>
        public override StringDeviceParameter LabelParameter
        {
            get
            {
                StringDeviceParameter returnValue = this.GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.Label);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <inheritdoc/>
        public override SeverityTraceSource Trace => traceSource;

        /// <inheritdoc/>
        public override PRIRORA.WelveZo.Ownership.DomainId? OwnershipDomainId => PRIRORA.WelveZo.Ownership.DomainId.DigitalInputChannel;

        protected override string ParameterNamePrefix => "SB_32_24.DigitalInput.";
    }
}
