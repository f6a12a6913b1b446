/*
 * Keeps the set of proxy clients connected to this server consistent with the tag assignments that
 * map clients to slots. One lock, parentLock, guards both collections. The constructor wires add,
 * remove and comms-down events from ConnectedProxies, and change events from DataAssignments, to
 * handlers here; those handlers adjust tag names and then raise valuesPosition or firstPath. Host
 * IP changes go through OnIpAddressChange, which rewrites local client addresses and then moves
 * the data assignments. Query methods return the results of each client's Clone() in a list built
 * under the lock, not the stored entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using PRIRORA.StatusBarLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.Severity;
using PRIRORA.NetworkUtils;
using PRIRORA.UtilsLib;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.CmdInterpLib;

namespace Project
{
	/// <summary>
	/// This class contains access methods for the various collections in Dealer.
	/// </summary>
	internal class ClientTypeSymbolSite
	{
		/// <summary>
		/// Static, so every instance shares it; it is created with SourceLevels.Warning.
		/// </summary>
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ProxyClients", SourceLevels.Warning);

		/// <summary>
		/// The proxy clients each serve as the interface between the Dealer Client implementations and this Proxy server.
		/// </summary>
		private BuilderCollectionSymbolSite DataAssignments { get; set; }

		/// <summary>
		/// Holds the registered proxy clients, keyed by UniqueId for ChangeCommand and ReduceAction
		/// lookups.
		/// </summary>
		private OptionsSetSymbolSite ConnectedProxies { get; set; }

		/// <summary>
		/// Consulted by IncreaseDeployment through DisposeFunction and by IsAutoModeClient through
		/// ConnectNode.
		/// </summary>
		public ConditionHelperSymbolSite RestoreInfo { get; private set; }

		/// <summary>
		/// Recomputed on every read, so it follows host address changes; IsLocalClient and
		/// JoinEditor compare client addresses against it.
		/// </summary>
		public string IncreaseSolution { get { return HostNetworkInfo.Instance.GetMainOrLoopbackIpAddress(); } }

		/// <summary>
		/// Guards both collections. C# lock is reentrant on the same thread, so nested calls such
		/// as OnTagAssignmentChanged into UpdateTagAssignment do not deadlock.
		/// </summary>
		private readonly object parentLock = new object();

		/// <summary>
		/// Raised by CallProxyClientTagNameChange, with the proxy client as sender, after a
		/// client's TagName has been changed.
		/// </summary>
		public event EventHandler valuesPosition;
		/// <summary>
		/// Raised by CallProxyUnsubscribe, with the removed proxy client as sender, after
		/// JoinEditor has taken it out of ConnectedProxies.
		/// </summary>
		public event EventHandler firstPath;
		/// <summary>
		/// Forwards subscriptions straight to the collection's valuesPosition, the same event the
		/// constructor hooks OnProxyClientAdded to. Subscribers therefore hear the collection's
		/// notifications, not this class's valuesPosition. It needs ConnectedProxies, which exists
		/// only once the constructor has run.
		/// </summary>
		public event EventHandler ChangeCommand
		{
            add
            {
                ConnectedProxies.valuesPosition += (value);
            }
            remove
			{
                ConnectedProxies.valuesPosition -= (value);
			}
		}
		/// <summary>
		/// Forwards to the collection's firstPath, the event the constructor hooks
		/// OnProxyClientRemoved to, rather than this class's firstPath.
		/// </summary>
		public event EventHandler UncheckAssembly
		{
			add
			{
                ConnectedProxies.firstPath += (value);
			}
			remove
			{
                ConnectedProxies.firstPath -= (value);
			}
		}

		/// <summary>
		/// ClientTypeSymbolSite constructor: initialize internal collections.
		/// </summary>
		public ClientTypeSymbolSite()
		{
            // The subscription is made before registration is tried. If registration fails,
            // HostProviderHasBeenInitialised can retry it later; if it succeeds, the subscription
            // is dropped again.
            lock (parentLock)
		    {
                HostNetworkInfo.Instance.HostProviderInitialised += HostProviderHasBeenInitialised;

                if (!HostNetworkInfo.Instance.RegisterAndGetCurrentIpAddress(OnIpAddressChange, out string currentIpAddress))
				{
                    traceSource.TraceEvent(TraceEventType.Warning, 0, "HostNetwork registration failed.");
                }
                else
                {
                    // we have a valid IP address, so don't call later when the provider has been initialised.
                    HostNetworkInfo.Instance.HostProviderInitialised -= HostProviderHasBeenInitialised;
                }

                // Seeded with whatever address registration reported, so assignments start on the
                // current host address.
                DataAssignments = new BuilderCollectionSymbolSite(currentIpAddress);
			    ConnectedProxies = new OptionsSetSymbolSite();

			    // All three handlers are attached under the lock, so that no collection event is
			    // handled while construction is only half done.
			    ConnectedProxies.valuesPosition += OnProxyClientAdded;
			    ConnectedProxies.firstPath += OnProxyClientRemoved;
			    ConnectedProxies.timerDisposed += OnProxyClientCommsDown;
			
			    // Both DataAssignments change events feed the same handler, which pushes the new
			    // tag to every matching connected client.
			    DataAssignments.parentLock += OnTagAssignmentChanged;
			    DataAssignments.optionsCache += OnTagAssignmentChanged;
            }

			// Created outside the lock; it does not depend on the collections.
			RestoreInfo = new ConditionHelperSymbolSite();
		}

		/// <summary> Return a new list containing the set of proxy clients, each one cloned </summary>
		public List<ProxyClient> ConnectPane()
		{
			lock (parentLock)
			{
				List<ProxyClient> localClientList = ConnectedProxies.UncheckAssembly();
				// Clears InSyncWithLoadedData on each client returned by UncheckAssembly before
				// cloning; RegisterAssistant reports on this flag.
				localClientList.ForEach(c => c.InSyncWithLoadedData = false);

				return CloneClients(localClientList);
			}
		}

		/// <summary>
		/// Returns clones of only those clients for which IsAutoModeClient holds: AutoMode
		/// behaviour that RestoreInfo.ConnectNode does not exclude.
		/// </summary>
		public List<ProxyClient> ProcessDrive()
		{
            lock (parentLock)
            {
                List<ProxyClient> localClientList = ConnectedProxies.UncheckAssembly()
                    .Where(IsAutoModeClient)
                    .ToList();

                return CloneClients(localClientList);
            }
        }

		/// <summary>
		/// The list is materialised inside the lock, so callers can enumerate it after the lock is
		/// released without touching the live collection.
		/// </summary>
		public IEnumerable<ProxyClient> ReduceAction()
		{
			lock (parentLock)
			{
				return CloneClients(ConnectedProxies.UncheckAssembly());
			}
		}

        /// <summary>Check whether the local front panel client is connected</summary>
        private bool HasLocalFrontPanel()
        {
            lock (parentLock)
            {
                // Looks for an exact, case-sensitive tag match of "LocalFrontPanel1".
                return ConnectedProxies.UncheckAssembly().Any(pc => pc.Details.TagName == "LocalFrontPanel1");
            }
        }

        /// <summary> Return true if the local front panel client is connected and RestoreInfo.DisposeFunction is not set. </summary>
        public bool IncreaseDeployment()
        {
            // HasLocalFrontPanel takes the lock itself; RestoreInfo.DisposeFunction is read
            // outside it.
            return HasLocalFrontPanel() && !RestoreInfo.DisposeFunction;
        }

		/// <summary>
		/// Returns true only when every local client is in sync. With no local clients at all, All
		/// gives true.
		/// </summary>
		public bool RegisterAssistant()
		{
            lock (parentLock)
            {
                return ConnectedProxies.UncheckAssembly().Where(pc => IsLocalClient(pc)).All(pc => pc.InSyncWithLoadedData);
            }
        }

		/// <summary>
		/// Return a copy of the proxy client with the given name, if it is registered
		/// </summary>
		public ProxyClient CleanProcess(string tagName)
		{
            lock (parentLock)
            {
                // Gives null when no tag matches. Because tagName.Equals is called on the
                // argument, a null tagName throws.
                return ConnectedProxies.UncheckAssembly().FirstOrDefault(client => tagName.Equals(client.Details.TagName))?.Clone();
            }
        }

		/// <summary>
		/// Return the proxy client corresponding to the given Guid or null if none could be found.
		/// </summary>
		internal ProxyClient CloseProject(Guid uniqueId)
		{
			lock (parentLock)
			{
				// Returns the stored instance, not a clone, unlike CleanProcess.
				return ConnectedProxies.ChangeCommand(uniqueId);
			}
		}

		/// <summary> Add the given client to the proxy client object. </summary>
		internal void NavigateDomain(Client client, IProjectServiceCallback callback)
		{
			lock (parentLock)
			{
				// The client's network group is compared with the manager's current group, and the
				// result is passed into the new client's details.
				bool sameGroup = (client.Details.NetworkGroup == NetworkGroupManager.Instance.GetNetworkGroup());
				// Local clients are wrapped as SymbolSetSymbolSite with the host's
				// main-or-loopback address; these are the entries UncheckSelection later
				// readdresses.
				var newClient = new SymbolSetSymbolSite(new ProxyClientDetails(client.Details, HostNetworkInfo.Instance.GetMainOrLoopbackIpAddress(), sameGroup),
				                                     client.UniqueId, callback, ThreadPriority.BelowNormal);

				traceSource.TraceEvent(TraceEventType.Information, 0, "AddAppLocalProxyClient called with client {0}", newClient);
				ConnectedProxies.RegisterAssistant(newClient);
			}
		}

		/// <summary> Add the given remote client to the proxy client object. </summary>
		internal void RebuildPartition(IconDesignerSymbolSite remoteClient)
		{
			lock (parentLock)
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "AddRemoteProxyClient called with client {0}", remoteClient);
				ConnectedProxies.RegisterAssistant(remoteClient);
			}
		}

		/// <summary>
		/// Notification that the remote proxy client on the given channel has been pulsed.
		/// </summary>
		internal void BatchBuildComponent(IContextChannel channel)
		{
			lock (parentLock)
			{
				// Forwards the pulse so that the collection can find the client on that channel.
				ConnectedProxies.ProcessDrive(channel);
			}
		}

		/// <summary>
		/// Notification that the client has Unsubscribed from the service
		/// </summary>
		public void JoinEditor(Guid uniqueId)
		{
            lock (parentLock)
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "ClientIsUnsubscribed called with client {0}", uniqueId);
				// The client is fetched before removal so that its details are still available for
				// the checks and the notification that follow.
				ProxyClient proxy = ConnectedProxies.ChangeCommand(uniqueId);

				if (proxy != null)
				{
					ConnectedProxies.ReduceAction(uniqueId);

					// When the local Console at network index 1 unsubscribes, every remaining
					// non-server client has its tag cleared through UpdateTagAssignment.
					if ((proxy.Details.IpAddress == IncreaseSolution) && proxy.Details.Type == ComponentType.Console && proxy.Details.NetworkIndex == 1)
					{
					    foreach (ProxyClient pc in ConnectedProxies.IncreaseSolution().Where(c => c.Details.Type != ComponentType.Server))
					    {
					        UpdateTagAssignment(pc, string.Empty);
					    }
					}

					// Raised while parentLock is still held, so subscribers run inside the lock.
					CallProxyUnsubscribe(proxy);
				}
			}
		}

		public bool FormatAssistant(TagAssignmentData data)
		{
			lock (parentLock)
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "AddTagForRemote called with IP={0} App={1} Slot={2}", data.MachineIpAddr, data.AppType, data.SlotIndex);
				// The second argument is true here and false in OnProxyClientAdded; the result of
				// DisposeFunction is passed straight back to the caller.
				return DataAssignments.DisposeFunction(data, true);
			}
		}

		public bool ChangeBuilder(TagAssignmentData data)
		{
            lock (parentLock)
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "RemoveTag called with IP={0} App={1} Slot={2}", data.MachineIpAddr, data.AppType, data.SlotIndex);
				// OnProxyClientRemoved uses the same ConnectNode call to drop a departing local
				// client's assignment.
				return DataAssignments.ConnectNode(data);
			}
		}

		public void FindDockingPane()
		{
			lock (parentLock)
			{
				// Writes a diagnostic dump of both collections to standard output.
				Console.WriteLine("Connections:");
				ConnectedProxies.IncreaseDeployment();
				
				Console.WriteLine("Data assignments:");
				DataAssignments.CloseProject();
			}
		}

		/// <summary>
		/// Called from OnIpAddressChange but also public. The trace is written before the lock is
		/// taken.
		/// </summary>
		public void UncheckSelection(string ipAddress) // client manager IP has changed
		{
			traceSource.TraceEvent(TraceEventType.Warning, 0, "IpAddressChange called, remaking local client assignments with IP address {0}", ipAddress);
			
			lock (parentLock)
			{
				// Only SymbolSetSymbolSite entries, the local clients created by NavigateDomain,
				// have their address replaced; other entry types keep theirs.
				foreach (SymbolSetSymbolSite proxyClient in ConnectedProxies.IncreaseSolution().OfType<SymbolSetSymbolSite>())
				{
					proxyClient.Details.IpAddress = ipAddress;
				}

				// Update existing local client assignments
				ConnectedProxies.UnregisterXmlFile();
			}
		}

		/// <summary>
		/// Only clients with CommsReady whose app type and IP both match the changed assignment get
		/// the new tag.
		/// </summary>
		private void OnTagAssignmentChanged(object sender, SymbolInfoSymbolSite e)
		{
			lock (parentLock)
			{
				foreach (ProxyClient proxy in ConnectedProxies.IncreaseSolution())
				{
					if (proxy.CommsReady && proxy.Details.Type == e.Data.AppType && proxy.Details.IpAddress == e.Data.MachineIpAddr)
					{
						UpdateTagAssignment(proxy, e.Tag);
					}
				}
			}
		}

		/// <summary>
		/// Does nothing when the tag already matches. An empty or whitespace tag clears the name. A
		/// non-empty tag must contain the client type's string form: a Console client accepts
		/// "Console2", while "Server1" is logged and rejected. A null tag throws at tag.Equals.
		/// </summary>
		private void UpdateTagAssignment(ProxyClient proxyClient, string tag)
		{
		    lock (parentLock)
		    {
		        if (!tag.Equals(proxyClient.Details.TagName))
		        {
		            if (!string.IsNullOrWhiteSpace(tag))
		            {
		                if (!tag.Contains(proxyClient.Details.Type.ToString()))
		                {
		                    traceSource.TraceEvent(TraceEventType.Error, 0, "UpdateTagAssignment cannot assign the tag '{0}' to a client of app '{1}'", tag, proxyClient.Details.Type);
		                    return;
		                }
		            }

		            // The listeners are notified only after the name has actually changed.
		            proxyClient.Details.TagName = tag;
		            CallProxyClientTagNameChange(proxyClient);
		        }
		    }
		}
		
		/// <summary>
		/// Attached to the collection's firstPath event; senders that are not ProxyClient are
		/// ignored.
		/// </summary>
		private void OnProxyClientRemoved(object sender, EventArgs e)
		{
			var proxyClient = sender as ProxyClient;
			if (proxyClient == null)
			{
				return;
			}
			
			traceSource.TraceEvent(TraceEventType.Information, 0, "OnProxyClientRemoved called on client {0}", proxyClient);
			// Clears the tag first so that subscribers of valuesPosition see the client lose its
			// name.
			UpdateTagAssignment(proxyClient, string.Empty);

			// A client whose IP differs from the server's address disables the clients that share
			// its related tags; a client on the server's own address is only logged.
			if (!Equals(proxyClient.Details.IpAddress, DataAssignments.CurrentServerIpAddress))
			{
				DisableRelatedClientsCommandStatus(proxyClient);
			}
			else
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "OnProxyClientRemoved: local client \"{0}\" has disconnected", proxyClient.Details);
			}
			
			// For local clients, the slot assignment built from their details is removed so that
			// the slot can be reused.
			if (proxyClient.Details.IsLocal)
			{
				DataAssignments.ConnectNode(new TagAssignmentData(proxyClient.Details.Type, proxyClient.Details.IpAddress, proxyClient.Details.NetworkGroup, proxyClient.Details.NetworkIndex, proxyClient.Details.ProcessId));
			}
		}
		
		/// <summary>
		/// Attached to the collection's valuesPosition event; like the removal handler, it does not
		/// take parentLock itself except through UpdateTagAssignment.
		/// </summary>
		private void OnProxyClientAdded(object sender, EventArgs e)
		{
			var proxyClient = sender as ProxyClient;
			if (proxyClient == null)
			{
				return;
			}

			traceSource.TraceEvent(TraceEventType.Information, 0, "OnProxyClientAdded called on client {0}", proxyClient);
			// Only local clients get an assignment here. If DisposeFunction returns false, the
			// user is warned in the status bar and the handler goes on.
			if (proxyClient.Details.IsLocal && !DataAssignments.DisposeFunction(new TagAssignmentData(proxyClient.Details.Type, proxyClient.Details.IpAddress, proxyClient.Details.NetworkGroup, proxyClient.Details.NetworkIndex, proxyClient.Details.ProcessId), false))
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "OnProxyClientAdded failed to tag client \"{0}\"", proxyClient);

				// Alert the user to the local client problem
				 StatusBar.SendMessage(new WarningMsgEventArgs("Can't connect a remote client from " + proxyClient.Details.MachineName +
				                                               " to the showfile, check the network group configuration.", MsgAssignerArgs.StatusMessageDuration.Short));
			}

			// If an existing tag matches the client, then re-apply the tag.
			string clientTag = DataAssignments.UncheckAssembly(proxyClient.Details);
			// An existing tag matching the client's details is applied again, so a reconnecting
			// client gets back its former name.
			if (clientTag != String.Empty)
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "OnProxyClientAdded Assigning tag for client \"{0}\"", proxyClient);
				UpdateTagAssignment(proxyClient, clientTag);
			}

			// Reverses any earlier DisableRelatedClientsCommandStatus for the clients related to
			// this one.
			EnableRelatedClientsCommandStatus(proxyClient);
		}

		private void OnProxyClientCommsDown(object sender, EventArgs e)
		{
			var proxyClient = sender as ProxyClient;
			if (proxyClient == null)
			{
				return;
			}

			traceSource.TraceEvent(TraceEventType.Information, 0, "OnProxyClientCommsDown called with {0}", proxyClient);
			// Drops the client from the collection by its UniqueId; the client itself is not
			// otherwise touched.
			ConnectedProxies.ReduceAction(proxyClient.UniqueId);
		}

		private void DisableRelatedClientsCommandStatus(ProxyClient changedClient)
		{
			// Only clients not yet disabled are chosen, so the status message appears only when
			// something actually changes state.
			List<ProxyClient> myClients = SelectRelatedClients(changedClient).Where(pc => !pc.DisabledForServerCommands).ToList();
			
			if (myClients.Count > 0)
			{
				foreach (ProxyClient proxyClient in myClients)
				{
					traceSource.TraceEvent(TraceEventType.Information, 0, $"DisableRelatedClientsCommandStatus on {proxyClient}");
					proxyClient.DisabledForServerCommands = true;				// this is to handle pulses for clients that are also disconnecting in some situations
				}

				// Tell the server's user
				uint? connectedDevice = DataAssignments.IncreaseSolution(changedClient.Details);
				// Reports the slot number DataAssignments gives for the client's details; a null
				// uint? shows as an empty slot number.
				StatusBar.SendMessage(new WarningMsgEventArgs($"Disabling showfile clients in {(changedClient.Details.IsLocal ? "local" : "remote")} slot {connectedDevice} due to a network disconnection."));
			}
		}

		private void EnableRelatedClientsCommandStatus(ProxyClient changedClient)
		{
		    // This is the mirror of the disable path: it picks only clients that are currently
		    // disabled.
		    List<ProxyClient> myClients = SelectRelatedClients(changedClient).Where(pc => pc.DisabledForServerCommands).ToList();
		
		    if (myClients.Count > 0)
		    {
				foreach (ProxyClient proxyClient in myClients)
				{
					traceSource.TraceEvent(TraceEventType.Information, 0, $"EnableRelatedClientsCommandStatus on {proxyClient}");
					proxyClient.DisabledForServerCommands = false;
				}

				uint? connectedDevice = DataAssignments.IncreaseSolution(changedClient.Details);
				StatusBar.SendMessage(new WarningMsgEventArgs($"Re-enabling showfile clients in {(changedClient.Details.IsLocal ? "local" : "remote")} slot {connectedDevice} now that their network connection is OK."));
			}
		}

		/// <summary>
		/// Select connected clients whose tag is among the tags related to the given proxy client.
		/// </summary>
		/// <param name="changedClient">The proxy client, typically the server proxy whose connection status has changed.</param>
		private IEnumerable<ProxyClient> SelectRelatedClients(ProxyClient changedClient)
		{
			// Tags related to the client come from DataAssignments; a connected client qualifies
			// only when its tag is listed and CommsReady is set.
			List<string> relatedTags = DataAssignments.UnregisterXmlFile(changedClient.Details);

			// Where is lazy and runs when the caller calls ToList.
			return ConnectedProxies.UncheckAssembly().Where(pc => relatedTags.Contains(pc.Details.TagName) && pc.CommsReady);
		}

		private void CallProxyClientTagNameChange(ProxyClient proxyClient)
		{
			try
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "CallProxyClientTagNameChange called with {0}", proxyClient);
				
				// Copying the delegate to a local means an unsubscribe between the null check and
				// the call cannot leave it null. Exceptions from subscribers are logged and
				// swallowed, so tag updates carry on.
				var handler = valuesPosition;
				if (handler != null)
				{
					handler(proxyClient, EventArgs.Empty);
				}
			}
			catch (Exception ex)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "CallProxyClientChangeEvent threw {0}", ex);
			}
		}

		private void CallProxyUnsubscribe(ProxyClient proxyClient)
		{
			try
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "CallProxyUnsubscribe called with {0}", proxyClient);

				// Uses the same local-copy and swallow pattern as CallProxyClientTagNameChange.
				var handler = firstPath;
				if (handler != null)
				{
					handler(proxyClient, EventArgs.Empty);
				}
			}
			catch (Exception ex)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "CallProxyUnsubscribe threw {0}", ex);
			}
		}

		private List<ProxyClient> CloneClients(IEnumerable<ProxyClient> clients)
		{
			// ToList forces the clones to be made at once, inside the caller's lock.
			return clients.Select(c => c.Clone()).ToList();
		}

		/// <summary>
		/// When the host IP address changes, move the local clients and data assignments to the new address.
		/// </summary>
		private void OnIpAddressChange(object sender, IpAddressChangeEventArgs e)
		{
			lock (parentLock)
			{
				// A notification that reports the same address is ignored.
				if (!e.NewIpAddress.Equals(e.OldIpAddress))
				{
					// Client addresses are updated before DataAssignments moves its records to the
					// new address.
					UncheckSelection(e.NewIpAddress);
					DataAssignments.ProcessDrive(e.NewIpAddress);
				}
			}
		}

		/// <summary>
		/// Called once the host provider has been initialised.
		/// </summary>
		private void HostProviderHasBeenInitialised(object sender, IpAddressChangeEventArgs e)
		{
            // Register for network changes on the host to get our new Ip address to use
            if (!HostNetworkInfo.Instance.RegisterAndGetCurrentIpAddress(OnIpAddressChange, out string currentIpAddress))
		    {
		        // On failure the handler stays subscribed, so the next initialisation notification
		        // tries again.
		        traceSource.TraceEvent(TraceEventType.Warning, 0, "HostProviderHasBeenInitialised: registration failed.");
		        return;
		    }
		    
		    // Ok, now it has been initialised, unsubscribe this
		    HostNetworkInfo.Instance.HostProviderInitialised -= HostProviderHasBeenInitialised;

		    // Applies the address from the initialisation event through the normal change path.
		    OnIpAddressChange(sender, e);
		}

		private bool IsAutoModeClient(ProxyClient proxyClient)
		{
		    // A client is in auto mode only when its CommandBehaviour is AutoMode and
		    // RestoreInfo.ConnectNode returns false for its details.
		    return (proxyClient.Details.CommandBehaviour == CommandInterface.ServerCommandBehaviour.AutoMode && !RestoreInfo.ConnectNode(proxyClient.Details));
		}

		private bool IsLocalClient(ProxyClient proxyClient)
		{
		    // A client counts as local when its IP address equals IncreaseSolution, the host's
		    // current main-or-loopback address.
		    return proxyClient.Details.IpAddress.Equals(IncreaseSolution);
		}
	}
}
