/*
 * Wires a device driver's parameters to the inputs and outputs of its main IO collection and to
 * the current routing device. After IO is built and registered, aggregate switch parameters
 * (clear-all attention, any attention, any overload, recalibrate all) are fed with per-input and
 * per-output flags. Ownership macros are published to two domains, and a comparison parameter
 * tests the routing device's transmit channel count against the input count declared in the class
 * attribute. Handlers on the routing device, on analogue input mode parameters and on channel
 * switch parameters keep these links current, and Dispose drops the routing, sample rate and
 * channel switch subscriptions. BuildIOParameters sets _mainIO, which HandleBuiltAndRegisteredIO
 * then reads.
 */
namespace PRIRORA.SB_32_24.Driver
{
    using SB_32_24;
    using SB_32_24.Annotations;
    using System.Diagnostics;
    using TempestDante.IODevice;
    using TempestDante.IODevice.Construction;
    using TempestDante.IODevice.Control;
    using TempestDante.IODevice.Ownership.Control;
    using NetworkTypes.IODevice;
    using Severity;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Control;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.WelveZo;
    using PRIRORA.IODevice.Parameter;
    using SolraLor.Domains;
    using TempestDante.IODevice.Snapshotting;
    using PRIRORA.IODevice.Snapshotting;
    using PRIRORA.WelveZo.Ownership;
    using SolraLor;
    using PRIRORA.DanteDotNet.Routing;
    using UtilsLib;

    /// <summary>
    /// SetUpChannelCountComparison reads this attribute's AudioInputCount and RensaviaInputCount at
    /// runtime, so the values here directly set the configured input count.
    /// </summary>
    [SB_32_24_Specification(32, 16, 0, 0, 8, 8, 2, 4, ImplementsRenraTroProtocol = true)]
    [DeviceContracts]
    [DeviceClassification("SB 32.24", false)]
    internal sealed class TeltanexResolverActivityQueue :
        ConnectionConverterActivityQueue,
        IHasRecalibrateAllParameter
    {
        /// <summary>
        /// Both trace sources are static, so every instance of this driver writes to the same two
        /// sources; the info source is created at Information level.
        /// </summary>
        private static readonly SeverityTraceSource _trace = new SeverityTraceSource(
            "SB_32_24.Driver.SB_32_24_A_DeviceDriver");

        private static readonly SeverityTraceSource _infoTrace =
            new SeverityTraceSource("SB_32_24.Driver.SB_32_24_A_DeviceDriver(info)", SourceLevels.Information);

        /// <summary>
        /// Main IO collection for sub-host Host1, set in BuildIOParameters and read by each
        /// registration step in HandleBuiltAndRegisteredIO.
        /// </summary>
        private DeviceIOCollection _mainIO;
        private List<DeviceParameter> _attachableParameters;
        private IBuildsRenraTroDeviceParameters _renraTroParametersBuilder;
        private EnumeratedParametersCollection<DeviceParameterId> _parameters;
        private LogicalOrDeviceParameter _anyAttentionParameter;
        private LogicalOrDeviceParameter _anyOverloadParameter;
        private MultiSwitchStateDeviceParameter _clearAllAttentionParameter;
        private MultiSwitchStateDeviceParameter _recalibrateAllParameter;
        /// <summary>
        /// Object one holds the routing device's transmit channel count and object two the
        /// configured input count; its comparison function is set in SetUpChannelCountComparison.
        /// </summary>
        private ComparisonDeviceParameter _channelCountComparisonParameter;
        private OwnershipMacroDeviceParameter _ownershipMacroParameter1;
        private OwnershipMacroDeviceParameter _ownershipMacroParameter2;
        private OwnershipMacroDeviceParameter _ownershipMacroParameter3;
        private LocalOwnershipStateDeviceParameter _localOwnershipParameter;
        private IntDeviceParameter _sharedInputParameter;
        /// <summary>
        /// The routing device and its sample rate handler are cached so their event handlers can be
        /// removed when the routing device changes or on dispose.
        /// </summary>
        private RoutingDevice _routingDevice;
        private DeviceSampleRateHandler _sampleRateHandler;

        public TeltanexResolverActivityQueue(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
        }

        public override SeverityTraceSource Trace
        {
            get
            {
                return _trace;
            }
        }

        public override SeverityTraceSource InfoTrace
        {
            get
            {
                return _infoTrace;
            }
        }

        public override string ParameterNamePrefix
        {
            get
            {
                return "SB_32_24.DeviceA.";
            }
        }

        protected override LocalOwnershipStateDeviceParameter LocalOwnershipParameter
        {
            get
            {
                return _localOwnershipParameter;
            }
        }

        /// <summary>
        /// Exposes the recalibrate-all switch for IHasRecalibrateAllParameter; its registered
        /// switches are replaced whenever an analogue input mode changes.
        /// </summary>
        public MultiSwitchStateDeviceParameter RecalibrateAllParameter
        {
            get
            {
                return _recalibrateAllParameter;
            }
        }

        /// <summary>
        ///     Gets GetClearAllAttentionDeviceParameter.
        /// </summary>
        /// <returns>A <see cref="DeviceParameter"/> object.</returns>
        public override DeviceParameter GetClearAllAttentionDeviceParameter()
        {
            return _clearAllAttentionParameter;
        }

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new ActivatorFactoryActivityQueue();
        }

        /// <summary>
        /// Handlers are detached from the cached device and handler before they are re-read, so a
        /// device swap never leaves two subscriptions. If the host is null the cached values are
        /// kept and re-subscribed, which still gives one subscription each since they were just
        /// removed. The channel count is refreshed before the base handler runs.
        /// </summary>
        protected override void HandleRoutingDeviceChanged()
        {
            if (_sampleRateHandler != null)
            {
                _sampleRateHandler.StatusChanged -= OnSampleRateStatusChanged;
            }

            if (_routingDevice != null)
            {
                _routingDevice.DeviceTxChannels.HasObtainedChannelsChanged -= OnTxChannelsChanged;
            }

            if (DanteRoutingDeviceHost != null)
            {
                _routingDevice = DanteRoutingDeviceHost.RoutingDevice;
                _sampleRateHandler = DanteRoutingDeviceHost.RoutingDevice?.SampleRateHandler;
            }

            if (_routingDevice != null)
            {
                _routingDevice.DeviceTxChannels.HasObtainedChannelsChanged += OnTxChannelsChanged;
            }

            if (_sampleRateHandler != null)
            {
                _sampleRateHandler.StatusChanged += OnSampleRateStatusChanged;
            }

            UpdateTxChannelCount();

            base.HandleRoutingDeviceChanged();
        }

        private void OnTxChannelsChanged(object sender, EventArgs e)
        {
            UpdateTxChannelCount();
        }

        private void OnSampleRateStatusChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Does nothing until the comparison parameter exists or while no routing device is cached.
        /// For example, a device with 8 transmit channels sets object one to 8.
        /// </summary>
        private void UpdateTxChannelCount()
        {
            var si = _channelCountComparisonParameter;
            if (si != null)
            {
                // This reads the cached _routingDevice, which stays set when the host becomes
                // null, so the count comes from the device the change handler kept.
                var device = _routingDevice;
                if (device != null)
                {
                    si.SetObjectOne(device.DeviceTxChannels.AllChannels.Count());
                }
            }
        }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return _renraTroParametersBuilder;
        }

        /// <summary>
        /// Relies on _mainIO from BuildIOParameters: the shared input parameter is handed to
        /// inputs, then the attention, recalibrate and overload aggregates are registered from the
        /// same collection before the ownership macros are published.
        /// </summary>
        protected override void HandleBuiltAndRegisteredIO()
        {
            RebuildVectorAndFindStore(_mainIO);
            RegisterAttentionParameters(_mainIO);
            SubscribeAnalogueInputModes();
            RemovePageAndFindStore(_mainIO);

            // Null macro parameters are dropped, and the same array is published to both the Host1
            // and Host3 domains.
            var array = new[] { _ownershipMacroParameter1, _ownershipMacroParameter2, _ownershipMacroParameter3 }.WhereNotNull().ToArray();
            RegistrySettingsActivityQueue.PublishDeployment(this, array, DomainId.Host1);
            RegistrySettingsActivityQueue.PublishDeployment(this, array, DomainId.Host3);

            // Channel count comparison and channel switch subscriptions are set up last, just
            // before the base handler.
            SetUpChannelCountComparison();
            SubscribeChannelSwitches();
            base.HandleBuiltAndRegisteredIO();
        }

        protected override void BuildIOParameters()
        {
            // Captures the Host1 collection before the base call so later registration steps have
            // it.
            _mainIO = GetDeviceIOCollection(TempestDante.IODevice.SubHostId.Host1);
            base.BuildIOParameters();
        }

        /// <summary>
        /// Returns null instead of an empty snapshot while the parameter collection has not been
        /// set.
        /// </summary>
        public override Snapshot TakeSnapshotOfDeviceParameters()
        {
            var snapshot = _parameters;
            if (snapshot == null)
            {
                return null;
            }

            return snapshot.TakeSnapshotOfParameters();
        }

        /// <summary>
        /// A snapshot is ignored while there is no parameter collection; otherwise the parameters
        /// are put in recall order first and the snapshot is applied to that ordering.
        /// </summary>
        protected override void ApplySnapshotToDeviceParameters(Snapshot snapshot)
        {
            var target = _parameters;
            if (target == null)
            {
                return;
            }

            target.OrderForSnapshotRecall().ApplySnapshot(snapshot);
        }

        /// <summary>
        /// Base parameters are attached first, then each non-null extra parameter in list order.
        /// </summary>
        protected override void AttachDeviceParameters(Host netHost)
        {
            base.AttachDeviceParameters(netHost);

            foreach (var p in _attachableParameters.WhereNotNull())
            {
                AttachParameter(p);
            }
        }

        protected override LocalOwnershipStateDeviceParameter SaveOptionsAndFindStore()
        {
            return _localOwnershipParameter;
        }

        /// <summary>
        /// Cast requires every input to be a GroupLayoutActivityQueue; an input of another type
        /// throws InvalidCastException during enumeration.
        /// </summary>
        public void RebuildVectorAndFindStore(DeviceIOCollection ioCollection)
        {
            PriroraAssert.Assert(ioCollection != null);

            foreach (var im in ioCollection.Inputs.Cast<GroupLayoutActivityQueue>())
            {
                im.HideXmlFileAndFindStore(_sharedInputParameter);
            }
        }

        private void RegisterAttentionParameters(DeviceIOCollection ioCollection)
        {
            PriroraAssert.Assert(ioCollection != null);

            // One flag per input is gathered and the same array is registered with both the
            // clear-all attention and the any-attention parameters, so both cover the same set.
            var p = Enumerables.Flatten<BoolDeviceParameter<bool>>(new[]
            {
                ioCollection.Inputs.Cast<GroupLayoutActivityQueue>().Select(si => si.SaveTextFileAndFindStore)
            }).ToArray();

            _clearAllAttentionParameter.RegisterSwitchParameters(p);
            _anyAttentionParameter.RegisterSwitchParameters(p);
        }

        /// <summary>
        /// Recalibrate switches are registered once up front, and each input's mode parameter is
        /// then subscribed so a mode change re-runs that registration.
        /// </summary>
        private void SubscribeAnalogueInputModes()
        {
            PriroraAssert.Assert(_mainIO != null);
            RegisterRecalibrateParameters();

            var p = Enumerables.Flatten(new[]
            {
                _mainIO.Inputs.Cast<GroupLayoutActivityQueue>().Select(i => i.SplitLineAndFindStore)
            }).ToArray();

            foreach (var pi in p)
            {
                pi.ValueUpdated += OnAnalogueInputModeUpdated;
            }
        }

        private void OnAnalogueInputModeUpdated(object sender, EventArgs e)
        {
            RegisterRecalibrateParameters();
        }

        /// <summary>
        /// Deregistering everything before registering the current set means repeated calls after
        /// mode changes replace the switches rather than add duplicates.
        /// </summary>
        private void RegisterRecalibrateParameters()
        {
            var p = Enumerables.Flatten(new[]
                {
                    _mainIO.Inputs.Cast<GroupLayoutActivityQueue>().Select(i => i.SelectToolbarAndFindStore)
                }).ToArray();

            _recalibrateAllParameter.DeregisterAllSwitchParameters();
            _recalibrateAllParameter.RegisterSwitchParameters(p);
        }

        /// <summary>
        /// Channel switch inputs come from the Host7 collection; when the device has no such
        /// collection nothing is subscribed.
        /// </summary>
        private void SubscribeChannelSwitches()
        {
            var c = GetDeviceIOCollection(TempestDante.IODevice.SubHostId.Host7);
            if (c != null)
            {
                Enumerables.Flatten(new[]
                    {
                        c.Inputs.Cast<ChannelSwitchInput>().Select(i => i.EnabledParameter)
                    })
                    .ForEach(AddChannelSwitchHandler);
            }
        }

        /// <summary>
        /// Mirrors SubscribeChannelSwitches over the same Host7 collection so each handler added
        /// there is removed here.
        /// </summary>
        private void UnsubscribeChannelSwitches()
        {
            var c = GetDeviceIOCollection(TempestDante.IODevice.SubHostId.Host7);
            if (c != null)
            {
                Enumerables.Flatten(new[]
                    {
                        c.Inputs.Cast<ChannelSwitchInput>().Select(i => i.EnabledParameter)
                    })
                    .ForEach(RemoveChannelSwitchHandler);
            }
        }

        /// <summary>
        /// Enabling or disabling a channel re-maps the routing device's channels and then signals
        /// that metered components changed.
        /// </summary>
        private void OnChannelSwitchUpdated(object sender, ParameterValueEventArgs<bool> a)
        {
            RefreshRoutingDeviceChannelMapping();
            OnMeteredComponentsUpdated();
        }

        private void SetUpChannelCountComparison()
        {
            // True only when both objects are ints and object one is less than object two: 8
            // transmit channels against 10 configured inputs gives true, 10 against 10 gives
            // false, and a non-int object gives false.
            _channelCountComparisonParameter.SetComparisonFunction(
                (o, p) => o is int && p is int && (int)o < (int)p);

            // The configured input count is the analogue input count plus the RENSAVIA input count,
            // both taken from this class's SB_32_24_Specification attribute.
            var l1 = SB_32_24_SpecificationAttribute.GetValue(this, a => a.AudioInputCount);
            var l2 = SB_32_24_SpecificationAttribute.GetValue(this, a => a.RensaviaInputCount);

            _channelCountComparisonParameter.SetObjectTwo(l1 + l2);
        }

        public void RemovePageAndFindStore(DeviceIOCollection ioCollection)
        {
            PriroraAssert.Assert(ioCollection != null);

            // Each input contributes all of its flags through SelectMany while each output
            // contributes one overload flag, and the combined array goes to the any-overload
            // parameter.
            var p = Enumerables.Flatten(new IEnumerable<BoolDeviceParameter<bool>>[]
            {
                ioCollection.Inputs.Cast<GroupLayoutActivityQueue>().SelectMany(i => i.FreeDirectoryAndFindStore),
                ioCollection.Outputs.Cast<ServerSerializerActivityQueue>().Select(o => o.SignalOverloadFlagParameter)
            }).ToArray();

            _anyOverloadParameter.RegisterSwitchParameters(p);
        }

        /// <summary>
        /// base.Dispose sits in finally so it runs even if removing a handler throws; handlers are
        /// only removed when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (_sampleRateHandler != null)
                    {
                        _sampleRateHandler.StatusChanged -= OnSampleRateStatusChanged;
                        _sampleRateHandler = null;
                    }

                    if (_routingDevice != null)
                    {
                        _routingDevice.DeviceTxChannels.HasObtainedChannelsChanged -= OnTxChannelsChanged;
                        _routingDevice = null;
                    }

                    UnsubscribeChannelSwitches();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private void AddChannelSwitchHandler(BoolDeviceParameter<bool> entry)
        {
            entry.ValueUpdated += OnChannelSwitchUpdated;
        }

        private void RemoveChannelSwitchHandler(BoolDeviceParameter<bool> entry)
        {
            entry.ValueUpdated -= OnChannelSwitchUpdated;
        }

        /// <summary>
        /// Factory that creates this driver for a given host and index; the classification state
        /// passed in goes to the base class.
        /// </summary>
        internal sealed class EditorTokenActivityQueue :
            AddinInvokerActivityQueue<TeltanexResolverActivityQueue>
        {
            internal EditorTokenActivityQueue(SB_32_24_A_DeviceClassification state)
                : base(state)
            {
            }

            protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
            {
                return new TeltanexResolverActivityQueue(host, indexOnHost);
            }
        }
    }
}
