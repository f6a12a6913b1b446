/*
 * Provides one analogue input channel of a stage-box driver, with its trim, compensated-trim, pad,
 * vintage, mode and gain-compensation parameters looked up by AnalogueInputParameterId. Channels
 * are only made through EditToolboxAndJoinDirectory, which numbers them from 1. Each constructor
 * wires a gain adjustment handler over the trim-control and compensated-trim parameters and
 * attaches audition, mic-mode and auto-pad read-only handlers plus a local ownership enforcer.
 * Through StoreSet, the owning driver reads the gain handler and later supplies the auto-pad
 * switch. Dispose releases these helpers before the base class is disposed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.WelveZo;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.DanteStageBox.Driver.Construction.Configuration;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.ValueTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Parameter;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class MemoryStream : ClientSite<AnalogueInputParameterId>, IOwnable, StoreSet
    {
        [NotNull]
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("DanteStageBox.Driver.UncompensatedInputChannelDriver");

        [NotNull]
        private readonly GainAdjustmentHandler gainAdjustmentHandler;
        [NotNull]
        private readonly IDisposable auditionAutoReadOnlyHandler;
        [NotNull]
        private readonly IDisposable micModeAutoReadOnlyHandler;
        [NotNull]
        private readonly AutoPadReadOnlyHandler<AnalogueInputParameterId> autoPadReadOnlyHandler;
        [NotNull]
        private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> ownershipEnforcer;

        /// <summary>
        /// The property getters used below run inside this constructor, so every parameter they
        /// fetch must already be retrievable once the base constructor returns; otherwise their
        /// non-null asserts fire during construction.
        /// </summary>
        private MemoryStream(
            [NotNull] Slot slot,
            int channelNumber,
            [NotNull] ResourceImporter resources)
            : base(slot, channelNumber, resources.ParameterRangeBuilder)
        {
            // The handler adjusts both the trim-control and the compensated-trim parameters
            // together, using MicGain.ConfigureMicGainRange for ranges and the supplied thread
            // context provider.
            gainAdjustmentHandler =
                new GainAdjustmentHandler(
                    new List<DecibelValueDeviceParameter>
                        {
                            NavigateConnectionAndJoinDirectory,
                            CompensatedGainParameter 
                        },
                    MicGain.ConfigureMicGainRange,
                    resources.ThreadContextProvider);
            // The pad switch, the value -20.0f and the vintage switch are handed to the handler as
            // the modifiers of the channel gain range.
            gainAdjustmentHandler.ConfigureChannelGainRangeModifiers(
                PadSwitch,
                -20.0f,
                VintageSwitch);

            auditionAutoReadOnlyHandler =
                new AuditionAutoReadOnlyHandler<AnalogueInputParameterId>(this);
            micModeAutoReadOnlyHandler = new MicModeAutoReadOnlyHandler<AnalogueInputParameterId>(this);
            autoPadReadOnlyHandler = new AutoPadReadOnlyHandler<AnalogueInputParameterId>(this);
            // Built after the read-only handlers, so the enforcer is created on a channel whose
            // other helpers are already attached.
            ownershipEnforcer =
                this.BuildLocalOwnershipEnforcer();
            RefreshName();
        }

        /// <summary>
        /// Creates one channel for each number from 1 to count inclusive, so count 8 gives channels
        /// 1 to 8 and count 0 gives an empty array.
        /// </summary>
        [NotNull]
        public static MemoryStream[] EditToolboxAndJoinDirectory(
            [NotNull] ResourceImporter resources,
            [NotNull] Slot slot,
            ushort count)
        {
            PriroraAssert.Assert(resources != null, "resources != null");
            PriroraAssert.Assert(slot != null, "slot != null");

            MemoryStream[] channels =
                Enumerable.Range(1, count)
                    .Select(channelNumber => new MemoryStream(slot, channelNumber, resources))
                    .ToArray();
            // The asserts check only what Range and Select already produce: the requested length
            // and no null entries.
            PriroraAssert.Assert(channels.Length == count, "retVal.Length == count");
            PriroraAssert.Assert(
                PriroraAssert.ForAll(
                    channels,
                    channel => channel != null),
                "One or more result entries are null.");
            return channels;
        }

        [NotNull]
        protected override StringDeviceParameter DetachAndJoinDirectory
        {
            get
            {
                // The base class reads this string parameter through the Trim id.
                StringDeviceParameter parameter =
                    GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Trim);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }

        [NotNull]
        public GainDeviceParameter NavigateConnectionAndJoinDirectory
        {
            get
            {
                GainDeviceParameter parameter =
                    GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.TrimControl);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }

        [NotNull]
        IEnumerable<GainAdjustmentHandler> StoreSet.DisableQueueAndJoinDirectory
        {
            // As an iterator, this yields exactly one handler, and only when the sequence is
            // enumerated.
            get { yield return gainAdjustmentHandler; }
        }

        void StoreSet.InsertDirectoryAndJoinDirectory(SwitchDeviceParameter autoPadParameter)
        {
            // The auto-pad switch is not known at construction and is passed in afterwards by the
            // code holding the channel as a StoreSet.
            autoPadReadOnlyHandler.SetAutoPadParameter(autoPadParameter);
        }

        [NotNull]
        private CompensatedGainDeviceParameter CompensatedGainParameter
        {
            get
            {
                CompensatedGainDeviceParameter parameter =
                    GetDeviceParameter<CompensatedGainDeviceParameter>(
                        AnalogueInputParameterId.CompensatedTrimControl);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }

        [NotNull]
        private SwitchDeviceParameter PadSwitch
        {
            get
            {
                SwitchDeviceParameter parameter =
                    GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.UPad1);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }

        [NotNull]
        private SwitchDeviceParameter VintageSwitch
        {
            get
            {
                SwitchDeviceParameter parameter =
                    GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.Vintage);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }

        [NotNull]
        public ResetGainCompensationDeviceParameter RegisterAssemblyAndJoinDirectory
        {
            get
            {
                // The mode is re-read on every access. A channel in Line mode returns the line
                // compensation parameter, and any other mode returns the mic one, so the result
                // changes when the mode parameter changes.
                ResetGainCompensationDeviceParameter parameter =
                    GetDeviceParameter<AnalogueInputModeDeviceParameter>(
                            AnalogueInputParameterId.ModeDpId)
                        .Value == AnalogueInputMode.Line
                        ? GetDeviceParameter<ResetGainCompensationDeviceParameter>(
                            AnalogueInputParameterId.GainCompensationInLineDpId)
                        : GetDeviceParameter<ResetGainCompensationDeviceParameter>(
                            AnalogueInputParameterId.GainCompensationInMicDpId);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }

        [NotNull]
        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        /// <summary>
        /// Explicit implementation that hands out the enforcer's context, so ownership is tracked
        /// per channel.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext
        {
            get { return ownershipEnforcer.OwnershipContext; }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Helpers are released only on an explicit dispose, not on the finalizer path.
                if (disposing)
                {
                    autoPadReadOnlyHandler.Dispose();
                    micModeAutoReadOnlyHandler.Dispose();
                    auditionAutoReadOnlyHandler.Dispose();
                    ownershipEnforcer.Dispose();
                    gainAdjustmentHandler.Dispose();
                }
            }
            finally
            {
                // The finally block makes sure the base class is disposed even if a helper's
                // Dispose throws.
                base.Dispose(disposing);
            }
        }
    }
}
