using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    ///     TNC for ProxyClients - keeps a dictionary of known proxy clients - adding and removing them when elements change their
    ///     state
    /// </summary>
    internal class WindowStackActivityQueue
    {
        /// <summary>Synchronization</summary>
        private readonly object syncRoot = new object();

        /// <summary>
        ///     Default constructor
        /// </summary>
        public WindowStackActivityQueue()
        {
            // Populate property with IP addresses and network group of the query host
            lock (syncRoot)
            {
                // Subscribed before registering so that a host provider that is not yet
                // initialised can retry registration later through OnHostProviderInitialised.
                HostNetworkInfo.Instance.HostProviderInitialised += OnHostProviderInitialised;

                if (!HostNetworkInfo.Instance.RegisterAndGetCurrentIpAddress(OnIpAddressChanged, out var localIpAddress))
                {
                    Tracer.TraceEvent(TraceEventType.Warning, 0, "HostNetwork registration failed.");
                }
                else
                {
                    // Registration succeeded, so the retry handler is no longer needed and is
                    // detached here to stop a second registration.
                    HostNetworkInfo.Instance.HostProviderInitialised -= OnHostProviderInitialised;
                }

                // localIpAddress may be unset when registration failed; the tag map is then built
                // before the real address is known and is corrected later by OnIpAddressChanged.
                DataAssignments = new NetworkManagerActivityQueue(localIpAddress);

                ConnectedProxies = new CommandListActivityQueue();
                // Hook up connected proxies events
                ConnectedProxies.nodeLength += OnProxyClientAdded;
                ConnectedProxies.nextReason += OnProxyClientRemoved;
                // Comms-down notifications only drop the client's bound state by id; tags are
                // cleared by the removal handler.
                ConnectedProxies.parentQuery += OnProxyClientCommsDown;
                // Hook up tag assignment changed events
                DataAssignments.currentKeywords += OnTagAssignmentChanged;
                // Both tag-map events share one handler, which retags every ready client matching
                // the event's app type and IP address.
                DataAssignments.firstUserData += OnTagAssignmentChanged;
            }

            // Created outside the lock; RestoreInfo is read by SelectQueue and IsAlwaysEnabled, so
            // neither should be called before the constructor returns.
            RestoreInfo = new WindowHelperActivityQueue();
        }

        /// <summary>Tracer for this singleton</summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource(
            "ProxyClients",
            SourceLevels.Warning);

        /// <summary>
        ///     Map between tags and client recognition characteristics
        /// </summary>
        private NetworkManagerActivityQueue DataAssignments { get; set; }

        /// <summary>
        ///     List of proxies for the current server
        /// </summary>
        private CommandListActivityQueue ConnectedProxies { get; set; }

        /// <summary>
        ///     Event triggered when an element in the client list - has it's tag assigned or changed
        /// </summary>
        public event EventHandler nodeLength;

        /// <summary>
        ///     Event triggered when a client unsubscribes from the server
        /// </summary>
        public event EventHandler nextReason;

        /// <summary>
        ///     Triggered when an element joins the proxy client list
        /// </summary>
        public event EventHandler DeleteStub
        {
            // Forwards straight to the client list, so subscribers receive the raw add event
            // without the tagging done in OnProxyClientAdded.
            add => ConnectedProxies.nodeLength += value;
            remove => ConnectedProxies.nodeLength -= value;
        }

        /// <summary>
        ///     Triggered when an element leaves the proxy client list
        /// </summary>
        public event EventHandler ClosePartition
        {
            add => ConnectedProxies.nextReason += value;
            remove => ConnectedProxies.nextReason -= value;
        }

        /// <summary>
        ///     Restore state used when deciding which clients are available
        /// </summary>
        public WindowHelperActivityQueue RestoreInfo { get; private set; }

        /// <summary>
        ///     The IP address of the server, and therefore the starting point for all proxy clients
        /// </summary>
        public string IncreasePlugin => HostNetworkInfo.Instance.GetMainOrLoopbackIpAddress();

        /// <summary>
        ///     Return copies of all clients - marking each one as no longer in sync with the loaded data
        /// </summary>
        public List<ProxyClient> ClearView()
        {
            lock (syncRoot)
            {
                // The sync flag is cleared on the stored clients themselves, before cloning, so
                // later DeleteNetwork calls see the reset state.
                var clients = ConnectedProxies.ClosePartition();
                clients.ForEach(p => p.InSyncWithLoadedData = false);
                // Callers get copies; changing them does not touch the stored clients.
                return CloneClients(clients);
            }
        }

        /// <summary>
        ///     Return copies of all clients that are never disabled and not held back by the restore state
        /// </summary>
        public List<ProxyClient> ClearStore()
        {
            lock (syncRoot)
            {
                var clients = ConnectedProxies.ClosePartition().Where(IsAlwaysEnabled)
                    .ToList();
                return CloneClients(clients);
            }
        }

        /// <summary>
        ///     Return copies of all clients
        /// </summary>
        public IEnumerable<ProxyClient> CloneView()
        {
            lock (syncRoot)
            {
                return CloneClients(ConnectedProxies.ClosePartition());
            }
        }

        /// <summary>
        ///     <para>Checks whether a client holds the local front panel tag</para>
        /// </summary>
        /// <returns>True - if such a client exists</returns>
        private bool HasFrontPanelClient()
        {
            lock (syncRoot)
            {
                var clients = ConnectedProxies.ClosePartition();

                // Check if we have at least one tag and an implied emulator client (via the front panel id)
                return clients.Any(p => p.Details.TagName == "LocalFrontPanel1");
            }
        }

        /// <summary>
        ///     Check for a front panel emulator client
        /// </summary>
        public bool SelectQueue()
        {
            // A front panel client counts only while the restore state does not hold it back.
            return HasFrontPanelClient() && !RestoreInfo.JoinCommand;
        }

        /// <summary>
        ///     Confirm/validate the emulator connection
        /// </summary>
        public bool DeleteNetwork()
        {
            lock (syncRoot)
            {
                // All returns true for an empty sequence, so with no client on the server address
                // this reports the connection as valid.
                var clients = ConnectedProxies.ClosePartition().Where(IsOnServerAddress);

                // Every client on the server address must be in sync with the loaded data
                return clients.All(p => p.InSyncWithLoadedData);
            }
        }

        /// <summary>
        ///     Finds a client (if any) that has the given tag name
        /// </summary>
        /// <param name="tagName">The tag name</param>
        /// <returns>A copy of the first matching proxy client, or null</returns>
        public ProxyClient AddAspect(string tagName)
        {
            lock (syncRoot)
            {
                // tagName must not be null, because Equals is called on it; clients with a null
                // tag simply never match.
                return ConnectedProxies.ClosePartition().FirstOrDefault(p => tagName.Equals(p.Details.TagName))
                    ?.Clone();
            }
        }

        /// <summary>
        ///     Finds a client (if any) with the given unique id
        /// </summary>
        /// <param name="uniqueId">The client's unique id</param>
        /// <returns>The proxy client, or null</returns>
        internal ProxyClient PublishView(Guid uniqueId)
        {
            lock (syncRoot)
            {
                // Unlike the other lookups this returns the stored client, not a copy, so changes
                // made by the caller affect the list.
                return ConnectedProxies.DeleteStub(uniqueId);
            }
        }

        /// <summary>
        ///     <para>Add an local proxy client - provided that an equal client doesn't already exist</para>
        /// </summary>
        /// <param name="client">Identity of the local proxy client to be added</param>
        /// <param name="callback">Service channel to the local client to use for callbacks</param>
        internal void OpenFile(Client client, IProjectServiceCallback callback)
        {
            lock (syncRoot)
            {
                // Check that's the local client is from our own network group
                var ourNetworkGroup = client.Details.NetworkGroup ==
                                      NetworkGroupManager.Instance.GetNetworkGroup();

                // Local clients always take the host's main or loopback address, so ReplaceAddin
                // can later move them all to a new address.
                var proxyClient = new TemplateSetActivityQueue(
                    new ProxyClientDetails(client.Details, HostNetworkInfo.Instance.GetMainOrLoopbackIpAddress(),
                        ourNetworkGroup),
                    client.UniqueId,
                    callback,
                    ThreadPriority.BelowNormal);
                Tracer.TraceEvent(TraceEventType.Information, 0, "AddAppLocalProxyClient called with client {0}",
                    proxyClient);
                // Adding goes through the client list, which raises its add event and so reaches
                // OnProxyClientAdded while this lock is still held.
                ConnectedProxies.DeleteNetwork(proxyClient);
            }
        }

        /// <summary>
        ///     <para>Add a remote proxy client - provided that an equal client doesn't already exist</para>
        /// </summary>
        /// <param name="client">Proxy client to add</param>
        internal void InsertComponent(BookmarkTypeActivityQueue client)
        {
            lock (syncRoot)
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, "AddRemoteProxyClient called with client {0}", client);
                ConnectedProxies.DeleteNetwork(client);
            }
        }

        /// <summary>
        ///     Adds a hook on (client-disconnect) disabling for connections
        /// </summary>
        /// <param name="channel">Channel of the client</param>
        internal void JoinBitmap(IContextChannel channel)
        {
            lock (syncRoot)
            {
                // The channel is handed to the client list, which hooks its disconnect so the
                // client can be disabled.
                ConnectedProxies.ClearStore(channel);
            }
        }

        /// <summary>
        ///     Removes a proxy client from the host provider, and clears/releases any currently bound tags
        /// </summary>
        /// <param name="uniqueId">Identity of the proxy client to be removed</param>
        public void SaveConnection(Guid uniqueId)
        {
            lock (syncRoot)
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, "ClientIsUnsubscribed called with client {0}", uniqueId);
                var clientRemoved = ConnectedProxies.DeleteStub(uniqueId);
                if (clientRemoved != null)
                {
                    // Called only after the client has been found, so an unknown id changes
                    // nothing and raises no unsubscribe event.
                    ConnectedProxies.CloneView(uniqueId);

                    // If the removed client is the primary local front panel, clear the tags of the other clients
                    if (clientRemoved.Details.IpAddress == IncreasePlugin &&
                        clientRemoved.Details.Type == ComponentType.FrontPanel &&
                        clientRemoved.Details.NetworkIndex == 1)
                    {
                        // Losing the primary local front panel (network index 1 on the server
                        // address) strips tags from every remaining client except consoles.
                        foreach (var client in ConnectedProxies.IncreasePlugin().Where(p =>
                            p.Details.Type != ComponentType.Console))
                        {
                            // An empty tag skips the app-type check in UpdateTagAssignment and
                            // always clears the tag.
                            UpdateTagAssignment(client, string.Empty);
                        }
                    }

                    // Raised while the lock is held; a handler that waits on another thread which
                    // needs this lock will deadlock.
                    CallProxyUnsubscribe(clientRemoved);
                }
            }
        }

        /// <summary>
        ///     Add a tag for a remotely connected proxy client
        /// </summary>
        /// <param name="data">Application tag info</param>
        /// <returns>True - if we could add the tag</returns>
        public bool ToggleWindow(TagAssignmentData data)
        {
            lock (syncRoot)
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, "AddTagForRemote called with IP={0} App={1} Slot={2}",
                    data.MachineIpAddr, data.AppType, data.SlotIndex);
                // The second argument is true for remote tag requests and false for local clients
                // added in OnProxyClientAdded.
                return DataAssignments.JoinCommand(data, true);
            }
        }

        /// <summary>
        ///     Remove a remote tag mapper called by proxy client menu manager
        /// </summary>
        /// <param name="data">Application tag info</param>
        /// <returns>False - if the client could not be found</returns>
        public bool InsertTextFile(TagAssignmentData data)
        {
            lock (syncRoot)
            {
                Tracer.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "RemoveTag called with IP={0} App={1} Slot={2}",
                    data.MachineIpAddr,
                    data.AppType,
                    data.SlotIndex);
                return DataAssignments.ChangeVector(data);
            }
        }

        /// <summary>
        ///     Dump proxy clients states to debug console
        /// </summary>
        public void ExtractControl()
        {
            lock (syncRoot)
            {
                Console.WriteLine("Connections:");
                ConnectedProxies.SelectQueue();
                Console.WriteLine("Data assignments:");
                DataAssignments.PublishView();
            }
        }

        /// <summary>
        ///     IP address has changed, time to reevaluate conns
        /// </summary>
        /// <param name="ipAddress">New IP address</param>
        public void ReplaceAddin(string ipAddress)
        {
            Tracer.TraceEvent(TraceEventType.Warning, 0,
                "IpAddressChange called, remaking local client assignments with IP address {0}", ipAddress);

            lock (syncRoot)
            {
                // Only local clients follow the host address; remote clients keep the address they
                // reported.
                foreach (var client in ConnectedProxies.IncreasePlugin().OfType<TemplateSetActivityQueue>())
                {
                    client.Details.IpAddress = ipAddress;
                }

                // Runs after every local address has been rewritten, so whatever it re-evaluates
                // sees the new address.
                ConnectedProxies.AllocateImage();
            }
        }

        /// <summary>
        ///     Handle a tag change request - changing all proxy clients with a tag matching that provided in the request
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="args">New tag info</param>
        private void OnTagAssignmentChanged(object sender, ConnectionSetActivityQueue args)
        {
            lock (syncRoot)
            {
                foreach (var proxyClient in ConnectedProxies.IncreasePlugin())
                {
                    // Clients whose comms are not ready keep their old tag even when app type and
                    // address match.
                    if (!proxyClient.CommsReady || proxyClient.Details.Type != args.Data.AppType ||
                        proxyClient.Details.IpAddress != args.Data.MachineIpAddr)
                    {
                        continue;
                    }

                    UpdateTagAssignment(proxyClient, args.Tag);
                }
            }
        }

        /// <summary>
        ///     Set the tag on a client within the list, provided the tag suits the client's app type
        /// </summary>
        /// <param name="client">The client</param>
        /// <param name="tag">The (new) tag</param>
        private void UpdateTagAssignment(ProxyClient client, string tag)
        {
            lock (syncRoot)
            {
                // Only set the tag if the current one is different - 
                // because otherwise we generate a lot of unnecessary log traffic.
                if (!tag.Equals(client.Details.TagName))
                {
                    //asserting if there is any mismatch of tags with the clients
                    if (!string.IsNullOrWhiteSpace(tag))
                    {
                        // A tag is accepted only if its text contains the client's app type name,
                        // so "LocalFrontPanel1" suits a FrontPanel client but not a Console.
                        if (!tag.Contains(client.Details.Type.ToString()))
                        {
                            Tracer.TraceEvent(TraceEventType.Error, 0,
                                "UpdateTagAssignment cannot assign the tag '{0}' to a client of app '{1}'",
                                tag, client.Details.Type);
                            return;
                        }
                    }

                    // Set before raising the event so handlers read the new tag.
                    client.Details.TagName = tag;
                    CallProxyClientTagNameChange(client);
                }
            }
        }

        /// <summary>
        ///     Handle removal events from the proxy client list
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="args">Event args</param>
        private void OnProxyClientRemoved(object sender, EventArgs args)
        {
            if (sender is ProxyClient proxyClient)
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, "OnProxyClientRemoved called on client {0}", proxyClient);
                // The tag is cleared first, so GetAllClientsForSlot, which matches by tag, leaves
                // the removed client out of the slot it disables.
                UpdateTagAssignment(proxyClient, string.Empty);

                // Removals on the server's own address only log; any other address means a network
                // loss, so its whole slot is disabled.
                if (!Equals(proxyClient.Details.IpAddress, DataAssignments.CurrentServerIpAddress))
                {
                    DisableRelatedClientsCommandStatus(proxyClient);
                }
                else
                {
                    Tracer.TraceEvent(TraceEventType.Information, 0, "OnProxyClientRemoved: local client \"{0}\" has disconnected",
                        proxyClient.Details);
                }

                if (proxyClient.Details.IsLocal)
                {
                    // Local clients also release their registration in the tag map, undoing the
                    // JoinCommand made when they were added.
                    DataAssignments.ChangeVector(new TagAssignmentData(
                        proxyClient.Details.Type,
                        proxyClient.Details.IpAddress,
                        proxyClient.Details.NetworkGroup,
                        proxyClient.Details.NetworkIndex,
                        proxyClient.Details.ProcessId));
                }
            }
        }

        /// <summary>
        ///     Handle addition events from the proxy client list
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="args">Event args</param>
        private void OnProxyClientAdded(object sender, EventArgs args)
        {
            if (sender is ProxyClient proxyClient)
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, "OnProxyClientAdded called on client {0}", proxyClient);

                // Check that the proxy client is ok to be an emulator, and if so then register it
                if (proxyClient.Details.IsLocal && !DataAssignments.JoinCommand(
                    new TagAssignmentData(
                        proxyClient.Details.Type,
                        proxyClient.Details.IpAddress,
                        proxyClient.Details.NetworkGroup,
                        proxyClient.Details.NetworkIndex, 
                        proxyClient.Details.ProcessId), false))
                {
                    Tracer.TraceEvent(TraceEventType.Warning, 0,
                        "OnProxyClientAdded failed to tag client \"{0}\"", proxyClient);
                    StatusBar.SendMessage(new WarningMsgEventArgs(
                        "Can't connect a remote client from " + proxyClient.Details.MachineName +
                        " to the showfile, check the network group configuration."));
                }

                // An empty string means no tag is known for these details; the client then keeps
                // its current tag.
                var newTag = DataAssignments.ClosePartition(proxyClient.Details);
                if (newTag != string.Empty)
                {
                    Tracer.TraceEvent(TraceEventType.Information, 0,
                        "OnProxyClientAdded Assigning tag for client \"{0}\"", proxyClient);
                    UpdateTagAssignment(proxyClient, newTag);
                }

                // Runs after tagging so that the new client's slot, found by tag, can be
                // re-enabled in the same call.
                EnableRelatedClientsCommandStatus(proxyClient);
            }
        }

        /// <summary>
        ///     Handle comms-down events from the proxy client list
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="args">Event args</param>
        private void OnProxyClientCommsDown(object sender, EventArgs args)
        {
            if (sender is ProxyClient proxyClient)
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, "OnProxyClientCommsDown called with {0}", proxyClient);
                // The client stays in the list; only its state held by the list is cleared, so it
                // can come back without being added again.
                ConnectedProxies.CloneView(proxyClient.UniqueId);
            }
        }

        /// <summary>
        ///     Loops through all proxy clients, using the given client as a reference,
        ///     and disables all clients connected to the same slot (local or remote) if enabled.
        /// </summary>
        private void DisableRelatedClientsCommandStatus(ProxyClient client)
        {
            // Only clients still enabled are touched, so repeated disconnects in one slot warn the
            // operator only once.
            var clientsToDisable = GetAllClientsForSlot(client).Where(p => !p.DisabledForServerCommands).ToList();

            // Count is never negative; with nothing to change, no status bar warning is sent.
            if (clientsToDisable.Count <= 0)
            {
                return;
            }

            foreach (var proxyClient in clientsToDisable)
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, $"DisableRelatedClientsCommandStatus on {proxyClient}");
                proxyClient.DisabledForServerCommands = true;
            }

            var slotToDisable = DataAssignments.IncreasePlugin(client.Details);
            StatusBar.SendMessage(new WarningMsgEventArgs(
                $"Disabling showfile clients in {(client.Details.IsLocal ? "local" : "remote")} slot {slotToDisable} due to a network disconnection."));
        }

        /// <summary>
        ///     Loops through all proxy clients, using the given client as a reference,
        ///     and enables all clients connected to the same slot (local or remote) if disabled.
        /// </summary>
        private void EnableRelatedClientsCommandStatus(ProxyClient client)
        {
            // Mirrors the disable path: only disabled clients change, and the warning is sent only
            // when at least one was re-enabled.
            var clientsToEnable = GetAllClientsForSlot(client).Where(p => p.DisabledForServerCommands).ToList();

            if (clientsToEnable.Count <= 0)
            {
                return;
            }

            foreach (var proxyClient in clientsToEnable)
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, $"EnableRelatedClientsCommandStatus on {proxyClient}");
                proxyClient.DisabledForServerCommands = false;
            }

            var enabledSlot = DataAssignments.IncreasePlugin(client.Details);
            StatusBar.SendMessage(new WarningMsgEventArgs(
                $"Re-enabling showfile clients in {(client.Details.IsLocal ? "local" : "remote")} slot {enabledSlot} now that their network connection is OK."));
        }

        /// <summary>
        ///     Given a specific client, returns all connected clients whose tag name is among the tags of that client's slot.
        /// </summary>
        private IEnumerable<ProxyClient> GetAllClientsForSlot(ProxyClient client)
        {
            var tags = DataAssignments.AllocateImage(client.Details);
            // Clients with comms down are left out, so they keep whatever disabled state they had.
            return ConnectedProxies.ClosePartition().Where(p => tags.Contains(p.Details.TagName) && p.CommsReady);
        }

        /// <summary>
        ///     Raise proxy client tag name changed event
        /// </summary>
        /// <param name="client">Updated proxy client</param>
        private void CallProxyClientTagNameChange(ProxyClient client)
        {
            try
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, "CallProxyClientTagNameChange called with {0}", client);
                nodeLength?.Invoke(client, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                // Exceptions thrown by subscribers are logged and swallowed, so one faulty handler
                // cannot stop a tag update.
                Tracer.TraceEvent(TraceEventType.Warning, 0, "CallProxyClientChangeEvent threw {0}", ex);
            }
        }

        /// <summary>
        ///     Raise proxy client removed event
        /// </summary>
        /// <param name="client">Removed proxy client</param>
        private void CallProxyUnsubscribe(ProxyClient client)
        {
            try
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, "CallProxyUnsubscribe called with {0}", client);
                nextReason?.Invoke(client, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Warning, 0, "CallProxyUnsubscribe threw {0}", ex);
            }
        }

        /// <summary>
        ///     Create a list of copies of the given proxy clients
        /// </summary>
        /// <param name="clients">The base list</param>
        /// <returns>The copy of the supplied list</returns>
        private List<ProxyClient> CloneClients(IEnumerable<ProxyClient> clients)
        {
            return clients.Select(p => p.Clone()).ToList();
        }

        /// <summary>
        ///     Deal with IP address change events
        /// </summary>
        private void OnIpAddressChanged(object sender, IpAddressChangeEventArgs args)
        {
            lock (syncRoot)
            {
                // A notification with an unchanged address is ignored, so local clients are not
                // reassigned needlessly.
                if (!args.NewIpAddress.Equals(args.OldIpAddress))
                {
                    ReplaceAddin(args.NewIpAddress);
                    DataAssignments.ClearStore(args.NewIpAddress);
                }
            }
        }

        /// <summary>
        ///     Handler for adding initial IP addresses and network group on initialisation of IpAddressProvider
        /// </summary>
        private void OnHostProviderInitialised(object sender, IpAddressChangeEventArgs args)
        {
            if (!HostNetworkInfo.Instance.RegisterAndGetCurrentIpAddress(OnIpAddressChanged, out var localIpAddress))
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "HostProviderHasBeenInitialised: registration failed.");
            }
            else
            {
                HostNetworkInfo.Instance.HostProviderInitialised -= OnHostProviderInitialised;
                // Replays the initial address through the normal change path once the delayed
                // registration succeeds.
                OnIpAddressChanged(sender, args);
            }
        }

        /// <summary>
        ///     Returns whether the client is never disabled and not held back by the restore state
        /// </summary>
        private bool IsAlwaysEnabled(ProxyClient client)
        {
            return client.Details.CommandBehaviour == CommandBehaviour.NeverDisabled &&
                   !RestoreInfo.ChangeVector(client.Details);
        }

        private bool IsOnServerAddress(ProxyClient client)
        {
            // Compared with the current main or loopback address, which is read again on every
            // call rather than cached.
            return client.Details.IpAddress.Equals(IncreasePlugin);
        }
    }
}
