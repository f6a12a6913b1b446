using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel.Channels;
using System.Threading;
using PRIRORA.NetworkClientManagerLib;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkConnectedClientManagerLib
{
    /// <summary>
    /// Holds and maintains a client binding to a running service. (ESG)
    /// There is a list of ALL of these during the current application execution.
    /// (Both Console and ESIT-Studio).
    /// </summary>
    public abstract class ConnectedManagedClient
    {
        #region Fields

        // Wait a bit for connections to end. But don't wait for too long.
        private const int StopConnectingTimeout = 4000;

        // We get the first connection attempt pretty soon.
        private const int InitialWatchInterval = 10000;

        // Then it checks regularly until we fully connect.
        private const int WatchInterval = 2000;

        private readonly NetworkComponentType m_connectToComponent;
        private readonly string m_serviceType;
        private readonly bool m_authenticate;
        private readonly List<Binding> m_bindings;
        private Uri m_currentUri;

        // Always flip between Connected and not.
        private readonly Timer m_watchConnectionTimer;
        private bool m_watchConnectionInProgress;

        // Is true if the connection was lost because of a fault.
        // Is reset to 'false' when it is raised as part of a callback.
        private bool m_faulted;

        // So we can detect changes.
        private bool m_lastConnectedStateCallback;

        // just for information and debugging.
        private int m_clientLockCount;

        protected int m_clientCount;
        protected ManagedClient m_managedClient;

        #endregion

        #region Ctor

        /// <summary>
        /// Registration with the manager comes first so IP address change handling is queued before
        /// this client can reconnect.
        /// </summary>
        protected ConnectedManagedClient(NetworkComponentType connectToComponent, string serviceType, bool authenticate,
                                         params Binding[] bindings)
        {
            // Do this first so that any IP Address changed events we subscribe to below are sorted out first.
            // This avoids a race condition whereby the ConnectionManager still has an old (or no) endpoint but
            // this client reconnects before the IP Address change events are raised.
            ConnectedNetworkClientManager.Instance.AddClient(this);

            // Store information so we can connect later.
            m_connectToComponent = connectToComponent;
            m_serviceType = serviceType;
            m_authenticate = authenticate;

            // Store the bindings
            if (bindings != null)
            {
                // With no bindings the list stays null, and the later ToArray call throws inside
                // the connect attempt, which is caught and logged.
                m_bindings = bindings.ToList();
            }

            // Subscribe to events we care about.
            PRIRORA.NetworkConnectionManagerLib.NetworkConnectionManager.Instance.DisconnectFromComponent += OnDisconnectFromComponent;
            PRIRORA.NetworkConnectionManagerLib.NetworkConnectionManager.Instance.ComponentEndpointChanged += OnComponentEndpointChanged;

            // Start ticking so we can keep checking we can try to connect.
            m_watchConnectionTimer = new Timer(WatchConnection, null, InitialWatchInterval, Timeout.Infinite);
        }

        #endregion

        #region Trace

        // Trace output
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ConnectedManagedClient", SourceLevels.Warning);

        #endregion

        #region Events

        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateHasChanged;

        // There are things we used to do when we get a Disconnect notice or an End point change notice.
        // So if we are going to break a connection beacuse we were asked to, we give the client a chance
        // to do these things by raising this event first.
        public event EventHandler PrepareForDisconnect;

        #endregion

        #region Public Properties
        public SynchronizationContext SynchronizationContextForClient { get; set; }

        /// <summary>
        /// Empty rather than null when no endpoint has been found yet.
        /// </summary>
        public string CurrentEndpoint =>
            m_currentUri != null
                ? m_currentUri.AbsoluteUri
                : "";

        public string EndpointHost => m_currentUri?.Host ?? String.Empty;

        /// <summary>
        /// Returns IPAddress.None when there is no endpoint or nothing resolves; a DNS name yields
        /// its first IPv4 address only.
        /// </summary>
        public IPAddress GetServiceEndpointIp()
        {
            var hostName = EndpointHost;
            if (String.IsNullOrEmpty(hostName))
            {
                return IPAddress.None;
            }

            IPAddress res;

            // DNS is only asked when the host is not already an address literal and looks like a
            // valid host name.
            if (!IPAddress.TryParse(hostName, out res) && IpAddressUtils.ValidHostName(hostName))
            {
                try
                {
                    res = Dns.GetHostAddresses(hostName).FirstOrDefault(n => n.AddressFamily == AddressFamily.InterNetwork);
                }
                catch (SocketException)
                {
                    res = null;
                }
            }

            return res ?? IPAddress.None;
        }

        /// <summary>
        /// True for named pipe endpoints and also when there is no URI at all; any other scheme is
        /// not local.
        /// </summary>
        public bool LocalUri
        {
            get
            {
                var uri = m_currentUri;
                if (uri != null)
                {
                    if (uri.Scheme != Uri.UriSchemeNetPipe)
                        return false;
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "LocalUri: Asked if URI was local but there was no URI!");
                }

                return true;
            }
        }

        /// <summary>
        /// Throws if there is no managed client yet; the count is only for the status command.
        /// </summary>
        public object ClientLock
        {
            get
            {
                lock (this)
                {
                    m_clientLockCount++;
                    return m_managedClient.ClientLock;
                }
            }
        }
        #endregion

        #region Public Methods

        protected abstract ManagedClient CreateClient(Uri address, IEnumerable<Binding> bindings);

        /// <summary>
        /// Only TCP links are recycled; aborting lets the watch timer find the link down and
        /// reconnect to a fresh endpoint.
        /// </summary>
        internal void RefreshTcpClientConnectionIfIpAddrChange()
        {
            if (m_currentUri != null && m_currentUri.Scheme == Uri.UriSchemeNetTcp)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "OnIpAddressChanged: restarting client for " + CurrentEndpoint + " to " + m_serviceType);

                // Before we tear this down to go somewhere else, raise an event so that the
                // client can do its thing first.
                RaisePrepareForDisconnect();

                var client = m_managedClient;
                if (client != null)
                {
                    lock (client.ClientLock)
                    {
                        // Abort rather than Close, so a link to an address that no longer exists is
                        // not waited on.
                        client.Abort();
                    }
                }
            }
        }

        /// <summary>
        /// Makes this managed client start trying to connect.
        /// </summary>
        public void StartConnecting()
        {
            ConnectionStarted = true;
        }

        /// <summary>
        /// Asks the managed client to disconnect.
        /// </summary>
        public void StopConnecting()
        {
            // Blocks the caller for up to StopConnectingTimeout, polling every 100 ms; the watch
            // timer is pulled forward to 10 ms to close the link in the meantime.
            try
            {
                ConnectionStarted = false;

                // Get the timer to check for disconnecting sooner rather than later.
                m_watchConnectionTimer.Change(10, Timeout.Infinite);

                // Give it a bit of time to disconnect.
                // But this is UI thread and there are no implicit worker threads so we time out.
                var tickBegin = Environment.TickCount;

                while (Connected())
                {
                    // Example: started at tick 1000, it gives up once the tick count passes 5000.
                    if (Environment.TickCount - tickBegin > StopConnectingTimeout) // waiting too long
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "StopConnecting: Timed out waiting for connection to close.");
                        break;
                    }

                    // Wait a bit more to see if it closes TCP.
                    Thread.Sleep(100);
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "StopConnecting: Got exception: {0}", e);
            }
        }
        #endregion

        #region Private Methods

        #region Disconnect And Re-Get Endpoint If We Were Asked To

        /// <summary>
        /// Order matters: subscribers are warned, the old link is torn down, then connecting
        /// restarts so the endpoint is looked up again.
        /// </summary>
        private void DisconnectThenTryReconnect()
        {
            // Before we tear this down to go somewhere else, raise an event so that the
            // client can do its thing first.
            RaisePrepareForDisconnect();

            // Stop connectio with the current client and stop starting a new one.
            StopConnecting();

            // Calling StartConnecting will meake it re-get the endpoint and connect again.
            // It will if StopConnecting()d worked.
            StartConnecting();
        }

        // If the component we should be connected to gets a message to disconnect,
        // we should tear the link down and try to connect to it again, perhapse,
        // in the event that is was a local restart and the endpoint changed.
        private void OnDisconnectFromComponent(object sender, DisconnectFromComponentEventArgs e)
        {
            if (e.Component == m_connectToComponent)
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "OnDisconnectFromComponent: We should disconnect from component {0} because we were asked to.", e.Component);

                DisconnectThenTryReconnect();
            }
        }

        // If we get a endpoint change notice, we may or may not be talking to
        // to that component. If we are, we ought to tear down our link an get a new link,
        // as it may well have restarted on another endpoint on startup.
        private void OnComponentEndpointChanged(object sender, ComponentEndpointChangedEventArgs e)
        {
            if (e.Component == m_connectToComponent) // If we are talking to this component and its endpoint changes then we need to reconnect.
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "OnComponentEndpointChanged: Endpoint for {0} changed so we disconnect and reconnect.", e.Component);

                DisconnectThenTryReconnect();
            }
        }

        #endregion

        #region Events and Callbacks

        // Called to tell anyone out there that we are about to tear the connection down.
        private void RaisePrepareForDisconnect()
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "{0}: RaisePrepareForDisconnect", GetType());

            // Raise callback for subscripbers so they can unsubscribe and clean up.
            PrepareForDisconnect?.Invoke(this, new EventArgs());
        }

        // This state will be checked in the timer periodically.
        private void RaiseConnectionStateHasChangedIfChanged()
        {
            // Get the updated state.
            var connected = Connected();

            if (WatchConnectedDebugMessages)
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, $"RaiseConnectionStateHasChangedIfChanged: Connected {connected} Last connected {m_lastConnectedStateCallback}");
            }

            // Has the state changed?
            if (connected != m_lastConnectedStateCallback)
            {
                // Yes? Then update to the new state.
                m_lastConnectedStateCallback = connected;

                s_trace.TraceEvent(TraceEventType.Information, 0, "{0}: RaiseConnectionStateHasChanged: Now {1}", GetType(), connected ? "Connected" : "Disconnected");

                // The faulted flag is reported once with the next state change and then cleared.
                var args = new ConnectionStateChangedEventArgs(connected, m_faulted);

                if (WatchConnectedDebugMessages)
                {
                    s_trace.TraceEvent(TraceEventType.Verbose, 0, $"RaiseConnectionStateHasChangedIfChanged: CALLBACK with [{args}]");
                }

                // Set state and tell the world.
                ConnectionStateHasChanged?.Invoke(this, args);

                // Reset faulted to false since we just used this state and don't want to use it again.
                m_faulted = false;
            }
        }

        #endregion

        #region Connection Management

        public bool ConnectionStarted { get; private set; }

        public bool Connected()
        {
            lock (this)
            {
                return m_managedClient != null && m_managedClient.ConnectedOk;
            }
        }

        public bool WatchConnectedDebugMessages { get; set; }

        /// <summary>
        /// Timer callback: raises any state change, then moves the link toward the wanted state; it
        /// always rearms for WatchInterval, even after an exception.
        /// </summary>
        private void WatchConnection(object state)
        {
            var ownsWatch = false;
            try
            {
                ThreadManager.AddAndSetDebugName("WatchConnection");

                // Is another watch currently in progress?
                if (!m_watchConnectionInProgress)
                {
                    m_watchConnectionInProgress = true;
                    ownsWatch = true;

                    if (WatchConnectedDebugMessages)
                    {
                        s_trace.TraceEvent(TraceEventType.Verbose, 0, $"WatchConnection: Watch connection running...");
                    }

                    // Check for connected state change and raise the event if there is a change.
                    RaiseConnectionStateHasChangedIfChanged();

                    // Should we connect?
                    if (ConnectionStarted)
                    {
                        CheckConnectedOrTryToConnect();
                    }
                    else
                    {
                        CheckDisconnectedOrTryToDisconnect();
                    }
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "WatchConnection: Watch connection was already in progress.");
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "WatchConnection: Exception: {0}", e);
            }
            finally
            {
                if (ownsWatch)
                {
                    m_watchConnectionInProgress = false;
                }

                m_watchConnectionTimer.Change(WatchInterval, Timeout.Infinite);

                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Returns null when the connection manager has no endpoint, which leaves the client
        /// unconnected until the next tick.
        /// </summary>
        private Uri FindUri()
        {
            Uri uri;

            if (m_authenticate)
            {
                uri = PRIRORA.NetworkConnectionManagerLib.NetworkConnectionManager.Instance
                                              .GetAuthenticatedEndpointForComponentAndService(
                                                                                              m_connectToComponent, m_serviceType, null);
            }
            else
            {
                uri = PRIRORA.NetworkConnectionManagerLib.NetworkConnectionManager.Instance
                                              .GetEndpointForComponentAndService(m_connectToComponent, m_serviceType, null);
            }
            return uri;
        }

        // ReSharper disable once RedundantAssignment
        private void CheckConnectedOrTryToConnect()
        {
            // Holds the client's own lock so Connected, Client and the accessors never see a
            // half-built client.
            lock (this)
            {
                try
                {
                    // If we are connected ok then we have nothing left up to do now.
                    if (Connected())
                    {
                        return;
                    }

                    // Not connected so if we have a client that is not connected yet then
                    if (m_managedClient != null)
                    {
                        try
                        {
                            // Try and close it.
                            m_managedClient.Close();
                        }
                        catch (Exception e)
                        {
                            s_trace.TraceEvent(TraceEventType.Error, 0,
                                               "CheckConnectedOrTryToConnect: Exception closing client which was not OK to connect: {0}",
                                               e);
                        }
                        m_managedClient = null;
                    }

                    // Find the URI to try a connect on (if we can).
                    m_currentUri = FindUri();

                    if (m_currentUri != null)
                    {
                        // The wanted synchronization context is set while the client is built and
                        // the previous one is restored afterwards, when one was set.
                        SynchronizationContext syncCtx = null;
                        var ctxChanged = false;

                        if (SynchronizationContextForClient != null)
                        {
                            syncCtx = SynchronizationContext.Current;
                            SynchronizationContext.SetSynchronizationContext(SynchronizationContextForClient);
                            ctxChanged = true;
                        }

                        try
                        {
                            // So try to connect now.
                            m_managedClient = CreateClient(m_currentUri, m_bindings.ToArray());

                            // If the managed client has been created and everything is ok then we can continue on from here, register for events and return.
                            if (m_managedClient.ConnectedOk)
                            {
                                // Only a client that connected is watched for faults; a failed one is
                                // dropped and retried on the next tick.
                                m_managedClient.HasFaultedOrClosed += OnHasFaultedOrClosed;
                            }
                            else
                            {
                                // Something went wrong, it wasn't ok...
                                m_managedClient = null;
                            }
                        }
                        finally
                        {
                            if (ctxChanged)
                            {
                                SynchronizationContext.SetSynchronizationContext(syncCtx);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Clearing the URI makes the status output show no endpoint after a failed
                    // attempt.
                    m_currentUri = null;
                    s_trace.TraceEvent(TraceEventType.Error, 0, "CheckConnectedOrTryToConnect: Exception creating client: {0}", e);

                    if (m_managedClient != null)
                    {
                        try
                        {
                            // Clean up if we created something bad.
                            m_managedClient.Close();
                        }
                        catch (Exception ce)
                        {
                            s_trace.TraceEvent(TraceEventType.Error, 0,
                                               "CheckConnectedOrTryToConnect: Exception closing client after error creating: {0}",
                                               ce);
                        }
                        finally
                        {
                            // Memory page is flipping for us from page file and time is ticking away...  Just null it..
                            m_managedClient = null;
                        }
                    }
                }
            }
        }

        // Tell the world when we get faulted.
        private void OnHasFaultedOrClosed(object sender, EventArgs e)
        {
            // Runs on the client's fault or close; dropping the client makes the next tick see it
            // disconnected and report the change with faulted set.
            lock (this)
            {
                try
                {
                    // Let the world know.
                    m_faulted = true;
                    if (m_managedClient != null)
                    {
                        m_managedClient.HasFaultedOrClosed -= OnHasFaultedOrClosed;
                    }
                }
                catch (Exception ex)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "OnHasFaultedOrClosed: Exception unsubscribing from client event: {0}", ex);
                }
                m_managedClient = null;
            }
        }

        // ReSharper disable once RedundantAssignment
        private void CheckDisconnectedOrTryToDisconnect()
        {
            // Clean disconnects unhook the fault handler first, so a requested close is not
            // reported as a fault.
            lock (this)
            {
                // If we should be disconnected then we are as long as there is no client.
                if (m_managedClient == null)
                {
                    return;
                }

                try
                {
                    // Otherwise, we have a client, even though we do not want one so try and close it..
                    m_managedClient.HasFaultedOrClosed -= OnHasFaultedOrClosed;
                    // The client reference is kept after Close, so Connected reflects the client's
                    // own state until it reports closed.
                    m_managedClient.Close();
                }
                catch (Exception e)
                {
                    // might not have_disconnected....
                    s_trace.TraceEvent(TraceEventType.Error, 0, "CheckDisconnectedOrTryToDisconnect: Exception when disconnecting: {0}", e);
                }
            }
        }

        #endregion
        #endregion

        #region Terminal

        /// <summary>
        /// Writes this client's settings and state to the console, indenting each line with the
        /// given prefix.
        /// </summary>
        public void Show(string preamble)
        {
            Console.WriteLine("{0}Connect to component {1}", preamble, m_connectToComponent);
            Console.WriteLine("{0}Service type {1}", preamble, m_serviceType);
            Console.WriteLine("{0}Authenticate {1}", preamble, m_authenticate);
            Console.WriteLine("{0}Connect {1}", preamble, ConnectionStarted);
            Console.WriteLine("{0}Current URI {1}", preamble, m_currentUri);
            if (m_currentUri != null)
            {
                Console.WriteLine("{0}Local URI {1}", preamble, LocalUri);
            }
            Console.WriteLine("{0}Connected {1}", preamble, Connected());
            Console.WriteLine("{0}Client lock asked for {1} times.", preamble, m_clientLockCount);
            Console.WriteLine("{0}Client has been asked for {1} times.", preamble, m_clientCount);
            Console.WriteLine("{0}Managed client:", preamble);
            var client = m_managedClient;
            if (client != null)
            {
                client.Show(preamble + "  ");
            }
            else
            {
                Console.WriteLine("{0}  NULL!", preamble);
            }
        }

        #endregion
    }
}
