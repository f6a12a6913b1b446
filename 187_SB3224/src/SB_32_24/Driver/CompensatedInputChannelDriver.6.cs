/*
 * Drives the compensated analogue input channels of a slot, each built from a compensated domains
 * builder. Like the plain analogue input, it uses two gain handlers: one groups the standard gain
 * with the MP compensation parameter, and the other groups the low-power gain with the LP
 * compensation parameter. Only the MP handler also takes the linked-gain switch. There is no mode
 * handler, ownership enforcer or Dispose override here. Callers set its RenraTro channel offset
 * after CreateChannels, and also call SetDeviceGainRangeModifier afterwards to attach the
 * device-level range.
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
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace SB_32_24.Driver
{
    // This channel represents one of the microphone preamp inputs.
    internal sealed class CompensatedInputChannelDriver : AudioInputChannel<CompensatedAnalogueInputParameterId>, ITransmittedChannel
    {
        /// <summary>
        /// Groups the standard gain with the MP compensation under the mic gain range and takes the
        /// MP switch as its channel-level modifier.
        /// </summary>
        private readonly GainAdjustmentHandler mpLinkedGainHandler;
        private readonly GainAdjustmentHandler lpLinkedGainHandler;
        /// <summary>
        /// Added to the base channel number to place these channels after the other channels in the
        /// RenraTro numbering. It is zero until set, so it must be set before that number is used.
        /// </summary>
        private uint compensatedChannelsOffset;

        /// <summary>
        /// The parameter properties used here run after the base constructor and assert that each
        /// parameter exists. RefreshName runs once both handlers are built.
        /// </summary>
        private CompensatedInputChannelDriver(Slot slot, int channelNumber)
            : base(new CompensatedAudioChannelDomainsBuilder(slot, channelNumber, 1, IoStyle.Micbank))
        {
            mpLinkedGainHandler = new GainAdjustmentHandler(
               new List<DecibelValueDeviceParameter> { InputGainStandardParameter, MpLinkedGainCompensationParameter },
               MicGain.ConfigureMicGainRange);

            // Only the MP handler gets channel-level modifiers: the switch, the -30f value and
            // null.
            mpLinkedGainHandler.ConfigureChannelGainRangeModifiers(
                MpLinkedGainParameter,
               -30f,
                null);

            lpLinkedGainHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter> { InputGainLowPowerParameter, LpLinkedGainCompensationParameter },
                LineGain.ConfigureLineGainRange);

            RefreshName();
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SB_32_24.Driver.CompensatedInputChannelDriver");

        /// <summary>
        /// Numbers the channels from 1 to count, so count 4 gives channels 1 to 4 and count 0 gives
        /// an empty array. Every channel starts with an offset of zero.
        /// </summary>
        public static CompensatedInputChannelDriver[] CreateChannels(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
            CompensatedInputChannelDriver[] returnValue = Enumerable.Range(1, count).Select(channelNumber => new CompensatedInputChannelDriver(slot, channelNumber)).ToArray();
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null), "One or more result entries are null.");
            return returnValue;
        }

        /// <summary>
        /// Plain read/write access with no checks, so any value is accepted.
        /// </summary>
        public uint CompensatedChannelsOffset { get { return compensatedChannelsOffset; } set { compensatedChannelsOffset = value; } }

        /// <summary>
        /// Adds the offset to the base number. The sum is computed as uint, and the cast keeps the
        /// low 16 bits unless the build uses checked arithmetic. For example, base 3 with offset 32
        /// gives 35, and while the offset is still zero the base number is returned unchanged.
        /// </summary>
        public override ushort RenraTroComponentsChannelNumber
        {
            get { return (ushort) (base.RenraTroComponentsChannelNumber + CompensatedChannelsOffset); }
        }

        /// <summary>
        /// Looked up by id on each read and asserted non-null, as are the gain parameters below.
        /// </summary>
        public override StringDeviceParameter NameParameter
        {
            get
            {
                var nameParameter = GetDeviceParameter<StringDeviceParameter>(CompensatedAnalogueInputParameterId.Name);
                PriroraAssert.Assert(nameParameter != null);
                return nameParameter;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var labelParameter = GetDeviceParameter<StringDeviceParameter>(CompensatedAnalogueInputParameterId.Label);
                PriroraAssert.Assert(labelParameter != null);
                return labelParameter;
            }
        }

        internal GainDeviceParameter InputGainStandardParameter
        {
            get
            {
                var inputGainStandardParameter = GetDeviceParameter<GainDeviceParameter>(CompensatedAnalogueInputParameterId.InputGainStandard);
                PriroraAssert.Assert(inputGainStandardParameter != null);
                return inputGainStandardParameter;
            }
        }

        private CompensatedGainDeviceParameter MpLinkedGainCompensationParameter
        {
            get
            {
                var mpLinkedGainCompensationParameter = GetDeviceParameter<CompensatedGainDeviceParameter>(CompensatedAnalogueInputParameterId.
                    MpLinkedGainCompensation);
                PriroraAssert.Assert(mpLinkedGainCompensationParameter != null);
                return mpLinkedGainCompensationParameter;
            }
        }

        private SwitchDeviceParameter MpLinkedGainParameter
        {
            get
            {
                var mpLinkedGainParameter = GetDeviceParameter<SwitchDeviceParameter>(CompensatedAnalogueInputParameterId.MpLinkedGain);
                PriroraAssert.Assert(mpLinkedGainParameter != null);
                return mpLinkedGainParameter;
            }
        }


        internal GainDeviceParameter InputGainLowPowerParameter
        {
            get
            {
                var inputGainLowPowerParameter = GetDeviceParameter<GainDeviceParameter>(CompensatedAnalogueInputParameterId.InputGainLowPower);
                PriroraAssert.Assert(inputGainLowPowerParameter != null);
                return inputGainLowPowerParameter;
            }
        }

        private CompensatedGainDeviceParameter LpLinkedGainCompensationParameter
        {
            get
            {
                var lpLinkedGainCompensationParameter = GetDeviceParameter<CompensatedGainDeviceParameter>(CompensatedAnalogueInputParameterId
                    .LpLinkedGainCompensation);

                PriroraAssert.Assert(lpLinkedGainCompensationParameter != null);
                return lpLinkedGainCompensationParameter;
            }
        }

        /// <summary>
        /// Gives both handlers the same device-level range parameter, with null for the other
        /// argument, after asserting that it is not null.
        /// </summary>
        public void SetDeviceGainRangeModifier(IntDeviceParameter gainRangeParameter)
        {
            PriroraAssert.Assert(gainRangeParameter != null);

            mpLinkedGainHandler.ConfigureDeviceGainRangeModifiers(null, gainRangeParameter);
            lpLinkedGainHandler.ConfigureDeviceGainRangeModifiers(null, gainRangeParameter);
        }

        /// <summary>
        /// Reports the Receivers ownership domain, the same as the plain analogue input.
        /// </summary>
        public override DomainId? OwnershipDomainId { get { return DomainId.Receivers; } }
        public override SeverityTraceSource Trace { get { return trace; } }
    }
}
