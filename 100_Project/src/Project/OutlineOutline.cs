/*
 * Keeps the set of connected proxy clients and their tag names in step with a table of tag
 * assignments kept by machine IP address, app type and slot. Connected clients live in
 * ConnectedProxies, assignments in DataAssignments, and both are only touched under _syncObj. When
 * the resolver reports a client subscribing, a local client is registered in the table, given any
 * stored tag, and its related clients are re-enabled for server commands. When a client
 * unsubscribes, its tag is cleared, related clients may be disabled and a local client's
 * assignment is dropped. Changes of the host IP address rewrite local clients' addresses and the
 * table's server address.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.ProjectLib;
using PRIRORA.ProjectProxyLib;
using PRIRORA.ProtoTypes.GroupAndNetManager;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.ProjectLib.ShowFile.DataUsage;
using System.ServiceModel;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Query methods hand back clones built inside the lock, so callers can enumerate them without
    /// holding _syncObj.
    /// </summary>
    internal class OutlineOutline
    {
        /// <summary>
        /// Trace source used for trace events.
        /// </summary>
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("ProxyClients", SourceLevels.Warning);

        /// <summary>
        /// Single lock for both collaborators; C# lock is reentrant, so methods that already hold
        /// it can call FindPane or AssignTagToProxy, which lock again.
        /// </summary>
        private readonly object _syncObj = new object();

        /// <summary>
        /// Tag assignment table; created with the main interface address, and its
        /// CurrentServerIpAddress decides whether an unsubscribing client disables its related
        /// clients.
        /// </summary>
        private PathConverterOutline DataAssignments
        {
            get;
            set;
        }

        /// <summary>
        /// Live list of connected clients; its subscribe, unsubscribe and comms-down events drive
        /// the handlers below.
        /// </summary>
        private NetworkResolverOutline ConnectedProxies
        {
            get;
            set;
        }

        /// <summary>
        /// Raised with the changed client as sender after its TagName is set, and from inside the
        /// lock.
        /// </summary>
        public event EventHandler ProxyClientTagNameChange;

        /// <summary>
        /// Raised only by FormatOutline, after a found client is removed; separate from the
        /// resolver's own unsubscribe event that BuildMethod forwards.
        /// </summary>
        public event EventHandler ProxyUnsubscribedFromProject;
        
        /// <summary>
        /// Forwards the handler to the resolver's subscribe event, so it runs alongside
        /// OnProxySubscribedToProject.
        /// </summary>
        public event EventHandler ResolveOutline
        {
            add { ConnectedProxies.ProxySubscribedToProject += value; }
            remove { ConnectedProxies.ProxySubscribedToProject -= value; }
        }

        /// <summary>
        /// Forwards to the resolver's unsubscribe event, not to this class's
        /// ProxyUnsubscribedFromProject event.
        /// </summary>
        public event EventHandler BuildMethod
        {
            add { ConnectedProxies.ProxyUnsubscribedFromProject += value; }
            remove { ConnectedProxies.ProxyUnsubscribedFromProject -= value; }
        }

        public AssemblyDesignerOutline RestoreInfo
        {
            get;
            private set;
        }

        /// <summary>
        /// Read anew on each access, so comparisons follow the host's current address.
        /// </summary>
        public string EditTextFile => Singleton<HostNetworkInfo>.Instance.GetMainOrLoopbackIpAddress();

        public OutlineOutline()
        {
            lock (_syncObj)
            {
                // Attached before the registration attempt so that, if registration fails,
                // HostProviderHasBeenInitialised can retry it later; on success it is detached
                // again.
                Singleton<HostNetworkInfo>.Instance.HostProviderInitialised += HostProviderHasBeenInitialised;

                string mainNetworkInterfaceIpAddress;

                if (!Singleton<HostNetworkInfo>.Instance.RegisterAndGetCurrentIpAddress(LocalHostIpAddressChangeHandler, out mainNetworkInterfaceIpAddress))
                {
                    Trace.TraceEvent(TraceEventType.Warning, 0, "HostNetwork registration failed.");
                }
                else
                {
                    Singleton<HostNetworkInfo>.Instance.HostProviderInitialised -= HostProviderHasBeenInitialised;
                }

                // The out value is passed on whichever way registration went.
                DataAssignments = new PathConverterOutline(mainNetworkInterfaceIpAddress);
                ConnectedProxies = new NetworkResolverOutline();
                // Handlers are wired before any client can be added, so no subscribe or
                // unsubscribe is missed.
                ConnectedProxies.ProxySubscribedToProject += OnProxySubscribedToProject;
                ConnectedProxies.ProxyUnsubscribedFromProject += OnProxyUnsubscribedFromProject;
                ConnectedProxies.ProxyClientCommsDown += OnProxyClientCommsDown;

                DataAssignments.ClientTagAssignmentChanged += DataAssignmentsClientTagAssignmentChanged;
                // Both a changed and a removed assignment go through the same handler, which
                // pushes data.Tag to matching clients.
                DataAssignments.ClientTagUnassigned += DataAssignmentsClientTagAssignmentChanged;
            }

            // Used by DisconnectPackage and by the IsIncludedClient filter.
            RestoreInfo = new AssemblyDesignerOutline();
        }

        // Return filtered list of ProxyClients
        public List<ProxyClient> DetachDirectory()
        {
            lock (_syncObj)
            {
                List<ProxyClient> returnedClients = ConnectedProxies.BuildMethod();
                // Each listed client's InSyncWithLoadedData is set false before cloning, so the
                // clones carry false as well.
                returnedClients.ForEach(c => c.InSyncWithLoadedData = false);

                return CloneClients(returnedClients);
            }
        }

        // Return filtered list of ProxyClients
        public List<ProxyClient> SaveAssembly()
        {
            lock (_syncObj)
            {
                // Keeps only SendToServer clients that RestoreInfo.OpenCondition does not match.
                List<ProxyClient> returnedClients = ConnectedProxies.BuildMethod()
                    .Where(IsIncludedClient)
                    .ToList();

                return CloneClients(returnedClients);
            }
        }

        // Return filtered list of ProxyClients
        public IEnumerable<ProxyClient> CloseAssistant()
        {
            lock (_syncObj)
            {
                // Unfiltered; CloneClients materialises the list inside the lock.
                return CloneClients(ConnectedProxies.BuildMethod());
            }
        }

        /// <summary>
        /// Is any of the clients tagged as the local front panel?
        /// </summary>
        private bool IsLocalFrontPanelConnected()
        {
            lock (_syncObj)
            {
                // Exact, case-sensitive match on the tag name.
                return ConnectedProxies.BuildMethod().Any(c => c.Details.TagName == "LocalFrontPanel1");
            }
        }

        public bool DisconnectPackage()
        {
            // True only when that tagged client is connected and RestoreInfo.RegisterTreeNode is
            // false.
            return IsLocalFrontPanelConnected() && !RestoreInfo.RegisterTreeNode;
        }

        public bool SelectAddin()
        {
            lock (_syncObj)
            {
                // All is true for an empty sequence, so with no clients on this machine's IP the
                // result is true.
                return ConnectedProxies.BuildMethod()
                    .Where(IsLocalClient)
                    .All(c => c.InSyncWithLoadedData);
            }
        }

        public ProxyClient CopyControl(string tag)
        {
            lock (_syncObj)
            {
                // tag must not be null; returns null when no client has that tag, otherwise a
                // clone.
                return ConnectedProxies.BuildMethod().FirstOrDefault(c => tag.Equals(c.Details.TagName))?.Clone();
            }
        }

        internal ProxyClient RemovePlugin(Guid uniqueId)
        {
            lock (_syncObj)
            {
                // Unlike the other getters, this returns the resolver's object itself, not a
                // clone.
                return ConnectedProxies.ResolveOutline(uniqueId);
            }
        }

        internal void BuildSelection(Client client, IProjectServiceCallback callback)
        {
            lock (_syncObj)
            {
                //Client is local to a computer, if the NetworkGroup equals NetworkGroupManager's NetworkGroup (which is itself). 
                var isClientLocal = client.Details.NetworkGroup == NetworkGroupManager.Instance.GetNetworkGroup();

                // Wraps the client with the host's current address and the locality flag; objects
                // of this type are the ones FindPane later readdresses.
                var appcProxyClient = new PackageTypeOutline(
                    new ProxyClientDetails(client.Details,
                                           Singleton<HostNetworkInfo>.Instance.GetMainOrLoopbackIpAddress(),
                                           isClientLocal),
                    client.UniqueId,
                    callback,
                    ThreadPriority.BelowNormal
                    );

                Trace.TraceEvent(TraceEventType.Information, 0, "AddAppLocalProxyClient called with client {0}", appcProxyClient);

                ConnectedProxies.SelectAddin(appcProxyClient);

            }

        }

        internal void UpdateToolbar(AssistantOptionsOutline proxyClient)
        {
            lock (_syncObj)
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "AddRemoteProxyClient called with client {0}", proxyClient);
                // Remote clients arrive already wrapped and are added as given.
                ConnectedProxies.SelectAddin(proxyClient);
            }
        }

        internal void ChangeVector(IContextChannel client)
        {
            lock (_syncObj)
            {
                ConnectedProxies.SaveAssembly(client);
            }
        }

        public void FormatOutline(Guid clientId)
        {
            lock (_syncObj)
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "ClientIsUnsubscribed called with client {0}", clientId);
                // Looked up before removal so the removed client's details are still at hand for
                // the checks and the event below.
                var proxyClientToRemove = ConnectedProxies.ResolveOutline(clientId);

                if (proxyClientToRemove != null)
                {
                    ConnectedProxies.CloseAssistant(clientId);

                    // Applies only when the removed client is a FrontPanel on this machine's
                    // address with NetworkIndex 1.
                    if (proxyClientToRemove.Details.IpAddress == EditTextFile && proxyClientToRemove.Details.Type == ComponentType.FrontPanel && proxyClientToRemove.Details.NetworkIndex == 1)
                    {
                        //Remove the tag from all clients except system builders
                        foreach (var proxyClient in ConnectedProxies.EditTextFile().Where(p => p.Details.Type != ComponentType.SystemBuilder))
                        {
                            // An empty tag skips the app-type check in AssignTagToProxy, and
                            // clients whose tag is already empty raise no event.
                            AssignTagToProxy(proxyClient, string.Empty);
                        }
                    }

                    // Raised only when a client was found, with the removed client as sender.
                    CallProxyUnsubscribe(proxyClientToRemove);
                }
            }
        }

        // Return true if there is a tag that matches this MachineIpAddress and Slot.
        public bool UncheckProject(TagAssignmentData tagData)
        {
            lock (_syncObj)
            {
                Trace.TraceEvent(TraceEventType.Information, 0,
                    "AddTagForRemote called with IP={0} App={1} Slot={2}", tagData.MachineIpAddr, tagData.AppType,
                    tagData.SlotIndex);

                // Passes true as the second argument, whereas the subscribe handler passes false.
                return DataAssignments.RegisterTreeNode(tagData, true);
            }
        }

        // Unregister a tag.
        // Return true if an assignment is removed.
        public bool NavigateMemory(TagAssignmentData data)
        {
            lock (_syncObj)
            {
                Trace.TraceEvent(TraceEventType.Information, 0,
                    "RemoveTag called with IP={0} App={1} Slot={2}", data.MachineIpAddr, data.AppType, data.SlotIndex);

                // Same removal call the unsubscribe handler makes for local clients.
                return DataAssignments.OpenCondition(data);
            }
        }

        public void JoinXmlFile()
        {
            lock (_syncObj)
            {
                // Both collaborator calls run under one lock, so neither list changes between the
                // two headings.
                Console.WriteLine("Connections:");
                ConnectedProxies.DisconnectPackage();

                Console.WriteLine("Data assignments:");
                DataAssignments.RemovePlugin();
            }
        }

        public void FindPane(string ipAddress)
        {
            // Traced before taking the lock.
            Trace.TraceEvent(TraceEventType.Warning, 0, "IpAddressChange called, remaking local client assignments with IP address {0}", ipAddress);

            lock (_syncObj)
            {

                // Only PackageTypeOutline clients, which BuildSelection creates, get the new
                // address; other client types keep theirs.
                foreach (var proxyClient in ConnectedProxies.EditTextFile().OfType<PackageTypeOutline>())
                {
                    proxyClient.Details.IpAddress = ipAddress;
                }

                // Called after every address is rewritten.
                ConnectedProxies.ReduceOptions();
            }
        }

        // Tags may be assigned to clients based on IP and AppType.  If a client matches the changed entry
        // in the tag assignment list, it is handed the tag name as it's TagName.
        private void DataAssignmentsClientTagAssignmentChanged(object sender, BitmapDictionaryOutline data)
        {
            lock (_syncObj)
            {
                foreach (var proxyClient in ConnectedProxies.EditTextFile())
                {
                    // Slot and network index are not compared, so every ready client of that app
                    // type on that IP gets the tag; two FrontPanel clients on one machine would
                    // both receive it.
                    if (proxyClient.CommsReady && proxyClient.Details.Type == data.Data.AppType &&
                        proxyClient.Details.IpAddress == data.Data.MachineIpAddr)
                    {
                        AssignTagToProxy(proxyClient, data.Tag);
                    }
                }
            }
        }

        // Apply the tag name to the client
        private void AssignTagToProxy(ProxyClient proxyClient, string tag)
        {
            lock (_syncObj)
            {
                // Unchanged tags return early, so no change event is raised; tag must not be null.
                if (tag.Equals(proxyClient.Details.TagName)) return;        
                                                                            
                // Blank or whitespace tags are always accepted, which is how tags are cleared.
                if (!string.IsNullOrWhiteSpace(tag))
                {
                    // A non-blank tag must contain the client's type name, case-sensitively:
                    // "FrontPanel2" is accepted for a FrontPanel client, while "SystemBuilder1" is
                    // rejected and logged.
                    if (!tag.Contains(proxyClient.Details.Type.ToString()))
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0,
                                         "UpdateTagAssignment cannot assign the tag '{0}' to a client of app '{1}'",
                                         tag, proxyClient.Details.Type);
                        return;
                    }
                }

                proxyClient.Details.TagName = tag;

                // Raised while _syncObj is held, so subscribers run inside the lock.
                CallProxyClientTagNameChange(proxyClient);

            }
        }

        private void OnProxyUnsubscribedFromProject(object sender, EventArgs e)
        {
            // Called when a client is removed in NetworkResolver.
            var proxyClient = sender as ProxyClient;
            // This handler takes no lock itself; AssignTagToProxy and the lookups lock or read the
            // collaborators individually.
            if (proxyClient != null)
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "OnProxyClientRemoved called on client {0}", proxyClient);

                // Clear any tag
                AssignTagToProxy(proxyClient, string.Empty);

                // Disable the related clients for server commands, so that commands
                // still queued for the disconnected device are not waited for.
                if (!Equals(proxyClient.Details.IpAddress, DataAssignments.CurrentServerIpAddress))
                {
                    // Clients on the server's own address never trigger disabling, only the trace
                    // below.
                    DisableRelatedClients(proxyClient);
                }
                else
                {
                    Trace.TraceEvent(TraceEventType.Information, 0,
                                "OnProxyClientRemoved: local client \"{0}\" has disconnected", proxyClient.Details);
                }

                // If it is local client then remove from tag assignment list so that next time
                // when disconnected client will open project and becomes local client,
                // a new tag-number will be assigned as it was earlier.
                if (proxyClient.Details.IsLocal)
                {
                    // Runs after DisableRelatedClients, which still reads the assignment table for
                    // the slot and related tags.
                    DataAssignments.OpenCondition(
                        new TagAssignmentData(proxyClient.Details.Type, proxyClient.Details.IpAddress,
                                              proxyClient.Details.NetworkGroup, proxyClient.Details.NetworkIndex,
                                              proxyClient.Details.ProcessId));
                }
            }
        }

        // Called when a client is added in NetworkResolver.
        private void OnProxySubscribedToProject(object sender, EventArgs e)
        {
            var proxyClient = sender as ProxyClient;
            // Senders that are not ProxyClient instances are ignored.
            if (proxyClient != null)
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "OnProxyClientAdded called on client {0}", proxyClient);
                // If a local client cannot be added to the list of tag assignments, report it as a warning.
                if (proxyClient.Details.IsLocal &&
                    false == DataAssignments.RegisterTreeNode(
                        new TagAssignmentData(
                            proxyClient.Details.Type,
                            proxyClient.Details.IpAddress,
                            proxyClient.Details.NetworkGroup,
                            proxyClient.Details.NetworkIndex,
                            proxyClient.Details.ProcessId),
                        false))
                {
                    Trace.TraceEvent(TraceEventType.Warning, 0, "OnProxyClientAdded failed to tag client \"{0}\"", proxyClient);
                    StatusBar.SendMessage(
                        new WarningMsgEventArgs(
                            "Can't connect a remote client from " + proxyClient.Details.MachineName +
                            " to the showfile, check the network group configuration."));
                }
                // Assign this client the tag name from the tag assignment list, if it exists.
                var assignment = DataAssignments.BuildMethod(proxyClient.Details);
                // An empty result means no stored tag, and the client keeps its current one.
                if (assignment != string.Empty)
                {
                    Trace.TraceEvent(TraceEventType.Information, 0,
                                "OnProxyClientAdded Assigning tag for client \"{0}\"", proxyClient);
                    AssignTagToProxy(proxyClient, assignment);
                }

                // Runs whether or not a tag was found.
                EnableRelatedClients(proxyClient);
            }
        }

        // Called when the comms of a client go down in NetworkResolver.
        private void OnProxyClientCommsDown(object sender, EventArgs e)
        {
            var proxyClient = sender as ProxyClient;
            if (proxyClient != null)
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "OnProxyClientCommsDown called with {0}", proxyClient);

                // Comms loss is handled by removing the client from the resolver by its id.
                ConnectedProxies.CloseAssistant(proxyClient.UniqueId);
            }
        }

        // Disable server commands for the related clients when a client is disconnected from the server.
        private void DisableRelatedClients(ProxyClient proxyClient)
        {
            // Only clients not yet disabled are taken, so a repeat disconnect changes nothing and
            // sends no message; ToList fixes the set before the flags it filters on are changed.
            var relatedClients = GetRelatedClients(proxyClient).Where(c => !c.DisabledForServerCommands).ToList();

            // The status message is sent only when at least one client changed.
            if (relatedClients.Count > 0)
            {
                foreach (var relatedClient in relatedClients)
                {
                    Trace.TraceEvent(TraceEventType.Information, 0,
                               string.Format("DisableRelatedClientsCommandStatus on {0}", relatedClient)); 
                    relatedClient.DisabledForServerCommands = true;
                }

                // The slot shown to the user comes from the assignment table for the disconnected
                // client's details.
                var slot = DataAssignments.EditTextFile(proxyClient.Details);
                StatusBar.SendMessage(
                    new WarningMsgEventArgs(
                        string.Format(
                            "Disabling showfile clients in {0} slot {1} due to a network disconnection.",
                            (proxyClient.Details.IsLocal) ? "local" : "remote", slot)));
            }
        }

        // Re-enable server commands for the related clients.
        private void EnableRelatedClients(ProxyClient proxyClient)
        {
            // Mirrors DisableRelatedClients: only currently disabled clients, materialised before
            // their flags flip.
            var relatedClients = GetRelatedClients(proxyClient).Where(c => c.DisabledForServerCommands).ToList();

            if (relatedClients.Count > 0)
            {
                foreach (var relatedClient in relatedClients)
                {
                    Trace.TraceEvent(TraceEventType.Information, 0,
                               string.Format("EnableRelatedClientsCommandStatus on {0}", relatedClient));
                    relatedClient.DisabledForServerCommands = false;
                }

                // Same slot lookup as in DisableRelatedClients.
                var slot = DataAssignments.EditTextFile(proxyClient.Details);
                StatusBar.SendMessage(
                    new WarningMsgEventArgs(
                        string.Format(
                            "Re-enabling showfile clients in {0} slot {1} now that their network connection is OK.",
                            (proxyClient.Details.IsLocal) ? "local" : "remote", slot)));
            }
        }

        // Return the connected clients whose tags are related to the given client.
        private IEnumerable<ProxyClient> GetRelatedClients(ProxyClient proxyClient)
        {
            // The related tag names come from the assignment table for this client's details.
            var details = DataAssignments.ReduceOptions(proxyClient.Details);
            // A client counts only if its TagName is in that set and its comms are ready; the
            // query is lazy and runs when the caller enumerates it.
            return ConnectedProxies.BuildMethod().Where(c => details.Contains(c.Details.TagName) && c.CommsReady);
        }

        // Raise ProxyClientTagNameChange so that subscribers can store this client.
        private void CallProxyClientTagNameChange(ProxyClient proxyClient)
        {
            try
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "CallProxyClientTagNameChange called with {0}", proxyClient);

                // Copied to a local first, so an unsubscribe between the null check and the call
                // cannot leave it null.
                var eventHandler = ProxyClientTagNameChange;
                eventHandler?.Invoke(proxyClient, EventArgs.Empty);

            }
            catch (Exception e)
            {
                // Subscriber exceptions are logged as warnings and not rethrown, so the tag change
                // still completes.
                Trace.TraceEvent(TraceEventType.Warning, 0, "CallProxyClientChangeEvent threw {0}", e);
            }
        }

        private void CallProxyUnsubscribe(ProxyClient client)
        {
            try
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "CallProxyUnsubscribe called with {0}", client);

                // Same local copy pattern as the tag-change event.
                var eventHandler = ProxyUnsubscribedFromProject;
                eventHandler?.Invoke(client, EventArgs.Empty);

            }
            catch (Exception e)
            {
                // A failing subscriber does not stop FormatOutline.
                Trace.TraceEvent(TraceEventType.Warning, 0, "CallProxyUnsubscribe threw {0}", e);
            }
        }

        private List<ProxyClient> CloneClients(IEnumerable<ProxyClient> clients)
        {
            // ToList makes the clones at once, inside the caller's lock.
            return clients.Select(c => c.Clone()).ToList();
        }


        #region Handle change of network interface

        private void LocalHostIpAddressChangeHandler(object sender, IpAddressChangeEventArgs data)
        {
            lock (_syncObj)
            {
                // Notifications with an unchanged address are ignored.
                if (!data.NewIpAddress.Equals(data.OldIpAddress))
                {
                    // Client addresses are rewritten first, then the table is moved to the new
                    // server address.
                    FindPane(data.NewIpAddress);
                    DataAssignments.SaveAssembly(data.NewIpAddress);
                }
            }
        }

        private void HostProviderHasBeenInitialised(object sender, IpAddressChangeEventArgs data)
        {
            string ipAddress;

            // Retries the registration that failed in the constructor.
            if (!Singleton<HostNetworkInfo>.Instance.RegisterAndGetCurrentIpAddress(LocalHostIpAddressChangeHandler, out ipAddress))
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "HostProviderHasBeenInitialised: registration failed.");
            }
            else
            {
                // Detached on success so the retry happens only once.
                Singleton<HostNetworkInfo>.Instance.HostProviderInitialised -= HostProviderHasBeenInitialised;

                // Replays the event data so the clients and the table pick up the address if it
                // differs from the old one.
                LocalHostIpAddressChangeHandler(sender, data);
            }
        }

        #endregion


        // Ignore some client types
        private bool IsIncludedClient(ProxyClient proxyClient)
        {
            // Included means SendToServer behaviour and not matched by RestoreInfo.OpenCondition.
            return proxyClient.Details.CommandBehaviour == CommandBehaviour.SendToServer &&
                   !RestoreInfo.OpenCondition(proxyClient.Details);
        }

        // Is the client on the local computer?
        private bool IsLocalClient(ProxyClient proxyClient)
        {
            // Compared with the current main or loopback address, so the result follows address
            // changes.
            return proxyClient.Details.IpAddress.Equals(EditTextFile);
        }
    }
}
