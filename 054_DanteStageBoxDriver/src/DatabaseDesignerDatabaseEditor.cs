namespace PRIRORA.DanteStageBox.Driver
{
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.DanteStageBox;
    using PRIRORA.DanteStageBox.Driver.Construction;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// The compensated input channel driver.
    /// </summary>
    internal sealed class DatabaseDesignerDatabaseEditor : TemplateProviderDatabaseEditor<CompensatedAudioInputChannelParameterId>, ResourceEditorDatabaseEditor
    {
        /// <summary>
        /// The gain adjustment handler.
        /// </summary>
        private readonly GainAdjustmentHandler gainAdjustmentHandler;

        /// <summary>
        /// The compensated channels offset.
        /// </summary>
        private uint compensatedChannelsOffset;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseDesignerDatabaseEditor"/> class. 
        /// The compensated input channel driver.
        /// </summary>
        /// <param name="slot">
        /// Parent host where this device belongs.
        /// </param>
        /// <param name="channelNumber">
        /// The 1-based internal device number for this device instance.
        /// </param>
        private DatabaseDesignerDatabaseEditor(Slot slot, int channelNumber)
            : base(slot, channelNumber, true)
        {
            // Both the raw analog gain and the compensated analog gain are handed to one handler,
            // so range changes from MicGain.ConfigureMicGainRange apply to the two parameters
            // together.
            this.gainAdjustmentHandler = new GainAdjustmentHandler(new List<DecibelValueDeviceParameter> { this.BatchBuildFunctionAndExtractControl, this.CompensatedAnalogGain }, MicGain.ConfigureMicGainRange);
            // The handler is wired to this channel's mic gain enable and auto pad switches with a
            // fixed -20 modifier; this needs the device parameters already registered by the base
            // constructor.
            this.gainAdjustmentHandler.ConfigureChannelGainRangeModifiers(this.MicGainEnable, -20f, this.AutoPadEnableParameter);

            // The name is refreshed last, once the gain handling is in place.
            this.RefreshName();
        }

        /// <summary>
        /// The trace.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteStageBox.Driver.CompensatedInputChannelDriver");

        /// <summary>
        /// Build compensated input channel drivers from the specified arguments.
        /// </summary>
        /// <param name="slot">
        /// The slot.
        /// </param>
        /// <param name="count">
        /// The number of channels to add to collection.
        /// </param>
        /// <param name="danteChannelRanges">
        /// The device channel range.
        /// </param>
        /// <returns>
        /// An array containing the driver instances.
        /// </returns>
        public static DatabaseDesignerDatabaseEditor[] NavigateFunctionAndExtractControl(Slot slot, ushort count, DanteChannelRanges danteChannelRanges)
        {
            var builder = new ChannelBuilder();
            builder.slot = slot;
            PriroraAssert.Assert(builder.slot != null, "slot != null");
            PriroraAssert.Assert(danteChannelRanges != null, "danteChannelRange != null");
            // One starting offset from the TX channel range is shared by every channel built in
            // this call, not advanced per channel.
            builder.startingOffset = danteChannelRanges.TxChannels.StartingOffset;

            // Channel numbers run from 1 to count, so a count of 8 yields channels 1 to 8, each
            // carrying the same offset.
            var returnValue = Enumerable.Range(1, count).Select(builder.Build).ToArray();
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, c => c != null), "One or more result entries are null.");

            return returnValue;
        }

        /// <summary>
        /// Gets the analog gain.
        /// </summary>
        public GainDeviceParameter BatchBuildFunctionAndExtractControl
        {
            get
            {
                var result = this.GetDeviceParameter<GainDeviceParameter>(CompensatedAudioInputChannelParameterId.AnalogGain);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        /// <summary>
        /// Gets the compensated analog gain.
        /// </summary>
        private CompensatedGainDeviceParameter CompensatedAnalogGain
        {
            get
            {
                // The getter asserts a non-null parameter, so the gain handler set up in the
                // constructor relies on this id being registered for every channel.
                var result = this.GetDeviceParameter<CompensatedGainDeviceParameter>(CompensatedAudioInputChannelParameterId.CompensatedAnalogGain);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        /// <summary>
        /// Gets the gain adjustments.
        /// </summary>
        IEnumerable<GainAdjustmentHandler> ResourceEditorDatabaseEditor.DetachCommandAndExtractControl
        {
            // One handler per channel is yielded, so the registration loop configures exactly one
            // gain adjustment for each compensated input.
            get { yield return this.gainAdjustmentHandler; }
        }

        /// <summary>
        /// Sets the auto pad enable.
        /// </summary>
        /// <param name="autoPadEnable">
        /// The value to be set.
        /// </param>
        void ResourceEditorDatabaseEditor.NavigateConditionAndExtractControl(SwitchDeviceParameter autoPadEnable)
        {
        }

        /// <summary>
        /// Gets the mic gain enable.
        /// </summary>
        private SwitchDeviceParameter MicGainEnable
        {
            get
            {
                var result = this.GetDeviceParameter<SwitchDeviceParameter>(CompensatedAudioInputChannelParameterId.MicGainEnable);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        /// <summary>
        /// Gets the auto pad enable.
        /// </summary>
        private SwitchDeviceParameter AutoPadEnableParameter
        {
            get
            {
                var result = this.GetDeviceParameter<SwitchDeviceParameter>(CompensatedAudioInputChannelParameterId.AutoPadEnable);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        /// <summary>
        /// The compensated channels offset.
        /// </summary>
        public uint CompensatedChannelsOffset
        {
            get
            {
                return this.compensatedChannelsOffset;
            }

            set
            {
                // A plain setter with no change notification; the offset is set once, straight
                // after construction, by the builder's object initializer.
                this.compensatedChannelsOffset = value;
            }
        }

        /// <summary>
        /// Gets the low level channel number.
        /// </summary>
        public override ushort RenraTroComponentsChannelNumber => (ushort)(base.RenraTroComponentsChannelNumber + this.CompensatedChannelsOffset);

        /// <summary>
        /// Gets the name parameter.
        /// </summary>
        public override StringDeviceParameter NameParameter
        {
            get
            {
                var result = this.GetDeviceParameter<StringDeviceParameter>(CompensatedAudioInputChannelParameterId.Name);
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
                var result = this.GetDeviceParameter<StringDeviceParameter>(CompensatedAudioInputChannelParameterId.Label);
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

            /// <summary>
            /// The starting offset.
            /// </summary>
            public uint startingOffset;

            public ChannelBuilder()
            {
            }

            /// <summary>
            /// Build compensated input channel driver from the specified arguments.
            /// </summary>
            /// <param name="channelNumber">
            /// The number building.
            /// </param>
            /// <returns>
            /// The driver instance.
            /// </returns>
            internal DatabaseDesignerDatabaseEditor Build(int channelNumber)
            {
                // The object initializer runs after the constructor, so the offset is still zero
                // while the constructor runs RefreshName.
                return new DatabaseDesignerDatabaseEditor(this.slot, channelNumber) { CompensatedChannelsOffset = this.startingOffset };
            }
        }
    }
}
