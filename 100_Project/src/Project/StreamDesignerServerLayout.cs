/*
 * Keeps the server's registry of connected proxy clients and of tag reservations, and keeps the
 * two in step. ConnectedProxies holds the clients, and DataAssignments holds reserved tags keyed
 * by app type, IP address, network group and index. The constructor wires their events to private
 * handlers that assign or clear a client's tag when a client is added, removed or loses comms, or
 * when an assignment changes. Tag changes go through UpdateTagAssignment, which raises
 * activeManager, and unsubscribing raises wrapperDisposed. Most members run under the
 * syncObjectCache lock, which is reentrant, so helpers that lock again inside a locked call do not
 * block themselves.
 */
namespace Project
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.ServiceModel;
	using System.Threading;
	using PRIRORA.NetworkDatabaseLib;
	using PRIRORA.NetworkTypes;
	using PRIRORA.ProjectLib;
	using PRIRORA.NetworkUtils;
	using PRIRORA.Severity;
	using PRIRORA.UtilsLib;

	internal class StreamDesignerServerLayout
	{
		#region Private Members

		//
		// Fields...
		//
		private readonly object syncObjectCache = new object();
		/// <summary>
		/// Static, so one trace source is shared by every instance of this class.
		/// </summary>
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ProxyClients", SourceLevels.Warning, true, false);
		/// <summary>
		/// Backing delegate for activeManager, raised by CallProxyClientTagNameChange.
		/// </summary>
		private EventHandler proxyClientTagNameChanged;
		/// <summary>
		/// Backing delegate for wrapperDisposed, raised by CallProxyUnsubscribe from ExitPlugin.
		/// </summary>
		private EventHandler proxyClientUnsubscribed;
		private StubDictionaryServerLayout dataAssignments;
		private EditorStreamServerLayout connectedProxies;

		#endregion Private Members

		#region Public Events

		//
		// Events...
		//
		public event EventHandler activeManager
		{
			// Lock-free subscribe: combine with the snapshot and publish only if the field still
			// holds that snapshot, otherwise retry. Example: if another thread adds a handler
			// between the read and the exchange, CompareExchange returns that thread's delegate,
			// which differs from previousHandler, so the loop combines again on top of it.
			add
			{
				EventHandler previousHandler;
				EventHandler currentHandler = proxyClientTagNameChanged;

				do
				{
					previousHandler = currentHandler;
					var newHandler = (EventHandler)Delegate.Combine(previousHandler, value);
					currentHandler = Interlocked.CompareExchange(ref proxyClientTagNameChanged, newHandler, previousHandler);
				} while (currentHandler != previousHandler);
			}
			// Same retry loop using Delegate.Remove; removing a handler that is not subscribed
			// leaves the field unchanged.
			remove
			{
				EventHandler previousHandler;
				EventHandler currentHandler = proxyClientTagNameChanged;

				do
				{
					previousHandler = currentHandler;
					var newHandler = (EventHandler)Delegate.Remove(previousHandler, value);
					currentHandler = Interlocked.CompareExchange(ref proxyClientTagNameChanged, newHandler, previousHandler);
				} while (currentHandler != previousHandler);
			}
		}

		public event EventHandler wrapperDisposed
		{
			// Same compare-and-swap pattern as activeManager, applied to proxyClientUnsubscribed.
			add
			{
				EventHandler previousHandler;
				EventHandler currentHandler = proxyClientUnsubscribed;

				do
				{
					previousHandler = currentHandler;
					var newHandler = (EventHandler)Delegate.Combine(previousHandler, value);
					currentHandler = Interlocked.CompareExchange(ref proxyClientUnsubscribed, newHandler, previousHandler);
				} while (currentHandler != previousHandler);
			}
			remove
			{
				EventHandler previousHandler;
				EventHandler currentHandler = proxyClientUnsubscribed;

				do
				{
					previousHandler = currentHandler;
					var newHandler = (EventHandler)Delegate.Remove(previousHandler, value);
					currentHandler = Interlocked.CompareExchange(ref proxyClientUnsubscribed, newHandler, previousHandler);
				} while (currentHandler != previousHandler);
			}
		}

		public event EventHandler ExitActivator
		{
			// Forwards to ConnectedProxies.wrapperDisposed, the event the constructor also routes
			// to OnProxyClientAdded.
			add
			{
				ConnectedProxies.wrapperDisposed += value;
			}
			remove
			{
				ConnectedProxies.wrapperDisposed -= value;
			}
		}

		public event EventHandler SortReference
		{
			// Forwards to ConnectedProxies.firstName, which the constructor also routes to
			// OnProxyClientRemoved.
			add
			{
				ConnectedProxies.firstName += value;
			}
			remove
			{
				ConnectedProxies.firstName -= value;
			}
		}				

		#endregion Public Events

		#region Public Properties

		public string CleanAddin
		{
			get
			{
				// Queried on every read, so comparisons follow the host's current main IP address;
				// CopyEmulator and ExitPlugin use it to pick out clients on this host.
				return Singleton<HostNetworkInfo>.Instance.GetMainIpAddress();
			}
		}

		#endregion Public Properties

		#region Private Properties

		private StubDictionaryServerLayout DataAssignments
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

		private EditorStreamServerLayout ConnectedProxies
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

		#endregion Private Properties

		#region Constructors

		public StreamDesignerServerLayout()
		{
			lock (this.syncObjectCache)
			{
				// The address returned when OnIpAddressChange is registered seeds DataAssignments;
				// both DataAssignments events below go to the same handler.
				var ipAddress = Singleton<HostNetworkInfo>.Instance.RegisterAndGetCurrentIpAddress(this.OnIpAddressChange);
				this.DataAssignments = new StubDictionaryServerLayout(ipAddress);
				this.ConnectedProxies = new EditorStreamServerLayout();
				this.ConnectedProxies.wrapperDisposed += this.OnProxyClientAdded;
				this.ConnectedProxies.firstName += this.OnProxyClientRemoved;
				this.ConnectedProxies.filterInitialized += this.OnProxyClientCommsDown;
				this.DataAssignments.activeManager += this.OnDataAssignmentChanged;
				this.DataAssignments.wrapperDisposed += this.OnDataAssignmentChanged;
			}
		}

		#endregion Constructors

		#region Public Methods

		/// <summary>
		/// Clears GenerateDockingPane on every client QuoteReference returned, then returns a new
		/// list of each client's own QuoteReference result.
		/// </summary>
		public List<WindowDictionaryServerLayout> AttachNode()
		{
			List<WindowDictionaryServerLayout> clients;

			lock (this.syncObjectCache)
			{
				clients = this.ConnectedProxies.QuoteReference();
				clients.ForEach(client => client.GenerateDockingPane = false);
				return this.CopyClients(clients);
			}
		}

		/// <summary>
		/// Keeps only DataOriginator clients and maps them through CopyClients like AttachNode, but
		/// leaves GenerateDockingPane untouched.
		/// </summary>
		public List<WindowDictionaryServerLayout> InsertSymbol()
		{
			List<WindowDictionaryServerLayout> clients;

			lock (this.syncObjectCache)
			{
				var allClients = this.ConnectedProxies.QuoteReference();
				clients = allClients.Where(client => client.Details.CommandBehaviour == ClientDataBehaviour.DataOriginator).ToList();
				return this.CopyClients(clients);
			}
		}

		/// <summary>
		/// Unlike AttachNode and InsertSymbol, returns the QuoteReference result directly without
		/// CopyClients; the lock covers only this call, not the caller's later enumeration.
		/// </summary>
		public IEnumerable<WindowDictionaryServerLayout> CheckMenuItem()
		{
			lock (this.syncObjectCache)
			{
				return this.ConnectedProxies.QuoteReference();
			}
		}

		/// <summary>
		/// True when any connected client carries exactly the tag "LocalFrontPanel1"; the string
		/// comparison is case-sensitive.
		/// </summary>
		public bool NavigateDialog()
		{
			lock (this.syncObjectCache)
			{
				var allClients = this.ConnectedProxies.QuoteReference();
				return allClients.Any(client => client.Details.TagName == "LocalFrontPanel1");
			}
		}

		/// <summary>
		/// All returns true on an empty sequence, so when no client has this host's IP the result
		/// is true; CleanAddin is re-read for each client.
		/// </summary>
		public bool CopyEmulator()
		{
			lock (this.syncObjectCache)
			{				
				var allClients = this.ConnectedProxies.QuoteReference();
				return allClients.Where(client => client.Details.IpAddress.Equals(this.CleanAddin)).All(client => client.GenerateDockingPane);
			}
		}

		/// <summary>
		/// Returns null when no client matches; tagName must not be null because Equals is called
		/// on it.
		/// </summary>
		public WindowDictionaryServerLayout UpdateDisk(string tagName)
		{
			lock (this.syncObjectCache)
			{
				var allClients = this.ConnectedProxies.QuoteReference();
				return allClients.FirstOrDefault(client => tagName.Equals(client.Details.TagName));
			}
		}

		/// <summary>
		/// Result comes straight from ConnectedProxies.DisconnectAspect; ExitPlugin treats null
		/// from the same call as an unknown id.
		/// </summary>
		public WindowDictionaryServerLayout ShowXmlFile(Guid clientUniqueId)
		{
			lock (this.syncObjectCache)
			{
				return this.ConnectedProxies.DisconnectAspect(clientUniqueId);
			}
		}

		/// <summary>
		/// Wraps a locally hosted client in a QueueHelperServerLayout stamped with the host's main
		/// IP address; ProcessTextFile later rewrites that IP on objects of this type.
		/// </summary>
		internal void EditDrive(MenuScopeServerLayout callback, IProjectServiceCallback clientCallback)
		{
			lock (this.syncObjectCache)
			{
				var clientIsRemote = callback.Details.NetworkGroup == NetworkGroupManager.Instance.GetNetworkGroup();
				var proxyClientDetails = new ProxyClientDetails(
					callback.Details,
					Singleton<HostNetworkInfo>.Instance.GetMainIpAddress(),
					clientIsRemote);

				var proxyClient = new QueueHelperServerLayout(
					proxyClientDetails,
					callback.UniqueId,
					clientCallback,
					ThreadPriority.BelowNormal);

				traceSource.TraceEvent(TraceEventType.Information, 0, "AddAppLocalProxyClient called with client {0}", proxyClient);

				this.ConnectedProxies.AttachNode(proxyClient);
			}
		}

		/// <summary>
		/// Adds an already built client as is; unlike EditDrive, no details or IP address are
		/// filled in here.
		/// </summary>
		internal void AttachContext(ProcessResolverServerLayout proxyClient)
		{
			lock (this.syncObjectCache)
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "AddRemoteProxyClient called with client {0}", proxyClient);
				this.ConnectedProxies.AttachNode(proxyClient);
			}
		}

		internal void CloseFunction(IContextChannel channel)
		{
			lock (this.syncObjectCache)
			{
				this.ConnectedProxies.DisableWindow(channel);
			}
		}

		/// <summary>
		/// Does nothing when the id is unknown. Otherwise the client goes to
		/// ConnectedProxies.ExitActivator, and if it is the app at network index 1 on this host,
		/// every non-Distribution client has its tag cleared; wrapperDisposed is raised last with
		/// the found client as sender.
		/// </summary>
		public void ExitPlugin(Guid clientUniqueId)
		{
			lock (this.syncObjectCache)
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "ClientIsUnsubscribed called with client {0}", clientUniqueId);

				var client = this.ConnectedProxies.DisconnectAspect(clientUniqueId);
				if (client != null)
				{
					this.ConnectedProxies.ExitActivator(clientUniqueId);

					// Example: a client at this host's IP with Type App and NetworkIndex 1
					// qualifies; the same app at index 2, or at another IP, does not.
					bool isServerHostApp = (client.Details.IpAddress == this.CleanAddin) 
						&& (client.Details.Type == ComponentType.App) && (client.Details.NetworkIndex == 1);

					if (isServerHostApp)
					{
						var otherClients = this.ConnectedProxies.UncheckMethod().Where(
							cl => cl.Details.Type != ComponentType.Distribution);

						foreach (var otherClient in otherClients)
						{
							// Clearing goes through UpdateTagAssignment, so the tag-change event
							// fires only for clients whose tag was not already empty.
							this.UpdateTagAssignment(otherClient, string.Empty);
						}
					}

					this.CallProxyUnsubscribe(client);
				}
			}
		}

		/// <summary>
		/// Returns what DataAssignments.DisconnectAspect reports for the key, the same call
		/// OnProxyClientAdded uses to reserve a tag for a local client.
		/// </summary>
		public bool BatchBuildIcon(TemplateResolverServerLayout key)
		{
			lock (this.syncObjectCache)
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "AddTag called with IP={0} App={1} Slot={2}", key.MachineIpAddr, key.AppType, key.SlotIndex);
				return this.DataAssignments.DisconnectAspect(key);
			}
		}

		/// <summary>
		/// Uses DataAssignments.QuoteReference, the same call OnProxyClientRemoved makes to drop a
		/// local client's assignment.
		/// </summary>
		public bool ChangeGroup(TemplateResolverServerLayout key)
		{
			lock (this.syncObjectCache)
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "RemoveTag called with IP={0} App={1} Slot={2}", key.MachineIpAddr, key.AppType, key.SlotIndex);
				return this.DataAssignments.QuoteReference(key);
			}
		}

		/// <summary>
		/// Writes a console heading before each dump call so the two outputs are labelled.
		/// </summary>
		public void QuoteAddin()
		{
			lock (this.syncObjectCache)
			{
				Console.WriteLine("Connections:");
				this.ConnectedProxies.CleanAddin();

				Console.WriteLine("Data assignments:");
				this.DataAssignments.InsertSymbol();
			}
		}

		public void ProcessTextFile(string newIpAddress)
		{
			// Traced before taking the lock, so the warning is logged even while another thread
			// holds it.
			traceSource.TraceEvent(TraceEventType.Warning, 0, "IpAddressChange called, remaking local client assignments with IP address {0}", newIpAddress);

			lock (this.syncObjectCache)
			{
				// Only QueueHelperServerLayout clients, the type EditDrive creates, get the new
				// address.
				var localClients = this.ConnectedProxies.UncheckMethod().OfType<QueueHelperServerLayout>();
				foreach (var localClient in localClients)
				{
					localClient.Details.IpAddress = newIpAddress;
				}

				this.ConnectedProxies.SortReference();
			}
		}

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Retags every client whose DisconnectAspect flag is set and whose app type and IP match
		/// the assignment data. Example: data with AppType App and MachineIpAddr equal to a
		/// client's IP sends e.Tag to that App client, subject to UpdateTagAssignment's checks.
		/// </summary>
		private void OnDataAssignmentChanged(object sender, ActivityScopeServerLayout e)
		{
			lock (this.syncObjectCache)
			{
				var clients = this.ConnectedProxies.UncheckMethod();
				foreach (var client in clients)
				{
					if (client.DisconnectAspect
						&& client.Details.Type == e.Data.AppType
						&& client.Details.IpAddress == e.Data.MachineIpAddr)
					{
						UpdateTagAssignment(client, e.Tag);
					}
				}
			}
		}

		/// <summary>
		/// Does nothing when the tag already matches; tagName must not be null. A blank tag always
		/// clears, and any other tag must contain the client's Type name, or an error is traced and
		/// the tag stays. Example: for Type App, "App2" is accepted, while "LocalFrontPanel1" is
		/// rejected because it lacks "App". The event fires only after a real change.
		/// </summary>
		private void UpdateTagAssignment(WindowDictionaryServerLayout client, string tagName)
		{
			lock (this.syncObjectCache)
			{
				if (!tagName.Equals(client.Details.TagName))
				{
					if (string.IsNullOrWhiteSpace(tagName) == false
						&& tagName.Contains(client.Details.Type.ToString()) == false)
					{
						traceSource.TraceEvent(TraceEventType.Error, 0, "UpdateTagAssignment cannot assign the tag '{0}' to a client of app '{1}'", tagName, client.Details.Type);
						return;
					}

					client.Details.TagName = tagName;
					this.CallProxyClientTagNameChange(client);
				}
			}
		}

		private void OnProxyClientRemoved(object sender, EventArgs e)
		{
			// Senders that are not WindowDictionaryServerLayout are ignored; the tag is cleared
			// for every client, and only local ones also lose their DataAssignments entry.
			var proxy = sender as WindowDictionaryServerLayout;
			if (proxy != null)
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "OnProxyClientRemoved called on client {0}", proxy);

				//
				// Disconnect the local proxy from any tags that it might be assigned to...
				//
				this.UpdateTagAssignment(proxy, string.Empty);

				//
				// Also remove the tag assignment for any local client so that it may be reused...
				//
				if (proxy.Details.IsLocal)
				{
					this.DataAssignments.QuoteReference(new TemplateResolverServerLayout(proxy.Details.Type, proxy.Details.IpAddress, proxy.Details.NetworkGroup, proxy.Details.NetworkIndex));
				}
			}
		}

		private void OnProxyClientAdded(object sender, EventArgs e)
		{
			// Local clients first try to reserve a tag under their type, IP, group and index key;
			// a failed reservation is only traced. Every client then asks
			// DataAssignments.GenerateDockingPane for a tag, where string.Empty means none and
			// skips retagging.
			var client = sender as WindowDictionaryServerLayout;
			if (client != null)
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "OnProxyClientAdded called on client {0}", client);

				if (client.Details.IsLocal)
				{
					//
					// Assign local client to queued (reserved) tag...
					//
					var success = this.DataAssignments.DisconnectAspect(new TemplateResolverServerLayout(client.Details.Type, client.Details.IpAddress, client.Details.NetworkGroup, client.Details.NetworkIndex));
					if (!success)
					{
						traceSource.TraceEvent(TraceEventType.Warning, 0, "OnProxyClientAdded failed to tag local client \"{0}\"", client);
					}
				}

				//
				// Assign all clients to their reserved tags...
				//
				var tag = this.DataAssignments.GenerateDockingPane(client.Details);
				if (tag != string.Empty)
				{
					traceSource.TraceEvent(TraceEventType.Information, 0, "OnProxyClientAdded Assigning tag for client \"{0}\"", client);
					UpdateTagAssignment(client, tag);
				}
			}
		}

		private void OnProxyClientCommsDown(object sender, EventArgs e)
		{
			var proxy = sender as WindowDictionaryServerLayout;
			if (proxy != null)
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "OnProxyClientCommsDown starting delayed removal of {0}", proxy);
				// Makes the same ConnectedProxies.ExitActivator call as ExitPlugin but raises no
				// wrapperDisposed event itself.
				this.ConnectedProxies.ExitActivator(proxy.UniqueId);
			}
		}

		/// <summary>
		/// Exceptions from subscribers are caught and traced, so one bad handler cannot break tag
		/// bookkeeping. They are traced at Warning level.
		/// </summary>
		private void CallProxyClientTagNameChange(WindowDictionaryServerLayout client)
		{
			try
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "CallProxyClientTagNameChange called with {0}", client);
				// Copying the delegate first means a concurrent unsubscribe that nulls the field
				// cannot cause a null invocation between the check and the call.
				var localHandler = this.proxyClientTagNameChanged;
				if (localHandler != null)
				{
					// Subscribers run on the calling thread, which holds syncObjectCache when
					// reached from UpdateTagAssignment.
					localHandler(client, EventArgs.Empty);
				}
			}
			catch (Exception ex)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "CallProxyClientChangeEvent threw {0}", ex);
			}
		}

		private void CallProxyUnsubscribe(WindowDictionaryServerLayout client)
		{
			try
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "CallProxyUnsubscribe called with {0}", client);
				// Same local copy as CallProxyClientTagNameChange; when reached from ExitPlugin,
				// the lock is held while subscribers run.
				var localHandler = this.proxyClientUnsubscribed;
				if (localHandler != null)
				{
					localHandler(client, EventArgs.Empty);
				}
			}
			catch (Exception ex)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "CallProxyUnsubscribe threw {0}", ex);
			}
		}

		private List<WindowDictionaryServerLayout> CopyClients(IEnumerable<WindowDictionaryServerLayout> clients)
		{
			// Each client is replaced by its own QuoteReference result in a new list, so callers
			// can change the list without changing the sequence passed in.
			return clients.Select(client => client.QuoteReference()).ToList();
		}

		private void OnIpAddressChange(object sender, IpAddressChangeEventArgs e)
		{
			lock (this.syncObjectCache)
			{
				// Called through the registration made in the constructor; an unchanged address is
				// ignored, otherwise local clients are readdressed before DataAssignments is told
				// the new address.
				if (!e.NewIpAddress.Equals(e.OldIpAddress))
				{
					this.ProcessTextFile(e.NewIpAddress);
					this.DataAssignments.ExitActivator(e.NewIpAddress);
				}
			}
		}

		#endregion Private Methods
	}
}
