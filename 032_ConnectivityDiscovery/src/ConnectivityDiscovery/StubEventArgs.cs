/*
 * Keeps a single, process-wide list of discovered servers in step with two discovery searches: one
 * for assigner services and one for name services. When assigner results arrive, the cached
 * service list is reconciled by address, and then the connection list is rebuilt: new servers are
 * added, missing ones are marked offline or dropped, and returning ones are set online again. When
 * name-service results arrive, each matching server is queried over TCP for its name, model and
 * software version. Every change to the connection list raises cancelList with fresh copies of the
 * entries. Callers only ever receive copies, and the live list is guarded by syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using System.ServiceModel;
using System.ServiceModel.Discovery;

using PRIRORA.CmdInterp;
using PRIRORA.AssignerService;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

using System.Diagnostics;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    public class StubEventArgs
    {
        /// <summary>
        /// Suffix added to both loader names in SaveOptions, giving for example "AssignerService
        /// Connectivity Discovery"; the parameters named queryID in methods below hide this
        /// constant.
        /// </summary>
        public const string queryID = "Connectivity Discovery";

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ConnectivityDiscovery", SourceLevels.Warning, true, false);
        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode runs the private constructor at most once,
        /// even if QuoteStub is first read on several threads at the same time.
        /// </summary>
        private static readonly Lazy<StubEventArgs> instance = new Lazy<StubEventArgs>(CreateInstance);

        /// <summary>
        /// Cached assigner endpoints, guarded by locking the list itself; when both locks are
        /// needed, syncRoot is always taken first (see UpdateServer), and OnAssignerServicesFound
        /// releases this lock before calling UpdateServer.
        /// </summary>
        private readonly List<EndpointDiscoveryMetadata> services = new List<EndpointDiscoveryMetadata>();
        /// <summary>
        /// Live connection list, read and replaced only under syncRoot; entries are matched by
        /// their Address string.
        /// </summary>
        private List<ServerConnectionData> connections;
        private readonly LineLoader<IAssignerService> assignerLoader;
        private readonly LineLoader<IServerNameService> nameLoader;
        /// <summary>
        /// Computed once here and used by IsLocalHost to recognise literal IP hosts.
        /// </summary>
        private readonly IPAddress[] localAddresses;
        private readonly object syncRoot = new object();

        private StubEventArgs()
        {
            assignerLoader = new LineLoader<IAssignerService>();
            nameLoader = new LineLoader<IServerNameService>();
            // Handlers are attached before SaveOptions starts the loaders, so results from the
            // first search are not missed.
            assignerLoader.pathCache += OnAssignerServicesFound;
            nameLoader.pathCache += OnNameServicesFound;
            connections = new List<ServerConnectionData>();
            localAddresses = GroupSettings.UnregisterOutline("", AddressFamily.InterNetwork);
            SaveOptions(queryID);
            RegisterCommands();
        }

        public static StubEventArgs QuoteStub
        {
            get
            {
                return instance.Value;
            }
        }

        public event EventHandler<ConnectionListEventArgs> cancelList;

        private void RegisterCommands()
        {
            DatabaseSite dir;

            // The same DatabaseSite instance is registered and then given the STOp and STArt
            // commands, which map to the static wrappers below.
            Singleton<DatabaseScope>.Instance.ConnectStore(dir = new DatabaseSite("Connectivity", "Connectivity commands."));
            dir.SelectIcon(new ToolbarOptions("STOp", "Stop discovery threads.", QuoteDeployment));
            dir.SelectIcon(new ToolbarOptions("STArt", "Start discovery threads.", ToggleDevice));
        }

        public List<ServerConnectionData> SelectIcon
        {
            get
            {
                lock (syncRoot)
                {
                    // Returns a new list of new ServerConnectionData objects built from each
                    // entry, so callers can change what they get without touching the live list.
                    return connections.Select(CopyConnection).ToList();
                }
            }
            private set
            {
                lock (syncRoot)
                {
                    // Replaces the whole list and notifies subscribers while still holding
                    // syncRoot; UpdateServer is the only caller.
                    connections = value;
                    RaiseConnectionsChanged(connections);
                }
            }
        }

        private IList<EndpointDiscoveryMetadata> Services
        {
            get
            {
                lock (services)
                {
                    // The lock is released as soon as the getter returns, so callers that
                    // enumerate must lock services themselves, as SaveDialog does.
                    return services;
                }
            }
        }

        /// <summary>
        /// Exceptions are traced, not rethrown, so a failing restart does not escape the command
        /// handler.
        /// </summary>
        public static void ToggleDevice()
        {
            try
            {
                QuoteStub.SaveOptions(queryID);
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, e.ToString());
            }
        }

        /// <summary>
        /// Like ToggleDevice, this stops both loaders and only traces errors.
        /// </summary>
        public static void QuoteDeployment()
        {
            try
            {
                QuoteStub.UnregisterOutline();
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, e.ToString());
            }
        }

        public void ExtractToolbar()
        {
            Console.WriteLine("Discovered Servers:");
            // Works on a snapshot; the printed index starts at 0, the same indexing that
            // GenerateSelection uses, but the list may change between printing and selecting.
            List<ServerConnectionData> things = SelectIcon;
            int i = 0;

            foreach (ServerConnectionData thing in things)
            {
                Console.WriteLine(
                    "{0}: name={1} islocal={2} Id={3} Addr={4} Status={5}-{6} Cmd={7} Msg={8} ver={9} model={10}",
                    i++,
                    thing.EndpointUserName,
                    thing.IsLocal,
                    thing.InstanceId,
                    thing.Address,
                    thing.ServerStatus,
                    thing.DiscoveryStatus,
                    thing.ServerCommand,
                    thing.StatusMessage,
                    thing.ControlSoftwareVersion,
                    thing.ServerModel);
            }
        }

        public void SaveDialog()
        {
            Console.WriteLine("Discovered Services:");
            // Monitor locks are reentrant, so taking the lock again inside the Services getter on
            // the same thread does not block.
            lock (services)
            {
                foreach (EndpointDiscoveryMetadata meta in Services)
                {
                    Console.WriteLine("{0} {1}", meta.Address.Uri, meta.Version);
                }
            }
        }

        public ServerConnectionData GenerateSelection(int queryID)
        {
            // ElementAtOrDefault returns null for a negative or too-large index instead of
            // throwing, so callers must check for null.
            return SelectIcon.ElementAtOrDefault(queryID);
        }

        /// <summary>
        /// Reads queryID's fields before any check, so a null argument throws here. List.Remove
        /// removes only the first entry that the type's equality treats as equal, and subscribers
        /// are told only when something was actually removed.
        /// </summary>
        public bool CheckForm(ServerConnectionData queryID)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "RemoveConnection: called with '{0}' {1} {2}",
                queryID.EndpointMachineName,
                queryID.ServerStatus,
                queryID.DiscoveryStatus);

            bool removed;
            lock (syncRoot)
            {
                removed = connections.Remove(queryID);
                if (removed)
                {
                    RaiseConnectionsChanged(connections);
                }
            }

            return removed;
        }

        public bool ReduceAssembly(ServerConnectionData queryID)
        {
            lock (syncRoot)
            {
                // Finds the live entry by its Address string rather than by reference, because
                // callers usually hold copies from SelectIcon. Only the five fields below are
                // copied; the name, model, version and discovery status stay as they were.
                ServerConnectionData singleItem = connections.Find(x => x.Address == queryID.Address);
                if (singleItem != null)
                {
                    singleItem.EndpointType = queryID.EndpointType;
                    singleItem.InstanceId = queryID.InstanceId;
                    singleItem.ServerCommand = queryID.ServerCommand;
                    singleItem.ServerStatus = queryID.ServerStatus;
                    singleItem.StatusMessage = queryID.StatusMessage;

                    RaiseConnectionsChanged(connections);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Applies name-service details to the live entry with the same address. The result is true
        /// only when the user name, model or version actually differed, which lets the caller raise
        /// at most one notification. It returns false if the entry has since left the list.
        /// </summary>
        private bool UpdateServerDetails(ServerConnectionData connection, ServerDetails details)
        {
            bool changed = false;

            lock (syncRoot)
            {
                ServerConnectionData connectionData = connections.Find(x => x.Address == connection.Address);
                if (connectionData != null)
                {
                    if ((connectionData.EndpointUserName != details.UserName) ||
                        (connectionData.ServerModel != details.ServerModel) ||
                        (connectionData.ControlSoftwareVersion != details.SoftwareVersion))
                    {
                        connectionData.EndpointUserName = details.UserName;
                        connectionData.ServerModel = details.ServerModel;
                        connectionData.ControlSoftwareVersion = details.SoftwareVersion;
                        changed = true;
                    }
                }
            }

            return changed;
        }

        /// <summary>
        /// Passes each loader its own name, built from the given suffix. The constructor and
        /// ToggleDevice both pass the class constant.
        /// </summary>
        public void SaveOptions(string queryID)
        {
            assignerLoader.ListPane("AssignerService " + queryID);
            nameLoader.ListPane("NameService " + queryID);
        }

        public void UnregisterOutline()
        {
            assignerLoader.Exit();
            nameLoader.Exit();
        }

        /// <summary>
        /// Runs when a name-service search completes. Results are matched to known connections by
        /// host name, and the notification is raised only once, after all hosts are processed.
        /// </summary>
        private void OnNameServicesFound(object sender, FindCompletedEventArgs args)
        {
            try
            {
                // A UserState that is not a list of endpoint metadata, or an empty list, ends the
                // handler without any change.
                List<EndpointDiscoveryMetadata> discoveryResult = args.UserState as List<EndpointDiscoveryMetadata>;
                if (discoveryResult == null)
                {
                    return;
                }
                else if (!(discoveryResult.Any()))
                {
                    return;
                }

                List<EndpointAddress> added = discoveryResult.Select(GetAddress).ToList();
                // Snapshot used only for lookup; UpdateServerDetails writes to the live entry
                // found by address, so changes to this copy list would be lost.
                List<ServerConnectionData> current = SelectIcon;
                bool listChanged = false;

                foreach (EndpointAddress item in added)
                {
                    ServerConnectionData found;
                    // Compares the URI host with EndpointMachineName, so only the first connection
                    // on a given host is updated for each result.
                    found = current.Find(c => c.EndpointMachineName == item.Uri.Host);
                    if (found != null)
                    {
                        ServerDetails details;
                        details = QueryServerDetails(item);
                        // The |= keeps listChanged true once any server has changed, while still
                        // querying every remaining host.
                        listChanged |= UpdateServerDetails(found, details);
                    }
                }

                if (listChanged)
                {
                    lock (syncRoot)
                    {
                        // RaiseConnectionsChanged is always called with syncRoot held, so handlers
                        // see a stable list.
                        RaiseConnectionsChanged(connections);
                    }
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Exception when updating server names", e);
            }
        }

        /// <summary>
        /// Makes three remote calls in order: GetName, GetModel and GetControlSoftwareVersion.
        /// Details are always returned, not exceptions from these calls. After a failure, whatever
        /// was read before it is kept, null strings become empty, and ServerModel keeps its
        /// default. Exceptions from building the factory or channel happen before the try block and
        /// reach the caller's catch.
        /// </summary>
        private ServerDetails QueryServerDetails(EndpointAddress endpoint)
        {
            var address = new EndpointAddress(endpoint.Uri, EndpointIdentity.CreateSpnIdentity(""));
            
            var details = new ServerDetails();
            bool s = false;

            NetTcpBinding binding = new NetTcpBinding { Security = { Mode = SecurityMode.None } };
            var factory = new ChannelFactory<IServerNameService>(binding, address);
            IServerNameService handle = factory.CreateChannel();

            try
            {
                details.UserName = handle.GetName();
                details.ServerModel = handle.GetModel(); 
                details.SoftwareVersion = handle.GetControlSoftwareVersion();

                ((IClientChannel)handle).Close(new TimeSpan(0, 0, 5));
                factory.Close();
                s = true;
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "Exception when trying to update server details {0}", e);
                if (details.UserName == null)
                {
                    details.UserName = "";
                }

                if (details.SoftwareVersion == null)
                {
                    details.SoftwareVersion = "";
                }
            }
            finally
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "UpdateServerName: updating server details with '{0}'", details);
                // Abort, unlike Close, does not wait on the remote side, so a failed call does not
                // hold up the discovery callback.
                if (!s)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0,
                    "UpdateServerName: Error during execution of IServerNameService call to address {0}", endpoint);

                    ((IClientChannel)handle).Abort(); 
                    factory.Abort();
                }
            }

            return details;
        }

        /// <summary>
        /// Reconciles the cached service list with a completed assigner search, treating endpoints
        /// as equal when their Address strings match, and then rebuilds the connections.
        /// </summary>
        private void OnAssignerServicesFound(object sender, FindCompletedEventArgs args)
        {
            try
            {
                List<EndpointDiscoveryMetadata> source2 = args.UserState as List<EndpointDiscoveryMetadata>;
                if (source2 == null)
                {
                    return;
                }

// the easy way: remove everything in old that is not in new
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(services, ref lockTaken);
                    // Example: cached {A, B} and new {B, C} give rem = {A} and add = {C}, leaving
                    // {B, C}.
                    List<EndpointDiscoveryMetadata> rem = services.Where(data => !source2.Exists(x => x.Address.ToString() == data.Address.ToString())).ToList();
// add everything in new, that is not already in old
                    List<EndpointDiscoveryMetadata> add = source2.Where(metadata => !IsKnownService(metadata)).Distinct().ToList();
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "old={0} new={1} rem={2} add={3}",
                        services.Count,
                        source2.Count,
                        rem.Count,
                        add.Count);

                    if (rem.Count > 0)
                    {
                        foreach (EndpointDiscoveryMetadata metadata2 in rem)
                        {
                            services.Remove(metadata2);
                            traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateServices called: Removed item: " + metadata2.Address.Uri);
                        }
                    }

                    if (add.Count > 0)
                    {
                        foreach (EndpointDiscoveryMetadata metadata3 in add)
                        {
                            traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateServices called: trying to Add item: " + metadata3.Address.Uri);
                            if (!(services.Exists(x => x.Address.ToString() == metadata3.Address.ToString())))
                            {
                                services.Add(metadata3);
                                traceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateServices called: Added item: " + metadata3.Address.Uri);
                            }
                        }
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(services);
                    }
                }

                // Called after the services lock is released, so the syncRoot-then-services order
                // in UpdateServer cannot deadlock against this handler.
                UpdateServer();
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, e.ToString());
            }
        }

        /// <summary>
        /// Rebuilds the connection list from the cached services, comparing the services' Address
        /// strings with ServerConnectionData.Address. It holds syncRoot for the whole rebuild, so
        /// reading SelectIcon again on this thread does not block.
        /// </summary>
        protected void UpdateServer()
        {
            bool s = false;
            try
            {
                Monitor.Enter(syncRoot, ref s);
                {
                    List<ServerConnectionData> current = SelectIcon;
                    List<EndpointDiscoveryMetadata> actual;
                    IEnumerable<ServerConnectionData> deleted;
                    IEnumerable<EndpointDiscoveryMetadata> added;
                    IEnumerable<ServerConnectionData> rediscovered;
                    lock (services)
                    {
                        // Works on a copy of the services, so the three sets below are computed
                        // from one consistent view.
                        actual = services.ToList();
                        if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
                        {
                            actual.ForEach(TraceServiceEndpoint);
                        }

// This takes care of removed and off-line connections.
                        deleted = (from data in current
                                   where !actual.Exists(delegate(EndpointDiscoveryMetadata item)
                                   {
                                       return (item.Address.ToString() == data.Address);
                                   })
                                   select data).ToList();
// This takes care of previous connections and newly discovered servers
                        added = actual.Where(delegate(EndpointDiscoveryMetadata item)
                        {
                            return !(current.Exists(delegate(ServerConnectionData data)
                            {
                                return (data.Address == item.Address.ToString());
                            }));
                        }).ToList();

                        // Only entries that are both back in the services list and currently
                        // Offline count as rediscovered.
                        rediscovered = (from data in current
                                        where actual.
                                             Exists(delegate(EndpointDiscoveryMetadata item)
                                                    {
                                                        return (item.Address.ToString() == data.Address) &&
                                                               (data.DiscoveryStatus == ServerDiscoveryStatus.Offline);
                                                    })
                                        select data).ToList();
                    }

                    foreach (ServerConnectionData data2 in deleted)
                    {
                        // Example: current A (known status) and B (status Unknown), with neither
                        // still discovered: A is kept but marked Offline, and B is dropped from
                        // the list.
                        if (data2.ServerStatus != ServerConnectionStatus.Unknown)
                        {
                            data2.DiscoveryStatus = ServerDiscoveryStatus.Offline;
                            traceSource.TraceEvent(TraceEventType.Information, 0, "UpdateConnections: Setting {0} offline.", data2.Address);
                        }
                        else
                        {
                            traceSource.TraceEvent(TraceEventType.Information, 0, "UpdateConnections: Removing: {0}.", data2.Address);
                            // Removes from the snapshot list, not from the enumerated set, so the
                            // loop is unaffected.
                            current.Remove(data2);
                        }
                    }

                    foreach (EndpointDiscoveryMetadata metadata2 in added)
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0, "UpdateConnections: Discovered: {0}.", metadata2.Address.Uri);
                        // New entries start Online with an Unknown component type;
                        // CreateConnection fills in the address and local flag.
                        current.Add(CreateConnection(metadata2));
                    }

                    foreach (ServerConnectionData data3 in rediscovered)
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0, "UpdateConnections: Rediscovered: {0}.", data3.Address);
                        data3.DiscoveryStatus = ServerDiscoveryStatus.Online;
                    }

                    if (deleted.Any() || added.Any() || rediscovered.Any())
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0, "UpdateConnections: added={0} removed={1} changed={2}",
                            added.Count(), deleted.Count(), rediscovered.Count());
                    }

                    // Assigning the rebuilt list always raises cancelList, even when nothing was
                    // added, removed or rediscovered.
                    SelectIcon = current;
                }
            }
            finally
            {
                if (s)
                {
                    Monitor.Exit(syncRoot);
                }
            }
        }

        private void RaiseConnectionsChanged(List<ServerConnectionData> list)
        {
            // Copies the delegate into a local first, so a handler removed between the null check
            // and the call cannot cause a NullReferenceException.
            EventHandler<ConnectionListEventArgs> handler = cancelList;
            var node = new List<EndpointConnectionData>();
            if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                list.ForEach(TraceConnection);
            }

            list.ForEach(delegate(ServerConnectionData item)
            {
                // Subscribers receive new objects built from each entry, typed as
                // EndpointConnectionData, so they never hold references into the live list.
                node.Add(new ServerConnectionData(item));
            });

            if (handler != null)
            {
                handler(this, new ConnectionListEventArgs(node));
            }
        }

        private ServerConnectionData CreateConnection(EndpointDiscoveryMetadata metadata)
        {
            ServerConnectionData connectionData;
            // Address stores the full endpoint address string, the same form that UpdateServer
            // compares against. The machine name comes from the URI host.
            var connectionData1 = new ServerConnectionData(ComponentType.Unknown, metadata.Address.Uri.Host) { Address = metadata.Address.ToString(), DiscoveryStatus = ServerDiscoveryStatus.Online, IsLocal = IsLocalHost(metadata.Address.Uri.Host) };
            connectionData = connectionData1;
            return connectionData;
        }

        /// <summary>
        /// Lowercases the host first, so "LOCALHOST" matches. A literal IP counts as local only if
        /// it is among localAddresses; otherwise the host is local if it is "localhost" or equals
        /// the machine's DNS host name, ignoring case.
        /// </summary>
        private bool IsLocalHost(string host)
        {
            host = host.ToLower();
            IPAddress display;
            var enabled = false;

            if (IPAddress.TryParse(host, out display))
            {
                enabled = localAddresses.Contains(display);
            }

            var clarified = (host == "localhost" || host == Dns.GetHostName().ToLower()) ? true : enabled;
            return clarified;
        }

        private static ServerConnectionData CopyConnection(ServerConnectionData connection)
        {
            return new ServerConnectionData(connection);
        }

        private static EndpointAddress GetAddress(EndpointDiscoveryMetadata metadata)
        {
            return metadata.Address;
        }

        private bool IsKnownService(EndpointDiscoveryMetadata metadata)
        {
            // Matches on the Address string, the same key used by both reconciliation loops; the
            // caller holds the services lock.
            return services.Exists(delegate(EndpointDiscoveryMetadata x) { return x.Address.ToString() == (metadata.Address.ToString()); });
        }

        private static void TraceServiceEndpoint(EndpointDiscoveryMetadata metadata)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "UpdateConnections: Service endpoint: {0}", metadata.Address.Uri);
        }

        private static void TraceConnection(ServerConnectionData connection)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "ConnChange for {0}", connection);
        }

        private static StubEventArgs CreateInstance()
        {
            return new StubEventArgs();
        }

        /// <summary>
        /// Holds the three values read by QueryServerDetails; its ToString gives
        /// "model:name:version", which appears in the trace.
        /// </summary>
        internal class ServerDetails
        {
            public ServerDetails()
            {
            }

            private string userName;

            public string UserName
            {
                get
                {
                    return userName;
                }

                set
                {
                    userName = value;
                }
            }

            private Model serverModel;

            public Model ServerModel
            {
                get
                {
                    return serverModel;
                }

                set
                {
                    serverModel = value;
                }
            }

            private string softwareVersion;

            public string SoftwareVersion
            {
                get
                {
                    return softwareVersion;
                }

                set
                {
                    softwareVersion = value;
                }
            }

            public override string ToString()
            {
                return ServerModel + ":" + UserName + ":" + SoftwareVersion;
            }
        }
    }
}
