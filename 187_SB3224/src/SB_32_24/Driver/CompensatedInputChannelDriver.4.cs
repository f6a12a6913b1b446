/*
 * Drives compensated analogue input channels. The factory builds channels numbered from 1, and
 * each constructor works on parameters made by the compensated domains builder. It puts mic gain
 * with reference level and pad into one gain handler and line gain with input trim into another,
 * then refreshes the name. CompensatedChannelsOffset shifts the channel number reported to
 * RenraTroComponents, and ConfigureMaximumGainLimit attaches one device-wide limit to both
 * handlers. No ownership enforcer or mic-mode handler is built, and no Dispose override is
 * present.
 */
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
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
    internal sealed class CompensatedInputChannelDriver : AudioInputChannel<CompensatedAnalogueInputParameterId>, ITransmittedChannel
    {
        private readonly GainAdjustmentHandler micGainHandler;
        private readonly GainAdjustmentHandler lineGainHandler;

        /// <summary>
        /// Private, so channels come only from CreateChannels; the getters used in this body must
        /// find the parameters the base builder set up, or their asserts fail.
        /// </summary>
        private CompensatedInputChannelDriver(Slot slot, int channelNumber)
            : base(new CompensatedAudioChannelDomainsBuilder(slot, channelNumber, 1, RoutingAssignerArgs.IoStyle.Input))
        {
            micGainHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter>
                {
                    MicGainParameter,
                    ReferenceLevelParameter
                },
                MicGain.ConfigureMicGainRange
            );
            // Only the mic handler receives the pad switch as a channel-level range modifier; line
            // gain and trim get none.
            micGainHandler.ConfigureChannelGainRangeModifiers(
                PadParameter,
                -30, 
                null 
            );

            lineGainHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter>
                {
                    LineGainParameter,
                    InputTrimAdjustmentParameter
                },
                LineGain.ConfigureLineGainRange
            );

            RefreshName();
        }

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("SB_32_24.Driver.CompensatedInputChannelDriver");

        /// <summary>
        /// Channel numbers start at 1, so count 4 gives channels 1 to 4 and count 0 an empty array;
        /// the asserts then check for exactly count non-null entries.
        /// </summary>
        public static CompensatedInputChannelDriver[] CreateChannels(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            var channels = Enumerable
                .Range(1, count)
                .Select(channelNumber => new CompensatedInputChannelDriver(slot, channelNumber))
                .ToArray();

            PriroraAssert.Assert(channels.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(channels, channel => channel != null),
                "One or more result entries are null.");

            return channels;
        }

        /// <summary>
        /// Starts at 0, so until it is set the reported channel number equals the base one.
        /// </summary>
        private uint compensatedChannelsOffset;

        /// <summary>
        /// Offset added to the base channel number of this compensated channel.
        /// </summary>
        public uint CompensatedChannelsOffset
        {
            get => compensatedChannelsOffset;
            // Any value is accepted. It takes effect in RenraTroComponentsChannelNumber, which
            // adds it to the base number and casts to ushort: base 5 with offset 16 reports 21,
            // and a sum above 65535 wraps in an unchecked context rather than failing.
            set => compensatedChannelsOffset = value;
        }

        /// <inheritdoc />
        public override ushort RenraTroComponentsChannelNumber => (ushort)(base.RenraTroComponentsChannelNumber + CompensatedChannelsOffset);

        /// <summary>
        /// Each getter looks its parameter up by id and asserts it exists rather than returning
        /// null.
        /// </summary>
        public override StringDeviceParameter NameParameter
        {
            get
            {
                var result = GetDeviceParameter<StringDeviceParameter>(CompensatedAnalogueInputParameterId.Name);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var result = GetDeviceParameter<StringDeviceParameter>(CompensatedAnalogueInputParameterId.Label);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        internal GainDeviceParameter MicGainParameter
        {
            get
            {
                var result = GetDeviceParameter<GainDeviceParameter>(CompensatedAnalogueInputParameterId.MicGain);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        private CompensatedGainDeviceParameter ReferenceLevelParameter
        {
            get
            {
                var result = GetDeviceParameter<CompensatedGainDeviceParameter>(CompensatedAnalogueInputParameterId.ReferenceLevel);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        private SwitchDeviceParameter PadParameter
        {
            get
            {
                var result = GetDeviceParameter<SwitchDeviceParameter>(CompensatedAnalogueInputParameterId.Pad);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        internal GainDeviceParameter LineGainParameter
        {
            get
            {
                var result = GetDeviceParameter<GainDeviceParameter>(CompensatedAnalogueInputParameterId.LineGain);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        private CompensatedGainDeviceParameter InputTrimAdjustmentParameter
        {
            get
            {
                var result = GetDeviceParameter<CompensatedGainDeviceParameter>(CompensatedAnalogueInputParameterId.InputTrimAdjustment);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        /// <summary>
        /// Applies one shared limit to both mic and line handlers with no device mode parameter;
        /// the limit must not be null.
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

        /// <summary>
        /// Reports the same analogue input gain ownership domain as the plain analogue input
        /// channel.
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.AnalogueInputGain;

        /// <summary>
        /// Every instance returns the one static trace source.
        /// </summary>
        public override SeverityTraceSource Trace => Tracer;
    }
}
