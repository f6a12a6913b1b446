using PRIRORA.Diagnostics;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkConnectedClientManager;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.OptionsLib;
using PRIRORA.ProjectLib;
using PRIRORA.ServerDatabaseLib;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace Project
{
	/// <summary>Implementation of proxy client handler object</summary>

	internal class AddinStackGroupAttribute
	{
		#region Fields

		/// <summary>
		/// Only Warning and more severe events pass this source's level, so the many Information
		/// traces below are filtered out unless the level is raised.
		/// </summary>
		private static readonly SeverityTraceSource m_TraceSource = new SeverityTraceSource("ProxyClients", System.Diagnostics.SourceLevels.Warning);

		private ConnectionTokenGroupAttribute m_ProxyClientAssignments;

		private DriveTreeGroupAttribute m_ProxyClients;

		private TemplateServiceGroupAttribute m_ProxyClientTemplateServices;

		private readonly object m_Lock = new object();
		
		#endregion

		#region Constructors

		public AddinStackGroupAttribute()
		{
			lock( m_Lock )
			{
				// Registering the handler here means OnIpAddressChanged can be called as soon as
				// this call returns; it takes m_Lock too, so it waits until the subscriptions
				// below are in place.
				string localIpAddress = Singleton<HostNetworkInfo>.Instance.RegisterAndGetCurrentIpAddress( OnIpAddressChanged );
				ProxyClientAssignments = new ConnectionTokenGroupAttribute( localIpAddress );

				ProxyClients = new DriveTreeGroupAttribute();
				ProxyClients.lockList += OnProxyClientAdded;
				ProxyClients.namesHeader += OnProxyClientRemoved;
				ProxyClients.captionPosition += OnProxyClientCommsDown;

				// Both assignment events go to one handler, which pushes the tag in the event args
				// onto every matching client; an empty tag clears the client's tag.
				ProxyClientAssignments.generatorList += OnDataAssignmentChanged;
				ProxyClientAssignments.propStoreLength += OnDataAssignmentChanged;
			}

			// Set outside the lock because nothing else can reach this object before the
			// constructor returns.
			RestoreInfo = new TemplateServiceGroupAttribute();
		}

		private ConnectionTokenGroupAttribute ProxyClientAssignments
		{
			get { return m_ProxyClientAssignments; }
			set { m_ProxyClientAssignments = value; }
			
		}

		private DriveTreeGroupAttribute ProxyClients
		{
			get { return m_ProxyClients; }
			set { m_ProxyClients = value; }
		}
		#endregion

		#region Events

		/// <summary>
		///   Raised when the tag name of a proxy client has changed
		/// </summary>

		public event EventHandler lockList;

		/// <summary>
		///   Implements the ProxyClientUnsubscribed event
		/// </summary>
		/// <remarks>
		///   Raised by this class after a client has been unregistered,
		///   to let WCF proxy client container know via callback.
		/// </remarks>

		public event EventHandler namesHeader;

		/// <summary>
		/// These two events pass subscribers straight through to the client list's own events; they
		/// do not use the lockList and namesHeader events declared on this class.
		/// </summary>
		public event EventHandler AllocateXmlFile
		{
			add { ProxyClients.lockList += value; }
			remove { ProxyClients.lockList -= value; }
		}

		public event EventHandler ShowActivator
		{
			add { ProxyClients.namesHeader += value; }
			remove { ProxyClients.namesHeader -= value; }
		}
		#endregion

		#region Properties

		public TemplateServiceGroupAttribute RestoreInfo
		{
			get { return m_ProxyClientTemplateServices; }
			private set { m_ProxyClientTemplateServices = value; }
		}
		#endregion

		#region Methods

		/// <summary>
		/// Read from the host on every access, so after an IP change it gives the new address with
		/// no caching here.
		/// </summary>
		public string ResolvePartition
		{
			get { return Singleton<HostNetworkInfo>.Instance.GetMainIpAddress(); }
		}

		//	================================================================================

		/// <summary>
		///   Returns a copy of the resident local client list
		/// </summary>
		/// <returns>local client list</returns>

		public List<ProxyClient> ShowAssembly()
		{
			lock( m_Lock )
			{
				List<ProxyClient> list = ProxyClients.ShowActivator();
				// mark the clients as out of sync with the loaded data
				list.ForEach( p => p.InSyncWithLoadedData = false );
				// Callers get clones, so changes they make do not reach the held clients.
				return CopyClients( list );
			}
		}

		/// <summary>
		///   Returns a copy of the data originator clients
		/// </summary>
		/// <returns>data originator client list</returns>

		public List<ProxyClient> OrderDialog()
		{
			lock( m_Lock )
			{
				return CopyClients( ProxyClients.ShowActivator().Where( pc => pc.Details.CommandBehaviour == ClientDataBehaviour.DataOriginator ).ToList() );
			}
		}

		//	================================================================================

		/// <summary>
		///   Returns a copy of the resident local client list
		/// </summary>
		/// <returns>local client list</returns>

		public IEnumerable<ProxyClient> ViewPath()
		{
			lock( m_Lock )
			{
				return CopyClients( ProxyClients.ShowActivator() );
			}
		}

		//	================================================================================

		/// <summary>
		///   Has a proxy client with the local front panel's name
		/// </summary>
		/// <returns>Whether the list has the client</returns>

		public bool CloseFile()
		{
			lock( m_Lock )
			{
				// Compares against a fixed tag name; a client whose tag was cleared to empty no
				// longer matches.
				return ProxyClients.ShowActivator().Any( pc => pc.Details.TagName == "LocalFrontPanel1" );
			}
		}

		//	================================================================================

		/// <summary>
		///   Have all clients reset their info ready for sending
		///   to the server
		/// </summary>
		/// <returns></returns>

		public bool UpdateBitmap()
		{
			lock( m_Lock )
			{
				// Restricted to local clients by IP; with no local clients All returns true.
				return ProxyClients.ShowActivator().Where( IsLocalClient ).All( pc => pc.InSyncWithLoadedData );
			}
		}

		//	================================================================================

		/// <summary>
		///   Searches for a ProxyClient with the requested tag name.
		/// </summary>
		/// <param name="frontPanelName">the proxy client's name</param>
		/// <returns>a copy of the client, if found</returns>

		public ProxyClient DeleteMemory( string frontPanelName )
		{
			lock( m_Lock )
			{
				// frontPanelName must not be null, since Equals is called on it. Returns null when
				// no client has that tag.
				return ProxyClients.ShowActivator().FirstOrDefault( pc => frontPanelName.Equals( pc.Details.TagName ) )?.Clone();
			}
		}

		//	================================================================================

		/// <summary>
		///   Searches for a ProxyClient with the requested guid.
		/// </summary>
		/// <returns></returns>

		internal ProxyClient DisableGroup( Guid uniqueId )
		{
			lock( m_Lock )
			{
				// Unlike the other lookups this returns the held instance, not a clone, so changes
				// to it affect the list.
				return ProxyClients.AllocateXmlFile( uniqueId );
			}
		}

		//	================================================================================

		/// <summary>
		///   Remotely add a local client 
		/// </summary>
		/// <param name="clientId"></param>
		/// <param name="callback"></param>

		internal void ChangeDevice( Client clientId, IProjectServiceCallback callback )
		{
			lock( m_Lock )
			{
				// Recorded in the client details so the client knows whether it shares the
				// server's network group.
				bool sameAsServerNetworkGroup = clientId.Details.NetworkGroup == NetworkGroupManager.Instance.GetNetworkGroup();
				// A client added from this app is bound to the host's current main IP, whatever
				// address the caller holds.
				ClientInvokerGroupAttribute localClient = new ClientInvokerGroupAttribute( new ProxyClientDetails( clientId.Details,
					Singleton<HostNetworkInfo>.Instance.GetMainIpAddress(), sameAsServerNetworkGroup ),
					clientId.UniqueId, callback, System.Threading.ThreadPriority.BelowNormal );
				m_TraceSource.TraceEvent( System.Diagnostics.TraceEventType.Information, (int) TraceEvents.General,
					"AddAppLocalProxyClient called with client {0}", localClient );

				ProxyClients.DeleteMemory( localClient );
			}
		}

		//	================================================================================

		/// <summary>
		///   Remotely add a remote client
		/// </summary>
		/// <param name="clientId"></param>

		internal void UpdateEditor( NodeContextGroupAttribute clientId )
		{
			lock( m_Lock )
			{
				m_TraceSource.TraceEvent( System.Diagnostics.TraceEventType.Information, (int) TraceEvents.General,
					"AddRemoteProxyClient called with client {0}", clientId );

				ProxyClients.DeleteMemory( clientId );
			}
		}

		//	================================================================================

		/// <summary>
		///   Remotely remove a client
		/// </summary>
		/// <param name="channel"></param>

		internal void SortProject( IContextChannel channel )
		{
			lock( m_Lock )
			{
				ProxyClients.OrderDialog( channel );
			}
		}

		//	================================================================================

		/// <summary>
		///   Notify clients that one of their number has unsubscribed
		/// </summary>
		/// <param name="uniqueId"></param>

		public void SelectToolbox( Guid uniqueId )
		{
			lock( m_Lock )
			{
				m_TraceSource.TraceEvent( System.Diagnostics.TraceEventType.Information, (int) TraceEvents.General,
					"ClientIsUnsubscribed called with client {0}", uniqueId );

				ProxyClient proxyClient = ProxyClients.AllocateXmlFile( uniqueId );

				if( proxyClient != null )
				{
					// The client is removed before the checks below, so the clearing loop never
					// reaches it.
					ProxyClients.ViewPath( uniqueId );
					// When front panel 1 on this host unsubscribes, every other non-server client
					// loses its tag. The order matters: it runs before the unsubscribe is
					// announced.
					if( proxyClient.Details.IpAddress == ResolvePartition
						&& proxyClient.Details.Type == ComponentType.FrontPanel
						&& proxyClient.Details.NetworkIndex == 1u )
					{
						var list = ProxyClients.ResolvePartition().Where( pc => pc.Details.Type != ComponentType.Server ).ToList();
						foreach( var v in list )
						{
							UpdateTagAssignment( v, string.Empty );
						}
					}

					// Announced only when the id was found; an unknown id does nothing and raises
					// no event.
					CallProxyUnsubscribe( proxyClient );
				}
			}
		}

		//	--------------------------------------------------------------------------------

		/// <summary>
		///   Tag a local client
		/// </summary>
		/// <param name="tad"></param>

		public bool BatchBuildNode( TagAssignmentData tad )
		{
			lock( m_Lock )
			{
				m_TraceSource.TraceEvent( System.Diagnostics.TraceEventType.Information, (int) TraceEvents.General,
					"AddTag called with IP={0} App={1} Slot={2}", tad.MachineIpAddr, tad.AppType, tad.SlotIndex );
				return ProxyClientAssignments.ShowTreeNode( tad );
			}
		}

		//	--------------------------------------------------------------------------------

		/// <summary>
		///   Remove a local client's tag assignment
		/// </summary>
		/// <param name="tad"></param>

		public bool RebuildDisk( TagAssignmentData tad )
		{
			lock( m_Lock )
			{
				m_TraceSource.TraceEvent( System.Diagnostics.TraceEventType.Information, (int) TraceEvents.General,
					"RemoveTag called with IP={0} App={1} Slot={2}", tad.MachineIpAddr, tad.AppType, tad.SlotIndex );
				return ProxyClientAssignments.RemoveDrive( tad );
			}
		}

		//	--------------------------------------------------------------------------------

		/// <summary>
		///   List proxy clients
		/// </summary>

		public void ConnectForm()
		{
			lock( m_Lock )
			{
				Console.WriteLine( "Connections:" );
				ProxyClients.UpdateBitmap();
				Console.WriteLine( "Data assignments:" );
				ProxyClientAssignments.ChangeDevice();
			}
		}

		//==============================================================================
		//  Event Handlers

		/// <summary>
		///   Try to connect all local clients to a new IP address
		/// </summary>
		/// <param name="newLocalIpAddress">the new IP address</param>

		public void BatchBuild( string newLocalIpAddress )
		{
			m_TraceSource.TraceEvent( System.Diagnostics.TraceEventType.Warning, (int) TraceEvents.General,
				"IpAddressChange called, remaking local client assignments with IP address {0}", newLocalIpAddress );
			lock( m_Lock )
			{
				// Only ClientInvokerGroupAttribute entries are local clients bound to this host,
				// so only they are moved to the new address.
				foreach(
					ClientInvokerGroupAttribute localClient in ProxyClients.ResolvePartition().OfType<ClientInvokerGroupAttribute>() )
				{
					localClient.Details.IpAddress = newLocalIpAddress;
				}
				// Runs after every address is updated, so the list acts on the whole new set at
				// once.
				ProxyClients.CloseFile();
			}
		}

		//	================================================================================

		/// <summary>
		///   A data assignment has changed
		/// </summary>
		/// <param name="sender">event source</param>
		/// <param name="e">event args</param>

		void OnDataAssignmentChanged( object sender, ToolbarTokenGroupAttribute e )
		{
			lock( m_Lock )
			{
				foreach( ProxyClient proxyClient in ProxyClients.ResolvePartition() )
				{
					// Clients whose comms are not ready are skipped, so they keep their old tag
					// until a later assignment change.
					if( proxyClient.CommsReady
						&& proxyClient.Details.Type == e.Data.AppType
						&& proxyClient.Details.IpAddress == e.Data.MachineIpAddr )
					{
						UpdateTagAssignment( proxyClient, e.Tag );
					}
				}
			}
		}

		//	================================================================================

		/// <summary>
		///   Updates the tag assigned to a client and calls
		///   ProxyClientTagNameChange
		/// </summary>
		/// <param name="pc">the client</param>
		/// <param name="tag">tag name</param>

		void UpdateTagAssignment( ProxyClient pc, string tag )
		{
			lock( m_Lock )
			{
				// Assigning the same tag again does nothing and raises no event. Both tag and the
				// current tag name must not be null.
				if( !tag.Equals( pc.Details.TagName ) )
				{
					// tag is either empty-string or
					// matches that client's app type

					if( !string.IsNullOrWhiteSpace( tag ) && !tag.Contains( pc.Details.Type.ToString() ) )
					{						
						m_TraceSource.TraceEvent( System.Diagnostics.TraceEventType.Error, (int) TraceEvents.General,
							"UpdateTagAssignment cannot assign the tag '{0}' to a client of app '{1}'", tag, pc.Details.Type );
						return;
					}

					pc.Details.TagName = tag;
					CallProxyClientTagNameChange( pc );
				}
			}
		}

		//	================================================================================

		/// <summary>
		///   Handler for the hosting class's ProxyClientRemove event
		/// </summary>
		/// <param name="sender">event source</param>
		/// <param name="e">event args</param>

		void OnProxyClientRemoved( object sender, EventArgs e )
		{
			// Any sender that is not a ProxyClient is ignored.
			ProxyClient pc = sender as ProxyClient;
			if( pc != null )
			{
				m_TraceSource.TraceEvent( System.Diagnostics.TraceEventType.Information, (int) TraceEvents.General,
					"OnProxyClientRemoved called on client {0}", pc );
				UpdateTagAssignment( pc, string.Empty );

				// Related clients are disabled only when the removed client was not on the current
				// server's IP.
				if( !Equals( pc.Details.IpAddress, ProxyClientAssignments.CurrentServerIpAddress ) )
				{
					// (unless remote because down, since clients get info
					// from the server)
					DisableRelatedClientsCommandStatus( pc );
				}
				else
				{
					m_TraceSource.TraceEvent( System.Diagnostics.TraceEventType.Information, (int) TraceEvents.General,
						"OnProxyClientRemoved: local client \"{0}\" has disconnected", pc.Details );
				}

				// clean up tag assignment if it's a local client
				if( pc.Details.IsLocal )
				{
					// Frees the slot that OnProxyClientAdded claimed when the local client was
					// added.
					ProxyClientAssignments.RemoveDrive( new TagAssignmentData( pc.Details.Type, pc.Details.IpAddress,
						pc.Details.NetworkGroup, pc.Details.NetworkIndex ) );
				}
			}
		}

		//	================================================================================

		/// <summary>
		///   Handler for the hosting class's ProxyClientAdd event
		/// </summary>
		/// <param name="sender">event source</param>
		/// <param name="e">event args</param>

		void OnProxyClientAdded( object sender, EventArgs e )
		{
			ProxyClient pc = sender as ProxyClient;
			if( pc != null )
			{
				m_TraceSource.TraceEvent( System.Diagnostics.TraceEventType.Information, (int) TraceEvents.General,
					"OnProxyClientAdded called on client {0}", pc );

				// A failed claim is only reported: the client stays in the list and is still
				// tagged below if a tag exists.
				if( pc.Details.IsLocal
					&& !ProxyClientAssignments.ShowTreeNode( new TagAssignmentData( pc.Details.Type, pc.Details.IpAddress,
						pc.Details.NetworkGroup, pc.Details.NetworkIndex ) ) )
				{
					m_TraceSource.TraceEvent( System.Diagnostics.TraceEventType.Warning, (int) TraceEvents.General,
						"OnProxyClientAdded failed to tag local client \"{0}\"", pc );
					StatusBar.SendMessage( new WarningMsgEventArgs(
						string.Format( "Can't connect a remote client from {0} to the showfile, check the network group configuration.", pc.Details.MachineName ),
						MsgAssignerArgs.StatusMessageDuration.StatusBlink ) );
				}

				// An empty result means no tag is assigned to this client yet.
				string tag = ProxyClientAssignments.ShowActivator( pc.Details );
				if( tag != string.Empty )
				{
					m_TraceSource.TraceEvent( System.Diagnostics.TraceEventType.Information, (int) TraceEvents.General,
						"OnProxyClientAdded Assigning tag for client \"{0}\"", pc );
					UpdateTagAssignment( pc, tag );
				}

				// This runs for every added client, so a reconnect re-enables related clients that
				// an earlier removal disabled.
				EnableRelatedClientsCommandStatus( pc );
			}
		}

		//	================================================================================

		/// <summary>
		///   Handler for the hosting class's ProxyClientCommsDown event
		/// </summary>
		/// <param name="sender">event source</param>
		/// <param name="e">event args</param>

		void OnProxyClientCommsDown( object sender, EventArgs e )
		{
			ProxyClient pc = sender as ProxyClient;
			if( pc != null )
			{
				m_TraceSource.TraceEvent( System.Diagnostics.TraceEventType.Information, (int) TraceEvents.General,
					"OnProxyClientCommsDown called with {0}", pc );
				ProxyClients.ViewPath( pc.UniqueId );
			}
		}

		/// <summary>
		///   Disable all clients related to a network disconnected
		///   client
		/// </summary>
		/// <param name="disconnectedClient">the client</param>

		void DisableRelatedClientsCommandStatus( ProxyClient disconnectedClient )
		{
			// Only clients not already disabled are changed, so the status message appears only
			// when something actually changes.
			List<ProxyClient> relatedClients = GetRelatedClients( disconnectedClient ).Where( rpc => !rpc.DisabledForServerCommands ).ToList();

			if( relatedClients.Any() )
			{
				foreach( ProxyClient pc in relatedClients )
				{
					m_TraceSource.TraceEvent( System.Diagnostics.TraceEventType.Information, (int) TraceEvents.General,
						$"DisableRelatedClientsCommandStatus on {pc}" );
					pc.DisabledForServerCommands = true;
				}

				// slot may be null; string.Format then prints it as empty text.
				uint? slot = ProxyClientAssignments.ResolvePartition( disconnectedClient.Details );
				StatusBar.SendMessage( new WarningMsgEventArgs( string.Format( "Disabling showfile clients in {0} slot {1} due to a network disconnection.",
					disconnectedClient.Details.IsLocal
						? "local" : "remote", slot ), MsgAssignerArgs.StatusMessageDuration.StatusBlink ) );
			}
		}

		//	================================================================================

		void EnableRelatedClientsCommandStatus( ProxyClient pc )
		{
			// The reverse of DisableRelatedClientsCommandStatus: only clients that are disabled
			// now are re-enabled and reported.
			var relatedClients = GetRelatedClients( pc ).Where( rpc => rpc.DisabledForServerCommands ).ToList();

			if( relatedClients.Any() )
			{
				foreach( ProxyClient proxyClient in relatedClients )
				{
					m_TraceSource.TraceEvent( System.Diagnostics.TraceEventType.Information, (int) TraceEvents.General,
						string.Format( "EnableRelatedClientsCommandStatus on {0}", proxyClient ) );
					proxyClient.DisabledForServerCommands = false;
				}

				uint? slot = ProxyClientAssignments.ResolvePartition( pc.Details );
				StatusBar.SendMessage( new WarningMsgEventArgs( string.Format( 
					"Re-enabling showfile clients in {0} slot {1} now that their network connection is OK.", pc.Details.IsLocal
					? "local" : "remote", slot ), MsgAssignerArgs.StatusMessageDuration.StatusBlink ) );
			}
		}

		//	--------------------------------------------------------------------------------

		IEnumerable<ProxyClient> GetRelatedClients( ProxyClient pc )
		{
			List<string> relatedClientsTags = ProxyClientAssignments.CloseFile( pc.Details );
			// Related means tagged with one of the given tags and with comms ready; a client with
			// comms down is never changed.
			return ProxyClients.ShowActivator().Where( rpc => relatedClientsTags.Contains( rpc.Details.TagName ) && rpc.CommsReady );
		}

		//	================================================================================

		/// <summary>
		///   Calls the ProxyTagNameChange function of any callback,
		///   informing it of the new client's tag
		/// </summary>
		/// <param name="newProxyClient">the client</param>

		void CallProxyClientTagNameChange( ProxyClient newProxyClient )
		{
			try
			{
				m_TraceSource.TraceEvent( System.Diagnostics.TraceEventType.Information, (int) TraceEvents.General,
					"CallProxyClientTagNameChange called with {0}", newProxyClient );
				// Copied to a local first so that a subscriber leaving between the null check and
				// the call cannot cause a null reference.
				EventHandler h = lockList;
				h?.Invoke( newProxyClient, EventArgs.Empty );
			}
			catch( Exception e )
			{
				m_TraceSource.TraceEvent( System.Diagnostics.TraceEventType.Warning, (int) TraceEvents.General,
					"CallProxyClientChangeEvent threw {0}", e );
			}
		}

		//	================================================================================

		/// <summary>
		///   Calls the ProxyUnsubscribed function of any callback,
		///   informing it of the replacement/removed client
		/// </summary>
		/// <param name="removedClient">the client</param>

		void CallProxyUnsubscribe( ProxyClient removedClient )
		{
			try
			{
				m_TraceSource.TraceEvent( System.Diagnostics.TraceEventType.Information, (int) TraceEvents.General,
					"CallProxyUnsubscribe called with {0}", removedClient );
				EventHandler h = namesHeader;
				h?.Invoke( removedClient, EventArgs.Empty );
			}
			catch( Exception e )
			{
				m_TraceSource.TraceEvent( System.Diagnostics.TraceEventType.Warning, (int) TraceEvents.General,
					"CallProxyUnsubscribe threw {0}", e );
			}
		}

		//	================================================================================

		/// <summary>
		///   Maps pc data to a list
		/// </summary>
		/// <returns></returns>

		List<ProxyClient> CopyClients( IEnumerable<ProxyClient> pcs )
		{
			return pcs.Select( pc => pc.Clone() ).ToList();
		}

		//	================================================================================

		/// <summary>
		///   Responds to IP address change events raised by the
		///   HostNetworkInfo singleton by binding the local clients
		///   to the new IP address.
		/// </summary>
		/// <param name="sender">Sender of event (ignored)</param>
		/// <param name="e">Event args</param>

		private void OnIpAddressChanged( object sender, IpAddressChangeEventArgs e )
		{
			lock( m_Lock )
			{
				// Change events that carry the same address are ignored, so nothing is rebound
				// without need.
				if( !e.NewIpAddress.Equals( e.OldIpAddress ) )
				{
					BatchBuild( e.NewIpAddress );
					// The clients are rebound first, then the assignments are moved to the new
					// address.
					ProxyClientAssignments.OrderDialog( e.NewIpAddress );					
				}
			}
		}

		//	================================================================================

		bool IsLocalClient( ProxyClient pc )
		{
			return pc.Details.IpAddress.Equals( ResolvePartition );
		}		
		#endregion		 
}
}
