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
    /// Driver for a single channel of gain-compensated analogue input.
    /// </summary>
    internal sealed class CompensatedInputChannelDriver : AnalogueInputChannelDriverBase<AnalogueInputParameterId>, IOwnable, IAnalogueInputChannel
    {
        #region Class Data

        /// <summary>
        /// Trace source
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteStageBox.Driver.UncompensatedInputChannelDriver");

        #endregion // ~ Class Data

        #region Instance Data

        /// <summary>
        /// Handler adjusting the gain ranges of the analogue and compensation gains.
        /// </summary>
        private readonly GainAdjustmentHandler gainAdjustmentHandler;

        /// <summary>
        /// Handler making parameters read-only while auditioning.
        /// </summary>
        private readonly IDisposable auditionAutoReadOnlyHandler;

        /// <summary>
        /// Handler making parameters read-only depending on the mic mode.
        /// </summary>
        private readonly IDisposable micModeAutoReadOnlyHandler;

        /// <summary>
        /// Handler making parameters read-only while auto pad is active.
        /// </summary>
        private readonly AutoPadReadOnlyHandler<AnalogueInputParameterId> autoPadReadOnlyHandler;

        /// <summary>
        /// Enforces local ownership of this channel.
        /// </summary>
        private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> ownershipEnforcer;

        #endregion // ~ Instance Data

        #region Construction and Destruction

        /// <summary>
        /// Construct an array of CompensatedInputChannelDriver objects from a given slot topology.
        /// </summary>
        /// <param name="slot"> Topology to construct from </param>
        /// <param name="count"> Count of input channels to create </param>
        /// <returns> An array of CompensatedInputChannelDriver objects defined by the given parameters </returns>
        public static CompensatedInputChannelDriver[] CreateChannels(Slot slot, ushort count)
        {
            // Callers must pass a real slot; every created channel is bound to it and a null slot
            // would only fail later inside the base constructor.
            PriroraAssert.Assert(slot != null, "slot != null");

            // Channel numbers are one-based, so a count of 8 yields channels 1 to 8; a count of
            // zero yields an empty array.
            var returnValue =
                Enumerable.Range(1, count).Select(n => new CompensatedInputChannelDriver(slot, n)).ToArray();

            // The result must hold exactly one non-null driver per requested channel, in channel
            // order, because device-wide registration casts and indexes these entries.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null), "One or more result entries are null.");

            return returnValue;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="slot"> Slot hosting this channel </param>
        /// <param name="channel"> Device input channel </param>
        private CompensatedInputChannelDriver(Slot slot, int channel)
            : base(slot, channel)
        {
            // Both the analogue gain and the compensation gain share one range handler, so a range
            // change driven by coupling or phantom power is applied to the pair together and the
            // mic gain range is reconfigured through the callback.
            gainAdjustmentHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter> { AnalogueGain, CompensationGain },
                MicGain.ConfigureMicGainRange);

            // DC coupling and 48V phantom power feed the gain range modifiers, with -20.0 dB
            // passed as the offset used by the handler; these switches must exist before this call
            // since the properties assert on a missing parameter.
            gainAdjustmentHandler.ConfigureChannelGainRangeModifiers(DcCoupling, -20.0f, Phantom48V);
            // The read-only handlers are created after the gain handler and take this channel, so
            // the channel's parameters must already be built by the base constructor at this
            // point.
            auditionAutoReadOnlyHandler = new AuditionAutoReadOnlyHandler<AnalogueInputParameterId>(this);
            micModeAutoReadOnlyHandler = new MicModeAutoReadOnlyHandler<AnalogueInputParameterId>(this);
            autoPadReadOnlyHandler = new AutoPadReadOnlyHandler<AnalogueInputParameterId>(this);
            // The ownership enforcer is built last among the handlers; the IOwnable ownership
            // context reads from it, so it must be set before anything queries ownership.
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();

            // The name is refreshed only once every handler exists, so any name logic that touches
            // channel parameters sees a fully built channel.
            RefreshName();
        }

        #endregion ~ Construction and Destruction

        #region Public Properties

        /// <summary>
        /// Name parameter
        /// </summary>
        public override StringDeviceParameter NameParameter
        {
            get
            {
                var returnValue = GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.AnalogueInputName);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Label parameter
        /// </summary>
        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var returnValue = GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.AnalogueInputLabel);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Analogue gain control for the channel.
        /// </summary>
        public GainDeviceParameter AnalogueGain
        {
            get
            {
                // The channel's analogue gain control is the combined gain parameter, not a
                // separate analogue-only one.
                var returnValue = GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.AnalogueInputCombinedGain);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Gets the gain adjustment handlers.
        /// </summary>
        IEnumerable<GainAdjustmentHandler> IAnalogueInputChannel.GainAdjustmentHandlers
        {
            get
            {
                // This channel exposes exactly one gain adjustment handler.
                yield return gainAdjustmentHandler;
            }
        }

        /// <summary>
        /// Sets the auto pad parameter.
        /// </summary>
        void IAnalogueInputChannel.SetAutoPadParameter(SwitchDeviceParameter autoPadParameter)
        {
            // The auto pad switch is device-wide, so it arrives after construction; until it is
            // set the auto pad handler has no switch to follow.
            autoPadReadOnlyHandler.SetAutoPadParameter(autoPadParameter);
        }

        /// <summary>
        /// Compensation gain control for the channel.
        /// </summary>
        private CompensatedGainDeviceParameter CompensationGain
        {
            get
            {
                var returnValue =
                    GetDeviceParameter<CompensatedGainDeviceParameter>(AnalogueInputParameterId.CompensatedInGain);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// DcCoupling switch for the channel.
        /// </summary>
        private SwitchDeviceParameter DcCoupling
        {
            get
            {
                var returnValue = GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.DcCoupling);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Phantom 48V switch for the channel.
        /// </summary>
        private SwitchDeviceParameter Phantom48V
        {
            get
            {
                var returnValue = GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.Phantom48V);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Analogue gain and compensation gain reset parameter specific to the current input channel mode.
        /// </summary>
        public ResetGainCompensationDeviceParameter ResetGainCompensation
        {
            get
            {
                // Balanced mode selects the low gain reset preset and every other mode selects the
                // high one, so the result changes whenever the input mode changes and must not be
                // cached.
                var returnValue =
                    GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.AnalogueInputMode).
                        Value == AnalogueInputMode.Balanced
                        ? GetDeviceParameter<ResetGainCompensationDeviceParameter>(
                            AnalogueInputParameterId.ResetLoGainCompensation)
                        : GetDeviceParameter<ResetGainCompensationDeviceParameter>(
                            AnalogueInputParameterId.ResetHiGainCompensation);

                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        #endregion ~ Public Methods

        #region Protected Methods

        /// <summary>
        /// Get the trace source for this driver
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        /// <summary>
        /// Release managed resource(s) implicated in construction for this driver.
        /// </summary>
        /// <param name="disposing"> Called from Dispose() method </param>
        protected override void Dispose(bool disposing)
        {
            // The base class is always disposed, even if one of the handlers throws while being
            // released.
            try
            {
                if (disposing)
                {
                    // Handlers are released in roughly reverse order of creation, with the gain
                    // handler last, so no read-only or ownership handler outlives the parameters
                    // it watches.
                    autoPadReadOnlyHandler.Dispose();
                    micModeAutoReadOnlyHandler.Dispose();
                    auditionAutoReadOnlyHandler.Dispose();
                    ownershipEnforcer.Dispose();
                    gainAdjustmentHandler.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion ~ Protected Methods

        #region IOwnable Members

        /// <summary>
        /// Get the ownership context for this driver.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext
        {
            get { return ownershipEnforcer.OwnershipContext; }
        }

        #endregion
    }
}
