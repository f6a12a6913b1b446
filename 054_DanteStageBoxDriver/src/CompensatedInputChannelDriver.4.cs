/*
 * Drives one transmitted input channel that carries both a raw and a compensated gain parameter.
 * Build creates the channels numbered from one, each shifted by the transmit-channel starting
 * offset. The constructor pairs each gain parameter with the mute-reflections switch in its own
 * converter, and the gain-conditioning pass reaches those two converters through the settings
 * interface while the auto-pad edit is ignored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using PRIRORA.Severity;
using PRIRORA.DanteStageBox;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DanteStageBox.Driver
{
    sealed class CompensatedInputChannelDriver : InputChannelDriver<CompensatedAudioInputChannelParameterId>, TemplateSettings
    {
        /// <summary>
        /// Pairs the raw gain parameter with the mute-reflections switch and is yielded first by
        /// the converter enumeration.
        /// </summary>
        readonly NetworkConverter rawGainConverter;
        readonly NetworkConverter compensatedGainConverter;
        uint compensatedChannelsOffset;

        CompensatedInputChannelDriver(Slot slot, int number, ParameterRangeBuilder rangeBuilder)
            : base(slot, number, rangeBuilder)
        {
            rawGainConverter = new NetworkConverter(CopyGroupAndClearCommand, MuteReflectionsState);
            compensatedGainConverter = new NetworkConverter(CompensatedGain, MuteReflectionsState);

            // Writes the initial name before any browsing channel is assigned, so it comes from
            // DanteDeviceIO or falls back to the channel number.
            RefreshName();
        }

        static readonly SeverityTraceSource trace =
            new SeverityTraceSource("DanteStageBox.Driver.CompensatedInputChannelDriver", true);

        public static CompensatedInputChannelDriver[] Build(ResourceImporter importer, Slot slot, ushort count, DanteChannelRanges ranges)
        {
            // Read once, so every channel in the slot gets the same offset. For example, a count
            // of 4 and a starting offset of 16 give channels 1 to 4, each reporting its base
            // channel number plus 16.
            uint offset = ranges.TxChannels.StartingOffset;
            return Enumerable.Range(1, count).Select(CreateChannel).ToArray();


            CompensatedInputChannelDriver CreateChannel(int number)
            {
                return new CompensatedInputChannelDriver(slot, number, importer.ParameterRangeBuilder){CompensatedChannelsOffset = offset};
            }
        }

        public GainDeviceParameter CopyGroupAndClearCommand => GetDeviceParameter<GainDeviceParameter>(CompensatedAudioInputChannelParameterId.RawAudio);

        CompensatedGainDeviceParameter CompensatedGain => GetDeviceParameter<CompensatedGainDeviceParameter>(CompensatedAudioInputChannelParameterId.CompensatedAudio);

        IEnumerable<NetworkConverter> TemplateSettings.DisconnectSymbolAndClearCommand
        {
            // Yields the same two converter instances on every enumeration, with the raw converter
            // first.
            get { yield return rawGainConverter; yield return compensatedGainConverter; }
        }

        /// <summary>
        /// Does nothing, so the auto-pad switch that ApplyGainConditioning passes in has no effect
        /// on this channel type.
        /// </summary>
        void TemplateSettings.EditTeltanexAndClearCommand(SwitchDeviceParameter autoPadEnable)
        {
        }

        SwitchDeviceParameter MuteReflectionsState => GetDeviceParameter<SwitchDeviceParameter>(CompensatedAudioInputChannelParameterId.AudioMuteReflectionsState);

        public uint CompensatedChannelsOffset
        {
            get { return compensatedChannelsOffset; }
            set { compensatedChannelsOffset = value; }
        }
        public override ushort RenraTroComponentsChannelNumber => (ushort)(base.RenraTroComponentsChannelNumber + CompensatedChannelsOffset);
        protected override StringDeviceParameter NameParameter => GetDeviceParameter<StringDeviceParameter>(CompensatedAudioInputChannelParameterId.AudioChannelString);

        public IEnumerable<LatchingFlagDeviceParameter> AccessModeFlags
        {
            get { yield return GetDeviceParameter<LatchingFlagDeviceParameter>(CompensatedAudioInputChannelParameterId.AccessMode); }
        }

        public override SeverityTraceSource Trace => trace;
    }

}
