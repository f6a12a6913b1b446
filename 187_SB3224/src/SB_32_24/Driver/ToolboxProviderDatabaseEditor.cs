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
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Encapsulation of Analogue Input channel(s) used for a compensated analog device.
    /// The Analogue Input channel is compensated for the voltage loss in the cable by
    /// connecting with a return rensavia.  The analogue driver channel Gain parameter is made non-transmitted (not exposed)
    /// in this object's parameter dictionary and keeps its parameter value updated with the compensated gain
    /// value sampled from the rensavia receiver input in the hardware device.
    /// </summary>
    internal sealed class CompensatedInputChannelDriver
      : AudioInputChannel<CompensatedAnalogueInputParameterId>, ITransmittedChannel
    {
       /// <summary>
       /// Mic handler for the compensated channel; it mirrors the plain analogue input, but this
       /// class has no mode handler or ownership enforcer.
       /// </summary>
       private readonly GainAdjustmentHandler micGainHandler;

      private readonly GainAdjustmentHandler lineGainHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="CompensatedInputChannelDriver"/> class.
        /// </summary>
        /// <param name="slot">The slot for this channel.</param>
        /// <param name="index">Channel index.</param>
        private CompensatedInputChannelDriver(Slot slot, int index)
            : base(new CompensatedAudioChannelDomainsBuilder(slot, index, 1, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Input))
        {
            // Gain and compensated gain share one handler so their ranges stay aligned.
            this.micGainHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter> { this.GainParameter, this.CompensatedGainParameter },
                MicGain.ConfigureMicGainRange);
            // Mute modifies the mic gain range only, with the same -30 as the plain analogue
            // input.
            this.micGainHandler.ConfigureChannelGainRangeModifiers(this.MuteParameter, -30, null);

            // The line handler gets no channel-level modifier.
            this.lineGainHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter> { this.LineInParameter, this.CompensatedLineInParameter },
                LineGain.ConfigureLineGainRange);
            // Runs after both handlers exist so the name reflects the finished channel.
            this.RefreshName();
        }

        /// <summary>
        /// Shared static trace source; its name keeps the older driver name.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SB_32_24.Driver.CompensatedInputChannelDriver");

        /// <summary>
        /// Create and return a range array of
        /// <see cref="CompensatedInputChannelDriver"/>.
        /// </summary>
        /// <param name="slot">The slot for these channels.</param>
        /// <param name="count">number of entries in returned array.</param>
        /// <returns>array as specified by <paramref name="count"/> of newly
        /// created <see cref="CompensatedInputChannelDriver"/>.</returns>
        public static CompensatedInputChannelDriver[] CreateChannels(Slot slot, ushort count)
        {
            // A null slot is caught here because the lambda runs only during ToArray.
            PriroraAssert.Assert(slot != null, "slot != null");
            // Channels are numbered from 1, so count 2 creates indices 1 and 2.
            CompensatedInputChannelDriver[] returnValue = Enumerable.Range(1, count).Select(index => new CompensatedInputChannelDriver(slot, index)).ToArray();
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            // Post-conditions on length and non-null entries.
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null), "One or more result entries are null.");

            return returnValue;
        }

        /// <summary>
        /// Gets or sets the number by which compensated channel numbers are offset to reach this
        /// channel number.
        /// </summary>
        public uint CompensatedChannelsOffset { get; set; }

        /// <summary>
        /// Gets the Channel number as used in :SHOW:CONMONITOR.
        /// </summary>
        public override ushort RenraTroComponentsChannelNumber => (ushort)(base.RenraTroComponentsChannelNumber + this.CompensatedChannelsOffset);

       /// <summary>
        /// Gets the channel name parameter.
        /// </summary>
        /// <value>Name parameter</value>
        public override StringDeviceParameter NameParameter
        {
            get
            {
                StringDeviceParameter returnValue = this.GetDeviceParameter<StringDeviceParameter>(CompensatedAnalogueInputParameterId.Name);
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
                StringDeviceParameter returnValue = this.GetDeviceParameter<StringDeviceParameter>(CompensatedAnalogueInputParameterId.Label);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Gets the channel Gain parameter.
        /// </summary>
        /// <value>Gain parameter.</value>
        internal GainDeviceParameter GainParameter
        {
            get
            {
                GainDeviceParameter returnValue = this.GetDeviceParameter<GainDeviceParameter>(CompensatedAnalogueInputParameterId.MicGain);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Gets the channel compensated Gain parameter.
        /// </summary>
        /// <value>Compensated Gain parameter.</value>
        private CompensatedGainDeviceParameter CompensatedGainParameter
        {
            get
            {
                CompensatedGainDeviceParameter returnValue = this.GetDeviceParameter<CompensatedGainDeviceParameter>(CompensatedAnalogueInputParameterId.MicGainCompensationPoint);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Gets mute parameter.
        /// </summary>
        /// <value>mute.</value>
        private SwitchDeviceParameter MuteParameter
        {
            get
            {
                SwitchDeviceParameter returnValue = this.GetDeviceParameter<SwitchDeviceParameter>(CompensatedAnalogueInputParameterId.Mute);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Gets the channel LineIn_dB parameter.
        /// </summary>
        /// <value>LineIn_dB parameter.</value>
        internal GainDeviceParameter LineInParameter
        {
            get
            {
                GainDeviceParameter returnValue = this.GetDeviceParameter<GainDeviceParameter>(CompensatedAnalogueInputParameterId.LineGain);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Gets the channel compensated LineIn_dB parameter.
        /// </summary>
        /// <value>Compensated LineIn_dB parameter.</value>
        private CompensatedGainDeviceParameter CompensatedLineInParameter
        {
            get
            {
                CompensatedGainDeviceParameter returnValue = this.GetDeviceParameter<CompensatedGainDeviceParameter>(CompensatedAnalogueInputParameterId.LineGainCompensationPoint);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }
        /// <summary>
        /// Set up gain compensation(do it after all channels constructed).
        /// </summary>
        /// <param name="gainCompensation">Gain compensation parameter.</param>
        public void ConfigureGainCompensation(IntDeviceParameter gainCompensation)
        {
            // Must be called after all channels are built, because the compensation parameter is
            // shared device-wide.
            PriroraAssert.Assert(gainCompensation != null);
            // Null means no channel-level modifier at this stage; mute was already attached in the
            // constructor.
            this.micGainHandler.ConfigureDeviceGainRangeModifiers(null, gainCompensation);
            this.lineGainHandler.ConfigureDeviceGainRangeModifiers(null, gainCompensation);
        }

        /// <inheritdoc/>
        public override PRIRORA.WelveZo.Ownership.DomainId? OwnershipDomainId => PRIRORA.WelveZo.Ownership.DomainId.AnalogueInputChannel;

        /// <inheritdoc/>
        public override SeverityTraceSource Trace => traceSource;

        /// <summary>
        /// The channel's overload flags: its signal overload flag and the latched compensated clip
        /// flag.
        /// </summary>
        public IEnumerable<PRIRORA.IODevice.Parameter.BoolDeviceParameter<bool>> OverloadFlagParameters => new PRIRORA.IODevice.Parameter.BoolDeviceParameter<bool>[]
        {
            SignalOverloadFlagParameter,
            GetDeviceParameter<LatchingFlagDeviceParameter>(CompensatedAnalogueInputParameterId.CompensatedSignalClipFlag)
        };

        protected override string ParameterNamePrefix => "SB_32_24.CompensatedAnalogueInput.";
    }
}
