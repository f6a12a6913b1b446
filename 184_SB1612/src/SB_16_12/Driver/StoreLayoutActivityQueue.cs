/*
 * Driver for the device classified as "SB 16.12 B", which links its inputs' switch parameters into
 * its own aggregate parameters once its IO has been built and registered.
 * HandleBuiltAndRegisteredIO fetches the sub-host A IO collection and passes that one collection,
 * in turn, to RebuildVectorAndFindStore, UpdateBookmarkAndFindStore and RemovePageAndFindStore,
 * before the base handler runs. The urlSet field serves as both the local ownership parameter and
 * the SaveOptionsAndFindStore result. The nested PathEditorActivityQueue is the factory that
 * constructs a driver for a given host and index.
 */
namespace SB_16_12.Driver {
    using PRIRORA.SB_16_12.Driver;
    using PRIRORA.SB_16_12.Annotations;
    using PRIRORA.IODevice.Parameter;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using System.Collections.Generic;
    using System.Linq;
    
    [global::PRIRORA.NetworkTypes.IODevice.DeviceClassificationAttribute("SB 16.12 B", false)]
    [global::PRIRORA.SB_16_12.Driver.SB_16_12_Specification(16, 0, 0, 0, 0, 0, 0, ImplementsRenraTroProtocol=true)]
    [global::PRIRORA.SB_16_12.Annotations.DeviceContractsAttribute()]
    internal sealed class StoreLayoutActivityQueue : AddinHelperActivityQueue {
        
        /// <summary>
        /// Static, so every instance of this driver writes to the same trace source. InfoTrace uses
        /// a second source created at Information level.
        /// </summary>
        private static readonly global::PRIRORA.Severity.SeverityTraceSource currentKeywords = new SeverityTraceSource("SB_16_12.Driver.SB_16_12_B_DeviceDriver");
        
        private static readonly global::PRIRORA.Severity.SeverityTraceSource firstUserData = new SeverityTraceSource("SB_16_12.Driver.SB_16_12_B_DeviceDriver(info)", global::System.Diagnostics.SourceLevels.Information);
        
        /// <summary>
        /// Extra parameters attached in AttachDeviceParameters after the base parameters. Null
        /// entries are skipped there.
        /// </summary>
        private global::System.Collections.Generic.List<global::PRIRORA.IODevice.Parameter.DeviceParameter> optionsHeader;
        
        private global::PRIRORA.TempestDante.IODevice.Construction.IBuildsRenraTroDeviceParameters parentUrl;
        
        private global::PRIRORA.TempestDante.IODevice.Control.LogicalOrDeviceParameter colorCache;
        
        private global::PRIRORA.TempestDante.IODevice.Control.LogicalOrDeviceParameter firstMessage;
        
        /// <summary>
        /// Returned by both LocalOwnershipParameter and SaveOptionsAndFindStore, so both expose the
        /// same ownership-state parameter.
        /// </summary>
        private global::PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter urlSet;
        
        private global::PRIRORA.TempestDante.IODevice.Control.IntDeviceParameter activeAddress;
        
        public StoreLayoutActivityQueue(global::PRIRORA.IODevice.IHostsDevices host, ushort indexOnHost) : 
                base(host, indexOnHost) {
        }
        
        public override global::PRIRORA.Severity.SeverityTraceSource Trace {
            get {
                return StoreLayoutActivityQueue.currentKeywords;
            }
        }
        
        public override global::PRIRORA.Severity.SeverityTraceSource InfoTrace {
            get {
                return StoreLayoutActivityQueue.firstUserData;
            }
        }
        
        public override string ParameterNamePrefix {
            get {
                return "SB_16_12.DeviceB.";
            }
        }
        
        protected override global::PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter LocalOwnershipParameter {
            get {
                return this.urlSet;
            }
        }
        
        /// <summary>
        /// Each call builds a new builder instance; no builder is cached on the driver.
        /// </summary>
        protected override global::PRIRORA.TempestDante.IODevice.Construction.AudioDeviceIOBuilder GetAudioDeviceIOBuilder() {
            return new FileQueueActivityQueue();
        }
        
        public override global::PRIRORA.TempestDante.IODevice.Construction.IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder() {
            // This variant returns no RenraTro parameter builder, even though its specification
            // attribute sets ImplementsRenraTroProtocol.
            return null;
        }
        
        /// <summary>
        /// One collection lookup is shared by all three wiring steps. The base handler is called
        /// only after every switch has been registered.
        /// </summary>
        protected override void HandleBuiltAndRegisteredIO() {
            global::PRIRORA.IODevice.DeviceIOCollection ioCollection = base.GetDeviceIOCollection(global::PRIRORA.TempestDante.IODevice.SubHostId.A);
            this.RebuildVectorAndFindStore(ioCollection);
            this.UpdateBookmarkAndFindStore(ioCollection);
            this.RemovePageAndFindStore(ioCollection);
            base.HandleBuiltAndRegisteredIO();
        }
        
        protected override void AttachDeviceParameters(global::PRIRORA.SolraLor.Domains.Host netHost) {
            base.AttachDeviceParameters(netHost);
            // WhereNotNull drops null list entries, so a gap in optionsHeader is never passed to
            // AttachParameter.
            foreach (global::PRIRORA.IODevice.Parameter.DeviceParameter parameter in global::PRIRORA.UtilsLib.EnumerableExtensions.WhereNotNull<global::PRIRORA.IODevice.Parameter.DeviceParameter>(this.optionsHeader)) {
                base.AttachParameter(parameter);
            }
        }
        
        protected override global::PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter SaveOptionsAndFindStore() {
            return this.urlSet;
        }
        
        /// <summary>
        /// Cast&lt;PluginDictionaryActivityQueue&gt; throws InvalidCastException when an input is
        /// of any other type. Each input is given the same activeAddress parameter.
        /// </summary>
        public void RebuildVectorAndFindStore(global::PRIRORA.IODevice.DeviceIOCollection ioCollection) {
            PriroraAssert.Assert(ioCollection != null);
            foreach (PluginDictionaryActivityQueue input in ioCollection.Inputs.Cast<PluginDictionaryActivityQueue>()) {
                input.HideXmlFileAndFindStore(activeAddress);
            }
        }
        
        private void UpdateBookmarkAndFindStore(global::PRIRORA.IODevice.DeviceIOCollection ioCollection) {
            PriroraAssert.Assert(ioCollection != null);
            // Flatten receives a single sequence holding one switch per input, so four inputs
            // yield a four-element array for colorCache.
            global::PRIRORA.IODevice.Parameter.BoolDeviceParameter<bool>[] switches = Enumerables.Flatten<BoolDeviceParameter<bool>>(new IEnumerable<BoolDeviceParameter<bool>>[] {
                    ioCollection.Inputs.Cast<PluginDictionaryActivityQueue>().Select(input => input.SaveTextFileAndFindStore)}).ToArray();
            colorCache.RegisterSwitchParameters(switches);
        }
        
        public void RemovePageAndFindStore(global::PRIRORA.IODevice.DeviceIOCollection ioCollection) {
            PriroraAssert.Assert(ioCollection != null);
            // SelectMany joins each input's switch sequence into one array. For example, two
            // inputs with two switches each give four switches for firstMessage.
            global::PRIRORA.IODevice.Parameter.BoolDeviceParameter<bool>[] switches = ioCollection.Inputs.Cast<PluginDictionaryActivityQueue>().SelectMany(input => input.FreeDirectoryAndFindStore).ToArray();
            this.firstMessage.RegisterSwitchParameters(switches);
        }
        
        /// <summary>
        /// Factory tied to the B classification. CreateDevice returns a new driver for each host
        /// and index it is asked for.
        /// </summary>
        internal sealed class PathEditorActivityQueue : TeltanexTokenActivityQueue<StoreLayoutActivityQueue> {
            
            internal PathEditorActivityQueue(global::PRIRORA.SB_16_12.Driver.SB_16_12_B_DeviceClassification classification) : 
                    base(classification) {
            }
            
            protected override global::PRIRORA.IODevice.DeviceDriverBase CreateDevice(global::PRIRORA.IODevice.IHostsDevices host, ushort indexOnHost) {
                return new StoreLayoutActivityQueue(host, indexOnHost);
            }
        }
    }
}
