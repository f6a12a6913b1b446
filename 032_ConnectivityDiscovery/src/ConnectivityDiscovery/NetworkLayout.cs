/*
 * Keeps a single, shared list of servers found by WCF discovery, and raises a change event
 * whenever that list is rebuilt or edited. Two discovery sites run side by side. Completions of
 * the IAssignerService search go to ExtractPartition, which reconciles the raw endpoint list and
 * then calls SearchPath to add, mark or drop connections. Completions of the IServerNameService
 * search go to NavigateActivator, which queries each matching host over net.tcp for name, model
 * and version and merges them in through ChangeNetwork. ServerListLock guards the connection list
 * and _localServers locks itself; where both are held, ServerListLock is taken first.
 */
namespace PRIRORA.ConnectivityDiscoveryLib
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Discovery;
    using System.Threading;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.AssignerService;
    using PRIRORA.CmdInterp;
    /// <summary>
    /// Only one instance exists, created lazily on the first read of UnregisterProcess; that first
    /// read also starts discovery and registers the console commands.
    /// </summary>
    public class NetworkLayout
    {
        // Identifier appended to the names of the discovered services.
        public const  string                  childHandler  = "Connectivity Discovery";

        /// <summary>
        /// Information and Verbose messages are written on many paths; the ShouldTrace checks
        /// further down skip whole per-item loops when those levels are off.
        /// </summary>
        private static readonly SeverityTraceSource TraceLog  =
            new SeverityTraceSource("ConnectivityDiscovery", SourceLevels.Warning, true, false);
        /// <summary>
        /// Lazy with the default mode runs the constructor at most once, even if several threads
        /// read UnregisterProcess at the same time.
        /// </summary>
        private static readonly Lazy<NetworkLayout> Instance    = new Lazy<NetworkLayout>(() =>
                                                                       new NetworkLayout());
        /// <summary>
        /// Replaced as a whole by the private setter of ToggleConnection, and edited in place by
        /// FreeNode, FormatIcon and ChangeNetwork, always under ServerListLock.
        /// </summary>
        private List<ServerConnectionData> _connected;

        // Service endpoints found by discovery.

        private readonly List<EndpointDiscoveryMetadata> _localServers  = new List<EndpointDiscoveryMetadata>();

        // This object is used to lock access to the server list.

        private readonly object ServerListLock = new object();

        // Discovery services to look for, and handle their callbacks.

        private readonly EmulatorSite<IAssignerService> _assignerNameService;
        /// <summary>
        /// Unlike its name, this site searches for IServerNameService; its completions feed
        /// NavigateActivator.
        /// </summary>
        private readonly EmulatorSite<IServerNameService> _assignerService;

        /// <summary>
        /// Used only by ResolveConfig, to decide whether a host given as an IPv4 literal belongs to
        /// this machine.
        /// </summary>
        private readonly IPAddress[] _assignerServiceIpAddresses;

        /// <summary>
        /// Read and written only through the lock-free accessors of firstOptions, and read into a
        /// local before it is invoked.
        /// </summary>
        private EventHandler<ConnectionListEventArgs> _connectionsChanged;

        /// <summary>
        /// Private so that callers must go through UnregisterProcess.
        /// </summary>
        private NetworkLayout()
        {
            _assignerNameService = new EmulatorSite<IAssignerService>();
            _assignerService = new EmulatorSite<IServerNameService>();

            // Handlers are attached and the connection list created before CleanTeltanex starts
            // the searches, so any completion raised from then on finds both ready.
            _assignerNameService.containerInstance += ExtractPartition;
            _assignerService.containerInstance += NavigateActivator;

            _connected = new List<ServerConnectionData>();
            _assignerServiceIpAddresses = TeltanexQueue.CleanReference("", AddressFamily.InterNetwork);

            this.CleanTeltanex(childHandler);

            // Add the known command to start and stop the connectivity discovery
            this.Exit();
        }

        /// <summary>
        /// Gets the singleton instance of this class
        /// </summary>
        public static NetworkLayout UnregisterProcess
        {
            // The first access runs the constructor, which starts discovery as a side effect.
            get { return NetworkLayout.Instance.Value; }
        }

        /// <summary>
        /// Adds the Connectivity command menu with commands to stop and
        /// start the discovery threads.
        /// </summary>
        private void Exit()
        {
            // The menu is registered with the ControlToken singleton first, and its two commands
            // are then added to the same object.
            var pan = new AddinType("Connectivity", "Connectivity commands.");

            // The menu is registered before its STOp and STArt commands are attached to it.
            Singleton<ControlToken>.Instance.ToggleStream(pan);

            pan.ToggleConnection(
                new Symbol(
                    "STOp",
                    "Stop discovery threads.",
                    DisconnectBookmark));

            pan.ToggleConnection(
                new Symbol(
                    "STArt",
                    "Start discovery threads.",
                    IncreasePane));
        }


        /// <summary>
        /// Event raised when connection information changes.
        /// </summary>
        public event EventHandler<ConnectionListEventArgs> firstOptions
        {
            // Compare-and-swap loop: it combines the handler into the value it last read and
            // retries if another thread changed the field in between, so two concurrent
            // subscriptions can't overwrite each other.
            add
            {
                var previousValue = _connectionsChanged;
                EventHandler<ConnectionListEventArgs> currentValue;
                do
                {
                    currentValue = previousValue;
                    var combinedValue = (EventHandler<ConnectionListEventArgs>)
                                        Delegate.Combine(currentValue, value);
                    previousValue = Interlocked.CompareExchange(
                        ref _connectionsChanged, combinedValue, currentValue);
                } while (previousValue != currentValue);
            }
            // Same retry loop as add, but with Delegate.Remove; removing a handler that was never
            // added leaves the delegate unchanged.
            remove
            {
                var previousValue = _connectionsChanged;
                EventHandler<ConnectionListEventArgs> currentValue;
                do
                {
                    currentValue = previousValue;
                    var combinedValue = (EventHandler<ConnectionListEventArgs>)
                                        Delegate.Remove(currentValue, value);
                    previousValue = Interlocked.CompareExchange(
                        ref _connectionsChanged, combinedValue, currentValue);
                } while (previousValue != currentValue);
            }
        }

        /// <summary>
        /// Gets the list of discovered server connections.
        /// </summary>
        public List<ServerConnectionData> ToggleConnection
        {
            get
            {
                lock (ServerListLock)
                {
                    // Builds a new list of new ServerConnectionData objects from the stored
                    // entries. Changes made to the result do not reach _connected; they have to be
                    // written back through FormatIcon, FreeNode or the setter.
                    return _connected.Select(a => new ServerConnectionData(a)).ToList();
                }
            }

            // Replaces the stored list with the given one and then always raises the change event,
            // even when the contents are the same as before.
            private set
            {
                lock (ServerListLock)
                {
                    _connected = value;
                    ShowDockingPane(_connected);
                }
            }
        }

        /// <summary>
        /// Gets the list of discovered service endpoints.
        /// </summary>
        private IList<EndpointDiscoveryMetadata> UncheckAddin
        {
            // The lock covers only the read of the field, and the live list itself is returned.
            // Callers that enumerate it must lock on it, as OrderTreeNode does.
            get
            {
                lock (_localServers)
                {
                    return _localServers;
                }
            }
        }

        /// <summary>
        /// Starts the discovery threads if they are not already running
        /// </summary>
        public static void IncreasePane()
        {
            // Errors are logged and not rethrown, so a failing restart does not escape to whatever
            // invoked the STArt command.
            try
            {
                // Starts the searches again on the singleton with the same identifier the
                // constructor used.
                UnregisterProcess.CleanTeltanex(childHandler);
            }
            catch (Exception e)
            {
                TraceLog.TraceEvent(TraceEventType.Error, 0, e.ToString());
            }
        }

        /// <summary>
        /// Stops the discovery threads if they are running
        /// </summary>
        public static void DisconnectBookmark()
        {
            try
            {
                // Errors are logged and swallowed in the same way as in IncreasePane.
                UnregisterProcess.CleanReference();
            }
            catch (Exception e)
            {
                TraceLog.TraceEvent(TraceEventType.Error, 0, e.ToString());
            }
        }

        /// <summary>
        /// Print a list of all server connections in console.
        /// </summary>
        public void ExtractToolbar()
        {
            Console.WriteLine("Discovered Servers:");

            // Takes a snapshot first, so no lock is held while the lines are written to the
            // console.
            var serverConnectionDatas = ToggleConnection;
            var x = 0;

            foreach (var connection in serverConnectionDatas)
            {
                // The printed index is the position in this snapshot, which is the same position
                // DisableBookmark expects, as long as the list has not changed in between.
                Console.WriteLine(
                    "{0}: name={1} islocal={2} Id={3} Addr={4} Status={5}-{6} Cmd={7} Msg={8} ver={9} model={10}",
                    x++,
                    connection.EndpointUserName,
                    connection.IsLocal,
                    connection.InstanceId,
                    connection.Address,
                    connection.ServerStatus,
                    connection.DiscoveryStatus,
                    connection.ServerCommand,
                    connection.StatusMessage,
                    connection.ControlSoftwareVersion,
                    connection.ServerModel);
            }
        }

        /// <summary>
        /// Print a list of all services in the console.
        /// </summary>
        public void OrderTreeNode()
        {
            Console.WriteLine("Discovered Services:");

            // Locks the live endpoint list itself, so this loop can't run while ExtractPartition
            // is changing it.
            lock (UncheckAddin)
            {
                foreach (var endpoint in UncheckAddin)
                {
                    Console.WriteLine("{0} {1}", endpoint.Address.Uri, endpoint.Version);
                }
            }
        }

        /// <summary>
        /// Returns connection if found
        /// </summary>
        /// <param name="index">index of requested connection</param>
        /// <returns>null if no connection at that index</returns>
        public ServerConnectionData DisableBookmark(int index)
        {
            // Returns null for a negative or out-of-range index. A valid index yields a fresh
            // object from the getter, not the stored entry.
            return ToggleConnection.ElementAtOrDefault(index);
        }

        /// <summary>
        /// Removes the given connection if it exists.
        /// </summary>
        /// <param name="connection">The connection to remove.</param>
        /// <returns>true if successful</returns>
        public bool FreeNode(ServerConnectionData connection)
        {
            // The argument is read here, so a null connection throws before any lock is taken.
            TraceLog.TraceEvent(TraceEventType.Information, 0,
                "RemoveConnection: called with '{0}' {1} {2}",
                connection.EndpointMachineName,
                connection.ServerStatus,
                connection.DiscoveryStatus);
            var removed = false;

            lock (ServerListLock)
            {
                // Matching is left to List.Remove and so to the Equals of ServerConnectionData.
                // The event is raised only when an entry was actually removed.
                removed = _connected.Remove(connection);
                if (removed)
                {
                    ShowDockingPane(_connected);
                }
            }

            return removed;
        }

        /// <summary>
        /// Update the given connection if it still exists
        /// </summary>
        /// <param name="connection">connection to update</param>
        /// <returns>true if connection updated</returns>
        public bool FormatIcon(ServerConnectionData connection)
        {
            lock (ServerListLock)
            {
                // Matches the stored entry by its Address string, so a copy obtained from
                // ToggleConnection is enough to find it.
                var current = _connected.Find(conn => conn.Address == connection.Address);

                if (current != null)
                {
                    // Only these five fields are copied. Name, model, version, discovery status
                    // and IsLocal keep their stored values.
                    current.EndpointType = connection.EndpointType;
                    current.InstanceId = connection.InstanceId;
                    current.ServerCommand = connection.ServerCommand;
                    current.ServerStatus = connection.ServerStatus;
                    current.StatusMessage = connection.StatusMessage;
                    // The event is raised while ServerListLock is still held, so handlers run
                    // inside the lock.
                    ShowDockingPane(_connected);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Initiates discovery of live services and server names, sends result by updating list
        /// </summary>
        public void CleanTeltanex(string myId)
        {
            // Each site gets its own label made from the given identifier. IncreasePane passes
            // childHandler, giving for example "AssignerService Connectivity Discovery".
            _assignerNameService.ResolveConfig("AssignerService " + myId);
            _assignerService.ResolveConfig("NameService " + myId);
        }

        /// <summary>
        /// Stop connectivity discovery threads
        /// </summary>
        public void CleanReference()
        {
            // Stops both sites; the stored connection and endpoint lists are not cleared.
            _assignerNameService.ShowStub();
            _assignerService.ShowStub();
        }

        /// <summary>
        /// Updates the names and models of local server connections if they match.
        /// called when StartFind is completed for NameService endpoints.
        /// </summary>
        private void NavigateActivator(object sender, FindCompletedEventArgs e)
        {
            try
            {
                // An empty result returns early here, so a name-service search that finds nothing
                // leaves every connection as it was.
                var foundServers = e.UserState as List<EndpointDiscoveryMetadata>;
                if (foundServers == null || !foundServers.Any())
                {
                    return;
                }

                // Build the list of found server addresses.
                var serverAddresses = foundServers.Select(endpoint => endpoint.Address).ToList();
                // Works on a snapshot, so the slow network calls below run without holding
                // ServerListLock. ChangeNetwork then finds the stored entry again by Address.
                var connections = ToggleConnection;
                var updated = false;

                // loop through the found name service endpoints
                foreach (var address in serverAddresses)
                {
                    var a = address;
                    // Matches by host name against EndpointMachineName. Only the first connection
                    // with that host is updated.
                    var server = connections.Find(conn => conn.EndpointMachineName == a.Uri.Host);

                    if (server != null)
                    {
                        // One blocking WCF round trip per matching host. If any step throws, the
                        // catch below logs it and skips the remaining addresses.
                        var details = HideMemory(a);

                        // ChangeNetwork is called first, so every match is updated even after an
                        // earlier one has already set updated.
                        updated = ChangeNetwork(server, details) || updated;
                    }
                }

                // All updates found in this pass cause a single change event, not one per server.
                if (updated)
                {
                    lock (ServerListLock)
                    {
                        ShowDockingPane(_connected);
                    }
                }
            }
            catch (Exception error)
            {
                TraceLog.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Exception when updating server names",
                    error);
            }
        }

        /// <summary>
        /// Asks one host for its name, model and control software version over an unsecured
        /// NetTcpBinding. It always returns a FileHelper, even when the calls fail.
        /// </summary>
        private FileHelper HideMemory(EndpointAddress endpoint)
        {
            // Keeps the discovered URI and adds an SPN identity, with no address headers.
            var serverAddress = new EndpointAddress(
                endpoint.Uri, EndpointIdentity.CreateSpnIdentity(""), new AddressHeader[0]);

            var serverDetails = new FileHelper();
            var success       = false;
            var assignerServiceNameClient = new ChannelFactory<IServerNameService>(new NetTcpBinding
                                                                           {
                                                                               Security =
                                                                                   {
                                                                                       Mode = SecurityMode.None
                                                                                   }
                                                                           }, serverAddress);
            var assignerServiceNameChannel = assignerServiceNameClient.CreateChannel();
            try
            {
                serverDetails.UserName = assignerServiceNameChannel.GetName();
                serverDetails.ServerModel = assignerServiceNameChannel.GetModel();
                serverDetails.SoftwareVersion = assignerServiceNameChannel.GetControlSoftwareVersion();

                ((IClientChannel)assignerServiceNameChannel).Close(new TimeSpan(0, 0, 5));
                assignerServiceNameClient.Close();

                success = true;
            }
            catch (Exception e)
            {
                TraceLog.TraceEvent(TraceEventType.Information,
                                    0,
                                    "Exception when trying to update server details {0}", e);

                // Fill with empty strings
                if (serverDetails.UserName == null)
                {
                    serverDetails.UserName = "";
                }

                if (serverDetails.SoftwareVersion == null)
                {
                    serverDetails.SoftwareVersion = "";
                }
            }
            finally
            {
                TraceLog.TraceEvent(TraceEventType.Information,
                                    0,
                                    "UpdateServerName: updating server details with '{0}'", serverDetails);

                // Abort is used only on failure; after a successful close the objects have already
                // been shut down.
                if (!success)
                {
                    TraceLog.TraceEvent(TraceEventType.Information,
                                        0,
                                        "UpdateServerName: Error during execution of IServerNameService call to address {0}", endpoint);
                    ((IClientChannel)assignerServiceNameChannel).Abort();
                    assignerServiceNameClient.Abort();
                }
            }

            return serverDetails;
        }

        /// <summary>
        /// Updates the data on the given ServerConnectionData's model.
        /// Only does models matched by shortname.
        /// </summary>
        /// <param name="connection">The connection to update.</param>
        /// <param name="fileHelper">The updated connection data.</param>
        /// <returns>true if connection changed, false if nothing done</returns>
        private bool ChangeNetwork(ServerConnectionData connection, FileHelper fileHelper)
        {
            var changed = false;

            lock (ServerListLock)
            {
                // The passed connection may be a snapshot copy, so the stored entry is looked up
                // again by Address under the lock. If it was removed in the meantime, nothing
                // changes and false is returned.
                var current = _connected.Find(conn => conn.Address == connection.Address);

                if (current != null)
                {
                    // Any difference in user name, model or software version marks the connection
                    // changed; when that happens all three fields are copied.
                    if (current.EndpointUserName != fileHelper.UserName      ||
                            !Equals(current.ServerModel, fileHelper.ServerModel)  ||
                            current.ControlSoftwareVersion != fileHelper.SoftwareVersion)
                    {
                        current.EndpointUserName = fileHelper.UserName;
                        current.ServerModel = fileHelper.ServerModel;
                        current.ControlSoftwareVersion = fileHelper.SoftwareVersion;

                        changed = true;
                    }
                }
            }

            return changed;
        }

        /// <summary>
        /// Runs when an IAssignerService search completes. It brings _localServers in line with the
        /// endpoints found and then rebuilds the connections through SearchPath.
        /// </summary>
        private void ExtractPartition(object sender, FindCompletedEventArgs e)
        {
            try
            {
                var foundServers = e.UserState as List<EndpointDiscoveryMetadata>;
                // Only a missing result returns early. An empty list is processed, so every known
                // endpoint counts as inactive and is removed.
                if (foundServers == null)
                {
                    return;
                }

                lock (_localServers)
                {
                    // Collect the known endpoints that were not found again
                    var inactive = _localServers.Where(server => !foundServers.Exists(endpoint => endpoint.Address.ToString() == server.Address.ToString()))
                                                .ToList();

                    // and then discard duplicated found endpoints that we already know
                    var active = foundServers.Where(endpoint => !_localServers.Exists(existing => existing.Address.ToString() == endpoint.Address.ToString()))
                                             .Distinct()
                                             .ToList();

                    TraceLog.TraceEvent(TraceEventType.Verbose, 0, "old={0} new={1} rem={2} add={3}",
                                        _localServers.Count, foundServers.Count, inactive.Count, active.Count);

                    // Ensure they are removed
                    if (inactive.Count > 0)
                    {
                        // Removes the same metadata objects that are already stored, since
                        // inactive was taken from _localServers itself.
                        foreach (var endpoint in inactive)
                        {
                            _localServers.Remove(endpoint);

                            TraceLog.TraceEvent(TraceEventType.Verbose, 0, "UpdateServices called: Removed item: " + endpoint.Address.Uri);
                        }
                    }

                    if (active.Count > 0)
                    {
                        foreach (var service in active)
                        {
                            var s = service;
                            TraceLog.TraceEvent(TraceEventType.Verbose, 0, "UpdateServices called: trying to Add item: " + s.Address.Uri);
                            // Checks again before each add. A second found entry with the same
                            // address as one just added is skipped, so no address is stored twice.
                            if (!_localServers.Exists(endpoint => endpoint.Address.ToString() == s.Address.ToString()))
                            {
                                _localServers.Add(service);

                                TraceLog.TraceEvent(TraceEventType.Verbose, 0, "UpdateServices called: Added item: " + s.Address.Uri);
                            }
                        }
                    }
                }

                // Remove any missing instances from the known connections
                this.SearchPath();
            }
            catch (Exception error)
            {
                TraceLog.TraceEvent(TraceEventType.Error, 0, error.ToString());
            }
        }

        /// <summary>
        /// Goes through the list of local servers discovered by discovery, and
        /// adds new server connections and removes missing ones.
        /// Then update the display.
        /// </summary>
        protected void SearchPath()
        {
            // ServerListLock is reentrant here: the ToggleConnection getter and setter take it
            // again on this thread.
            lock (ServerListLock)
            {
                // This is a list of fresh copies. Status changes made to them below take effect
                // only because the whole list is assigned back at the end.
                var servers = ToggleConnection;
                List<ServerConnectionData> toRemove;
                List<EndpointDiscoveryMetadata> toAdd;
                List<ServerConnectionData> toRefresh;

                lock (_localServers)
                {
                    // Get the list of servers to add and to remove
                    var purge = new List<EndpointDiscoveryMetadata>(_localServers);

                    if (TraceLog.Switch.ShouldTrace(TraceEventType.Information))
                    {
                        purge.ForEach(item => TraceLog.TraceEvent(TraceEventType.Information, 0,
                            "UpdateConnections: Service endpoint: {0}", item.Address.Uri));
                    }

                    // Addresses match because ClearTextFile stores each connection's Address as
                    // the endpoint address's ToString. A connection already marked NotDiscovered
                    // lands here again on each pass while its endpoint is missing.
                    toRemove = servers.Where(conn => !purge.Exists(endpoint => endpoint.Address.ToString() == conn.Address))
                                      .ToList();

                    toAdd = purge.Where(endpoint => !servers.Exists(
                                            conn => conn.Address.Equals(endpoint.Address.ToString())))
                                 .ToList();

                    // Connections that were marked NotDiscovered but whose endpoint is back. For
                    // example, with connections {A online, B offline, C not discovered} and
                    // endpoints {C, D}: A is marked NotDiscovered, B is dropped, D is added and C
                    // becomes Discovered.
                    toRefresh = servers.Where(conn => conn.DiscoveryStatus == ServerDiscoveryStatus.NotDiscovered &&
                                                      purge.Exists(endpoint => endpoint.Address.ToString() == conn.Address))
                                       .ToList();
                }
                
                // Adjust found Server lists accordingly.
                foreach (var conn in toRemove)
                {
                    // A server that is not Offline is kept and only marked as not discovered. Only
                    // connections that are both missing and Offline leave the list.
                    if (conn.ServerStatus != ServerConnectionStatus.Offline)
                    {
                        conn.DiscoveryStatus = ServerDiscoveryStatus.NotDiscovered;
                        TraceLog.TraceEvent(
                            TraceEventType.Information,
                            0,
                            "UpdateConnections: Setting {0} offline.",
                            conn.Address);
                    }
                    else
                    {
                        TraceLog.TraceEvent(
                            TraceEventType.Information,
                            0,
                            "UpdateConnections: Removing: {0}.",
                            conn.Address);
                        servers.Remove(conn);
                    }
                }

                foreach (var e in toAdd)
                {
                    TraceLog.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "UpdateConnections: Discovered: {0}.",
                        e.Address.Uri);
                    // New entries are built from the endpoint metadata and start as Discovered.
                    servers.Add(ClearTextFile(e));
                }

                foreach (var conn in toRefresh)
                {
                    TraceLog.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "UpdateConnections: Rediscovered: {0}.",
                        conn.Address);
                    conn.DiscoveryStatus = ServerDiscoveryStatus.Discovered;
                }

                // The counts are logged only when something was picked, but the assignment below
                // runs and raises the change event on every pass.
                if (toRemove.Any() || toAdd.Any() || toRefresh.Any())
                {
                    TraceLog.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "UpdateConnections: added={0} removed={1} changed={2}",
                        toAdd.Count(),
                        toRemove.Count(),
                        toRefresh.Count());
                }

                // Puts the edited copies back as the stored list and raises the change event
                // through the setter.
                ToggleConnection = servers;
            }
        }

        /// <summary>
        /// Sends the given list to change subscribers as new EndpointConnectionData objects, so
        /// handlers can't touch the stored entries. Every caller holds ServerListLock, so handlers
        /// run inside it.
        /// </summary>
        private void ShowDockingPane(List<ServerConnectionData> servers)
        {
            if (TraceLog.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                servers.ForEach(c => TraceLog.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "ConnChange for {0}",
                    c));
            }

            var cl = new List<EndpointConnectionData>();
            // The delegate is read into a local once, so a handler removed by another thread
            // between the null check and the call can't cause a null invocation.
            var connChanged = _connectionsChanged;
            servers.ForEach(c => cl.Add(new ServerConnectionData(c)));

            if (connChanged != null)
            {
                connChanged(this, new ConnectionListEventArgs(cl));
            }
        }

        /// <summary>
        /// Builds a new connection for a discovered endpoint: the type is Unknown, the host is
        /// passed to the constructor, and Address holds the full endpoint address string that
        /// SearchPath compares against.
        /// </summary>
        private ServerConnectionData ClearTextFile(EndpointDiscoveryMetadata endpoint)
        {
            var connection = new ServerConnectionData(ComponentType.Unknown, endpoint.Address.Uri.Host)
                                 {
                                     Address = endpoint.Address.ToString(),
                                     DiscoveryStatus = ServerDiscoveryStatus.Discovered,
                                     IsLocal = ResolveConfig(endpoint.Address.Uri.Host)
                                 };

            return connection;
        }

        /// <summary>
        /// Returns true if hostName is "localhost", this machine's host name
        /// or one of the known local IPv4 addresses.
        /// </summary>
        /// <param name="hostName">The name to check.</param>
        /// <returns>True if hostname refers to this machine.</returns>
        private bool ResolveConfig(string hostName)
        {
            // The host is lowercased so the literal and machine-name checks ignore case. For an IP
            // literal the lowercasing changes nothing.
            hostName = hostName.ToLower();
            IPAddress address;
            
            var matchByIp = false;

            if (IPAddress.TryParse(hostName, out address))
            {
                matchByIp = _assignerServiceIpAddresses.Contains(address);
            }
            // The name tests win first: "localhost" or this machine's DNS host name give true
            // whatever the address check found.
            return hostName == "localhost" || hostName == Dns.GetHostName().ToLower() ? true : matchByIp;
        }

        /// <summary>
        /// Name, model and software version read from a server.
        /// </summary>
        internal class FileHelper
        {
            /// <summary>
            /// Given an empty string by HideMemory when the name call fails.
            /// </summary>
            public string UserName { get; set; }

            /// <summary>
            /// Left unset by HideMemory when the model call fails.
            /// </summary>
            public Model ServerModel { get; set; }

            public string SoftwareVersion { get; set; }

            public override string ToString()
            {
                // Written as model, name and version separated by colons; HideMemory logs it after
                // each query.
                return string.Concat(ServerModel, ":", UserName, ":", SoftwareVersion);
            }
        }
    }
}
