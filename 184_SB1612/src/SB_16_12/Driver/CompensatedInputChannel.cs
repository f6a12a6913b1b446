using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_16_12;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace SB_16_12.Driver
{
    /// <summary>
    /// An input channel built with compensated domains. Unlike the analogue input channel, it has
    /// no mic mode handler and no ownership enforcer, and so no Dispose override.
    /// </summary>
    internal sealed class CompensatedInputChannel : AudioInputChannel<CompensatedAnalogueInputParameterId>, ITransmittedChannel
    {
        private readonly GainAdjustmentHandler micGainHandler;

        private readonly GainAdjustmentHandler lineGainHandler;
        /// <summary>
        /// Left at zero until set by the caller; it shifts this channel's number as reported by
        /// RenraTroComponentsChannelNumber.
        /// </summary>
        private UInt32 compensatedChannelsOffset;

        /// <summary>
        /// Private constructor, created only by <see cref="Create(Slot, UInt16)"/>.
        /// </summary>
        private CompensatedInputChannel(Slot slot, Int32 channelNumber)
            : base(new CompensatedAudioChannelDomainsBuilder(slot, channelNumber, 1, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Rx))
        {
            micGainHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter>() { MicGainParameter, MicGainCompensationParameter },
                MicGain.ConfigureMicGainRange);

            // While the DSL enable switch is set, the mic gain range is modified by -30 dB for
            // this channel only.
            micGainHandler.ConfigureChannelGainRangeModifiers(DslEnableParameter, -30);

            lineGainHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter>() { LineGainParameter, LineGainCompensationParameter },
                LineGain.ConfigureLineGainRange);

            // Called last, once both gain handlers exist.
            RefreshName();
        }

        /// <summary>
        /// The trace source in use by this class
        /// </summary>
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("SB_16_12.Driver.CompensatedInputChannelDriver");

        /// <summary>
        /// Create 'count' number of objects of this type
        /// </summary>
        /// <param name="slot">the configuration slot used by these objects</param>
        /// <param name="count">number of objects to create</param>
        /// <returns>an array of 'count' created objects</returns>
        public static CompensatedInputChannel[] Create(Slot slot, UInt16 count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            // Channel numbers are one-based, and a count of zero gives an empty array.
            CompensatedInputChannel[] returnValue = Enumerable.Range(1, count)
                .Select(x => new CompensatedInputChannel(slot, x))
                .ToArray();

            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert
                (PriroraAssert.ForAll(returnValue, x => x != null),
                 "One or more result entries are null.");

            return returnValue;
        }

        /// <summary>
        /// This channel's offset, applied on top of the base channel number.
        /// </summary>
        public UInt32 CompensatedChannelsOffset
        {
            get => compensatedChannelsOffset;
            set => compensatedChannelsOffset = value;
        }

        /// <summary>
        /// The sum is cast to UInt16, so it wraps if it goes past 65535. For example, base 3 with
        /// an offset of 16 gives 19.
        /// </summary>
        public override UInt16 RenraTroComponentsChannelNumber => (UInt16)(base.RenraTroComponentsChannelNumber + CompensatedChannelsOffset);

        public override StringDeviceParameter NameParameter
        {
            get
            {
                var indexData = GetDeviceParameter<StringDeviceParameter>(CompensatedAnalogueInputParameterId.Name);
                PriroraAssert.Assert(indexData != null);
                return indexData;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var parseError = GetDeviceParameter<StringDeviceParameter>(CompensatedAnalogueInputParameterId.Label);
                PriroraAssert.Assert(parseError != null);
                return parseError;
            }
        }

        internal GainDeviceParameter MicGainParameter
        {
            get
            {
                var imgUsed = GetDeviceParameter<GainDeviceParameter>(CompensatedAnalogueInputParameterId.Gain);
                PriroraAssert.Assert(imgUsed != null);
                return imgUsed;
            }
        }

        private CompensatedGainDeviceParameter MicGainCompensationParameter
        {
            get
            {
                var minCoverRect = GetDeviceParameter<CompensatedGainDeviceParameter>(
                    CompensatedAnalogueInputParameterId.GainCompensService);

                PriroraAssert.Assert(minCoverRect != null);
                return minCoverRect;
            }
        }

        private SwitchDeviceParameter DslEnableParameter
        {
            get
            {
                var methodGroup = GetDeviceParameter<SwitchDeviceParameter>(
                    CompensatedAnalogueInputParameterId.DslEnable);

                PriroraAssert.Assert(methodGroup != null);
                return methodGroup;
            }
        }

        internal GainDeviceParameter LineGainParameter
        {
            get
            {
                var iconSize = GetDeviceParameter<GainDeviceParameter>(CompensatedAnalogueInputParameterId.Line);
                PriroraAssert.Assert(iconSize != null);
                return iconSize;
            }
        }

        private CompensatedGainDeviceParameter LineGainCompensationParameter
        {
            get
            {
                var maxComponentRelocationFrequency = GetDeviceParameter<CompensatedGainDeviceParameter>(
                    CompensatedAnalogueInputParameterId.LineCompensService);

                PriroraAssert.Assert(maxComponentRelocationFrequency != null);
                return maxComponentRelocationFrequency;
            }
        }

        /// <summary>
        /// Applies the given parameter as the device gain range modifier of both the mic and the line gain.
        /// </summary>
        public void ConfigureDeviceGainRangeModifier(IntDeviceParameter parameter)
        {
            PriroraAssert.Assert(parameter != null);
            // Both mic and line handlers take the same device modifier, so the limit holds in
            // either mode.
            micGainHandler.ConfigureDeviceGainRangeModifiers(null, parameter);
            lineGainHandler.ConfigureDeviceGainRangeModifiers(null, parameter);
        }

        /// <summary>
        /// Get the ownership parameter domain ID to use during construction
        /// If null, then we don't create one, otherwise create one here.
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.LocalOwnership;

        /// <summary>
        /// Return an enumeration of latching flag parameters that are associated on _this_ channel.
        /// Expect this enumeration to be read-only.
        /// </summary>
        public IEnumerable<LatchingFlagDeviceParameter> GainCompensationLatchingFlags
        {
            get
            {
                yield return GetDeviceParameter<LatchingFlagDeviceParameter>(CompensatedAnalogueInputParameterId.GainCompensLf);
            }
        }

        /// <summary>
        /// The actual trace source used by the driver.
        /// </summary>
        public override SeverityTraceSource Trace => traceSource;
    }
}
