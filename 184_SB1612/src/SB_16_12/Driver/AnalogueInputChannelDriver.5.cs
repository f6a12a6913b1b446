/*
 * Represents one analogue input channel of a slot, with the drivers created in bulk by Build and
 * numbered from 1. The constructor sets up two gain adjustment handlers. One covers the mic gain
 * and mic compensated gain parameters and uses the mic pad switch as a -30 range modifier. The
 * other covers the line gain pair and has no pad. The constructor also creates a disposable mode
 * handler and a local ownership enforcer, then refreshes the channel name. Once the output
 * channels exist, ConfigureDeviceGainRangeModifierIfAny must be called so that both handlers also
 * track the output ID parameter. Dispose releases the mode handler and the enforcer before the
 * base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.SB_16_12;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

using PRIRORA.IODevice.Parameter;
using PRIRORA.TalbeVik;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace SB_16_12.Driver
{
    /// <summary>
    ///     A representation of a SB_16_12 analogue input channel appropriate for use by DSM devices.
    /// </summary>
    internal sealed class AnalogueInputChannelDriver : AudioInputChannel<AnalogueInputParameterId>, ITransmittedChannel, IOwnable
    {
        #region Private Fields

        /// <summary>
        /// Handles the mic gain and mic compensated gain pair, with the mic pad attached as a
        /// channel range modifier in the constructor.
        /// </summary>
        private readonly GainAdjustmentHandler gainAdjustmentHandler;
        /// <summary>
        /// Kept only so it can be disposed along with the channel; it is typed as IDisposable, so
        /// nothing else is called on it here.
        /// </summary>
        private readonly IDisposable lockHandle;
        /// <summary>
        /// Handles the line gain and line compensated gain pair; unlike the mic handler, it gets no
        /// pad modifier.
        /// </summary>
        private readonly GainAdjustmentHandler lineGainAdjustmentHandler;

        /// <summary>
        /// Built from this channel in the constructor; it backs IOwnable.OwnershipContext and is
        /// disposed in Dispose.
        /// </summary>
        private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> owner;

        #endregion

        #region Private Constructors

        /// <summary>
        /// The domains builder receives the slot, this channel's number, a count of 1 and the Input
        /// routing style; the base constructor runs before this body, so the parameter properties
        /// used below are looked up on an already constructed base.
        /// </summary>
        private AnalogueInputChannelDriver(Slot parent, int number)
            : base(new AudioChannelDomainsBuilder(parent, number, 1, RoutingAssignerArgs.IoStyle.Input))
        {
            // The list order puts the plain gain parameter first and its compensated twin second;
            // the range setup is passed as a method group rather than called here.
            gainAdjustmentHandler =
                new GainAdjustmentHandler(new List<DecibelValueDeviceParameter>
                {
                    MicGainDeviceParameter,
                    MicCompensatedGainDeviceParameter
                },
                    MicGain.ConfigureMicGainRange);

            // Only the mic handler gets a pad: when MicPadDeviceParameter is the modifier, the mic
            // range is adjusted by -30, and no lock modifier is used.
            gainAdjustmentHandler.ConfigureChannelGainRangeModifiers(
                MicPadDeviceParameter,
                padValue: -30f,
                lockModifier: null);

            // Receives this channel after the mic handler is set up but before the line handler
            // and the ownership enforcer exist.
            lockHandle = new MicModeAutoReadOnlyHandler<AnalogueInputParameterId>(this);

            lineGainAdjustmentHandler =
                new GainAdjustmentHandler(new List<DecibelValueDeviceParameter>
                {
                    LineGainDeviceParameter,
                    LineCompensatedGainDeviceParameter
                },
                    LineGain.ConfigureLineGainRange);

            // Built after both gain handlers, so the enforcer is created from a channel whose gain
            // wiring is already in place.
            owner = this.BuildLocalOwnershipEnforcer();

            // Called last, once every field is assigned.
            RefreshName();
        }

        #endregion

        #region Private Static Fields

        /// <summary>
        /// Static, so a single trace source is shared by every analogue input channel and returned
        /// through Trace.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SB_16_12.Driver.AnalogueInputChannelDriver");

        #endregion

        #region Public Static Methods

        /// <summary>
        ///     Builds the list of 'count' continuous SB_16_12 input channels.
        /// </summary>
        public static AnalogueInputChannelDriver[] Build(Slot slot, ushort count)
        {
            // Channel numbers run from 1 to count, so a count of 16 gives drivers 1 through 16,
            // and a count of 0 gives an empty array.
            PriroraAssert.Assert(slot != null, "slot != null");

            AnalogueInputChannelDriver[] returnValue =
                Enumerable.Range(1, count)
                          .Select(
                              channelNumber => new AnalogueInputChannelDriver(slot, channelNumber))
                          .ToArray();

            // Range yields exactly count items, so this check and the null check below hold on
            // every call that reaches them.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");

            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null),
                             "One or more result entries are null.");
            return returnValue;
        }

        #endregion

        #region IOwnable

        /// <summary>
        /// Explicit interface member that forwards to the enforcer built in the constructor.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => owner.OwnershipContext;

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the device name parameter.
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
        ///     Gets the device label parameter.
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
        ///     Gets the device mic gain parameter.
        /// </summary>
        internal GainDeviceParameter MicGainDeviceParameter
        {
            get
            {
                var returnValue =
                    GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.MicGain);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        /// <summary>
        ///     Gets the device mic compensated gain parameter.
        /// </summary>
        private CompensatedGainDeviceParameter MicCompensatedGainDeviceParameter
        {
            get
            {
                var returnValue =
                    GetDeviceParameter<CompensatedGainDeviceParameter>(AnalogueInputParameterId
                                                                           .MicCompensatedGain);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }


        /// <summary>
        ///     Gets the device mic pad parameter.
        /// </summary>
        private SwitchDeviceParameter MicPadDeviceParameter
        {
            get
            {
                var returnValue = GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.MicPad);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        /// <summary>
        ///     Gets the device line gain parameter.
        /// </summary>
        internal GainDeviceParameter LineGainDeviceParameter
        {
            get
            {
                var returnValue =
                    GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.LineGain);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        /// <summary>
        ///     Gets the device line compensated gain parameter.
        /// </summary>
        private CompensatedGainDeviceParameter LineCompensatedGainDeviceParameter
        {
            get
            {
                var returnValue =
                    GetDeviceParameter<CompensatedGainDeviceParameter>(AnalogueInputParameterId
                                                                           .LineCompensatedGain);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        /// <summary>
        ///     Gets the reset gain compensation parameter depending on current mic/line mode.
        /// </summary>
        public ResetGainCompensationDeviceParameter ResetGainCompensationDeviceParameter
        {
            get
            {
                // The mode is read again on every get, so the result follows the current mode: Mic
                // selects the mic reset parameter, and any other mode value selects the line one.
                var returnValue = (AnalogueInputMode)GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.AnalogueInputMode).Value ==
                                  AnalogueInputMode.Mic ?
                    GetDeviceParameter<ResetGainCompensationDeviceParameter>(
                        AnalogueInputParameterId.MicResetCompensatedGains) :
                    GetDeviceParameter<ResetGainCompensationDeviceParameter>(
                        AnalogueInputParameterId.LineResetCompensatedGains);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        /// <summary>
        ///     See <see cref="IOwnable.OwnershipDomainId" />
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.Input;

        #endregion

        #region Public Methods

        /// <summary>
        ///     Configures the instance of this class to correctly monitor 'outputID' for device gain range modifiers.
        /// </summary>
        /// <remarks>
        ///     This is to be called once AudioOutputChannelDrivers for the speakers connected to the input channels
        ///     have been created.
        /// </remarks>
        public void ConfigureDeviceGainRangeModifierIfAny(IntDeviceParameter outputID)
        {
            // Both handlers are given the same output ID and no monitor mode parameter, so the mic
            // and line ranges track the same output.
            PriroraAssert.Assert(outputID != null);

            gainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(
                monitorModeDeviceParameter: null,
                outputID: outputID);

            lineGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(
                monitorModeDeviceParameter: null,
                outputID: outputID);
        }

        #endregion

        #region Properties

        /// <summary>
        ///     See <see cref="DanteDeviceIO.Trace" />
        /// </summary>
        public override SeverityTraceSource Trace => traceSource;

        #endregion

        #region Protected Methods

        /// <summary>
        ///     Release any unmanaged resources when disposing.
        /// </summary>
        /// <param name="disposing">True if the class is disposing.</param>
        protected override void Dispose(bool disposing)
        {
            // The finally block runs base.Dispose even if disposing the mode handler or the
            // enforcer throws.
            try
            {
                // Managed members are released only on an explicit dispose; a false argument goes
                // straight to the base class.
                if (disposing)
                {
                    // The mode handler is released before the ownership enforcer.
                    lockHandle.Dispose();

                    owner.Dispose();
                }
            }

            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
