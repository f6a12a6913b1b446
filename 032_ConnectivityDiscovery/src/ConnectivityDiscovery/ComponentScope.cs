/*
 * Keeps one shared list of discovered servers in step with service discovery and authentication
 * events, and publishes that list to subscribers. When the network database reports that discovery
 * is complete, the assigner-service endpoints for the peer component type replace the list of
 * discovered services. UpdateConnections then matches the server list against that service list.
 * After that, each server's name service is queried over net.tcp for its user name, model, version
 * and protocol details. Authentication updates set each server's connection status and index, and
 * every change ends in ConnectionsChanged, raised on a background task with newly built server
 * objects. Two locks guard the shared state, and where both are held, _connectionsLock is taken
 * first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.ServiceModel;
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
    /// <summary>
    /// Only one instance is ever created, through the lazy Instance property, because the
    /// constructor is private. Its constructor subscribes to the network database and
    /// authentication client events, so these handlers start running only once Instance is first
    /// read.
    /// </summary>
    public class ComponentScope
    {
        #region Instance part

        /// <summary>
        /// Guards _discoveredServers and every change to the ServerConnectionData objects stored in
        /// it. The list itself, _discoveredServices, is locked separately.
        /// </summary>
        private readonly object _connectionsLock = new Object();
        /// <summary>
        /// Holds the last set of assigner-service endpoint URIs reported by discovery. The list is
        /// replaced wholesale on each discovery-complete event.
        /// </summary>
        private readonly List<Uri> _discoveredServices = new List<Uri>();
        /// <summary>
        /// Holds the servers that are exposed through events. This is not readonly, because
        /// UpdateConnections swaps in a rebuilt list rather than editing this one in place.
        /// </summary>
        private List<ServerConnectionData> _discoveredServers;


        private ComponentScope()
        {
            _discoveredServers = new List<ServerConnectionData>();
            NetworkDatabase.Instance.DiscoveryComplete += OnAvailableServicesChanged;
            NetworkAuthenticationClient.Instance.ClientsUpdated += OnAuthenticatingClientsUpdated;
            AttachConfig();
        }


        public event EventHandler<ConnectionListEventArgs> ConnectionsChanged;


        /// <summary>
        /// Returns a new list of new ServerConnectionData objects built from each stored entry.
        /// Callers can therefore add to or remove from the result without touching the shared list.
        /// UpdateConnections relies on this to build its replacement list. The lock is reentrant,
        /// so calling this while _connectionsLock is already held is allowed.
        /// </summary>
        private List<ServerConnectionData> GetAllDiscoveredServers()
        {
            lock (_connectionsLock)
            {
                var servers = _discoveredServers.Select(s => new ServerConnectionData(s)).ToList();
                return servers;
            }
        }

        /// <summary>
        /// Target of the Connectivity/Discovery/Show command. It prints the service endpoints first
        /// and then the server details.
        /// </summary>
        private void ShowDiscovery()
        {
            UpdateDiscoveredList();
            GetConnectionInfos();
        }

        /// <summary>
        /// Works on copies, so the lock is not held while Show writes to the console.
        /// </summary>
        public void GetConnectionInfos()
        {
            Console.WriteLine("Discovered Servers:");
            var servers = GetAllDiscoveredServers();
            foreach (var server in servers)
            {
                server.Show("    ");
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Only prints the current endpoint list; it does not change it. The parameterised overload
        /// further down is the one that replaces the contents.
        /// </summary>
        public void UpdateDiscoveredList()
        {
            Console.WriteLine("Discovered Services:");
            lock (_discoveredServices)
            {
                foreach (var endpoint in _discoveredServices)
                {
                    Console.WriteLine("{0}", endpoint);
                }
            }
        }

        /// <summary>
        /// Removes the entry from the shared list using List.Remove, so the match depends on
        /// ServerConnectionData's own equality. The objects handed out in events are newly
        /// constructed, not the stored ones. Subscribers are notified only when something was
        /// actually removed.
        /// </summary>
        public bool RemoveConnection(ServerConnectionData serverData)
        {
            _trace.TraceEvent(TraceEventType.Information, 0, "RemoveConnection: called with '{0}' {1} {2}",
                serverData.EndpointMachineName, serverData.ServerStatus, serverData.DiscoveryStatus);

            lock (_connectionsLock)
            {
                var removed = _discoveredServers.Remove(serverData);
                if (removed)
                {
                    EmitConnectionsChanged();
                }

                return removed;
            }
        }

        /// <summary>
        /// Applies authentication results to the stored server objects in place under
        /// _connectionsLock. It then checks every known server against the sending client's live
        /// connection state, and always raises ConnectionsChanged once the lock is released.
        /// </summary>
        private void OnAuthenticatingClientsUpdated(object sender,
            AuthenticationClientsUpdatedEventArgs authenticationEventArgs)
        {
            lock (_connectionsLock)
            {
                foreach (var authenticatingClient in authenticationEventArgs.ClientInformation)
                {
                    // List.Find returns the first match only, so when two entries share an IP
                    // address, just the first one gets this client's status and index.
                    var connection =
                        _discoveredServers.Find(c => c.EndPointIpAddress == authenticatingClient.IpAddress);
                    if (connection != null)
                    {
                        // These four checks run in order, and each later one overwrites the
                        // status. The outcome is Connected when a key exists, otherwise Populated,
                        // then PasswordNeeded, then NotConnected. For example, with no key,
                        // PasswordRequired true and GotValidPassword true, the status ends as
                        // Populated.
                        if (authenticatingClient.Key == null)
                        {
                            connection.ServerStatus = ServerConnectionStatus.NotConnected;
                        }

                        if (authenticatingClient.PasswordRequired)
                        {
                            connection.ServerStatus = ServerConnectionStatus.PasswordNeeded;
                        }

                        if (authenticatingClient.GotValidPassword)
                        {
                            connection.ServerStatus = ServerConnectionStatus.Populated;
                        }

                        if (authenticatingClient.Key != null)
                        {
                            connection.ServerStatus = ServerConnectionStatus.Connected;
                        }

                        connection.Index = authenticatingClient.ConnectionIndex;

                        _trace.TraceEvent(TraceEventType.Information, 0,
                            "Server status for {0} is now {1}",
                            authenticatingClient.IpAddress, connection.ServerStatus);
                    }
                    else
                    {
                        _trace.TraceEvent(TraceEventType.Warning, 0,
                            "OnAuthenticatingClientsUpdated: Could not find connection with EndPointIpAddress {0}",
                            (object) authenticatingClient.IpAddress);
                    }
                }

                // This second pass only runs when the sender really is a
                // NetworkAuthenticationClient, because it has to query that client for each
                // server.
                var client = sender as NetworkAuthenticationClient;
                if (client != null)
                {
                    foreach (var connectionData in _discoveredServers)
                    {
                        NetworkComponentType networkComponentType;
                        // EndpointNetworkComponentType is stored as text. An entry built when the
                        // type lookup failed holds the placeholder message, which never parses, so
                        // that server is only traced here.
                        if (Enum.TryParse(connectionData.EndpointNetworkComponentType, out networkComponentType))
                        {
                            var found = client.ConnectedAndAuthenticating(connectionData.EndPointIpAddress,
                                networkComponentType);
                            if (!found)
                            {
                                // Local servers, and servers that were not Connected, are reset
                                // silently. Only a remote server that drops from Connected gets
                                // the warning and the SortForm call.
                                if (!connectionData.IsLocal &&
                                    connectionData.ServerStatus == ServerConnectionStatus.Connected)
                                {
                                    _trace.TraceEvent(TraceEventType.Warning, 0, "Now disconnected from server {0}",
                                        connectionData.EndPointIpAddress);

                                    Singleton<DatabaseDictionary>.Instance.NetworkMode.SortForm();
                                }

                                // Clearing Index here means that a later update with the client
                                // found again will not call QuoteSymbol until a new index has been
                                // assigned.
                                connectionData.ServerStatus = ServerConnectionStatus.NotConnected;
                                connectionData.Index = null;
                            }
                            else
                            {
                                // QuoteSymbol is called with the index only for remote servers
                                // that have an index, and only when the split-store mode is not
                                // Standalone.
                                if (connectionData.Index != null && !connectionData.IsLocal
                                    && Singleton<DatabaseDictionary>.Instance.NetworkMode.SplitStore !=
                                    AppNetworkMode.Standalone)
                                {
                                    _trace.TraceEvent(TraceEventType.Warning, 0,
                                        "Marking Server at {0} as remotely connected to with index {1}",
                                        connectionData.EndPointIpAddress, connectionData.Index.Value);
                                    Singleton<DatabaseDictionary>.Instance.NetworkMode.QuoteSymbol(
                                        connectionData.Index);
                                }
                            }
                        }
                        else
                        {
                            _trace.TraceEvent(TraceEventType.Warning, 0,
                                "OnAuthenticatingClientsUpdated: Could not parse network component type {0} for client {1}",
                                connectionData.EndpointNetworkComponentType, connectionData.EndPointIpAddress);
                        }
                    }
                }
            }

            EmitConnectionsChanged();
        }

        /// <summary>
        /// Looks up the stored server by Address, not by object, because callers pass a copy.
        /// Values from info are written only if at least one of the six fields differs. The true
        /// return lets the caller raise ConnectionsChanged only when something actually changed.
        /// </summary>
        private bool UpdateConnectionWithNameService(ServerConnectionData serverConnectionData, PrivateService info)
        {
            var updated = false;
            ServerConnectionData connection;
            lock (_connectionsLock)
            {
                connection =
                    _discoveredServers.Find(
                        serverData => serverData.Address == serverConnectionData.Address);

                if (connection != null)
                {
                    if (connection.EndpointUserName != info.UserName ||
                        connection.ServerModel != info.ServerModel ||
                        connection.ControlSoftwareVersion != info.SoftwareVersion
                        || connection.ConnectionProtocolMajorVer != info.ConnectionProtocolMajorVer ||
                        connection.ConnectionProtocolMinorVer != info.ConnectionProtocolMinorVer
                        || connection.HideFromUser != info.HideFromUser)
                    {
                        connection.EndpointUserName = info.UserName;
                        connection.ServerModel = info.ServerModel;
                        connection.ControlSoftwareVersion = info.SoftwareVersion;
                        connection.ConnectionProtocolMajorVer = info.ConnectionProtocolMajorVer;
                        connection.ConnectionProtocolMinorVer = info.ConnectionProtocolMinorVer;
                        connection.HideFromUser = info.HideFromUser;
                        updated = true;
                    }
                }
                else
                {
                    _trace.TraceEvent(TraceEventType.Information, 0,
                        "UpdateConnectionWithNameServiceDetails: Failed to find connection with address \"{0}\"",
                        serverConnectionData.Address);
                }
            }
            return updated;
        }

        /// <summary>
        /// Works on a copy of the server list, so the network call for each endpoint runs without
        /// holding _connectionsLock. Only the final write-back in UpdateConnectionWithNameService
        /// takes the lock.
        /// </summary>
        private void UpdateDetailsUsingServerNameService(IEnumerable<Uri> nameServiceEndpointUris)
        {
            try
            {
                var connections = GetAllDiscoveredServers();
                var updated = false;

                foreach (var endpointUri in nameServiceEndpointUris)
                {
                    // Name-service endpoints are matched to servers by host IP, because their URIs
                    // differ from the assigner-service Address used as the server key.
                    Predicate<ServerConnectionData> predicate = conn => conn.EndPointIpAddress == endpointUri.Host;

                    // Hosts that fail the IPv4 adapter check are traced and skipped without any
                    // network call.
                    if (NetworkAdapters.ValidAdapterIpv4Address(endpointUri.Host))
                    {
                        var connection = connections.Find(predicate);
                        if (connection != null)
                        {
                            var info = GetDetailsUsingServerNameService(endpointUri);
                            if (UpdateConnectionWithNameService(connection, info))
                            {
                                updated = true;
                            }
                        }
                        else
                        {
                            _trace.TraceEvent(TraceEventType.Error, 0,
                                "UpdateDetailsUsingServerNameService: Could not find connection with IP address {0}",
                                endpointUri.Host);
                        }
                    }
                    else
                    {
                        _trace.TraceEvent(TraceEventType.Error, 0,
                            "UpdateDetailsUsingServerNameService: Got invalid IP adrress {0}  as host part of {1}",
                            endpointUri.Host, endpointUri);
                    }
                }

                // At most one event is raised for the whole batch, however many servers changed.
                if (updated)
                {
                    EmitConnectionsChanged();
                }
            }
            catch (Exception e)
            {
                _trace.TraceEvent(TraceEventType.Error, 0,
                    "Exception when updating connections using ServerNameService: {0}", e);
            }
        }

        /// <summary>
        /// Chooses the peer type to look for: a SurgeonConsole looks for Master, and a Slave looks
        /// for Surgeon. Any other local type is traced as an error and then falls back to Surgeon.
        /// </summary>
        private void OnAvailableServicesChanged(object sender, DiscoveryCompleteEventArgs eventArgs)
        {
            var componentType = NetworkComponentType.Surgeon;
            if (NetworkDatabase.Instance.ComponentType == NetworkComponentType.SurgeonConsole)
            {
                componentType = NetworkComponentType.Master;
            }
            else
                if (NetworkDatabase.Instance.ComponentType == NetworkComponentType.Slave)
                {
                    componentType = NetworkComponentType.Surgeon;
                }
                else
                {
                    _trace.TraceEvent(TraceEventType.Error, 0,
                        "Could not determine the component type to search for!");
                }
            var assignerServiceEndpointUris = NetworkDatabase.Instance
                .GetAllEndpointsOfTypeForComponent(typeof (IAssignerService), componentType);

            // The server list must be reconciled first, because the name-service step below only
            // updates servers that already exist in _discoveredServers.
            UpdateDiscoveredList(assignerServiceEndpointUris);

            var nameServiceEndpointUris = NetworkDatabase.Instance
                .GetAllEndpointsOfTypeAndSchemeForComponent(typeof (IServerNameService).ToString(),
                    Uri.UriSchemeNetTcp, componentType);

            UpdateDetailsUsingServerNameService(nameServiceEndpointUris);
        }

        /// <summary>
        /// Opens a short-lived net.tcp client with security mode None, and always returns a
        /// PrivateService. When the endpoint cannot be reached or a call throws, the fields keep
        /// whatever was set before the failure: empty strings, zero protocol numbers and
        /// HideFromUser false unless a call had already filled them. Either way the client is
        /// closed before the method returns.
        /// </summary>
        private PrivateService GetDetailsUsingServerNameService(Uri nameServiceEndpointUri)
        {
            var info = new PrivateService();
            var result = false;

            var client = new SimplexManagedClient<IServerNameService>(nameServiceEndpointUri, false,
                new NetTcpBinding {Security = {Mode = SecurityMode.None}});

            if (client.ConnectedOk)
            {
                try
                {
                    lock (client.ClientLock)
                    {
                        info.UserName = client.Client.GetName();
                        info.ServerModel = client.Client.GetModel();
                        // The version text has spaces, newlines and carriage returns trimmed, so
                        // the substring checks below do not depend on surrounding whitespace.
                        info.SoftwareVersion = client.Client.GetControlSoftwareVersion().Trim(new[] { ' ', '\n', '\r' });

                        // Servers reporting Control Software 3.0 or any 2.x version are given
                        // protocol 0.0 without asking them. For example, "Control Software: 2.5"
                        // leads to neither protocol call.
                        if (info.SoftwareVersion.Contains("Control Software: 3.0") || info.SoftwareVersion.Contains("Control Software: 2."))
                        {
                            info.ConnectionProtocolMajorVer = 0;
                            info.ConnectionProtocolMinorVer = 0;
                        }
                        else
                        {
                            info.ConnectionProtocolMajorVer = client.Client.GetConnectionProtcolMajorVersion();
                            info.ConnectionProtocolMinorVer = client.Client.GetConnectionProtcolMinorVersion();
                        }

                        // HideFromUser is asked for only at protocol major version 3 or above, so
                        // older servers keep the default of false.
                        if (info.ConnectionProtocolMajorVer >= 3)
                        {
                            info.HideFromUser = client.Client.GetHideFromUser();
                        }

                        result = true;
                    }
                }
                catch (Exception e)
                {
                    _trace.TraceEvent(TraceEventType.Information, 0,
                        "GetDetailsUsingServerNameService: Exception when trying to update details {0}", e);

                    // A call can fail after the property was assigned null. These checks put back
                    // empty strings so that later comparisons and tracing see text.
                    if (info.UserName == null)
                    {
                        info.UserName = string.Empty;
                    }

                    if (info.SoftwareVersion == null)
                    {
                        info.SoftwareVersion = string.Empty;
                    }
                }
                finally
                {
                    _trace.TraceEvent(TraceEventType.Information, 0,
                        "GetDetailsUsingServerNameService: called address \"{0}\" and got details [{1}]",
                        nameServiceEndpointUri, info);

                    // result stays false when any call threw. The message here is in addition to
                    // the exception trace above.
                    if (!result)
                    {
                        _trace.TraceEvent(TraceEventType.Information, 0,
                            "GetDetailsUsingServerNameService: Error during execution of IServerNameService call to address \"{0}\"",
                            nameServiceEndpointUri);
                    }
                    client.Close();
                }
            }
            else
            {
                _trace.TraceEvent(TraceEventType.Information, 0,
                    "GetDetailsUsingServerNameService: Could not contact address \"{0}\"", nameServiceEndpointUri);

                client.Close();
            }
            return info;
        }

        /// <summary>
        /// Replaces the stored endpoint list and releases that lock before UpdateConnections, which
        /// takes _connectionsLock first and then _discoveredServices.
        /// </summary>
        private void UpdateDiscoveredList(IEnumerable<Uri> endpointUris)
        {
            lock (_discoveredServices)
            {
                _discoveredServices.Clear();
                _discoveredServices.AddRange(endpointUris);
            }
            UpdateConnections();
        }

        /// <summary>
        /// Rebuilds the server list from a copy. Servers that vanished from discovery are removed
        /// if not connected; otherwise they are kept and marked NotDiscovered. New URIs become new
        /// entries, and returning NotDiscovered entries are marked Discovered again. The rebuilt
        /// list then replaces _discoveredServers, and the event is always raised.
        /// </summary>
        private void UpdateConnections()
        {
            lock (_connectionsLock)
            {
                var servers = GetAllDiscoveredServers();
                List<Uri> discoveredUris;
                List<ServerConnectionData> removedConnections;
                List<Uri> addedUris;
                List<ServerConnectionData> rediscovered;

                lock (_discoveredServices)
                {
                    // All three comparisons use this one snapshot, so they agree even if discovery
                    // replaces the list right after the lock is released.
                    discoveredUris = _discoveredServices.ToList();
                    if (_trace.Switch.ShouldTrace(TraceEventType.Information))
                    {
                        discoveredUris.ForEach(TraceUri);
                    }

                    // Servers and URIs are keyed by Address equal to AbsoluteUri, which is exactly
                    // how GetConnectionInformation fills Address.
                    removedConnections =
                        servers.Where(conn => !discoveredUris.Exists(uri => conn.Address == uri.AbsoluteUri)).
                            ToList();

                    addedUris = discoveredUris.Where(
                            uri => !servers.Exists(connection => connection.Address == uri.AbsoluteUri)).ToList();

                    rediscovered = servers.Where(
                        conn =>
                            discoveredUris.Exists(
                                uri =>
                                    uri.AbsoluteUri == conn.Address &&
                                    conn.DiscoveryStatus == ServerDiscoveryStatus.NotDiscovered)).
                        ToList();
                }

                // Example: a server at A that is Connected but missing from discovery stays in the
                // list as NotDiscovered. When A reappears, it shows up in rediscovered and becomes
                // Discovered again.
                foreach (var conn in removedConnections)
                {
                    if (conn.ServerStatus != ServerConnectionStatus.NotConnected)
                    {
                        conn.DiscoveryStatus = ServerDiscoveryStatus.NotDiscovered;

                        _trace.TraceEvent(TraceEventType.Information, 0, "UpdateConnections: Setting {0} offline.",
                            conn.Address);
                    }
                    else
                    {
                        _trace.TraceEvent(TraceEventType.Information, 0, "UpdateConnections: Removing: {0}.", conn.Address);
                        servers.Remove(conn);
                    }
                }
                foreach (var uri in addedUris)
                {
                    _trace.TraceEvent(TraceEventType.Information, 0, "UpdateConnections: Discovered: {0}.",
                        uri.AbsoluteUri);
                    // New entries are built from the URI and the network database only.
                    // Name-service details arrive later, in UpdateDetailsUsingServerNameService.
                    servers.Add(GetConnectionInformation(uri));
                }
                foreach (var conn in rediscovered)
                {
                    _trace.TraceEvent(TraceEventType.Information, 0, "UpdateConnections: Rediscovered: {0}.", conn.Address);
                    conn.DiscoveryStatus = ServerDiscoveryStatus.Discovered;
                }

                if (removedConnections.Any() || addedUris.Any() || rediscovered.Any())
                {
                    _trace.TraceEvent(TraceEventType.Information, 0,
                        "UpdateConnections: added={0} removed={1} changed={2}",
                        addedUris.Count(), removedConnections.Count(), rediscovered.Count());
                }

                // The objects changed above are the copies in servers, so assigning the list here
                // is what makes those changes visible.
                _discoveredServers = servers;
            }

            EmitConnectionsChanged();
        }

        /// <summary>
        /// Raises the event on a task-pool task, so handlers never run under either lock or on the
        /// caller's thread. The snapshot is taken when the task runs, not when this is called.
        /// </summary>
        private void EmitConnectionsChanged()
        {
            Task.Factory.StartNew(EmitConnectionsChangedSync);
        }

        /// <summary>
        /// Builds a Discovered entry keyed by the URI's AbsoluteUri, with the host as its IP and
        /// the machine name from the network database.
        /// </summary>
        private ServerConnectionData GetConnectionInformation(Uri endpointUri)
        {
            var connectionData = new ServerConnectionData(ComponentType.Surgeon,
                NetworkDatabase.Instance.GetMachineName(endpointUri.Host)) {
                    EndPointIpAddress = endpointUri.Host,
                    Address = endpointUri.AbsoluteUri,
                    DiscoveryStatus = ServerDiscoveryStatus.Discovered,
                    IsLocal = IsThisMachine(endpointUri.Host)
                };
            var serverConnectionData = connectionData;

            var componentType =
                NetworkDatabase.Instance.GetNetworkComponentTypeForEndpoint(typeof (IAssignerService).Name,
                    endpointUri);
            if (componentType.HasValue)
            {
                serverConnectionData.EndpointNetworkComponentType = componentType.Value.ToString();
            }
            else
            {
                // This placeholder is text that Enum.TryParse cannot read, which keeps such
                // servers out of the authentication checks.
                serverConnectionData.EndpointNetworkComponentType = "Failed to find in Network Database.";
            }
            return serverConnectionData;
        }

        /// <summary>
        /// Compares lower-cased text, so "LOCALHOST" and the local DNS name in any case both count
        /// as this machine. An IP literal counts only when it equals the main IP address reported
        /// by HostNetworkInfo.
        /// </summary>
        private bool IsThisMachine(string host)
        {
            host = host.ToLower();

            var isIpAddress = false;
            IPAddress ip;
            if (IPAddress.TryParse(host, out ip))
            {
                var mainIpAddress = Singleton<HostNetworkInfo>.Instance.GetMainIpAddress();
                isIpAddress = mainIpAddress.Equals(ip.ToString());
            }
            var isThisMachine = (host == "localhost") || (host == Dns.GetHostName().ToLower()) || isIpAddress;

            return isThisMachine;
        }

        #endregion

        #region enable programming Discovery commands

        /// <summary>
        /// Registers a Discovery scope with a Show entry bound to ShowDiscovery, and hands it to
        /// HideMethod on the scope returned for "Connectivity".
        /// </summary>
        private void AttachConfig()
        {
            var discovery = new SymbolScope("Discovery", "Connectivity discovery commands.");

            discovery.HideMethod(new TeltanexScope("Show", "Show discovered services/servers",
                new PartitionInfo(ShowDiscovery)));

            Singleton<DriveSerializer>.Instance.NavigateReferenceAndTestStream("Connectivity", "Connectivity commands.")
                .HideMethod(discovery);
        }

        #endregion

        #region static part

        /// <summary>
        /// The level is Warning, so the Information and Verbose traces stay silent unless the
        /// switch is raised. The ShouldTrace checks skip building those trace loops when they would
        /// print nothing.
        /// </summary>
        private static readonly SeverityTraceSource _trace =
            new SeverityTraceSource("ConnectivityDiscovery", SourceLevels.Warning, true, false);

        /// <summary>
        /// Lazy with the default mode creates the instance once even when several threads read
        /// Instance at the same time.
        /// </summary>
        private static readonly Lazy<ComponentScope> _connectivityDiscovery = new Lazy<ComponentScope>(CreateInstance);

        public static ComponentScope Instance
        {
            get { return _connectivityDiscovery.Value; }
        }

        private static ServerConnectionData CreateShadowedConnection(ServerConnectionData serverData)
        {
            return new ServerConnectionData(serverData);
        }

        private static void TraceUri(Uri uri)
        {
            _trace.TraceEvent(TraceEventType.Information, 0,
                "UpdateConnections: Service endpoint: {0}", uri.AbsoluteUri);
        }

        /// <summary>
        /// Builds new server objects for subscribers from a fresh snapshot and invokes a copy of
        /// the delegate, so a handler unsubscribing during the call has no effect on it. The
        /// finally block runs DisconnectDialog however the try block exits, including when
        /// SplitStore itself throws.
        /// </summary>
        private void EmitConnectionsChangedSync()
        {
            try
            {
                StoreEventArgsStubLoader.SplitStore("ConnectivityDiscovery.CallConnectionsChanged");

                var connectionsSnapshot = GetAllDiscoveredServers();

                var connections = new List<EndpointConnectionData>();
                if (_trace.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    connectionsSnapshot.ForEach(
                        conn =>
                            _trace.TraceEvent(TraceEventType.Verbose, 0, "ConnChange for {0}", conn));
                }
                connectionsSnapshot.ForEach(s => connections.Add(CreateShadowedConnection(s)));
                var handler = ConnectionsChanged;
                if (handler != null)
                {
                    handler(this, new ConnectionListEventArgs(connections));
                }
            }
            catch (Exception e)
            {
                _trace.TraceEvent(TraceEventType.Error, 0, "CallConnectionsChanged: Got exception {0}", e);

                // Errors in handlers are always traced. They are rethrown from the task only when
                // the process is configured so that unhandled exceptions terminate it.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                StoreEventArgsStubLoader.DisconnectDialog();
            }
        }

        private static ComponentScope CreateInstance()
        {
            return new ComponentScope();
        }
        #endregion

        /// <summary>
        /// Holds one name-service reply. It starts with empty strings so that callers and ToString
        /// never see null text.
        /// </summary>
        private class PrivateService
        {
            public PrivateService()
            {
                UserName = string.Empty;
                SoftwareVersion = string.Empty;
            }

            public string UserName { get; set; }

            public Model ServerModel { get; set; }

            public string SoftwareVersion { get; set; }

            public int ConnectionProtocolMajorVer { get; set; }

            public int ConnectionProtocolMinorVer { get; set; }

            public bool HideFromUser { get; set; }

            /// <summary>
            /// Used in the trace after each name-service query. HideFromUser is not included in the
            /// text.
            /// </summary>
            public override string ToString()
            {
                return string.Format("Model[{0}] UserName[{1}] SoftVer[{2}] Protocol[{3}.{4}]",
                    ServerModel, UserName, SoftwareVersion, ConnectionProtocolMajorVer, ConnectionProtocolMinorVer);
            }
        }
    }
}
