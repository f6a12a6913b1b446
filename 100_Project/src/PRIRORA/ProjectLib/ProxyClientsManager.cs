namespace PRIRORA.ProjectLib
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;

    using PRIRORA.NetworkDatabaseLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkUtils;
    using PRIRORA.Severity;
    using PRIRORA.StatusBarLib;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// A container that holds a collection of ProxyClient instances, and exposes events when new client instance is added or removed
    /// </summary>
    internal class ProxyClientsManager 
    {
        /// <summary>
        /// The trace source for this class
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProxyClients", SourceLevels.Warning);
        /// <summary>
        /// Guards ConnectedProxies, DataAssignments and client details. Every public accessor and
        /// the tag and IP handlers take it, so lists are never read while a handler is changing
        /// them.
        /// </summary>
        private readonly object syncObject = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="ProxyClientsManager"/> class.
        /// </summary>
        public ProxyClientsManager()
        {
            lock (this.syncObject)
            {
                // Subscribe before trying to register, so a host provider that is not ready yet
                // can still call back once it finishes initialising.
                HostNetworkInfo.Instance.HostProviderInitialised += this.HostProviderHasBeenInitialised;
                string ipAddress;
                // If registration fails, ipAddress is still passed on below as whatever the call
                // left in it, and the HostProviderInitialised subscription stays in place to retry
                // later.
                if (!HostNetworkInfo.Instance.RegisterAndGetCurrentIpAddress(
                        this.OnIpAddressChanged,
                        out ipAddress))
                {
                    trace.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "HostNetwork registration failed.");
                }
                else
                {
                    // Registration worked, so the deferred retry through
                    // HostProviderHasBeenInitialised is no longer needed.
                    HostNetworkInfo.Instance.HostProviderInitialised -= this.HostProviderHasBeenInitialised;
                }

                // DataAssignments must exist before the list handlers below are attached, because
                // OnProxyClientAdded and OnProxyClientRemoved use it right away.
                this.DataAssignments = new ClientDataAssignments(ipAddress);
                
                this.ConnectedProxies = new ProxyClientConnections();
                // These handlers are attached before any caller can subscribe through the public
                // ProxyClientAdded and ProxyClientRemoved events. So tags are applied or cleared
                // in these handlers before outside subscribers run, as long as ProxyClientConnections raises
                // its handlers in subscription order.
                this.ConnectedProxies.activeNames += this.OnProxyClientAdded;
                this.ConnectedProxies.colorEnabled += this.OnProxyClientRemoved;
                this.ConnectedProxies.reasonInstance += this.OnProxyClientCommsDown;
                
                // One handler serves both add and remove. The new tag text in the event args
                // decides the result, and an empty tag clears the client.
                this.DataAssignments.AppTagAdded += this.OnAppTagChanged;
                this.DataAssignments.AppTagRemoved += this.OnAppTagChanged;
            }

            this.RestoreInfo = new GroupStreamDriveConverter();
        }

        /// <summary>
        /// Add or remove local client tags if an IP address change occurs
        /// </summary>
        private ClientDataAssignments DataAssignments { get; set; }

        /// <summary>
        /// Gets the contained client instances
        /// </summary>
        private ProxyClientConnections ConnectedProxies { get; set; }

        /// <summary>
        /// Occurs when the tag name of a client has changed
        /// </summary>
        public event EventHandler ProxyClientTagNameChanged;

        /// <summary>
        /// Occurs when a client is unsubscribed from the container
        /// </summary>
        public event EventHandler ProxyClientUnsubscribed;

        /// <summary>
        /// Occurs when a new client is added to the container
        /// </summary>
        public event EventHandler ProxyClientAdded
        {
            // Subscribers are forwarded straight to the inner ProxyClientConnections, so the sender they get
            // is the ProxyClient itself and not this manager.
            add
            {
                this.ConnectedProxies.activeNames += value;
            }

            remove
            {
                this.ConnectedProxies.activeNames -= value;
            }
        }

        /// <summary>
        /// Occurs when a client is removed from the container
        /// </summary>
        public event EventHandler ProxyClientRemoved
        {
            add
            {
                this.ConnectedProxies.colorEnabled += value;
            }

            remove
            {
                this.ConnectedProxies.colorEnabled -= value;
            }
        }

        /// <summary>
        /// Gets the record of client restores
        /// </summary>
        internal GroupStreamDriveConverter RestoreInfo
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the currently active IP address for this machine
        /// </summary>
        public string CurrentIpAddress => HostNetworkInfo.Instance.GetMainOrLoopbackIpAddress();

        /// <summary>
        /// Gets a collection of all client instances formatted for serialization, which are currently contained
        /// </summary>
        /// <returns>Returns the client as an asset collection</returns>
        public List<ProxyClient> GetClientsForSerialization()
        {
            lock (this.syncObject)
            {
                List<ProxyClient> allContainedClients = this.ConnectedProxies.GetReadyAssignedClients();
                // Every live client is marked out of sync before it is copied. After a
                // serialization snapshot, AreLocalClientsInSync returns false until each local
                // client is flagged in sync again.
                allContainedClients.ForEach(x => x.InSyncWithLoadedData = false);
                // Callers get clones, so changes they make never reach the stored clients.
                return CopyClients(allContainedClients);
            }
        }

        /// <summary>
        /// Gets the collection of all active command client instances which hold no tag data
        /// </summary>
        /// <returns>Returns the client as an asset collection</returns>
        public List<ProxyClient> GetActiveCommandClients()
        {
            lock (this.syncObject)
            {
                List<ProxyClient> activeCommandClients =
                    this.ConnectedProxies.GetReadyAssignedClients()
                    .Where(this.IsActiveCommandClient).ToList();

                return CopyClients(activeCommandClients);
            }
        }

        /// <summary>
        /// Gets a collection of all client instances in the container
        /// </summary>
        /// <returns>Returns the client as an asset collection</returns>
        public IEnumerable<ProxyClient> GetClients()
        {
            lock (this.syncObject)
            {
                return CopyClients(this.ConnectedProxies.GetReadyAssignedClients());
            }
        }

        /// <summary>
        /// Returns whether this object instance contains a client tagged as the first local front panel
        /// </summary>
        /// <returns>Returns true if there is such a client, returns false otherwise</returns>
        private bool HasLocalFrontPanel()
        {
            lock (this.syncObject)
            {
                // The tag text must match exactly, with the same case. A client tagged any other
                // way does not count as the local front panel.
                return this.ConnectedProxies.GetReadyAssignedClients().Any(cl => cl.Details.TagName == "LocalFrontPanel1");
            }
        }

        /// <summary>
        /// Check if there is a client tagged as the first local front panel while no restore is in progress.
        /// </summary>
        /// <returns>Returns true if there is such a client and no restore is in progress, returns false otherwise.</returns>
        public bool HasLocalFrontPanelWithoutCommandData()
        {
            // Takes the lock only through HasLocalFrontPanel. RestoreInfo is read outside the lock.
            return this.HasLocalFrontPanel() && !this.RestoreInfo.DisposeGroup;
        }

        /// <summary>
        /// Check if all local clients in the container are in sync with the loaded data
        /// </summary>
        /// <returns>True if all the local clients in the container are in sync. False for otherwise.</returns>
        public bool AreLocalClientsInSync()
        {
            lock (this.syncObject)
            {
                // With no local clients, All returns true, so an empty set counts as in sync.
                return this.ConnectedProxies.GetReadyAssignedClients().Where(IsLocalClient).All(j => j.InSyncWithLoadedData);
            }
        }

        /// <summary>
        /// A function that determines which clients are to be included in the filter for GetActiveCommandClients
        /// </summary>
        /// <param name="proxyClient">Reference to a client instance which is to be evaluated</param>
        /// <returns>Returns true if the client is active and has no restore attempt recorded, false otherwise</returns>
        private bool IsActiveCommandClient(ProxyClient proxyClient)
        {
            // Command clients with a restore attempt recorded are left out.
            return proxyClient.Details.CommandBehaviour == ClientDataBehaviour.DataOriginator
                   && !this.RestoreInfo.QuoteActivity(proxyClient.Details);
        }

        /// <summary>
        /// Check if there is a client in the container that is tagged with the specified tag name.
        /// </summary>
        /// <param name="tagName">The matching tag name of the client</param>
        /// <returns>The client with the matching tag name if there is such client exists, null otherwise</returns>
        public ProxyClient GetClientByTag(string tagName)
        {
            lock (this.syncObject)
            {
                // tagName must not be null, because Equals is called on it. A client with a null
                // TagName just fails to match.
                ProxyClient client = this.ConnectedProxies.GetReadyAssignedClients().FirstOrDefault(cl => tagName.Equals(cl.Details.TagName));

                return client?.Clone();
            }
        }

        /// <summary>
        /// Gets a ProxyClient instance
        /// </summary>
        /// <param name="clientId">A Guid for the client, see UniqueId</param>
        /// <returns>Returns the client instance with a matching reference, or null if not</returns>
        internal ProxyClient GetClient(Guid clientId)
        {
            lock (this.syncObject)
            {
                // Returns the stored instance, not a clone. This is internal, so callers here can
                // change the live client directly.
                return this.ConnectedProxies.GetProxyClientFromGuid(clientId);
            }
        }

        /// <summary>
        /// Add a CLI client into this object instance.
        /// </summary>
        /// <param name="cliClient">The CLI client</param>
        /// <param name="eventListener">The notification endpoint for the client</param>
        internal void AddLocalProxyClient(Client cliClient, IProjectServiceCallback eventListener)
        {
            lock (this.syncObject)
            {
                // A client counts as local only if its network group equals this host's group.
                // Only local clients get tags added automatically in OnProxyClientAdded.
                bool isLocal = cliClient.Details.NetworkGroup == NetworkGroupManager.Instance.GetNetworkGroup();
                ProxyClient proxyClient = new LocalProxyClient(
                    new ProxyClientDetails(cliClient.Details, HostNetworkInfo.Instance.GetMainOrLoopbackIpAddress(), isLocal),
                    cliClient.UniqueId,
                    eventListener,
                    ThreadPriority.BelowNormal);

                trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "AddAppLocalProxyClient called with client {0}",
                    proxyClient);
                // Adding raises ProxyClientAdded while still holding the lock. OnProxyClientAdded
                // then tags the client and re-enables related clients on this same thread, which
                // works because Monitor locks can be taken again by the thread that holds them.
                this.ConnectedProxies.AddProxyClient(proxyClient);
            }
        }

        /// <summary>
        /// Add a remote client in to the proxy client container. Client added is still in draft mode - GetClientData has not happened.
        /// </summary>
        /// <param name="proxyClient">The Callback references to remote client</param>
        internal void AddRemoteProxyClient(RemoteProxyClient proxyClient)
        {
            lock (this.syncObject)
            {
                trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "AddRemoteProxyClient called with client {0}",
                    proxyClient);
                // The remote client has not supplied its data yet. It is tagged later, when
                // AddTagForRemote raises AppTagAdded.
                this.ConnectedProxies.AddProxyClient(proxyClient);
            }
        }

        /// <summary>
        /// Handles the state change when the proxy client is unsubscribed as a result of a connection loss
        /// </summary>
        /// <param name="channel">The client</param>
        internal void ChannelDisconnected(IContextChannel channel)
        {
            lock (this.syncObject)
            {
                this.ConnectedProxies.FireProxyClientCommsDown(channel);
            }
        }
        
        /// <summary>
        /// Remove the proxy client
        /// </summary>
        /// <param name="clientId">Client id</param>
        public void ClientIsUnsubscribed(Guid clientId)
        {
            lock (this.syncObject)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "ClientIsUnsubscribed called with client {0}", clientId);
                ProxyClient proxyClient = this.ConnectedProxies.GetProxyClientFromGuid(clientId);
                if (proxyClient != null)
                {
                    // remove proxy client first so that visualisation layers can't get hold of it
                    this.ConnectedProxies.RemoveProxyClientWithGuid(clientId);

                    // Only the first front panel on this host counts here. Losing it clears the
                    // tags of every remaining client except servers.
                    if (proxyClient.Details.IpAddress == this.CurrentIpAddress &&
                        proxyClient.Details.Type == ComponentType.FrontPanel &&
                        proxyClient.Details.NetworkIndex == 1)
                    {
                        // Driver is being disconnected. Remote GH receiver showfile clients can no longer verify commands.
                        foreach (var client in this.ConnectedProxies.GetAllClients().Where(c => c.Details.Type != ComponentType.AudioServer))
                        {
                            this.UpdateTagAssignment(client, string.Empty);
                        }
                    }

                    // Unsubscribe listeners run only after the client has left the list and the
                    // tags are cleared. Their exceptions are caught and traced so they cannot undo
                    // that work.
                    this.CallProxyUnsubscribe(proxyClient);
                }
            }
        }

        /// <summary>
        /// Tag a client with an app type and a index
        /// </summary>
        /// <param name="tagAssignmentData">Tag data</param>
        /// <returns>Return true if the assignment/unassignment is successful, otherwise return false.</returns>
        public bool AddTagForRemote(TagAssignmentData tagAssignmentData)
        {
            lock (this.syncObject)
            {
                trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "AddTagForRemote called with IP={0} App={1} Slot={2}",
                    tagAssignmentData.MachineIpAddr,
                    tagAssignmentData.AppType,
                    tagAssignmentData.SlotIndex);
                // The true flag marks this as a remote assignment. OnProxyClientAdded passes false
                // for local clients.
                return this.DataAssignments.AddTag(tagAssignmentData, true);
            }
        }

        /// <summary>
        /// Remove tag from a client with a given app type and index
        /// </summary>
        /// <param name="tagAssignmentData">Tag data</param>
        /// <returns>Return true if the removal is successful, otherwise return false.</returns>
        public bool RemoveTag(TagAssignmentData tagAssignmentData)
        {
            lock (this.syncObject)
            {
                trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "RemoveTag called with IP={0} App={1} Slot={2}",
                    tagAssignmentData.MachineIpAddr,
                    tagAssignmentData.AppType,
                    tagAssignmentData.SlotIndex);
                return this.DataAssignments.RemoveTag(tagAssignmentData);
            }
        }
        
        /// <summary>
        /// Write the connections and the data assignments to the console
        /// </summary>        
        public void Dump()
        {
            lock (this.syncObject)
            {
                Console.WriteLine("Connections:");
                this.ConnectedProxies.DumpClients();
                Console.WriteLine("Data assignments:");
                this.DataAssignments.Dump();
            }
        }

        /// <summary>
        /// Reset the IP address for all the local client.
        /// </summary>
        /// <param name="newIpAddr">The new host IP address</param>
        public void IpAddressChange(string newIpAddr)
        {
            trace.TraceEvent(
                TraceEventType.Warning,
                0,
                "IpAddressChange called, remaking local client assignments with IP address {0}",
                newIpAddr);

            lock (this.syncObject)
            {
                // Only local clients get the new address. Remote clients keep the address of their
                // own machine.
                foreach (LocalProxyClient proxyClient in this.ConnectedProxies.GetAllClients().OfType<LocalProxyClient>())
                {
                    proxyClient.Details.IpAddress = newIpAddr;
                }

                // clean up data assignment for local client with the old IP address.
                this.ConnectedProxies.UpdateLocalClients();
            }
        }

        /// <summary>
        /// Callback to handle an AppTagAdded or AppTagRemoved event from the data assignment container
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">Contains App type and index</param>
        private void OnAppTagChanged(object sender, AppTagEventArgs e)
        {
            // Only clients that are comms-ready and match both the app type and the machine IP are
            // retagged. A client whose comms are not ready keeps its old tag until it is added
            // again.
            lock (this.syncObject)
            {
                ((IEnumerable<ProxyClient>)this.ConnectedProxies.GetAllClients())
                    .Where(cl => cl.CommsReady && cl.Details.Type == e.Data.AppType && cl.Details.IpAddress == e.Data.MachineIpAddr)
                    .ForEach(cl => this.UpdateTagAssignment(cl, e.Tag));
            }
        }

        /// <summary>
        /// Apply the data assignment tag to the proxyclient.
        /// </summary>
        /// <param name="proxyClient">client to be assigned to tag</param>
        /// <param name="tag">tag to be applied</param>
        private void UpdateTagAssignment(ProxyClient proxyClient, string tag)
        {
            lock (this.syncObject)
            {
                // Setting the same tag again does nothing, so no change event is raised twice.
                if (!tag.Equals(proxyClient.Details.TagName))
                {
                    // A non-empty tag must contain the client's component type name. For example,
                    // a tag containing "FrontPanel" can go only to a FrontPanel client. An empty
                    // or whitespace tag always clears the tag.
                    if (!string.IsNullOrWhiteSpace(tag) && !tag.Contains(proxyClient.Details.Type.ToString()))
                    {
                        trace.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "UpdateTagAssignment cannot assign the tag '{0}' to a client of app '{1}'",
                            tag,
                            proxyClient.Details.Type);
                        return;
                    }

                    proxyClient.Details.TagName = tag;
                    this.CallProxyClientTagNameChange(proxyClient);
                }
            }
        }

        /// <summary>
        /// Remove all data assignments for client
        /// </summary>
        /// <param name="sender">The proxy client removed</param>
        /// <param name="e">Event argument - not used</param>
        private void OnProxyClientRemoved(object sender, EventArgs e)
        {
            // This runs on whatever thread removed the client, usually while syncObject is held.
            // UpdateTagAssignment takes the lock again on that same thread.
            if (sender is ProxyClient proxyClient)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "OnProxyClientRemoved called on client {0}", proxyClient);

                // The tag is cleared first, so related-client lookups and listeners no longer see
                // this client under its old tag.
                this.UpdateTagAssignment(proxyClient, string.Empty);

                // Clients on the server's own address skip disabling. Only clients on other
                // machines cause their related clients to be disabled.
                if (!Equals(proxyClient.Details.IpAddress, this.DataAssignments.CurrentServerIpAddress))
                {
                    // lost proxy client might be able to respond against their remote data assignments
                    this.DisableRelatedClientsCommandStatus(proxyClient);
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "OnProxyClientRemoved: local client \"{0}\" has disconnected", proxyClient.Details);
                }

                // Dropping the local assignment lets a reconnect from the same process add a fresh
                // tag.
                if (proxyClient.Details.IsLocal)
                {
                    // set up for link loss disposal of local client tags
                    this.DataAssignments.RemoveTag(new TagAssignmentData(proxyClient.Details.Type, proxyClient.Details.IpAddress, proxyClient.Details.NetworkGroup, proxyClient.Details.NetworkIndex, proxyClient.Details.ProcessId));
                }
            }           
        }

        /// <summary>
        /// Read in show file and get the corresponding data assignment
        /// </summary>
        /// <param name="sender">The proxy client added</param>
        /// <param name="e">Event argument - not used</param>
        private void OnProxyClientAdded(object sender, EventArgs e)
        {
            if (sender is ProxyClient proxyClient)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "OnProxyClientAdded called on client {0}", proxyClient);
                // Remote clients skip this step. Their tags come from AddTagForRemote. A failed
                // local tag still lets the tag lookup and re-enable below run.
                if (proxyClient.Details.IsLocal && !this.DataAssignments.AddTag(
                        new TagAssignmentData(
                            proxyClient.Details.Type,
                            proxyClient.Details.IpAddress,
                            proxyClient.Details.NetworkGroup,
                            proxyClient.Details.NetworkIndex,
                            proxyClient.Details.ProcessId),
                        false))
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "OnProxyClientAdded failed to tag client \"{0}\"", proxyClient);
                    StatusBar.SendMessage(new WarningMsgEventArgs("Can't connect a remote client from " + proxyClient.Details.MachineName + " to the showfile, check the network group configuration."));
                }

                string tag = this.DataAssignments.GetTag(proxyClient.Details);
                // An empty result means there is no assignment for this client, so any tag it
                // already has is kept.
                if (tag != string.Empty)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "OnProxyClientAdded Assigning tag for client \"{0}\"", proxyClient);
                    this.UpdateTagAssignment(proxyClient, tag);
                }

                // This runs even when tagging failed. It only re-enables clients that are
                // currently disabled.
                this.EnableRelatedClientsCommandStatus(proxyClient);
            }
        }

        /// <summary>
        /// Handler when comms down occurs
        /// </summary>
        /// <param name="sender">The proxy client commsdown</param>
        /// <param name="e">Event argument - not used</param>
        private void OnProxyClientCommsDown(object sender, EventArgs e)
        {
            if (sender is ProxyClient proxyClient)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "OnProxyClientCommsDown called with {0}", proxyClient);
                // Removal raises ProxyClientRemoved, so a comms loss goes through the same cleanup
                // as a normal removal.
                lock (this.syncObject)
                {
                    this.ConnectedProxies.RemoveProxyClientWithGuid(proxyClient.UniqueId);
                }
            }
        }

        /// <summary>
        /// Look for all client with same ip and network index when one client command status change. Then broadcast the change to all clients with the same ip and network index.
        /// </summary>
        /// <param name="lostProxyClient">The lost proxy client.</param>
        private void DisableRelatedClientsCommandStatus(ProxyClient lostProxyClient)
        {
            // Only clients that are still enabled are chosen, so a repeat disconnect sends no
            // second status-bar warning.
            List<ProxyClient> consideredRelated = this.GetRelatedClients(lostProxyClient).Where(cl => !cl.DisabledForServerCommands).ToList();
            if (consideredRelated.Count > 0)
            {
                foreach (var proxyClient in consideredRelated)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, $"DisableRelatedClientsCommandStatus on {proxyClient}");
                    proxyClient.DisabledForServerCommands = true;
                }

                // The slot may be null. The message then shows a blank slot number.
                uint? infoIdx = this.DataAssignments.GetSlotIndex(lostProxyClient.Details);

                StatusBar.SendMessage(new WarningMsgEventArgs($"Disabling showfile clients in {(lostProxyClient.Details.IsLocal ? "local" : "remote")} slot {infoIdx} due to a network disconnection."));
            }
        }

        /// <summary>
        /// Look for all client with same ip and network index when one client command status change. Then broadcast the change to all clients with the same ip and network index.
        /// </summary>
        /// <param name="reconnectedProxyClient">The re-connected proxy client.</param>
        private void EnableRelatedClientsCommandStatus(ProxyClient reconnectedProxyClient)
        {
            // Only disabled clients are chosen, so a normal first connect with nothing disabled
            // posts no message.
            List<ProxyClient> consideredRelated = this.GetRelatedClients(reconnectedProxyClient).Where(cl => cl.DisabledForServerCommands).ToList();
            if (consideredRelated.Count > 0)
            {
                foreach (var proxyClient in consideredRelated)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, $"EnableRelatedClientsCommandStatus on {proxyClient}");
                    proxyClient.DisabledForServerCommands = false;
                }

                uint? infoIdx = this.DataAssignments.GetSlotIndex(reconnectedProxyClient.Details);

                StatusBar.SendMessage(new WarningMsgEventArgs($"Re-enabling showfile clients in {(reconnectedProxyClient.Details.IsLocal ? "local" : "remote")} slot {infoIdx} now that their network connection is OK."));
            }
        }

        /// <summary>
        /// Gets the comms-ready clients whose tags are related to the given client
        /// </summary>
        /// <param name="proxyClient">The client whose related clients are looked for</param>
        /// <returns>returns an enumerable of matching clients within the assignment group</returns>
        private IEnumerable<ProxyClient> GetRelatedClients(ProxyClient proxyClient)
        {
            var tags = this.DataAssignments.GetRelatedTags(proxyClient.Details);
            // Evaluated lazily. The Where filter runs when the callers call ToList.
            return this.ConnectedProxies.GetReadyAssignedClients().Where(cl =>
                tags.Contains(cl.Details.TagName) && cl.CommsReady);
        }

        private void CallProxyClientTagNameChange(ProxyClient proxyClient)
        {
            try
            {
                trace.TraceEvent(TraceEventType.Information, 0, "CallProxyClientTagNameChange called with {0}", proxyClient);
                // The delegate is copied to a local first, so a listener unsubscribing at the same
                // moment cannot cause a null call.
                EventHandler eh = this.ProxyClientTagNameChanged;
                if (eh != null)
                {
                    eh(proxyClient, new EventArgs());
                }
            }
            catch (Exception x)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "CallProxyClientChangeEvent threw {0}", x);
            }
        }

        private void CallProxyUnsubscribe(ProxyClient proxyClient)
        {
            try
            {
                trace.TraceEvent(TraceEventType.Information, 0, "CallProxyUnsubscribe called with {0}", proxyClient);
                EventHandler eh = this.ProxyClientUnsubscribed;
                if (eh != null)
                {
                    eh(proxyClient, new EventArgs());
                }
            }
            catch (Exception x)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "CallProxyUnsubscribe threw {0}", x);
            }
        }
        
        /// <summary>
        /// Copies each client instance in a collection copies it and adds it to the other.  This ensures that objects
        /// can be transferred outside the container without fear of object mutation.
        /// </summary>
        /// <param name="clients">Collection containing Client instances</param>
        /// <returns>Returns a list containing the result of copying all client instances</returns>
        private List<ProxyClient> CopyClients(IEnumerable<ProxyClient> clients)
        {
            // Clone depth depends on ProxyClient.Clone. These are new top-level instances.
            return clients.Select(client => client.Clone()).ToList();
        }

        /// <summary>
        /// Callback event handler to handle an IP address changed event having been raised
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">IP address change</param>
        private void OnIpAddressChanged(object sender, IpAddressChangeEventArgs e)
        {
            lock (this.syncObject)
            {
                // Even though we've supposedly already checked for a change, given the asynchronous nature of this
                // there can still be false positives.  As both the new and old addresses are passed into this event, we
                // can do an extra check here
                if (!e.NewIpAddress.Equals(e.OldIpAddress))
                {
                    // Client details are updated before DataAssignments is told about the change.
                    this.IpAddressChange(e.NewIpAddress);
                    this.DataAssignments.IpAddressChanged(e.NewIpAddress);
                }
            }
        }

        /// <summary>
        /// Called when the HostNetworkProvider is initialised
        /// Used to redo the DataAssignment with the newly available IP address
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">IP update event</param>
        private void HostProviderHasBeenInitialised(object sender, IpAddressChangeEventArgs e)
        {
            // Retried each time the provider raises initialisation until registration works. Each
            // failure leaves the subscription in place.
            string ipAddress;
            if (!HostNetworkInfo.Instance.RegisterAndGetCurrentIpAddress(
                    this.OnIpAddressChanged,
                    out ipAddress))
            {
                trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "HostProviderHasBeenInitialised: registration failed.");
                return;
            }

            HostNetworkInfo.Instance.HostProviderInitialised -= this.HostProviderHasBeenInitialised;

            // Replays the event args so assignments are rebuilt with the address that has just
            // become available.
            this.OnIpAddressChanged(sender, e); // trigger an IP address change event
        }

        private bool IsLocalClient(ProxyClient proxyClient)
        {
            // Compares with the current main or loopback address. After an address change, local
            // clients count only once IpAddressChange has rewritten their details.
            return proxyClient.Details.IpAddress.Equals(this.CurrentIpAddress);
        }
    }
}
