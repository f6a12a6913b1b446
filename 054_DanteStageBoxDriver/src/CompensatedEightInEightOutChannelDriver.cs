/*
 * Builds the per-channel drivers for a compensated analogue input stage box. Each driver fetches
 * its device parameters (gain, pad-compensated gain, pad, phantom power, name, label and
 * gain-compensation reset) by id from the base driver, and asserts that each one exists. The
 * constructor wires a single gain adjustment handler across both gain parameters. It also attaches
 * the audition, mic-mode and auto-pad read-only handlers and a local ownership enforcer, then
 * refreshes the name. Dispose releases these objects before handing off to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.DanteStageBox;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Driver that contains the parameters for an input channel device on a Compensated Analogue Input.
    /// </summary>
    internal sealed class CompensatedEightInEightOutChannelDriver : AnalogueInputBaseDriver<AnalogueInputParameterId>, IOwnable, IGainAdjustmentHandlerProvider
    {
        /// <summary>
        /// One handler drives both Gain and CompensatedGain; it is exposed through
        /// IGainAdjustmentHandlerProvider and disposed in Dispose.
        /// </summary>
        private readonly GainAdjustmentHandler compensatedGain;
        private readonly IDisposable auditionAuto;
        private readonly IDisposable micModeAuto;
        /// <summary>
        /// Kept with its concrete type, unlike the two IDisposable handlers, because
        /// SetAutoPadParameter forwards to it.
        /// </summary>
        private readonly AutoPadReadOnlyHandler<AnalogueInputParameterId> autoPad;
        private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> ownershipEnforcer;

        private CompensatedEightInEightOutChannelDriver(
            Slot slot,
            int channelIndex)
            : base(slot, channelIndex)
        {
            // The Gain and CompensatedGain getters assert non-null, so the parameters must already
            // be registered by the base constructor when this runs.
            this.compensatedGain = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter> { this.Gain, this.CompensatedGain },
                MicGain.ConfigureMicGainRange);
            // The pad switch is passed together with the value -20 and the phantom power switch as
            // modifiers of this handler's gain range.
            this.compensatedGain.ConfigureChannelGainRangeModifiers(this.Pad, -20f, this.PhantomPower);

            this.auditionAuto = new AuditionAutoReadOnlyHandler<AnalogueInputParameterId>(this);
            this.micModeAuto = new MicModeAutoReadOnlyHandler<AnalogueInputParameterId>(this);
            this.autoPad = new AutoPadReadOnlyHandler<AnalogueInputParameterId>(this);

            // This enforcer supplies the context returned by IOwnable.OwnershipContext.
            this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer();

            // Runs last, after every handler and the ownership enforcer are in place.
            this.RefreshName();
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("DanteStageBox.Driver.UncompensatedInputChannelDriver");

        public static CompensatedEightInEightOutChannelDriver[] Build(Slot slot, ushort channelCount)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            // Channel indices are 1-based, so a channelCount of 8 yields drivers for indices 1 to
            // 8. A count of 0 gives an empty array, which still passes both asserts.
            var result = Enumerable.Range(start: 1, count: channelCount).Select(channelIndex => new CompensatedEightInEightOutChannelDriver(slot, channelIndex)).ToArray();
            PriroraAssert.Assert(result.Length == channelCount, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(result, driver => driver != null), "One or more result entries are null.");

            return result;
        }

        /// <summary>
        /// Gets the gain.
        /// </summary>
        public GainDeviceParameter Gain
        {
            get
            {
                GainDeviceParameter result = base.GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.Gain);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public override StringDeviceParameter NameParameter
        {
            get
            {
                StringDeviceParameter result = base.GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Name);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        /// <summary>
        /// Gets the label.
        /// </summary>
        public override StringDeviceParameter LabelParameter
        {
            get
            {
                StringDeviceParameter result = base.GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Description);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        /// <summary>
        /// Gets the compensated gain.
        /// </summary>
        private CompensatedGainDeviceParameter CompensatedGain
        {
            get
            {
                CompensatedGainDeviceParameter result = base.GetDeviceParameter<CompensatedGainDeviceParameter>(AnalogueInputParameterId.PadCompensatedGain);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        /// <inheritdoc cref="IGainAdjustmentHandlerProvider" />
        IEnumerable<GainAdjustmentHandler> IGainAdjustmentHandlerProvider.GainAdjustmentHandlers
        {
            // The iterator yields the single compensated gain handler, so each enumeration sees
            // exactly one element.
            get { yield return this.compensatedGain; }
        }

        /// <inheritdoc cref="IGainAdjustmentHandlerProvider" />
        void IGainAdjustmentHandlerProvider.SetAutoPadParameter(SwitchDeviceParameter autoPadParameter)
        {
            this.autoPad.SetAutoPadParameter(autoPadParameter);
        }

        /// <summary>
        /// Gets the pad.
        /// </summary>
        private SwitchDeviceParameter Pad
        {
            get
            {
                SwitchDeviceParameter result = base.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.Pad);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        /// <summary>
        /// Gets the phantom power.
        /// </summary>
        private SwitchDeviceParameter PhantomPower
        {
            get
            {
                SwitchDeviceParameter result = base.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.PhantomPower);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        /// <summary>
        /// Gets the reset compensation gain based on the input mode.
        /// </summary>
        public ResetGainCompensationDeviceParameter ResetGainCompensation
        {
            get
            {
                // The mode is read again on every get, so the result follows the current input
                // mode. Mic selects the mic reset parameter, and every other mode selects the line
                // reset parameter.
                ResetGainCompensationDeviceParameter result = (AnalogueInputMode)base.GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.Mode).Value == AnalogueInputMode.Mic
                    ? base.GetDeviceParameter<ResetGainCompensationDeviceParameter>(AnalogueInputParameterId.MicGainCompensationReset)
                    : base.GetDeviceParameter<ResetGainCompensationDeviceParameter>(AnalogueInputParameterId.LineGainCompensationReset);

                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        /// <inheritdoc cref="AnalogueInputBaseDriver{T}" />
        public override SeverityTraceSource Trace
        {
            get { return traceSource; }
        }

        /// <inheritdoc cref="IOwnable" />
        IOwnershipContext IOwnable.OwnershipContext
        {
            // Ownership queries are delegated to the enforcer built in the constructor.
            get { return this.ownershipEnforcer.OwnershipContext; }
        }

        /// <summary>
        /// Frees the microphone.
        /// </summary>
        /// <param name="disposing">Indicates whether or not the object should clean up managed references.</param>
        protected override void Dispose(bool disposing)
        {
            // The finally block makes base.Dispose run even if one of the handler disposals
            // throws.
            try
            {
                // Managed handlers are released only on an explicit dispose, not when disposing is
                // false.
                if (disposing)
                {
                    this.autoPad.Dispose();
                    this.micModeAuto.Dispose();
                    this.auditionAuto.Dispose();
                    this.ownershipEnforcer.Dispose();
                    this.compensatedGain.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
