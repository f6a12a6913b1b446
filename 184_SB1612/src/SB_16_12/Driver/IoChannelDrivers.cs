/*
 * Defines the channel drivers for one slot: analogue input, analogue output and compensated
 * analogue input. Each driver is built only through its static factory, which makes one driver per
 * channel number in a consecutive range. Each passes its base class a domains builder holding the
 * slot, the channel number, the value 1 and an IoStyle: Single for the two input drivers,
 * EvenPaired for the output driver. The analogue input and output drivers pass snapshot calls on
 * to the generic snapshot methods, keyed by their parameter-id enum. Both input drivers configure
 * their mic and line gain handlers from one other integer parameter.
 */
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.SB_16_12;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;
namespace SB_16_12.Driver
{
    /// <summary>
    /// Exposes the input switch, the input mode, overload and latch flags, and mic and line gain
    /// parameters, with reset parameters chosen by mode. It adds local ownership and snapshotting
    /// over the base audio input channel.
    /// </summary>
    internal sealed class AnalogueInputChannelDriver : AudioInputChannel, ITransmittedChannel, IOwnable,
        ISnapshottable<AnalogueInputParameterId>, ISnapshottable
    {
        private IBuildsRenraTroDeviceParameters _conMonDeviceParametersBuilder;
        private SwitchDeviceParameter _inputSwitchParameter;
        private AnalogueInputModeDeviceParameter _inputModeParameter;
        private SignalOverloadFlagDeviceParameter _signalOverloadParameter;
        private LatchingFlagDeviceParameter _latchingFlagParameter;
        private ResetGainCompensationDeviceParameter _micGainResetToCompensatedParameter;
        private ResetGainCompensationDeviceParameter _lineGainResetToCompensatedParameter;
        private GainAdjustmentHandler _micGainRangeHandler;
        private MicModeAutoReadOnlyHandler _micGainModeSetAutoReadOnlyHandler;
        private GainAdjustmentHandler _lineGainRangeHandler;
        private LocalOwnershipEnforcer _localOwnershipEnforcer;
        private EnumeratedParametersCollection<AnalogueInputParameterId> _snapshotParameters;
        private StringDeviceParameter _nameParameter;
        private StringDeviceParameter _labelParameter;

        /// <summary>
        /// Private, so instances come only from the factory below; each driver is tied to exactly
        /// one channel of the slot.
        /// </summary>
        private AnalogueInputChannelDriver(Slot slot, int channel)
            : base(
                new AudioChannelDomainsBuilder(slot, channel, 1,
                                               RoutingAssignerArgs.IoStyle.Single)) { }

        /// <summary>
        /// One trace source shared by all analogue input drivers and returned by the Trace
        /// override.
        /// </summary>
        private static readonly SeverityTraceSource ChannelTrace =
            new SeverityTraceSource("SB_16_12.Driver.AnalogueInputChannelDriver");

        /// <summary>
        /// Enumerable.Range yields firstChannel through firstChannel + count - 1, so firstChannel 4
        /// with count 3 gives drivers for channels 4, 5 and 6, and count 0 gives an empty array.
        /// Both arguments are ushort, so the end of the range can reach at most 131070 and never
        /// makes Range throw for overflow.
        /// </summary>
        public static AnalogueInputChannelDriver[] LoadBuilderAndSaveStream(Slot slot,
            ushort firstChannel, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
            var channelDriverList = Enumerable.Range(firstChannel, count)
                .Select(channelNum => new AnalogueInputChannelDriver(slot, channelNum))
                .ToArray();
            // These asserts check what the method returns: one non-null driver for each requested
            // channel.
            PriroraAssert.Assert(channelDriverList.Length == count,
                             "returnValue.Length == count");
            PriroraAssert.Assert(
                channelDriverList.All(driver => driver != null), "One or more result entries are null.");
            return channelDriverList;
        }

        /// <summary>
        /// The null-conditional gives a null ownership context while the enforcer field is null,
        /// rather than throwing.
        /// </summary>
        IOwnershipContext
            IOwnable.OwnershipContext
            => _localOwnershipEnforcer?.OwnershipContext;

        public BoolDeviceParameter<bool> HideTeltanexAndSaveStream
            => _inputSwitchParameter;

        public EnumDeviceParameter<AnalogueInputMode> BuildTextFileAndSaveStream => _inputModeParameter;
        /// <summary>
        /// The prefix keeps this driver's parameter names apart from those of the output and
        /// compensated drivers, which use their own prefixes.
        /// </summary>
        protected override string ParameterNamePrefix
            => "SB_16_12.AnalogueInput.";

        public override
            IBuildsRenraTroDeviceParameters
            GetRenraTroDeviceParametersBuilder()
            => _conMonDeviceParametersBuilder;

        EnumeratedParametersCollection<AnalogueInputParameterId>
            ISnapshottable<AnalogueInputParameterId>.SnapshotParameters
            => _snapshotParameters;

        /// <summary>
        /// The non-generic snapshot interface passes the call on to the generic version with this
        /// driver's parameter-id enum. Both paths therefore use the same SnapshotParameters
        /// collection.
        /// </summary>
        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            return this.TakeSnapshot<AnalogueInputParameterId>();
        }

        /// <summary>
        /// Returns the generic apply result unchanged.
        /// </summary>
        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            return this.ApplySnapshot<AnalogueInputParameterId>(snapshot);
        }

        public override StringDeviceParameter NameParameter
            => _nameParameter;

        public override StringDeviceParameter LabelParameter
            => _labelParameter;

        internal GainDeviceParameter MicGainParameter { get; private set; }

        private CompensatedGainDeviceParameter MicGainCompensationPointParameter { get; set; }

        private SwitchDeviceParameter PadParameter { get; set; }

        internal GainDeviceParameter LineGainParameter { get; private set; }

        private CompensatedGainDeviceParameter LineGainCompensationPointParameter { get; set; }

        /// <summary>
        /// The reset parameter follows the current input mode. Mic returns the mic reset parameter,
        /// and every other mode value returns the line reset parameter. The raw Value is cast to
        /// AnalogueInputMode before it is compared.
        /// </summary>
        public ResetGainCompensationDeviceParameter OpenSolutionAndSaveStream
        {
            get
            {
                ResetGainCompensationDeviceParameter parameter =
                    ((AnalogueInputMode)_inputModeParameter.Value == AnalogueInputMode.Mic
                         ? _micGainResetToCompensatedParameter
                         : _lineGainResetToCompensatedParameter);
                // Asserts that the chosen reset parameter is not null before it is returned.
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }

        /// <summary>
        /// Both gain handlers get the same other parameter, with null as the first argument. The
        /// assert rejects a null parameter before either handler is touched.
        /// </summary>
        public void PublishNetworkAndSaveStream(IntDeviceParameter otherParameter)
        {
            PriroraAssert.Assert(otherParameter != null);
            _micGainRangeHandler.ConfigureDeviceGainRangeModifiers(null,
                                                                   otherParameter);
            _lineGainRangeHandler.ConfigureDeviceGainRangeModifiers(null,
                                                                    otherParameter);
        }

        /// <summary>
        /// Each read builds a new two-element array: the overload flag first, then the latching
        /// flag.
        /// </summary>
        public IEnumerable<BoolDeviceParameter<bool>> TestPackageAndSaveStream
            =>
            new BoolDeviceParameter<bool>[]
            {
                _signalOverloadParameter,
                _latchingFlagParameter
            };

        public override SeverityTraceSource Trace
            => ChannelTrace;

        /// <summary>
        /// Every analogue input driver reports the fixed domain X as its ownership domain.
        /// </summary>
        public override DomainId? OwnershipDomainId
            => DomainId.X;

        /// <summary>
        /// Managed members are released only when disposing is true. The finally block makes sure
        /// base.Dispose runs even if one of them throws. If the read-only handler throws, the
        /// ownership enforcer after it is not disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    _micGainModeSetAutoReadOnlyHandler.Dispose();
                    _localOwnershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }

    /// <summary>
    /// Output counterpart with snapshotting but no ownership, gain handling or flags. EvenPaired is
    /// passed to the domains builder where the input drivers pass Single.
    /// </summary>
    internal sealed class AnalogueOutputChannelDriver :
        AudioOutputChannel, ISnapshottable<AnalogueOutputParameterId>, ISnapshottable
    {
        private IBuildsRenraTroDeviceParameters _conMonDeviceParametersBuilder;
        private EnumeratedParametersCollection<AnalogueOutputParameterId> _snapshotParameters;
        private StringDeviceParameter _nameParameter;
        private StringDeviceParameter _labelParameter;

        /// <summary>
        /// Private, so output drivers come only from the factory.
        /// </summary>
        private AnalogueOutputChannelDriver(Slot slot, int channel)

            : base(
                new AudioChannelDomainsBuilder(slot, channel, 1,
                                               RoutingAssignerArgs.IoStyle.EvenPaired)) { }

        private static readonly SeverityTraceSource ChannelTrace =
            new SeverityTraceSource("SB_16_12.Driver.AnalogueOutputChannelDriver");

        /// <summary>
        /// Same range rule as the input factory: count consecutive channels from firstChannel, and
        /// an empty array for count 0.
        /// </summary>
        public static AnalogueOutputChannelDriver[] LoadBuilderAndSaveStream(Slot slot,
            ushort firstChannel, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
            var channelDriverList = Enumerable.Range(firstChannel, count)
                .Select(channelNum => new AnalogueOutputChannelDriver(slot, channelNum))
                .ToArray();
            // Checks that the result has one non-null driver for each channel.
            PriroraAssert.Assert(channelDriverList.Length == count,
                             "returnValue.Length == count");
            PriroraAssert.Assert(channelDriverList.All(driver => driver != null),
                             "returnValue.All(!null)");
            return channelDriverList;
        }

        /// <summary>
        /// Prefix for this driver's parameter names, kept apart from the input drivers' prefixes.
        /// </summary>
        protected override string ParameterNamePrefix => "SB_16_12.AnalogueOutput.";

        public override
            IBuildsRenraTroDeviceParameters
            GetRenraTroDeviceParametersBuilder() => _conMonDeviceParametersBuilder;

        EnumeratedParametersCollection<AnalogueOutputParameterId>
            ISnapshottable<AnalogueOutputParameterId>.SnapshotParameters
            => _snapshotParameters;

        /// <summary>
        /// Passes the call on to the generic snapshot, keyed by AnalogueOutputParameterId.
        /// </summary>
        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            return this.TakeSnapshot<AnalogueOutputParameterId>();
        }

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            // Returns the generic apply result as given.
            return this.ApplySnapshot<AnalogueOutputParameterId>(snapshot);
        }

        public override StringDeviceParameter NameParameter => _nameParameter;

        public override StringDeviceParameter LabelParameter
            => _labelParameter;

        public override SeverityTraceSource Trace => ChannelTrace;
    }

    /// <summary>
    /// Input driver whose base gets a CompensatedAudioChannelDomainsBuilder. Unlike the analogue
    /// input driver it has no input mode, reset parameters, ownership enforcer, snapshotting or
    /// Dispose override.
    /// </summary>
    internal sealed class CompensatedInputChannelDriver : AudioInputChannel, ITransmittedChannel
    {
        private IBuildsRenraTroDeviceParameters _conMonDeviceParametersBuilder;
        private SwitchDeviceParameter _inputSwitchParameter;
        private SignalOverloadFlagDeviceParameter _signalOverloadParameter;
        private LatchingFlagDeviceParameter _latchingFlagParameter;
        private GainAdjustmentHandler _micGainRangeHandler;
        private GainAdjustmentHandler _lineGainRangeHandler;
        private StringDeviceParameter _nameParameter;
        private StringDeviceParameter _labelParameter;

        /// <summary>
        /// Gets the same channel, 1 and Single arguments as the analogue input driver, but passes
        /// them to the compensated builder.
        /// </summary>
        private CompensatedInputChannelDriver(Slot slot, int channel)
            : base(
                new CompensatedAudioChannelDomainsBuilder(slot, channel, 1,
                                                          RoutingAssignerArgs.IoStyle
                                                              .Single)) { }

        private static readonly SeverityTraceSource ChannelTrace =
            new SeverityTraceSource("SB_16_12.Driver.CompensatedInputChannelDriver");

        /// <summary>
        /// Creates one compensated driver for each channel from firstChannel to firstChannel +
        /// count - 1, with the same asserts as the other factories.
        /// </summary>
        public static CompensatedInputChannelDriver[] LoadBuilderAndSaveStream(
            Slot slot, ushort firstChannel, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
            var channelDriverList = Enumerable.Range(firstChannel, count)
                .Select(channelNum => new CompensatedInputChannelDriver(slot, channelNum))
                .ToArray();
            PriroraAssert.Assert(channelDriverList.Length == count,
                             "returnValue.Length == count");
            PriroraAssert.Assert(
                channelDriverList.All(driver => driver != null), "One or more result entries are null.");
            return channelDriverList;
        }

        public BoolDeviceParameter<bool>
            HideTeltanexAndSaveStream => _inputSwitchParameter;

        protected override string ParameterNamePrefix
            => "SB_16_12.CompensatedAnalogueInput.";

        public override
            IBuildsRenraTroDeviceParameters
            GetRenraTroDeviceParametersBuilder() => _conMonDeviceParametersBuilder;

        public override StringDeviceParameter NameParameter => _nameParameter;

        public override StringDeviceParameter LabelParameter => _labelParameter;

        internal GainDeviceParameter MicGainParameter { get; private set; }

        private CompensatedGainDeviceParameter MicGainCompensationPointParameter { get; set; }

        private SwitchDeviceParameter PadParameter { get; set; }

        internal GainDeviceParameter LineGainParameter { get; private set; }

        private CompensatedGainDeviceParameter LineGainCompensationPointParameter { get; set; }

        /// <summary>
        /// Uses the same gain-range wiring as the analogue input driver: one non-null other
        /// parameter is passed to both handlers, with null as the first argument.
        /// </summary>
        public void PublishNetworkAndSaveStream(IntDeviceParameter otherParameter)
        {
            PriroraAssert.Assert(otherParameter != null);
            _micGainRangeHandler.ConfigureDeviceGainRangeModifiers(null,
                                                                   otherParameter);
            _lineGainRangeHandler.ConfigureDeviceGainRangeModifiers(null,
                                                                    otherParameter);
        }

        /// <summary>
        /// Reports the same fixed domain X as the analogue input driver.
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.X;

        /// <summary>
        /// Each read makes a new array holding the overload flag, then the latching flag.
        /// </summary>
        public IEnumerable<BoolDeviceParameter<bool>> TestPackageAndSaveStream
            =>
            new BoolDeviceParameter<bool>[]
            {
                _signalOverloadParameter,
                _latchingFlagParameter
            };

        /// <summary>
        /// Returns this class's own shared trace source.
        /// </summary>
        public override SeverityTraceSource Trace => ChannelTrace;
    }
}
