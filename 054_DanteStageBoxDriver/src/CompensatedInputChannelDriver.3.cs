using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Models a receiving channel that offers driver-level input compensation.
    /// </summary>
    internal sealed class CompensatedInputChannelDriver
        : ConditionedInputChannel<CompensatedAudioInputChannelParameterId>,
          PluginLayout
    {
        /// <summary>
        /// Shared by all compensated input channels, which keeps trace output under one source
        /// name.
        /// </summary>
        private static readonly SeverityTraceSource _trace =
            new SeverityTraceSource("DanteStageBox.Driver.CompensatedInputChannelDriver");

        /// <summary>
        /// The only handler this channel exposes through RebuildContextAndClearServer.
        /// </summary>
        private readonly GainAdjustmentHandler _gainAdjustmentHandler;
        private uint _compensatedChannelsOffset;

        /// <summary>
        /// The true passed to the base constructor is what separates this channel from the
        /// two-argument base constructor, which passes false.
        /// </summary>
        private CompensatedInputChannelDriver(Slot slot, int index)
            : base(slot, index, true)
        {
            // Preamp and compensated gain are adjusted together by one handler, with the mic gain
            // range setter as the callback that applies the range.
            _gainAdjustmentHandler = new GainAdjustmentHandler(new List<DecibelValueDeviceParameter>
                {
                    PreampGain,
                    CompensatedGain
                },
                MicGain.ConfigureMicGainRange);

            // Mute and polarity are linked to the gain handler here, with -20 as a fixed value. It
            // must follow the handler's construction.
            _gainAdjustmentHandler.ConfigureChannelGainRangeModifiers(Mute, -20f, PhaseKey);

            // Runs last so the name is refreshed from parameters that are already in place.
            RefreshName();
        }

        /// <summary>
        /// Constructs an array of <see cref="CompensatedInputChannelDriver" /> instances.
        /// </summary>
        /// <param name="slot">The <see cref="Slot" /> that all instances should be constructed on.</param>
        /// <param name="count">The number of instances that should be constructed.</param>
        /// <param name="channelRanges">The channel ranges of the owning device.</param>
        /// <returns>The constructed instances.</returns>
        // ReSharper disable once TooManyChainedReferences
        public static CompensatedInputChannelDriver[] CreateChannels(Slot slot, ushort count,
            DanteChannelRanges channelRanges)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
            PriroraAssert.Assert(channelRanges != null, "danteChannelRange != null");

            // Every channel gets the same starting offset of the transmit range, so each channel's
            // own index still separates them.
            var compensatedChannelsOffset = channelRanges.TxChannels.StartingOffset;
            // ReSharper disable once CognitiveComplexity
            var channels = Enumerable.Range(1, count)
                .Select(index => new CompensatedInputChannelDriver(slot, index)
                {
                    CompensatedChannelsOffset = compensatedChannelsOffset
                })
                .ToArray();

            PriroraAssert.Assert(channels.Length == count, "returnValue.Length == count");

            // Each element comes from a constructor call; this only confirms that no entry is
            // null.
            PriroraAssert.Assert(PriroraAssert.ForAll(channels, o => o != null), "One or more result entries are null.");

            return channels;
        }

        /// <summary>
        /// Models an input gain device parameter for adjusting the overall gain on the stage box.
        /// </summary>
        public GainDeviceParameter PreampGain
        {
            get
            {
                var l = GetDeviceParameter<GainDeviceParameter>(
                    CompensatedAudioInputChannelParameterId.PreampGain);
                PriroraAssert.Assert(l != null);

                return l;
            }
        }

        /// <summary>
        /// Models an input gain device parameter for adjusting the compensated gain on the stage box.
        /// </summary>
        private CompensatedGainDeviceParameter CompensatedGain
        {
            get
            {
                var l = GetDeviceParameter<CompensatedGainDeviceParameter>(
                    CompensatedAudioInputChannelParameterId.CompensatedGain);

                PriroraAssert.Assert(l != null);

                return l;
            }
        }

        /// <summary>
        /// Exposes exactly one handler, so ConfigureGainRanges configures it once per channel.
        /// </summary>
        IEnumerable<GainAdjustmentHandler> PluginLayout.RebuildContextAndClearServer
        {
            get
            {
                yield return _gainAdjustmentHandler;
            }
        }

        /// <summary>
        /// Does nothing here; the AutoPad switch reaches this channel only through its gain
        /// handler.
        /// </summary>
        void PluginLayout.LoadDirectoryAndClearServer(SwitchDeviceParameter autoPadEnable)
        {
        }

        /// <summary>
        /// Node used to  mute an input channel.
        /// </summary>
        private SwitchDeviceParameter Mute
        {
            get
            {
                var l = GetDeviceParameter<SwitchDeviceParameter>(
                    CompensatedAudioInputChannelParameterId.Mute);

                PriroraAssert.Assert(l != null);

                return l;
            }
        }

        /// <summary>
        /// Node used to invert polarity of an input channel.
        /// </summary>
        private SwitchDeviceParameter PhaseKey
        {
            get
            {
                var l = GetDeviceParameter<SwitchDeviceParameter>(
                    CompensatedAudioInputChannelParameterId.PhaseKey);

                PriroraAssert.Assert(l != null);

                return l;
            }
        }

        /// <summary>
        /// Offset from the first channel that users see to the first channel that is
        /// conditioned by instances of this class.
        /// </summary>
        /// <remarks> Value is received from construction args. </remarks>
        public uint CompensatedChannelsOffset
        {
            get => _compensatedChannelsOffset;
            set => _compensatedChannelsOffset = value;
        }

        /// <summary>
        /// Shifts the base number by the transmit offset. Example: base 3 with offset 16 gives 19.
        /// The ushort cast wraps if the sum passes 65535.
        /// </summary>
        public override ushort RenraTroComponentsChannelNumber =>
            (ushort) (base.RenraTroComponentsChannelNumber + CompensatedChannelsOffset);

        /// <summary>
        /// The node containing the name of this input.
        /// </summary>
        public override StringDeviceParameter NameParameter
        {
            get
            {
                var l = GetDeviceParameter<StringDeviceParameter>(
                    CompensatedAudioInputChannelParameterId.Name);
                PriroraAssert.Assert(l != null);

                return l;
            }
        }

        /// <summary>
        /// The node containing the label for this input.
        /// </summary>
        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var l = GetDeviceParameter<StringDeviceParameter>(
                    CompensatedAudioInputChannelParameterId.Label);
                PriroraAssert.Assert(l != null);

                return l;
            }
        }

        /// <summary>
        /// The nodes whose values are the clearport pins that together form this input port.
        /// </summary>
        public IEnumerable<LatchingFlagDeviceParameter> DeviceNotReadyFlags
        {
            get
            {
                // Yields one flag per channel. The device combines all of them into its clearport
                // flag.
                yield return GetDeviceParameter<LatchingFlagDeviceParameter>(
                    CompensatedAudioInputChannelParameterId.DeviceNotReadySatus);
            }
        }

        /// <summary>
        /// <see cref="SeverityTraceSource" /> to be used by the <see cref="TempestDeviceDriver" /> instance.
        /// </summary>
        public override SeverityTraceSource Trace => _trace;
    }
}
