/*
 * Drives one analogue input channel in a slot, exposing its device parameters by id and wiring
 * them to gain and mode helpers. The constructor builds two gain handlers: one groups the standard
 * gain with the MP compensation parameter under the mic gain range, and the other groups the
 * low-power gain with the LP compensation parameter under the line gain range. It then attaches a
 * mic-mode read-only handler and a local ownership enforcer, and refreshes the name.
 * SetDeviceGainRangeModifier is called after construction to give both handlers the device-level
 * range parameter. Dispose releases the mode handler and the enforcer before the base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SB_32_24;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace SB_32_24.Driver
{
    // This channel represents one of the microphone preamp inputs.
    internal sealed class AnalogueInputChannelDriver : AudioInputChannel<AnalogueInputParameterId>, ITransmittedChannel, IOwnable
    {
        /// <summary>
        /// Pairs the standard input gain with its MP compensation, and is the only handler that
        /// also takes the MP linked-gain switch as a channel-level range modifier.
        /// </summary>
        private readonly GainAdjustmentHandler mpLinkedGainHandler;
        /// <summary>
        /// Held only as IDisposable so that Dispose can release it; it is built with this channel
        /// as its argument.
        /// </summary>
        private readonly IDisposable micModeAutoReadOnlyHandler;
        private readonly GainAdjustmentHandler lpLinkedGainHandler;
        /// <summary>
        /// Supplies the ownership context exposed through IOwnable and is disposed together with
        /// the channel.
        /// </summary>
        private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> ownershipEnforcer;

        /// <summary>
        /// The base constructor runs first, so the parameter properties read below are looked up
        /// after it, and each asserts that its parameter exists. RefreshName comes last, after
        /// every helper has been built.
        /// </summary>
        private AnalogueInputChannelDriver(Slot slot, int channelNumber)
            : base(new AudioChannelDomainsBuilder(slot, channelNumber, 1, IoStyle.Micbank))
        {
            mpLinkedGainHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter> {InputGainStandardParameter, MpLinkedGainCompensationParameter},
                MicGain.ConfigureMicGainRange);

            // The switch parameter, the -30f value and null are passed as channel-level modifiers
            // to the MP handler only; the LP handler gets no channel-level modifier here.
            mpLinkedGainHandler.ConfigureChannelGainRangeModifiers(
                MpLinkedGainParameter,
                -30f,
                null);

            micModeAutoReadOnlyHandler = new MicModeAutoReadOnlyHandler<AnalogueInputParameterId>(this);

            lpLinkedGainHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter> {InputGainLowPowerParameter, LpLinkedGainCompensationParameter},
                LineGain.ConfigureLineGainRange);

            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
            RefreshName();
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SB_32_24.Driver.AnalogueInputChannelDriver");

        /// <summary>
        /// Enumerable.Range(1, count) numbers the channels from 1, so count 3 gives channels 1, 2
        /// and 3 in that order, all on the same slot, and count 0 gives an empty array. The asserts
        /// then check the length and that no entry is null.
        /// </summary>
        public static AnalogueInputChannelDriver[] CreateChannels(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
            AnalogueInputChannelDriver[] returnValue = Enumerable.Range(1, count).Select(channelNumber => new AnalogueInputChannelDriver(slot, channelNumber)).ToArray();
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null), "One or more result entries are null.");
            return returnValue;
        }

        /// <summary>
        /// Explicit implementation, reachable only through IOwnable, that forwards to the enforcer
        /// built in the constructor.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext { get { return ownershipEnforcer.OwnershipContext; } }

        /// <summary>
        /// Name and label are looked up by id on every read rather than cached, and a missing
        /// parameter trips the assertion.
        /// </summary>
        public override StringDeviceParameter NameParameter
        {
            get
            {
                var nameParameter = GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Name);
                PriroraAssert.Assert(nameParameter != null);
                return nameParameter;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var labelParameter = GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Label);
                PriroraAssert.Assert(labelParameter != null);
                return labelParameter;
            }
        }

        internal GainDeviceParameter InputGainStandardParameter
        {
            get
            {
                var inputGainStandardParameter = GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.InputGainStandard);
                PriroraAssert.Assert(inputGainStandardParameter != null);
                return inputGainStandardParameter;
            }
        }

        private CompensatedGainDeviceParameter MpLinkedGainCompensationParameter
        {
            get
            {
                var mpLinkedGainCompensationParameter = GetDeviceParameter<CompensatedGainDeviceParameter>(AnalogueInputParameterId
                    .MpLinkedGainCompensation);

                PriroraAssert.Assert(mpLinkedGainCompensationParameter != null);
                return mpLinkedGainCompensationParameter;
            }
        }

        private SwitchDeviceParameter MpLinkedGainParameter
        {
            get
            {
                var mpLinkedGainParameter = GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.MpLinkedGain);
                PriroraAssert.Assert(mpLinkedGainParameter != null);
                return mpLinkedGainParameter;
            }
        }


        internal GainDeviceParameter InputGainLowPowerParameter
        {
            get
            {
                var inputGainLowPowerParameter = GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.InputGainLowPower);
                PriroraAssert.Assert(inputGainLowPowerParameter != null);
                return inputGainLowPowerParameter;
            }
        }

        private CompensatedGainDeviceParameter LpLinkedGainCompensationParameter
        {
            get
            {
                var lpLinkedGainCompensationParameter = GetDeviceParameter<CompensatedGainDeviceParameter>(AnalogueInputParameterId.
                    LpLinkedGainCompensation);

                PriroraAssert.Assert(lpLinkedGainCompensationParameter != null);
                return lpLinkedGainCompensationParameter;
            }
        }

        /// <summary>
        /// The choice follows the current AnalogueInputMode value on each read. When the mode is
        /// MicLevel the MP compensation reset parameter is returned, and for any other mode the LP
        /// one is returned, so the same property yields a different parameter after the mode
        /// changes.
        /// </summary>
        public ResetGainCompensationDeviceParameter GainCompensationParameter
        {
            get
            {
                //Need to handle different deviceParameters for different modes.
                var compensationParameter =
                    (AnalogueInputMode)((DeviceParameter)GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.AnalogueInputMode)).
                    Value ==
                    AnalogueInputMode.MicLevel
                        ? GetDeviceParameter<ResetGainCompensationDeviceParameter>(AnalogueInputParameterId.MpLinkedGainCompensationReset)
                        : GetDeviceParameter<ResetGainCompensationDeviceParameter>(AnalogueInputParameterId.LpLinkedGainCompensationReset);

                PriroraAssert.Assert(compensationParameter != null);
                return compensationParameter;
            }
        }
        /// <summary>
        /// Passes the same range parameter to both handlers as the device-level modifier, with null
        /// for the other argument, so the mic and line paths follow one device gain range. The
        /// parameter is asserted non-null first.
        /// </summary>
        public void SetDeviceGainRangeModifier(IntDeviceParameter gainRangeParameter)
        {
            PriroraAssert.Assert(gainRangeParameter != null);

            mpLinkedGainHandler.ConfigureDeviceGainRangeModifiers(null, gainRangeParameter);
            lpLinkedGainHandler.ConfigureDeviceGainRangeModifiers(null, gainRangeParameter);
        }

        public override SeverityTraceSource Trace { get { return trace; } }

        /// <summary>
        /// Input channels report the Receivers ownership domain.
        /// </summary>
        public override DomainId? OwnershipDomainId { get { return DomainId.Receivers; } }

        /// <summary>
        /// The try/finally makes base.Dispose run even if releasing the mode handler or the
        /// enforcer throws. When disposing is false, only the base runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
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
