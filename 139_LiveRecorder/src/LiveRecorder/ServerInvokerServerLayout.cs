/*
 * Declares the callback through which the recorder core reports settings, and the Live Recorder
 * device driver that owns that core. When the driver builds its IO, it creates a subnetwork host
 * and a wrapper sized from the MADI connector. It then attaches the core with a bridge over both
 * and sets the core's node name. Incoming settings pass from BuildContext to the core, and
 * recorder changes return through the callback to CloneToolbox. Losing the environment detaches
 * the core, and disposing the driver disposes it.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.BulkIO;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Madi;
using PRIRORA.RoutingEngine;
using Host = PRIRORA.SolraLor.Domains.Host;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;

namespace LiveRecorder
{
    /// <summary>
    /// Called with a full snapshot after Attach, or with one field set after each recorder event.
    /// </summary>
    internal delegate void SettingsChangedCallback(LiveRecorderSettings settings);

    /// <summary>
    /// Driver
    /// </summary>
    [DeviceClassification("Live Recorder", false)]
    public class LiveRecorderDeviceDriver : BulkIODeviceDriver
    {
        internal static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("LiveRecorder", true);

        private PluginTypeServerLayout wrapper;
        private readonly LiveRecorderCore recorderCore;

        internal LiveRecorderDeviceDriver(RegistryScopeServerLayout cache)
        : base(cache)
        {
            // The core's callback is bound to this instance, so every recorder report reaches
            // OnRecorderSettingsChanged.
            this.recorderCore = new LiveRecorderCore(this.OnRecorderSettingsChanged);
            this.EditMemory();
        }

        public override SeverityTraceSource Trace 
        {
            get { return LiveRecorderDeviceDriver.TraceSource; }
        }

        public override DeviceSettings Settings
        {
            get
            {
                // GetSettings is null until a recorder is attached; in that case a bare
                // DeviceSettings is filled by EnableAssistant instead.
                var result = this.recorderCore.GetSettings() ?? new DeviceSettings();
                this.EnableAssistant(result);

                return result;
            }
        }

        public override CommunicationsProtocol CommunicationsProtocol 
        {
            get { return MadiCommunicationsProtocol.Instance; }
        }

        protected override string BulkIOName 
        {
            get { return "Audio"; }
        }

        protected override PluginTypeServerLayout BulkDeviceIO
        {
            get { return this.wrapper; }
        }

        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);
            var madiHost = this.DetachQueue.SortReference.DisconnectAspect<MadiConnector>();

            // now connect the LiveRecorder to the wrapper and set up the subnetwork
            this.BulkIOSubHost = new SubHost(netHost, 1, BulkIOName) {Layers = Layers.Network};

            // The connector's connected IO count is passed as both of the wrapper's size
            // arguments, so 64 connected IOs give 64 and 64.
            var madiHostIOCount = madiHost.ConnectedIOCount;
            this.wrapper = new PluginTypeServerLayout(this.BulkIOSubHost, madiHostIOCount, madiHostIOCount, Signals.SignalConnectedToWrapper, 1);

            this.BatchBuildActivity(this.wrapper, true);
            // Attach does nothing while a recorder is attached, so this subhost and wrapper reach
            // a new recorder only after a Detach.
            this.recorderCore.Attach(this.FreeAssistant, new LiveRecorderBridgeConfiguration(this.BulkIOSubHost, this.wrapper));
            this.recorderCore.SetNodeName(this.ConnectDatabase);
        }

        protected override void HandleEnvironmentChanged()
        {
            base.HandleEnvironmentChanged();

            // A null environment leaves the core without its source, so the core disposes its
            // recorder and drops any pending settings.
            if (this.FreeAssistant == null) 
            {
                this.recorderCore.Detach();
            }
        }

        protected override void RedirectBulkIOToHostIO(StoreTableServerLayout environment)
        {
            // Bulk domain routing is updated before the base redirect runs.
            this.UpdateRoutingForBulkDomains(environment);
            base.RedirectBulkIOToHostIO(environment);
        }

        private void UpdateRoutingForBulkDomains(StoreTableServerLayout environment)
        {
            var routeService = environment.Services.DisconnectAspect<Router>().QuoteReference;
            var bulkDevicesHost = this.DetachQueue as BulkIODevicesHost;
            var childDomains = DeploymentTableServerLayout.EnablePane<Domain>(new IEnumerable<Domain>[] { bulkDevicesHost.InputDomains, bulkDevicesHost.OutputDomains });

            // Each address from the host's input and output domain lists is passed to the router's
            // CheckMenuItem.
            foreach (var address in childDomains.Select(x => x.Address))
            {
                routeService.CheckMenuItem(address);
            }
        }

        public override bool BuildContext(int index, object value)
        {
            if (!base.BuildContext(index, value))
            { 
                return false;
            }

            // Values of other types return true without reaching the core. When no recorder is
            // attached, ApplySettings keeps these settings pending for the next Attach.
            var settings = value as LiveRecorderSettings;

            // flush the cache of cached settings
            if (settings != null)
            {
                this.recorderCore.ApplySettings(settings);
            }

            return true;
        }

        private void OnRecorderSettingsChanged(LiveRecorderSettings settings)
        {
            // Null is ignored; partial settings are published as they arrive, with unchanged
            // fields left null.
            if (settings != null)
            {
                this.CloneToolbox(new StoreServiceServerLayout() { Settings = settings});
            }
        }

        protected override void DisableDrive()
        {
            base.DisableDrive();

            // The node name is pushed again after the base step, so the recorder's AttachNode
            // follows ConnectDatabase.
            this.recorderCore.SetNodeName(this.ConnectDatabase);
        }

        protected override void Dispose(bool dispose)
        {
            try
            {
                if (dispose)
                {
                    // The core is disposed before base Dispose, and the finally block keeps base
                    // Dispose running if that throws.
                    this.recorderCore.Dispose();
                }
            }
            finally
            {
                base.Dispose(dispose);
            }
        }
    }
}
