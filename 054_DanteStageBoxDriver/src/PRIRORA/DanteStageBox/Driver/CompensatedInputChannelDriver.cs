/*
 * Compensated analogue input channels. CreateChannels numbers channels from 1 and gives each the
 * starting offset of the transmit channel range. Each channel builds two mic gain range
 * controllers: one over the normal audio gain and one over the compensated gain. Both are driven
 * by the same digital-gain switch, so toggling it shifts both ranges. ApplyGainConditioning
 * reaches both controllers through GainRangeControllers. The channel number reported for RenraTro
 * components is shifted by the offset.
 */
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice.Construction;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class CompensatedInputChannelDriver : TransmittedAudioChannel<CompensatedAudioInputChannelParameterId>, IGainConditionedChannel
    {
        #region Construction/destruction

        /// <summary>
        /// Passes true for the flag that the three-argument base constructor passes as false.
        /// </summary>
        private CompensatedInputChannelDriver(Slot slot,
            int number,
            ParameterRangeBuilder parameterRangeBuilder)
            : base(slot, number, parameterRangeBuilder, true)
        {
            gainRangeController = new MicGainRangeController(AudioGain, DigitalGainEnabled);
            compensatedGainRangeController = new MicGainRangeController(CompensatedGain, DigitalGainEnabled);

            // Writes an initial name right away. CompensatedChannelsOffset is still zero here
            // because the object initializer in CreateChannels runs after the constructor, but the
            // name does not depend on it.
            RefreshName();
        }

        #endregion

        #region Functionality

        public static CompensatedInputChannelDriver[] CreateChannels(ResourceImporter resourceImporter,
            Slot slot,
            ushort channelCount,
            DanteChannelRanges channelRanges)
        {
            // The offset is read once and given to every channel created in this call.
            uint startingOffset = channelRanges.TxChannels.StartingOffset;

            // Produces channels numbered 1 through channelCount; a count of zero gives an empty
            // array.
            return Enumerable.Range(1, channelCount)
                    .Select(i => new CompensatedInputChannelDriver(slot, i, resourceImporter.ParameterRangeBuilder)
                    {
                        CompensatedChannelsOffset = startingOffset
                    }).ToArray();
        }

        private readonly MicGainRangeController gainRangeController;
        private readonly MicGainRangeController compensatedGainRangeController;
        public GainDeviceParameter AudioGain => GetDeviceParameter<GainDeviceParameter>(CompensatedAudioInputChannelParameterId.AudioGain);
        private CompensatedGainDeviceParameter CompensatedGain => GetDeviceParameter<CompensatedGainDeviceParameter>(CompensatedAudioInputChannelParameterId.CompensatedAudioGain);
        /// <summary>
        /// Yields the audio-gain controller first and then the compensated-gain one, so gain
        /// conditioning is applied to them in that order.
        /// </summary>
        IEnumerable<MicGainRangeController> IGainConditionedChannel.GainRangeControllers
        {
            get
            {
                yield return gainRangeController;
                yield return compensatedGainRangeController;
            }
        }
        void IGainConditionedChannel.ApplyAutoPadEnable(SwitchDeviceParameter autoPadEnable)
        {
            
        }
        private SwitchDeviceParameter DigitalGainEnabled => GetDeviceParameter<SwitchDeviceParameter>(CompensatedAudioInputChannelParameterId.AudioInputDigitalGainEnabled);
        private uint compensatedChannelsOffset;
        public uint CompensatedChannelsOffset
        {
            get => compensatedChannelsOffset;
            set => compensatedChannelsOffset = value;
        }

        /// <summary>
        /// Adds the offset to the base number, e.g. base 3 with offset 16 gives 19. In an unchecked
        /// context, the ushort cast keeps only the low 16 bits of a sum above 65535.
        /// </summary>
        public override ushort RenraTroComponentsChannelNumber => (ushort)(base.RenraTroComponentsChannelNumber + CompensatedChannelsOffset);
        protected override StringDeviceParameter NameDeviceParameter => GetDeviceParameter<StringDeviceParameter>(CompensatedAudioInputChannelParameterId.Name);
        /// <summary>
        /// Exposes exactly one latching flag, the channel's Clear parameter.
        /// </summary>
        public IEnumerable<LatchingFlagDeviceParameter> ClearFlags
        {
            get
            {
                yield return GetDeviceParameter<LatchingFlagDeviceParameter>(CompensatedAudioInputChannelParameterId.Clear);
            }
        }

        #endregion

        #region Overrides of Hardware

        /// <summary>
        /// This channel type traces to its own source rather than the shared driver source.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteStageBox.Driver.CompensatedInputChannelDriver");

        public override PRIRORA.Severity.SeverityTraceSource Trace => trace;

        #endregion
    }
}
