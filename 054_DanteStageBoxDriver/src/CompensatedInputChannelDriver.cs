/*
 * Drives one compensated analogue input channel, whose mic gain exists as two device parameters:
 * the plain mic gain and the compensated mic gain. Both parameters share one GainAdjustmentHandler
 * that sets their range through MicGain.ConfigureMicGainRange. The handler also gets channel-level
 * range modifiers from the trim and master-trim switches. CreateChannels builds the drivers for
 * channel indices 1 to count and gives each the Dante transmit range's starting offset, which is
 * added to the channel number the driver reports. Through ClientSettingsEditorSerializer the
 * driver yields its handler, so ApplyGainConditioning can add device-level modifiers to the same
 * object.
 */
using System.Collections.Generic;
using System.Linq;
using DanteStageBox.Driver;
using JetBrains.Annotations;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class CompensatedInputChannelDriver : InputChannelDriver<CompensatedAudioInputChannelParameterId>, ClientSettingsEditorSerializer
    {
        #region Fields

        /// <summary>
        /// One handler covers both gain parameters and is yielded by
        /// RemoveCommandAndReplaceBuilder, so device-level modifiers added later land on the
        /// handler the constructor configured.
        /// </summary>
        private readonly GainAdjustmentHandler gainAdjustmentHandler;
        /// <summary>
        /// Zero until CreateChannels sets it; added to the base channel number in
        /// RenraTroComponentsChannelNumber.
        /// </summary>
        private uint compensatedChannelsOffset;

        #endregion

        #region Construction and destruction

        /// <summary>
        /// Private so that instances come only from CreateChannels; it passes true to the base
        /// constructor, where the two-argument InputChannelDriver constructor passes false.
        /// </summary>
        private CompensatedInputChannelDriver([NotNull] Slot slot, int channelIndex)
            : base(slot, channelIndex, true)
        {
            // The gain parameter getters assert non-null, so these parameters must already exist
            // when the base constructor returns; otherwise the asserts fire here.
            gainAdjustmentHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter>
                {
                    MicGainParameter,
                    CompensatedMicGainParameter
                },
                MicGain.ConfigureMicGainRange);

            // The value -20 goes with the trim switch, while the master-trim switch is passed
            // without a value of its own.
            gainAdjustmentHandler.ConfigureChannelGainRangeModifiers(MicGainIsTrimParameter, -20, MicGainIsMasterTrimParameter);

            RefreshName();
        }

        #endregion

        #region Private properties

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteStageBox.Driver.CompensatedInputChannelDriver");

        /// <summary>
        /// Each parameter getter here looks its parameter up by id on every call rather than
        /// caching it, and asserts that it was found.
        /// </summary>
        public GainDeviceParameter MicGainParameter
        {
            get
            {
                var parameter = GetDeviceParameter<GainDeviceParameter>(CompensatedAudioInputChannelParameterId.MicGain);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }

        private CompensatedGainDeviceParameter CompensatedMicGainParameter
        {
            get
            {
                var parameter = GetDeviceParameter<CompensatedGainDeviceParameter>(CompensatedAudioInputChannelParameterId.CompensatedMicGain);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }

        /// <summary>
        /// Yields exactly one handler; ApplyGainConditioning walks this sequence to attach the
        /// device's auto-pad and operating-level modifiers.
        /// </summary>
        IEnumerable<GainAdjustmentHandler> ClientSettingsEditorSerializer.RemoveCommandAndReplaceBuilder
        {
            get
            {
                yield return gainAdjustmentHandler;
            }
        }

        /// <summary>
        /// Left empty, so for this channel ApplyGainConditioning acts only through the handler
        /// loop.
        /// </summary>
        void ClientSettingsEditorSerializer.AddEditorAndReplaceBuilder(SwitchDeviceParameter autoPadEnable)
        {
        }

        [NotNull]
        private SwitchDeviceParameter MicGainIsTrimParameter
        {
            get
            {
                var parameter = GetDeviceParameter<SwitchDeviceParameter>(CompensatedAudioInputChannelParameterId.MicGainIsTrim);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }

        [NotNull]
        private SwitchDeviceParameter MicGainIsMasterTrimParameter
        {
            get
            {
                var parameter = GetDeviceParameter<SwitchDeviceParameter>(CompensatedAudioInputChannelParameterId.MicGainIsMasterTrim);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }

        public uint CompensatedChannelsOffset
        {
            get
            {
                return compensatedChannelsOffset;
            }

            set
            {
                compensatedChannelsOffset = value;
            }
        }

        #endregion

        #region Public abstract properties

        /// <summary>
        /// The uint sum is cast back to ushort, so it wraps past 65535; for example, a base number
        /// of 3 with an offset of 16 reports 19.
        /// </summary>
        public override ushort RenraTroComponentsChannelNumber => (ushort)(base.RenraTroComponentsChannelNumber + CompensatedChannelsOffset);

        public override StringDeviceParameter NameParameter
        {
            get
            {
                var parameter = GetDeviceParameter<StringDeviceParameter>(CompensatedAudioInputChannelParameterId.Name);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var parameter = GetDeviceParameter<StringDeviceParameter>(CompensatedAudioInputChannelParameterId.Label);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }

        public override SeverityTraceSource Trace => trace;

        #endregion

        #region Public static methods

        /// <summary>
        /// Only the transmit range's starting offset is used from danteChannelRanges; indices run
        /// from 1 to count, so a count of 0 returns an empty array.
        /// </summary>
        [NotNull]
        [ItemNotNull]
        public static CompensatedInputChannelDriver[] CreateChannels([NotNull] Slot slot, ushort count, [NotNull] DanteChannelRanges danteChannelRanges)
        {
            var factory = new ChannelFactory
            {
                slot = slot
            };

            PriroraAssert.Assert(factory.slot != null, "slot != null");
            PriroraAssert.Assert(danteChannelRanges != null, "danteChannelRange != null");

            factory.startingOffset = danteChannelRanges.TxChannels.StartingOffset;

            // ToArray forces every driver to be created before the asserts run; for example, a
            // count of 4 builds indices 1, 2, 3 and 4, all with the same offset.
            var returnValue = Enumerable
                .Range(1, count)
                .Select(factory.Create)
                .ToArray();

            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, c => c != null), "One or more result entries are null.");

            return returnValue;
        }

        #endregion

        /// <summary>
        /// Holds the slot and the offset, so that Create can be passed to Select as a method group.
        /// </summary>
        private sealed class ChannelFactory
        {
            public Slot slot;
            public uint startingOffset;

            [NotNull]
            public CompensatedInputChannelDriver Create(int channelIndex)
            {
                return new CompensatedInputChannelDriver(slot, channelIndex)
                {
                    CompensatedChannelsOffset = startingOffset
                };
            }
        }
    }
}
