/*
 * Keeps a list of discovered servers, one ServerConnectionData per name-service endpoint address,
 * under syncObject, and publishes copies of it through the ConnectionsChanged event. When the
 * network database raises DiscoveryComplete, the net.tcp IServerNameService endpoints for the
 * matching server component type replace serviceEndPoints. The connection list is then reconciled
 * against them, and each endpoint's name service is called to fill in name, model, version,
 * protocol and visibility. Authentication client updates set each connection's ServerStatus and
 * Index and move the application into or out of online mode. Each change takes a snapshot and
 * queues one ConnectionsChanged notification on callerNotifierQueue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel.Channels;
using System.Threading;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkClientManagerLib;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    public class ConnectivityDiscovery
    {
        /// <summary>
        /// Holds the values read from one remote name service call;
        /// UpdateConnectionWithSerNameSerDetails compares them field by field with the stored
        /// connection.
        /// </summary>
        private class ServerDetails
        {
            private string userNameBackingField;
            private Model serverModelBackingField;
            private string softwareVersionBackingField;
            private int connectionProtocolMajorVerBackingField;
            private int connectionProtocolMinorVerBackingField;
            private bool hideFromUserBackingField;

            /// <summary>
            /// Both strings start non-null, so details returned after a failed or skipped remote
            /// call still print and compare without null checks.
            /// </summary>
            public ServerDetails()
            {
                UserName = "";
                SoftwareVersion = "";
            }

            public string UserName
            {
                get { return userNameBackingField; }
                set { userNameBackingField = value; }
            }

            public Model ServerModel
            {
                get { return serverModelBackingField; }
                set { serverModelBackingField = value; }
            }

            public string SoftwareVersion
            {
                get { return softwareVersionBackingField; }
                set { softwareVersionBackingField = value; }
            }

            public int ConnectionProtocolMajorVer
            {
                get { return connectionProtocolMajorVerBackingField; }
                set { connectionProtocolMajorVerBackingField = value; }
            }

            public int ConnectionProtocolMinorVer
            {
                get { return connectionProtocolMinorVerBackingField; }
                set { connectionProtocolMinorVerBackingField = value; }
            }

            public bool HideFromUser
            {
                get { return hideFromUserBackingField; }
                set { hideFromUserBackingField = value; }
            }

            public override string ToString()
            {
                // Only used for trace output; for example major 3 and minor 1 print as
                // Protocol[3.1].
                string result = String.Format("Model[{0}] UserName[{1}] SoftVer[{2}] Protocol[{3}.{4}]", ServerModel, UserName, SoftwareVersion, ConnectionProtocolMajorVer, ConnectionProtocolMinorVer);
                return result;
            }
        }

        /// <summary>
        /// Warning is the starting level that the Switch.ShouldTrace guards below test before
        /// building per-endpoint or per-connection messages.
        /// </summary>
        private static readonly SeverityTraceSource rootTraceSource = new SeverityTraceSource("ConnectivityDiscovery", SourceLevels.Warning);
        /// <summary>
        /// Guards connections; serviceEndPoints is locked on itself, and UpdateConnections takes
        /// syncObject first and serviceEndPoints second.
        /// </summary>
        private readonly object syncObject = new object();
        /// <summary>
        /// Lazy builds the single instance on first access to Instance, so the event subscriptions
        /// and command registration in the constructor happen at that moment.
        /// </summary>
        private static readonly Lazy<ConnectivityDiscovery> instance = new Lazy<ConnectivityDiscovery>(() => new ConnectivityDiscovery());
        public static ConnectivityDiscovery Instance { get { return instance.Value; } }

        public event EventHandler<ConnectionListEventArgs> ConnectionsChanged;
        readonly List<Uri> serviceEndPoints = new List<Uri>();
        /// <summary>
        /// UpdateConnections replaces this reference wholesale, so readers work on copies taken
        /// under syncObject rather than holding the list.
        /// </summary>
        List<ServerConnectionData> connections = new List<ServerConnectionData>();

        /// <summary>
        /// Notifications are queued here as tasks instead of being raised inline, so handlers are
        /// not called from within the syncObject lock.
        /// </summary>
        readonly PcActionQueue callerNotifierQueue;

        private ConnectivityDiscovery()
        {
            connections = new List<ServerConnectionData>();
            // The queue is created before the handlers are attached, so an event that arrives at
            // once can already enqueue a notification.
            callerNotifierQueue = new PcActionQueue("ConnectivityDiscovery.CallConnectionsChanged", rootTraceSource, ThreadPriority.Normal);
            NetworkDatabase.Instance.DiscoveryComplete += OnDiscoveryComplete;
            NetworkAuthenticationClient.Instance.ClientsUpdated += OnAuthenticatingClientsUpdated;
            RegisterCommands();
        }

        private void RegisterCommands()
        {
            // Builds the console command path Connectivity > Discovery > Show; FindOrAddLevel
            // reuses an existing Connectivity level if one is already registered.
            Cmd discoveryShow = new Cmd("Show", "Show discovered services/servers", ShowDiscovered);
            CmdLevel discoveryCommands = new CmdLevel("Discovery", "Connectivity discovery commands.");
            discoveryCommands.AddCmd(discoveryShow);
            Singleton<Interp>.Instance.FindOrAddLevel("Connectivity", "Connectivity commands.").AddCmd(discoveryCommands);
        }

        private void ShowDiscovered()
        {
            ShowDiscoveredServices();
            ShowDiscoveredConnections();
        }

        /// <summary>
        /// Gets a copy of the current connections.
        /// </summary>
        /// <returns>A list of connection data objects.</returns>
        private List<ServerConnectionData> GetConnectionsCopy()
        {
            lock(syncObject)
            {
                // Each entry is rebuilt as a new ServerConnectionData while the lock is held, so
                // the snapshot is taken at one consistent point.
                return connections.Select(conn => new ServerConnectionData(conn)).ToList();
            }
        }
        
        /// <summary>
        /// Shows the current connections.
        /// </summary>
        public void ShowDiscoveredConnections()
        {
            Console.WriteLine("Discovered Servers:");
            // Iterates a snapshot, so console output never holds syncObject.
            foreach(ServerConnectionData connection in GetConnectionsCopy())
            {
                connection.Show("    ");
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Shows the current service end points.
        /// </summary>
        public void ShowDiscoveredServices()
        {
            Console.WriteLine("Discovered Services:");
            // The endpoint list is printed under its own lock, so UpdateEndpointList cannot clear
            // it mid-enumeration.
            lock(serviceEndPoints)
            {
                foreach(Uri endPoint in serviceEndPoints)
                {
                    Console.WriteLine("{0}", endPoint);
                }
            }
        }

        /// <summary>
        /// Matching uses List.Remove and so the element's Equals; whether an instance from a
        /// snapshot matches depends on ServerConnectionData equality. Returns false and raises no
        /// event when nothing was removed.
        /// </summary>
        public bool RemoveConnection(ServerConnectionData connection)
        {
            rootTraceSource.TraceEvent(TraceEventType.Information, 0, String.Format("RemoveConnection: called with '{0}' {1} {2}", connection.EndpointMachineName, connection.ServerStatus, connection.DiscoveryStatus));

            lock(syncObject)
            {
                bool result = connections.Remove(connection);
                if(result)
                {
                    // Called while syncObject is still held; the nested lock in GetConnectionsCopy
                    // works because Monitor locks are re-entrant for the same thread.
                    ExecuteConnectionUpdated();
                }
                return result;
            }
        }

        /// <summary>
        /// Applies every reported client state and then the connected/disconnected pass under one
        /// lock, and queues a single notification after the lock is released.
        /// </summary>
        private void OnAuthenticatingClientsUpdated(object sender, AuthenticationClientsUpdatedEventArgs e)
        {
            lock (syncObject)
            {
                foreach(AuthenticatingClientInformation info in e.ClientInformation)
                {
                    UpdateServer(info);
                }

                // The disconnect and online-mode pass runs only when the sender is the
                // authentication client itself, since it queries that object.
                if(sender is NetworkAuthenticationClient)
                {
                    DisconnectServer(sender as NetworkAuthenticationClient);
                }
            }
            ExecuteConnectionUpdated();
        }

        /// <summary>
        /// Runs with syncObject held by the caller; the match is by IP address only, so Find
        /// returns the first connection on that host.
        /// </summary>
        private void UpdateServer(AuthenticatingClientInformation passwordClient)
        {
            ServerConnectionData connection = connections.Find(conn => conn.EndPointIpAddress == passwordClient.IpAddress);
            if (connection != null)
            {
                rootTraceSource.TraceEvent(TraceEventType.Information, 0, String.Format("Updating server {0} for client '{1}-{2}'", connection.EndPointIpAddress, passwordClient.IpAddress, passwordClient.ComponentType));

                // With no key yet, the filter re-evaluates the connection before the status checks
                // below run.
                if (!passwordClient.Key.HasValue)
                {
                    ServerDisplayFilter.CheckForAndSetVersionCompatibilityDisconnecedAndAwaitingDiscovery(connection, GetCurrentComponentType(), true);
                }

                // Later checks overwrite earlier ones, giving DoesNotRecogniseUs the highest
                // precedence, then ConnectedSuccessfully, ConnectedNegotiating and
                // ConnectedRequiresPassword. With password required, valid password and key all
                // set and the other end knowing us, the result is ConnectedSuccessfully. If none
                // of them is set and the other end knows us, the status is left as it was.
                if (passwordClient.PasswordRequired)
                {
                    connection.ServerStatus = ServerConnectionStatus.ConnectedRequiresPassword;
                }
                if (passwordClient.GotValidPassword)
                {
                    connection.ServerStatus = ServerConnectionStatus.ConnectedNegotiating;
                }
                if (passwordClient.Key.HasValue)
                {
                    connection.ServerStatus = ServerConnectionStatus.ConnectedSuccessfully;
                }
                if (!passwordClient.OtherEndKnowsAboutUs)
                {
                    connection.ServerStatus = ServerConnectionStatus.DoesNotRecogniseUs;
                }
                // The index is stored on every update; DisconnectServer later passes it to
                // SelectOnlineMode and clears it once the server drops.
                connection.Index = passwordClient.ConnectionIndex;
                rootTraceSource.TraceEvent(TraceEventType.Information, 0, String.Format("Server status for {0}-{1} is now {2}", passwordClient.IpAddress, passwordClient.ComponentType, connection.ServerStatus));
            }
            else
            {
                rootTraceSource.TraceEvent(TraceEventType.Warning, 0, "OnAuthenticatingClientsUpdated: Could not find connection with EndPointIpAddress " + passwordClient.IpAddress);
            }
        }

        /// <summary>
        /// Despite its name, this pass both handles servers no longer authenticating and selects
        /// online mode for servers that still are. It checks every connection against the
        /// authentication client's live state.
        /// </summary>
        private void DisconnectServer(NetworkAuthenticationClient authenticationClient)
        {
            foreach (ServerConnectionData connection in connections)
            {
                NetworkDatabaseLib.NetworkComponentType componentType;
                // The type string is set in CreateConnection; its fallback text does not parse, so
                // such connections are only traced.
                if (Enum.TryParse(connection.EndpointNetworkComponentType, out componentType))
                {
                    if (!authenticationClient.ConnectedAndAuthenticating(connection.EndPointIpAddress, componentType))
                    {
                        // Online mode is left only for a remote server that had fully connected;
                        // local or half-connected servers are just reset.
                        if (!connection.IsLocal && connection.ServerStatus == ServerConnectionStatus.ConnectedSuccessfully)
                        {
                            rootTraceSource.TraceEvent(TraceEventType.Warning, 0, "Now disconnected from server " + connection.EndPointIpAddress);
                            Singleton<Connectivity>.Instance.NetworkMode.LeaveOnlineMode();
                        }
                        ServerDisplayFilter.CheckForAndSetVersionCompatibilityDisconnecedAndAwaitingDiscovery(connection, GetCurrentComponentType(), true);
                        // Clearing the index keeps the else branch from reselecting this server
                        // until UpdateServer supplies a new index.
                        connection.Index = null;
                    }
                    else
                    {
                        // A still-authenticating remote server with an index selects online mode
                        // unless the application is in Local mode. This runs on every update, so
                        // SelectOnlineMode may be called repeatedly for the same server.
                        if (connection.Index.HasValue &&
                            !connection.IsLocal &&
                            Singleton<Connectivity>.Instance.NetworkMode.CurrentMode != AppNetworkMode.Local)
                        {
                            rootTraceSource.TraceEvent(TraceEventType.Information, 0, string.Format("Marking Server at {0} as remotely connected to with index {1}",
                                                                                                    connection.EndPointIpAddress,
                                                                                                    connection.Index.Value));
                            Singleton<Connectivity>.Instance.NetworkMode.SelectOnlineMode(connection.Index);
                        }
                    }
                }
                else
                {
                    rootTraceSource.TraceEvent(TraceEventType.Warning, 0, "UpdateNetworkAuthenticationClientStatus: Could not parse network component type \"" + connection.EndpointNetworkComponentType + "\" for client [" + connection.EndPointIpAddress + "]");
                }
            }
        }

        /// <summary>
        /// Updates the connection info with service name details for the connection with the same address.
        /// </summary>
        /// <param name="conn">For uniquely identifying the connection to update.</param>
        /// <param name="details">Contains the info from the remote server.</param>
        /// <returns>True if the connection is updated.</returns>
        private bool UpdateConnectionWithSerNameSerDetails(ServerConnectionData conn, ConnectivityDiscovery.ServerDetails details)
        {
            // The caller's object comes from an earlier snapshot, so the address is used to find
            // the live entry in the current list.
            string connAddress = conn.Address;
            bool updated = false;

            lock (syncObject)
            {
                ServerConnectionData connection = connections.Find(existing => existing.Address == connAddress);
                if (connection != null)
                {
                    // Values are written, and the filter re-run, only when something differs;
                    // returning false lets the caller skip a needless notification.
                    if(connection.EndpointUserName != details.UserName ||
                      connection.ServerModel != details.ServerModel ||
                      connection.ControlSoftwareVersion != details.SoftwareVersion ||
                      connection.ConnectionProtocolMajorVer != details.ConnectionProtocolMajorVer ||
                      connection.ConnectionProtocolMinorVer != details.ConnectionProtocolMinorVer ||
                      connection.HideFromUser != details.HideFromUser)
                    {
                        connection.EndpointUserName = details.UserName;
                        connection.ServerModel = details.ServerModel;
                        connection.ControlSoftwareVersion = details.SoftwareVersion;
                        connection.ConnectionProtocolMajorVer = details.ConnectionProtocolMajorVer;
                        connection.ConnectionProtocolMinorVer = details.ConnectionProtocolMinorVer;
                        connection.HideFromUser = details.HideFromUser;
                        ServerDisplayFilter.CheckForAndSetVersionCompatibilityDisconnecedAndAwaitingDiscovery(connection, GetCurrentComponentType(), false);
                        updated = true;
                    }
                }
                else
                {
                    rootTraceSource.TraceEvent(TraceEventType.Information, 0, "UpdateConnectionWithNameServiceDetails: Failed to find connection with address \"" + conn.Address + "\"");
                }
            }

            return updated;
        }

        /// <summary>
        /// Works from a snapshot so the slow remote calls run without holding syncObject; each
        /// result is merged back under the lock. At most one notification is queued for the whole
        /// batch, and any exception is traced rather than rethrown.
        /// </summary>
        private void UpdateDetailsUsingServerNameService(IEnumerable<Uri> endpoints)
        {
            try
            {
                List<ServerConnectionData> localConnections = GetConnectionsCopy();
                bool updatedAny = false;

                foreach (Uri serSerEndPoint in endpoints)
                {
                    string ipAddress = serSerEndPoint.Host;
                    // The endpoint host must be a legal IPv4 adapter address because connections
                    // are matched on EndPointIpAddress.
                    if (IpAddressUtils.IsLegalAdapterIpv4Address(ipAddress))
                    {
                        ServerConnectionData conn = localConnections.Find(localConn => localConn.EndPointIpAddress == ipAddress);
                        if (conn != null)
                        {
                            // A blocking network call made outside syncObject; it returns default
                            // details when the server cannot be reached.
                            ConnectivityDiscovery.ServerDetails endPointProperties = GetDetailsUsingServerNameService(serSerEndPoint);
                            bool updated = UpdateConnectionWithSerNameSerDetails(conn, endPointProperties);
                            
                            if(updated)
                            {
                                updatedAny = true;
                            }
                        }
                        else
                        {
                            rootTraceSource.TraceEvent(TraceEventType.Error, 0, String.Format("UpdateDetailsUsingServerNameService: Could not find connection with IP address {0}", ipAddress));
                        }
                    }
                    else
                    {
                        rootTraceSource.TraceEvent(TraceEventType.Error, 0, String.Format("UpdateDetailsUsingServerNameService: Got invalid IP address {0} as host part of {1}", ipAddress, serSerEndPoint));
                    }
                }

                if (updatedAny)
                {
                    ExecuteConnectionUpdated();
                }
            }
            catch (Exception e)
            {
                rootTraceSource.TraceEvent(TraceEventType.Error, 0, String.Format("Exception when updating connections using ServerNameService: {0}", e));
            }
        }

        /// <summary>
        /// Maps the local front-panel type to the server type to search for: BroadcastFrontPanel
        /// gives BroadcastAudioServer and LiveFrontPanel gives LiveAudioServer. Any other type is
        /// traced as an error and falls back to LiveAudioServer.
        /// </summary>
        private NetworkDatabaseLib.NetworkComponentType GetCurrentComponentType()
        {
            NetworkDatabaseLib.NetworkComponentType cType = NetworkDatabaseLib.NetworkComponentType.LiveAudioServer;

            if (NetworkDatabase.Instance.ComponentType == NetworkDatabaseLib.NetworkComponentType.BroadcastFrontPanel)
            {
                cType = NetworkDatabaseLib.NetworkComponentType.BroadcastAudioServer;
            }
            else if (NetworkDatabase.Instance.ComponentType == NetworkDatabaseLib.NetworkComponentType.LiveFrontPanel)
            {
                cType = NetworkDatabaseLib.NetworkComponentType.LiveAudioServer;
            }
            else
            {
                rootTraceSource.TraceEvent(TraceEventType.Error, 0, "Could not determine the component type to search for!");
            }

            return cType;
        }

        /// <summary>
        /// The order matters: UpdateEndpointList creates connections for new endpoints before
        /// UpdateDetailsUsingServerNameService looks them up by IP. Reversed, newly found servers
        /// would hit the "Could not find connection" path.
        /// </summary>
        private void OnDiscoveryComplete(object sender, DiscoveryCompleteEventArgs e)
        {
            // Only endpoints of the name-service contract using the net.tcp scheme for the mapped
            // server component type are kept.
            List<Uri> endpoints = NetworkDatabase.Instance.GetAllEndpointsOfTypeAndSchemeForComponent(typeof(IServerNameService).ToString(), Uri.UriSchemeNetTcp, GetCurrentComponentType());
            UpdateEndpointList(endpoints);
            UpdateDetailsUsingServerNameService(endpoints);
        }

        /// <summary>
        /// Initialises details using the name service.
        /// </summary>
        /// <param name="serSerEndPoint">The name service end point to call.</param>
        /// <returns>The details found.</returns>
        private ConnectivityDiscovery.ServerDetails GetDetailsUsingServerNameService(Uri serSerEndPoint)
        {
            // These details are returned even when the call fails, with whatever fields had been
            // set by then.
            ConnectivityDiscovery.ServerDetails details = new ConnectivityDiscovery.ServerDetails();
            bool callOk = false;

            // A fresh client per call; it is closed in both the connected and unconnected
            // branches.
            SimplexManagedClient<IServerNameService> nameServiceClient =
                new SimplexManagedClient<IServerNameService>(serSerEndPoint, false, new Binding[] { NetworkUtils.Platform.DefaultBindings.MakeDefaultTcpBinding() });
            bool connectedOk = nameServiceClient.ConnectedOk;

            if (connectedOk)
            {
                try
                {
                    // All calls on Client are made while holding its ClientLock.
                    lock (nameServiceClient.ClientLock)
                    {

                        // set the client's details
                        details.UserName = nameServiceClient.Client.GetName();
                        details.ServerModel = nameServiceClient.Client.GetModel();
                        // Spaces and line breaks are trimmed from both ends so the Contains checks
                        // and the comparison with the stored version are not affected by padding.
                        details.SoftwareVersion = nameServiceClient.Client.GetControlSoftwareVersion().Trim(new char[] { ' ', '\n', '\r' }); ;

                        bool haveLiveWith2010SoftwareVersion = false;
                        if (Options.Options.IsLiveFamily)
                        {
                            // Substring matches, so "Control Software: 2.5" and "Control Software:
                            // 3.0.2" both match but "Control Software: 3.1" does not. The check
                            // runs only for the Live family.
                            if(details.SoftwareVersion.Contains("Control Software: 3.0") || details.SoftwareVersion.Contains("Control Software: 2."))
                            {
                                haveLiveWith2010SoftwareVersion = true;
                            }
                        }

                        if (haveLiveWith2010SoftwareVersion)
                        {
                            // We know that FCS/Server pre 3.1 does not do proper versioning of the connectivity protocol, so assume it is compatible with Control v3.0 and earlier...
                            details.ConnectionProtocolMajorVer = 0;
                            details.ConnectionProtocolMinorVer = 0;
                        }
                        else
                        {
                            details.ConnectionProtocolMajorVer = nameServiceClient.Client.GetConnectionProtcolMajorVersion();
                            details.ConnectionProtocolMinorVer = nameServiceClient.Client.GetConnectionProtcolMinorVersion();
                        }

                        // HideFromUser is requested only from protocol major 3 onwards; otherwise
                        // it stays false, as it does with the 0.0 set above.
                        if (details.ConnectionProtocolMajorVer >= 3)
                        {
                            details.HideFromUser = nameServiceClient.Client.GetHideFromUser();
                        }

                        // Set only after every remote call succeeded; the finally block uses it to
                        // trace a failure.
                        callOk = true;
                    }
                }
                catch (Exception e)
                {
                    rootTraceSource.TraceEvent(TraceEventType.Information, 0, String.Format("GetDetailsUsingServerNameService: Exception when trying to update details {0}", e));
                    // Fields set before the exception are kept; any null strings, whether from a
                    // remote reply or otherwise, are replaced so callers can compare them safely.
                    if(details.UserName == null)
                    {
                        details.UserName = "";
                    }
                    if(details.SoftwareVersion == null)
                    {
                        details.SoftwareVersion = "";
                    }
                }
                finally
                {
                    rootTraceSource.TraceEvent(TraceEventType.Information, 0, String.Format("GetDetailsUsingServerNameService: called address \"{0}\" and got details [{1}]", serSerEndPoint, details));
                    if (!callOk)
                    {
                        rootTraceSource.TraceEvent(TraceEventType.Information, 0, String.Format("GetDetailsUsingServerNameService: Error during execution of IServerNameService call to address \"{0}\"", serSerEndPoint));
                    }

                    // Closing in finally releases the client whether the calls succeeded or threw.
                    nameServiceClient.Close();
                }
            }
            else
            {
                rootTraceSource.TraceEvent(TraceEventType.Information, 0, String.Format("GetDetailsUsingServerNameService: Could not contact address \"{0}\"", serSerEndPoint));
                nameServiceClient.Close();
            }
            return details;
        }

        /// <summary>
        /// Updates our list of Service end points.
        /// </summary>
        /// <param name="endpoints">The new list.</param>
        private void UpdateEndpointList(IEnumerable<Uri> endpoints)
        {
            // The whole list is replaced under its own lock; the connection list is reconciled
            // against it straight afterwards.
            lock(serviceEndPoints)
            {
                serviceEndPoints.Clear();
                serviceEndPoints.AddRange(endpoints);
            }

            UpdateConnections();
        }

        /// <summary>
        /// Sorts a snapshot into timed-out, newly found and rediscovered connections, applies each
        /// group, and publishes the result with one reference swap.
        /// </summary>
        private void UpdateConnections()
        {
            lock (syncObject)
            {
                // GetConnectionsCopy locks syncObject again on the same thread, which Monitor
                // allows; all edits happen on this copy until the final assignment.
                List<ServerConnectionData> potentiallyKeptConnections = GetConnectionsCopy();
                List<Uri> timedIn;
                List<ServerConnectionData> timedOut;
                List<ServerConnectionData> needsRediscovery;

                lock (serviceEndPoints)
                {
                    List<Uri> endpoints = serviceEndPoints.ToList();
                    if (rootTraceSource.Switch.ShouldTrace(TraceEventType.Information))
                    {
                        endpoints.ForEach(endpoint => rootTraceSource.TraceEvent(TraceEventType.Information, 0, "UpdateConnections: Service endpoint: " + endpoint.AbsoluteUri));
                    }

                    // Connections are matched to endpoints by comparing Address with the
                    // endpoint's AbsoluteUri string.
                    timedOut = potentiallyKeptConnections.Where(conn => !endpoints.Exists(endpoint => endpoint.AbsoluteUri == conn.Address)).ToList();
                    // Only endpoints with no matching connection are kept; the Any check in the
                    // add loop below also stops an address from being added twice.
                    timedIn = endpoints.Where(endpoint => !potentiallyKeptConnections.Exists(conn => conn.Address == endpoint.AbsoluteUri)).ToList();
                    // Picks connections whose endpoint has returned after a pass marked them
                    // Offline. Example: a connected server missing in one pass is kept as Offline;
                    // when it reappears next pass it lands here and becomes Discovered again.
                    needsRediscovery = potentiallyKeptConnections.Where(conn => endpoints.Exists(endpoint => endpoint.AbsoluteUri == conn.Address && conn.DiscoveryStatus == ServerDiscoveryStatus.Offline)).ToList();
                }

                foreach (ServerConnectionData endPoint in timedOut)
                {
                    endPoint.DiscoveryStatus = ServerDiscoveryStatus.Offline;
                    // Timed-out servers that are not connected are dropped; connected ones are
                    // kept, marked Offline, so a live session survives a missed discovery.
                    if (!ServerConnectionDataEx.IsConnected(endPoint.ServerStatus))
                    {
                        rootTraceSource.TraceEvent(TraceEventType.Information, 0, "UpdateConnections: Removing: " + endPoint.Address + ".");
                        potentiallyKeptConnections.Remove(endPoint);
                    }
                    else
                    {
                        rootTraceSource.TraceEvent(TraceEventType.Warning, 0, "UpdateConnections: Connected server " + endPoint.Address + " has missing discovery info.");
                    }
                }

                // An endpoint reaches this list only when no kept connection has its address,
                // which keeps one connection per address.
                foreach (Uri endPoint in timedIn)
                {
                    if (!potentiallyKeptConnections.Any(conn => conn.Address.Equals(endPoint.AbsoluteUri)))
                    {
                        rootTraceSource.TraceEvent(TraceEventType.Information, 0, "UpdateConnections: Discovered: " + endPoint.AbsoluteUri + ".");
                        potentiallyKeptConnections.Add(CreateConnection(endPoint));
                    }
                }

                foreach (ServerConnectionData endPoint in needsRediscovery)
                {
                    rootTraceSource.TraceEvent(TraceEventType.Information, 0, "UpdateConnections: Rediscovered: " + endPoint.Address + ".");
                    endPoint.DiscoveryStatus = ServerDiscoveryStatus.Discovered;
                }

                if (timedOut.Any() || timedIn.Any() || needsRediscovery.Any())
                {
                    // The "removed" count is the timed-out count, which includes connected servers
                    // that were kept as Offline.
                    rootTraceSource.TraceEvent(TraceEventType.Information, 0, String.Format("UpdateConnections: added={0} removed={1} changed={2}", timedIn.Count(), timedOut.Count(), needsRediscovery.Count()));
                }

                foreach (ServerConnectionData potentiallyKeptConnection in potentiallyKeptConnections)
                {
                    // Every kept connection, new ones included, is re-evaluated against the
                    // current component type.
                    ServerDisplayFilter.CheckForAndSetVersionCompatibilityDisconnecedAndAwaitingDiscovery(potentiallyKeptConnection, GetCurrentComponentType(), false);
                }

                // Swapping the reference under the lock publishes the new list in one step.
                connections = potentiallyKeptConnections;
            }

            // Queued after the lock is released and on every pass, even when no connection
            // changed.
            ExecuteConnectionUpdated();
        }

        private void ExecuteConnectionUpdated()
        {
            // The snapshot is taken now, so the queued task reports the state at enqueue time
            // rather than when it runs.
            ConnectivityDiscovery localConnChanged = this;
            List<ServerConnectionData> cpyConnections = GetConnectionsCopy();

            callerNotifierQueue.EnqueueTask(() => InvokeConnChanged(localConnChanged, cpyConnections));
        }

        /// <summary>
        /// Hands subscribers their own ServerConnectionData objects, built again from the snapshot,
        /// as the event's EndpointConnectionData list.
        /// </summary>
        private void InvokeConnChanged(ConnectivityDiscovery source, List<ServerConnectionData> cpyConnections)
        {
            try
            {
                if (rootTraceSource.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    cpyConnections.ForEach(conn => rootTraceSource.TraceEvent(TraceEventType.Verbose, 0, String.Format("ConnChange for {0}", conn)));
                }

                List<EndpointConnectionData> eventArgConns = new List<EndpointConnectionData>();
                cpyConnections.ForEach(conn => eventArgConns.Add(new ServerConnectionData(conn)));
                // Reading the delegate into a local avoids a race where the last handler
                // unsubscribes between the null check and the call.
                EventHandler<ConnectionListEventArgs> connectionsChangedEvent = source.ConnectionsChanged;
                if (connectionsChangedEvent != null)
                {
                    connectionsChangedEvent.Invoke(source, new ConnectionListEventArgs(eventArgConns));
                }
            }
            catch(Exception e)
            {
                rootTraceSource.TraceEvent(TraceEventType.Error, 0, string.Format("CallConnectionsChanged: Got exception {0}", e));
                // Rethrown only when the process is set up to let unhandled exceptions terminate
                // it; otherwise the exception is traced and swallowed.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Creates a connection for a newly discovered end point.
        /// </summary>
        /// <param name="serSerEndPoint">The current Uri.</param>
        /// <returns>A server connection for the coms info.</returns>
        private ServerConnectionData CreateConnection(Uri serSerEndPoint)
        {
            // The machine name is looked up in the network database by the endpoint's host.
            ServerConnectionData newConn = new ServerConnectionData(0, NetworkDatabase.Instance.GetMachineName(serSerEndPoint.Host));
            newConn.EndPointIpAddress = serSerEndPoint.Host;
            newConn.Address = serSerEndPoint.AbsoluteUri;
            newConn.DiscoveryStatus = ServerDiscoveryStatus.Discovered;
            // IsLocal is used later by DisconnectServer to decide whether losing this server
            // leaves online mode.
            newConn.IsLocal = HostNetworkInfo.IsLocalHost(serSerEndPoint.Host);
            ServerConnectionData result = newConn;
            NetworkDatabaseLib.NetworkComponentType? maybeType = NetworkDatabase.Instance.GetNetworkComponentTypeForEndpoint("IServerNameService", serSerEndPoint);

            if (maybeType != null)
            {
                result.EndpointNetworkComponentType = maybeType.Value.ToString();
            }
            else
            {
                // This text does not parse as a component type, so DisconnectServer skips the
                // connection and traces a warning.
                result.EndpointNetworkComponentType = "Failed to find in Network Database.";
            }

            return result;
        }
    }
}
