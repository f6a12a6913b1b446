/*
 * Keeps a collection of connected proxy clients and a collection of tag assignments consistent
 * with each other. The constructor binds the client collection's versionAvailable, managerList and
 * dataInitialized events and both assignment events to private handlers. Through these, adding a
 * client creates its assignment and tag, removing one clears both, and an assignment change retags
 * the matching ready clients. Tag changes and unsubscriptions are passed on through this class's
 * own managerList and dataInitialized events. Almost every entry point runs under syncRoot, and
 * the helpers take it again, which works because Monitor locks are re-entrant on the same thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Diagnostics;
using System.Threading;

using PRIRORA.Severity;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.StatusBarLib;

namespace Project
{
	internal class BuilderActivityService
	{
        private ActivatorStackActivityService dataAssignments = null;             // Assigner
        private MenuInvokerActivityService connectedProxies = null;        // Proxy client manager
        /// <summary>
        /// Created after the constructor releases the lock and exposed read-only through
        /// RestoreInfo; no other member of this class uses it.
        /// </summary>
        private ToolboxScopeActivityService restoreInfo = null;

        #region Debug Severity Source
        /// <summary>
        /// Shared by all instances and created with SourceLevels.Warning, while most calls in this
        /// class trace at Information.
        /// </summary>
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("ProxyClients", SourceLevels.Warning);
		#endregion

		/// <summary>
		/// Guards both collections; entry points take it and UpdateTagAssignment takes it again
		/// when nested, relying on Monitor re-entrancy.
		/// </summary>
		private readonly object syncRoot = new object();

        public BuilderActivityService()
		{
			// Registering OnIpAddressChanged hands out a callback that locks syncRoot, so a change
			// arriving on another thread waits until the collections and subscriptions below
			// exist.
			lock (syncRoot)
            {
                // Init the local IpAddress and register for IP Address changes
				string ipAddress = PRIRORA.UtilsLib.Singleton<HostNetworkInfo>.Instance.RegisterAndGetCurrentIpAddress (OnIpAddressChanged);

                // The assignment collection is seeded with the address read above; later changes
                // reach it through OnIpAddressChanged.
                DataAssignments = new ActivatorStackActivityService(ipAddress);

                ConnectedProxies = new MenuInvokerActivityService ();
				// The public DeployDockingPane and IncreaseWindow events attach outside
				// subscribers to these same versionAvailable and managerList events.
				ConnectedProxies.versionAvailable += OnProxyClientAdded;
				ConnectedProxies.managerList += OnProxyClientRemoved;
				ConnectedProxies.dataInitialized += OnProxyClientCommsDown;

				// Both assignment events go to one handler, which retags every ready client
				// matching the changed assignment.
				DataAssignments.logCount += OnTagAssignmentChanged;
				DataAssignments.versionAvailable += OnTagAssignmentChanged;
			}
            RestoreInfo = new ToolboxScopeActivityService ();
        }

        private ActivatorStackActivityService DataAssignments { get => dataAssignments; set => dataAssignments = value; }
        private MenuInvokerActivityService ConnectedProxies { get => connectedProxies; set => connectedProxies = value; }
        public ToolboxScopeActivityService RestoreInfo { get => restoreInfo; private set => restoreInfo = value; }

        // Events for registration/deregistration

		public event EventHandler managerList;

        /// <summary>
        /// Forwards subscriptions straight to the client collection's versionAvailable, the event
        /// that also drives OnProxyClientAdded, so subscribers are raised by the collection, not by
        /// this class.
        /// </summary>
        public event EventHandler DeployDockingPane
        {
            add => ConnectedProxies.versionAvailable += value;
            remove => ConnectedProxies.versionAvailable -= value;
        }

		/// <summary>
		/// Raised by CallProxyUnsubscribe with the unsubscribed client as sender.
		/// </summary>
		public event EventHandler dataInitialized;

        /// <summary>
        /// Forwards to the collection's managerList, the same event OnProxyClientRemoved handles.
        /// </summary>
        public event EventHandler IncreaseWindow
        {
            add => ConnectedProxies.managerList += value;
            remove => ConnectedProxies.managerList -= value;
        }

        // Properties
        public string InsertTeltanex => PRIRORA.UtilsLib.Singleton<HostNetworkInfo>.Instance.GetMainIpAddress();

        /// <summary>
        /// Clears InSyncWithLoadedData on the live client objects before cloning, so the flag stays
        /// cleared in the collection and the returned copies also carry false.
        /// </summary>
        public List<ProxyClient> EnableTeltanex()
		{
            lock (syncRoot)
            {
                List<ProxyClient> result = ConnectedProxies.DeployDockingPane();
                result.ForEach(i => i.InSyncWithLoadedData = false);
                return CloneClients(result);
            }
		}

        /// <summary>
        /// Same cloned snapshot as EnableTeltanex, limited to DataOriginator clients and leaving
        /// the sync flag untouched.
        /// </summary>
        public List<ProxyClient> FormatXmlFile()
        {
            lock (syncRoot)
            {
                List<ProxyClient> result = ConnectedProxies
                    .DeployDockingPane()
                    .Where(i => i.Details.CommandBehaviour == ClientDataBehaviour.DataOriginator)
                    .ToList();
                return CloneClients (result);
            }
        }

        /// <summary>
        /// Unlike the two methods above, hands back the collection's own objects rather than
        /// clones, and the lock is released as soon as the call returns.
        /// </summary>
        public IEnumerable<ProxyClient> BuildBitmap ()
        {
            lock (syncRoot)
            {
                return ConnectedProxies.DeployDockingPane ();
            }
        }

        public bool CloneWindow ()
        {
            lock (syncRoot)
            {
                return ConnectedProxies.DeployDockingPane ().Any (i => i.Details.TagName == "LocalFrontPanel1");
            }
        }

        /// <summary>
        /// Only clients whose IP equals the main host address are checked; All returns true for an
        /// empty set, so having no local clients counts as in sync.
        /// </summary>
        public bool FreeMenu ()
        {
            lock (syncRoot)
            {
                return ConnectedProxies.DeployDockingPane ().Where (IsLocalClient).All (i => i.InSyncWithLoadedData);
            }
        }

        #region API

        /// <summary>
        /// Equals is called on tagName, so it must not be null; returns null when no client carries
        /// the tag.
        /// </summary>
        public ProxyClient PublishDialog(string tagName) {
            lock (syncRoot) {
                return ConnectedProxies.DeployDockingPane ().FirstOrDefault (i => tagName.Equals (i.Details.TagName));
            }
        }

        public ProxyClient ShowTemplate(Guid uniqueId)
        {
            lock (syncRoot)
            {
                return ConnectedProxies.QuoteOptions(uniqueId);
            }
        }

        #endregion

        #region CommanderServer API

        /// <summary>
        /// localIpAddress is true when the client's network group equals this host's group. The
        /// details are built against the main IP, and the wrapper is created with BelowNormal
        /// thread priority before being added.
        /// </summary>
        internal void PublishContext(Client appClient, IProjectServiceCallback callback)
        {
			lock (syncRoot)
			{
				bool localIpAddress = appClient.Details.NetworkGroup == NetworkGroupManager.Instance.GetNetworkGroup();
                ProxyClientDetails details = new ProxyClientDetails(appClient.Details, PRIRORA.UtilsLib.Singleton<HostNetworkInfo>.Instance.GetMainIpAddress(), localIpAddress);
                WindowStackActivityService client = new WindowStackActivityService(details, appClient.UniqueId, callback, ThreadPriority.BelowNormal);

                trace.TraceEvent(TraceEventType.Information, 0, "AddAppLocalProxyClient called with client {0}", client);
				ConnectedProxies.FreeMenu(client);
			}
		}

        internal void QuoteView(BookmarkSettingsActivityService client)
        {
            lock (syncRoot)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "AddRemoteProxyClient called with client {0}", client);
                ConnectedProxies.FreeMenu(client);
            }
        }

        internal void ExitTreeNode(IContextChannel channel)
        {
            lock (syncRoot)
            {
                ConnectedProxies.EnableTeltanex (channel);
            }
        }

        /// <summary>
        /// Does nothing for an unknown id. Otherwise it removes the client, and if the client was
        /// the commander application itself (this host's IP, AppProject type, network index 1), it
        /// clears the tag of every non-Engine client. The unsubscription is announced last.
        /// </summary>
        public void UnregisterReference (Guid uniqueId)
		{
			lock (syncRoot)
			{
                trace.TraceEvent(TraceEventType.Information, 0, "ClientIsUnsubscribed called with client {0}", uniqueId);
				ProxyClient client = ConnectedProxies.QuoteOptions(uniqueId);

				if (client != null)
				{
                    ConnectedProxies.FormatXmlFile(uniqueId);

					if (client.Details.IpAddress == InsertTeltanex && 
                        client.Details.Type == ComponentType.AppProject &&
                        client.Details.NetworkIndex == 1)
                    {
                        // Master Command Editor assumes shutdown if the commander app itself is unsubscribed.
                        // This prevents communication to that application after it is no longer running.
                        foreach (var proxy in ConnectedProxies.IncreaseWindow().Where (i => i.Details.Type != ComponentType.Engine))
                        {
                            // An empty tag skips the type check in UpdateTagAssignment, so every
                            // tagged client is cleared and raises managerList; clients already
                            // untagged raise nothing.
                            UpdateTagAssignment(proxy, string.Empty);
                        }
                    }
                    // Raised after removal and any tag clearing, so subscribers see the final
                    // state.
                    CallProxyUnsubscribe (client);
				}
			}
		}
        /// <summary>
        /// The result comes straight from the assignment collection; retagging, if any, follows
        /// through OnTagAssignmentChanged.
        /// </summary>
        public bool UpdateEmulator(TagAssignmentData data)
		{
            lock (syncRoot)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "AddTag called with IP={0} App={1} Slot={2}", data.MachineIpAddr, data.AppType, data.SlotIndex);
                return DataAssignments.CloseStub(data);
            }
		}
		public bool ChangeDomain(TagAssignmentData data)
		{
			lock (syncRoot)
			{
                trace.TraceEvent(TraceEventType.Information, 0, "RemoveTag called with IP={0} App={1} Slot={2}", data.MachineIpAddr, data.AppType, data.SlotIndex);
                return DataAssignments.QuoteOptions(data);
			}
		}

        /// <summary>
        /// Writes console headings, each followed by the matching collection's call.
        /// </summary>
        public void RemoveAspect()
        {
            lock (syncRoot)
            {
                Console.WriteLine("Connections:");
                ConnectedProxies.CloneWindow();

                Console.WriteLine("Data assignments:");
                DataAssignments.FreeMenu();
            }
        }

        /// <summary>
        /// The trace is written before the lock is taken. Only WindowStackActivityService clients,
        /// the ones PublishContext creates, get the new address; remote clients keep theirs.
        /// </summary>
        public void ConnectCondition(string ipAddress)
        {
			trace.TraceEvent (TraceEventType.Warning, 0, "IpAddressChange called, remaking local client assignments with IP address {0}", ipAddress);
            lock (syncRoot)
            {
                foreach (var client in ConnectedProxies.IncreaseWindow().OfType<WindowStackActivityService>())
                {
                    // Details are changed in place, so the clients held by the collection already
                    // carry the new address when the reload runs.
                    client.Details.IpAddress = ipAddress;
                }
                // Only local clients need to be recreated, so reload everything
                ConnectedProxies.BuildBitmap();
            }
        }

        #endregion

        #region Private event handlers

        // Tag assignment changed: re-tag the matching ready clients
        private void OnTagAssignmentChanged(object sender, DeviceActivityService assignment)
		{
			lock (syncRoot)
			{
				foreach (var i in ConnectedProxies.IncreaseWindow ())
                {
                    // A client is retagged only when its comms are ready and both its app type and
                    // IP match the assignment.
                    if (i.CommsReady && i.Details.Type == assignment.Data.AppType && i.Details.IpAddress == assignment.Data.MachineIpAddr)
                    {
                        UpdateTagAssignment (i, assignment.Tag);
                    }
                }
			}
		}

		/// <summary>
		/// Returns at once if the tag is unchanged. A non-blank tag must contain the client's type
		/// name as text: for type Engine, 'Engine2' is accepted while 'Panel1' is only traced as an
		/// error. A blank tag always clears. Only an actual change raises managerList.
		/// </summary>
		private void UpdateTagAssignment (ProxyClient client, string tagName)
		{
			lock (syncRoot)
			{
				// string.Equals is ordinal and case-sensitive, so 'engine1' and 'Engine1' count as
				// different tags.
				if (!tagName.Equals (client.Details.TagName))
				{
					if (!String.IsNullOrWhiteSpace (tagName) && !tagName.Contains (client.Details.Type.ToString()))
					{
						trace.TraceEvent (TraceEventType.Error, 0, "UpdateTagAssignment cannot assign the tag '{0}' to a client of app '{1}'", tagName, client.Details.Type);
						return;
					}

                    client.Details.TagName = tagName;
                    CallProxyClientTagNameChange (client);
				}
			}
		}

        // Proxy has been removed from ConnectedProxies
		private void OnProxyClientRemoved (object sender, EventArgs e)
		{
			// The sender must be the ProxyClient itself; any other sender is ignored.
			ProxyClient client = sender as ProxyClient;
			if (client != null)
			{
                trace.TraceEvent(TraceEventType.Information, 0, "OnProxyClientRemoved called on client {0}", client);
				// Clearing the tag first raises managerList for a tagged client before its
				// assignment is removed.
				UpdateTagAssignment (client, String.Empty);

				// Only remove if we are also removing the proxy.  If not just tag change we don't want tag to be removed
				if (client.Details.IsLocal)
                {
                    // The key of type, IP, network group and index matches the one
                    // OnProxyClientAdded creates for a local client.
                    DataAssignments.QuoteOptions(
                        new TagAssignmentData(client.Details.Type, client.Details.IpAddress, client.Details.NetworkGroup, client.Details.NetworkIndex)
                    );
                }
			}
		}

        // Proxy has been added to ConnectedProxies
		private void OnProxyClientAdded (object sender, EventArgs e)
		{
			ProxyClient client = sender as ProxyClient;
			if (client != null)
			{
				trace.TraceEvent(TraceEventType.Information, 0, "OnProxyClientAdded called on client {0}", client);

				// Only local clients get an assignment created; a failed add is reported in the
				// trace and on the status bar but does not stop the tag lookup below.
				if (client.Details.IsLocal)
				{
					// Add a tag for the local client
					if (!DataAssignments.CloseStub(
                        new TagAssignmentData(client.Details.Type, client.Details.IpAddress, client.Details.NetworkGroup, client.Details.NetworkIndex)
                    ))
                    {
                        trace.TraceEvent(TraceEventType.Warning, 0, "OnProxyClientAdded failed to tag local client \"{0}\"", client);
                        StatusBar.SendMessage(new WarningMsgEventArgs(
                            String.Format("Could not connect a local network group client from {0}, check the network group configurations", client.Details.MachineName)));
                    }
                }

                // Runs for both local and remote clients; an empty result leaves the client
                // untagged.
                string tagName = DataAssignments.IncreaseWindow(client.Details);
                if (tagName != string.Empty)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "OnProxyClientAdded Assigning tag for client \"{0}\"", client);
                    UpdateTagAssignment(client, tagName);
                }
			}
		}

        // Proxy has gone CommsDown (note proxy is still in ConnectedProxies)
        private void OnProxyClientCommsDown(object sender, EventArgs e)
        {
            // Remove the client from the list of clients after a delay
            ProxyClient client = sender as ProxyClient;
            if (client != null)
            {
				trace.TraceEvent(TraceEventType.Information, 0, "OnProxyClientCommsDown starting delayed removal of {0}", client);
                // Uses the same removal call as UnregisterReference, but takes no lock and does
                // not raise dataInitialized.
                ConnectedProxies.FormatXmlFile (client.UniqueId);
            }
        }

        #endregion

        #region Private helpers

        /// <summary>
        /// Exceptions from subscribers are caught and traced, so a throwing handler cannot abort
        /// the tag update that triggered it.
        /// </summary>
        private void CallProxyClientTagNameChange(ProxyClient client)
        {
            try
            {
                trace.TraceEvent(TraceEventType.Information, 0, "CallProxyClientTagNameChange called with {0}", client);
                managerList?.Invoke(client, EventArgs.Empty);
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "CallProxyClientChangeEvent threw {0}", e);
            }
        }

        /// <summary>
        /// Same shielding as CallProxyClientTagNameChange, so UnregisterReference completes even if
        /// a subscriber throws.
        /// </summary>
        private void CallProxyUnsubscribe(ProxyClient client)
        {
            try
            {
				trace.TraceEvent(TraceEventType.Information, 0, "CallProxyUnsubscribe called with {0}", client);
                dataInitialized?.Invoke(client, EventArgs.Empty);
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "CallProxyUnsubscribe threw {0}", e);
            }
        }

        private List<ProxyClient> CloneClients(IEnumerable<ProxyClient> clients)
        {
            return clients.Select (i => i.Clone()).ToList ();
        }

        private void OnIpAddressChanged(object sender, IpAddressChangeEventArgs e)
        {
            lock (syncRoot)
            {
                // An unchanged address is ignored; otherwise local clients are updated before the
                // assignment collection.
                if (!e.NewIpAddress.Equals(e.OldIpAddress))
                {
                    ConnectCondition(e.NewIpAddress);
                    DataAssignments.EnableTeltanex (e.NewIpAddress);
                }
            }
        }

        private bool IsLocalClient (ProxyClient client)
        {
            // Exact, case-sensitive match against the main host address read at call time.
            return client.Details.IpAddress.Equals (InsertTeltanex);
        }

        #endregion
    }
}
