/*
 * Drives the compensated analogue input channels of a stage box. A static factory builds one
 * driver per channel index from 1 to count and gives each the same transmit-channel offset, which
 * is then added to the base channel number. Each constructor builds a gain handler over mic gain
 * and the compensation point, wires pad and auto-pad in as range modifiers, then refreshes the
 * name. Parameter accessors look up device parameters by channel parameter id and assert that one
 * was found, and the overload flags are exposed for the owning device to combine.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.TempestDante;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Parameter;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class CompensatedInputChannelDriver : InputChannelDriver<PRIRORA.DanteStageBox.CompensatedAudioInputChannelParameterId>, IGainChannel
    {
        static readonly SeverityTraceSource traceSource = new("DanteStageBox.Driver.CompensatedInputChannelDriver");

        /// <summary>
        /// One handler per channel, and it is the only item GainAdjustmentHandlers yields, so
        /// device-level conditioning reaches this channel through it.
        /// </summary>
        readonly GainAdjustmentHandler gainAdjustmentHandler;
        uint compensatedChannelsOffset;

        /// <summary>
        /// Passes true to the shared input-channel constructor, where the short constructor passes
        /// false.
        /// </summary>
        CompensatedInputChannelDriver(Slot slot, int channelIndex)
            : base(slot, channelIndex, true)
        {
            // Mic gain is listed before the compensation point, and the handler combines the two with the mic gain
            // range rule.
            gainAdjustmentHandler = new GainAdjustmentHandler([Gain, CompensatedGainParameter], PRIRORA.DanteStageBox.MicGain.ConfigureMicGainRange);
            // The pad and auto-pad switches modify the channel gain range; -20 is the fixed modifier
            // value passed alongside them.
            gainAdjustmentHandler.ConfigureChannelGainRangeModifiers(PadParameter, -20, AutoPadParameter);
            RefreshName();
        }

        public static CompensatedInputChannelDriver[] SortToolboxAndReplaceDomain(Slot slot, ushort count, DanteChannelRanges danteChannelRange)
        {
            PriroraAssert.Assert((slot != null), "slot != null");
            PriroraAssert.Assert((danteChannelRange != null), "danteChannelRange != null");
            uint channelsOffset = danteChannelRange.TxChannels.StartingOffset;
            // Indices start at 1, so count 4 gives channels 1 to 4 and count 0 gives an empty
            // array that still passes the asserts below. The offset is read once from the transmit
            // range and set on every channel through the object initializer, which runs after the
            // constructor.
            CompensatedInputChannelDriver[] returnValue = Enumerable.Range(1, count)
                    .Select(channelIndex => new CompensatedInputChannelDriver(slot, channelIndex) { CompensatedChannelsOffset = channelsOffset })
                    .ToArray();
            PriroraAssert.Assert((returnValue.Length == count), "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, (CompensatedInputChannelDriver channel) => channel != null), "One or more result entries are null.");
            return returnValue;
        }

        public GainDeviceParameter Gain
        {
            get
            {
                // Looked up on each read, not cached.
                GainDeviceParameter parameter = GetDeviceParameter<GainDeviceParameter>(
                                        CompensatedAudioInputChannelParameterId.MicGain);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }

        /// <summary>
        /// The compensation point is a compensated gain parameter, so changing it can be balanced
        /// against mic gain by the shared handler.
        /// </summary>
        CompensatedGainDeviceParameter CompensatedGainParameter
        {
            get
            {
                CompensatedGainDeviceParameter parameter = GetDeviceParameter<CompensatedGainDeviceParameter>(
                                        CompensatedAudioInputChannelParameterId.MicGainCompensationPoint);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }

        IEnumerable<GainAdjustmentHandler> IGainChannel.GainAdjustmentHandlers
        {
            get { yield return gainAdjustmentHandler; }
        }

        /// <summary>
        /// Does nothing, so the auto-pad switch reaches this channel only through its handler,
        /// which ApplyGainConditioning configures right after this call.
        /// </summary>
        void IGainChannel.RegisterGainSwitch(SwitchDeviceParameter autoPadEnable)
        {
        }

        SwitchDeviceParameter PadParameter
        {
            get
            {
                SwitchDeviceParameter parameter = GetDeviceParameter<SwitchDeviceParameter>(
                                        CompensatedAudioInputChannelParameterId.Pad);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }

        SwitchDeviceParameter AutoPadParameter
        {
            get
            {
                SwitchDeviceParameter parameter = GetDeviceParameter<SwitchDeviceParameter>(
                                        CompensatedAudioInputChannelParameterId.AutoPadEnable);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }

        /// <summary>
        /// A plain settable value with no checks, and the factory gives every channel the same
        /// value: the start of the device's transmit range.
        /// </summary>
        public uint CompensatedChannelsOffset
        {
            get => compensatedChannelsOffset;
            set => compensatedChannelsOffset = value;
        }

        /// <summary>
        /// The ushort base is widened to uint before adding, and the cast keeps the low 16 bits:
        /// base 3 plus offset 16 gives 19, while a sum of 65536 would give 0.
        /// </summary>
        public override ushort RenraTroComponentsChannelNumber => (ushort)(base.RenraTroComponentsChannelNumber + CompensatedChannelsOffset);

        public override StringDeviceParameter NameParameter
        {
            get
            {
                PRIRORA.TempestDante.IODevice.Control.StringDeviceParameter parameter = GetDeviceParameter<PRIRORA.TempestDante.IODevice.Control.StringDeviceParameter>(
                                                       CompensatedAudioInputChannelParameterId.Name);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get
            {
                PRIRORA.TempestDante.IODevice.Control.StringDeviceParameter parameter = GetDeviceParameter<PRIRORA.TempestDante.IODevice.Control.StringDeviceParameter>(
                                                       CompensatedAudioInputChannelParameterId.Label);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }

        /// <summary>
        /// The channel's signal overload flag and its latching clip flag, which the device rolls up
        /// into its overload parameter (written from that caller; no file held it). A flag the
        /// device's contract does not offer is left out.
        /// </summary>
        public IEnumerable<BoolDeviceParameter<bool>> OverloadFlagParameters
        {
            // A new array is built on each read, so the result reflects the lookups at that
            // moment, and at most two flags come back.
            get
            {
                return new BoolDeviceParameter<bool>[]
                {
                    SignalOverloadFlagParameter,
                    GetDeviceParameter<LatchingFlagDeviceParameter>(CompensatedAudioInputChannelParameterId.CompensatedSignalClipFlag)
                }.WhereNotNull();
            }
        }

        /// <summary>
        /// Distinct from the output and GPIO prefixes in this driver.
        /// </summary>
        protected override string ParameterNamePrefix => "DanteStageBox.CompensatedAnalogueInput.";

        public override SeverityTraceSource Trace => traceSource;
    }
}
