/*
 * Keeps one shared list of discovered Assigner server connections and publishes copies of it to
 * subscribers of filterInitialized. When NetworkDatabase reports that discovery is complete, the
 * stored service URIs are replaced, the connection list is rebuilt by comparing it with those
 * URIs, and each net.tcp name service is then queried for user name, model and version details.
 * Authentication updates from NetworkAuthenticationClient set each connection's status and index.
 * Two locks guard the shared state: _syncRoot for _connections, and the _services list itself;
 * UpdateConnections, the only code that needs both, takes _syncRoot first. Every change is
 * announced through RaiseConnectionsChanged, which queues a thread-pool task that takes its own
 * snapshot, so listeners see the state as it is when that task runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;

using PRIRORA.CmdInterp;

using PRIRORA.AssignerService;

using PRIRORA.ConnectivityDiscoveryLib;

using PRIRORA.NetworkAuthentication;

using PRIRORA.NetworkClientManagerLib;

using PRIRORA.NetworkDatabaseLib;

using PRIRORA.NetworkTypes;

using PRIRORA.NetworkUtils;

using PRIRORA.Severity;

using PRIRORA.UtilsLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    // All connections are stored in a private list, class is in itself thread safe.
    /// <summary>
    /// This is class is a Singleton and represents the plugins connection to the network.
    /// A Client can use this to get the list of Assigners available to connect to.
    /// </summary>
    public class MemoryStream
    {
        /// <summary>
        /// Guards _connections and the ServerConnectionData objects stored in it. Monitor locks are
        /// re-entrant, so methods that already hold it can still call GetRequestedAssigners.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// Static and set to Warning, so Information and Verbose events are dropped unless the
        /// switch is raised; the ShouldTrace checks below skip the per-item loops in that case.
        /// </summary>
        private static readonly SeverityTraceSource _traceSource = new SeverityTraceSource("ConnectivityDiscovery", SourceLevels.Warning, true, false);

        /// <summary>
        /// Lazy runs CreateInstance only on first access, and its default thread-safety mode runs
        /// the constructor once even if several threads ask at the same time.
        /// </summary>
        private static readonly Lazy<MemoryStream> _instance = new Lazy<MemoryStream>(MemoryStream.CreateInstance);

        /// <summary>
        /// Not readonly, because UpdateConnections swaps in a rebuilt list; read or replace it only
        /// while holding _syncRoot.
        /// </summary>
        private List<ServerConnectionData> _connections;

        /// <summary>
        /// Holds the Assigner endpoint URIs from the last discovery and is locked on itself rather
        /// than on _syncRoot.
        /// </summary>
        private readonly List<Uri> _services = new List<Uri>();

        // Raised whenever the list of connections changes.
        public event EventHandler<ConnectionListEventArgs> filterInitialized;

        /// <summary>
        /// Public access point to the single instance; the first read builds it, which also
        /// attaches the two event handlers and registers the console commands.
        /// </summary>
        public static MemoryStream GenerateDockingPane
        {
            get { return _instance.Value; }
        }

        # region public methods

        /// <summary>
        /// Private so that instances are created only through the Lazy factory.
        /// </summary>
        private MemoryStream()
        {
            // Assigned before the handlers are attached, because either event can arrive and use
            // the list as soon as its handler is in place.
            _connections = new List<ServerConnectionData>();

            // Hook on to the NetworkDatabase discovery event handler.
            NetworkDatabase.Instance.DiscoveryComplete += this.DiscoveryCompleteCallback;

            // Listen to changes in authenticated clients to update the server connections list accordingly.
            NetworkAuthenticationClient.Instance.ClientsUpdated += OnAuthenticatingClientsUpdated;

            // Runs once because the constructor runs once, so the "Discovery" group is registered
            // a single time.
            BuildCommands();
        }

        /// <summary>
        /// Returns a copy of the current connection list.
        /// </summary>
        private List<ServerConnectionData> GetRequestedAssigners()
        {
            // Each element is a new object built by the copy constructor. Callers can therefore
            // change the returned items or read them after the lock is released without touching
            // the stored list. UpdateConnections relies on this when it edits a copy and then
            // installs it.
            lock (_syncRoot)
            {
                return _connections.Select(CloneConnection).ToList();
            }
        }

        /// <summary>
        /// Method invoked if the menu item "Show" is invoked
        /// by the user.  Will list the Discovery connections.
        /// </summary>
        private void OnShowCommand()
        {
            // Services are printed before servers; both methods take their own locks, so the two
            // printouts can come from different moments if discovery runs in between.
            this.CleanAddin();
            this.SortReference();
        }

        /// <summary>
        /// Writes the known Assigners to the console
        /// </summary>
        public void SortReference()
        {
            // Prints from a snapshot, so _syncRoot is not held while writing to the console.
            Console.WriteLine("Discovered Servers:");

            // Printing from the snapshot leaves the stored list free for other threads while the
            // console output runs.
            List<ServerConnectionData> requestedAssigners = this.GetRequestedAssigners();

            foreach (ServerConnectionData connection in requestedAssigners)
            {
                connection.Show("    ");
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Writes the discovered services to the console
        /// </summary>
        public void CleanAddin()
        {
            // Unlike SortReference, this holds the _services lock for the whole printout, which
            // makes SetDiscoveredServices wait until printing ends.
            Console.WriteLine("Discovered Services:");

            lock (_services)
            {
                foreach (Uri address in _services)
                {
                    Console.WriteLine("{0}", address);
                }
            }
        }

        /// <summary>
        /// Despite its name, this removes a connection from the list. List.Remove drops the first
        /// element that ServerConnectionData's equality matches, and the method returns true only
        /// when something was removed. A null argument throws at the trace call before the lock is
        /// taken.
        /// </summary>
        public bool AttachNode(ServerConnectionData serverConnectionData)
        {
            _traceSource.TraceEvent(
                TraceEventType.Information,
                0,
                "RemoveConnection: called with '{0}' {1} {2}",
                serverConnectionData.EndpointMachineName,
                serverConnectionData.ServerStatus,
                serverConnectionData.DiscoveryStatus);

            bool responseStatus;

            lock (_syncRoot)
            {
                responseStatus = _connections.Remove(serverConnectionData);

                // The change event is raised only when the list actually shrank, so a call for an
                // unknown connection notifies nobody.
                if (responseStatus)
                {
                    RaiseConnectionsChanged();
                }
            }

            return responseStatus;
        }

        # endregion

        # region private methods
        /// <summary>
        /// Compares the servers we know about to the list of authenticated clients and sets the 
        /// server status value accordingly. This is done so the plugin knows whether the servers are 
        /// authorized or not.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAuthenticatingClientsUpdated(object sender, AuthenticationClientsUpdatedEventArgs e)
        {
            // Everything below edits the stored connection objects directly, not copies, so it all
            // runs under _syncRoot.
            lock (_syncRoot)
            {
                foreach (AuthenticatingClientInformation authUpdate in e.ClientInformation)
                {
                    // Connections are matched by IP address, and Find returns only the first
                    // match, so a second connection with the same address keeps its old status.
                    ServerConnectionData cd = _connections.Find(delegate(ServerConnectionData item) { return item.EndPointIpAddress == authUpdate.IpAddress; });

                    if (cd != null)
                    {
                        // These four checks run in order, and a later one overwrites an earlier
                        // one. A non-null Key always ends as Authorized. Otherwise
                        // GotValidPassword beats PasswordRequired, which beats Unauthorized. For
                        // example, Key null, PasswordRequired true and GotValidPassword true gives
                        // GotValidPassword.
                        if (authUpdate.Key == null)
                        {
                            cd.ServerStatus = ServerConnectionStatus.Unauthorized;
                        }

                        if (authUpdate.PasswordRequired)
                        {
                            cd.ServerStatus = ServerConnectionStatus.PasswordRequired;
                        }

                        if (authUpdate.GotValidPassword)
                        {
                            cd.ServerStatus = ServerConnectionStatus.GotValidPassword;
                        }

                        if (authUpdate.Key != null)
                        {
                            cd.ServerStatus = ServerConnectionStatus.Authorized;
                        }

                        // The index is copied whatever the status; the second pass below may clear
                        // it again.
                        cd.Index = authUpdate.ConnectionIndex;

                        _traceSource.TraceEvent(
                            TraceEventType.Information,
                            0,
                            "Server status for {0} is now {1}",
                            authUpdate.IpAddress,
                            cd.ServerStatus);
                    }
                    else
                    {
                        _traceSource.TraceEvent(
                            TraceEventType.Warning,
                            0,
                            "OnAuthenticatingClientsUpdated: Could not find connection with EndPointIpAddress {0}",
                            authUpdate.IpAddress);
                    }
                }

                // The second pass runs only when the event comes from a
                // NetworkAuthenticationClient, because ConnectedAndAuthenticating is queried on
                // that sender.
                NetworkAuthenticationClient networkAuthenticationClient = sender as NetworkAuthenticationClient;

                if (networkAuthenticationClient != null)
                {
                    foreach (ServerConnectionData connectionData in _connections)
                    {
                        NetworkComponentType networkComponentType;

                        // The text comes from CreateConnectionData. Its fallback text "Failed to
                        // find in Network Database." never parses, so such connections always take
                        // the warning branch and keep whatever the first pass set.
                        if (Enum.TryParse(connectionData.EndpointNetworkComponentType, out networkComponentType))
                        {
                            // This checks the status the first pass just wrote, so a server marked
                            // Authorized a moment ago is reset here if this client is not
                            // connecting to it.
                            if (!networkAuthenticationClient.ConnectedAndAuthenticating(connectionData.EndPointIpAddress, networkComponentType))
                            {
                                // This client is not going to connect to that server, so change back the server status
                                if (!connectionData.IsLocal
                                    && (connectionData.ServerStatus == ServerConnectionStatus.Authorized))
                                {
                                    _traceSource.TraceEvent(
                                        TraceEventType.Warning,
                                        0,
                                        "Now disconnected from server {0}",
                                        connectionData.EndPointIpAddress);

                                    // If we disconnect from a remote server we need to reset the
                                    // application to disconnected mode
                                    Singleton<StreamStack>.Instance.NetworkMode.DisableWindow();
                                }

                                // Every connection this client is not connecting to, local or
                                // remote, ends as Unauthorized with no index.
                                connectionData.ServerStatus = ServerConnectionStatus.Unauthorized;
                                connectionData.Index = null;
                            }
                            else
                            {
                                // Update plugin status for this server if the client is authenticated at the server right now
                                if(connectionData.Index != null 
                                    && !connectionData.IsLocal 
                                    && Singleton<StreamStack>.Instance.NetworkMode.UncheckMethod != AppNetworkMode.MenuButton)
                                {
                                    // Mark the server of this agent connection as being online if it isn't already
                                    // We cannot check with ServerStatus because the server might have been 
                                    // discovered but not yet marked as online because its assigner didn't respond.
                                    _traceSource.TraceEvent(
                                        TraceEventType.Warning,
                                        0,
                                        "Marking Server at {0} as remotely connected to with index {1}",
                                        connectionData.EndPointIpAddress,
                                        connectionData.Index.Value);

                                    // Runs while _syncRoot is held, like the DisableWindow call
                                    // above, so these StreamStack calls delay every other method
                                    // of this class until they return.
                                    Singleton<StreamStack>.Instance.NetworkMode.ExitActivator(connectionData.Index);
                                }
                            }
                        }
                        else
                        {
                            _traceSource.TraceEvent(
                                TraceEventType.Warning,
                                0,
                                "OnAuthenticatingClientsUpdated: Could not parse network component type {0} for client {1}",
                                connectionData.EndpointNetworkComponentType,
                                connectionData.EndPointIpAddress);
                        }
                    }
                }
            }

            // Raised outside the lock and after every update, even one that matched no connection.
            RaiseConnectionsChanged();
        }

        /// <summary>
        /// This was added to allow updating a connection with it's name
        /// since that information was not available at discovery.
        /// </summary>
        /// <param name="serverConnectionData"></param>
        /// <param name="nameServiceDetails"></param>
        /// <returns></returns>
        private bool UpdateConnectionWithNameServiceDetails(ServerConnectionData serverConnectionData, NameServiceDetails nameServiceDetails)
        {
            // The caller holds copies from a snapshot, so the live entry is looked up again by
            // Address. The fields are copied only when at least one differs, and the method
            // returns true only in that case, which lets the caller raise one event for many name
            // services. An entry removed since the snapshot is logged and yields false.
            bool updated = false;

            lock (_syncRoot)
            {
                ServerConnectionData findServerConnectionData =
                    _connections.Find(delegate(ServerConnectionData item) { return item.Address == serverConnectionData.Address; });

                if (findServerConnectionData != null)
                {
                    if ((findServerConnectionData.EndpointUserName != nameServiceDetails.UserName)
                        || (findServerConnectionData.ServerModel != nameServiceDetails.ServerModel)
                        || (findServerConnectionData.ControlSoftwareVersion != nameServiceDetails.SoftwareVersion)
                        || (findServerConnectionData.ConnectionProtocolMajorVer != nameServiceDetails.ConnectionProtocolMajorVer)
                        || (findServerConnectionData.ConnectionProtocolMinorVer != nameServiceDetails.ConnectionProtocolMinorVer)
                        || (findServerConnectionData.HideFromUser != nameServiceDetails.HideFromUser))
                    {
                        findServerConnectionData.EndpointUserName = nameServiceDetails.UserName;
                        findServerConnectionData.ServerModel = nameServiceDetails.ServerModel;
                        findServerConnectionData.ControlSoftwareVersion = nameServiceDetails.SoftwareVersion;
                        findServerConnectionData.ConnectionProtocolMajorVer = nameServiceDetails.ConnectionProtocolMajorVer;
                        findServerConnectionData.ConnectionProtocolMinorVer = nameServiceDetails.ConnectionProtocolMinorVer;
                        findServerConnectionData.HideFromUser = nameServiceDetails.HideFromUser;

                        updated = true;
                    }
                }
                else
                {
                    _traceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "UpdateConnectionWithNameServiceDetails: Failed to find connection with address \"{0}\"",
                        serverConnectionData.Address);
                }
            }

            return updated;
        }

        /// <summary>
        /// Works from a snapshot, so the remote calls in GetDetailsUsingServerNameService run
        /// without holding _syncRoot. Only the short update of each live entry takes the lock.
        /// </summary>
        private void UpdateDetailsUsingServerNameService(IEnumerable<Uri> namesServices)
        {
            try
            {
                // Get our current connecton list.
                List<ServerConnectionData> connections = GetRequestedAssigners();

                bool updated = false;

                foreach (Uri nameServiceUri in namesServices)
                {
                    // The host part must pass NetworkAdapters.ValidAdapterIpv4Address before it is
                    // matched against EndPointIpAddress. A name service URI written with a host
                    // name instead of an address is logged and skipped.
                    string host = nameServiceUri.Host;

                    if (NetworkAdapters.ValidAdapterIpv4Address(host))
                    {
                        ServerConnectionData serverConnectionData = connections.Find(item => item.EndPointIpAddress == host);

                        if (serverConnectionData != null)
                        {
                            // This always returns an object. When the remote calls fail it holds
                            // defaults, which still go on to overwrite any stored details that
                            // differ.
                            NameServiceDetails nameServiceDetails = GetDetailsUsingServerNameService(nameServiceUri);

                            if (UpdateConnectionWithNameServiceDetails(serverConnectionData, nameServiceDetails))
                            {
                                updated = true;
                            }
                        }
                        else
                        {
                            _traceSource.TraceEvent(
                                TraceEventType.Error,
                                0,
                                "UpdateDetailsUsingServerNameService: Could not find connection with IP address {0}",
                                host);
                        }
                    }
                    else
                    {
                        _traceSource.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "UpdateDetailsUsingServerNameService: Got invalid IP adrress {0}  as host part of {1}",
                            host,
                            nameServiceUri);
                    }
                }

                // One event covers all name services updated in this pass.
                if (updated)
                {
                    RaiseConnectionsChanged();
                }
            }
            catch (Exception exception)
            {
                // The catch sits outside the loop, so an exception stops the remaining URIs and
                // also skips the change event, even if earlier entries were already updated.
                _traceSource.TraceEvent(TraceEventType.Error, 0, "Exception when updating connections using ServerNameService: {0}", exception);
            }
        }

        /// <summary>
        /// Carries one server's answers from the name service. UserName and SoftwareVersion start
        /// as empty strings; the numbers start at zero and HideFromUser at false, and those values
        /// are what comes back when the service cannot be reached.
        /// </summary>
        private class NameServiceDetails
        {
            public NameServiceDetails()
            {
                this.UserName = "";
                this.SoftwareVersion = "";
            }

            public string UserName { get; set; }

            public Model ServerModel { get; set; }

            public string SoftwareVersion { get; set; }

            public int ConnectionProtocolMajorVer { get; set; }

            public int ConnectionProtocolMinorVer { get; set; }

            public bool HideFromUser { get; set; }

            /// <summary>
            /// Used only in trace output, so its format can change without affecting matching.
            /// </summary>
            public override string ToString()
            {
                return
                    string.Format(
                        "Model[{0}] UserName[{1}] SoftVer[{2}] Protocol[{3}.{4}]",
                        ServerModel,
                        UserName,
                        SoftwareVersion,
                        ConnectionProtocolMajorVer,
                        ConnectionProtocolMinorVer);
            }
        }

        /// <summary>
        /// The order matters: SetDiscoveredServices rebuilds the connection list first, so that
        /// newly discovered servers already have entries when the name service results are matched
        /// to them by IP address.
        /// </summary>
        private void DiscoveryCompleteCallback(object sender, DiscoveryCompleteEventArgs e)
        {
            // Any component type other than Web or ClientStreamer is logged as an error, and the
            // search still runs with this default.
            NetworkComponentType component = NetworkComponentType.ClientWorkflow;

            if (NetworkDatabase.Instance.ComponentType == NetworkComponentType.Web)
            {
                component = NetworkComponentType.SoftDriveZero;
            }
            else if (NetworkDatabase.Instance.ComponentType == NetworkComponentType.ClientStreamer)
            {
                component = NetworkComponentType.ClientWorkflow;
            }
            else
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, "Could not determine the component type to search for!");
            }

            IEnumerable<Uri> assignerServices = NetworkDatabase.Instance.GetAllEndpointsOfTypeForComponent(
                typeof(IAssignerService),
                component);

            this.SetDiscoveredServices(assignerServices);

            // Only net.tcp endpoints are requested, matching the NetTcpBinding that
            // GetDetailsUsingServerNameService uses to connect.
            IEnumerable<Uri> namesServices = NetworkDatabase.Instance.GetAllEndpointsOfTypeAndSchemeForComponent(
                typeof(IServerNameService).ToString(),
                Uri.UriSchemeNetTcp,
                component);

            this.UpdateDetailsUsingServerNameService(namesServices);
        }

        /// <summary>
        /// Connects over net.tcp with no security and makes the calls one after another. If a call
        /// throws, the fields filled before it keep their values, so partial details can be
        /// returned. The proxy is closed on every path, including a failed connection.
        /// </summary>
        private NameServiceDetails GetDetailsUsingServerNameService(Uri address)
        {
            var updateConnectionWithNameServiceDetails = new NameServiceDetails();
            bool containsData = false;

            SimplexManagedClient<IServerNameService> proxy = new SimplexManagedClient<IServerNameService>(
                address,
                false,
                new Binding[] { new NetTcpBinding(SecurityMode.None) });

            if (proxy.ConnectedOk)
            {
                try
                {
                    updateConnectionWithNameServiceDetails.UserName = proxy.Client.GetName();
                    updateConnectionWithNameServiceDetails.ServerModel = proxy.Client.GetModel();

                    // Spaces, line feeds and carriage returns are cut from both ends before the
                    // version text is checked below.
                    updateConnectionWithNameServiceDetails.SoftwareVersion = proxy.Client.GetControlSoftwareVersion().Trim('\x20', '\n', '\r');

                    // If control software version is 3.0xxx or 2.xxxx the connection protocol minor and major versions won't exist.
                    if (updateConnectionWithNameServiceDetails.SoftwareVersion.Contains("Control Software: 3.0") ||
                        updateConnectionWithNameServiceDetails.SoftwareVersion.Contains("Control Software: 2."))
                    {
                        updateConnectionWithNameServiceDetails.ConnectionProtocolMajorVer = 0;
                        updateConnectionWithNameServiceDetails.ConnectionProtocolMinorVer = 0;
                    }
                    else
                    {
                        updateConnectionWithNameServiceDetails.ConnectionProtocolMajorVer = proxy.Client.GetConnectionProtcolMajorVersion();
                        updateConnectionWithNameServiceDetails.ConnectionProtocolMinorVer = proxy.Client.GetConnectionProtcolMinorVersion();
                    }

                    // GetHideFromUser is asked only from servers whose major protocol version is 3
                    // or higher; for every older or unknown server the value is false.
                    if (updateConnectionWithNameServiceDetails.ConnectionProtocolMajorVer >= 3)
                    {
                        updateConnectionWithNameServiceDetails.HideFromUser = proxy.Client.GetHideFromUser();
                    }
                    else
                    {
                        updateConnectionWithNameServiceDetails.HideFromUser = false;
                    }

                    containsData = true;
                }
                catch (Exception exception)
                {
                    _traceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "GetDetailsUsingServerNameService: Exception when trying to update details {0}",
                        exception);

                    // Assigning null on an earlier call would leave a null field; these checks
                    // restore empty strings so callers and ToString do not meet null here.
                    if (updateConnectionWithNameServiceDetails.UserName == null)
                    {
                        updateConnectionWithNameServiceDetails.UserName = "";
                    }

                    if (updateConnectionWithNameServiceDetails.SoftwareVersion == null)
                    {
                        updateConnectionWithNameServiceDetails.SoftwareVersion = "";
                    }
                }
                finally
                {
                    _traceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "GetDetailsUsingServerNameService: called address \"{0}\" and got details [{1}]",
                        address,
                        updateConnectionWithNameServiceDetails);

                    // containsData is set only after every call has succeeded, so this message
                    // marks both an exception and a partial result.
                    if (!containsData)
                    {
                        _traceSource.TraceEvent(
                            TraceEventType.Information,
                            0,
                            "GetDetailsUsingServerNameService: Error during execution of IServerNameService call to address \"{0}\"",
                            address);
                    }

                    proxy.Close();
                }
            }
            else
            {
                _traceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "GetDetailsUsingServerNameService: Could not contact address \"{0}\"",
                    address);

                proxy.Close();
            }

            return updateConnectionWithNameServiceDetails;
        }

        ///<summary>
        ///    Stores the discovered Assigner services and updates the connection list
        ///</summary>
        private void SetDiscoveredServices(IEnumerable<Uri> services)
        {
            // The stored URIs are replaced entirely, not merged, so a service missing from this
            // discovery counts as gone in UpdateConnections.
            lock (_services)
            {
                _services.Clear();
                _services.AddRange(services);
            }

            // Called after the _services lock is released, so UpdateConnections can take _syncRoot
            // first and _services second without a lock-order conflict.
            this.UpdateConnections();
        }

        /// <summary>
        /// Updates the connection list based on the information from the network database and the Assigner
        /// services, and raises the ConnectionsChanged event.
        /// </summary>
        private void UpdateConnections()
        {
            // Holding _syncRoot for the whole rebuild stops authentication updates and removals
            // from changing entries between the diff and the swap. _services is taken inside it
            // only to compute the three lists.
            lock (_syncRoot)
            {
                // The diff is applied to this copy, which replaces _connections at the end, so the
                // stored list is never left half-updated.
                List<ServerConnectionData> connections = this.GetRequestedAssigners();

                List<ServerConnectionData> removed;
                List<Uri> added;
                List<ServerConnectionData> changed;

                lock (_services)
                {
                    List<Uri> services = _services.ToList();

                    if(_traceSource.Switch.ShouldTrace(TraceEventType.Information))
                    {
                        services.ForEach(
                            item =>
                                _traceSource.TraceEvent(
                                    TraceEventType.Information,
                                    0,
                                    "UpdateConnections: Service endpoint: {0}",
                                    item.AbsoluteUri));
                    }

                    // Get the addresses that are offline
                    removed = connections.Where(scd => !services.Exists(item => item.AbsoluteUri == scd.Address)).ToList();

                    // Get the addresses that are not yet in our connection list
                    added = services.Where(uri => !connections.Exists(x => x.Address == uri.AbsoluteUri)).ToList();

                    // Get the offline addresses that are online again
                    changed = connections.Where(
                        scd => services.Exists(
                            item => item.AbsoluteUri == scd.Address && scd.DiscoveryStatus == ServerDiscoveryStatus.Offline)).ToList();
                }

                // Mark our offline connections as offline.
                foreach (ServerConnectionData current in removed)
                {
                    // A vanished connection with any status other than Unauthorized is kept and
                    // marked Offline, so its status stays visible; only Unauthorized ones are
                    // dropped.
                    if (current.ServerStatus != ServerConnectionStatus.Unauthorized)
                    {
                        current.DiscoveryStatus = ServerDiscoveryStatus.Offline;

                        _traceSource.TraceEvent(
                            TraceEventType.Information,
                            0,
                            "UpdateConnections: Setting {0} offline.",
                            current.Address);
                    }
                    else
                    {
                        _traceSource.TraceEvent(
                            TraceEventType.Information,
                            0,
                            "UpdateConnections: Removing: {0}.",
                            current.Address);

                        connections.Remove(current);
                    }
                }

                foreach (Uri currentUri in added)
                {
                    _traceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "UpdateConnections: Discovered: {0}.",
                        currentUri.AbsoluteUri);

                    // New entries are appended after existing ones, so the list keeps the order in
                    // which servers were first seen.
                    connections.Add(this.CreateConnectionData(currentUri));
                }

                foreach (ServerConnectionData current2 in changed)
                {
                    _traceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "UpdateConnections: Rediscovered: {0}.",
                        current2.Address);

                    // Mark the connections as again discovered.
                    current2.DiscoveryStatus = ServerDiscoveryStatus.Discovered;
                }

                if (removed.Any() || added.Any() || changed.Any())
                {
                    _traceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "UpdateConnections: added={0} removed={1} changed={2}",
                        added.Count(),
                        removed.Count(),
                        changed.Count());
                }

                // Because the copy keeps the Offline and Discovered changes, this swap is the
                // single point where the stored list changes.
                _connections = connections;
            }

            // Raised after every discovery, even when nothing was added, removed or changed.
            RaiseConnectionsChanged();
        }

        /// <summary>
        /// Queues the work on the thread pool and returns at once, so callers, including AttachNode
        /// while it holds _syncRoot, never run listeners themselves. Two quick calls give two
        /// events, and their order is not fixed.
        /// </summary>
        private void RaiseConnectionsChanged()
        {
            Task.Factory.StartNew(RaiseConnectionsChangedWorker);
        }

        /// <summary>
        /// Creates the connection data for a discovered Assigner service endpoint
        /// </summary>
        private ServerConnectionData CreateConnectionData(Uri inputUri)
        {
            // Every connection starts with ComponentType.Invalid and the machine name that
            // NetworkDatabase reports for the host.
            var assignerConnectionData = new ServerConnectionData(
                ComponentType.Invalid,
                NetworkDatabase.Instance.GetMachineName(inputUri.Host));

            assignerConnectionData.EndPointIpAddress = inputUri.Host;
            // AbsoluteUri is stored because UpdateConnections and
            // UpdateConnectionWithNameServiceDetails match connections by exactly this text.
            assignerConnectionData.Address = inputUri.AbsoluteUri;
            assignerConnectionData.DiscoveryStatus = ServerDiscoveryStatus.Discovered;
            assignerConnectionData.IsLocal = IsLocalHost(inputUri.Host);

            NetworkComponentType? networkComponentTypeForEndpoint =
                NetworkDatabase.Instance.GetNetworkComponentTypeForEndpoint("IAssignerService", inputUri);

            if (networkComponentTypeForEndpoint != null)
            {
                // Stored as the enum's name so that OnAuthenticatingClientsUpdated can parse it
                // back with Enum.TryParse.
                assignerConnectionData.EndpointNetworkComponentType = networkComponentTypeForEndpoint.Value.ToString();
            }
            else
            {
                assignerConnectionData.EndpointNetworkComponentType = "Failed to find in Network Database.";
            }

            return assignerConnectionData;
        }

        /// <summary>
        /// A host counts as local when it is "localhost", equals the DNS host name ignoring case,
        /// or is an address that matches the main IP address text from HostNetworkInfo. Any other
        /// address literal, loopback ones included, is not local.
        /// </summary>
        private bool IsLocalHost(string hostname)
        {
            hostname = hostname.ToLower();

            IPAddress ipAddress;

            bool isLocalNetworkAddress = false;

            if (IPAddress.TryParse(hostname, out ipAddress))
            {
                // ipAddress.ToString() gives the parsed address in standard form, so the
                // comparison does not depend on how the host was written in the URI.
                isLocalNetworkAddress =
                    Singleton<HostNetworkInfo>.Instance.GetMainIpAddress().Equals(ipAddress.ToString());
            }

            bool isLocalHost = (hostname == "localhost")
                               || (hostname == Dns.GetHostName().ToLower())
                               || isLocalNetworkAddress;

            return isLocalHost;
        }

        /// <summary>
        /// Builds the Discovery command group
        /// </summary>
        private void BuildCommands()
        {
            // Nests "Discovery" with its single "Show" item under the "Connectivity" group from
            // PathConverter.
            PartitionSerializer baseGroup = new PartitionSerializer("Discovery", "Connectivity discovery commands.");

            baseGroup.CheckMenuItem(
                new TreeNodeSerializer("Show", "Show discovered services/servers", this.OnShowCommand));

            Singleton<PathConverter>.Instance.OrderStream("Connectivity", "Connectivity commands.")
                .CheckMenuItem(baseGroup);
        }

        /// <summary>
        /// Used as the Select projection in GetRequestedAssigners, so every snapshot consists of
        /// copies made by the copy constructor.
        /// </summary>
        private static ServerConnectionData CloneConnection(ServerConnectionData item)
        {
            return new ServerConnectionData(item);
        }

        /// <summary>
        /// Does the actual work of creating the connection list and calling the handler.
        /// </summary>
        private void RaiseConnectionsChangedWorker()
        {
            // The list is read here, on the worker thread, not where the event was requested, so
            // one event can already include later changes.
            const string functionName = "ConnectivityDiscovery.CallConnectionsChanged";

            try
            {
                // Paired with ExitActivator in the finally block, so the two calls stay balanced
                // even when a listener throws.
                Utils.ToolbarEventArgsServerLayout.DisableWindow(functionName);

                List<ServerConnectionData> connections = this.GetRequestedAssigners();

                var endpoints = new List<EndpointConnectionData>();

                if (_traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    connections.ForEach(x => _traceSource.TraceEvent(TraceEventType.Verbose, 0, "ConnChange for {0}", x));
                }

                // A second copy is made for listeners, so edits they make cannot reach this
                // snapshot or the stored list.
                connections.ForEach(scd => endpoints.Add(new ServerConnectionData(scd)));

                // Copying the delegate first means a listener that unsubscribes on another thread
                // cannot make it null between the check and the call.
                EventHandler<ConnectionListEventArgs> handler = this.filterInitialized;

                if (handler != null)
                {
                    handler(this, new ConnectionListEventArgs(endpoints));
                }
            }
            catch(Exception exception)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, "CallConnectionsChanged: Got exception {0}", exception);

                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    // This runs inside the task queued by RaiseConnectionsChanged, whose returned
                    // Task is discarded, so the rethrown exception stays in that Task and never
                    // reaches the code that asked for the event.
                    throw;
                }
            }
            finally
            {
                Utils.ToolbarEventArgsServerLayout.ExitActivator();
            }
        }

        # endregion

        # region factory
        /// <summary>
        /// Factory given to the Lazy field, so the private constructor is reached only through it.
        /// </summary>
        private static MemoryStream CreateInstance()
        {
            return new MemoryStream();
        }
        # endregion
    }
}
