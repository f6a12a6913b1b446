namespace PRIRORA.DanteStageBox.Driver
{
    using PRIRORA.DanteStageBox;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.Control;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.UtilsLib;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    /// <summary>
    /// Class AnalogueOutputChannel.
    /// </summary>
    internal sealed class AspectListConditionSet : AudioOutputChannel<AnalogueOutputParameterId>
    {
        /// <summary>
        /// The trace.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "Not used for a reason")]
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteStageBox.Driver.OutputChannelDriver");

        /// <summary>
        /// Initializes a new instance of the <see cref="AspectListConditionSet"/> class.
        /// </summary>
        /// <param name="slot">The slot.</param>
        /// <param name="channel">The channel.</param>
        private AspectListConditionSet(Slot slot, int channel) :
            base(new AudioChannelDomainsBuilder(slot, channel, 1, IoStyle.AnalogueBalanced))
        { 
        }

        /// <summary>
        /// Creates the analogue output channels.
        /// </summary>
        /// <param name="slot">The slot.</param>
        /// <param name="count">The number of channels.</param>
        /// <returns>The created channels.</returns>
        public static AspectListConditionSet[] RebuildDeviceAndPublishAssistant(Slot slot, ushort count)
        {
            // The factory holds the slot, so the method group handed to Select can build channels
            // from the channel number alone.
            var factory = new AnalogueOutputFactory();
            factory.slot = slot;
            PriroraAssert.Assert(factory.slot != null, "slot != null");
            // Channel numbers are one-based, so a count of 4 gives channels 1, 2, 3 and 4; a count
            // of 0 gives an empty array.
            AspectListConditionSet[] returnValue = Enumerable.Range(1, count).Select(factory.Create).ToArray();
            // Checks that Select made exactly one channel per number and that the factory never
            // returned null.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, c => c != null), "PriroraAssert.ForAll(returnValue, c => c != null)");
            return returnValue;
        }

        /// <summary>
        /// Gets the name parameter.
        /// </summary>
        /// <value>The name parameter.</value>
        public override StringDeviceParameter NameParameter
        {
            get
            {
                // Asserts instead of returning null, so a missing port name parameter is caught
                // here and not later by the caller.
                StringDeviceParameter returnValue = this.GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.PortName);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Gets the label parameter.
        /// </summary>
        /// <value>The label parameter.</value>
        public override StringDeviceParameter LabelParameter
        {
            get
            {
                // Same rule as the name: a missing label parameter fails the assertion here.
                StringDeviceParameter returnValue = this.GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Label);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Gets the trace.
        /// </summary>
        /// <value>The trace.</value>
        public override SeverityTraceSource Trace
        {
            get
            {
                return trace;
            }
        }

        /// <summary>
        /// Class AnalogueOutputFactory.
        /// </summary>
        private sealed class AnalogueOutputFactory
        {
            /// <summary>
            /// The slot.
            /// </summary>
            public Slot slot;

            /// <summary>
            /// Initializes a new instance of the <see cref="AnalogueOutputFactory" /> class.
            /// </summary>
            public AnalogueOutputFactory()
            { 
            }

            /// <summary>
            /// Creates the channel.
            /// </summary>
            /// <param name="channel">The channel.</param>
            /// <returns>The created channel.</returns>
            internal AspectListConditionSet Create(int channel)
            {
                return new AspectListConditionSet(this.slot, channel);
            }
        }
    }
}
