/*
 * Wraps one analogue input channel on an SB_16_12 slot whose domains come from the compensated
 * domains builder. Construction pairs Gain with CompensatedGain in a handler using the mic gain
 * range and the AddBoost switch, and pairs Gain2 with CompensatedGain2 in a second handler using
 * the line gain range. RebuildDevice creates one driver per channel number, and
 * UpdateHardwareGainRanges later gives both handlers the same hardware maximum. A settable offset
 * shifts the channel number reported through RenraTroComponentsChannelNumber. It has no ownership
 * enforcer or mode handler and overrides no Dispose.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SB_16_12;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

#endregion

namespace SB_16_12.Driver
{
    /// <summary>
    /// The driver/wrapper for an instance of an analogue
    /// <see cref="PRIRORA.SolraLor.Directionality.Input"/> <see cref="PRIRORA.SolraLor.Channels.ICompensatedInputAudioChannel"/> on SB_16_12.
    /// </summary>
    internal sealed class CompensatedInputChannelDriver
        : AudioInputChannel<CompensatedAnalogueInputParameterId>, ITransmittedChannel
    {
        #region Fields

        /// <summary>
        /// Exposed through the Trace override and shared by all instances.
        /// </summary>
        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource($"{nameof(SB_16_12)}.{nameof(Driver)}.{nameof(CompensatedInputChannelDriver)}");

        /// <summary>
        /// Handler over Gain and CompensatedGain, with AddBoost as its channel-level switchable
        /// modifier.
        /// </summary>
        private readonly GainAdjustmentHandler _gainControlHandler;
        /// <summary>
        /// Handler over Gain2 and CompensatedGain2 using the line gain range and no channel-level
        /// switch.
        /// </summary>
        private readonly GainAdjustmentHandler _switchableControlHandler;
        /// <summary>
        /// Starts at 0, so the reported channel number equals the base number until
        /// CompensatedChannelsOffset is set.
        /// </summary>
        private uint _channelsOffset;

        #endregion

        #region Constructors

        /// <summary>
        /// Private so drivers come only from RebuildDevice; the base constructor builds the
        /// compensated single-channel input domains before this body reads any parameter from them.
        /// </summary>
        private CompensatedInputChannelDriver(
            Slot slot,
            int number)
            : base(
                new CompensatedAudioChannelDomainsBuilder(
                    slot,
                    number,
                    1,
                    IoStyle.Input
                ))
        {
            // Each getter asserts that its parameter exists, so a domain set lacking one of these
            // is reported while the driver is being built.
            _gainControlHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter>
                {
                    GainParameter,
                    CompensatedGainParameter
                },
                configureChannelGainRange: PRIRORA.SB_16_12.MicGain.ConfigureMicGainRange
            );

            // The -30.0 adjustment is tied to the AddBoost switch here; UpdateHardwareGainRanges
            // passes no switch, so this is the only place the switch is attached.
            _gainControlHandler.ConfigureChannelGainRangeModifiers(
                switchableGainRangeParameter: AddBoostParameter,
                switchableGainRangeAdjustment: -30.0f
            );

            // Created before RefreshName, so the name refresh runs on a driver whose handlers are
            // both assigned.
            _switchableControlHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter>
                {
                    Gain2Parameter,
                    CompensatedGain2Parameter
                },
                configureChannelGainRange: PRIRORA.SB_16_12.LineGain.ConfigureLineGainRange
            );

            // update the name
            RefreshName();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Numbers channels 1 to count on the given slot, so count 2 gives drivers 1 and 2 and
        /// count 0 an empty array; every driver starts with offset 0, so callers must set
        /// CompensatedChannelsOffset afterwards if they need a shift, and the asserts check length
        /// and non-null entries.
        /// </summary>
        public static CompensatedInputChannelDriver[] RebuildDevice(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            var result =
                Enumerable
                .Range(1, count)
                .Select(i => new CompensatedInputChannelDriver(slot, i))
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

        /// <summary>
        /// Plain read-write value with no validation; it is read each time
        /// RenraTroComponentsChannelNumber is evaluated, so changing it shifts the reported number
        /// at once.
        /// </summary>
        public uint CompensatedChannelsOffset 
        {
            [System.Diagnostics.Contracts.Pure]
            get => _channelsOffset;

            set { _channelsOffset = value; }
        }
        #endregion

        #region Overrides of ChannelDriver<WrappedDeviceParameter<CompensatedAnalogueInputParameterId>,CompensatedAnalogueInputParameterId>
        /// <summary>
        /// The ushort base number and the uint offset add as uint, then the cast keeps the low 16
        /// bits in an unchecked context: base 3 with offset 16 gives 19, while base 65535 with
        /// offset 2 wraps to 1.
        /// </summary>
        public override ushort RenraTroComponentsChannelNumber => (ushort)(
            // offset for duplicate channels and packages
            base.RenraTroComponentsChannelNumber + CompensatedChannelsOffset
            );

        #endregion

        #region Implementation of ChannelDriver<CompensatedAnalogueInputParameterId,CompensatedAnalogueInputParameterId>

        /// <summary>
        /// A string name parameter
        /// </summary>
        [System.Diagnostics.Contracts.Pure]
        public override PRIRORA.TempestDante.IODevice.Control.StringDeviceParameter NameParameter
        {
            get
            {
                var result =
                    GetDeviceParameter<PRIRORA.TempestDante.IODevice.Control.StringDeviceParameter>(
                        CompensatedAnalogueInputParameterId.Name);

                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        /// <summary>
        /// A string label parameter
        /// </summary>
        [System.Diagnostics.Contracts.Pure]
        public override PRIRORA.TempestDante.IODevice.Control.StringDeviceParameter LabelParameter
        {
            get
            {
                var result =
                    GetDeviceParameter<PRIRORA.TempestDante.IODevice.Control.StringDeviceParameter>(
                        CompensatedAnalogueInputParameterId.Label);

                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        internal PRIRORA.TempestDante.IODevice.Control.GainDeviceParameter GainParameter
        {
            [System.Diagnostics.Contracts.Pure]
            get
            {
                var result =
                    GetDeviceParameter<PRIRORA.TempestDante.IODevice.Control.GainDeviceParameter>(
                        CompensatedAnalogueInputParameterId.Gain);

                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        private PRIRORA.TempestDante.IODevice.Control.CompensatedGainDeviceParameter CompensatedGainParameter
        {
            [System.Diagnostics.Contracts.Pure]
            get
            {
                var result =
                    GetDeviceParameter<PRIRORA.TempestDante.IODevice.Control.CompensatedGainDeviceParameter>(
                        CompensatedAnalogueInputParameterId.CompensatedGain);

                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        private PRIRORA.TempestDante.IODevice.Control.SwitchDeviceParameter AddBoostParameter
        {
            [System.Diagnostics.Contracts.Pure]
            get
            {
                var result =
                    GetDeviceParameter<PRIRORA.TempestDante.IODevice.Control.SwitchDeviceParameter>(
                        CompensatedAnalogueInputParameterId.AddBoost);

                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        internal PRIRORA.TempestDante.IODevice.Control.GainDeviceParameter Gain2Parameter
        {
            [System.Diagnostics.Contracts.Pure]
            get
            {
                var result =
                    GetDeviceParameter<PRIRORA.TempestDante.IODevice.Control.GainDeviceParameter>(
                        CompensatedAnalogueInputParameterId.Gain2);

                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        private PRIRORA.TempestDante.IODevice.Control.CompensatedGainDeviceParameter CompensatedGain2Parameter
        {
            [System.Diagnostics.Contracts.Pure]
            get
            {
                var result =
                    GetDeviceParameter<PRIRORA.TempestDante.IODevice.Control.CompensatedGainDeviceParameter>(
                        CompensatedAnalogueInputParameterId.CompensatedGain2);

                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        #endregion

        #region Implementation of AudioInputChannel<WrappedDeviceParameter<CompensatedAnalogueInputParameterId>,CompensatedAnalogueInputParameterId>

        /// <summary>
        /// Requires a non-null hardware maximum parameter and applies that same instance to both
        /// handlers.
        /// </summary>
        public void UpdateHardwareGainRanges(PRIRORA.TempestDante.IODevice.Control.IntDeviceParameter maxGainRangeParameter)
        {
            PriroraAssert.Assert(maxGainRangeParameter != null);

            // Null means no switchable modifier at device level; the AddBoost switch from the
            // constructor was attached through the separate channel-level method.
            _gainControlHandler.ConfigureDeviceGainRangeModifiers(
                switchableGainRangeParameter: null,
                maxDeviceGainRangeParameter: maxGainRangeParameter
            );

            _switchableControlHandler.ConfigureDeviceGainRangeModifiers(
                switchableGainRangeParameter: null,
                maxDeviceGainRangeParameter: maxGainRangeParameter
            );
        }
        #endregion

        #region Implementation of AudioInputChannel<CompensatedAnalogueInputParameterId,CompensatedAnalogueInputParameterId>

        /// <summary>
        /// Gets the identifier of the ownership domain that this class uses, if any.
        /// </summary>
        public override PRIRORA.WelveZo.Ownership.DomainId? OwnershipDomainId => PRIRORA.WelveZo.Ownership.DomainId.Analogue;

        #endregion

        #region Other Stuff

        /// Gets the severity trace source to use for this object instance
        public override SeverityTraceSource Trace => Log;

        #endregion

    }
}
