namespace PRIRORA.DanteStageBox.Driver
{
    using System.Linq;

    using PRIRORA.DanteStageBox;
    using PRIRORA.DanteStageBox.Driver.Construction;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Parameters;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// The analogue output channel driver.
    /// </summary>
    internal sealed class MenuSerializerDatabaseEditor : AudioOutputChannel<AnalogueOutputParameterId>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MenuSerializerDatabaseEditor"/> class.
        /// </summary>
        /// <param name="slot">
        /// The slot.
        /// </param>
        /// <param name="channelNumber">
        /// The channel number.
        /// </param>
        private MenuSerializerDatabaseEditor(Slot slot, int channelNumber)
            : base(new AudioChannelDomainsBuilder(slot, channelNumber, 1, IoStyle.FixedOutput))
        {
        }

        /// <summary>
        /// The trace.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteStageBox.Driver.OutputChannelDriver");

        /// <summary>
        /// Build output channel drivers from the specified arguments.
        /// </summary>
        /// <param name="slot">
        /// The slot.
        /// </param>
        /// <param name="count">
        /// The number of channels to add to collection.
        /// </param>
        /// <returns>
        /// An array containing the driver instances.
        /// </returns>
        public static MenuSerializerDatabaseEditor[] NavigateFunctionAndExtractControl(Slot slot, ushort count)
        {
            // The builder captures the slot so that Build can be passed straight to Select as a
            // method group taking only the channel number.
            var builder = new ChannelBuilder();
            builder.slot = slot;
            PriroraAssert.Assert(builder.slot != null, "slot != null");

            // Channel numbers are 1-based, so a count of 4 yields channels 1, 2, 3 and 4; a count
            // of zero yields an empty array.
            var returnValue = Enumerable.Range(1, count).Select(builder.Build).ToArray();
            // These asserts restate what Range and Select already guarantee and only check that
            // Build returned one non-null driver per number.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, c => c != null), "PriroraAssert.ForAll(returnValue, c => c != null)");

            return returnValue;
        }

        /// <summary>
        /// Gets the name parameter.
        /// </summary>
        public override StringDeviceParameter NameParameter
        {
            get
            {
                // The parameter is looked up by id on every read rather than cached, so the assert
                // fires on each access if the id was never registered.
                var result = this.GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Name);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        /// <summary>
        /// Gets the label parameter.
        /// </summary>
        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var result = this.GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Label);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        /// <summary>
        /// Gets trace.
        /// </summary>
        public override SeverityTraceSource Trace => trace;

        /// <summary>
        /// The channel builder.
        /// </summary>
        private sealed class ChannelBuilder
        {
            /// <summary>
            /// The slot.
            /// </summary>
            public Slot slot;

            public ChannelBuilder()
            {
            }

            /// <summary>
            /// Build output channel driver from the specified arguments.
            /// </summary>
            /// <param name="channelNumber">
            /// The number building.
            /// </param>
            /// <returns>
            /// The driver instance.
            /// </returns>
            internal MenuSerializerDatabaseEditor Build(int channelNumber)
            {
                // Every channel from one builder shares the same slot; only the channel number
                // differs.
                return new MenuSerializerDatabaseEditor(this.slot, channelNumber);
            }
        }
    }
}
