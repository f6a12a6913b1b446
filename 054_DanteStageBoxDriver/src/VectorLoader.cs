/*
 * Models one analogue input channel. A static method creates a numbered array of channels for a
 * slot, and each channel reads its name, label, gain, pad, phantom, mode and compensation
 * parameters by id from the base parameter store. The constructor wires a gain adjustment handler
 * over the gain and external gain parameters, along with read-only and ownership handlers that
 * Dispose later releases. The auto pad parameter is supplied from outside through PluginLayout
 * after construction, and ownership queries are forwarded to the local enforcer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.WelveZo;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class VectorLoader : XmlFileConverter<AnalogueInputParameterId>, IOwnable, PluginLayout
    {
        /// <summary>
        /// Static, so every channel instance reports through this one source.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("DanteStageBox.Driver.UncompensatedInputChannelDriver");

        static public VectorLoader[] RegisterReferenceAndClearServer(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            // Channel numbers start at 1, so a count of 8 yields channels 1 to 8 and a count of 0
            // yields an empty array.
            var returnValue = Enumerable.Range(1, count).Select(
                x => new VectorLoader(slot, x)).
                ToArray();

            // Together with the next assert, this confirms there is one non-null channel for each
            // requested number before the array is returned.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count" );
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, x => x != null), "One or more result entries are null.");
            return returnValue;
        }



        /// <summary>
        /// The parameter containing the analogue input channel name.
        /// </summary>
        public override StringDeviceParameter NameParameter
        {
            get
            {
                var returnValue = GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Name);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// The parameter containing the analogue input channel label.
        /// </summary>
        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var returnValue = GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Label);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;

            }
        }


        /// <summary>
        /// The parameter that controls the gain of the analogue input channel.
        /// </summary>
        public GainDeviceParameter PrintFileAndClearServer
        {
            get
            {
                var returnValue = GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.Gain);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// An iterator that yields the single gain adjustment handler; it is evaluated lazily, each
        /// time the sequence is enumerated.
        /// </summary>
        IEnumerable<GainAdjustmentHandler> PluginLayout.RebuildContextAndClearServer
        {
            get
            {
                yield return gainAdjustmentHandler;
            }
        }

        /// <summary>
        /// Hands the device-wide auto pad switch to this channel's auto pad handler; the
        /// constructor does not set it, so it arrives only through this call.
        /// </summary>
        void PluginLayout.LoadDirectoryAndClearServer(SwitchDeviceParameter autoPadParameter)
        {
            autoPadReadOnlyHandler.SetAutoPadParameter(autoPadParameter);
        }

        private readonly GainAdjustmentHandler gainAdjustmentHandler;

        private readonly IDisposable auditionAutoReadOnlyHandler;

        private readonly IDisposable micModeAutoReadOnlyHandler;

        private readonly AutoPadReadOnlyHandler<AnalogueInputParameterId> autoPadReadOnlyHandler;

        private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> ownershipEnforcer;

        /// <summary>
        /// The parameter that controls the external gain of the analogue channel.
        /// </summary>
        private CompensatedGainDeviceParameter ExternalGainParameter
        {
            get
            {
                var returnValue = GetDeviceParameter<CompensatedGainDeviceParameter>(AnalogueInputParameterId.ExternalGain);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }
        /// <summary>
        /// Returns the parameter that controls the pad switch.
        /// </summary>
        private SwitchDeviceParameter PadEnableParameter
        {
            get
            {
                var returnValue = GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.PadEnable);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Returns the parameter that controls the phantom power switch.
        /// </summary>
        private SwitchDeviceParameter PhantomEnableParameter
        {
            get
            {
                var returnValue = GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.PhantomEnable);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Returns the gain compensation reset parameter for the current input mode.
        /// </summary>
        public ResetGainCompensationDeviceParameter FreeQueueAndClearServer
        {
            get
            {
                // Only Mode0 selects the Mode0 parameter; any other mode value selects the Mode1
                // parameter. The mode is read on every access, so the result always follows the
                // current mode.
                var returnValue = (AnalogueInputMode)GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.Mode).Value == AnalogueInputMode.Mode0 ?
                    GetDeviceParameter<ResetGainCompensationDeviceParameter>(AnalogueInputParameterId.MicGainCompensateMode0) :
                    GetDeviceParameter<ResetGainCompensationDeviceParameter>(AnalogueInputParameterId.MicGainCompensateMode1);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }



        protected override void Dispose(bool disposing)
        {
            try
            {
                // Handlers are released only on explicit disposal, not on the finalizer path.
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
                // In the finally block, so base disposal still runs if a handler disposal throws,
                // although that throw skips the handlers after it.
                base.Dispose(disposing);
            }
        }

        private VectorLoader(Slot slot, int channelNumber) :
            base(slot, channelNumber)
        {
            // The property getters used here need the base constructor to have created the
            // parameters. C# guarantees this by running base(slot, channelNumber) first, and each
            // getter asserts that its parameter is non-null.
            gainAdjustmentHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter>
                {
                    PrintFileAndClearServer,
                    ExternalGainParameter
                }, MicGain.ConfigureMicGainRange);
            // The pad switch, the value -20f and the phantom switch are passed, in that order, as
            // the gain range modifiers.
            gainAdjustmentHandler.ConfigureChannelGainRangeModifiers(
                PadEnableParameter,
                -20f,
                PhantomEnableParameter);
            auditionAutoReadOnlyHandler = new AuditionAutoReadOnlyHandler<AnalogueInputParameterId>(this);
            micModeAutoReadOnlyHandler = new MicModeAutoReadOnlyHandler<AnalogueInputParameterId>(this);
            autoPadReadOnlyHandler = new AutoPadReadOnlyHandler<AnalogueInputParameterId>(this);
            // IOwnable.OwnershipContext reads from this enforcer, so ownership queries depend on
            // construction reaching this line.
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
            // Runs last, after every handler is in place.
            RefreshName();
        }

        /// <summary>
        /// Returns the trace to use for debugging.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get { return traceSource; }
        }

        IOwnershipContext IOwnable.OwnershipContext
        {
            // Forwards to the enforcer created in the constructor rather than keeping a context of
            // its own.
            get { return ownershipEnforcer.OwnershipContext; }
        }
    }
}
