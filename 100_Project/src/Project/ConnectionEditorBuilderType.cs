using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.StatusBarLib;

namespace Project
{
    /// <summary>
    /// Manages all connections to remote network group clients (servers of projects and there component data).
    /// </summary>
    internal class ConnectionEditorBuilderType
    {
		#region Private Member Variables

        private readonly object            lastSyncObject = new object();
        private NetworkSerializerBuilderType  propStore;

        //the list of proxy clients
        private ResourceTreeBuilderType    optionsPosition;

        private TeltanexResolverBuilderType previousNode;

		#endregion

        /// <summary>
        /// Subscribing for IP changes hands back the current address in the same call, so the data
        /// assignments start from the address the change handler will later compare against. The
        /// handlers are wired under the lock so no client event can be handled half-wired.
        /// </summary>
        public ConnectionEditorBuilderType()
        {
            lock (lastSyncObject)
            {
                string ipAddress = Singleton<HostNetworkInfo>.Instance.RegisterAndGetCurrentIpAddress(ToggleEditor);
                DataAssignments = new TeltanexResolverBuilderType(ipAddress);
                ConnectedProxies = new ResourceTreeBuilderType();
                ConnectedProxies.containerSet += DetachComponent;
                ConnectedProxies.previousNode += CheckBookmark;
                ConnectedProxies.optionsPosition += SortCondition;
                DataAssignments.nextWrapper += SavePane;
                DataAssignments.containerSet += SavePane;
            }
            // Created outside the lock. The IP change handler never touches it.
            RestoreInfo = new NetworkSerializerBuilderType();
        }

        #region Private Member Functions

        /// <summary>
        /// Called by IP address change event, attempts to keep all local data assignments and local clients in step
        /// </summary>
        public void JoinOutline(string parentName)
        {
            TraceSource.TraceEvent(TraceEventType.Warning, 0,
                                   "IpAddressChange called, remaking local client assignments with IP address {0}",
                                   parentName);

            lock (lastSyncObject)
            {
                // Only local clients carry the host address, so only they are rewritten. Remote
                // clients keep their own addresses.
                foreach (StoreListBuilderType client in ConnectedProxies.ViewConnection().OfType<StoreListBuilderType>())
                {
                    client.Details.IpAddress = parentName;
                }
                ConnectedProxies.DeleteFunction();
            }
        }

       /// <summary>
       /// The IP address has changed, update our configuration
       /// </summary>
       private void ToggleEditor(object parentName, IpAddressChangeEventArgs lastSyncObject)
       {
           lock (this.lastSyncObject)
           {
               // Only a real change rebuilds anything. A repeated notice with the same address
               // leaves the tags and clients untouched.
               if (!lastSyncObject.NewIpAddress.Equals(lastSyncObject.OldIpAddress))
               {
                   // The lock is re-entrant for the same thread, so taking it again inside
                   // JoinOutline does not deadlock. Clients are re-addressed before the
                   // assignments are moved to the new address.
                   JoinOutline(lastSyncObject.NewIpAddress);
                   DataAssignments.SearchStream(lastSyncObject.NewIpAddress);
               }
           }
       }
       #region Proxy Client Events

       /// <summary>
       /// Delegate sent proxy client updates for client display list
       /// </summary>
       public event EventHandler nextWrapper;

       /// <summary>
       /// Delegate sent proxy client update for client data assignment
       /// </summary>
       public event EventHandler containerSet;

       /// <summary>
       /// Call the proxy client change delegate method.
       /// </summary>
       /// <param name="parentName">The source client</param>
       private void EnableAction(ProxyClient parentName)
       {
           EventHandler handler;
           try
           {
               TraceSource.TraceEvent(TraceEventType.Information, 0, "CallProxyClientTagNameChange called with {0}", parentName);

               // The handler is copied first, so a subscriber removed between the null check and
               // the call cannot cause a null call. Exceptions from subscribers are traced and not
               // passed back to the client that caused the event.
               handler = nextWrapper;
               if (handler != null)
               {
                   handler(parentName, EventArgs.Empty);
               }
           }
           catch (Exception ex)
           {
               TraceSource.TraceEvent(TraceEventType.Warning, 0, "CallProxyClientChangeEvent threw {0}", ex);
           }
       }

       /// <summary>
       /// Call the proxy client unsubscribe delegate method.
       /// </summary>
       /// <param name="parentName">The source client</param>
       private void FreeProject(ProxyClient parentName)
       {
           EventHandler handler;
           try
           {
               TraceSource.TraceEvent(TraceEventType.Information, 0, "CallProxyUnsubscribe called with {0}", parentName);

               // Same copy-then-call pattern as EnableAction; subscriber failures are only traced.
               handler = containerSet;
               if (handler != null)
               {
                   handler(parentName, EventArgs.Empty);
               }
           }
           catch (Exception ex)
           {
               TraceSource.TraceEvent(TraceEventType.Warning, 0, "CallProxyUnsubscribe threw {0}", ex);
           }
       }

       #endregion
       #region Proxy Client Event Handling

       /// <summary>
       /// The proxy client has updated - use it to refresh our ALM
       /// </summary>
       private void SavePane(object parentName, ViewSiteBuilderType lastSyncObject)
       {
           lock (this.lastSyncObject)
           {
               foreach (ProxyClient client in ConnectedProxies.ViewConnection())
               {
                   // A client gets the tag only if its communications are ready and its type and
                   // IP address both match the assignment.
                   if (client.CommsReady
                       && (client.Details.Type == lastSyncObject.Data.AppType)
                       && (client.Details.IpAddress == lastSyncObject.Data.MachineIpAddr))
                   {
                       DetachDirectory(client, lastSyncObject.Tag);
                   }
               }
           }
       }

       /// <summary>
       /// A proxy client was removed from our configuration, remove all its data assignments from persistence
       /// </summary>
       private void CheckBookmark(object parentName, EventArgs lastSyncObject)
       {
           var client = parentName as ProxyClient;
           if (client != null)
           {
               TraceSource.TraceEvent(TraceEventType.Information, 0, "OnProxyClientRemoved called on client {0}", client);

               // The removed client's tag is cleared first, which raises the change event if it
               // had one. Its saved assignment is dropped only for local clients.
               DetachDirectory(client, string.Empty);

               if (client.Details.IsLocal)
               {
                   DataAssignments.RebuildOutline(new TagAssignmentData(
                           client.Details.Type, client.Details.IpAddress, client.Details.NetworkGroup, client.Details.NetworkIndex));
               }
           }
       }

       /// <summary>
       /// A new proxy client was added to our configuration, try to restore any saved data assignments, and make any project class connections
       /// </summary>
       private void DetachComponent(object parentName, EventArgs lastSyncObject)
       {
           var client = parentName as ProxyClient;
           if (client != null)
           {
               TraceSource.TraceEvent(TraceEventType.Information, 0, "OnProxyClientAdded called on client {0}", client);

               // Only local clients get a new data assignment here. A failure is shown on the
               // status bar, and the client is still checked for a saved tag below.
               if (client.Details.IsLocal)
               {
                   bool result = DataAssignments.DetachMethod(new TagAssignmentData(
                           client.Details.Type, client.Details.IpAddress, client.Details.NetworkGroup, client.Details.NetworkIndex));

                   if (result == false)
                   {
                       TraceSource.TraceEvent(TraceEventType.Warning, 0, "OnProxyClientAdded failed to tag local client \"{0}\"", client);

                       var message = string.Format("Could not connect a local network group client from {0}, check the network group configurations",
                           client.Details.MachineName);

                       StatusBar.SendMessage(new WarningMsgEventArgs(message, 15, default(Guid)));
                   }
               }

               string tag = DataAssignments.ListBookmark(client.Details);
               // An empty result means no saved tag, so nothing is assigned.
               if (tag != string.Empty)
               {
                   TraceSource.TraceEvent(TraceEventType.Information, 0, "OnProxyClientAdded Assigning tag for client \"{0}\"", client);
                   DetachDirectory(client, tag);
               }
           }
       }

       /// <summary>
       /// A proxy client communications went down, remove from host in a few seconds, to avoid unnecessary changes
       /// </summary>
       private void SortCondition(object parentName, EventArgs lastSyncObject)
       {
           var client = parentName as ProxyClient;
           if (client != null)
           {
               TraceSource.TraceEvent(TraceEventType.Information, 0, "OnProxyClientCommsDown starting delayed removal of {0}", client);
               
               // The client's own comms-down event removes it by its unique id.
               lock (this.lastSyncObject)
               {
                   ConnectedProxies.DeleteClient(client.UniqueId);
               }
           }
       }

		#endregion

		/// <summary>
		/// Save client assignments to the local host
		/// </summary>
        /// <remarks>
        /// Uses <c>lastSyncObject</c> for the synchronized code.
        /// </remarks>
		private void DetachDirectory(ProxyClient parentName, string lastSyncObject)
		{
		    lock (this.lastSyncObject)
		    {
		        // Assigning the tag a client already holds does nothing and raises no change
		        // event. An empty string clears the tag. A null tag throws here.
		        if (!lastSyncObject.Equals(parentName.Details.TagName))
		        {
		            // A non-empty tag must contain the client's type name. For example, a
		            // ManagedServer client accepts "ManagedServer2" but not
		            // "UserInterfaceServer1". A whitespace-only tag skips this check and is stored
		            // as given.
		            if (!string.IsNullOrWhiteSpace(lastSyncObject) && !lastSyncObject.Contains(parentName.Details.Type.ToString()))
		            {
		                TraceSource.TraceEvent(TraceEventType.Error, 0, "UpdateTagAssignment cannot assign the tag '{0}' to a client of app '{1}'",
		                                       lastSyncObject, parentName.Details.Type);
		                return;
		            }

		            parentName.Details.TagName = lastSyncObject;

		            // Raised while the lock is still held, so subscribers run under it.
		            EnableAction(parentName);
		        }
		    }
		}
		#region Private Function Handlers

		/// <summary>
		/// Transform the proxy client collection into a clone collection.
		/// </summary>
		/// <remarks>
		/// As other threads in this class can modify these objects, all read access to the proxy client list must be
		/// synchronized.
		/// Instead of handing out the proxy client objects themselves, they are cloned and the clones returned.
		/// </remarks>
       private List<ProxyClient> JoinMethod(IEnumerable<ProxyClient> parentName)
       {
		   // Cloning happens inside the caller's lock, so each clone is a consistent snapshot.
		   return parentName.Select(EnablePackage).ToList();
       }

		#endregion
        #region Private Static Member Variables

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("ProxyClients", SourceLevels.Warning, true, false);

        #endregion

        public List<ProxyClient> PublishQueue()
        {
            List<ProxyClient> proxyClients;
            lock (lastSyncObject)
            {
                proxyClients = ConnectedProxies.ListBookmark();
                // The originals are marked out of sync before cloning, so every caller of this
                // list resets the flag that DetachContext checks.
                proxyClients.ForEach(ExitContext);
                // Clones are returned so callers can read them without holding the lock.
                return JoinMethod(proxyClients);
            }
        }

		#region ProxyClientEvent Implementation

       private static void ExitContext(ProxyClient parentName)
       {
           parentName.InSyncWithLoadedData = false;
       }

		#endregion

        /// <summary>
        /// Called by the local client service, as it receives client information.
        /// </summary>
        /// <remarks>
        /// Uses <c>lastSyncObject</c> for the synchronized code.
        /// </remarks>
        internal void UncheckGroup(Client parentName, IProjectServiceCallback lastSyncObject)
        {
            lock (this.lastSyncObject)
            {
                // The client can be edited only if it belongs to this host's current network
                // group.
                var editable = parentName.Details.NetworkGroup == NetworkGroupManager.Instance.GetNetworkGroup();
                var proxyClientDetails = new ProxyClientDetails
                    (parentName.Details, Singleton<HostNetworkInfo>.Instance.GetMainIpAddress(), editable);
                // Local clients are always given the host's main address, not an address they
                // report themselves.
                var proxyClient = new StoreListBuilderType(proxyClientDetails, parentName.UniqueId, lastSyncObject, System.Threading.ThreadPriority.BelowNormal);

                TraceSource.TraceEvent(TraceEventType.Information, 0, "AddAppLocalProxyClient called with client {0}", proxyClient);

                ConnectedProxies.RegisterReference(proxyClient);
            }
        }

        /// <summary>
        /// Called by the remote client service, as it receives client information.
        /// </summary>
        /// <remarks>
        /// Uses <c>lastSyncObject</c> for the synchronized code.
        /// </remarks>
        internal void FreeTemplate(TreeNodeCollectionBuilderType parentName)
        {
            lock (lastSyncObject)
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "AddRemoteProxyClient called with client {0}", parentName);

                ConnectedProxies.RegisterReference(parentName);
            }
        }

		/// <summary>
		/// Called by the sever client service, as it receives client information.
		/// </summary>
		internal void SplitNetwork(IContextChannel parentName)
		{
			lock (lastSyncObject)
			{
				ConnectedProxies.EnableAspect(parentName);
			}
		}

        /// <summary>
        /// Called by the local and remote client services, to indicate the proxy client is down.
        /// </summary>
        /// <remarks>
        /// Uses <c>lastSyncObject</c> for the synchronized code.
        /// </remarks>
        public void BatchBuildPartition(Guid parentName)
        {
            lock (lastSyncObject)
            {
				TraceSource.TraceEvent(TraceEventType.Information, 0, "ClientIsUnsubscribed called with client {0}", parentName);

                var client = ConnectedProxies.ReduceBuilder(parentName);

                if (client != null)
                {
                    // The client is removed before the loop below, so its own entry is not visited
                    // while the tags are cleared.
                    ConnectedProxies.DeleteClient(parentName);

                    // Only the host's own managed server at network index 1 counts as the local
                    // host. Its departure clears the tags of every remaining client except user
                    // interface servers.
                    var isLocalHost = client.Details.IpAddress == RegisterReference &&
                                      client.Details.Type == ComponentType.ManagedServer &&
                                      client.Details.NetworkIndex == 1;
                    if (isLocalHost)
                    {
                        //find any remote client's components that have a proxy tag assignment, for the local client that's going away, remove them
                        foreach (ProxyClient i in ConnectedProxies.ViewConnection().Where(DeleteAspect))
                        {
                            DetachDirectory(i, string.Empty);
                        }
                    }
                    // Subscribers hear of the unsubscribe only after the list and tags are
                    // updated. An unknown id raises nothing.
                    FreeProject(client);
                }
            }
        }

        /// <summary>
        /// Add the tag assignment
        /// </summary>
        /// <remarks>
        /// Uses <c>lastSyncObject</c> for the synchronized code.
        /// </remarks>
        public bool ChangeActivator(TagAssignmentData parentName)
        {
            lock (lastSyncObject)
            {
				TraceSource.TraceEvent(TraceEventType.Information, 0,
									   "AddTag called with IP={0} App={1} Slot={2}",
									   parentName.MachineIpAddr, parentName.AppType, parentName.SlotIndex);

                return DataAssignments.DetachMethod(parentName);
            }
        }

		/// <summary>
		/// Remove the tag assignment
		/// </summary>
        /// <remarks>
        /// Uses <c>lastSyncObject</c> for the synchronized code.
        /// </remarks>
		public bool ViewResource(TagAssignmentData parentName)
		{
		    lock (lastSyncObject)
		    {
				TraceSource.TraceEvent(TraceEventType.Information, 0,
									   "RemoveTag called with IP={0} App={1} Slot={2}",
									   parentName.MachineIpAddr, parentName.AppType, parentName.SlotIndex);

		        return DataAssignments.RebuildOutline(parentName);
		    }
		}

		/// <summary>
		/// Register for delegates when the list of connected proxy clients has changed
		/// </summary>
		public event EventHandler DeleteFunction
		{
			add { ConnectedProxies.containerSet += value; }
			remove { ConnectedProxies.containerSet -= value; }
		}

		/// <summary>
		/// Register for delegates when the list of connected proxy clients has changed
		/// </summary>
		public event EventHandler BuildImage
		{
			add { ConnectedProxies.previousNode += value; }
			remove { ConnectedProxies.previousNode -= value; }
		}

		/// <summary>
        /// Gets the object which stores configuration information for remote connections.
		/// </summary>
        /// <remarks>
        /// This exposed object does not directly expose a locking mechanism.
        /// No locking is used in this get accessor function.
        /// It is assumed that the parent thread will synchronise access to <see cref="NetworkSerializerBuilderType"/>
        /// if necessary, and it is known that <see cref="NetworkSerializerBuilderType"/> otherwise does not rely on any internal synchronisation
        /// mechanism.
        /// </remarks>
		public NetworkSerializerBuilderType RestoreInfo
		{
			get { return propStore; }
            private set { propStore = value; }
		}

		/// <summary>
		/// Display the connections, and assignments, for debugging
		/// </summary>
        /// <remarks>
        /// Uses <c>lastSyncObject</c> for the synchronized code.
        /// </remarks>
		public void OrderLine()
		{
			lock (lastSyncObject)
			{
				Console.WriteLine("Connections:");
				ConnectedProxies.BuildImage();
				Console.WriteLine("Data assignments:");
				DataAssignments.BuildImage();
			}
		}

		/// <summary>
		/// Gets the current Ip Address
		/// </summary>
		public string RegisterReference { get { return Singleton<HostNetworkInfo>.Instance.GetMainIpAddress(); } }
	    #endregion Public Instance Properties

    	/// <summary>
        /// List of proxy clients.
    	/// </summary>
        /// <remarks>
        /// This exposed object does not directly expose a locking mechanism.
        /// No locking is used in this get accessor function.
        /// It is assumed that the parent thread will synchronise access to <see cref="ConnectedProxies"/>
        /// if necessary.
        /// </remarks>
        private ResourceTreeBuilderType ConnectedProxies 
        { 
        	get { return optionsPosition; }
        	set { optionsPosition = value; }
        }

        private TeltanexResolverBuilderType DataAssignments
        {
            get { return previousNode; }
            set { previousNode = value; }
        }

public IEnumerable<ProxyClient> ChangeNode()
{
	lock (lastSyncObject)
	{
		// These are the live client objects, not clones. Reading them after this returns is not
		// covered by the lock.
		return ConnectedProxies.ListBookmark();
	}
}

public bool ViewGroup()
{
	lock (lastSyncObject)
	{
		return ConnectedProxies.ListBookmark().Any(IncreaseMenu);
	}
}



public bool DetachContext()
{
	lock (lastSyncObject)
	{
		// Only clients at the current host address count. With none, All returns true.
		return ConnectedProxies.ListBookmark()
		       .Where(NavigateSelection)
		       .All(HideTextFile);
	}
}

public ProxyClient UncheckDisk(string parentName)
{
    lock (lastSyncObject)
    {
        // A null parentName throws. The first client holding the tag wins.
        return ConnectedProxies.ListBookmark().FirstOrDefault(i => parentName.Equals(i.Details.TagName));
    }
}

public ProxyClient EditProcess(Guid parentName)
{
    lock (lastSyncObject)
    {
        return ConnectedProxies.ReduceBuilder(parentName);
    }
}

public List<ProxyClient> PrintPage()
{
    lock (lastSyncObject)
    {
        var proxyClients = ConnectedProxies.ListBookmark().Where(DetachMenu).ToList();
        return JoinMethod(proxyClients);
    }
}

private static bool DetachMenu(ProxyClient parentName){
	return parentName.Details.CommandBehaviour == ClientDataBehaviour.DataOriginator;
}
private static bool IncreaseMenu(ProxyClient parentName){
	return parentName.Details.TagName == "LocalFrontPanel1";
}
private bool NavigateSelection(ProxyClient parentName){
	// The address is read fresh each call, so after an IP change this compares against the new
	// address.
	return parentName.Details.IpAddress.Equals(RegisterReference);
}
private static bool HideTextFile(ProxyClient parentName){
	return parentName.InSyncWithLoadedData;
}
private static bool DeleteAspect(ProxyClient parentName){
	return !(parentName.Details.Type == ComponentType.UserInterfaceServer);
}
private static ProxyClient EnablePackage(ProxyClient parentName){
	return parentName.Clone();
}
}
}
