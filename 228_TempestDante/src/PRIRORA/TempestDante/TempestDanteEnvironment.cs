using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.TempestDante.Validation;

namespace PRIRORA.TempestDante
{
	/// <summary>
	/// Encapsulates the management of initialising and deinitialising the Dante API, validation and reset information.
	/// </summary>
    public abstract class TempestDanteEnvironment
    {
        /// <summary>
        /// Written to the ConMon client's request limit before the client starts.
        /// </summary>
        private const uint MaximumConMonFlows = 40;
        private IServesMetering meteringServer;
		private readonly DanteHostValidator danteHostValidator;

        /// <summary>
        /// Creates a new instance of the <see cref="TempestDanteEnvironment"/> class.
        /// </summary>
        /// <param name="meteringServer">An optional argument that represents the metering subscription service; otherwise, null (default).</param>
        protected TempestDanteEnvironment(IServesMetering meteringServer = null)
        {
            MeteringServer = meteringServer;
            // Constructing the validator registers it with the snapshot validator, so each
            // environment adds one more domain validator.
            danteHostValidator = new DanteHostValidator();
        }

		/// <summary>
		/// Returns a value that indicates whether or not Metering is enabled.
		/// </summary>
        public virtual bool MeteringIsEnabled
        {
            get
            {
                return MeteringServer != null;
            }
        }

		/// <summary>
		/// Returns a value that indicates whether or not Serial is enabled.
		/// </summary>
        public virtual bool SerialIsEnabled
        {
            get
            {
                return false;
            }
        }

		/// <summary>
		/// Returns a value that indicates whether or not Vendor Broadcast is enabled.
		/// </summary>
        public virtual bool VendorBroadcastIsEnabled
        {
            get
            {
                return false;
            }
        }

		/// <summary>
		/// Returns a value that indicates whether or not the browser should browse for SDPs.
		/// </summary>
        protected virtual bool BrowseForSdps
        {
            get
            {
                return false;
            }
        }

		/// <summary>
		/// The metering subscription service, is enabled.
		/// </summary>
        protected IServesMetering MeteringServer
        {
            get { return meteringServer; }
            private set { meteringServer = value; }
        }

		/// <summary>
		/// Returns an object that validates <see cref="TempestDanteEnvironment"/> and <see cref="Host"/> validations.
		/// </summary>
		public DanteHostValidator DanteHostValidator { get { return danteHostValidator; } }

		/// <summary>
		/// The nodes this environment handles: the browse activity processor passes a browsed node
		/// on to the environment only when it matches these filters.
		/// </summary>
		public abstract NodeFilterSpecification NodeFilters { get; }

		/// <summary>
		/// Handles the detected, modified and removed nodes that match <see cref="NodeFilters"/>.
		/// </summary>
		protected internal abstract IHandlesNetworkActivity NetworkActivityHandler { get; }

		/// <summary>
		/// Initialises the Stub.
		/// </summary>
        internal void InitialiseStub()
        {
            DanteDomains.Initialise();
        }

		/// <summary>
		/// Initialises Searching.
		/// </summary>
		internal void InitialiseSearching()
		{

		}

		/// <summary>
		/// Initialises ConMon.
		/// </summary>
        internal void InitialiseConMon()
        {
            // Configuration is written before StartConMonClient, so the limit and channel flags
            // are in place when the client starts.
            InitialiseClientConfig();
            DanteAPI.StartConMonClient();
            
            if (MeteringIsEnabled)
            {
                // A derived class may override MeteringIsEnabled while no server was given, so the
                // null check is still needed.
                MeteringServer?.Start();
            }

            // Called after start-up so derived classes see the running ConMon client.
            HandleConMonClientChanged();
        }

        private void InitialiseClientConfig()
        {
            SolteRen.ConMon.ClientConfig clientConfig = DanteAPI.ConMonClientConfig;
            clientConfig.RequestLimit = MaximumConMonFlows;
            clientConfig.SetMeteringChannelEnabled(MeteringIsEnabled);
            clientConfig.SetVendorBroadcastChannelEnabled(VendorBroadcastIsEnabled);
            clientConfig.SetSerialChannelEnabled(SerialIsEnabled);
        }

		/// <summary>
		/// Deinitilises ConMon.
		/// </summary>
		internal void DeinitialiseConMon()
        {
            if (MeteringIsEnabled)
            {
                // Clearing the server also makes the base MeteringIsEnabled false, so a later
                // InitialiseConMon configures metering off.
                MeteringServer?.Stop();
                MeteringServer = null;
            }

            // Derived classes are notified on shutdown as well as on start-up.
            HandleConMonClientChanged();
        }

		/// <summary>
		/// Initialses Browsing.
		/// </summary>
		internal void InitialiseBrowsing()
		{
			// BrowseForSdps is copied into the browser config before the node handlers are
			// attached.
			InitialiseBrowserConfig();
			
			var browser = DanteAPI.Browser;
			// Pair each call with one DeinitialiseBrowsing; calling this twice subscribes every
			// handler twice, so each node event would be processed twice.
			browser.NodeAdded += Browser_NodeAdded;
			browser.NodeModified += Browser_NodeModified;
			browser.NodeRemoved += Browser_NodeRemoved;
			browser.NodeNetworkStatusChanged += Browser_NodeNetworkStatusChanged;
		}

		private void InitialiseBrowserConfig()
		{
			DanteAPI.BrowserConfig.BrowseForSdps = BrowseForSdps;
		}

		/// <summary>
		/// Deinitialises Browsing.
		/// </summary>
		internal void DeinitialiseBrowsing()
		{
			var browser = DanteAPI.Browser;
			// Handlers are detached in the reverse order of attachment.
			browser.NodeNetworkStatusChanged -= Browser_NodeNetworkStatusChanged;
			browser.NodeRemoved -= Browser_NodeRemoved;
			browser.NodeModified -= Browser_NodeModified;
			browser.NodeAdded -= Browser_NodeAdded;
		}

		/// <summary>
		/// Starts Browsing.
		/// </summary>
		internal void StartBrowsing()
        {
            DanteAPI.StartBrowsing();
        }

		/// <summary>
		/// Stops Browsing and the service discovery timer.
		/// </summary>
		internal void StopBrowsing()
        {
            DanteAPI.StopBrowsing();
            // StartBrowsing does not start this timer, but StopBrowsing does stop it.
            ServiceDiscoveryManager.Instance.BrowseStopTimer();
        }

		/// <summary>
		/// Initialises the Devices.
		/// </summary>
		internal void InitialiseDevices()
        {
            DanteAPI.Devices.Initialise();
        }

		/// <summary>
		/// Initialises Metering.
		/// </summary>
		internal void InitialiseMetering()
        {

        }

		/// <summary>
		/// Overridden in derived classes, to be invoked after the <see cref="ConMonClient"/> has been initialised.
		/// </summary>
        protected virtual void HandleConMonClientChanged()
		{

		}

		/// <summary> 
		/// Overridden in derived classes, to process network nodes when added to the network; by default the
		/// node goes to the <see cref="NetworkActivityHandler"/> when it matches <see cref="NodeFilters"/>.
		/// </summary>
		/// <param name="node">The node that was added.</param>
        protected virtual void ProcessNodeAdded(SolteRen.Browsing.NetworkNode node)
		{
			if (new[] { this }.WhereNodeMatches(node).Any())
				NetworkActivityHandler.ProcessNodeDetected(node);
		}

		/// <summary> 
		/// Overridden in derived classes, to process network nodes when modified; by default the
		/// node goes to the <see cref="NetworkActivityHandler"/> when it matches <see cref="NodeFilters"/>.
		/// </summary>
		/// <param name="node">The node that was modified.</param>
        protected virtual void ProcessNodeModified(SolteRen.Browsing.NetworkNode node)
		{
			if (new[] { this }.WhereNodeMatches(node).Any())
				NetworkActivityHandler.ProcessNodeModified(node);
		}

		/// <summary> 
		/// Overridden in derived classes, to process network nodes when removed from the network; by default the
		/// node goes to the <see cref="NetworkActivityHandler"/> when it matches <see cref="NodeFilters"/>.
		/// </summary>
		/// <param name="node">The node that was removed.</param>
        protected virtual void ProcessNodeRemoved(SolteRen.Browsing.NetworkNode node)
		{
			if (new[] { this }.WhereNodeMatches(node).Any())
				NetworkActivityHandler.ProcessNodeRemoved(node);
		}

		/// <summary>
		/// Overridden in derived classes to process a change in a node's network status.
		/// </summary>
		protected virtual void ProcessNodeNetworkStatusChanged(SolteRen.Browsing.NetworkNode node, NodeNetworkStatus nodeNetworkStatus)
		{
			
		}

		/// <summary>
		/// The browser handlers only unwrap the event arguments and pass them to the virtual
		/// Process methods.
		/// </summary>
		private void Browser_NodeAdded(object sender, NodeEventArgs e)
		{
			ProcessNodeAdded(e.Node);
		}

		private void Browser_NodeModified(object sender, NodeEventArgs e)
		{
			ProcessNodeModified(e.Node);
		}

		private void Browser_NodeRemoved(object sender, NodeEventArgs e)
		{
			ProcessNodeRemoved(e.Node);
		}

		private void Browser_NodeNetworkStatusChanged(object sender, NodeNetworkStatusEventArgs e)
		{
			ProcessNodeNetworkStatusChanged(e.NetworkNode, e.NodeNetworkStatus);
		}
	}
}
