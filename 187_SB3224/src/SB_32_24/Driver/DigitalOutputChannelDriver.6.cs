namespace SB_32_24.Driver
{
    using System;
    using System.Linq;
    using PRIRORA.Severity;
    using PRIRORA.TalbeVik.IO;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.UtilsLib;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.SB_32_24;

    /// <summary>
    /// Driver model for Digital Output Channels.
    /// </summary>
    internal sealed class DigitalOutputChannelDriver : AudioOutputChannel<DigitalOutputParameterId>
    {
        /// <summary>
        /// The number for this Channel.
        /// </summary>
        private readonly ushort number;

        /// <summary>
        /// Initializes a new instance of the <see cref="DigitalOutputChannelDriver"/> class.
        /// </summary>
        /// <param name="domainsProvider">
        /// A provider of NetIO/N port number derivations/values.
        /// </param>
        private DigitalOutputChannelDriver(IProvidesChannelDomains domainsProvider)
            : base(domainsProvider)
        {
            // The channel number comes from the NetIO index and the first NetComponent index, so
            // it is fixed at construction and never changes.
            this.number = RensaviaAudioHelpers.GetMonoChannelNumber(this.NetIO.Index, this.NetComponents.First().Index);
        }

        /// <summary>
        /// Traceable source for this class type.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource("SB_32_24.Driver.DigitalOutputChannelDriver");

        /// <summary>
        /// Rebuilds device and publishes.
        /// </summary>
        /// <param name="slot">
        /// The Dante Device Slot.
        /// </param>
        /// <param name="count">
        /// The number of Digital Output Channels to add.
        /// </param>
        /// <returns>
        /// An array of Digital Output Channel Drivers.
        /// </returns>
        public static DigitalOutputChannelDriver[] RebuildDeviceAndPublish(Slot slot, ushort count)
        {
            // The slot is required for every domains provider built below.
            PriroraAssert.Assert(slot != null, "slot != null");

            // Create all digial output channels that we'll need
            DigitalOutputChannelDriver[] returnValue = Enumerable.Range(1, count / 2)
                .SelectMany(x =>
                {
                    // Each subdevice index x runs from 1 to count / 2, so an odd count drops its
                    // last channel and fails the length check below.
                    var rensavia67DomainsProvider = new RensaviaAudioChannelDomainsProvider(slot, (uint)x, IoStyle.Rensavia67, 1);
                    // One shared provider yields both channels of the pair, so the two drivers
                    // differ only in the pair member n.
                    return RensaviaAudioHelpers.NumbersInPair.Select(n => new DigitalOutputChannelDriver(rensavia67DomainsProvider.GetDomainsProvider(n)));
                })
                .ToArray();

            // Holds only when count is even, because channels are built two per subdevice.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            // Checks that no driver in the array is null before it is returned.
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, x => x != null), "returnValue.All(!null)");

            return returnValue;
        }

        /// <summary>
        /// Gets the Number for this AudioChannel.
        /// </summary>
        public override ushort Number
        {
            get { return this.number; }
        }

        /// <summary>
        /// Gets the Name Parameter for this Digital Output Channel.
        /// </summary>
        public override StringDeviceParameter NameParameter
        {
            get
            {
                // The parameter is looked up by id on each get and is not cached, so callers
                // always see the base class's current instance.
                var returnValue = this.GetDeviceParameter<StringDeviceParameter>(DigitalOutputParameterId.ChannelName);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Gets the Label for this Digitial Output Channel.
        /// </summary>
        public override StringDeviceParameter LabelParameter
        {
            get
            {
                // Same lookup as the name parameter, but keyed by the label id.
                var returnValue = this.GetDeviceParameter<StringDeviceParameter>(DigitalOutputParameterId.Label);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Gets the Source for this class type.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            // All instances share one static trace source.
            get { return TraceSource; }
        }
    }
}
