/*
 * Builds and runs the driver for one analogue input channel. The static Create method makes a
 * numbered set of channels on a slot. Each constructor pairs the mic gain and line gain parameters
 * with their compensation-point parameters in two GainAdjustmentHandler instances. It also
 * attaches a mic-mode handler and a local ownership enforcer, then refreshes the channel name.
 * Afterwards, ConfigureOutputCompensation points both gain handlers at an output channel, and
 * Dispose releases the mode handler and the enforcer before the base class cleans up.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SB_16_12;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;

namespace SB_16_12.Driver
{
    /// <summary>
    /// Models an analogue input channel and its parameters.
    /// </summary>
    internal sealed class AnalogueInputChannelDriver : AudioInputChannel<AnalogueInputParameterId>, ITransmittedChannel, IOwnable
    {
        /// <summary>
        /// One static trace source serves every instance, and the Trace override returns it.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("SB_16_12.Driver.AnalogueInputChannelDriver");

        /// <summary>
        /// Utility method that creates an array of fully initialised <see cref="AnalogueInputChannelDriver"/> instances.
        /// </summary>
        /// <param name="slot">The slot to which the input channel should belong.</param>
        /// <param name="count">The number of analogue input channels.</param>
        /// <exception cref="Exception">If exceptions thrown by called methods are not handled inside this method.</exception>
        public static AnalogueInputChannelDriver[] Create(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            // Channels are numbered from 1, so a count of 3 builds channels 1, 2 and 3 on the same
            // slot. A count of 0 gives an empty array, which still passes both asserts.
            AnalogueInputChannelDriver[] returnValue =
                Enumerable
                .Range(1, count)
                .Select(number => new AnalogueInputChannelDriver(slot, number))
                .ToArray();

            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");

            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, inputChannel => inputChannel != null), "One or more result entries are null.");

            return returnValue;
        }

        /// <summary>
        /// Ties the mic gain parameter to its compensation point so that both have their ranges set
        /// by MicGain.ConfigureMicGainRange.
        /// </summary>
        private readonly GainAdjustmentHandler micGainHandler;
        /// <summary>
        /// Kept only so that Dispose can release it. The channel never calls it otherwise.
        /// </summary>
        private readonly IDisposable micModeAutoReadOnlyHandler;
        private readonly GainAdjustmentHandler lineGainHandler;
        /// <summary>
        /// Supplies the IOwnable.OwnershipContext and is released in Dispose.
        /// </summary>
        private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> ownershipEnforcer;

        /// <summary>
        /// The property getters used below look parameters up by id, so they depend on the base
        /// constructor having set up this channel's parameters from the single-width input domains
        /// builder.
        /// </summary>
        private AnalogueInputChannelDriver(Slot slot, int number) : base(
            new AudioChannelDomainsBuilder(slot, number, 1, IoStyle.Input))
        {
            micGainHandler = new GainAdjustmentHandler(new List<DecibelValueDeviceParameter> { MicGainParameter, MicGainCompensationParameter }, MicGain.ConfigureMicGainRange);
            // Only the mic handler gets the Pad switch and -30f as channel-level range modifiers.
            // The line handler below is given none.
            micGainHandler.ConfigureChannelGainRangeModifiers(ThresholdActiveParameter, -30f, null);

            micModeAutoReadOnlyHandler = new MicModeAutoReadOnlyHandler<AnalogueInputParameterId>(this);
            lineGainHandler = new GainAdjustmentHandler(new List<DecibelValueDeviceParameter> { LineGainParameter, LineGainCompensationParameter }, LineGain.ConfigureLineGainRange);
            // Built after both gain handlers and before RefreshName, so the name refresh runs on a
            // fully wired channel.
            ownershipEnforcer = (this).BuildLocalOwnershipEnforcer();
            RefreshName();
        }

        /// <inheritdoc />
        public override StringDeviceParameter NameParameter
        {
            get
            {
                // Each parameter property looks up its parameter by id and expected type. The
                // assert stops a null result from reaching callers.
                StringDeviceParameter returnValue = GetDeviceParameter
                <StringDeviceParameter>(AnalogueInputParameterId.Name);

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
                <StringDeviceParameter>(AnalogueInputParameterId.Label);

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
                <GainDeviceParameter>(AnalogueInputParameterId.MicGain);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        private CompensatedGainDeviceParameter MicGainCompensationParameter
        {
            get
            {
                CompensatedGainDeviceParameter returnValue = GetDeviceParameter
                <CompensatedGainDeviceParameter>(AnalogueInputParameterId.MicGainCompensationPoint);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        private SwitchDeviceParameter ThresholdActiveParameter
        {
            get
            {
                // Despite the property name, this reads the parameter with id Pad.
                SwitchDeviceParameter returnValue = GetDeviceParameter
                <SwitchDeviceParameter>(AnalogueInputParameterId.Pad);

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
                <GainDeviceParameter>(AnalogueInputParameterId.LineGain);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        private CompensatedGainDeviceParameter LineGainCompensationParameter
        {
            get
            {
                CompensatedGainDeviceParameter returnValue = GetDeviceParameter
                <CompensatedGainDeviceParameter>(AnalogueInputParameterId.LineGainCompensationPoint);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        /// <summary>
        /// Gets a <see cref="ResetGainCompensationDeviceParameter"/> appropriate for the channel's current mode.
        /// </summary>
        public ResetGainCompensationDeviceParameter ResetGainCompensationParameter
        {
            get
            {
                // Reads the Mode parameter's Value and casts it to AnalogueInputMode. Mic selects
                // the mic reset parameter, and any other mode selects the line one. Because this
                // runs on every get, the result follows the channel's current mode.
                ResetGainCompensationDeviceParameter returnValue =
                    (AnalogueInputMode)((DeviceParameter)GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.Mode)).Value == AnalogueInputMode.Mic
                    ? GetDeviceParameter<ResetGainCompensationDeviceParameter>(AnalogueInputParameterId.ResetMicGainCompensation)
                    : GetDeviceParameter<ResetGainCompensationDeviceParameter>(AnalogueInputParameterId.ResetLineGainCompensation);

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
            PriroraAssert.Assert(newOutputChannel != null);

            // Both handlers get the same output channel, so the mic and line ranges track it
            // whichever mode is active. Calling this again replaces the earlier output channel for
            // both handlers.
            micGainHandler.ConfigureDeviceGainRangeModifiers(null, newOutputChannel);
            lineGainHandler.ConfigureDeviceGainRangeModifiers(null, newOutputChannel);
        }

        /// <summary>
        /// The channel's overload flags: its signal overload flag and the latched clip flags before
        /// and after gain compensation.
        /// </summary>
        public IEnumerable<BoolDeviceParameter<bool>> OverloadFlagParameters => new BoolDeviceParameter<bool>[]
        {
            SignalOverloadFlagParameter,
            GetDeviceParameter<LatchingFlagDeviceParameter>(AnalogueInputParameterId.UncompensatedSignalClipFlag),
            GetDeviceParameter<LatchingFlagDeviceParameter>(AnalogueInputParameterId.CompensatedSignalClipFlag)
        };

        /// <inheritdoc />
        public override SeverityTraceSource Trace => TraceSource;

        protected override string ParameterNamePrefix => "SB_16_12.AnalogueInput.";

        /// <inheritdoc />
        public override DomainId? OwnershipDomainId => PRIRORA.WelveZo.Ownership.DomainId.AnalogueInputChannel;

        /// <summary>
        /// Explicit interface implementation, so the ownership context can only be reached through
        /// an IOwnable reference.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // The finally block makes sure base.Dispose still runs if disposing either helper
            // throws.
            try
            {
                // The helpers are released only on the disposing path, not when called with false.
                if (disposing)
                {
                    micModeAutoReadOnlyHandler.Dispose();
                    ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
