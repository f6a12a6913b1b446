/*
 * Drives analogue input channels on a slot. The factory builds channels numbered from 1, and each
 * constructor takes its mic gain, reference level, pad, line gain and trim parameters from the
 * base channel. It puts them into a mic gain handler and a line gain handler, then adds a mic-mode
 * read-only handler and a local ownership enforcer. ConfigureMaximumGainLimit later attaches one
 * device-wide limit to both handlers, and Dispose releases the mode handler and the enforcer
 * before the base channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.SB_32_24;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
    internal sealed class AnalogueInputChannelDriver : AudioInputChannel<AnalogueInputParameterId>, ITransmittedChannel, IOwnable
    {
        /// <summary>
        /// Groups mic gain with reference level so both ranges are set through
        /// MicGain.ConfigureMicGainRange; only this handler is also given the pad switch.
        /// </summary>
        private readonly GainAdjustmentHandler micGainHandler;
        /// <summary>
        /// Held only as IDisposable, so Dispose can release it.
        /// </summary>
        private readonly IDisposable micModeAutoReadOnlyHandler;
        private readonly GainAdjustmentHandler lineGainHandler;
        private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> ownershipEnforcer;

        /// <summary>
        /// Private, so channels come only from CreateChannels; the base builder runs before this
        /// body, so every parameter getter used here must find its parameter or its assert fails.
        /// </summary>
        private AnalogueInputChannelDriver(Slot slot, int channelNumber)
            : base(new AudioChannelDomainsBuilder(slot, channelNumber, 1, RoutingAssignerArgs.IoStyle.Input))
        {
            micGainHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter>
                {
                    MicGainParameter,
                    ReferenceLevelParameter
                },
                MicGain.ConfigureMicGainRange
            );
            // Only the mic handler gets the pad switch as a channel-level range modifier; the line
            // handler below gets none.
            micGainHandler.ConfigureChannelGainRangeModifiers(
                PadParameter,
                -30, 
                null 
            );

            micModeAutoReadOnlyHandler = new MicModeAutoReadOnlyHandler<AnalogueInputParameterId>(this);

            lineGainHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter>
                {
                    LineGainParameter,
                    InputTrimAdjustmentParameter
                },
                LineGain.ConfigureLineGainRange
            );

            // Its context is what IOwnable.OwnershipContext returns, and it is disposed with the
            // channel.
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();

            RefreshName();
        }

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("SB_32_24.Driver.AnalogueInputChannelDriver");

        /// <summary>
        /// Builds count channels numbered from 1 on the same slot, so count 3 gives channels 1, 2
        /// and 3, and count 0 gives an empty array; the asserts then require exactly count non-null
        /// entries.
        /// </summary>
        public static AnalogueInputChannelDriver[] CreateChannels(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            var channels = Enumerable
                .Range(1, count)
                .Select(channelNumber => new AnalogueInputChannelDriver(slot, channelNumber))
                .ToArray();

            PriroraAssert.Assert(channels.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(channels, channel => channel != null),
                "One or more result entries are null.");

            return channels;
        }

        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        /// <summary>
        /// Each parameter getter looks its parameter up by id and asserts it exists rather than
        /// handing back null.
        /// </summary>
        public override StringDeviceParameter NameParameter
        {
            get
            {
                var result = GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Name);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var result = GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Label);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        internal GainDeviceParameter MicGainParameter
        {
            get
            {
                var result = GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.MicGain);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        private CompensatedGainDeviceParameter ReferenceLevelParameter
        {
            get
            {
                var result = GetDeviceParameter<CompensatedGainDeviceParameter>(AnalogueInputParameterId.ReferenceLevel);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        private SwitchDeviceParameter PadParameter
        {
            get
            {
                var result = GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.Pad);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        internal GainDeviceParameter LineGainParameter
        {
            get
            {
                var result = GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.LineGain);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        private CompensatedGainDeviceParameter InputTrimAdjustmentParameter
        {
            get
            {
                var result = GetDeviceParameter<CompensatedGainDeviceParameter>(AnalogueInputParameterId.InputTrimAdjustment);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        public ResetGainCompensationDeviceParameter ResetGainCompensationParameter
        {
            get
            {
                // Chooses by the current mode value: only LineInput picks the line compensation
                // reset, and any other mode picks the mic one, so the parameter returned can
                // change whenever the mode changes.
                var result = (AnalogueInputMode)GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.Mode).Value == AnalogueInputMode.LineInput
                    ? GetDeviceParameter<ResetGainCompensationDeviceParameter>(AnalogueInputParameterId.ResetLineGainCompensationLevelAdjustment)
                    : GetDeviceParameter<ResetGainCompensationDeviceParameter>(AnalogueInputParameterId.ResetMicGainCompensationLevelAdjustment);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        /// <summary>
        /// Attaches the same limit parameter to both gain handlers with no device mode parameter,
        /// so mic and line ranges share one cap; the limit must not be null.
        /// </summary>
        public void ConfigureMaximumGainLimit(IntDeviceParameter maximumLimit)
        {
            PriroraAssert.Assert(maximumLimit != null);
            
            micGainHandler.ConfigureDeviceGainRangeModifiers(
                deviceModeParameter: null,
                maximumLimitParameter: maximumLimit
            );
            
            lineGainHandler.ConfigureDeviceGainRangeModifiers(
                deviceModeParameter: null, 
                maximumLimitParameter: maximumLimit
            );
        }

        public override SeverityTraceSource Trace => Tracer;

        public override DomainId? OwnershipDomainId => DomainId.AnalogueInputGain;

        protected override void Dispose(bool disposing)
        {
            // The finally block lets the base channel dispose even if releasing the mode handler
            // or enforcer throws; those two are released only when disposing is true.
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
