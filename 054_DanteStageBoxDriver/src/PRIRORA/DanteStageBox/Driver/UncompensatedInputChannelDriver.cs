using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.WelveZo;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Driver for one analogue input channel whose preamp gain is coordinated with a compensated
    /// gain by a gain adjustment handler. It carries per-channel read-only handlers and local
    /// ownership enforcement, all released together in Dispose.
    /// </summary>
    internal sealed class UncompensatedInputChannelDriver
        : ChannelDriverBase<AnalogueInputParameterId>, IOwnable, IHasGainControlParameters
    {
        #region Construction

        /// <summary>
        /// Handler which coordinates the preamp and compensated gain of this channel.
        /// </summary>
        readonly GainAdjustmentHandler gainAdjustmentHandler;

        /// <summary>
        /// Handler which makes parameters read-only while auditioning.
        /// </summary>
        readonly IDisposable auditionReadOnlyHandler;

        /// <summary>
        /// Handler which makes parameters read-only depending on the mic mode.
        /// </summary>
        readonly IDisposable micModeReadOnlyHandler;

        /// <summary>
        /// Handler which makes parameters read-only depending on the auto pad.
        /// </summary>
        readonly AutoPadReadOnlyHandler<AnalogueInputParameterId> autoPadReadOnlyHandler;

        /// <summary>
        /// Enforces local ownership of the parameters of this channel.
        /// </summary>
        readonly LocalOwnershipEnforcer<AnalogueInputParameterId> ownershipEnforcer;

        /// <summary>
        /// The constructor is private, so instances are only built through CreateSlot, which
        /// numbers channels from 1.
        /// </summary>
        UncompensatedInputChannelDriver(Slot slot, int channelNumber)
            : base(slot, channelNumber)
        {
            // The preamp and compensated gain parameters are passed to one handler so that they
            // are adjusted together, with the mic gain range configured through
            // MicGain.ConfigureMicGainRange.
            gainAdjustmentHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter>
                    {
                        PreampGainParameter,
                        CompensatedGainParameter
                    },
                MicGain.ConfigureMicGainRange);
            // Range modifiers depend on the gain access level and on whether gain is shared over a
            // stereo pair; -20f is the offset value passed to the modifiers.
            gainAdjustmentHandler.ConfigureChannelGainRangeModifiers(GainParameterAccessParameter, -20f, ShareGainOverStereoPairParameter);

            // The read-only handlers take this driver, so they are created after the base
            // constructor has set up the channel parameters they look up.
            auditionReadOnlyHandler = new AuditionAutoReadOnlyHandler<AnalogueInputParameterId>(this);
            micModeReadOnlyHandler = new MicModeAutoReadOnlyHandler<AnalogueInputParameterId>(this);
            autoPadReadOnlyHandler = new AutoPadReadOnlyHandler<AnalogueInputParameterId>(this);
            // The ownership enforcer is built last, after every handler that can change parameter
            // state exists.
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();

            // Refreshes the name only once all handlers are in place, so the first name reflects
            // the configured parameters.
            RefreshName();
        }

        /// <summary>
        /// Creates the channel drivers for a slot.
        /// </summary>
        /// <param name="slot">The slot holding the channels.</param>
        /// <param name="count">The number of channels to create.</param>
        /// <returns>One driver per channel, numbered from 1.</returns>
        public static UncompensatedInputChannelDriver[] CreateSlot(Slot slot, ushort count)
        {
            // A null slot would otherwise only fail later, inside each channel constructor.
            PriroraAssert.Assert(slot != null, "slot != null");

            // Range(1, count) yields channel numbers 1 to count; a count of 0 gives an empty array
            // and the later checks still hold.
            var returnValue = Enumerable
                .Range(1, count)
                .Select(channelNumber => new UncompensatedInputChannelDriver(slot, channelNumber))
                .ToArray();

            // These checks keep the promise of exactly one non-null driver per requested channel.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, c => c != null), "One or more result entries are null.");

            return returnValue;
        }

        #endregion Construction

        #region Channel Configuration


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
        /// Parameters which actually store the defined label for this channel.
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

        #endregion Channel Configuration

        #region Analogue Input

        /// <summary>
        /// Parameter which controls the analogue gain of this channel.
        /// </summary>
        public GainDeviceParameter PreampGainParameter
        {
            get
            {
                var returnValue = GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.AnalogueGain);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// The set of gain adjust handlers for the analogue input.
        /// </summary>
        IEnumerable<GainAdjustmentHandler> IHasGainControlParameters.GainAdjustmentHandlers
        {
            get
            {
                // The channel has a single gain adjustment handler, so the sequence always holds
                // one item.
                yield return gainAdjustmentHandler;
            }
        }

        void IHasGainControlParameters.SetAutoPadParameter(SwitchDeviceParameter autoPadParameter)
        {
            // The auto pad parameter arrives after construction, so the read-only handler is wired
            // up here instead of in the constructor.
            autoPadReadOnlyHandler.SetAutoPadParameter(autoPadParameter);
        }

        #endregion Analogue Input

        #region Gain Compensation

        /// <summary>
        /// The compensated gain parameter.
        /// </summary>
        CompensatedGainDeviceParameter CompensatedGainParameter
        {
            get
            {
                var returnValue = GetDeviceParameter<CompensatedGainDeviceParameter>(AnalogueInputParameterId.CompensatedGain);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Parameter access level parameter
        /// </summary>
        SwitchDeviceParameter GainParameterAccessParameter
        {
            get
            {
                var returnValue = GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.GainParameterAccessLevel);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// Whether or not the Gain is shared between Stereo Paired channels.
        /// </summary>
        SwitchDeviceParameter ShareGainOverStereoPairParameter
        {
            get
            {
                var returnValue = GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.ShareGainOverStereoPair);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }


        /// <summary>
        /// Parameter that resets the compensated gain when it is written (for maintenance purposes  only.)
        /// </summary>
        public ResetGainCompensationDeviceParameter ResetGainCompensationParameter
        {
            get
            {
                // Which reset parameter is returned depends on the current input mode:
                // ResetMicGainCompensation in Mic mode and ResetLineGainCompensation in every
                // other mode. The result can therefore change between calls when the mode changes.
                var returnValue =
                                 ((AnalogueInputMode)(
                                                            (PRIRORA.IODevice.Parameter.DeviceParameter)
                                                     GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.AnalogueInputMode)).Value) ==
                                     AnalogueInputMode.Mic
                                         ? GetDeviceParameter<ResetGainCompensationDeviceParameter>(AnalogueInputParameterId.ResetMicGainCompensation)
                                         : GetDeviceParameter<ResetGainCompensationDeviceParameter>(AnalogueInputParameterId.ResetLineGainCompensation);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        #endregion Gain Compensation

        #region Logging and Disposal

        /// <summary>
        /// Trace source for this driver.
        /// </summary>
        static readonly SeverityTraceSource TraceSource
            = new SeverityTraceSource("DanteStageBox.Driver.UncompensatedInputChannelDriver");

        /// <summary>
        /// Trace source for this driver.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get
            {
                return TraceSource;
            }
        }

        #endregion Logging and Disposal

        #region Ownership and Disposal

        /// <summary>
        /// Indicates that ownership coordination is used to prevent
        /// overwriting of parameters during complex operations.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext
        {
            get
            {
                return ownershipEnforcer.OwnershipContext;
            }
        }

        /// <summary>
        ///     Called by the resource management code to indicate whether or not the component
        ///     is being disposed by the application and to allow controlled disposal of resources.
        /// </summary>
        /// <param name="disposing">
        ///     <b> true </b> when the application is disposing this object to free resources;
        ///     <b> false </b> when the resource manager is finalizing this object.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Handlers are released only on explicit disposal; when finalizing, other managed
                // objects may already have been collected.
                if (disposing)
                {
                    // Read-only handlers are released first, then ownership, then the gain handler
                    // that the constructor created first, which is the reverse order of
                    // construction.
                    autoPadReadOnlyHandler.Dispose();
                    micModeReadOnlyHandler.Dispose();
                    auditionReadOnlyHandler.Dispose();
                    ownershipEnforcer.Dispose();
                    gainAdjustmentHandler.Dispose();
                }
            }
            finally
            {
                // Placed in finally so the base class still releases its resources when a handler
                // throws during disposal.
                base.Dispose(disposing);
            }
        }

        #endregion Ownership and Disposal
    }
}
