using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Threading;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    /// <summary>
    /// Determines the app mode, i.e. Online / Local / Stand alone 
    /// </summary>
    public class ClientNetworkMode
    {
        /// <summary>
        /// Assigner element representing this function
        /// </summary>
        private readonly AppNetworkModeGenericFunction assignerElement;

        /// <summary>
        /// Last connectivity seen; OnConnectivityChanged reacts only when a different value
        /// arrives.
        /// </summary>
        private ConnectivityMode currentConnectivity;

        /// <summary>
        /// Index of local mode connection
        /// </summary>
        private readonly int localConnectionIndex = NetworkGroupManager.Instance.GetNetworkIndex();

        /// <summary>
        /// Lockable object
        /// </summary>
        private readonly object stateLock = new object();

        /// <summary>
        /// My trace source
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ClientNetworkMode", SourceLevels.Information);

        /// <summary>
        /// Current mode
        /// </summary>
        private AppNetworkMode currentMode;

        /// <summary>
        /// Index of connection for online mode
        /// </summary>
        private int? onlineConnectionIndex;

        /// <summary>
        /// Private event handler
        /// </summary>
        private EventHandler<AppNetworkModeValueEventArgs> appModeChangedHandler;

        /// <summary>
        /// Constructor
        /// </summary>
        public ClientNetworkMode()
        {
            // Subscribed before the element is built, so connectivity changes drive the mode from
            // construction onwards.
            Singleton<Connectivity>.Instance.ConnectivityModeChanged += OnConnectivityChanged;
            // GetAppNetworkModeMessage here reports the initial state, which is the default mode with no
            // online index.
            assignerElement = new AppNetworkModeGenericFunction("AppNetworkMode", AssignerRegularity.PerConsole, 0, 0, GetAppNetworkModeMessage());
        }

        /// <summary>
        /// Public deletegate handler to receive notification in mode changes.
        /// </summary>
        public event EventHandler<AppNetworkModeValueEventArgs> ModeChanged
        {
            add
            {
                lock (stateLock)
                {
                    // The add and the immediate notify both run under stateLock, so no mode change
                    // can happen between them. As a result every existing handler is called again
                    // too, not only the new one.
                    AppModeChanged += value;

                    //Call handlers immediatey to provide current state
                    CallAppModeChanged();
                }
            }

            remove
            {
                // Removal does not take stateLock; the private accessor updates the handler field
                // with compare-and-swap instead.
                AppModeChanged -= value;
            }
        }

        /// <summary>
        /// Current app mode
        /// </summary>
        public AppNetworkMode CurrentMode
        {
            get
            {
                lock (stateLock)
                {
                    return currentMode;
                }
            }
        }

        /// <summary>
        /// Selects local mode
        /// </summary>
        public void SelectLocalMode()
        {

            lock (stateLock)
            {
                if (currentMode != AppNetworkMode.Local)
                {
                    // Local mode reports localConnectionIndex, so any stale online index is
                    // cleared.
                    onlineConnectionIndex = null;
                    currentMode = AppNetworkMode.Local;
                    CallAppModeChanged();
                }
            }
        }

        /// <summary>
        /// Leaves online mode, falling back to stand alone mode
        /// </summary>
        public void LeaveOnlineMode()
        {
            lock (stateLock)
            {
                // Only Online falls back; Local mode is left untouched.
                if (currentMode == AppNetworkMode.Remote)
                {
                    SelectStandAloneMode();
                }
            }
        }

        /// <summary>
        /// Selects stand alone mode
        /// </summary>
        public void SelectStandAloneMode()
        {
            lock (stateLock)
            {
                // Listeners are notified only on an actual change, never when the mode is already
                // StandAlone.
                if (currentMode != AppNetworkMode.StandAlone)
                {
                    onlineConnectionIndex = null;
                    currentMode = AppNetworkMode.StandAlone;
                    CallAppModeChanged();
                }
            }
        }

        /// <summary>
        /// Switches to online mode
        /// </summary>
        public void SelectOnlineMode(int? connectionIndex)
        {
            lock (stateLock)
            {
                if (currentMode != AppNetworkMode.Remote)
                {
                    // Null, zero and negative indices are ignored and the mode stays unchanged.
                    // While already online, a new index is also ignored.
                    if (connectionIndex > 0 && connectionIndex.HasValue)
                    {
                        currentMode = AppNetworkMode.Remote;
                        onlineConnectionIndex = connectionIndex;
                        CallAppModeChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Gets current AppNetworkMode message
        /// </summary>
        public AppNetworkModeValueEventArgs GetAppNetworkModeMessage()
        {
            lock (stateLock)
            {
                // In Local mode the index comes from NetworkGroupManager; otherwise it is the
                // online index, which is null in StandAlone.
                int? connectionIndex = currentMode == AppNetworkMode.Local
                    ? localConnectionIndex
                    : onlineConnectionIndex;

                return new AppNetworkModeValueEventArgs(currentMode, connectionIndex);
            }
        }

        /// <summary>
        /// Connectivity indication handler
        /// </summary>
        private void OnConnectivityChanged(object sender, ConnectivitySetter.ConnectivityModeChangedEventArgs e)
        {
            lock (stateLock)
            {
                // The lock is reentrant, so the nested mode calls below can take it again on the
                // same thread.
                var newConnectivity = e.ConnectivityMode;
                if (newConnectivity == currentConnectivity)
                {
                    //No change
                    return;
                }

                currentConnectivity = newConnectivity;

                // No connectivity selects Local and any other connectivity selects StandAlone;
                // Online is entered only through SelectOnlineMode.
                if (newConnectivity == ConnectivityMode.MainSurface)
                {
                    SelectLocalMode();
                }
                else
                {
                    SelectStandAloneMode();
                }
            }
        }

        /// <summary>
        /// Notifies delegate.
        /// 
        /// Call with lock held
        /// </summary>
        private void CallAppModeChanged()
        {
            AppNetworkModeValueEventArgs connectionMode = GetAppNetworkModeMessage();
            traceSource.TraceEvent(TraceEventType.Information, 0, "CallAppModeChanged with {0}", connectionMode);
            // The control element is updated before the listeners, and both receive the same
            // snapshot.
            assignerElement.ModeValue = connectionMode;

            // The handler is copied locally so a concurrent removal cannot null it between the
            // check and the call.
            var appNetworkModeHandler = appModeChangedHandler;
            if (appNetworkModeHandler != null)
            {
                appNetworkModeHandler(this, connectionMode);
            }
        }

        /// <summary>
        /// Registration for event.
        /// 
        /// Call with lock held
        /// </summary>
        private event EventHandler<AppNetworkModeValueEventArgs> AppModeChanged
        {
            add
            {
                EventHandler<AppNetworkModeValueEventArgs> handler = appModeChangedHandler;
                EventHandler<AppNetworkModeValueEventArgs> comparand;

                // Compare-and-swap loop: if another thread replaced the delegate in the meantime,
                // the combine is redone on the new value.
                do
                {
                    comparand = handler;
                    EventHandler<AppNetworkModeValueEventArgs> newHandler = (EventHandler<AppNetworkModeValueEventArgs>)Delegate.Combine(comparand, value);
                    handler = Interlocked.CompareExchange(ref appModeChangedHandler, newHandler, comparand);
                }
                while (handler != comparand);
            }
            remove
            {
                EventHandler<AppNetworkModeValueEventArgs> handler = appModeChangedHandler;
                EventHandler<AppNetworkModeValueEventArgs> comparand;

                // Same retry loop as add; removing a handler that was never added leaves the list
                // unchanged.
                do
                {
                    comparand = handler;
                    EventHandler<AppNetworkModeValueEventArgs> newHandler = (EventHandler<AppNetworkModeValueEventArgs>)Delegate.Remove(comparand, value);
                    handler = Interlocked.CompareExchange(ref appModeChangedHandler, newHandler, comparand);
                }
                while (handler != comparand);
            }
        }
    }
}
