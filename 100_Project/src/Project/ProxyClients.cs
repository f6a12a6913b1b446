/*
 * Keeps the live set of proxy client connections and the tag assignments that link them to show
 * file slots, and keeps the two in step under one lock. Clients enter through
 * AddAppLocalProxyClient or AddRemoteProxyClient and leave through RemoveClientCallback or a
 * comms-down event. The collection's added and removed events then drive tag assignment and enable
 * or disable the related clients on other network nodes. Changes to assignments or to the host IP
 * address flow back the other way, retagging or readdressing the connected clients. Read methods
 * return cloned lists, and tag changes and unsubscribes are passed on through this class's own
 * events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using PRIRORA.Severity;
using PRIRORA.ProjectLib;
using System.Threading;
using PRIRORA.NetworkUtils;
using System.Diagnostics;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace Project
{
	class ProxyClients
	{
		static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("ProxyClients", SourceLevels.Warning);

		public event EventHandler ProxyClientTagNameChange;
		public event EventHandler ProxyClientUnsubscribed;

		/// <summary>
		/// Forwards subscriptions to the collection's event; the constructor attaches
		/// OnProxyClientAdded first, so it runs before any handler added here.
		/// </summary>
		public event EventHandler ProxyClientAdded
		{
			add { CurrentProxyClients.ProxyClientAdded += value; }
			remove { CurrentProxyClients.ProxyClientAdded -= value; }
		}

		public event EventHandler ProxyClientRemoved
		{
			add { CurrentProxyClients.ProxyClientRemoved += value; }
			remove { CurrentProxyClients.ProxyClientRemoved -= value; }
		}

		ProxyClientAssignments ProxyClientAssignments { get; set; }
		ProxyClientCollection CurrentProxyClients { get; set; }

		/// <summary>
		/// The host network callback is registered and both collections are built and wired inside
		/// the lock, so no handler can run against a half-built object.
		/// </summary>
		public ProxyClients()
		{
			lock (_SerializingObject)
			{
				// Registers IpAddressChanged for later changes and returns the current address,
				// which seeds the assignments as the server IP.
				var NewLoadActionServerIpAddress = Singleton<HostNetworkInfo>.Instance.RegisterAndGetCurrentIpAddress(IpAddressChanged);
				ProxyClientAssignments = new ProxyClientAssignments(NewLoadActionServerIpAddress);

				CurrentProxyClients = new ProxyClientCollection();
				CurrentProxyClients.ProxyClientAdded += OnProxyClientAdded;
				CurrentProxyClients.ProxyClientRemoved += OnProxyClientRemoved;
				CurrentProxyClients.ProxyClientCommsDown += OnProxyClientCommsDown;
				ProxyClientAssignments.UpdatedAssignments += OnTagAssignmentsChanged;
				ProxyClientAssignments.CleanedUpOldAssignments += OnTagAssignmentsChanged;
			}

			ProxyClientTags = new ProxyClientTags();
		}

		public string MainIpAddress
		{
			get { return Singleton<HostNetworkInfo>.Instance.GetMainIpAddress(); }
		}

		/// <summary>
		/// Sets InSyncWithLoadedData to false on each client the collection returns, then returns
		/// clones of them.
		/// </summary>
		public List<ProxyClient> GetClients()
		{
			lock (_SerializingObject)
			{
				List<ProxyClient> Result = CurrentProxyClients.GetClients();
				Result.ForEach(x => x.InSyncWithLoadedData = false);
				return CloneClients(Result);
			}
		}
		/// <summary>
		/// Only clients whose CommandBehaviour is DataOriginator are cloned and returned; an empty
		/// list comes back if none match.
		/// </summary>
		public List<ProxyClient> GetDataOriginatorClients()
		{
			lock (_SerializingObject)
			{
				List<ProxyClient> Result = (from x in CurrentProxyClients.GetClients() where x.Details.CommandBehaviour == ClientDataBehaviour.DataOriginator select x).ToList();

				return CloneClients(Result);
			}
		}
		public IEnumerable<ProxyClient> GetClientProxys()
		{
			lock (_SerializingObject)
			{
				return CloneClients(CurrentProxyClients.GetClients());
			}
		}
		/// <summary>
		/// True if at least one client is of a type other than OptionsService.
		/// </summary>
		public bool AnyClientProxys()
		{
			lock (_SerializingObject)
			{
				return (from x in CurrentProxyClients.GetClients() where x.Details.Type != ComponentType.OptionsService select x).Any();
			}
		}
		/// <summary>
		/// Only clients at the main IP address are checked; with no such client, All returns true.
		/// </summary>
		public bool AllClientProxysZeroTx()
		{
			lock (_SerializingObject)
			{
				return ((from x in CurrentProxyClients.GetClients() where ShouldProcessClient(x) select x).All(x => x.InSyncWithLoadedData));
			}
		}

		/// <summary>
		/// Returns a clone of the first client whose TagName equals iTagName, or null if none
		/// match; a null iTagName throws.
		/// </summary>
		public ProxyClient FindClientByTagName(string iTagName)
		{
			lock (_SerializingObject)
			{
				return CurrentProxyClients.GetClients().FirstOrDefault(x => iTagName.Equals(x.Details.TagName))?.Clone();
			}
		}

		/// <summary>
		/// Unlike the other lookups, this returns what the collection gives back without calling
		/// Clone.
		/// </summary>
		internal ProxyClient FindClientById(Guid iClientId)
		{
			lock (_SerializingObject)
			{
				return CurrentProxyClients.FindClientById(iClientId);
			}
		}

		internal void AddAppLocalProxyClient(Client iClient, IProjectServiceCallback iServiceCallback)
		{
			lock (_SerializingObject)
			{
				// The client counts as in the local network group only when its group equals the
				// one NetworkGroupManager reports now.
				bool IsInLocalNetworkGroup = iClient.Details.NetworkGroup == NetworkGroupManager.Instance.GetNetworkGroup();
				var NewVar = new AppLocalProxyClient(new ProxyClientDetails(iClient.Details, Singleton<HostNetworkInfo>.Instance.GetMainIpAddress(), IsInLocalNetworkGroup), iClient.UniqueId, iServiceCallback, ThreadPriority.BelowNormal);
				TraceSource.TraceEvent(TraceEventType.Information, 0, "AddAppLocalProxyClient called with client {0}", NewVar);
				CurrentProxyClients.AddClient(NewVar);
			}
		}

		internal void AddRemoteProxyClient(RemoteProxyClient iProxyClient)
		{
			lock (_SerializingObject)
			{
				TraceSource.TraceEvent(TraceEventType.Information, 0, "AddRemoteProxyClient called with client {0}", iProxyClient);
				CurrentProxyClients.AddClient(iProxyClient);
			}
		}

		internal void UseServerCallback(IContextChannel iContextChanne)
		{
			lock (_SerializingObject)
			{
				CurrentProxyClients.UpdateServiceCallback(iContextChanne);
			}
		}

		/// <summary>
		/// When the client leaving is the local front panel at the main IP with NetworkIndex 1,
		/// every remaining non-OptionsService client has its tag cleared. Subscribers are told of
		/// the unsubscribe only after removal.
		/// </summary>
		public void RemoveClientCallback(Guid iClientId)
		{
			lock (_SerializingObject)
			{
				TraceSource.TraceEvent(TraceEventType.Information, 0, "ClientIsUnsubscribed called with client {0}", iClientId);
				ProxyClient Client = CurrentProxyClients.FindClientById(iClientId);
				if (Client != null)
				{
					CurrentProxyClients.RemoveProxyClientByClientId(iClientId);
					if ((Client.Details.IpAddress == MainIpAddress) && (Client.Details.Type == ComponentType.LocalFrontPanel) && (Client.Details.NetworkIndex == 1))
						foreach (var LocalClient in (from x in CurrentProxyClients.GetAllClients() where x.Details.Type != ComponentType.OptionsService select x).ToList())
							UpdateTagAssignment(LocalClient, string.Empty);
					CallProxyUnsubscribe(Client);
				}
			}
		}

		/// <summary>
		/// The true flag here differs from the false passed when a local client is added;
		/// assignment events raised by the call are handled by OnTagAssignmentsChanged on this
		/// thread while the lock is held.
		/// </summary>
		public bool AddClientTag(TagAssignmentData iTagData)
		{
			lock (_SerializingObject)
			{
				TraceSource.TraceEvent(TraceEventType.Information, 0, "AddTagForRemote called with IP={0} App={1} Slot={2}", iTagData.MachineIpAddr, iTagData.AppType, iTagData.SlotIndex);
				return ProxyClientAssignments.AddTagAssignment(iTagData, true);
			}
		}

		public bool RemoveClientTag(TagAssignmentData iTagData)
		{
			lock (_SerializingObject)
			{
				TraceSource.TraceEvent(TraceEventType.Information, 0, "RemoveTag called with IP={0} App={1} Slot={2}", iTagData.MachineIpAddr, iTagData.AppType, iTagData.SlotIndex);
				return ProxyClientAssignments.RemoveTagAssignment(iTagData);
			}
		}

		public void DumpClients()
		{
			lock (_SerializingObject)
			{
				Console.WriteLine("Connections:");
				CurrentProxyClients.DebugPrintState();
				Console.WriteLine("Data assignments:");
				ProxyClientAssignments.DebugPrintState();
			}
		}

		#region Event Handling.

		/// <summary>
		/// Only AppLocalProxyClient entries are readdressed; remote clients keep their addresses.
		/// ClientsChanged is called once after every address is set.
		/// </summary>
		public void IpAddressChange(string iNewAdapterIp)
		{
			TraceSource.TraceEvent(TraceEventType.Warning, 0, "IpAddressChange called, remaking local client assignments with IP address {0}", iNewAdapterIp);
			lock (_SerializingObject)
			{
				foreach (var Client in CurrentProxyClients.GetAllClients().OfType<AppLocalProxyClient>())
					Client.Details.IpAddress = iNewAdapterIp;

				CurrentProxyClients.ClientsChanged();
			}
		}

		// Apply changed tag assignments to the matching connected clients.
		private void OnTagAssignmentsChanged(object iSender, TagAssignmentEventArgs iEventArgs)
		{
			lock (_SerializingObject)
			{
				foreach (ProxyClient Client in CurrentProxyClients.GetAllClients())
				{
					// A client is retagged only when it is comms-ready and both its app type and
					// IP address match the changed assignment.
					if (Client.CommsReady && Client.Details.Type == iEventArgs.Data.AppType && Client.Details.IpAddress == iEventArgs.Data.MachineIpAddr)
						UpdateTagAssignment(Client, iEventArgs.Tag);
				}
			}
		}

		/// <summary>
		/// Runs after the collection drops a client. Clearing the tag first means related-client
		/// checks see the client as untagged.
		/// </summary>
		private void OnProxyClientRemoved(object sender, EventArgs e)
		{
			ProxyClient iClient = sender as ProxyClient;
			if (iClient != null)
			{
				TraceSource.TraceEvent(TraceEventType.Information, 0, "OnProxyClientRemoved called on client {0}", iClient);

				// Remove tag data for this client and prepare for future use.
				UpdateTagAssignment(iClient, string.Empty);

				// If the client was on a remote HOST disable its related clients.
				if (!Object.Equals(iClient.Details.IpAddress, ProxyClientAssignments.CurrentServerIpAddress))
					DisableRelatedClientsCommandStatus(iClient);
				else
					TraceSource.TraceEvent(TraceEventType.Information, 0, "OnProxyClientRemoved: local client \"{0}\" has disconnected", iClient.Details);

				// Remove assignment so one can be added if this client is added by another request.
				if (iClient.Details.IsLocal == true)
					ProxyClientAssignments.RemoveTagAssignment(new TagAssignmentData(iClient.Details.Type, iClient.Details.IpAddress, iClient.Details.NetworkGroup, iClient.Details.NetworkIndex, iClient.Details.ProcessId));
			}
		}

		private void OnProxyClientAdded(object sender, EventArgs e)
		{
			ProxyClient iClient = sender as ProxyClient;
			if (iClient != null)
			{
				TraceSource.TraceEvent(TraceEventType.Information, 0, "OnProxyClientAdded called on client {0}", iClient);

				// If this is a local client add the assignment so that the show file can connect to this client
				if (iClient.Details.IsLocal == true)
				{
					// A false result sends a status bar warning, but the client stays connected
					// and the tag lookup below still runs.
					if (!ProxyClientAssignments.AddTagAssignment(new TagAssignmentData(iClient.Details.Type, iClient.Details.IpAddress, iClient.Details.NetworkGroup, iClient.Details.NetworkIndex, iClient.Details.ProcessId), false))
					{
						// Add tag assignment failed... 
						TraceSource.TraceEvent(TraceEventType.Warning, 0, "OnProxyClientAdded failed to tag client \"{0}\"", iClient);
						StatusBar.SendMessage(new WarningMsgEventArgs("Can't connect a remote client from " + iClient.Details.MachineName + " to the showfile, check the network group configuration."));
					}
				}

				// And see if it already has a matching tag assignment and assign that tag.
				string iTagString = ProxyClientAssignments.GetTagAssignment(iClient.Details);
				// An empty result means no assignment matches, so the client's current tag is left
				// alone.
				if (iTagString != string.Empty)
				{
					TraceSource.TraceEvent(TraceEventType.Information, 0, "OnProxyClientAdded Assigning tag for client \"{0}\"", iClient);
					UpdateTagAssignment(iClient, iTagString);
				}

				// Re-enable any matching clients.
				EnableRelatedClientsCommandStatus(iClient);
			}
		}

		/// <summary>
		/// A client whose comms fail is removed by id, which goes through the same removal path as
		/// any other client.
		/// </summary>
		private void OnProxyClientCommsDown(object sender, EventArgs e)
		{
			ProxyClient iClient = sender as ProxyClient;
			if (iClient != null)
			{
				TraceSource.TraceEvent(TraceEventType.Information, 0, "OnProxyClientCommsDown called with {0}", iClient);
				CurrentProxyClients.RemoveProxyClientByClientId(iClient.UniqueId);
			}
		}
		#endregion

		#region Slot Handling.
		/// <summary>
		/// Does nothing when the tag is unchanged. A blank or whitespace tag clears the client's
		/// tag without checks. A non-blank tag must contain the client's app type name: for a
		/// LocalFrontPanel client, "LocalFrontPanel2" is accepted and "OptionsService1" is rejected
		/// and logged. Only an accepted change raises ProxyClientTagNameChange.
		/// </summary>
		private void UpdateTagAssignment(ProxyClient iProxyClient, string iTagName)
		{
			lock (_SerializingObject)
			{
				if (!iTagName.Equals(iProxyClient.Details.TagName))
				{
					if (!string.IsNullOrWhiteSpace(iTagName))
					{
						if (!iTagName.Contains(iProxyClient.Details.Type.ToString()))
						{
							TraceSource.TraceEvent(TraceEventType.Error, 0, "UpdateTagAssignment cannot assign the tag '{0}' to a client of app '{1}'", iTagName, iProxyClient.Details.Type);
							return;
						}
					}

					iProxyClient.Details.TagName = iTagName;
					CallProxyClientTagNameChange(iProxyClient);
				}
			}
		}
		#endregion

		#region Event Sub Handlers.
		// Checks all clients on remote hosts and disables any matching ones on a client going offline.
		private void DisableRelatedClientsCommandStatus(ProxyClient iClientGoingOffline)
		{
			// Only clients not yet disabled are changed, so one warning is sent per outage and
			// none when nothing changes.
			List<ProxyClient> AffectedClients = ClientsOnDifferentNetworkNode(iClientGoingOffline).Where(x => !x.DisabledForServerCommands).ToList();
			if (AffectedClients.Count > 0)
			{
				foreach (var Client in AffectedClients)
				{
					TraceSource.TraceEvent(TraceEventType.Information, 0, $"DisableRelatedClientsCommandStatus on {Client}");
					Client.DisabledForServerCommands = true;
				}

				// The slot index may be null, which formats as an empty string in the message.
				uint? currentSlotIndex = ProxyClientAssignments.GetSlotIndexForApp(iClientGoingOffline.Details);
				StatusBar.SendMessage(new WarningMsgEventArgs(String.Format("Disabling showfile clients in {0} slot {1} due to a network disconnection.",
																			 ((iClientGoingOffline.Details.IsLocal == true) ? "local" : "remote"), currentSlotIndex)));
			}
		}

		// Checks all clients on remote hosts and enables any matching ones on a client going online.
		private void EnableRelatedClientsCommandStatus(ProxyClient iClientComingOnline)
		{
			// Mirrors DisableRelatedClientsCommandStatus: only clients that are disabled are
			// re-enabled, with a single status message.
			List<ProxyClient> AffectedClients = ClientsOnDifferentNetworkNode(iClientComingOnline).Where(x => x.DisabledForServerCommands).ToList();
			if (AffectedClients.Count > 0)
			{
				foreach (var Client in AffectedClients)
				{
					TraceSource.TraceEvent(TraceEventType.Information, 0, $"EnableRelatedClientsCommandStatus on {Client}");
					Client.DisabledForServerCommands = false;
				}

				uint? currentSlotIndex = ProxyClientAssignments.GetSlotIndexForApp(iClientComingOnline.Details);
				StatusBar.SendMessage(new WarningMsgEventArgs(String.Format("Re-enabling showfile clients in {0} slot {1} now that their network connection is OK.",
																			 ((iClientComingOnline.Details.IsLocal == true) ? "local" : "remote"), currentSlotIndex)));
			}
		}
		#endregion


		public ProxyClientTags ProxyClientTags
		{
			get; private set;
		}

		// This will return the connected clients that are on a different network node to the one supplied.
		System.Collections.Generic.IEnumerable<ProxyClient> ClientsOnDifferentNetworkNode(ProxyClient iClient)
		{
			List<string> TagNames = ProxyClientAssignments.GetTagAssignmentsForAppInDifferentNodes(iClient.Details);
			// Matching is by tag name, so untagged or not comms-ready clients are never included.
			return CurrentProxyClients.GetClients().Where(x => TagNames.Contains(x.Details.TagName) && x.CommsReady);
		}

		/// <summary>
		/// Exceptions from subscribers are logged and swallowed so the caller, often holding the
		/// lock, carries on; later handlers in the invocation list are skipped after a throw.
		/// </summary>
		private void CallProxyClientTagNameChange(ProxyClient iClient)
		{
			try
			{
				TraceSource.TraceEvent(TraceEventType.Information, 0, "CallProxyClientTagNameChange called with {0}", iClient);
				ProxyClientTagNameChange?.Invoke(iClient, EventArgs.Empty);
			}
			catch (Exception e)
			{
				TraceSource.TraceEvent(TraceEventType.Warning, 0, "CallProxyClientChangeEvent threw {0}", e);
			}
		}

		/// <summary>
		/// Uses the same swallow-and-log pattern, so a failing subscriber cannot stop
		/// RemoveClientCallback from finishing.
		/// </summary>
		private void CallProxyUnsubscribe(ProxyClient iClient)
		{
			try
			{
				TraceSource.TraceEvent(TraceEventType.Information, 0, "CallProxyUnsubscribe called with {0}", iClient);
				ProxyClientUnsubscribed?.Invoke(iClient, EventArgs.Empty);
			}
			catch (Exception e)
			{
				TraceSource.TraceEvent(TraceEventType.Warning, 0, "CallProxyUnsubscribe threw {0}", e);
			}
		}

		/// <summary>
		/// ToList builds the list eagerly, so every Clone call runs while the caller still holds
		/// the lock.
		/// </summary>
		private List<ProxyClient> CloneClients(IEnumerable<ProxyClient> iListToClone)
		{
			return (from x in iListToClone select x.Clone()).ToList();
		}

		private void IpAddressChanged(object iSender, IpAddressChangeEventArgs iEventArgs)
		{
			lock (_SerializingObject)
			{
				// Events where the old and new address are equal are ignored. Clients are
				// readdressed before the assignments are rebuilt for the new server IP.
				if (!iEventArgs.NewIpAddress.Equals(iEventArgs.OldIpAddress))
				{
					IpAddressChange(iEventArgs.NewIpAddress);

					// When Ip address changes, then updated cached address and re-create all tag assignments linked to server ip address.
					ProxyClientAssignments.UpdateHostIpAddress(iEventArgs.NewIpAddress);
				}
			}
		}

		private bool ShouldProcessClient(ProxyClient iClient)
		{
			// Compares against the main IP at each call; a client with a null IpAddress would
			// throw here.
			return iClient.Details.IpAddress.Equals(MainIpAddress);
		}

		/// <summary>
		/// The one lock guarding both the collection and the assignments. Monitor locks are
		/// reentrant, so handlers and helpers that lock again on this thread do not deadlock.
		/// </summary>
		private readonly object _SerializingObject = new object();
	}
}
