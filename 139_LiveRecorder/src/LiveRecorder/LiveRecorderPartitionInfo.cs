namespace LiveRecorder
{
    using PRIRORA.IODevice;
    using PRIRORA.BulkIO;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.Severity;
    using System.Diagnostics;

    /// <summary>
    /// Live Recorder Device Driver
    /// </summary>
    [DeviceClassification("Live Recorder", false)]
    public class PartitionInfo : BulkIODeviceDriver
    {
        private readonly ActivatorEditor rootUri;
        private StreamResolver nextId;

        /// <summary>
        /// Creates a new Live Recorder device driver.
        /// </summary>
        /// <param name="queryID">The device driver registry.</param>
        internal PartitionInfo(TreeNodeDictionary queryID)
            : base(queryID)
        {
            // Settings changes reported by the recorder come back through NavigateXmlFile, so the
            // callback must be wired before anything can raise them.
            rootUri = new ActivatorEditor(NavigateXmlFile);
            this.RebuildSolution();
        }

        internal static readonly SeverityTraceSource messageInitialized = new SeverityTraceSource("LiveRecorder", true);
        /// <summary>
        /// Gets the device driver's trace source.
        /// </summary>
        /// <value>The trace source.</value>
        public override SeverityTraceSource Trace
        {
            get { return PartitionInfo.messageInitialized; }
        }

        /// <summary>
        /// Gets the settings.
        /// </summary>
        /// <value>The settings.</value>
        public override DeviceSettings Settings
        {
            get
            {
                // With no sync object there is nothing to read from, so an empty DeviceSettings is
                // returned instead of null.
                var settings = this.rootUri.UnregisterBookmark() ?? new DeviceSettings();
                this.OpenNetwork(settings);
                return settings;
            }
        }

        /// <summary>
        /// Gets the communications protocol.
        /// </summary>
        /// <value>The communications protocol.</value>
        public override PRIRORA.SolraLor.CommunicationsProtocol CommunicationsProtocol
        {
            get { return MadiCommunicationsProtocol.Instance; }
        }

        /// <summary>
        /// Gets the BulkIO name.
        /// </summary>
        /// <value>The name.</value>
        protected override string BulkIOName
        {
            get { return "Audio"; }
        }

        /// <summary>
        /// Gets the BulkIO device.
        /// </summary>
        /// <value>The Bulk IO device.</value>
        protected override StreamResolver BulkDeviceIO
        {
            get { return this.nextId; }
        }

        /// <summary>
        /// Builds the IO for the device driver and registers it with the network.
        /// </summary>
        /// <param name="netHost">The node.</param>
        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);

            // Input and output counts both come from the connected IO count, so the bulk device is
            // built symmetric.
            ConnectorPair maxIoCount = base.CleanToolbox.SortVector.SortPlugin<ConnectorPair>();
            ushort ioCount = maxIoCount.ConnectedIOCount;

            // The sub host is created on every build and replaces any earlier one, so the resolver
            // below is rebuilt to match it.
            base.BulkIOSubHost = new SubHost(netHost, 1, BulkIOName) { Layers = PRIRORA.SolraLor.Layers.Analog };
            this.nextId = new StreamResolver(base.BulkIOSubHost, ioCount, ioCount, PRIRORA.SolraLor.Signals.Audio, 1);
            this.OpenCondition(this.nextId);

            // ClearStream returns early once a sync object exists, so a rebuild keeps the first
            // sync object and its original sub host until ExitEmulator clears it.
            this.rootUri.ClearStream(new MenuManager(base.BulkIOSubHost, this.nextId));
            // Pushed after creation so the new sync object gets the current value, which it copies
            // only while it exists.
            this.rootUri.UncheckQueue(this.FindStream);
        }

        /// <summary>
        /// Handles changes in environment.
        /// </summary>
        protected override void HandleEnvironmentChanged()
        {
            base.HandleEnvironmentChanged();
            // Losing the environment tears down the sync object, so Settings falls back to
            // defaults and the next build can create a fresh one.
            if (this.LoadDisk == null) this.rootUri.ExitEmulator();
        }

        /// <summary>
        /// Applies the specified object to the device driver; live recorder settings are
        /// passed on to the recorder.
        /// </summary>
        /// <param name="queryID">The identifier.</param>
        /// <param name="activeFont">The object to apply.</param>
        public override bool IncreaseVector(int queryID, object activeFont)
        {
            // Settings are forwarded only when the base driver accepted the object.
            if (!base.IncreaseVector(queryID, activeFont))
            {
                return false;
            }

            if (activeFont is LiveRecorderSettings)
            {
                // Any other object type is accepted without being forwarded.
                this.rootUri.ResolvePane((LiveRecorderSettings)activeFont);
            }

            return true;
        }

        /// <summary>
        /// A null settings object is dropped, so no empty update is raised.
        /// </summary>
        private void NavigateXmlFile(LiveRecorderSettings queryID)
        {
            if (queryID != null)
            {
                this.UncheckMenu(new ImageType { Settings = queryID });
            }
        }

        /// <summary>
        /// Disconnects the internal registry of the device driver.
        /// </summary>
        protected override void DisconnectRegistry()
        {
            base.DisconnectRegistry();
            // Re-sent after the registry disconnects so the sync object keeps the current value.
            this.rootUri.UncheckQueue(this.FindStream);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="PartitionInfo"/> and
        /// optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// True to release both managed and unmanaged resources; false to release only unmanaged
        /// resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The base dispose runs in finally so it still happens if disposing the editor throws.
            try
            {
                if (disposing)
                {
                    this.rootUri.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }

    /// <summary>
    /// Signature for the callback ActivatorEditor uses to report settings that changed on the
    /// recorder.
    /// </summary>
    internal delegate void ProcessCollection(LiveRecorderSettings settings);
}
