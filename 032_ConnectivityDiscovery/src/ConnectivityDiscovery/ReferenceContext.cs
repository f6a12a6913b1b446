namespace PRIRORA.ConnectivityDiscoveryLib
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;
    using System;

    using PRIRORA.Severity;
    using System.Diagnostics;

    /// <summary>
    /// Maintains knowledge of the application network mode.
    /// </summary>
    public class ReferenceContext
    {
        /// <summary>
        /// Trace source instance.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ClientNetworkMode", SourceLevels.Information, doDefaultLogging: true, doCustomLogging: false);

        /// <summary>
        /// The sync object
        /// </summary>
        private readonly object syncObject = new object();

        /// <summary>
        /// The cache of the application network mode value
        /// </summary>
        private readonly DomainList appModeCache;

        /// <summary>
        /// The last known connectivity mode.
        /// </summary>
        private ConnectivityMode connectivityMode;

        /// <summary>
        /// The network index of this application.
        /// </summary>
        private readonly int networkIndex;

        /// <summary>
        /// Holds the current application network mode.
        /// </summary>
        private AppNetworkMode appNetworkMode;

        /// <summary>
        /// The connection index of the client used for network mode checks.
        /// </summary>
        private int? connectionIndex;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceContext"/> class.
        /// </summary>
        public ReferenceContext()
        {
            // Call OnNetworkDetailsChanged when new network details are available
            this.networkIndex = PRIRORA.NetworkDatabaseLib.NetworkGroupManager.Instance.GetNetworkIndex();
            // The handler is added in the constructor and is never removed here, so the source
            // keeps this instance alive.
            Singleton<StreamStack>.Instance.firstNode += this.OnNetworkDetailsChanged;

            // Create the AppNetworkMode value cache
            this.appModeCache = new DomainList("AppNetworkMode", AssignerRegularity.Value, 0, 0, this.SortReference());
        }

        /// <summary>
        /// Occurs when application network mode has changed.
        /// </summary>
        private event EventHandler<AppNetworkModeValueEventArgs> appModeChanged;

        /// <summary>
        /// Occurs when application network mode has changed.
        /// </summary>
        public event EventHandler<AppNetworkModeValueEventArgs> QuoteReference
        {
            // The new listener is called at once with the current mode, so it does not have to
            // wait for the next change to learn the state.
            add
            {
                // Under the lock, no change of mode can happen between adding the listener and
                // sending it the current mode.
                lock (this.syncObject)
                {
                    this.appModeChanged += value;
                    // Force update
                    this.CallAppModeChanged();
                }
            }
            remove
            {
                // Unlike add, this runs without the lock; removal relies on delegate removal
                // alone.
                this.appModeChanged -= value;
            }
        }

        /// <summary>
        /// Gets last cached single/multicast connection mode.
        /// </summary>
        public AppNetworkMode UncheckMethod
        {
            get
            {
                lock (this.syncObject)
                {
                    return this.appNetworkMode;
                }
            }
        }

        /// <summary>
        /// Sets the network mode to unicast.
        /// </summary>
        public void GenerateDockingPane()
        {
            lock (this.syncObject)
            {
                // Nothing is raised when the mode is already Unicast, so repeated calls send no
                // duplicate events.
                if (this.appNetworkMode != AppNetworkMode.Unicast)
                {
                    // The connection index has no meaning in Unicast, where SortReference reports
                    // the network index instead.
                    this.connectionIndex = null;
                    this.appNetworkMode = AppNetworkMode.Unicast;
                    this.CallAppModeChanged();
                }
            }
        }

        /// <summary>
        /// Sets the network mode to multicast.
        /// </summary>
        public void DisableWindow()
        {
            lock (this.syncObject)
            {
                // Nothing is raised when the mode is already Multicast, so repeated calls send no
                // duplicate events.
                if (this.appNetworkMode != AppNetworkMode.Multicast)
                {
                    // The index held for MulticastToUnicast is dropped, so a later switch has to
                    // supply a new one.
                    this.connectionIndex = null;
                    this.appNetworkMode = AppNetworkMode.Multicast;
                    this.CallAppModeChanged();
                }
            }
        }

        /// <summary>
        /// Sets the network mode to multicast as unicast.
        /// </summary>
        /// <param name="connId">The connection identifier.</param>
        public void ExitActivator(int? connId)
        {
            lock (this.syncObject)
            {
                // A null, zero or negative id fails the comparison and leaves the mode unchanged.
                // While the mode is already MulticastToUnicast, a new id is ignored and the old
                // one is kept.
                if (this.appNetworkMode != AppNetworkMode.MulticastToUnicast && (connId > 0))
                {
                    this.appNetworkMode = AppNetworkMode.MulticastToUnicast;
                    this.connectionIndex = connId;
                    this.CallAppModeChanged();
                }
            }
        }

        /// <summary>
        /// Gets the current application network mode event data.
        /// </summary>
        /// <returns>The current mode and connection index.</returns>
        public AppNetworkModeValueEventArgs SortReference()
        {
            int? index;
            lock (this.syncObject)
            {
                // In Unicast the index reported is this application's own network index; in every
                // other mode it is the stored connection index, which may be null.
                index = this.appNetworkMode == AppNetworkMode.Unicast ? this.networkIndex : this.connectionIndex;

                return new AppNetworkModeValueEventArgs { Mode = this.appNetworkMode, ConnectionIndex = index };
            }
        }

        /// <summary>
        /// Updates the network mode when new network details are available.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void OnNetworkDetailsChanged(object sender, SymbolConverter.StreamLayout e)
        {
            lock (this.syncObject)
            {
                var mode = e.ConnectivityMode;
                // Only a real change of connectivity goes on. Details that repeat the current mode
                // are ignored, so a mode set by hand through ExitActivator is not overwritten.
                if (mode == this.connectivityMode)
                {
                    return;
                }

                this.connectivityMode = mode;

                // Any mode other than Unicast is treated as Multicast.
                if (mode == ConnectivityMode.Unicast)
                {
                    // The lock is taken again by the same thread; this works because Monitor locks
                    // can be re-entered.
                    this.GenerateDockingPane();
                }
                else
                {
                    this.DisableWindow();
                }
            }
        }

        /// <summary>
        /// Calls the app mode changed.
        /// </summary>
        private void CallAppModeChanged()
        {
            // This is always called with syncObject held, so the cache and the listeners see a
            // consistent snapshot.
            var eventData = this.SortReference();

            trace.TraceEvent(TraceEventType.Information, 0, "CallAppModeChanged with {0}", eventData);

            // Update the cache
            this.appModeCache.DisposeContext(eventData, false);

            // Make a copy for the thread safe event invocation
            var eventToCall = this.appModeChanged;

            // Now raise the event
            eventToCall?.Invoke(this, eventData);
        }
    }
}
