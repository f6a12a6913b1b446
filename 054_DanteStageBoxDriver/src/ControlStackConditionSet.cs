namespace PRIRORA.DanteStageBox.Driver
{
    using PRIRORA.DanteStageBox;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Parameters;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.UtilsLib;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    /// <summary>
    /// Class CompensatedInputChannel.
    /// </summary>
    internal sealed class ControlStackConditionSet : WindowHelperConditionSet<CompensatedAudioInputChannelParameterId>, AssemblyProviderConditionSet
    {
        /// <summary>
        /// The gain driver.
        /// </summary>
        private readonly GainAdjustmentHandler gainDriver;

        /// <summary>
        /// The compensated channels offset.
        /// </summary>
        private uint compensatedChannelsOffset;

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlStackConditionSet"/> class.
        /// </summary>
        /// <param name="slot">The slot.</param>
        /// <param name="channel">The channel.</param>
        private ControlStackConditionSet(Slot slot, int channel) :
            base(slot, channel, true)
        {
            // The plain gain and the compensated gain are driven together by one handler, which
            // uses the mic gain range rule.
            this.gainDriver = new GainAdjustmentHandler(new List<DecibelValueDeviceParameter> { this.UncheckMethodAndPublishAssistant, this.CompensatedGainParameter }, MicGain.ConfigureMicGainRange);
            // The non-clip switch, with an offset of -20 and the phantom power switch, adjusts the
            // channel's gain range; this must follow the handler's construction.
            this.gainDriver.ConfigureChannelGainRangeModifiers(this.NonClipOnParameter, -20f, this.PhantomPowerParameter);
            // Refreshed last, once the gain handler is fully set up.
            this.RefreshName();
        }

        /// <summary>
        /// The trace.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "Not used for a reason")]
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteStageBox.Driver.CompensatedInputChannelDriver");

        /// <summary>
        /// Creates the compensated input channels.
        /// </summary>
        /// <param name="slot">The slot.</param>
        /// <param name="count">The number of channels.</param>
        /// <param name="danteChannelRanges">The dante channel ranges.</param>
        /// <returns>The created channels.</returns>
        /// <exception cref="PRIRORA.UtilsLib.PriroraAssertException">
        /// Thrown if assertion fails.
        /// </exception>
        public static ControlStackConditionSet[] RebuildDeviceAndPublishAssistant(Slot slot, ushort count, DanteChannelRanges danteChannelRanges)
        {
            // The factory carries the slot and the starting offset into Create, which Select calls
            // with only the channel number.
            var factory = new CompensatedInputFactory();
            factory.slot = slot;
            PriroraAssert.Assert(factory.slot != null, "slot != null");
            // Checked before the ranges are read on the next line, so a null shows as an assertion
            // and not as a null reference.
            PriroraAssert.Assert(danteChannelRanges != null, "danteChannelRange != null");
            // Every channel in this batch gets the same offset, the start of the transmit channel
            // range.
            factory.startCompensatedChannel = danteChannelRanges.TxChannels.StartingOffset;
            // One-based channel numbers; a count of 0 gives an empty array.
            ControlStackConditionSet[] returnValue = Enumerable.Range(1, count).Select(factory.Create).ToArray();
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, c => c != null), "One or more result entries are null.");
            return returnValue;
        }

        /// <summary>
        /// Gets the gain parameter.
        /// </summary>
        /// <value>The gain parameter.</value>
        /// <exception cref="PriroraAssertException">
        /// Thrown if assertion fails.
        /// </exception>
        public GainDeviceParameter UncheckMethodAndPublishAssistant
        {
            get
            {
                // Asserts instead of returning null; the constructor reads this, so a missing gain
                // parameter stops construction.
                GainDeviceParameter returnValue = this.GetDeviceParameter<GainDeviceParameter>(CompensatedAudioInputChannelParameterId.Gain);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Gets the compensated gain parameter.
        /// </summary>
        /// <value>The compensated gain parameter.</value>
        /// <exception cref="PriroraAssertException">
        /// Thrown if assertion fails.
        /// </exception>
        private CompensatedGainDeviceParameter CompensatedGainParameter
        {
            get
            {
                // The constructor reads this too, so a missing compensated gain parameter stops
                // construction.
                CompensatedGainDeviceParameter returnValue = this.GetDeviceParameter<CompensatedGainDeviceParameter>(CompensatedAudioInputChannelParameterId.CompensatedGain);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Gets the gain adjustment handlers.
        /// </summary>
        /// <value>The gain adjustment handlers.</value>
        IEnumerable<GainAdjustmentHandler> AssemblyProviderConditionSet.RebuildViewAndPublishAssistant
        {
            get
            {
                // The only handler is the one built in the constructor, so device-wide gain
                // settings reach it alone.
                yield return this.gainDriver;
            }
        }

        /// <summary>
        /// Applies the auto pad parameter; compensated inputs ignore it.
        /// </summary>
        /// <param name="autoPadEnable">The auto pad enable parameter.</param>
        void AssemblyProviderConditionSet.BatchBuildQueueAndPublishAssistant(SwitchDeviceParameter autoPadEnable)
        {
            // Deliberately does nothing: these inputs take no auto pad, and range changes come
            // through the gain handler.
            return;
        }

        /// <summary>
        /// Gets the non clip on parameter.
        /// </summary>
        /// <value>The non clip on parameter.</value>
        /// <exception cref="PriroraAssertException">
        /// Thrown if assertion fails.
        /// </exception>
        private SwitchDeviceParameter NonClipOnParameter
        {
            get
            {
                // Read once in the constructor to set the handler's gain range modifier.
                SwitchDeviceParameter returnValue = this.GetDeviceParameter<SwitchDeviceParameter>(CompensatedAudioInputChannelParameterId.NonClipOn);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Gets the phantom power parameter.
        /// </summary>
        /// <value>The phantom power parameter.</value>
        /// <exception cref="PriroraAssertException">
        /// Thrown if assertion fails.
        /// </exception>
        private SwitchDeviceParameter PhantomPowerParameter
        {
            get
            {
                // Read once in the constructor as the phantom power switch for the gain range.
                SwitchDeviceParameter returnValue = this.GetDeviceParameter<SwitchDeviceParameter>(CompensatedAudioInputChannelParameterId.PhantomPower);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Gets or sets the compensated channel offset.
        /// </summary>
        /// <value>The compensated channel offset.</value>
        public uint CompensatedChannelsOffset
        {
            // Set by the factory to the transmit range start and added to the console channel
            // number.
            get
            {
                return this.compensatedChannelsOffset;
            }

            set
            {
                this.compensatedChannelsOffset = value;
            }
        }

        /// <summary>
        /// Gets the PRIRORA console channel number.
        /// </summary>
        /// <value>The PRIRORA console channel number.</value>
        public override ushort RenraTroComponentsChannelNumber
        {
            get
            {
                // Base number plus offset; for example base 3 with offset 16 gives 19. The sum is
                // cut to ushort, so a total above 65535 wraps round.
                return (ushort)(base.RenraTroComponentsChannelNumber + this.CompensatedChannelsOffset);
            }
        }

        /// <summary>
        /// Gets the name parameter.
        /// </summary>
        /// <value>The name parameter.</value>
        /// <exception cref="PRIRORA.UtilsLib.PriroraAssertException">
        /// Thrown if assertion fails.
        /// </exception>
        public override StringDeviceParameter NameParameter
        {
            get
            {
                // Asserts instead of returning null when the port name parameter is missing.
                StringDeviceParameter returnValue = this.GetDeviceParameter<StringDeviceParameter>(CompensatedAudioInputChannelParameterId.PortName);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Gets the label parameter.
        /// </summary>
        /// <value>The label parameter.</value>
        /// <exception cref="PRIRORA.UtilsLib.PriroraAssertException">
        /// Thrown if assertion fails.
        /// </exception>
        public override StringDeviceParameter LabelParameter
        {
            get
            {
                // Asserts instead of returning null when the label parameter is missing.
                StringDeviceParameter returnValue = this.GetDeviceParameter<StringDeviceParameter>(CompensatedAudioInputChannelParameterId.Label);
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
        /// Class CompensatedInputFactory.
        /// </summary>
        private sealed class CompensatedInputFactory
        {
            /// <summary>
            /// The slot.
            /// </summary>
            public Slot slot;

            /// <summary>
            /// The start compensated channel.
            /// </summary>
            public uint startCompensatedChannel;

            /// <summary>
            /// Initializes a new instance of the <see cref="CompensatedInputFactory" /> class.
            /// </summary>
            public CompensatedInputFactory()
            { 
            }

            /// <summary>
            /// Creates the channel.
            /// </summary>
            /// <param name="channel">The channel.</param>
            /// <returns>A result.</returns>
            internal ControlStackConditionSet Create(int channel)
            {
                // The offset is set just after the constructor runs, so the constructor's name
                // refresh sees the default offset of zero.
                return new ControlStackConditionSet(this.slot, channel) { CompensatedChannelsOffset = startCompensatedChannel };
            }
        }
    }
}
