/*
 * Keeps the set of connected proxy clients and the tag assignments of their app slots consistent,
 * behind one reentrant lock. Clients enter through ReplaceResource, which builds them from app
 * clients using the host's main IP, or through CopyWindow, which takes them ready-made, and they
 * leave through UpdateMenuItem or comms-down events. The handlers wired in the constructor react
 * to each add or remove by joining or releasing a tag assignment, retagging the client and
 * toggling DisabledForServerCommands on clients that share its assignment. Assignment changes flow
 * back from DataAssignments into OnTagAssignmentChanged, which retags each matching live client.
 * Query methods return clones taken while the lock is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Diagnostics;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class AspectTreeDatabaseEditor
    {
        /// <summary>
        /// Guards each access to ConnectedProxies and DataAssignments. lock uses Monitor, which is
        /// reentrant, so nested paths such as UpdateMenuItem calling UpdateTagAssignment, or
        /// OnIpAddressChange calling ExitProcess, take it again on the same thread without
        /// deadlocking.
        /// </summary>
        private readonly object syncRoot = new object();

        public AspectTreeDatabaseEditor()
        {
            lock (syncRoot)
            {
                // Registering returns the current address and subscribes OnIpAddressChange. Only
                // DataAssignments is seeded with this value; ExtractBuilder and IsLocalClient read
                // the main address again on each call.
                var ipAddress = Singleton<HostNetworkInfo>.Instance.RegisterAndGetCurrentIpAddress(OnIpAddressChange);

                DataAssignments = new EmulatorDictionaryDatabaseEditor(ipAddress);
                ConnectedProxies = new IconResolverDatabaseEditor();

                // Each store notification is mapped to one handler: client added, client removed
                // and client comms down from the client set, and both assignment events from
                // DataAssignments to OnTagAssignmentChanged.
                ConnectedProxies.variableHandle += OnProxyClientAdded;
                ConnectedProxies.idAvailable += OnProxyClientRemoved;
                ConnectedProxies.addressAvailable += OnProxyClientCommsDown;
                DataAssignments.firstLog += OnTagAssignmentChanged;
                DataAssignments.timerHandle += OnTagAssignmentChanged;
            }

            // Created after the lock is released and takes no part in the handlers wired above.
            RestoreInfo = new FileProviderDatabaseEditor();
        }

        /// <summary>
        /// With the switch at Warning, the Information traces in this class are filtered out and
        /// only the Warning and Error traces are written.
        /// </summary>
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("ProxyClients", SourceLevels.Warning);

        private EmulatorDictionaryDatabaseEditor DataAssignments { get; set; }

        private IconResolverDatabaseEditor ConnectedProxies { get; set; }

        /// <summary>
        /// Raised by CallProxyClientTagNameChange, with the client as sender, only when
        /// UpdateTagAssignment actually stores a different tag.
        /// </summary>
        public event EventHandler variableHandle;

        /// <summary>
        /// Raised by CallProxyUnsubscribe, with the client as sender, at the end of UpdateMenuItem.
        /// </summary>
        public event EventHandler idAvailable;

        /// <summary>
        /// Subscribers are attached directly to the client set's own event, the same one
        /// OnProxyClientAdded handles, so they get its sender rather than a clone.
        /// </summary>
        public event EventHandler DisconnectStub
        {
            add { ConnectedProxies.variableHandle += value; }
            remove { ConnectedProxies.variableHandle -= value; }
        }

        /// <summary>
        /// Same forwarding for the removal event that OnProxyClientRemoved handles.
        /// </summary>
        public event EventHandler TestEmulator
        {
            add { ConnectedProxies.idAvailable += value; }
            remove { ConnectedProxies.idAvailable -= value; }
        }

        public FileProviderDatabaseEditor RestoreInfo { get; private set; }

        /// <summary>
        /// Not cached, so it follows address changes reported by the host info singleton.
        /// </summary>
        public string ExtractBuilder => Singleton<HostNetworkInfo>.Instance.GetMainIpAddress();

        /// <summary>
        /// Clears InSyncWithLoadedData on the live clients before cloning, so the clones carry
        /// false too and PublishEditor returns false while any local client stays unmarked.
        /// </summary>
        public List<ProxyClient> CloneQueue()
        {
            lock (syncRoot)
            {
                var clients = ConnectedProxies.TestEmulator();
                clients.ForEach(c => c.InSyncWithLoadedData = false);

                return CloneClients(clients);
            }
        }

        public List<ProxyClient> DisconnectToolbox()
        {
            lock (syncRoot)
            {
                // Only clients whose command behaviour is DataOriginator are kept.
                List<ProxyClient> formerServerClients = ConnectedProxies.TestEmulator().Where(c => c.Details.CommandBehaviour == ClientDataBehaviour.DataOriginator).ToList();
                return CloneClients(formerServerClients);
            }
        }

        public IEnumerable<ProxyClient> UncheckConnection()
        {
            lock (syncRoot)
            {
                return CloneClients(ConnectedProxies.TestEmulator());
            }
        }

        public bool ProcessDrive()
        {
            lock (syncRoot)
            {
                // Exact, case-sensitive match on the literal tag name.
                return ConnectedProxies.TestEmulator().Any(c => c.Details.TagName == "LocalFrontPanel1");
            }
        }

        public bool PublishEditor()
        {
            lock (syncRoot)
            {
                // Only clients on the host's main IP are checked; with no local clients, All
                // returns true.
                return ConnectedProxies.TestEmulator().Where(IsLocalClient).All(c => c.InSyncWithLoadedData);
            }
        }

        public ProxyClient GenerateStore(string tagName)
        {
            lock (syncRoot)
            {
                // tagName must not be null because Equals is called on it; returns a clone of the
                // first match, or null when none matches.
                return ConnectedProxies.TestEmulator().FirstOrDefault(c => tagName.Equals(c.Details.TagName))
                    ?.Clone();
            }
        }

        internal ProxyClient SaveTreeNode(Guid clientId)
        {
            lock (syncRoot)
            {
                // Unlike the query methods, this hands back the entry from the client set without
                // cloning it.
                return ConnectedProxies.DisconnectStub(clientId);
            }
        }

        internal void ReplaceResource(Client appClient, IProjectServiceCallback callback)
        {
            lock (syncRoot)
            {
                // Create a new ProxyClient and ProxyClientDetails to hold the given client's attributes
                var isRemote = appClient.Details.NetworkGroup == NetworkGroupManager.Instance.GetNetworkGroup();
                // The flag passed in is true when the app client's network group equals the group
                // from NetworkGroupManager. The host's main IP stamped here is what ExitProcess
                // rewrites on an address change.
                var details = new ProxyClientDetails(appClient.Details, Singleton<HostNetworkInfo>.Instance.GetMainIpAddress(), isRemote);
                var client = new ActivatorCollectionDatabaseEditor(details, appClient.UniqueId, callback, ThreadPriority.BelowNormal);

                traceSource.TraceEvent(TraceEventType.Information, 0, "AddAppLocalProxyClient called with client {0}",
                    client);

                // Add the new proxy client
                ConnectedProxies.GenerateStore(client);
            }
        }

        /// <summary>
        /// Unlike ReplaceResource, the client arrives already built and is added as it is.
        /// </summary>
        internal void CopyWindow(ConfigHelperDatabaseEditor remoteClient)
        {
            lock (syncRoot)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "AddRemoteProxyClient called with client {0}",
                    remoteClient);

                // Add the new proxy client
                ConnectedProxies.GenerateStore(remoteClient);
            }
        }

        internal void AddEmulator(IContextChannel channel)
        {
            lock (syncRoot)
            {
                // The channel is handed straight to the client set; no tags or assignments change
                // here.
                ConnectedProxies.DisconnectToolbox(channel);
            }
        }

        public void UpdateMenuItem(Guid clientId)
        {
            lock (syncRoot)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "ClientIsUnsubscribed called with client {0}",
                    clientId);

                // Looked up before removal so its details are still available for the checks below
                // and for the unsubscribe event.
                ProxyClient client = ConnectedProxies.DisconnectStub(clientId);
                if (client != null)
                {
                    ConnectedProxies.UncheckConnection(clientId);
                    // Only a Server client on the host's main IP with network index 1 triggers the
                    // clear. UpdateTagAssignment skips clients whose tag already equals the empty
                    // string and raises variableHandle for each one it clears.
                    if (client.Details.IpAddress == ExtractBuilder
                        && client.Details.Type == ComponentType.Server
                        && client.Details.NetworkIndex == 1)
                    {
                        // The client was a server command host, so iterate through all other clients
                        // and clear their server command host settings
                        foreach (var proxyClient in
                            ConnectedProxies.ExtractBuilder().Where(c => c.Details.Type != ComponentType.Monitor))
                        {
                            UpdateTagAssignment(proxyClient, string.Empty);
                        }
                    }
                    // Raised last, after removal and any tag clearing, so subscribers see the
                    // final state.
                    CallProxyUnsubscribe(client);
                }

            }
        }

        public bool ReducePlugin(TagAssignmentData data)
        {
            lock (syncRoot)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0,
                    "AddTagForRemote called with IP={0} App={1} Slot={2}", data.MachineIpAddr, data.AppType,
                    data.SlotIndex);

                // Passes true where OnProxyClientAdded passes false for a local client; the
                // store's result goes back to the caller unchanged.
                return DataAssignments.JoinCondition(data, true);
            }
        }

        public bool SortPartition(TagAssignmentData data)
        {
            lock (syncRoot)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "RemoveTag called with App={0} Slot={1}",
                    data.MachineIpAddr, data.AppType, data.SlotIndex);

                // The same store call OnProxyClientRemoved makes when releasing a local client's
                // assignment.
                return DataAssignments.SortStream(data);
            }
        }

        public void GeneratePage()
        {
            lock (syncRoot)
            {
                Console.WriteLine("Connections:");
                ConnectedProxies.PublishEditor();

                Console.WriteLine("Data assignments:");
                DataAssignments.ReplaceResource();
            }
        }

        public void ExitProcess(string ipAddress)
        {
            // Traced before the lock is taken, so the log line is written even while another
            // thread holds it.
            traceSource.TraceEvent(TraceEventType.Warning, 0,
                "IpAddressChange called, remaking local client assignments with IP address {0}",
                ipAddress);

            lock (syncRoot)
            {
                // Only ActivatorCollectionDatabaseEditor entries, the kind ReplaceResource builds
                // with the host IP, get the new address; ProcessDrive runs once after all of them
                // are updated.
                foreach (ActivatorCollectionDatabaseEditor client in ConnectedProxies.ExtractBuilder().OfType<ActivatorCollectionDatabaseEditor>())
                {
                    client.Details.IpAddress = ipAddress;
                }

                ConnectedProxies.ProcessDrive();

            }
        }

        private void OnTagAssignmentChanged(object sender, SelectionScopeDatabaseEditor e)
        {
            lock (syncRoot)
            {
                foreach (var client in ConnectedProxies.ExtractBuilder())
                {
                    // A notification for one app type on one machine retags only the ready clients
                    // of that type at that address; clients whose comms aren't ready keep their
                    // old tag.
                    if (client.CommsReady
                        && client.Details.Type == e.Data.AppType && client.Details.IpAddress == e.Data.MachineIpAddr)
                    {
                        UpdateTagAssignment(client, e.Tag);
                    }
                }
                return;
            }
        }

        private void UpdateTagAssignment(ProxyClient client, string tag)
        {
            lock (syncRoot)
            {
                // tag must not be null. An equal tag returns without raising any event.
                if (!tag.Equals(client.Details.TagName))
                {
                    // Tag is different
                    if (!string.IsNullOrWhiteSpace(tag))
                    {
                        // A substring check on the type name: a Server client accepts a tag like
                        // "Server2" but rejects "Monitor1", logging an error and keeping the old
                        // tag. Blank tags skip the check, so an empty string always clears.
                        if (!tag.Contains(client.Details.Type.ToString()))
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0,
                                "UpdateTagAssignment cannot assign the tag '{0}' to a client of app '{1}'",
                                tag, client.Details.Type);
                            return;
                        }
                    }

                    client.Details.TagName = tag;
                    // The event is raised only after the new tag is stored, so handlers read the
                    // updated name.
                    CallProxyClientTagNameChange(client);
                }

            }
        }

        private void OnProxyClientRemoved(object sender, EventArgs e)
        {
            // The handler doesn't take syncRoot itself; UpdateTagAssignment takes it for the tag
            // clear. Steps run in order: clear tag, disable related clients, release the local
            // assignment.
            var client = sender as ProxyClient;
            if (client != null)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "OnProxyClientRemoved called on client {0}",
                    client);


                UpdateTagAssignment(client, string.Empty);


                // A client at DataAssignments.CurrentServerIpAddress only gets a log line; any
                // other address disables command status on the clients sharing its assignment.
                if (!Equals(client.Details.IpAddress, DataAssignments.CurrentServerIpAddress))
                {
                    DisableRelatedClientsCommandStatus(client);
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0,
                        "OnProxyClientRemoved: local client \"{0}\" has disconnected", client.Details);
                }

                if (client.Details.IsLocal)
                {
                    // Built from the same five fields OnProxyClientAdded uses to join, so the
                    // release matches the earlier join.
                    DataAssignments.SortStream(new TagAssignmentData(client.Details.Type, client.Details.IpAddress,
                        client.Details.NetworkGroup, client.Details.NetworkIndex, client.Details.ProcessId));
                }
            }
        }

        private void OnProxyClientAdded(object sender, EventArgs e)
        {
            var client = sender as ProxyClient;
            if (client != null)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "OnProxyClientAdded called on client {0}",
                    client);

                // Tag the client if it's local
                if (client.Details.IsLocal && !DataAssignments.JoinCondition(new TagAssignmentData(client.Details.Type,
                        client.Details.IpAddress,
                        client.Details.NetworkGroup, client.Details.NetworkIndex, client.Details.ProcessId), false))
                {
                    traceSource.TraceEvent(TraceEventType.Warning, 0,
                        "OnProxyClientAdded failed to tag client \"{0}\"", client);
                    StatusBar.SendMessage(
                        new WarningMsgEventArgs("Can't connect a remote client from " + client.Details.MachineName +
                                                " to the showfile, check the network group configuration.",
                            MsgAssignerArgs.StatusMessageDuration.SS_MSG_LAST_FOREVER, default(Guid)));
                }

                // Now assign a tag to the client, if needed
                var tag = DataAssignments.TestEmulator(client.Details);
                // An empty string from the store means no tag applies, and the client is left as
                // it is.
                if (tag != string.Empty)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0,
                        "OnProxyClientAdded Assigning tag for client \"{0}\"", client);
                    UpdateTagAssignment(client, tag);
                }

                // Check client's command status
                EnableRelatedClientsCommandStatus(client);
            }
        }

        private void OnProxyClientCommsDown(object sender, EventArgs e)
        {
            var client = sender as ProxyClient;
            if (client != null)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "OnProxyClientCommsDown called with {0}", client);

                // The same removal call UpdateMenuItem makes, but with no tag clearing and no
                // unsubscribe event.
                ConnectedProxies.UncheckConnection(client.UniqueId);
            }
        }

        private void DisableRelatedClientsCommandStatus(ProxyClient removedClient)
        {
            // Disable command status on all clients having the same IP address & app type as the removed one
            var clientList = GetRelatedClients(removedClient).Where(c => c.DisabledForServerCommands == false).ToList();

            if (clientList.Count > 0)
            {
                foreach (ProxyClient client in clientList)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0,
                        $"DisableRelatedClientsCommandStatus on {client}");
                    client.DisabledForServerCommands = true;
                }

                var slotIndex = DataAssignments.ExtractBuilder(removedClient.Details);
                StatusBar.SendMessage(
                    new WarningMsgEventArgs(
                        $"Disabling showfile clients in {(removedClient.Details.IsLocal ? "local" : "remote")} slot {slotIndex} due to a network disconnection.",
                        MsgAssignerArgs.StatusMessageDuration.SS_MSG_LAST_FOREVER, default(Guid)));
            }
        }

        private void EnableRelatedClientsCommandStatus(ProxyClient addedClient)
        {
            // Mirror of the disable path: only disabled clients are flipped back, and the message
            // is sent only when at least one changed.
            var clientList = GetRelatedClients(addedClient).Where(c => c.DisabledForServerCommands == true).ToList();

            if (clientList.Count > 0)
            {
                foreach (ProxyClient client in clientList)
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0,
                        $"EnableRelatedClientsCommandStatus on {client}");
                    client.DisabledForServerCommands = false;
                }

                var slotIndex = DataAssignments.ExtractBuilder(addedClient.Details);
                StatusBar.SendMessage(
                    new WarningMsgEventArgs(
                        $"Re-enabling showfile clients in {(addedClient.Details.IsLocal ? "local" : "remote")} slot {slotIndex} now that their network connection is OK.",
                        MsgAssignerArgs.StatusMessageDuration.SS_MSG_LAST_FOREVER, default(Guid)));
            }
        }

        private IEnumerable<ProxyClient> GetRelatedClients(ProxyClient client)
        {
            // The store returns the tags belonging to this client's assignment. The Where below is
            // deferred; both callers force it with ToList.
            var rvbTags = DataAssignments.ProcessDrive(client.Details);
            return ConnectedProxies.TestEmulator().Where(c => rvbTags.Contains(c.Details.TagName) && c.CommsReady);
        }

        /// <summary>
        /// A handler that throws is logged at Warning level and swallowed, so a subscriber
        /// cannot abort a tag update that is part-way through.
        /// </summary>
        private void CallProxyClientTagNameChange(ProxyClient client)
        {
            try
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "CallProxyClientTagNameChange called with {0}",
                    client);
                variableHandle?.Invoke(client, EventArgs.Empty);
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "CallProxyClientChangeEvent threw {0}", e);
            }
        }

        /// <summary>
        /// Like the tag-change raiser, a throwing handler is logged and swallowed, so
        /// UpdateMenuItem still finishes.
        /// </summary>
        private void CallProxyUnsubscribe(ProxyClient client)
        {
            try
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "CallProxyUnsubscribe called with {0}", client);
                idAvailable?.Invoke(client, EventArgs.Empty);
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "CallProxyUnsubscribe threw {0}", e);
            }
        }

        private List<ProxyClient> CloneClients(IEnumerable<ProxyClient> clients)
        {
            // Clone all the proxy clients, so that they don't get disposed when the original 
            // client entries are removed by remote cleint disconnect events
            return clients.Select(c => c.Clone()).ToList();
        }

        private void OnIpAddressChange(object sender, IpAddressChangeEventArgs e)
        {
            lock (syncRoot)
            {
                // NewIpAddress must not be null. Equal addresses are ignored; otherwise the
                // clients are updated first and the assignments second.
                if (!e.NewIpAddress.Equals(e.OldIpAddress))
                {
                    ExitProcess(e.NewIpAddress);
                    DataAssignments.DisconnectToolbox(e.NewIpAddress);
                }
            }
        }

        private bool IsLocalClient(ProxyClient client)
        {
            // IpAddress must not be null; the main address is read afresh on each call.
            return client.Details.IpAddress.Equals(ExtractBuilder);
        }
    }
}
