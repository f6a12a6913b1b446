/*
 * Device driver that builds on RegistryCollectionSymbolSite and, once its I/O is built and
 * registered, wires per-input and per-output parameters into aggregate parameters: input switches
 * for clear-all-attention and any-input-enabled, recalibrate switches that are rebuilt whenever an
 * input mode parameter updates, and overload flags for any-overload. It follows the host's routing
 * device, moving its event subscriptions when that device changes, and feeds the live transmit
 * channel count into a comparison parameter whose other side is fixed from the specification
 * attribute. Enable switches on the TxChannels sub-host refresh the routing channel mapping and
 * notify metered components. BuildIOParameters must run before HandleBuiltAndRegisteredIO, which
 * reads the audio collection it stores, and Dispose removes the handlers added along the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SB_32_24;
using PRIRORA.SB_32_24.Annotations;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
    /// <summary>
    /// The specification attribute values are read back at runtime by
    /// SetupTxChannelCountComparison, so changing them changes the expected channel count.
    /// </summary>
    [SB_32_24_Specification(32, 16, 0, 0, 8, 8, 2, 4, ImplementsRenraTroProtocol = true)]
    [DeviceContracts]
    [DeviceClassification("SB 32.24", false)]
    internal sealed class PageAttributeSymbolSite : RegistryCollectionSymbolSite, IHasRecalibrateAllParameter
    {
        #region Fields

        /// <summary>
        /// Both trace sources are static, so every instance of this driver shares them; the second
        /// one is created at Information level.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(@"SB_32_24.Driver.SB_32_24_A_DeviceDriver");
        private static readonly SeverityTraceSource s_infoTrace = new SeverityTraceSource(@"SB_32_24.Driver.SB_32_24_A_DeviceDriver(info)", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Set in BuildIOParameters; the registration methods assert it is non-null, while
        /// UnregisterInputModeHandlers simply returns when it is null.
        /// </summary>
        private DeviceIOCollection m_audioIO;
        /// <summary>
        /// Attached after the base parameters in AttachDeviceParameters, with null entries skipped.
        /// </summary>
        private List<DeviceParameter> m_additionalParameters;
        private IBuildsRenraTroDeviceParameters m_renraTroParametersBuilder;
        /// <summary>
        /// When null, TakeSnapshotOfDeviceParameters returns null and
        /// ApplySnapshotToDeviceParameters does nothing.
        /// </summary>
        private EnumeratedParametersCollection<DeviceParameterId> m_snapshotParameters;
        private LogicalOrDeviceParameter m_anyInputEnabledParameter;
        private LogicalOrDeviceParameter m_anyOverloadParameter;
        private MultiSwitchStateDeviceParameter m_clearAllAttentionParameter;
        private MultiSwitchStateDeviceParameter m_recalibrateAllParameter;
        /// <summary>
        /// Object one is the live transmit channel count and object two the expected count; the
        /// result is true only when both are ints and the live count is smaller.
        /// </summary>
        private ComparisonDeviceParameter m_txChannelCountComparison;
        /// <summary>
        /// Any of the three macros may be null; HandleBuiltAndRegisteredIO drops nulls before
        /// passing them on.
        /// </summary>
        private OwnershipMacroDeviceParameter m_firstOwnershipMacro;
        private OwnershipMacroDeviceParameter m_secondOwnershipMacro;
        private OwnershipMacroDeviceParameter m_thirdOwnershipMacro;
        private LocalOwnershipStateDeviceParameter m_localOwnershipParameter;
        private IntDeviceParameter m_inputIntParameter;
        /// <summary>
        /// Routing device and sample rate handler are cached so handlers are removed from the same
        /// instances they were added to, even after the host has moved on to another routing
        /// device.
        /// </summary>
        private RoutingDevice m_routingDevice;
        private DeviceSampleRateHandler m_sampleRateHandler;

        #endregion

        #region Constructors and destructors

        public PageAttributeSymbolSite(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
        }

        #endregion

        #region Overrides

        public override SeverityTraceSource Trace { get { return s_trace; } }

        public override SeverityTraceSource InfoTrace { get { return s_infoTrace; } }

        public override string ParameterNamePrefix { get { return @"SB_32_24.DeviceA."; } }

        #endregion

        #region Protected methods

        protected override LocalOwnershipStateDeviceParameter LocalOwnershipParameter { get { return m_localOwnershipParameter; } }

        #endregion

        #region Public == Interface IHasRecalibrateAllParameter

        public MultiSwitchStateDeviceParameter RecalibrateAllParameter { get { return m_recalibrateAllParameter; } }

        #endregion

        #region Public methods

        public override DeviceParameter GetClearAllAttentionDeviceParameter()
        {
            return m_clearAllAttentionParameter;
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Each call returns a new builder instance.
        /// </summary>
        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new IconCollectionSymbolSite();
        }

        /// <summary>
        /// Handlers are removed from the old instances before the cache is replaced, so the same
        /// handler is never added twice to one device.
        /// </summary>
        protected override void HandleRoutingDeviceChanged()
        {
            if (m_sampleRateHandler != null)
            {
                m_sampleRateHandler.StatusChanged -= HandleSampleRateStatusChanged;
            }
            if (m_routingDevice != null)
            {
                m_routingDevice.DeviceTxChannels.HasObtainedChannelsChanged -= HandleTxChannelsObtainedChanged;
            }

            // When DanteRoutingDeviceHost is null the cached references stay as they were, and the
            // handlers below are added back to those same instances.
            if (DanteRoutingDeviceHost != null)
            {
                this.m_routingDevice = DanteRoutingDeviceHost.RoutingDevice;
                // The null-conditional leaves the sample rate handler null when the host has no
                // routing device.
                this.m_sampleRateHandler = DanteRoutingDeviceHost.RoutingDevice?.SampleRateHandler;
            }
            if (m_routingDevice != null)
            {
                m_routingDevice.DeviceTxChannels.HasObtainedChannelsChanged += HandleTxChannelsObtainedChanged;
            }
            if (m_sampleRateHandler != null)
            {
                m_sampleRateHandler.StatusChanged += HandleSampleRateStatusChanged;
            }
            
            // Pushes the current count into the comparison before the base class handles the
            // change.
            UpdateTxChannelCount();
                        
            base.HandleRoutingDeviceChanged();
        }

        /// <summary>
        /// Re-counts all channels each time the routing device reports a change in obtained
        /// channels.
        /// </summary>
        private void HandleTxChannelsObtainedChanged(object sender, EventArgs e)
        {
            UpdateTxChannelCount();
        }

        private void HandleSampleRateStatusChanged(object sender, EventArgs e)
        {
        }

        private void UpdateTxChannelCount()
        {
            var p = this.m_txChannelCountComparison;
            // Does nothing until the comparison parameter exists and a host is present.
            if (p != null && DanteRoutingDeviceHost != null)
            {
                // Enumerates AllChannels to count them, so the value is the full channel count at
                // the moment of the call.
                p.SetObjectOne(DanteRoutingDeviceHost.RoutingDevice.DeviceTxChannels.AllChannels.Count());
            }
        }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return this.m_renraTroParametersBuilder;
        }

        /// <summary>
        /// The steps below use the audio collection stored by BuildIOParameters; the base handler
        /// runs only after this class has wired its own parameters.
        /// </summary>
        protected override void HandleBuiltAndRegisteredIO()
        {
            LoadDeviceAndSaveStream(this.m_audioIO);
            RegisterInputEnabledSwitches(this.m_audioIO);
            RegisterInputModeHandlers();
            CheckClientAndSaveStream(this.m_audioIO);

            // Only the non-null macros are kept, and the same array is passed for both the Control
            // and the Routing domain.
            OwnershipMacroDeviceParameter[] ownership = new[] { m_firstOwnershipMacro, m_secondOwnershipMacro, m_thirdOwnershipMacro }
                .WhereNotNull().ToArray();

            MemoryListSymbolSite.TogglePlugin(this, ownership, DomainId.Control);
            MemoryListSymbolSite.TogglePlugin(this, ownership, DomainId.Routing);

            // Sets the comparison function and expected value; the live value is supplied
            // separately by UpdateTxChannelCount.
            SetupTxChannelCountComparison();
            SubscribeChannelSwitches();

            base.HandleBuiltAndRegisteredIO();
        }

        protected override void BuildIOParameters()
        {
            // Stored before the base builds parameters so that later steps can read it.
            this.m_audioIO = GetDeviceIOCollection(SubHostId.Audio);

            base.BuildIOParameters();
        }

        public override Snapshot TakeSnapshotOfDeviceParameters()
        {
            var parameters = m_snapshotParameters;
            if (parameters == null)
            {
                return null;
            }
            return parameters.TakeSnapshotOfParameters();
        }
        protected override void ApplySnapshotToDeviceParameters(Snapshot snapshot)
        {
            var parameters = m_snapshotParameters;
            if (parameters == null)
            {
                return;
            }
            // The snapshot is applied in the order returned by OrderForSnapshotRecall rather than
            // in storage order.
            parameters.OrderForSnapshotRecall().ApplySnapshot(snapshot);
        }
    
        protected override void AttachDeviceParameters(Host netHost)
        {
            base.AttachDeviceParameters(netHost);

            // Runs after the base has attached its own parameters, calling AttachParameter once
            // for each non-null extra parameter.
            foreach (var p in m_additionalParameters.WhereNotNull())
            {
                AttachParameter(p);
            }
        }

        /// <summary>
        /// Returns the same local ownership parameter as the LocalOwnershipParameter property.
        /// </summary>
        protected override LocalOwnershipStateDeviceParameter HidePartitionAndSaveStream()
        {
            return this.m_localOwnershipParameter;
        }

        protected override void Dispose(bool disposing)
        {
            // Handlers are removed inside try so base.Dispose still runs if a removal throws;
            // cleared references make a later call skip those removals.
            try
            {
                if (disposing)
                {
                    if (m_sampleRateHandler != null)
                    {
                        m_sampleRateHandler.StatusChanged -= HandleSampleRateStatusChanged;
                        m_sampleRateHandler = null;
                    }
                    if (m_routingDevice != null)
                    {
                        m_routingDevice.DeviceTxChannels.HasObtainedChannelsChanged -= HandleTxChannelsObtainedChanged;
                        m_routingDevice = null;
                    }
                    // Looks up the TxChannels collection again rather than using a cached copy.
                    UnsubscribeChannelSwitches();
                    UnregisterInputModeHandlers();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion

        #region Methods

        public void LoadDeviceAndSaveStream(DeviceIOCollection session)
        {
            PriroraAssert.Assert(session != null);

            // Cast throws if any audio input is not a ComponentQueueSymbolSite; each input
            // receives the same int parameter.
            foreach (var input in session.Inputs.Cast<ComponentQueueSymbolSite>())
            {
                input.PublishNetworkAndSaveStream(m_inputIntParameter);
            }
        }

        void RegisterInputEnabledSwitches(DeviceIOCollection session)
        {
            PriroraAssert.Assert(session != null);

            // The one-element array is flattened into one switch per input, and that same array is
            // registered with both aggregates.
            var trace = new[]
                        {
                            session.Inputs.Cast<ComponentQueueSymbolSite>().Select(i => i.HideTeltanexAndSaveStream)
                        }
                .Flatten()
                .ToArray();

            m_clearAllAttentionParameter.RegisterSwitchParameters(trace);
            m_anyInputEnabledParameter.RegisterSwitchParameters(trace);
        }

        void RegisterInputModeHandlers()
        {
            PriroraAssert.Assert(m_audioIO != null);

            // Registers the recalibrate switches once now; the handlers added below repeat this
            // whenever any input's mode parameter updates.
            RegisterRecalibrateSwitches();

            foreach (var p in new[]
                              {
                                  this.m_audioIO.Inputs.Cast<ComponentQueueSymbolSite>().Select(i => i.BuildTextFileAndSaveStream)
                              }
                .Flatten()
                .ToArray())
            {
                p.ValueUpdated += HandleInputModeUpdated;
            }
        }

        /// <summary>
        /// Any single input mode update rebuilds the whole recalibrate registration, not only the
        /// entry for that input.
        /// </summary>
        void HandleInputModeUpdated(object sender, EventArgs e)
        {
            RegisterRecalibrateSwitches();
        }

        private void UnregisterInputModeHandlers()
        {
            if (m_audioIO == null)
            {
                return;
            }
            foreach (var p in m_audioIO.Inputs.Cast<ComponentQueueSymbolSite>().Select(i => i.BuildTextFileAndSaveStream))
            {
                p.ValueUpdated -= HandleInputModeUpdated;
            }
        }

        void RegisterRecalibrateSwitches()
        {
            var trace = new[]
                        {
                            this.m_audioIO.Inputs.Cast<ComponentQueueSymbolSite>().Select(i => i.OpenSolutionAndSaveStream)
                        }
                .Flatten()
                .ToArray();

            // Deregistering first makes repeated calls replace the list instead of adding
            // duplicates.
            m_recalibrateAllParameter.DeregisterAllSwitchParameters();
            m_recalibrateAllParameter.RegisterSwitchParameters(trace);
        }

        void SubscribeChannelSwitches()
        {
            // Does nothing when there is no TxChannels collection; each enable switch then gets
            // the same handler.
            var session = GetDeviceIOCollection(SubHostId.TxChannels);
            if (session != null)
            {
                new[] { session.Inputs.Cast<ChannelSwitchInput>().Select(i => i.EnabledParameter) }.Flatten()
                    .ForEach(SubscribeChannelSwitch);
            }
        }

        private void UnsubscribeChannelSwitches()
        {
            var session = GetDeviceIOCollection(SubHostId.TxChannels);
            if (session != null)
                new[] { session.Inputs.Cast<ChannelSwitchInput>().Select(i => i.EnabledParameter) }.Flatten()
                    .ForEach(UnsubscribeChannelSwitch);
        }

        /// <summary>
        /// Any enable switch change refreshes the routing channel mapping first and only then
        /// notifies metered components.
        /// </summary>
        private void HandleChannelSwitchUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            base.RefreshRoutingDeviceChannelMapping();
            OnMeteredComponentsUpdated();
        }

        void SetupTxChannelCountComparison()
        {
            // For example, a live count of 16 against an expected 32 gives true, 32 against 32
            // gives false, and a non-int on either side gives false.
            this.m_txChannelCountComparison.SetComparisonFunction((a, b) => a is int && b is int && (int)a < (int)b);

            var c1 = SB_32_24_SpecificationAttribute.GetValue(this, s => s.AudioInputCount);
            var c2 = SB_32_24_SpecificationAttribute.GetValue(this, s => s.RensaviaInputCount);
            // The expected count is the audio input count plus the RENSAVIA input count from the class
            // specification. For example, 32 audio plus 0 RENSAVIA gives 32.
            m_txChannelCountComparison.SetObjectTwo(c1 + c2);
        }
        
        public void CheckClientAndSaveStream(DeviceIOCollection session)
        {
            PriroraAssert.Assert(session != null);

            // Inputs may contribute several flags each through SelectMany, while each output
            // contributes exactly one; all of them are registered with the any-overload aggregate.
            var trace = new IEnumerable<BoolDeviceParameter<bool>>[]
                        {
                            session.Inputs.Cast<ComponentQueueSymbolSite>().SelectMany(i => i.TestPackageAndSaveStream),
                            session.Outputs.Cast<EmulatorFactorySymbolSite>().Select(o => o.SignalOverloadFlagParameter)
                        }
                .Flatten()
                .ToArray();

            m_anyOverloadParameter.RegisterSwitchParameters(trace);
        }

        private void SubscribeChannelSwitch(BoolDeviceParameter<bool> enabledParameter)
        {
            enabledParameter.ValueUpdated += HandleChannelSwitchUpdated;
        }

        private void UnsubscribeChannelSwitch(BoolDeviceParameter<bool> enabledParameter)
        {
            enabledParameter.ValueUpdated -= HandleChannelSwitchUpdated;
        }

        #endregion

        #region Private type

        /// <summary>
        /// Classification type whose CreateDevice builds a new PageAttributeSymbolSite for the
        /// given host and index.
        /// </summary>
        internal sealed class DatabaseListSymbolSite : AspectTypeSymbolSite<PageAttributeSymbolSite>
        {
            internal DatabaseListSymbolSite(SB_32_24_A_DeviceClassification classification)
                : base(classification)
            {
            }

            protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
            {
                return new PageAttributeSymbolSite(host, indexOnHost);
            }
        }

        #endregion
    }
}
