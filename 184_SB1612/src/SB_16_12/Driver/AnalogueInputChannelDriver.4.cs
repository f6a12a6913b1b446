/*
 * Wraps one analogue input channel on an SB_16_12 slot, exposing its device parameters by
 * identifier and wiring two gain adjustment handlers over them. The private constructor builds
 * domains for one input channel with the given number. It then creates a handler over Gain and
 * CompensatedGain using the mic gain range, and a second over Gain2 and CompensatedGain2 using the
 * line gain range. It finishes with a mic mode read-only handler and a local ownership enforcer.
 * RebuildDevice is the only way to create instances, UpdateHardwareGainRanges later feeds one
 * hardware maximum into both handlers, and Dispose releases the mode handler and ownership
 * enforcer before the base class.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SB_16_12;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;
using DomainId = PRIRORA.WelveZo.Ownership.DomainId;

#endregion

namespace SB_16_12.Driver
{
    /// <summary>
    /// The driver/wrapper for an instance of an analogue
    /// <see cref="PRIRORA.SolraLor.Directionality.Input"/> <see cref="PRIRORA.SolraLor.Channels.IAudioChannel"/> on SB_16_12.
    /// </summary>
    internal sealed class AnalogueInputChannelDriver
        : AudioInputChannel<AnalogueInputParameterId>, ITransmittedChannel, IOwnable
    {
        #region Fields

        /// <summary>
        /// Shared by all instances through the Trace override; the source name is built from nameof
        /// values, so renaming the namespace or class changes the name.
        /// </summary>
        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource($"{nameof(SB_16_12)}.{nameof(Driver)}.{nameof(AnalogueInputChannelDriver)}");

        /// <summary>
        /// Keeps the Gain and CompensatedGain pair together, with the AddBoost switch as its
        /// channel-level range modifier and the hardware maximum added later through
        /// UpdateHardwareGainRanges.
        /// </summary>
        private readonly GainAdjustmentHandler _gainControlHandler;
        /// <summary>
        /// Same handler type over the Gain2 and CompensatedGain2 pair, using the line gain range;
        /// it gets no switchable modifier at channel level.
        /// </summary>
        private readonly GainAdjustmentHandler _replicationControlHandler;
        /// <summary>
        /// Backs the explicit IOwnable.OwnershipContext and is released in Dispose together with
        /// the channel.
        /// </summary>
        private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> _ownership;
        /// <summary>
        /// Held only as IDisposable, because the driver needs nothing from it except its release in
        /// Dispose.
        /// </summary>
        private readonly IDisposable _analogueInputModeReadOnlyControlHandler;

        #endregion

        #region Constructors

        /// <summary>
        /// Private so channels come only from RebuildDevice; the base receives domains for a single
        /// channel (count 1) with the given number as an input, and since the base constructor runs
        /// first the parameter lookups below work on an already constructed base.
        /// </summary>
        private AnalogueInputChannelDriver(
            Slot slot,
            int number)
            : base(
                new AudioChannelDomainsBuilder(
                    slot,
                    number,
                    1,
                    IoStyle.Input
                    ))
        {
            // Each getter asserts that its parameter is not null, so a domain set lacking Gain or
            // CompensatedGain is reported here at construction rather than later inside the
            // handler.
            _gainControlHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter>
                {
                    GainParameter,
                    CompensatedGainParameter
                },
                configureChannelGainRange: PRIRORA.SB_16_12.MicGain.ConfigureMicGainRange
            );
            // AddBoost is registered as the switchable range modifier with a -30.0 adjustment;
            // UpdateHardwareGainRanges passes null for the device-level switch, so this call is
            // where the switch gets attached.
            _gainControlHandler.ConfigureChannelGainRangeModifiers(
                switchableGainRangeParameter: AddBoostParameter,
                switchableGainRangeAdjustment: -30.0f
            );

            // Receives the driver itself; the instance is kept only so that Dispose can release
            // it.
            _analogueInputModeReadOnlyControlHandler = new MicModeAutoReadOnlyHandler<AnalogueInputParameterId>(this);

            _replicationControlHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter>
                {
                    Gain2Parameter,
                    CompensatedGain2Parameter
                },
                configureChannelGainRange: PRIRORA.SB_16_12.LineGain.ConfigureLineGainRange
            );

            // Built after the gain handlers and before RefreshName, so the ownership context
            // already exists when the name is refreshed.
            _ownership = this.BuildLocalOwnershipEnforcer();

            // update the name
            RefreshName();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Creates drivers for channel numbers 1 to count on one slot, so count 3 gives drivers 1,
        /// 2 and 3 and count 0 gives an empty array; the asserts then check the array length and
        /// that no entry is null.
        /// </summary>
        public static AnalogueInputChannelDriver[] RebuildDevice(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            var result =
                Enumerable
                .Range(1, count)
                .Select(i => new AnalogueInputChannelDriver(slot, i))
                .ToArray();
            PriroraAssert.Assert(
                result.Length == count
                , "returnValue.Length == count"
            );
            PriroraAssert.Assert(
                PriroraAssert.ForAll(result, x => x != null)
                , "One or more result entries are null."
            );

            return result;
        }

        #endregion

        #region IOwnable Implementation

        /// <summary>
        /// Gets the ownership context associated with this device
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext
        {
            get => _ownership.OwnershipContext;
        }

        #endregion

        #region Implementation of DanteDeviceIO<WrappedDeviceParameter<AnalogueInputParameterId>,AnalogueInputParameterId>

        /// <summary>
        /// A string name parameter
        /// </summary>
        [System.Diagnostics.Contracts.Pure]
        public override StringDeviceParameter NameParameter
        {
            get
            {
                var result = GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId
                        .Name);

                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        /// <summary>
        /// A string label parameter
        /// </summary>
        [System.Diagnostics.Contracts.Pure]
        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var result =
                    GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId
                        .Label);

                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        internal GainDeviceParameter GainParameter
        {
            [System.Diagnostics.Contracts.Pure]
            get
            {
                var result = GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId
                    .Gain);

                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        private CompensatedGainDeviceParameter CompensatedGainParameter 
        {
            [System.Diagnostics.Contracts.Pure]
            get
            {
                var result =
                    GetDeviceParameter<CompensatedGainDeviceParameter>(AnalogueInputParameterId
                        .CompensatedGain);

                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        private SwitchDeviceParameter AddBoostParameter
        {
            [System.Diagnostics.Contracts.Pure]
            get
            {
                var result =
                    GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId
                        .AddBoost);

                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        internal GainDeviceParameter Gain2Parameter
        {
            [System.Diagnostics.Contracts.Pure]
            get
            {
                var result = GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId
                    .Gain2);

                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        private CompensatedGainDeviceParameter CompensatedGain2Parameter
        {
            [System.Diagnostics.Contracts.Pure]
            get
            {
                var result =
                    GetDeviceParameter<CompensatedGainDeviceParameter>(AnalogueInputParameterId
                        .CompensatedGain2);

                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        public ResetGainCompensationDeviceParameter ResetGainCompensationParameter
        {
            [System.Diagnostics.Contracts.Pure]
            get
            {
                // Reads the current AnalogueInputMode on every access, so the returned reset
                // parameter follows mode changes instead of being fixed at construction.
                var gainInputMode = GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId
                    .AnalogueInputMode);

                // The mode value is cast to AnalogueInputMode and only an exact Gain match selects
                // ResetCompensatedGain; every other mode selects ResetCompensatedGain2.
                var compParam = (AnalogueInputMode)gainInputMode.Value == AnalogueInputMode.Gain
                    ? GetDeviceParameter<ResetGainCompensationDeviceParameter>(AnalogueInputParameterId
                        .ResetCompensatedGain)
                    : GetDeviceParameter<ResetGainCompensationDeviceParameter>(AnalogueInputParameterId
                        .ResetCompensatedGain2);

                PriroraAssert.Assert(compParam != null);
                return compParam;
            }
        }
        #endregion

        #region Implementation of AudioInputChannel<WrappedDeviceParameter<AnalogueInputParameterId>,AnalogueInputParameterId>

        /// <summary>
        /// Applies one hardware maximum gain range parameter to both handlers; the assert requires
        /// it to be non-null.
        /// </summary>
        public void UpdateHardwareGainRanges(IntDeviceParameter maxGainRangeParameter)
        {
            PriroraAssert.Assert(maxGainRangeParameter != null);

            // Null means no switchable modifier at device level; the AddBoost switch set in the
            // constructor goes through the separate channel-level method.
            _gainControlHandler.ConfigureDeviceGainRangeModifiers(
                switchableGainRangeParameter: null,
                maxDeviceGainRangeParameter: maxGainRangeParameter
            );

            // The same parameter instance goes to the Gain2 handler, so both pairs share one
            // hardware maximum.
            _replicationControlHandler.ConfigureDeviceGainRangeModifiers(
                switchableGainRangeParameter: null,
                maxDeviceGainRangeParameter: maxGainRangeParameter
            );
        }
        #endregion

        #region Implementation of AudioInputChannel<AnalogueInputParameterId,AnalogueInputParameterId>

        /// Gets the severity trace source to use for this object instance
        public override SeverityTraceSource Trace => Log;

        /// <summary>
        /// Gets the identifier of the ownership domain that this class uses, if any.
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.Analogue;

        /// <summary>
        /// Only an explicit dispose (disposing true) releases the mode handler and ownership
        /// enforcer; a call with disposing false goes straight to the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    _analogueInputModeReadOnlyControlHandler.Dispose();
                    _ownership.Dispose();
                }
            }
            finally
            {
                // Placed in finally so the base class is disposed even if releasing the handler or
                // enforcer throws.
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
