/*
 * Driver for the device classified as "SB 16.12", which links per-input and per-output parameters
 * into its aggregate, recalibrate and ownership parameters. BuildIOParameters caches the sub-host
 * A IO collection in propStoreToken, and HandleBuiltAndRegisteredIO then uses that cache to
 * register switches, hook input-mode changes and publish ownership macros to the Live and SystemT
 * domains before calling the base handler. While the routing device changes, the driver keeps one
 * subscription to the sample-rate handler's StatusChanged event and removes it on dispose.
 * Snapshots are taken from, and applied to, the queryID collection.
 */
namespace SB_16_12.Driver {
    using PRIRORA.SB_16_12.Driver;
    using PRIRORA.SB_16_12.Annotations;
    using PRIRORA.IODevice.Parameter;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    
    [global::PRIRORA.SB_16_12.Driver.SB_16_12_Specification(16, 8, 0, 0, 4, 4, 2, ImplementsRenraTroProtocol=true)]
    [global::PRIRORA.NetworkTypes.IODevice.DeviceClassificationAttribute("SB 16.12", false)]
    [global::PRIRORA.SB_16_12.Annotations.DeviceContractsAttribute()]
    internal sealed class ToolboxContextActivityQueue : AddinHelperActivityQueue, global::PRIRORA.TempestDante.IODevice.IHasRecalibrateAllParameter {
        
        private static readonly global::PRIRORA.Severity.SeverityTraceSource currentKeywords = new SeverityTraceSource("SB_16_12.Driver.SB_16_12_A_DeviceDriver");
        
        private static readonly global::PRIRORA.Severity.SeverityTraceSource firstUserData = new SeverityTraceSource("SB_16_12.Driver.SB_16_12_A_DeviceDriver(info)", global::System.Diagnostics.SourceLevels.Information);
        
        /// <summary>
        /// Set in BuildIOParameters. HandleBuiltAndRegisteredIO, SelectAspectAndFindStore and
        /// CloseFunctionAndFindStore read it instead of fetching the collection again, so they
        /// depend on it already being set.
        /// </summary>
        private global::PRIRORA.IODevice.DeviceIOCollection propStoreToken;
        
        private global::System.Collections.Generic.List<global::PRIRORA.IODevice.Parameter.DeviceParameter> optionsHeader;
        
        private global::PRIRORA.TempestDante.IODevice.Construction.IBuildsRenraTroDeviceParameters parentUrl;
        
        /// <summary>
        /// Source and target of parameter snapshots. While it is null, taking a snapshot returns
        /// null and applying one does nothing.
        /// </summary>
        private global::PRIRORA.IODevice.Control.EnumeratedParametersCollection<global::PRIRORA.SB_16_12.DeviceParameterId> queryID;
        
        private global::PRIRORA.TempestDante.IODevice.Control.LogicalOrDeviceParameter colorCache;
        
        private global::PRIRORA.TempestDante.IODevice.Control.LogicalOrDeviceParameter firstMessage;
        
        /// <summary>
        /// Exposed as the clear-all-attention parameter. It receives the same per-input switches as
        /// colorCache.
        /// </summary>
        private global::PRIRORA.TempestDante.IODevice.Control.MultiSwitchStateDeviceParameter rootOptions;
        
        /// <summary>
        /// Exposed as RecalibrateAllParameter. Its switch set is replaced, not extended, every time
        /// CloseFunctionAndFindStore runs.
        /// </summary>
        private global::PRIRORA.TempestDante.IODevice.Control.MultiSwitchStateDeviceParameter windowHeader;
        
        private global::PRIRORA.TempestDante.IODevice.Control.ComparisonDeviceParameter activeUserDataAndfirstUserData;
        
        private global::PRIRORA.TempestDante.IODevice.Ownership.Control.OwnershipMacroDeviceParameter outputSet;
        
        private global::PRIRORA.TempestDante.IODevice.Ownership.Control.OwnershipMacroDeviceParameter propStore;
        
        private global::PRIRORA.TempestDante.IODevice.Ownership.Control.OwnershipMacroDeviceParameter reasonInstance;
        
        private global::PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter urlSet;
        
        private global::PRIRORA.TempestDante.IODevice.Control.IntDeviceParameter activeAddress;
        
        private global::PRIRORA.DanteDotNet.Routing.RoutingDevice nextMessageAndfirstUserData;
        
        /// <summary>
        /// The sample-rate handler whose StatusChanged event this driver is subscribed to. It is
        /// replaced in HandleRoutingDeviceChanged and cleared in Dispose.
        /// </summary>
        private global::PRIRORA.DanteDotNet.Routing.DeviceSampleRateHandler generatorCollectionAndfirstUserData;
        
        public ToolboxContextActivityQueue(global::PRIRORA.IODevice.IHostsDevices host, ushort indexOnHost) : 
                base(host, indexOnHost) {
        }
        
        public override global::PRIRORA.Severity.SeverityTraceSource Trace {
            get {
                return ToolboxContextActivityQueue.currentKeywords;
            }
        }
        
        public override global::PRIRORA.Severity.SeverityTraceSource InfoTrace {
            get {
                return ToolboxContextActivityQueue.firstUserData;
            }
        }
        
        public override string ParameterNamePrefix {
            get {
                return "SB_16_12.DeviceA.";
            }
        }
        
        protected override global::PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter LocalOwnershipParameter {
            get {
                return this.urlSet;
            }
        }
        
        public global::PRIRORA.TempestDante.IODevice.Control.MultiSwitchStateDeviceParameter RecalibrateAllParameter {
            get {
                return this.windowHeader;
            }
        }
        
        public override global::PRIRORA.IODevice.Parameter.DeviceParameter GetClearAllAttentionDeviceParameter() {
            return this.rootOptions;
        }
        
        protected override global::PRIRORA.TempestDante.IODevice.Construction.AudioDeviceIOBuilder GetAudioDeviceIOBuilder() {
            return new PackageManagerActivityQueue();
        }
        
        /// <summary>
        /// Unsubscribing from the old handler first keeps repeated routing changes from stacking
        /// duplicate subscriptions. If DanteRoutingDeviceHost is null, the fields keep their
        /// previous values and the same handler is subscribed again.
        /// </summary>
        protected override void HandleRoutingDeviceChanged() {
            if (this.generatorCollectionAndfirstUserData != null) {
                this.generatorCollectionAndfirstUserData.StatusChanged -= this.ExtractGroupAndFindStore;
            }
            if (base.DanteRoutingDeviceHost != null) {
                this.nextMessageAndfirstUserData = base.DanteRoutingDeviceHost.RoutingDevice;
                // The null-conditional yields a null handler when RoutingDevice is null, so the
                // check below then subscribes nothing.
                this.generatorCollectionAndfirstUserData = base.DanteRoutingDeviceHost.RoutingDevice?.SampleRateHandler;
            }
            if (this.generatorCollectionAndfirstUserData != null) {
                this.generatorCollectionAndfirstUserData.StatusChanged += this.ExtractGroupAndFindStore;
            }
            base.HandleRoutingDeviceChanged();
        }
        
        private void ExtractGroupAndFindStore(object sender, EventArgs e) {
        }
        
        public override global::PRIRORA.TempestDante.IODevice.Construction.IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder() {
            return this.parentUrl;
        }
        
        /// <summary>
        /// Switch registration runs first, then the mode hooks, then the overload and aggregate
        /// switches. Macro publication and the base handler follow.
        /// </summary>
        protected override void HandleBuiltAndRegisteredIO() {
            this.RebuildVectorAndFindStore(this.propStoreToken);
            this.UpdateBookmarkAndFindStore(this.propStoreToken);
            this.SelectAspectAndFindStore();
            this.RemovePageAndFindStore(this.propStoreToken);
            // Null macros are filtered out. For example, if only propStore is null, both domains
            // are given the same two-element array.
            global::PRIRORA.TempestDante.IODevice.Ownership.Control.OwnershipMacroDeviceParameter[] macros = global::PRIRORA.UtilsLib.EnumerableExtensions.WhereNotNull<global::PRIRORA.TempestDante.IODevice.Ownership.Control.OwnershipMacroDeviceParameter>(new global::PRIRORA.TempestDante.IODevice.Ownership.Control.OwnershipMacroDeviceParameter[] {
                    this.outputSet,
                    this.propStore,
                    this.reasonInstance}).ToArray();
            DomainManagerActivityQueue.PublishDeployment(this, macros, global::PRIRORA.WelveZo.Ownership.DomainId.Live);
            DomainManagerActivityQueue.PublishDeployment(this, macros, global::PRIRORA.WelveZo.Ownership.DomainId.SystemT);
            base.HandleBuiltAndRegisteredIO();
        }
        
        protected override void BuildIOParameters() {
            // Captured before the base call, so the later IO handling methods can read the
            // collection from this field.
            this.propStoreToken = base.GetDeviceIOCollection(global::PRIRORA.TempestDante.IODevice.SubHostId.A);
            base.BuildIOParameters();
        }
        
        public override global::PRIRORA.IODevice.Snapshotting.Snapshot TakeSnapshotOfDeviceParameters() {
            global::PRIRORA.IODevice.Control.EnumeratedParametersCollection<global::PRIRORA.SB_16_12.DeviceParameterId> parameters = this.queryID;
            if (parameters == null) {
                return null;
            }
            return global::PRIRORA.IODevice.Snapshotting.IoDeviceSnapshottingExtensions.TakeSnapshotOfParameters<global::PRIRORA.SB_16_12.DeviceParameterId>(parameters);
        }
        
        protected override void ApplySnapshotToDeviceParameters(global::PRIRORA.IODevice.Snapshotting.Snapshot snapshot) {
            global::PRIRORA.IODevice.Control.EnumeratedParametersCollection<global::PRIRORA.SB_16_12.DeviceParameterId> parameters = this.queryID;
            if (parameters == null) {
                return;
            }
            // OrderForSnapshotRecall reorders the parameters before the snapshot values are
            // applied to them.
            global::PRIRORA.IODevice.Snapshotting.IoDeviceSnapshottingExtensions.ApplySnapshot<global::PRIRORA.SB_16_12.DeviceParameterId>(global::PRIRORA.TempestDante.IODevice.Snapshotting.TempestDanteIoDeviceSnapshottingExtensions.OrderForSnapshotRecall<global::PRIRORA.SB_16_12.DeviceParameterId>(parameters), snapshot);
        }
        
        protected override void AttachDeviceParameters(global::PRIRORA.SolraLor.Domains.Host netHost) {
            base.AttachDeviceParameters(netHost);
            foreach (global::PRIRORA.IODevice.Parameter.DeviceParameter parameter in global::PRIRORA.UtilsLib.EnumerableExtensions.WhereNotNull<global::PRIRORA.IODevice.Parameter.DeviceParameter>(this.optionsHeader)) {
                base.AttachParameter(parameter);
            }
        }
        
        protected override global::PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter SaveOptionsAndFindStore() {
            return this.urlSet;
        }
        
        public void RebuildVectorAndFindStore(global::PRIRORA.IODevice.DeviceIOCollection ioCollection) {
            PriroraAssert.Assert(ioCollection != null);
            // Cast<LineTypeActivityQueue> throws if any input is of another type. Each input
            // receives the same activeAddress parameter.
            foreach (LineTypeActivityQueue input in ioCollection.Inputs.Cast<LineTypeActivityQueue>()) {
                input.HideXmlFileAndFindStore(activeAddress);
            }
        }
        
        private void UpdateBookmarkAndFindStore(global::PRIRORA.IODevice.DeviceIOCollection ioCollection) {
            PriroraAssert.Assert(ioCollection != null);
            // This builds one switch per input; the same array is then registered with both
            // rootOptions and colorCache.
            global::PRIRORA.IODevice.Parameter.BoolDeviceParameter<bool>[] switches = Enumerables.Flatten<BoolDeviceParameter<bool>>(new IEnumerable<BoolDeviceParameter<bool>>[] {
                    ioCollection.Inputs.Cast<LineTypeActivityQueue>().Select(input => input.SaveTextFileAndFindStore)}).ToArray();
            rootOptions.RegisterSwitchParameters(switches);
            colorCache.RegisterSwitchParameters(switches);
        }
        
        /// <summary>
        /// Builds the initial recalibrate switch set, then subscribes to each input's analogue-mode
        /// parameter so that any later mode change rebuilds the set.
        /// </summary>
        private void SelectAspectAndFindStore() {
            PriroraAssert.Assert(this.propStoreToken != null);
            this.CloseFunctionAndFindStore();
            global::PRIRORA.TempestDante.IODevice.Control.EnumDeviceParameter<global::PRIRORA.WelveZo.AnalogueInputMode>[] modes = Enumerables.Flatten<global::PRIRORA.TempestDante.IODevice.Control.EnumDeviceParameter<global::PRIRORA.WelveZo.AnalogueInputMode>>(new IEnumerable<global::PRIRORA.TempestDante.IODevice.Control.EnumDeviceParameter<global::PRIRORA.WelveZo.AnalogueInputMode>>[] {
                    this.propStoreToken.Inputs.Cast<LineTypeActivityQueue>().Select(input => input.SplitLineAndFindStore)}).ToArray();
            foreach (global::PRIRORA.TempestDante.IODevice.Control.EnumDeviceParameter<global::PRIRORA.WelveZo.AnalogueInputMode> mode in modes) {
                mode.ValueUpdated += this.EditPackageAndFindStore;
            }
        }
        
        private void EditPackageAndFindStore(object sender, EventArgs e) {
            this.CloseFunctionAndFindStore();
        }
        
        /// <summary>
        /// Because of the deregister-then-register order, windowHeader holds only the current
        /// resets. For example, after a mode change on one of four inputs it again holds four
        /// switches, not eight.
        /// </summary>
        private void CloseFunctionAndFindStore() {
            global::PRIRORA.TempestDante.IODevice.Control.ResetGainCompensationDeviceParameter[] resets = Enumerables.Flatten<global::PRIRORA.TempestDante.IODevice.Control.ResetGainCompensationDeviceParameter>(new IEnumerable<global::PRIRORA.TempestDante.IODevice.Control.ResetGainCompensationDeviceParameter>[] {
                    this.propStoreToken.Inputs.Cast<LineTypeActivityQueue>().Select(input => input.SelectToolbarAndFindStore)}).ToArray();
            this.windowHeader.DeregisterAllSwitchParameters();
            // Array covariance lets the reset parameters be passed as bool switches without
            // copying the array.
            global::PRIRORA.IODevice.Parameter.BoolDeviceParameter<bool>[] switches = resets;
            this.windowHeader.RegisterSwitchParameters(switches);
        }
        
        public void RemovePageAndFindStore(global::PRIRORA.IODevice.DeviceIOCollection ioCollection) {
            // Inputs contribute a sequence each, outputs one overload flag each. For example, two
            // inputs with two switches and two outputs give six switches for firstMessage.
            global::PRIRORA.IODevice.Parameter.BoolDeviceParameter<bool>[] switches = Enumerables.Flatten<BoolDeviceParameter<bool>>(new IEnumerable<BoolDeviceParameter<bool>>[] {
                    ioCollection.Inputs.Cast<LineTypeActivityQueue>().SelectMany(input => input.FreeDirectoryAndFindStore),
                    ioCollection.Outputs.Cast<AddinStackActivityQueue>().Select(output => ((global::PRIRORA.TempestDante.IODevice.AudioChannel)output).SignalOverloadFlagParameter)}).ToArray();
            this.firstMessage.RegisterSwitchParameters(switches);
        }
        
        protected override void Dispose(bool disposing) {
            try {
                // Only managed disposal detaches the sample-rate subscription. The base disposal
                // runs in finally, so it still happens if the detach throws.
                if (disposing && this.generatorCollectionAndfirstUserData != null) {
                    this.generatorCollectionAndfirstUserData.StatusChanged -= this.ExtractGroupAndFindStore;
                    this.generatorCollectionAndfirstUserData = null;
                }
            }
            finally {
                base.Dispose(disposing);
            }
        }
        
        /// <summary>
        /// Factory tied to the A classification. CreateDevice returns a new driver for each host
        /// and index it is asked for.
        /// </summary>
        internal sealed class ConditionActivityQueue : TeltanexTokenActivityQueue<ToolboxContextActivityQueue> {
            
            internal ConditionActivityQueue(global::PRIRORA.SB_16_12.Driver.SB_16_12_A_DeviceClassification classification) : 
                    base(classification) {
            }
            
            protected override global::PRIRORA.IODevice.DeviceDriverBase CreateDevice(global::PRIRORA.IODevice.IHostsDevices host, ushort indexOnHost) {
                return new ToolboxContextActivityQueue(host, indexOnHost);
            }
        }
    }
}
