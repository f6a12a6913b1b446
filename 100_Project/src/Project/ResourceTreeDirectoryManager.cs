namespace Project
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.ServiceModel;
	using System.Threading;

	using PRIRORA.CmdInterp;
	using PRIRORA.NetworkDatabaseLib;
	using PRIRORA.NetworkTypes;
	using PRIRORA.NetworkUtils;
	using PRIRORA.ProjectLib;
	using PRIRORA.Severity;
	using PRIRORA.StatusBarLib;
	using PRIRORA.UtilsLib;

	class ResourceTreeDirectoryManager
	{
		#region Fields

		XmlFileListDirectoryManager dataAssignments;
		NetworkLayoutDirectoryManager connectedProxies;
		ActivityContextDirectoryManager restoreInfo;
		readonly object syncRoot = new object();

		static readonly TraceSource traceSource = new SeverityTraceSource("ProxyClients", SourceLevels.Warning);

		#endregion

		#region Construction

		public ResourceTreeDirectoryManager()
		{
			// The handlers are wired under the lock, so a callback cannot run against a half-built
			// set of managers. RestoreInfo plays no part in them, so it is created after the lock
			// is released.
			lock (syncRoot)
			{
				// This registers OnIpAddressChange and reads the current address in one call, so
				// the address passed to XmlFileListDirectoryManager is the one in force when
				// change handling begins.
				string ipAddress = Singleton<HostNetworkInfo>.Instance.RegisterAndGetCurrentIpAddress(OnIpAddressChange);
				DataAssignments = new XmlFileListDirectoryManager(ipAddress);
				ConnectedProxies = new NetworkLayoutDirectoryManager();
				ConnectedProxies.lastTimer += OnProxyClientAdded;
				ConnectedProxies.timerLength += OnProxyClientRemoved;
				ConnectedProxies.parentUri += OnProxyClientCommsDown;
				DataAssignments.firstAddress += OnClientAssignmentChanged;
				DataAssignments.rootLog += OnClientAssignmentChanged;
			}
			RestoreInfo = new ActivityContextDirectoryManager();
		}

		#endregion

		#region Private properties

		XmlFileListDirectoryManager DataAssignments
		{
			get
			{
				return dataAssignments;
			}
			set
			{
				dataAssignments = value;
			}
		}

		NetworkLayoutDirectoryManager ConnectedProxies
		{
			get
			{
				return connectedProxies;
			}
			set
			{
				connectedProxies = value;
			}
		}

		#endregion

		#region Events

		public event EventHandler lastTimer;
		public event EventHandler timerLength;

		public event EventHandler DetachPackage
		{
			add
			{
				ConnectedProxies.lastTimer += value;
			}
			remove
			{
				ConnectedProxies.lastTimer -= value;
			}
		}

		public event EventHandler ShowSymbol
		{
			add
			{
				ConnectedProxies.timerLength += value;
			}
			remove
			{
				ConnectedProxies.timerLength -= value;
			}
		}

		#endregion

		#region Fun properties

		public ActivityContextDirectoryManager RestoreInfo
		{
			get
			{
				return restoreInfo;
			}
			private set
			{
				restoreInfo = value;
			}
		}

		// Get the IP address of the machine that is running the current instance of this app
		public string DeployMenu
		{
			get
			{
				return Singleton<HostNetworkInfo>.Instance.GetMainIpAddress();
			}
		}

		#endregion

		#region Interesting methods

		// Get your ProxyClients - for returning to a ProjectService to provide a show's component listing
		public List<ProxyClient> PublishPartition()
		{
			lock (syncRoot)
			{
				List<ProxyClient> proxies = ConnectedProxies.ShowSymbol();

				// Every listed client is marked out of sync with the loaded data before copies are
				// handed back to the service. The flag is set on the live objects, not just on the
				// copies.
				proxies.ForEach(t => t.InSyncWithLoadedData = false);

				// Callers get clones, so changes they make never reach the live ProxyClients held
				// by ConnectedProxies.
				return CloneProxies(proxies);
			}
		}

		// Get your ProxyClients - where the client is a data originator
		public List<ProxyClient> RemoveTeltanex()
		{
			lock (syncRoot)
			{
				List<ProxyClient> proxies = ConnectedProxies.ShowSymbol().Where(t => t.Details.CommandBehaviour == ClientDataBehaviour.DataOriginator).ToList();

				return CloneProxies(proxies);
			}
		}

		// Get copies of all your ProxyClients
		public IEnumerable<ProxyClient> UncheckQueue()
		{
			lock (syncRoot)
			{
				return CloneProxies(ConnectedProxies.ShowSymbol());
			}
		}

		// See if any ProxyClient carries the LocalFrontPanel1 tag
		public bool QuoteProject()
		{
			lock (syncRoot)
			{
				return ConnectedProxies.ShowSymbol().Any(t => (t.Details.TagName == "LocalFrontPanel1"));
			}
		}

		public bool SearchProject()
		{
			lock (syncRoot)
			{
				// Only clients on this machine's main IP address count here. If there are none,
				// All returns true.
				return ConnectedProxies.ShowSymbol().Where(IsOnLocalIpAddress).All(t => (t.InSyncWithLoadedData));
			}
		}

		public ProxyClient CleanNetwork(String tagName)
		{
			lock (syncRoot)
			{
				// tagName must not be null, since Equals is called on it. The result is null when
				// no client has that tag.
				return ConnectedProxies.ShowSymbol().FirstOrDefault(t => (tagName.Equals(t.Details.TagName)))?.Clone();
			}
		}

		#endregion

		#region ClientAssignmentView callback handlers

		internal ProxyClient ViewPlugin(Guid uniqueId)
		{
			lock (syncRoot)
			{
				return ConnectedProxies.DetachPackage(uniqueId);
			}
		}

		#endregion

		#region Service callback handlers

		// Handle AddAppLocalProxyClient from ProjectService
		internal void UpdateStore(Client client, IProjectServiceCallback callback)
		{
			lock (syncRoot)
			{
				// We base the IsLocal status on an exact IP address match. This IsLocal status is maintained
				//   in ProxyClients but not necessarily for any other type of IClient.
				// Must create a new ProxyClient here with our own copy of the client details so that the
				//   IsLocal status is set before the client is added.
				bool isLocal = client.Details.NetworkGroup == NetworkGroupManager.Instance.GetNetworkGroup();
				// IsLocal is fixed when the details are built, before CleanNetwork adds the
				// client, so the added handlers already see the right local status. The match is
				// on network group, not on IP address.
				BitmapSiteDirectoryManager newProxyClient = new BitmapSiteDirectoryManager(
					new ProxyClientDetails(client.Details, Singleton<HostNetworkInfo>.Instance.GetMainIpAddress(), isLocal),
					client.UniqueId, callback, ThreadPriority.BelowNormal
				);

				traceSource.TraceEvent(TraceEventType.Information, 0, "AddAppLocalProxyClient called with client {0}", newProxyClient);
				ConnectedProxies.CleanNetwork(newProxyClient);
			}
		}

		// Handle AddRemoteProxyClient from ProjectService
		internal void RebuildAssembly(ControlOptionsDirectoryManager client)
		{
			lock (syncRoot)
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "AddRemoteProxyClient called with client {0}", client);
				ConnectedProxies.CleanNetwork(client);
			}
		}

		internal void QuoteGroup(IContextChannel channel)
		{
			lock (syncRoot)
			{
				ConnectedProxies.RemoveTeltanex(channel);
			}
		}

		// Handle ClientIsUnsubscribed from ProjectService
		public void SortDevice(Guid uniqueId)
		{
			lock (syncRoot)
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "ClientIsUnsubscribed called with client {0}", uniqueId);
				// The client is removed first. A null result means the id was unknown or already
				// gone, and then no unsubscribe event is raised.
				ProxyClient removedProxyClient = ConnectedProxies.DetachPackage(uniqueId);
				if (removedProxyClient != null)
				{
					// Making this IClient is no longer a data originator
					// Remove the Data assignment from ConnectedProxies
					// Callback notification that this data assignment has potentially changed
					ConnectedProxies.UncheckQueue(uniqueId);
					// When the local ClientVmix on network index 1 unsubscribes, the tags of all
					// remaining clients are cleared, except LocalFrontPanel clients.
					if (removedProxyClient.Details.IpAddress == DeployMenu &&
						removedProxyClient.Details.Type == ComponentType.ClientVmix &&
						removedProxyClient.Details.NetworkIndex == 1)
					{
						foreach (ProxyClient client in ConnectedProxies.DeployMenu().Where(t => t.Details.Type != ComponentType.LocalFrontPanel))
						{
							UpdateTagAssignment(client, String.Empty);
						}
					}

					// The unsubscribe event goes out only after the tags have been cleared, so
					// listeners already see the cleared state.
					CallProxyUnsubscribe(removedProxyClient);
				}
			}
		}

		#endregion (Service callback handlers)

		#region ClientAssignment callback handlers

		// Handle AddTagForRemote from ClientAssignmentView
		public Boolean CleanForm(TagAssignmentData data)
		{
			lock (syncRoot)
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "AddTagForRemote called with IP={0} App={1} Slot={2}", data.MachineIpAddr, data.AppType, data.SlotIndex);
				return DataAssignments.BatchBuildServer(data, true);
			}
		}

		// Handle RemoveTag from ClientAssignmentView
		public Boolean CopyMenuItem(TagAssignmentData data)
		{
			lock (syncRoot)
			{
				// App and Slot are passed as arguments 1 and 2, so the log shows the IP address as
				// App and the app type as Slot.
				traceSource.TraceEvent(TraceEventType.Information, 0, "RemoveTag called with App={0} Slot={1}", data.MachineIpAddr, data.AppType, data.SlotIndex);
				return DataAssignments.SaveReference(data);
			}
		}

		// Invoked from ShowController
		public void ConnectConfig()
		{
			lock (syncRoot)
			{
				Console.WriteLine("Connections:");
				ConnectedProxies.SearchProject();
				Console.WriteLine("Data assignments:");
				DataAssignments.UpdateStore();
			}
		}

		/// <summary>
		/// The warning is traced before the lock is taken. This method is also reached from
		/// OnIpAddressChange, which already holds syncRoot, and the lock is re-entrant.
		/// </summary>
		public void DeploySolution(string ipAddress)
		{
			traceSource.TraceEvent(TraceEventType.Warning, 0, "IpAddressChange called, remaking local client assignments with IP address {0}", ipAddress);
			lock (syncRoot)
			{
				// Only BitmapSiteDirectoryManager clients are moved to the new address. Those are
				// the ones UpdateStore creates for local clients.
				foreach (BitmapSiteDirectoryManager client in ConnectedProxies.DeployMenu().OfType<BitmapSiteDirectoryManager>())
				{
					client.Details.IpAddress = ipAddress;
				}

				ConnectedProxies.QuoteProject();
			}
		}

		// Helper extension to ClientAssignmentChanged to manage the case where our copy of the
		//   client is a Remote type - for us to notify the ProjectService of the changes to our
		//   local copy.
		void OnClientAssignmentChanged(Object sender, BuilderEditorDirectoryManager assignment)
		{
			lock (syncRoot)
			{
				foreach (ProxyClient client in ConnectedProxies.DeployMenu())
				{
					// A client whose comms are not ready is skipped, so its tag stays as it was
					// until it is tagged again, for example in OnProxyClientAdded.
					if ((client.CommsReady) && (client.Details.Type == assignment.Data.AppType && client.Details.IpAddress == assignment.Data.MachineIpAddr))
					{
						UpdateTagAssignment(client, assignment.Tag);
					}
				}
			}
		}

		// Alter the ProxyClient name (and provide notifications)
		void UpdateTagAssignment(ProxyClient client, String tag)
		{
			lock (syncRoot)
			{
				// An unchanged tag does nothing and raises no event. A tag must contain the
				// client's type name to be accepted. An empty or whitespace tag always clears the
				// tag and skips that check.
				if (tag.Equals(client.Details.TagName) == false)
				{
					if ((String.IsNullOrWhiteSpace(tag) == false) && (tag.Contains(client.Details.Type.ToString()) == false))
					{
						traceSource.TraceEvent(TraceEventType.Error, 0, "UpdateTagAssignment cannot assign the tag '{0}' to a client of app '{1}'", tag, client.Details.Type);
						// A rejected tag leaves the name unchanged and raises no change event.
						return;
					}
					else
					{
						client.Details.TagName = tag;
					}
					CallProxyClientTagNameChange(client);
				}
			}
		}

		// Handle removal of ProxyClients from our connections
		void OnProxyClientRemoved(object sender, EventArgs e)
		{
			// This handler and the other ConnectedProxies handlers take no lock themselves.
			// UpdateTagAssignment locks on its own, but the disable, enable and DataAssignments
			// steps run outside syncRoot unless the caller already holds it.
			ProxyClient removedProxyClient = sender as ProxyClient;
			if (removedProxyClient != null)
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "OnProxyClientRemoved called on client {0}", removedProxyClient);

				// The tag is cleared before GetRelatedClients runs. This client's own tag is
				// therefore empty when related clients are matched by tag.
				UpdateTagAssignment(removedProxyClient, String.Empty);

				// Only a client whose address differs from the current server address disables its
				// group. A local disconnect is just traced.
				if (!Object.Equals(removedProxyClient.Details.IpAddress, DataAssignments.CurrentServerIpAddress))
				{
					// Remote client has disconnected
					DisableRelatedClientsCommandStatus(removedProxyClient);
				}
				else
				{
					traceSource.TraceEvent(TraceEventType.Information, 0, "OnProxyClientRemoved: local client \"{0}\" has disconnected", removedProxyClient.Details);
				}

				if (removedProxyClient.Details.IsLocal)
				{
					// A local client's data assignment is released when it is removed, mirroring
					// the BatchBuildServer call in OnProxyClientAdded.
					DataAssignments.SaveReference(new TagAssignmentData(removedProxyClient.Details.Type, removedProxyClient.Details.IpAddress, removedProxyClient.Details.NetworkGroup, removedProxyClient.Details.NetworkIndex, removedProxyClient.Details.ProcessId));
				}
			}
		}

		// Handle the addition of a new ProxyClient to the set of known client connections
		void OnProxyClientAdded(object sender, EventArgs e)
		{
			ProxyClient addedProxyClient = sender as ProxyClient;
			if (addedProxyClient != null)
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "OnProxyClientAdded called on client {0}", addedProxyClient);

				// BatchBuildServer is only tried for local clients. If it fails, a warning is
				// shown, but the client is still tagged and enabled below.
				if ((addedProxyClient.Details.IsLocal) &&
					(DataAssignments.BatchBuildServer(new TagAssignmentData(addedProxyClient.Details.Type, addedProxyClient.Details.IpAddress, addedProxyClient.Details.NetworkGroup, addedProxyClient.Details.NetworkIndex, addedProxyClient.Details.ProcessId), false) == false))
				{
					traceSource.TraceEvent(TraceEventType.Warning, 0, "OnProxyClientAdded failed to tag client \"{0}\"", addedProxyClient);
					StatusBar.SendMessage(new WarningMsgEventArgs("Can't connect a remote client from " + addedProxyClient.Details.MachineName + " to the showfile, check the network group configuration."));
				}

				// See if there is a data originator assigned for this IClients type, and
				//   if so notify this new IClient by tagging it - so it will be inSync.
				String tag = DataAssignments.ShowSymbol(addedProxyClient.Details);
				// An empty string means no data originator is assigned for this client's type.
				if (tag != String.Empty)
				{
					traceSource.TraceEvent(TraceEventType.Information, 0, "OnProxyClientAdded Assigning tag for client \"{0}\"", addedProxyClient);
					UpdateTagAssignment(addedProxyClient, tag);
				}

				// This runs on every add, so a reconnect clears the disabled flag that
				// DisableRelatedClientsCommandStatus set on the group.
				EnableRelatedClientsCommandStatus(addedProxyClient);
			}
		}

		// Handle ControllableCommsDown event, produced by network thread(s)
		void OnProxyClientCommsDown(object sender, EventArgs e)
		{
			ProxyClient proxyClient = sender as ProxyClient;
			if (proxyClient != null)
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "OnProxyClientCommsDown called with {0}", proxyClient);
				// A comms-down event removes only the data assignment. The client stays in
				// ConnectedProxies until its removal is reported separately.
				ConnectedProxies.UncheckQueue(proxyClient.UniqueId);
			}
		}

		// Disable all proxy clients in the ProxyClient's Group (i.e. all with IsLocal and matching NetworkGroup)
		void DisableRelatedClientsCommandStatus(ProxyClient client)
		{
			//
			// List out those proxy clients in the group that are not yet disabled for server commands
			//
			List<ProxyClient> effectedGroup =
				(from proxy in GetRelatedClients(client)
				 where proxy.DisabledForServerCommands == false
				 select proxy).ToList();

			//
			// For each of these, set their DisabledForServerCommands flag
			//
			if (effectedGroup.Count > 0)
			{
				// Only clients not yet disabled are listed. A repeated disconnect therefore shows
				// no second status-bar warning.
				foreach (ProxyClient proxy in effectedGroup)
				{
					traceSource.TraceEvent(TraceEventType.Information, 0, String.Format("DisableRelatedClientsCommandStatus on {0}",
											proxy));
					proxy.DisabledForServerCommands = true;
				}

				//
				// Show a status bar message
				//
				uint? slot = DataAssignments.DeployMenu(client.Details);
				// slot can be null, and then the message shows an empty slot.
				StatusBar.SendMessage(new WarningMsgEventArgs(String.Format("Disabling showfile clients in {0} slot {1} due to a network disconnection.",
										 (client.Details.IsLocal ? "local" : "remote"), slot)));
			}
		}

		// Re-enable all proxy clients in the ProxyClient's Group (i.e. all with IsLocal and matching NetworkGroup)
		void EnableRelatedClientsCommandStatus(ProxyClient client)
		{
			//
			// List out those proxy clients in the group that are disabled for server commands
			//
			List<ProxyClient> effectedGroup =
				(from proxy in GetRelatedClients(client)
				 where proxy.DisabledForServerCommands == true
				 select proxy).ToList();

			//
			// For each of these, clear their DisabledForServerCommands flag
			//
			if (effectedGroup.Count > 0)
			{
				foreach (ProxyClient proxy in effectedGroup)
				{
					traceSource.TraceEvent(TraceEventType.Information, 0, String.Format("EnableRelatedClientsCommandStatus on {0}",
											proxy));
					proxy.DisabledForServerCommands = false;
				}

				//
				// Show a status bar message
				//
				uint? slot = DataAssignments.DeployMenu(client.Details);
				StatusBar.SendMessage(new WarningMsgEventArgs(String.Format("Re-enabling showfile clients in {0} slot {1} now that their network connection is OK.",
										 (client.Details.IsLocal ? "local" : "remote"), slot)));
			}
		}

		IEnumerable<ProxyClient> GetRelatedClients(ProxyClient client)
		{
			// The group is the set of tag names DataAssignments gives for this client. Only
			// clients with ready comms are matched, so disconnected ones are never toggled.
			List<string> resolver = DataAssignments.QuoteProject(client.Details);

			//
			// List out those proxy clients whose tag is in the group and whose comms are ready
			//
			return (from proxy in ConnectedProxies.ShowSymbol()
					where resolver.Contains(proxy.Details.TagName) == true &&
							proxy.CommsReady == true
					select proxy);
		}
		#endregion (ClientAssignment callback handlers)

		#region Implementation event raisers

		// Called on the thread responsible for client assignment state to raise a ProxyClient change event
		void CallProxyClientTagNameChange(ProxyClient client)
		{
			try
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "CallProxyClientTagNameChange called with {0}", client);
				// The event handlers run inside the caller's lock. An exception they throw is only
				// traced, so a failing listener cannot break tag updates.
				lastTimer?.Invoke(client, EventArgs.Empty);
			}
			catch (Exception e)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "CallProxyClientChangeEvent threw {0}", e);
			}
		}

		// Called on the thread responsible for client assignment state to raise a ProxyClient unsubscribe event
		void CallProxyUnsubscribe(ProxyClient client)
		{
			try
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "CallProxyUnsubscribe called with {0}", client);
				timerLength?.Invoke(client, EventArgs.Empty);
			}
			catch (Exception e)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "CallProxyUnsubscribe threw {0}", e);
			}
		}

		#endregion (Implementation event raisers)

		#region Private methods

		/// <summary>
		/// ToList makes the copy at once, while the caller still holds the lock, instead of
		/// deferring it.
		/// </summary>
		List<ProxyClient> CloneProxies(IEnumerable<ProxyClient> proxies)
		{
			return proxies.Select(t => t.Clone()).ToList();
		}

		// Adjust assignments when IpAddressChange message read from IpAddrChangeServer
		void OnIpAddressChange(object sender, IpAddressChangeEventArgs e)
		{
			lock (syncRoot)
			{
				// Repeated reports of the same address are ignored. Local clients are moved first,
				// then the remote assignments are re-applied for the new address.
				if (e.NewIpAddress.Equals(e.OldIpAddress) == false)
				{
					// Move local client assignments
					DeploySolution(e.NewIpAddress);

					// Re-apply remote assignments that will be invalidated from IP addr switch
					DataAssignments.RemoveTeltanex(e.NewIpAddress);
				}
			}
		}

		#endregion (Private methods)

		#region Private helpers

		bool IsOnLocalIpAddress(ProxyClient client)
		{
			return client.Details.IpAddress.Equals(DeployMenu);
		}

		#endregion (Private helpers)
	}
}
