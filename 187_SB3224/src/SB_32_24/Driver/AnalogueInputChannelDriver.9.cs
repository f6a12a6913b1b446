/*
 * Drives one analogue input channel of a slot. Discover builds channels numbered from 1 up to the
 * requested count. Each constructor lets the base class build the channel's device parameters,
 * then wires them into two gain adjustment handlers, a mic-mode handler and a local ownership
 * enforcer. RefreshName pushes the channel's name into its name parameter, once at the end of
 * construction and again whenever the browsing channel is assigned. ConfigureLineGainRange later
 * hands one routing parameter to both gain handlers. Dispose releases the mic-mode handler and the
 * ownership enforcer before the base class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using SolteRen.Browsing;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SB_32_24;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
    /// <summary>
    /// Implements ITransmittedChannel so that assigning the browsing channel renames the channel.
    /// Implements IOwnable by delegating to the ownership enforcer.
    /// </summary>
    internal sealed class AnalogueInputChannelDriver : AudioChannel<AnalogueInputParameterId>, ITransmittedChannel, IOwnable
    {
        /// <summary>
        /// One trace source is shared by every instance and is returned by the Trace override.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("SB_32_24.Driver.AnalogueInputChannelDriver");
        #region Constructors

        /// <summary>
        /// Internal use only - should not be instantiated by third-party code.
        /// </summary>
        private AnalogueInputChannelDriver(Slot slot, int number, ResourceImporter resources)
            : base(new AudioChannelDomainsBuilder(slot, number, 1, IoStyle.Input), resources.ParameterRangeBuilder)
        {
            // The parameter getters used here work only because the base constructor has already
            // built the channel's parameters, and each getter asserts that its parameter exists.
            // GainParameter and OutputTrim are grouped with the mic gain range configuration, and
            // this handler alone also receives the thread context provider.
            _channelGainHandler = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter>{ GainParameter, OutputTrim},
                MicGain.ConfigureMicGainRange,
                resources.ThreadContextProvider
            );
            // Passes the phantom-enable switch and the value -30.0f to the channel gain handler's
            // range-modifier setup.
            _channelGainHandler.ConfigureChannelGainRangeModifiers(PhantomEnableParameter, -30.0f);

            // Held only as IDisposable, so this class uses it for nothing except disposal in
            // Dispose.
            _micModeHandler = new MicModeAutoReadOnlyHandler<AnalogueInputParameterId>(this);

            // LineInputTrim and InputTrim form a second group driven by the line gain range
            // configuration; ConfigureLineGainRange updates this handler together with the mic
            // group.
            _lineModeModifier = new GainAdjustmentHandler(
                new List<DecibelValueDeviceParameter> { LineInputTrim, InputTrim },
                LineGain.ConfigureLineGainRange
            );

            // The enforcer's OwnershipContext backs IOwnable.OwnershipContext, and the enforcer is
            // disposed with the channel.
            _ownershipEnforcer = this.BuildLocalOwnershipEnforcer();

            // Runs last, while no browsing channel has been assigned, so the initial name is the
            // channel number unless GenerateNameFromChannel returns a name for an unset channel.
            RefreshName();
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Internal use only - should not be called by third-party code.
        /// </summary>
        public static AnalogueInputChannelDriver[] Discover(ResourceImporter resources, Slot slot, ushort number)
        {
            PriroraAssert.Assert(resources != null, "resources != null");
            PriroraAssert.Assert(slot != null, "slot != null");

            // Channel numbers start at 1: number 4 yields drivers for channels 1, 2, 3 and 4, and
            // number 0 yields an empty array. ToArray runs every constructor now, so a
            // construction failure surfaces inside Discover.
            var driverArray = Enumerable.Range(1, number).Select(n => new AnalogueInputChannelDriver(slot, n, resources)).ToArray();

            // Checks that the array length matches the requested count and that no entry is null.
            PriroraAssert.Assert(driverArray.Length == number, "retVal.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(driverArray, d => d != null), "One or more result entries are null.");

            return driverArray;
        }
        #endregion

        #region ITransmittedChannel Members

        Channel ITransmittedChannel.BrowsingChannel
        {
            get { return _browsingChannel; }
            // Setting the browsing channel rewrites the name parameter at once, so the displayed
            // name follows the browsing side without a separate refresh call.
            set
            {
                _browsingChannel = value;
                RefreshName();
            }
        }
        Channel _browsingChannel;
        #endregion

        #region IOwnable Members
        /// <summary>
        /// Delegates to the enforcer created in the constructor.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext { get { return _ownershipEnforcer.OwnershipContext; } }

        #endregion
        #region Properties

        private StringDeviceParameter AudioIoChannelNameParameter
        {
            get
            {
                var retVal = GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.AudioIoChannelName);
                PriroraAssert.Assert(retVal != null);
                return retVal;
            }
        }

        internal GainDeviceParameter GainParameter
        {
            get
            {
                var retVal = GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.GainParameter);
                PriroraAssert.Assert(retVal != null);
                return retVal;
            }
        }

        private CompensatedGainDeviceParameter InputTrim
        {
            get
            {
                var retVal = GetDeviceParameter<CompensatedGainDeviceParameter>(AnalogueInputParameterId.InputTrim);
                PriroraAssert.Assert(retVal != null);
                return retVal;
            }
        }

        private SwitchDeviceParameter PhantomEnableParameter
        {
            get
            {
                var retVal = GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.PhantomEnableParameter);
                PriroraAssert.Assert(retVal != null);
                return retVal;
            }
        }

        internal GainDeviceParameter LineInputTrim
        {
            get
            {
                var retVal = GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.LineInputTrim);
                PriroraAssert.Assert(retVal != null);
                return retVal;
            }
        }

        private CompensatedGainDeviceParameter OutputTrim
        {
            get
            {
                var retVal = GetDeviceParameter<CompensatedGainDeviceParameter>(AnalogueInputParameterId.OutputTrim);
                PriroraAssert.Assert(retVal != null);
                return retVal;
            }
        }

        /// <summary>
        /// Chooses by the current input mode. Line returns the line gain compensation reset
        /// parameter, and any other mode value returns the mic one. The mode is read on every
        /// access, so a caller that keeps the result across a mode change still holds the previous
        /// parameter.
        /// </summary>
        public ResetGainCompensationDeviceParameter EngineSelectorParameter
        {
            get
            {
                var retVal = GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.AnalogueInputInputModeParameter).Value == AnalogueInputMode.Line
                    ? GetDeviceParameter<ResetGainCompensationDeviceParameter>(AnalogueInputParameterId.ResetLineGainCompensationParameter)
                    : GetDeviceParameter<ResetGainCompensationDeviceParameter>(AnalogueInputParameterId.ResetMicGainCompensationParameter);
                PriroraAssert.Assert(retVal != null);
                return retVal;
            }
        }
        #endregion

        #region Methods

        public void RefreshName()
        {
            var nameParam = AudioIoChannelNameParameter;
            // The getter already asserts that the parameter exists; this check also skips the
            // write if null still comes back.
            if (nameParam != null)
            {
                nameParam.ProcessNativeValue(GenerateChannelName());
            }
        }
        private string GenerateChannelName()
        {
            // When GenerateNameFromChannel returns null, falls back to the channel number
            // formatted with the invariant culture. For example, channel 7 becomes "7", whatever
            // the current locale.
            var channelName = DanteDeviceIO.GenerateNameFromChannel(_browsingChannel) ??
                              Number.ToString(CultureInfo.InvariantCulture);

            PriroraAssert.Assert(!String.IsNullOrEmpty(channelName));
            return channelName;
        }
        public void ConfigureLineGainRange(IntDeviceParameter routingParameter)
        {
            PriroraAssert.Assert(routingParameter != null);

            // Both gain groups receive the same routing parameter with null as the first argument,
            // so one call configures the mic range and the line range.
            _channelGainHandler.ConfigureDeviceGainRangeModifiers(null, routingParameter);
            _lineModeModifier.ConfigureDeviceGainRangeModifiers(null, routingParameter);
        }

        public override SeverityTraceSource Trace { get { return TraceSource; } }

        #endregion

        #region Overrides
        /// <summary>
        /// Places this channel's ownership in the Channels domain.
        /// </summary>
        public override PRIRORA.WelveZo.Ownership.DomainId? OwnershipDomainId { get { return PRIRORA.WelveZo.Ownership.DomainId.Channels; } }
        #endregion

        #region IDisposable Members
        protected override void Dispose( bool disposing )
        {
            // Managed handlers are released only when disposing is true. The finally block makes
            // base.Dispose run even if releasing either handler throws.
            try
            {
                if( disposing )
                {
                    _micModeHandler.Dispose();
                    _ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose( disposing );
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Mic-side group: GainParameter and OutputTrim.
        /// </summary>
        private readonly GainAdjustmentHandler _channelGainHandler;
        private readonly IDisposable _micModeHandler;
        /// <summary>
        /// Line-side group: LineInputTrim and InputTrim.
        /// </summary>
        private readonly GainAdjustmentHandler _lineModeModifier;
        private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> _ownershipEnforcer;
        #endregion

    }
}
