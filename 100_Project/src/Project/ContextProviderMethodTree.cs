using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.ProjectLib;
using PRIRORA.StatusBarLib;

namespace Project
{
	internal class ContextProviderMethodTree
	{
		/// <summary>
		/// Diagnostic trace source for the proxy client events.
		/// </summary>
		private static readonly PRIRORA.Severity.SeverityTraceSource traceSource =
			new PRIRORA.Severity.SeverityTraceSource("ProxyClients", SourceLevels.Warning);

		private readonly object syncRoot = new object();

		/// <summary>
		/// The property to hold an instance of the data assignments instance.
		/// </summary>
		private IconManagerMethodTree dataAssignments;

		/// <summary>
		/// The property to hold an instance of the active proxy clients instance.
		/// </summary>
		private SelectionManagerMethodTree connectedProxies;

		/// <summary>
		/// The field holding the property's data.
		/// </summary>
		private PaneOptionsMethodTree restoreInfo;

		public ContextProviderMethodTree()
		{
			lock (syncRoot)
			{
				// The IP change handler is registered before the members it uses are assigned; a
				// change raised during this call would find them unset.
				string serverIpAddr = HostNetworkInfo.Instance.RegisterAndGetCurrentIpAddress(OnIpAddressChanged);

				DataAssignments = new IconManagerMethodTree(serverIpAddr);

				ConnectedProxies = new SelectionManagerMethodTree();
				// Both added and removed handlers go on the same list; OrderToolbar and
				// CopyConnection below expose those list events directly to outside subscribers.
				ConnectedProxies.cancelDisposed += OnProxyClientAdded;
				ConnectedProxies.queryPosition += OnProxyClientRemoved;
				ConnectedProxies.wrapperLength += OnProxyClientCommsDown;

				// Both assignment events share one handler, since each carries the tag and the
				// data it applies to.
				DataAssignments.childWrapper += OnTagAssignmentChanged;
				DataAssignments.previousLine += OnTagAssignmentChanged;
			}

			RestoreInfo = new PaneOptionsMethodTree();
		}

		/// <summary>
		/// Gets the data assignments instance.
		/// </summary>
		private IconManagerMethodTree DataAssignments
		{
			get => dataAssignments;
			set => dataAssignments = value;
		}

		/// <summary>
		/// Gets the active proxy clients instance.
		/// </summary>
		private SelectionManagerMethodTree ConnectedProxies
		{
			get => connectedProxies;
			set => connectedProxies = value;
		}

		/// <summary>
		/// Allows hooking up a method that will be called when a proxy client has been changed.
		/// </summary>
		public event EventHandler cancelDisposed;

		/// <summary>
		/// Allows hooking up a method that will be called when a proxy client needs to be removed.
		/// </summary>
		public event EventHandler queryPosition;

		/// <summary>
		/// Allows hooking up a method that will be called when a proxy client has been added or removed
		/// </summary>
		public event EventHandler OrderToolbar
		{
			add => ConnectedProxies.cancelDisposed += value;
			remove => ConnectedProxies.cancelDisposed -= value;
		}

		/// <summary>
		/// Allows hooking up a method that will be called when a proxy client communication object has been removed.
		/// </summary>
		public event EventHandler CopyConnection
		{
			add => ConnectedProxies.queryPosition += value;
			remove => ConnectedProxies.queryPosition -= value;
		}

		/// <summary>
		/// Gets a strongly-typed interface that has all the methods to deal with the persistance of settings.
		/// </summary>
		public PaneOptionsMethodTree RestoreInfo
		{
			get => restoreInfo;
			private set => restoreInfo = value;
		}

		/// <summary>
		/// The server IP address to name app instances with. Makes sense even if a remote server.
		/// </summary>
		public string JoinView => HostNetworkInfo.Instance.GetMainIpAddress();

		/// <summary>
		/// Marks all the running clients as out of sync with the loaded data, returns a list of them, empty if none.
		/// </summary>
		public List<ProxyClient> DisableDirectory()
		{
			lock (syncRoot)
			{
				// CopyConnection returns a fresh list, so filtering or iterating it here does not
				// disturb the registry's own collection.
				List<ProxyClient> clients = ConnectedProxies.CopyConnection();
				// Flags are set on the registry's own instances before cloning, so the out-of-sync
				// state persists after return; callers only receive copies and cannot change the
				// registry through them.
				clients.ForEach(t => t.InSyncWithLoadedData = false);

				return CloneClients(clients);
			}
		}

		/// <summary>
		/// Returns a list containing all the running DataOriginator clients, empty if none.
		/// </summary>
		public List<ProxyClient> AllocateStore()
		{
			lock (syncRoot)
			{
				List<ProxyClient> dataOriginators = ConnectedProxies.CopyConnection()
					.Where(t => t.Details.CommandBehaviour == ClientDataBehaviour.DataOriginator).ToList();

				return CloneClients(dataOriginators);
			}
		}

		/// <summary>
		/// Returns a list containing all the running clients, empty if none.
		/// </summary>
		public IEnumerable<ProxyClient> CleanClient()
		{
			lock (syncRoot)
			{
				return CloneClients(ConnectedProxies.CopyConnection());
			}
		}

		/// <summary>
		/// Returns true if there's a running client tagged as the local front panel, false if none.
		/// </summary>
		public bool ListStream()
		{
			lock (syncRoot)
			{
				// Exact, case-sensitive match on the fixed tag name; no other front-panel tag
				// counts.
				return ConnectedProxies.CopyConnection().Any(t => t.Details.TagName == "LocalFrontPanel1");
			}
		}

		/// <summary>
		/// Returns true if all the running clients on the server IP address are in sync with the loaded data.
		/// </summary>
		public bool CloneOutline()
		{
			lock (syncRoot)
			{
				// Only clients whose IP equals the current main IP address are checked; with no
				// such clients, All returns true.
				return ConnectedProxies.CopyConnection().Where(t => t.Details.IpAddress.Equals(JoinView))
					.All(t => t.InSyncWithLoadedData);
			}
		}

		/// <summary>
		/// Returns a proxy client corresponding to the specified tag, null if not found.
		/// </summary>
		public ProxyClient OrderMenu(string tag)
		{
			lock (syncRoot)
			{
				// Comparison is case-sensitive and ordinal via string.Equals; a null tag throws
				// here. The match is cloned so the caller cannot mutate the registered client.
				return ConnectedProxies.CopyConnection().FirstOrDefault(t => tag.Equals(t.Details.TagName))?.Clone();
			}
		}

		/// <summary>
		/// Returns a proxy client corresponding to the specified unique ID, null if not found.
		/// </summary>
		internal ProxyClient ReduceAddin(Guid uniqueId)
		{
			lock (syncRoot)
			{
				// Unlike the other lookups, this returns the registered instance itself rather
				// than a clone, so changes made by the caller affect the registry.
				return ConnectedProxies.OrderToolbar(uniqueId);
			}
		}

		/// <summary>
		/// Called when a local client has been created/started, adds a proxy client for it.
		/// </summary>
		internal void ReplaceDomain(Client client, IProjectServiceCallback callback)
		{
			lock (syncRoot)
			{
				var isLocal = client.Details.NetworkGroup ==
				              PRIRORA.NetworkDatabaseLib.NetworkGroupManager.Instance.GetNetworkGroup();

				var newClient = new ActivatorScopeMethodTree(
					new ProxyClientDetails(client.Details, HostNetworkInfo.Instance.GetMainIpAddress(), isLocal),
					client.UniqueId, callback, ThreadPriority.BelowNormal);

				traceSource.TraceEvent(TraceEventType.Information, 0,
					@"AddAppLocalProxyClient called with client {0}", newClient);

				ConnectedProxies.OrderMenu(newClient);
			}
		}

		/// <summary>
		/// Adds a proxy client for a remote client.
		/// </summary>
		/// <remarks>This method will not assign data nor update the client, an additional call is required.</remarks>
		internal void ReduceForm(ConfigQueueMethodTree client)
		{
			lock (syncRoot)
			{
				traceSource.TraceEvent(TraceEventType.Information, 0,
					@"AddRemoteProxyClient called with client {0}", client);

				ConnectedProxies.OrderMenu(client);
			}
		}

		/// <summary>
		/// Updates the client corresponding to the specified communication object.
		/// </summary>
		internal void AddEditor(IContextChannel channel)
		{
			lock (syncRoot)
			{
				ConnectedProxies.AllocateStore(channel);
			}
		}

		/// <summary>
		/// Called when a local/remote client has been unsubscribed, removes its proxy client and informs listeners.
		/// </summary>
		public void PrintOutline(Guid uniqueId)
		{
			lock (syncRoot)
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, @"ClientIsUnsubscribed called with client {0}",
					uniqueId);

				// An unknown ID is ignored silently; no event is raised.
				ProxyClient proxyClient = ConnectedProxies.OrderToolbar(uniqueId);

				if (proxyClient != null)
				{
					// Removal happens before the unsubscribe notification, so listeners of
					// queryPosition never find the client still registered.
					ConnectedProxies.CleanClient(uniqueId);

					//warn all local editors that connection to server has been lost.
					if (proxyClient.Details.IpAddress == JoinView &&
					    proxyClient.Details.Type == ComponentType.Editor && proxyClient.Details.NetworkIndex == 1)
					{
						foreach (var sib in ConnectedProxies.JoinView().Where(t => t.Details.Type != ComponentType.App))
						{
							UpdateTagAssignment(sib, string.Empty);
						}
					}

					CallProxyUnsubscribe(proxyClient);
				}
			}
		}

		/// <summary>
		/// Called by a remote client to instruct the server (optionally) to assign a tag to the client.
		/// </summary>
		public bool IncreaseForm(TagAssignmentData assignment)
		{
			lock (syncRoot)
			{
				traceSource.TraceEvent(TraceEventType.Information, 0,
					@"AddTagForRemote called with IP={0} App={1} Slot={2}", assignment.MachineIpAddr,
					assignment.AppType, assignment.SlotIndex);

				return DataAssignments.AllocateBookmark(assignment, true);
			}
		}

		/// <summary>
		/// Called by a remote client to instruct the server to remove a tag assignmnent from the database.
		/// </summary>
		public bool UnregisterSelection(TagAssignmentData assignment)
		{
			lock (syncRoot)
			{
				traceSource.TraceEvent(TraceEventType.Information, 0,
					@"RemoveTag called with IP={0} App={1} Slot={2}", assignment.MachineIpAddr, assignment.AppType,
					assignment.SlotIndex);

				return DataAssignments.DisconnectBitmap(assignment);
			}
		}

		/// <summary>
		/// Writes the connections and the data assignments to the console.
		/// </summary>
		public void BuildFile()
		{
			lock (syncRoot)
			{
				Console.WriteLine(@"Connections:");
				ConnectedProxies.CloneOutline();

				Console.WriteLine(@"Data assignments:");
				DataAssignments.ReplaceDomain();
			}
		}

		/// <summary>
		/// Called when the local IP address has changed, updates data and calls local existing asignments to IP address.
		/// </summary>
		public void ReduceDisk(string ipAddress)
		{
			traceSource.TraceEvent(TraceEventType.Warning, 0,
				@"IpAddressChange called, remaking local client assignments with IP address {0}", ipAddress);

			lock (syncRoot)
			{
				// Only local proxy client instances (ActivatorScopeMethodTree) get the new
				// address; remote clients keep theirs.
				foreach (var proxyClient in ConnectedProxies.JoinView().OfType<ActivatorScopeMethodTree>())
				{
					proxyClient.Details.IpAddress = ipAddress;
				}

				ConnectedProxies.ListStream();
			}
		}

		/// <summary>
		/// Updates all the proxy clients with a certain tag assignment.
		/// </summary>
		/// <remarks>The IP address on the specified tag assignment, may not be the current server IP address.</remarks>
		private void OnTagAssignmentChanged(object sender, EditorConverterMethodTree e)
		{
			lock (syncRoot)
			{
				foreach (var proxyClient in ConnectedProxies.JoinView().Where(t => t.CommsReady && t.Details.Type == e.Data.AppType &&
				                                                                   t.Details.IpAddress == e.Data.MachineIpAddr))
				{
					UpdateTagAssignment(proxyClient, e.Tag);
				}
			}
		}

		/// <summary>
		/// Updates the specified proxy client with the specified tag name.
		/// </summary>
		private void UpdateTagAssignment(ProxyClient proxyClient, string tag)
		{
			lock (syncRoot)
			{
				//no change, so the tag has already been set or cleared.
				if (tag.Equals(proxyClient.Details.TagName))
				{
					return;
				}

				//the client might just have its tag removed, this is accepted, otherwise:
				if (!string.IsNullOrWhiteSpace(tag))
				{
					//check that the tag selected is also valid for the specified client type:
					if (!tag.Contains(proxyClient.Details.Type.ToString()))
					{
						traceSource.TraceEvent(TraceEventType.Error, 0,
							@"UpdateTagAssignment cannot assign the tag '{0}' to a client of app '{1}'", tag,
							proxyClient.Details.Type);

						return;
					}
				}

				proxyClient.Details.TagName = tag;

				CallProxyClientTagNameChange(proxyClient);
			}
		}

		/// <summary>
		/// Will be called if the physical client is removed, e.g. crashes (can happen during connection limbo).
		/// </summary>
		private void OnProxyClientRemoved(object sender, EventArgs e)
		{
			if (!(sender is ProxyClient proxyClient))
				return;

			traceSource.TraceEvent(TraceEventType.Information, 0,
				@"OnProxyClientRemoved called on client {0}", proxyClient);

			// Clearing the tag first means listeners see the client untagged before related
			// clients are disabled.
			UpdateTagAssignment(proxyClient, string.Empty);

			// Compares with the address held by the data assignments, which is updated only after
			// ReduceDisk during an IP change; a client on any other address counts as remote and
			// its related clients are disabled.
			if (!Equals(proxyClient.Details.IpAddress, DataAssignments.CurrentServerIpAddress))
			{
				DisableRelatedClientsCommandStatus(proxyClient);
			}
			else
			{
				traceSource.TraceEvent(TraceEventType.Information, 0,
					@"OnProxyClientRemoved: local client ""{0}"" has disconnected", proxyClient.Details);
			}

			// Only local clients have their assignment removed from the database; remote
			// assignments stay so the tag can be restored when the client reconnects.
			if (proxyClient.Details.IsLocal)
			{
				DataAssignments.DisconnectBitmap(new TagAssignmentData(proxyClient.Details.Type,
					proxyClient.Details.IpAddress, proxyClient.Details.NetworkGroup, proxyClient.Details.NetworkIndex,
					proxyClient.Details.ProcessId));
			}
		}

		/// <summary>
		/// Gets called when a new client has been added to the proxy client list either due to a connection request for a new remote client, or due to a local client being created.
		/// </summary>
		/// <remarks>Looks through the assignment db to see if there's a tag assigned to a client, and assigns if found. Also enables any disabled related clients.</remarks>
		private void OnProxyClientAdded(object sender, EventArgs e)
		{
			if (!(sender is ProxyClient proxyClient))
				return;

			traceSource.TraceEvent(TraceEventType.Information, 0,
				@"OnProxyClientAdded called on client {0}", proxyClient);

			// Local clients are registered in the assignment database before the tag lookup below,
			// so a newly stored assignment can be found immediately.
			if (proxyClient.Details.IsLocal)
			{
				if (!DataAssignments.AllocateBookmark(new TagAssignmentData(
					proxyClient.Details.Type, proxyClient.Details.IpAddress, proxyClient.Details.NetworkGroup,
					proxyClient.Details.NetworkIndex, proxyClient.Details.ProcessId), false))
				{
					traceSource.TraceEvent(TraceEventType.Warning, 0,
						@"OnProxyClientAdded failed to tag client ""{0}""", proxyClient);

					StatusBar.SendMessage(new WarningMsgEventArgs($"Can't connect a remote client from {proxyClient.Details.MachineName} to the showfile, check the network group configuration."));
				}
			}

			//retrieve the tag, this will return empty if none is found.
			string tag = DataAssignments.CopyConnection(proxyClient.Details);

			//assigning a tag will cause a tag name callback.
			if (tag != string.Empty)
			{
				traceSource.TraceEvent(TraceEventType.Information, 0,
					@"OnProxyClientAdded Assigning tag for client ""{0}""", proxyClient);

				UpdateTagAssignment(proxyClient, tag);
			}

			// Runs after tagging so that related clients are matched against the client's newly
			// assigned tag.
			EnableRelatedClientsCommandStatus(proxyClient);
		}

		/// <summary>
		/// Called when first trying to send a message to the client, and it fails.
		/// </summary>
		private void OnProxyClientCommsDown(object sender, EventArgs e)
		{
			// The handlers registered here run without taking syncRoot themselves, except through
			// the calls they make.
			if (!(sender is ProxyClient proxyClient))
				return;

			traceSource.TraceEvent(TraceEventType.Information, 0,
				@"OnProxyClientCommsDown called with {0}", proxyClient);

			//find and remove it from the proxy client list.
			ConnectedProxies.CleanClient(proxyClient.UniqueId);
		}

		/// <summary>
		/// This method disables any proxy clients based on data being assigned to the specified client.
		/// </summary>
		private void DisableRelatedClientsCommandStatus(ProxyClient proxyClient)
		{
			// Only clients not already disabled are touched, so a repeated disconnect posts no
			// second status-bar warning.
			var clientsToDisable = GetRelatedClients(proxyClient).Where(t => t.DisabledForServerCommands == false).ToList();

			if (clientsToDisable.Count > 0)
			{
				foreach (var client in clientsToDisable)
				{
					traceSource.TraceEvent(TraceEventType.Information, 0,
						$@"DisableRelatedClientsCommandStatus on {client}");

					client.DisabledForServerCommands = true;
				}

				// The index is fetched only when something changed, and only for the message text.
				var index = DataAssignments.JoinView(proxyClient.Details);

				StatusBar.SendMessage(new WarningMsgEventArgs($@"Disabling showfile clients in {(proxyClient.Details.IsLocal ? "local" : "remote")} slot {index} due to a network disconnection."));
			}
		}

		/// <summary>
		/// This method enables any proxy clients that were disabled based on having the same assignment in the databse.
		/// </summary>
		private void EnableRelatedClientsCommandStatus(ProxyClient proxyClient)
		{
			// Mirrors the disable path: only disabled clients are counted, so reconnects without
			// earlier disables post no message.
			var clientsToEnable = GetRelatedClients(proxyClient).Where(t => t.DisabledForServerCommands).ToList();

			if (clientsToEnable.Count > 0)
			{
				foreach (var client in clientsToEnable)
				{
					traceSource.TraceEvent(TraceEventType.Information, 0,
						$@"EnableRelatedClientsCommandStatus on {client}");

					client.DisabledForServerCommands = false;
				}

				var index = DataAssignments.JoinView(proxyClient.Details);

				StatusBar.SendMessage(new WarningMsgEventArgs($@"Re-enabling showfile clients in {(proxyClient.Details.IsLocal ? "local" : "remote")} slot {index} now that their network connection is OK."));
			}
		}

		/// <summary>
		/// If the server IP address has changed, updates the local clients and the data assignments with it.
		/// </summary>
		private void OnIpAddressChanged(object sender, IpAddressChangeEventArgs e)
		{
			lock (syncRoot)
			{
				// An unchanged address is ignored, avoiding a rewrite of local client addresses
				// and assignments.
				if (e.NewIpAddress.Equals(e.OldIpAddress))
				{
					return;
				}

				// Local clients are updated before the assignment store, so both agree on the new
				// address once the lock is released.
				ReduceDisk(e.NewIpAddress);

				DataAssignments.AllocateStore(e.NewIpAddress);
			}
		}

		/// <summary>
		/// Returns all connected clients whose tags are assigned in the database to the same data as the specified client.
		/// </summary>
		/// <remarks>This method creates a new enumerable for the clients affected, not a new list, so the list must not be modified during the call.</remarks>
		private IEnumerable<ProxyClient> GetRelatedClients(ProxyClient proxyClient)
		{
			//get all the data now, including all local.
			var assignedTagList = DataAssignments.ListStream(proxyClient.Details);

			// The query is deferred: it runs only when enumerated, and the list it reads is a
			// fresh copy returned by CopyConnection. Clients without ready comms are never
			// included.
			return ConnectedProxies.CopyConnection().Where(t => assignedTagList.Contains(t.Details.TagName) && t.CommsReady);
		}

		/// <summary>
		/// Invokes the call to proxy client has changed, allows others such as the clients to update connections, subscribe, etc.
		/// </summary>
		private void CallProxyClientTagNameChange(ProxyClient proxyClient)
		{
			try
			{
				traceSource.TraceEvent(TraceEventType.Information, 0,
					@"CallProxyClientTagNameChange called with {0}", proxyClient);

				// Listener exceptions are caught and logged so one failing subscriber cannot abort
				// tag updates in progress under the lock.
				cancelDisposed?.Invoke(proxyClient, EventArgs.Empty);
			}
			catch (Exception e)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0,
					@"CallProxyClientChangeEvent threw {0}", e);
			}
		}

		/// <summary>
		/// Invokes the call to remove proxy client.
		/// </summary>
		private void CallProxyUnsubscribe(ProxyClient proxyClient)
		{
			try
			{
				traceSource.TraceEvent(TraceEventType.Information, 0,
					@"CallProxyUnsubscribe called with {0}", proxyClient);

				// As with the tag-change event, listener failures are logged and swallowed so
				// removal still completes.
				queryPosition?.Invoke(proxyClient, EventArgs.Empty);
			}
			catch (Exception e)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0,
					@"CallProxyUnsubscribe threw {0}", e);
			}
		}

		/// <summary>
		/// Returns a list of clones of the specified proxy clients.
		/// </summary>
		private List<ProxyClient> CloneClients(IEnumerable<ProxyClient> proxyClients)
		{
			// Each element is cloned so callers never hold the registry's live instances; an empty
			// input gives an empty list.
			return proxyClients.Select(t => t.Clone()).ToList();
		}
	}
}
