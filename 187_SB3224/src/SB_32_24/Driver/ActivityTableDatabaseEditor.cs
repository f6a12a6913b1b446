namespace SB_32_24.Driver
{
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SB_32_24;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.UtilsLib;
    using System;
    using System.Linq;

    /// <summary>This class represents an analogue output ch.</summary>
    internal sealed class AnalogueOutputChannelDriver
                        : AudioOutputChannel<AnalogueOutputParameterId>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AnalogueOutputChannelDriver"/> class.
        /// </summary>
        /// <param name="slot">The slot for this output.</param>
        /// <param name="index">Channel index.</param>
        private AnalogueOutputChannelDriver(Slot slot, int index)
            : base(new AudioChannelDomainsBuilder(
                slot,
                index,
                (ushort)1,
                PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Output))
        {
        }

        /// <summary>
        /// One trace source shared by all output channels; its name keeps the older driver name.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SB_32_24.Driver.AnalogueOutputChannelDriver");

        /// <summary>
        /// Create and return a range array of
        /// <see cref="AnalogueOutputChannelDriver"/>.
        /// </summary>
        /// <param name="slot">The slot for these outputs.</param>
        /// <param name="count">number of entries in returned array.</param>
        /// <returns>array as specified by <paramref name="count"/> of newly
        /// created <see cref="AnalogueOutputChannelDriver"/>.</returns>
        public static AnalogueOutputChannelDriver[] CreateChannels(Slot slot, ushort count)
        {
            // Checked up front because slot is only used inside the deferred Select.
            PriroraAssert.Assert(slot != null, "slot != null");
            // Indices are 1-based, so count 4 creates outputs 1 to 4; count 0 gives an empty
            // array. Outputs use the Line I/O style, unlike the Mono inputs.
            AnalogueOutputChannelDriver[] returnValue = Enumerable.Range(1, count).Select(index => new AnalogueOutputChannelDriver(slot, index)).ToArray();
            // Assertions document the contract: exactly count non-null channels.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null), "returnValue.All(!null)");

            return returnValue;
        }

        /// <summary>
        /// Gets the channel name parameter.
        /// </summary>
        /// <value>Name parameter</value>
        public override StringDeviceParameter NameParameter
        {
            get
            {
                // The assertion catches a parameter id missing from this channel's dictionary.
                StringDeviceParameter returnValue = this.GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Name);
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
                StringDeviceParameter returnValue = this.GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Label);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <inheritdoc/>
        public override SeverityTraceSource Trace => traceSource;

        protected override string ParameterNamePrefix => "SB_32_24.AnalogueOutput.";
    }
}
