using PRIRORA.NetworkConnectedClientManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
namespace Project
{
	/// <summary>
	/// <para>This class holds all <see cref="ProxyClient"/>s. It is the primary subscriber to all 
	/// <see cref="ProxyClient"/>s, handling all events raised by <see cref="ProxyClient"/>s and 
	/// responds accordingly. This class also handles the <see cref="ProxyClient"/>'s interactions 
	/// with <see cref="Data"/> (e.g creating <see cref="ProxyClient"/>s for <see cref="Client"/>s)</para>
	/// 
	/// <para>This class is responsible for adding and removing <see cref="Client"/>s (<see cref="ProxyClient"/>s 
	/// internally). It also provides methods for public classes to query the list of ProxyClients.</para>
	/// </summary>
	internal class ActivatorProviderConditionSet
	{
		private static readonly SeverityTraceSource Log = 
			new SeverityTraceSource("ProxyClients", SourceLevels.Warning);

		private readonly object syncLock = new object(); 

		private AssemblyStreamConditionSet DataAssignments { get; set; }
		private SymbolQueueConditionSet ConnectedProxies { get; set; }

		#region Events
		public event EventHandler activeOutput;
		public event EventHandler childContainer;
		#endregion

		#region Public classes (and properties)

		/// <summary>
		/// The add event.
		/// </summary>
		public event EventHandler GenerateProject
		{
			// Subscriptions go straight to the inner collection's events. They are raised by that
			// collection, not by this class's activeOutput field.
			add { this.ConnectedProxies.activeOutput += value; }
			remove { this.ConnectedProxies.activeOutput -= value; }
		}
		/// <summary>
		/// The remove event.
		/// </summary>
		public event EventHandler ResolveSymbol
		{
			// The same forwarding applies to this event: it subscribes to the collection's
			// childContainer, which is a different event from this class's own childContainer.
			add { this.ConnectedProxies.childContainer += value; }
			remove { this.ConnectedProxies.childContainer -= value; }
		}

		private WindowQueueConditionSet restoreInfo;	//  Do not modify outside the monitor
		/// <summary>
		/// A convenience property for getting a deep clone of the ProxyClients list
		/// </summary>
		public WindowQueueConditionSet RestoreInfo
		{ 
			get { return this.restoreInfo; }
			private set { this.restoreInfo = value; }
		}	//  Do not externally expose the deep list without cloning
		/// <summary>
		/// A convenience property for getting the IP address for this machine.
		/// </summary>
		public string FormatVector => HostNetworkInfo.Instance.GetMainIpAddress();

		/// <summary>
		/// Get all the ProxyClient's in this instance.
		/// </summary>
		/// <returns>The ProxyClients list; a copy is made so the caller can do what they like with 
		/// it — along with its contents.</returns>
		public List<ProxyClient> SearchProject()
		{
			lock (this.syncLock)
			{
				var original = this.ConnectedProxies.ResolveSymbol();
				// This changes the live proxies, not the copies. After any call here, AddXmlFile
				// returns false until each local proxy is marked in sync again.
				original.ForEach(t => t.InSyncWithLoadedData = false);
				return this.CloneList(original);
			}
		}
		/// <summary>
		/// Get all the ProxyClients for Show Control clients.
		/// </summary>
		/// <returns>The ProxyClients list; a copy is made so the caller can do what they like with 
		/// it — along with its contents.</returns>
		public List<ProxyClient> OrderActivity()
		{
			lock (this.syncLock)
			{
				// Only DataOriginator proxies are included. The filter runs inside the lock,
				// because CloneList enumerates the query there.
				var original =
					from client in this.ConnectedProxies.ResolveSymbol()
					where client.Details.CommandBehaviour == ClientDataBehaviour.DataOriginator
					select client;
				return this.CloneList(original);
			}
		}
		/// <summary>
		/// Get all the ProxyClients which manage local (this machine) clients.
		/// </summary>
		/// <returns>The ProxyClients for local clients; a copy is made so the caller can do what they 
		/// like with it — along with its contents.</returns>
		public IEnumerable<ProxyClient> ClosePage()
		{
			lock (this.syncLock)
			{
				return this.CloneList(this.ConnectedProxies.ResolveSymbol().Where(this.IsLocalProxy));
			}
		}

		/// <summary>
		/// An 'Any' method — if any <see cref="ProxyClient"/> satisfies a condition.
		/// </summary>
		/// <returns><em>true</em> if at least one <see cref="ProxyClient"/> exist and if
		/// {tagName == "LocalFrontPanel1"} evaluates to <em>true</em>; return <em>false</em> otherwise.</returns>
		public bool ViewDialog()
		{
			lock (this.syncLock)
			{ return this.ConnectedProxies.ResolveSymbol().Any(t=>t.Details.TagName == "LocalFrontPanel1"); }
		}

		/// <summary>
		/// An 'All' method — if all <see cref="ProxyClient"/> satisfy a condition.
		/// </summary>
		/// <returns><em>true</em> if {<see cref="ProxyClient.InSyncWithLoadedData"/> == <em>true</em>} 
		/// evaluates to <em>true</em> for all <see cref="ProxyClient"/>s with the IP address of this machine; 
		/// return <em>false</em> otherwise.</returns>
		public bool AddXmlFile()
		{
			lock (this.syncLock)
			{
				// With no local proxies, All returns true.
				return
					this.ConnectedProxies.ResolveSymbol().Where(this.IsLocalProxy)
						.All(t=>t.InSyncWithLoadedData);
			}
		}

		/// <summary>
		/// Retrieves a single specific ProxyClient.
		/// </summary>
		/// <param name="tagName">The tag name of the ProxyClient to be retrieved.</param>
		/// <returns>A clone of the specific ProxyClient with details as specified by the parameter 
		/// <paramref name="tagName"/>, or <em>null</em> if the particular ProxyClient does not exist.
		/// </returns>
		public ProxyClient IncreaseConnection(string tagName)
		{
			lock (this.syncLock)
			{
				// tagName must not be null. A miss returns null. A hit returns a clone, so edits
				// to it are not stored.
				return this.ConnectedProxies.ResolveSymbol().FirstOrDefault(t=> tagName.Equals(t.Details.TagName))?.Clone();
			}
		}
		#endregion

		#region Allow calls from servers to look at ClientProxy details
		/// <summary>
		/// Returns the proxy client itself (not a copy) so our server can set settings in it 
		/// directly.
		/// </summary>
		/// <param name="guid">The GUID to get details from.</param>
		/// <returns></returns>
		internal ProxyClient DetachWindow(Guid guid)
		{
			// This returns the live proxy. Changes made to it after return happen outside
			// syncLock.
			lock (this.syncLock) { return this.ConnectedProxies.GenerateProject(guid); }
		}
		#endregion

		#region Data Management Members
		/// <summary>
		/// Creates a new ProxyClient from the specified client 
		/// (where the ProxyClient will be local, from same IP as us).
		/// </summary>
		/// <param name="client">The client from which to create a new ProxyClient</param>
		/// <param name="callbackChannel">The channel to send messages to that client</param>
		internal void DisableClient(Client client, IProjectServiceCallback callbackChannel)
		{
			lock (this.syncLock)
			{
				// This is compared once, when the proxy is created.
				var inSameNetworkGroup = client.Details.NetworkGroup == NetworkGroupManager.Instance.GetNetworkGroup(); 
				var details = new ProxyClientDetails(client.Details, HostNetworkInfo.Instance.GetMainIpAddress(), inSameNetworkGroup);
				var proxyClient = new AspectSettingsConditionSet(details, client.UniqueId, callbackChannel, System.Threading.ThreadPriority.BelowNormal);

				ActivatorProviderConditionSet.Log.TraceEvent(TraceEventType.Information, 0, "AddAppLocalProxyClient called with client {0}", proxyClient);
				this.ConnectedProxies.IncreaseConnection(proxyClient);
			}
		}
		/// <summary>
		/// Adds the specified remote ProxyClient
		/// (where the ProxyClient will be remote, from different IP to us).
		/// </summary>
		/// <param name="client">The ProxyClient to add</param>
		internal void ListPackage(DockingPaneConditionSet client)
		{
			lock (this.syncLock)
			{
				ActivatorProviderConditionSet.Log.TraceEvent(TraceEventType.Information, 0, "AddRemoteProxyClient called with client {0}", client);
				this.ConnectedProxies.IncreaseConnection(client);
			}
		}
		/// <summary>
		/// Remove a client connected to the Proxy Client list whose Channel is the one specified.
		/// </summary>
		/// <remarks>
		/// This method is intended to be called prior to disconnection for a client (due to our architecture), so
		/// that the Proxy Client still exists while running CommandExit() and so forth.
		/// </remarks>
		/// <param name="channel">The Channel of the proxy client to remove.</param>
		internal void NavigateDomain(System.ServiceModel.IContextChannel channel)
		{
			lock (this.syncLock) { this.ConnectedProxies.OrderActivity(channel); }
		}
		/// <summary>
		/// Remove a client from the <see cref="ProxyClient"/> list.
		/// </summary>
		/// <param name="uniqueId">The GUID of the <see cref="ProxyClient"/> to remove.</param>
		public void AddAspect(Guid uniqueId)
		{
			lock (this.syncLock)
			{
				// An unknown id returns without raising any event, so repeating the call is
				// harmless.
				ActivatorProviderConditionSet.Log.TraceEvent(TraceEventType.Information, 0, "ClientIsUnsubscribed called with client {0}", uniqueId);
				var proxy = this.ConnectedProxies.GenerateProject(uniqueId);
				if (proxy == null)
					return;

				// The proxy is removed from the list before any tags are cleared. Because of this,
				// the loop below never touches the departing proxy, and it is passed to the
				// unsubscribe event with its details unchanged.
				this.ConnectedProxies.ClosePage(uniqueId);

				//
				//  Remove the front panel ProxyClient if this is the first local client process disconnecting
				if (
					proxy.Details.IpAddress == this.FormatVector &&
					proxy.Details.Type == ComponentType.ShowPlayback &&
					proxy.Details.NetworkIndex == 1
				) {
					// Only runs when the departing proxy is on this machine's IP, is ShowPlayback
					// and has NetworkIndex 1. It clears the tag on every remaining proxy except
					// ShowControl ones. Clearing with string.Empty always passes the type check in
					// UpdateTagAssignment.
					foreach (var localtagName in this.ConnectedProxies.FormatVector().Where(t => t.Details.Type != ComponentType.ShowControl))
						this.UpdateTagAssignment(localtagName, string.Empty);
				}

				this.CallProxyUnsubscribe(proxy);
			}
		}

		/// <summary>
		/// Sets up a tag assignment for the client with the specfied <see cref="ProxyClientDetails"/>.
		/// See <see cref="AssemblyStreamConditionSet.GenerateToolbar"/> for more info.
		/// </summary>
		/// <param name="data">The <see cref="ProxyClientDetails"/>.</param>
		public bool BatchBuildPackage(TagAssignmentData data)
		{
			lock (this.syncLock)
			{
				ActivatorProviderConditionSet.Log.TraceEvent(TraceEventType.Information, 0, "AddTagForRemote called with IP={0} App={1} Slot={2}", data.MachineIpAddr, data.AppType, data.SlotIndex);
				return this.DataAssignments.GenerateToolbar(data, true);
			}
		}
		/// <summary>
		/// Remove a tag assignment for the client with the specfied <see cref="ProxyClientDetails"/>.
		/// See <see cref="AssemblyStreamConditionSet.InsertBuilder"/> for more info.
		/// </summary>
		/// <param name="data">The <see cref="ProxyClientDetails"/>.</param>
		public bool AttachResource(TagAssignmentData data)
		{
			lock (this.syncLock)
			{
				ActivatorProviderConditionSet.Log.TraceEvent(TraceEventType.Information, 0, "RemoveTag called with IP={0} App={1} Slot={2}", data.MachineIpAddr, data.AppType, data.SlotIndex);
				return this.DataAssignments.InsertBuilder(data);
			}
		}
		#endregion

		#region State and Debug
		public void GenerateSymbol()
		{
			lock (this.syncLock)
			{
				Console.WriteLine("Connections:");
				this.ConnectedProxies.AddXmlFile();
				Console.WriteLine("Data assignments:");
				this.DataAssignments.DisableClient();
			}
		}
		#endregion

		/// <summary>
		/// Default constructor.
		/// </summary>
		public ActivatorProviderConditionSet()
		{
			// The lock is taken because the IP-change callback is registered before the fields
			// below are assigned. A callback on another thread blocks on the same lock until
			// construction finishes, so it never sees null collections.
			lock (this.syncLock)
			{
				// The returned address becomes the starting server IP for the tag assignments.
				var localIpAddress = HostNetworkInfo.Instance.RegisterAndGetCurrentIpAddress(this.OnIpAddressChanged);
				this.DataAssignments = new AssemblyStreamConditionSet(localIpAddress);

				this.ConnectedProxies = new SymbolQueueConditionSet();
				this.ConnectedProxies.activeOutput += this.OnProxyClientAdded;
				this.ConnectedProxies.childContainer += this.OnProxyClientRemoved;
				// A comms-down proxy is removed from the list, which then leads to
				// OnProxyClientRemoved through the childContainer subscription.
				this.ConnectedProxies.currentPropStore += this.OnProxyClientCommsDown;
				// Both assignment events use one handler, which re-tags every ready proxy matching
				// the app type and IP.
				this.DataAssignments.wrapperAvailable += this.OnTagAssignmentChanged;
				this.DataAssignments.nextHandler += this.OnTagAssignmentChanged;
			}
			// This is assigned outside the lock. Nothing can read it through this instance until
			// the constructor returns.
			this.RestoreInfo = new WindowQueueConditionSet();
		}

		/// <summary>
		/// Edits the IP address and updates the tag assignments if appropriate.
		/// </summary>
		/// <param name="ipAddress">The new (and current) IP address.</param>
		public void EditFile(string ipAddress)
		{
			ActivatorProviderConditionSet.Log.TraceEvent(TraceEventType.Warning, 0, "IpAddressChange called, remaking local client assignments with IP address {0}", ipAddress);

			// The lock is re-entrant, so callers that already hold it, such as OnIpAddressChanged,
			// do not deadlock.
			lock (this.syncLock)
			{
				//	Save time by not creating a new ProxyClient for clients upon an IP change - we can tweak the 
				//  existing entry.
				foreach (var client in this.ConnectedProxies.FormatVector().OfType<AspectSettingsConditionSet>())
					client.Details.IpAddress = ipAddress;
				this.ConnectedProxies.ViewDialog();
			}
		}

		#region Private members (event handlers)
		/// <summary>
		/// Finds all synced connections and untags those of that app type and ip.
		/// </summary>
		private void OnTagAssignmentChanged(object sender, DomainAttributeConditionSet assignment)
		{
			lock (this.syncLock)
			{
				foreach (var proxy in this.ConnectedProxies.FormatVector())
				{
					// Only proxies with comms ready are re-tagged. Others keep their old tag until
					// they are added again.
					if (proxy.CommsReady && proxy.Details.Type == assignment.Data.AppType && proxy.Details.IpAddress == assignment.Data.MachineIpAddr)
					{
						this.UpdateTagAssignment(proxy, assignment.Tag);
					}
				}
			}
		}

		/// <summary>
		/// Assigns the tag to the proxy client and raises the tag change event if the tag changed.
		/// </summary>
		/// <param name="toChange">The proxy client with new data.</param>
		/// <param name="label">The tag to assign to this proxy client.</param>
		private void UpdateTagAssignment(ProxyClient toChange, string label)
		{
			lock (this.syncLock)
			{
				// label must not be null, or Equals throws. Passing the current tag returns early,
				// so no change event is raised for a no-op.
				if (label.Equals(toChange.Details.TagName)) return;
				// An empty or whitespace label always clears the tag. A non-empty label must
				// contain the client's type name, so a ShowPlayback client accepts only tags
				// containing "ShowPlayback". Otherwise the tag is left unchanged and an error is
				// logged.
				if (!string.IsNullOrWhiteSpace(label))
				{
					if (!label.Contains(toChange.Details.Type.ToString()))
					{
						ActivatorProviderConditionSet.Log.TraceEvent(TraceEventType.Error, 0, "UpdateTagAssignment cannot assign the tag '{0}' to a client of app '{1}'", label, toChange.Details.Type);
						return;
					}
				}

				toChange.Details.TagName = label;
				this.CallProxyClientTagNameChange(toChange);
			}
		}
		/// <summary>
		/// An even handler for when a <see cref="ProxyClient"/> is removed from the <see cref="SymbolQueueConditionSet"/>.
		/// </summary>
		/// <param name="sender">The <see cref="ProxyClient"/>.</param>
		/// <param name="e">No arguments.</param>
		private void OnProxyClientRemoved(object sender, EventArgs e)
		{
			// A sender that is not a ProxyClient is ignored.
			var proxy = sender as ProxyClient;
			if (proxy != null)
			{
				ActivatorProviderConditionSet.Log.TraceEvent(TraceEventType.Information, 0, "OnProxyClientRemoved called on client {0}", proxy);

				// The tag is cleared first and raises the change event while the proxy is already
				// out of the list. GetRelatedClients looks proxies up from the list, so the
				// departing one is never disabled itself.
				this.UpdateTagAssignment(proxy, string.Empty);
				//  Ignore proxies that are for the local machine - for those we can't remove the assignments. 
				if (!object.Equals(proxy.Details.IpAddress, this.DataAssignments.CurrentServerIpAddress))
				{
					this.DisableRelatedClientsCommandStatus(proxy);
				}
				else
				{
					ActivatorProviderConditionSet.Log.TraceEvent(TraceEventType.Information, 0, "OnProxyClientRemoved: local client \"{0}\" has disconnected", proxy.Details);
				}

				// Remove the tag only after the disable client has been sent.
				if (proxy.Details.IsLocal)
				{
					// The assignment is released only after related clients were disabled.
					// DisableRelatedClientsCommandStatus still needs it to find the slot and its
					// index.
					this.DataAssignments.InsertBuilder(new TagAssignmentData(proxy.Details.Type,
																 proxy.Details.IpAddress,
																 proxy.Details.NetworkGroup,
																 proxy.Details.NetworkIndex,
																 proxy.Details.ProcessId));
				}
			}
		}
		/// <summary>
		/// An even handler for when a <see cref="ProxyClient"/> is added to the <see cref="SymbolQueueConditionSet"/>.
		/// </summary>
		/// <param name="sender">The <see cref="ProxyClient"/>.</param>
		/// <param name="e">No arguments.</param>
		private void OnProxyClientAdded(object sender, EventArgs e)
		{
			var proxy = sender as ProxyClient;
			if (proxy != null)
			{
				ActivatorProviderConditionSet.Log.TraceEvent(TraceEventType.Information, 0, "OnProxyClientAdded called on client {0}", proxy);

				//  If this is for a local component, we need to set up a tag assignment. Do this first before the 
				//  much lengthier process of sorting out who needs to be notified about this new thing.
				if (proxy.Details.IsLocal)
				{
					// The assignment must exist before ResolveSymbol below, or the lookup cannot
					// find a tag for this proxy. A false result only warns; the proxy stays
					// connected without a tag.
					if (!this.DataAssignments.GenerateToolbar(new TagAssignmentData(proxy.Details.Type,
														proxy.Details.IpAddress,
														proxy.Details.NetworkGroup,
														proxy.Details.NetworkIndex,
														proxy.Details.ProcessId), false))
					{
						ActivatorProviderConditionSet.Log.TraceEvent(TraceEventType.Warning, 0, "OnProxyClientAdded failed to tag client \"{0}\"", proxy);
						StatusBar.SendMessage(
							new WarningMsgEventArgs(
								"Can't connect a remote client from " + proxy.Details.MachineName +
								" to the showfile, check the network group configuration."));
					}
				}

				//  Now this is mostly orthogonal to tag assignments, this is the list of all clients of
				//  all types within this show control process group.
				//  It needs to change only when clients join and drop out.
				//  Set this up, so when this client connects it tells its counterparts about this subscriber.
				var tagName = this.DataAssignments.ResolveSymbol(proxy.Details);
				// An empty result leaves the proxy untagged. It still reaches the enable step, but
				// it cannot match any related tag there.
				if (tagName != string.Empty)
				{
					ActivatorProviderConditionSet.Log.TraceEvent(TraceEventType.Information, 0, "OnProxyClientAdded Assigning tag for client \"{0}\"", proxy);
					this.UpdateTagAssignment(proxy, tagName);
				}

				// This runs after tagging, so the slot's tag set, including this proxy's tag, is
				// in place when related clients are looked up.
				this.EnableRelatedClientsCommandStatus(proxy);	//  Trigger enabling of related clients, either local or remote.
			}
		}
		/// <summary>
		/// An even handler for when a <see cref="ProxyClient"/> has lost communication with it.
		/// </summary>
		/// <param name="sender">The <see cref="ProxyClient"/>.</param>
		/// <param name="e">No arguments.</param>
		private void OnProxyClientCommsDown(object sender, EventArgs e)
		{
			var proxy = sender as ProxyClient;
			if (proxy != null)
			{
				ActivatorProviderConditionSet.Log.TraceEvent(TraceEventType.Information, 0, "OnProxyClientCommsDown called with {0}", proxy);

				//  Cleans up the local proxy client list.
				lock (this.syncLock) { this.ConnectedProxies.ClosePage(proxy.UniqueId); }
			}
		}
		/// <summary>
		/// This method disables the connected clients in the same location as the specified proxy client
		/// that are not yet disabled.
		/// </summary>
		/// <param name="proxy">The proxy client to check.</param>
		private void DisableRelatedClientsCommandStatus(ProxyClient proxy)
		{
			// This is materialised with ToList before flags are changed, so the lazy query over
			// the live list is evaluated once. Clients already disabled are skipped, and the
			// warning is sent only when at least one client actually changed.
			var toDisable = this.GetRelatedClients(proxy).Where(t => !t.DisabledForServerCommands).ToList();
			if (toDisable.Count > 0)
			{
				foreach (var client in toDisable)
				{
					ActivatorProviderConditionSet.Log.TraceEvent(TraceEventType.Information, 0,
						string.Format("DisableRelatedClientsCommandStatus on {0}", client));

					client.DisabledForServerCommands = true;	//  Any UI Generators will disable corresponding clients.
				}

				var index = this.DataAssignments.FormatVector(proxy.Details);
				StatusBar.SendMessage(
					new WarningMsgEventArgs(
						string.Format("Disabling showfile clients in {0} slot {1} due to a network disconnection.",
							proxy.Details.IsLocal ? "local" : "remote", index)));
			}
		}
		/// <summary>
		/// This method enables the connected clients in the same location as the specified proxy client
		/// that are currently disabled.
		/// </summary>
		/// <param name="proxy">The proxy client to check.</param>
		private void EnableRelatedClientsCommandStatus(ProxyClient proxy)
		{
			// Only currently disabled clients are flipped, so a reconnect in a slot with nothing
			// disabled sends no status message.
			var toEnable = this.GetRelatedClients(proxy).Where(t => t.DisabledForServerCommands).ToList();
			if (toEnable.Count > 0)
			{
				foreach (var client in toEnable)
				{
					ActivatorProviderConditionSet.Log.TraceEvent(TraceEventType.Information, 0,
						string.Format("EnableRelatedClientsCommandStatus on {0}", client));

					client.DisabledForServerCommands = false;	//  Any UI Generators will enable corresponding clients.
				}

				var index = this.DataAssignments.FormatVector(proxy.Details);
				StatusBar.SendMessage(
					new WarningMsgEventArgs(
						string.Format("Re-enabling showfile clients in {0} slot {1} now that their network connection is OK.",
							proxy.Details.IsLocal ? "local" : "remote", index)));

			}
		}

		/// <summary>
		/// Returns all <see cref="ProxyClient"/>s that are in the same location as the specified <see cref="ProxyClient"/>.
		/// </summary>
		/// <param name="proxy">The proxy client to loom from.</param>
		/// <returns>All clients in the same location as the proxy</returns>
		private IEnumerable<ProxyClient> GetRelatedClients(ProxyClient proxy)
		{
			var toCheck = this.DataAssignments.ViewDialog(proxy.Details);
			// Only proxies with comms ready are returned. The result is lazy and is evaluated each
			// time it is enumerated, so callers must be inside the lock.
			return this.ConnectedProxies.ResolveSymbol().Where(t => toCheck.Contains(t.Details.TagName) && t.CommsReady);
		}

		/// <summary>
		/// Raises the even <see cref="activeOutput"/>.
		/// </summary>
		/// <param name="toChange">The <see cref="ProxyClient"/> that has been modified.</param>
		private void CallProxyClientTagNameChange(ProxyClient toChange)
		{
			// Handlers run while the caller holds syncLock. Exceptions from a subscriber are
			// logged and swallowed, so a bad handler cannot abort tag updates or leave a loop half
			// done.
			try
			{
				ActivatorProviderConditionSet.Log.TraceEvent(TraceEventType.Information, 0, "CallProxyClientTagNameChange called with {0}", toChange);
				activeOutput?.Invoke(toChange, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				ActivatorProviderConditionSet.Log.TraceEvent(TraceEventType.Error, 0, "CallProxyClientChangeEvent threw {0}", ex);
			}
		}

		/// <summary>
		/// Raises the even <see cref="childContainer"/>.
		/// </summary>
		/// <param name="proxyClient">The <see cref="ProxyClient"/> that has been modified.</param>
		private void CallProxyUnsubscribe(ProxyClient proxyClient)
		{
			// Swallowed for the same reason, so removal still completes even if a subscriber
			// throws.
			try
			{
				ActivatorProviderConditionSet.Log.TraceEvent(TraceEventType.Information, 0, "CallProxyUnsubscribe called with {0}", proxyClient);
				childContainer?.Invoke(proxyClient, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				ActivatorProviderConditionSet.Log.TraceEvent(TraceEventType.Error, 0, "CallProxyUnsubscribe threw {0}", ex);
			}
		}
		/// <summary>
		/// Returns a copy of the specified proxy client list.
		/// </summary>
		/// <param name="original">The list of source <see cref="ProxyClient"/>s to copy.</param>
		/// <returns></returns>
		private List<ProxyClient> CloneList(IEnumerable<ProxyClient> original)
		{
			// Each element is cloned, so callers can change the result without affecting the
			// stored proxies.
			return original.Select(t=>t.Clone()).ToList();
		}

		/// <summary>
		/// Event handler to monitor IP address changes and respond accordingly.
		/// </summary>
		/// <param name="sender">Not needed.</param>
		/// <param name="e">New and old IP addresses.</param>
		private void OnIpAddressChanged(object sender, IpAddressChangeEventArgs e)
		{
			lock (this.syncLock)
			{
				// Equal addresses are ignored, so no assignments are rebuilt. A null NewIpAddress
				// throws here.
				if (e.NewIpAddress.Equals(e.OldIpAddress)) { return; }

				// Proxy IPs are rewritten before the assignments move to the new address. Both
				// sides then agree on which proxies count as local.
				this.EditFile(e.NewIpAddress);
				this.DataAssignments.OrderActivity(e.NewIpAddress);
			}
		}

		/// <summary>
		/// Filter method to select <see cref="ProxyClient"/>s with the same IP address as the machine this code
		/// is running on.
		/// </summary>
		/// <param name="proxyClient"></param>
		/// <returns></returns>
		private bool IsLocalProxy(ProxyClient proxyClient)
		{
			// A proxy whose IpAddress is null makes this throw, not return false. FormatVector is
			// queried on every call, so the comparison follows the current IP.
			return proxyClient.Details.IpAddress.Equals(this.FormatVector);
		}
		#endregion
	}
}
