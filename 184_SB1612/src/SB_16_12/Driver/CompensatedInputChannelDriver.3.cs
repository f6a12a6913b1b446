using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SB_16_12;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace SB_16_12.Driver
{
    /// <summary>
    /// Models an compensated analogue input channel and its parameters.
    /// </summary>
    internal sealed class CompensatedInputChannelDriver : AudioInputChannel<CompensatedAnalogueInputParameterId>, ITransmittedChannel
    {
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("SB_16_12.Driver.CompensatedInputChannelDriver");

        /// <summary>
        /// Utility method that creates an array of fully initialised <see cref="CompensatedInputChannelDriver"/> instances.
        /// </summary>
        /// <param name="slot">The slot to which the input channel should belong.</param>
        /// <param name="count">The number of analogue input channels.</param>
        /// <exception cref="Exception">If exceptions thrown by called methods are not handled inside this method.</exception>
        public static CompensatedInputChannelDriver[] Create(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            // Numbers here are local to the compensated group and start at 1;
            // CompensatedChannelsOffset shifts them into the global numbering.
            CompensatedInputChannelDriver[] returnValue =
                Enumerable
                .Range(1, count)
                .Select(number => new CompensatedInputChannelDriver(slot, number))
                .ToArray();

            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");

            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, inputChannel => inputChannel != null), "One or more result entries are null.");

            return returnValue;
        }

        /// <summary>
        /// Gets or sets the compensated channels offset, 0 by default. This number will be
        /// added to the input's
        /// <see cref="DanteDeviceIO{TParameterId}.RenraTroComponentsChannelNumber" />.
        /// </summary>
        /// <remarks>
        /// Typically, the offset will correspond to the number of non-compensated inputs, with
        /// the first index being 1.
        /// </remarks>
        public uint CompensatedChannelsOffset { get; set; }

        /// <summary>
        /// Unlike AnalogueInputChannelDriver, this channel has no mic-mode read-only handler and no
        /// local ownership enforcer, so there is nothing here to dispose.
        /// </summary>
        private readonly GainAdjustmentHandler micGainHandler;
        private readonly GainAdjustmentHandler lineGainHandler;

        /// <inheritdoc/>
        public override ushort RenraTroComponentsChannelNumber =>
            unchecked((ushort)(base.RenraTroComponentsChannelNumber + CompensatedChannelsOffset));

        private CompensatedInputChannelDriver(Slot slot, int number) : base(
            new CompensatedAudioChannelDomainsBuilder(slot, number, 1, IoStyle.Input))
        {
            // Mic gain and mic compensation share one range, set by MicGain.ConfigureMicGainRange.
            micGainHandler = new GainAdjustmentHandler(new List<DecibelValueDeviceParameter> { MicGainParameter, MicGainCompensationParameter }, MicGain.ConfigureMicGainRange);
            // The mic range is adjusted by ThresholdActive, using a -30 dB modifier.
            micGainHandler.ConfigureChannelGainRangeModifiers(ThresholdActiveParameter, -30f, null);

            lineGainHandler = new GainAdjustmentHandler(new List<DecibelValueDeviceParameter> { LineGainParameter, LineGainCompensationParameter }, LineGain.ConfigureLineGainRange);

            // This runs after the handlers are built, so the name comes from a fully constructed
            // channel; any CompensatedChannelsOffset set after construction has not yet been
            // applied here.
            RefreshName();
        }

        /// <inheritdoc />
        public override StringDeviceParameter NameParameter
        {
            get
            {
                StringDeviceParameter returnValue = GetDeviceParameter
                <StringDeviceParameter>(CompensatedAnalogueInputParameterId.Name);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        /// <inheritdoc />
        public override StringDeviceParameter LabelParameter
        {
            get
            {
                StringDeviceParameter returnValue = GetDeviceParameter
                <StringDeviceParameter>(CompensatedAnalogueInputParameterId.Label);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        /// <summary>
        /// Gets the <see cref="GainDeviceParameter"/> that controls/reports the gain for a mic input.
        /// </summary>
        internal GainDeviceParameter MicGainParameter
        {
            get
            {
                GainDeviceParameter returnValue = GetDeviceParameter
                <GainDeviceParameter>(CompensatedAnalogueInputParameterId.MicGain);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        private CompensatedGainDeviceParameter MicGainCompensationParameter
        {
            get
            {
                CompensatedGainDeviceParameter returnValue = GetDeviceParameter
                <CompensatedGainDeviceParameter>(CompensatedAnalogueInputParameterId.MicGainCompensationPoint);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        private SwitchDeviceParameter ThresholdActiveParameter
        {
            get
            {
                SwitchDeviceParameter returnValue = GetDeviceParameter
                <SwitchDeviceParameter>(CompensatedAnalogueInputParameterId.Pad);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        /// <summary>
        /// Gets the <see cref="GainDeviceParameter"/> that controls/reports the gain for a line input.
        /// </summary>
        internal GainDeviceParameter LineGainParameter
        {
            get
            {
                GainDeviceParameter returnValue = GetDeviceParameter
                <GainDeviceParameter>(CompensatedAnalogueInputParameterId.LineGain);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        private CompensatedGainDeviceParameter LineGainCompensationParameter
        {
            get
            {
                CompensatedGainDeviceParameter returnValue = GetDeviceParameter
                <CompensatedGainDeviceParameter>(CompensatedAnalogueInputParameterId.LineGainCompensationPoint);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        /// <summary>
        /// Configures the input channel to compensate for the specified output channel.
        /// </summary>
        /// <param name="newOutputChannel">
        /// The output channel for which the input should be compensated.
        /// </param>
        public void ConfigureOutputCompensation(IntDeviceParameter newOutputChannel)
        {
            // The same output channel drives both the mic and line gain ranges.
            PriroraAssert.Assert(newOutputChannel != null);

            micGainHandler.ConfigureDeviceGainRangeModifiers(null, newOutputChannel);
            lineGainHandler.ConfigureDeviceGainRangeModifiers(null, newOutputChannel);
        }

        /// <inheritdoc />
        /// <summary>
        /// The channel's overload flags: its signal overload flag and the latched compensated clip
        /// flag.
        /// </summary>
        public IEnumerable<PRIRORA.IODevice.Parameter.BoolDeviceParameter<bool>> OverloadFlagParameters => new PRIRORA.IODevice.Parameter.BoolDeviceParameter<bool>[]
        {
            SignalOverloadFlagParameter,
            GetDeviceParameter<LatchingFlagDeviceParameter>(CompensatedAnalogueInputParameterId.CompensatedSignalClipFlag)
        };

        public override DomainId? OwnershipDomainId => PRIRORA.WelveZo.Ownership.DomainId.AnalogueInputChannel;

        /// <inheritdoc />
        public override SeverityTraceSource Trace => TraceSource;

        protected override string ParameterNamePrefix => "SB_16_12.CompensatedAnalogueInput.";
    }
}
