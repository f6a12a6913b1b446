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
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// The server object that clients talk to.
    /// OWNS: all connected ProxyClients, <see cref="generatorCache"/> the data assignments
    /// 
    /// Client Data Assignment
    /// - main form can put a tag on a group of clients
    /// - e.g. all clients of type X are set to have tag Y
    /// - backup in DataAssignments
    /// </summary>
    internal class DeviceEditorMemoryResolver
    {
        /// <summary>
        /// data assignments
        /// </summary>
        private ConfigSetMemoryResolver generatorCache;
        /// <summary>
        /// Clients
        /// </summary>
        private TeltanexScopeMemoryResolver lastUri;
        /// <summary>
        /// configured stack memory
        /// </summary>
        private ContextInfoMemoryResolver currentNode;
        /// <summary>
        /// Trace source for logging
        /// </summary>
        private static readonly SeverityTraceSource previousKeywords = new SeverityTraceSource("ProxyClients", SourceLevels.Warning);
        /// <summary>
        /// Lock for object
        /// </summary>
        private readonly object urlInstance = new object();

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceEditorMemoryResolver()
        {
            // The constructor holds the lock while wiring, so an IP change callback raised on
            // another thread waits in CloseStub until generatorCache and the handlers exist.
            lock (urlInstance)
            {
                // This registers CloseStub for later IP changes and returns the address in use
                // now, which seeds the data assignments.
                var networkAddr = Singleton<HostNetworkInfo>.Instance.RegisterAndGetCurrentIpAddress(CloseStub);
                generatorCache = new ConfigSetMemoryResolver(networkAddr);
                lastUri = new TeltanexScopeMemoryResolver();
                lastUri.lastUri += SearchRegistry;
                lastUri.childSession += AttachIcon;
                lastUri.rootGenerator += DeleteImage;
                // Both data assignment events go to the same handler, so every assignment update
                // is pushed to the matching connected clients.
                generatorCache.generatorCache += DisposeIcon;
                generatorCache.lastUri += DisposeIcon;
            }
            // This is created outside the lock; it does not depend on the client or assignment
            // state set up above.
            currentNode = new ContextInfoMemoryResolver();
        }

        /// <summary>
        /// Gets the data assignments
        /// </summary>
        private ConfigSetMemoryResolver DataAssignments
        {
            get { return generatorCache; }
            set { generatorCache = value; }
        }

        /// <summary>
        /// Gets the proxy clients
        /// </summary>
        private TeltanexScopeMemoryResolver ConnectedProxies
        {
            get { return lastUri; }
            set { lastUri = value; }
        }

        /// <summary>
        /// Event raised when a proxy client is updated with tag.
        /// </summary>
        public event EventHandler childSession;

        /// <summary>
        /// Event raised when a proxy client is removed
        /// </summary>
        public event EventHandler rootGenerator;

        /// <summary>
        /// Event raised when a proxy client is added
        /// </summary>
        public event EventHandler JoinVector
        {
            // These add and remove calls are forwarded to the registry event, so subscribers are
            // attached to the registry and not stored here.
            add { ConnectedProxies.lastUri += value; }
            remove { ConnectedProxies.lastUri -= value; }
        }

        /// <summary>
        /// Event raised when a proxy client has comms up
        /// </summary>
        public event EventHandler ListConnection
        {
            // These subscribers share the registry event with AttachIcon and run alongside it.
            add { ConnectedProxies.childSession += value; }
            remove { ConnectedProxies.childSession -= value; }
        }

        /// <summary>
        /// Used to restore a previous configuration
        /// </summary>
        public ContextInfoMemoryResolver RestoreInfo
        {
            get
            {
                return currentNode;
            }
            private set { currentNode = value; }
        }

        /// <summary>
        /// Gets the host ip address
        /// </summary>
        public string RebuildControl
        {
            // This is read on every access rather than cached, so comparisons always use the
            // current address.
            get { return Singleton<HostNetworkInfo>.Instance.GetMainIpAddress(); }
        }

        /// <summary>
        /// Gets all proxy clients
        /// </summary>
        /// <returns>a snapshot of the proxy clients at time of call</returns>
        public List<ProxyClient> DisableRegistry()
        {
            lock (urlInstance)
            {
                var clients = ConnectedProxies.JoinVector();
                // Every live client is marked out of sync before the snapshot is taken. JoinMemory
                // stays false until something sets the flag back.
                clients.ForEach(c => c.InSyncWithLoadedData = false);
                // The caller gets clones, so it can read or change them after the lock is released
                // without touching the registered clients.
                return ChangeGroup(clients);
            }
        }

        /// <summary>
        /// Gets all proxy clients on the host
        /// </summary>
        /// <returns>a snapshot of all proxy clients on this host at the time of call</returns>
        public List<ProxyClient> ViewPartition()
        {
            lock (urlInstance)
            {
                // Only clients whose command behaviour is DataOriginator are kept; the result is
                // cloned like DisableRegistry but the sync flags are left alone.
                var proxies = ConnectedProxies.JoinVector()
                            .Where(client => client.Details.CommandBehaviour ==  ClientDataBehaviour.DataOriginator)
                            .ToList();
                return ChangeGroup(proxies);
            }
        }

        /// <summary>
        /// Gets all proxy clients.
        /// Not thread safe and only to be used if on Client Manager thread
        /// </summary>
        /// <returns>all the proxy clients</returns>
        public IEnumerable<ProxyClient> FindCommand()
        {
            lock (urlInstance)
            {
                // The registry's collection is returned directly, and the lock covers only the
                // call that fetches it.
                return ConnectedProxies.JoinVector();
            }
        }

        /// <summary>
        /// Determines whether [is local master proxy client assigned].
        /// </summary>
        /// <returns>
        /// <c>true</c> if [is local master proxy client assigned]; otherwise, <c>false</c>.
        /// </returns>
        public bool CheckAddin()
        {
            lock (urlInstance)
            {
                // This is an exact, case-sensitive match on this one tag name.
                return ConnectedProxies.JoinVector().Any(x => x.Details.TagName == "LocalFrontPanel1");
            }
        }

        /// <summary>
        /// Determines if all proxy clients are in sync with loaded data
        /// </summary>
        /// <returns>
        /// <c>true</c> if [in sync with loaded data]; otherwise, <c>false</c>.
        /// </returns>
        public bool JoinMemory()
        {
            lock (urlInstance)
            {
                // Only clients on this host's main IP are checked. With no such clients, All
                // returns true.
                return ConnectedProxies.JoinVector().Where(ReduceDomain).All(x => x.InSyncWithLoadedData);
            }
        }

        /// <summary>
        /// Finds a named proxy client
        /// </summary>
        /// <param name="find">tag</param>
        /// <returns>
        /// Named proxy client found, otherwise null
        /// </returns>
        public ProxyClient SaveView(string find)
        {
            lock (urlInstance)
            {
                // A null find throws here. The comparison is ordinal and case-sensitive, and the
                // first match wins if tags repeat.
                return ConnectedProxies.JoinVector().FirstOrDefault(client => find.Equals(client.Details.TagName));
            }
        }

        /// <summary>
        /// Finds a proxy client by ID
        /// </summary>
        /// <param name="guid">client reference</param>
        /// <returns>
        /// null or a proxy
        /// </returns>
        public ProxyClient FindCondition(Guid guid)
        {
            lock (urlInstance)
            {
                return ConnectedProxies.ListProcess(guid);
            }
        }

        /// <summary>
        /// Adds a client with callback function
        /// </summary>
        /// <param name="client">remote client details</param>
        /// <param name="callback">remote client callback interface</param>
        internal void DisposeSelection(Client client, IProjectServiceCallback callback)
        {
            lock (urlInstance)
            {
                // A client counts as local when its network group equals this machine's group.
                var isLocal = client.Details.NetworkGroup == NetworkGroupManager.Instance.GetNetworkGroup();
                // The host IP is read at connect time; ViewAction rewrites it later for this
                // client type only.
                var proxyClient = new TreeNodeSerializerMemoryResolver(new ProxyClientDetails(client.Details, Singleton<HostNetworkInfo>.Instance.GetMainIpAddress(), isLocal), client.UniqueId, callback, ThreadPriority.BelowNormal);
                previousKeywords.TraceEvent(TraceEventType.Information, 0, "AddAppLocalProxyClient called with client {0}", proxyClient);

                // Add client to proxy clients
                ConnectedProxies.JoinMemory(proxyClient);
            }
        }

        /// <summary>
        /// Adds a remote proxy client
        /// </summary>
        /// <param name="client">remote proxy client</param>
        internal void TestEmulator(AssistantTreeMemoryResolver client)
        {
            lock (urlInstance)
            {
                previousKeywords.TraceEvent(TraceEventType.Information, 0, "AddRemoteProxyClient called with client {0}", client);

                // Add client to proxy clients
                ConnectedProxies.JoinMemory(client);
            }
        }

        /// <summary>
        /// Processes a client disconnect
        /// </summary>
        /// <param name="channel">channel disconnected</param>
        internal void OpenWindow(IContextChannel channel)
        {
            lock (urlInstance)
            {
                // The registry handles the disconnect for this channel. Any removal events it
                // raises come back into this class while the lock is still held.
                ConnectedProxies.DisableRegistry(channel);
            }
        }

        /// <summary>
        /// removes a proxy client
        /// </summary>
        /// <param name="client">proxy client</param>
        public void CloneStub(Guid client)
        {
            lock (urlInstance)
            {
                previousKeywords.TraceEvent(TraceEventType.Information, 0, "ClientIsUnsubscribed called with client {0}", client);

                // The client is looked up before removal so its details can still be used after it
                // leaves the registry.
                var proxyClient = ConnectedProxies.ListProcess(client);
                if (proxyClient != null)
                {
                    // Remove the instance
                    ConnectedProxies.ViewPartition(client);

                    // If proxy client removed is a Local Master, clear any assignments
                    if (proxyClient.Details.IpAddress == RebuildControl
                        && proxyClient.Details.Type == ComponentType.Driver
                        && proxyClient.Details.NetworkIndex == 1)
                    {
                        // Servers keep their tags. Every other remaining client gets an empty tag,
                        // and each one that actually changes raises childSession.
                        foreach (var c in ConnectedProxies.ListConnection().Where(p => p.Details.Type != ComponentType.Server))
                        {
                            UncheckFunction(c, string.Empty);
                        }
                    }

                    // Call OnProxyClientRemoved to handle local DataAssignments
                    FreeEmulator(proxyClient);
                }
            }
        }

        /// <summary>
        /// Updates a tag assignment
        /// </summary>
        /// <param name="assign">tag assignment data</param>
        /// <returns>
        /// 	<c>true</c> if updated, otherwise <c>false</c>.
        /// </returns>
        public bool ResolveDomain(TagAssignmentData assign)
        {
            lock (urlInstance)
            {
                previousKeywords.TraceEvent(TraceEventType.Information, 0, "AddTag called with IP={0} App={1} Slot={2}",
                    assign.MachineIpAddr, assign.AppType, assign.SlotIndex);
                // The result reports whether the store accepted the assignment. Matching clients
                // are then updated through DisposeIcon.
                return DataAssignments.ExtractComponent(assign);
            }
        }

        /// <summary>
        /// Removes a tag assignment
        /// </summary>
        /// <param name="assign">tag assignment data</param>
        /// <returns>
        /// 	<c>true</c> if removed, otherwise <c>false</c>.
        /// </returns>
        public bool RemoveVector(TagAssignmentData assign)
        {
            lock (urlInstance)
            {
                previousKeywords.TraceEvent(TraceEventType.Information, 0, "RemoveTag called with App={0} Slot={1}",
                    assign.MachineIpAddr, assign.AppType, assign.SlotIndex);
                // Removal uses the same data shape as assignment, so type, IP, group and slot must
                // match the stored entry.
                return DataAssignments.ListProcess(assign);
            }
        }

        /// <summary>
        /// Prints the status.
        /// </summary>
        public void EnableDialog()
        {
            lock (urlInstance)
            {
                Console.WriteLine("Connections:");
                // The output goes to the console under the lock, so it matches the state at one
                // moment.
                ConnectedProxies.CheckAddin();

                Console.WriteLine("Data assignments:");
                DataAssignments.JoinMemory();
            }
        }

        /// <summary>
        /// Called when IP address changes to clean up associations
        /// </summary>
        /// <param name="newIpAddress">the new IP address</param>
        public void ViewAction(string newIpAddress)
        {
            // The trace is written before the lock is taken. The lock is reentrant, so the call
            // from CloseStub, which already holds it, does not block.
            previousKeywords.TraceEvent(TraceEventType.Warning, 0, "IpAddressChange called, remaking local client assignments with IP address {0}", newIpAddress);
            lock (urlInstance)
            {
                // Only clients of this type, the ones created in DisposeSelection, get the new
                // address. Remote clients keep theirs.
                foreach (var c in ConnectedProxies.ListConnection().OfType<TreeNodeSerializerMemoryResolver>())
                {
                    c.Details.IpAddress = newIpAddress;
                }

                // This runs after the addresses are rewritten, so the registry sees the new
                // values.
                ConnectedProxies.FindCommand();
            }
        }
        #region Data assignment events

        /// <summary>
        /// Called when [finished tag assignment].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EmulatorManagerMemoryResolver"/> instance containing the event data.</param>
        private void DisposeIcon(object sender, EmulatorManagerMemoryResolver e)
        {
            lock (urlInstance)
            {
                // Update matching remote client first
                foreach (var c in ConnectedProxies.ListConnection())
                {
                    // Clients whose comms are not ready are skipped.
                    if (c.CommsReady &&
                        c.Details.Type == e.Data.AppType &&
                        c.Details.IpAddress == e.Data.MachineIpAddr)
                    {
                        // A client is matched by app type and IP. Every match gets the same tag,
                        // including the empty tag when an assignment is removed.
                        UncheckFunction(c, e.Tag);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the data assignment for a client, if the client is contactable
        /// </summary>
        /// <param name="client">the client to update</param>
        /// <param name="tag">the new assignment</param>
        private void UncheckFunction(ProxyClient client, string tag)
        {
            lock (urlInstance)
            {
                // If the tag is unchanged, nothing happens and no event is raised. A null tag
                // throws here.
                if (!tag.Equals(client.Details.TagName))
                {
                    // An empty tag skips the type check, so clearing always succeeds. A non-empty
                    // tag must contain the client's type name. For example, type Driver accepts
                    // "Driver2" but rejects "Server1".
                    if (!String.IsNullOrWhiteSpace(tag) && !tag.Contains(client.Details.Type.ToString()))
                    {
                        previousKeywords.TraceEvent(TraceEventType.Error, 0, "UpdateTagAssignment cannot assign the tag '{0}' to a client of app '{1}'", tag, client.Details.Type);
                        return;
                    }
                    // The tag is set before the event fires, so handlers see the new value.
                    client.Details.TagName = tag;
                    ReduceMethod(client);
                }
            }
        }
        #endregion

        #region Proxy client event

        /// <summary>
        /// Called when [proxy client removed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void AttachIcon(object sender, EventArgs e)
        {
            // This is wired to the registry's childSession event. Senders that are not ProxyClient
            // are ignored.
            ProxyClient proxyClient = sender as ProxyClient;
            if (proxyClient == null)
            {
                return;
            }

            previousKeywords.TraceEvent(TraceEventType.Information, 0, "OnProxyClientRemoved called on client {0}", proxyClient);

            // Remove any slot assignment for ProxyClient (only if there are no clients with that name left)
            UncheckFunction(proxyClient, string.Empty);

            // Delete any data assignment
            if (proxyClient.Details.IsLocal)
            {
                // Only local clients own a stored slot assignment keyed by type, IP, group and
                // index, so only those are deleted.
                DataAssignments.ListProcess(new TagAssignmentData(proxyClient.Details.Type, proxyClient.Details.IpAddress, proxyClient.Details.NetworkGroup, proxyClient.Details.NetworkIndex));
            }
        }

        /// <summary>
        /// Called when [proxy client added].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void SearchRegistry(object sender, EventArgs e)
        {
            ProxyClient proxyClient = sender as ProxyClient;
            if (proxyClient == null)
            {
                return;
            }

            previousKeywords.TraceEvent(TraceEventType.Information, 0, "OnProxyClientAdded called on client {0}", proxyClient);

            // A local client claims a slot assignment from its own details. If the claim fails, it
            // is logged and a warning goes to the status bar, but the client stays connected.
            if (proxyClient.Details.IsLocal)
            {
                if (!DataAssignments.ExtractComponent(new TagAssignmentData(proxyClient.Details.Type, proxyClient.Details.IpAddress, proxyClient.Details.NetworkGroup, proxyClient.Details.NetworkIndex)))
                {
                    previousKeywords.TraceEvent(TraceEventType.Warning, 0, "OnProxyClientAdded failed to tag local client \"{0}\"", proxyClient);

                    // Add a message to the status window
                    PRIRORA.StatusBarLib.StatusBar.SendMessage(
                        new PRIRORA.NetworkTypes.WarningMsgEventArgs(
                            string.Format(
                                "Could not connect a local network group client from {0}, check the network group configurations",
                                proxyClient.Details.MachineName)));
                }
            }

            // An empty string means no stored tag applies to this client.
            var t = DataAssignments.ListConnection(proxyClient.Details);
            if (t != string.Empty)
            {
                previousKeywords.TraceEvent(TraceEventType.Information, 0, "OnProxyClientAdded Assigning tag for client \"{0}\"", proxyClient);
                UncheckFunction(proxyClient, t);
            }
        }

        /// <summary>
        /// Called when [proxy client comms down].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void DeleteImage(object sender, EventArgs e)
        {
            ProxyClient proxyClient = sender as ProxyClient;
            if (proxyClient == null)
            {
                return;
            }

            previousKeywords.TraceEvent(TraceEventType.Information, 0, "OnProxyClientCommsDown starting delayed removal of {0}", proxyClient);

            // Remove client so command line interface is not locked
            ConnectedProxies.ViewPartition(proxyClient.UniqueId);
        }

        /// <summary>
        /// Calls the on proxy client tag name change.
        /// </summary>
        /// <param name="client">The client.</param>
        private void ReduceMethod(ProxyClient client)
        {
            try
            {
                previousKeywords.TraceEvent(TraceEventType.Information, 0, "CallProxyClientTagNameChange called with {0}", client);
                // The delegate is copied to a local first, so an unsubscribe on another thread
                // between the null check and the call cannot cause a null invoke.
                EventHandler handler = childSession;
                if (handler != null)
                {
                    handler(client, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                previousKeywords.TraceEvent(TraceEventType.Warning, 0, "CallProxyClientChangeEvent threw {0}", ex);
            }
        }

        /// <summary>
        /// Calls the on proxy client unsubscribe.
        /// </summary>
        /// <param name="client">The client.</param>
        private void FreeEmulator(ProxyClient client)
        {
            try
            {
                previousKeywords.TraceEvent(TraceEventType.Information, 0, "CallProxyUnsubscribe called with {0}", client);
                EventHandler handler = rootGenerator;

                if (handler != null)
                {
                    handler(client, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                previousKeywords.TraceEvent(TraceEventType.Warning, 0, "CallProxyUnsubscribe threw {0}", ex);
            }
        }

        #endregion

        /// <summary>
        /// Called after locked
        /// </summary>
        /// <see cref="urlInstance"/>
        private List<ProxyClient> ChangeGroup(IEnumerable<ProxyClient> proxies)
        {
            // One clone is made per client. The result is a new list detached from the registry.
            return proxies.Select(p => p.Clone()).ToList();
        }

        /// <summary>
        /// Called when [ip address changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="IpAddressChangeEventArgs"/> instance containing the event data.</param>
        private void CloseStub(object sender, IpAddressChangeEventArgs e)
        {
            lock (urlInstance)
            {
                // Notifications where the address has not actually changed are ignored.
                if (!e.NewIpAddress.Equals(e.OldIpAddress))
                {
                    // Client addresses are updated before the data assignments, so both use the
                    // new IP when the assignments react.
                    ViewAction(e.NewIpAddress);
                    DataAssignments.DisableRegistry(e.NewIpAddress);
                }
            }
        }

        /// <summary>
        /// Determines whether [is from this machine] [the specified arg].
        /// </summary>
        /// <param name="arg">The arg.</param>
        /// <returns>true if local</returns>
        private bool ReduceDomain(ProxyClient arg)
        {
            // A client with a null IpAddress throws here.
            return arg.Details.IpAddress.Equals(RebuildControl);
        }
    }
}
