using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.AssignerLib
{
	/// <summary>
	/// The connected assigner knows it wants to community (bother the servers)
	/// </summary>
	public class ConnectedAssigner : Assigner
	{
        /// <summary>
        /// One entry per remote server location; the location is the key that keeps clients unique.
        /// </summary>
        public class ClientCreationInfo
        {
            public ServerLocation ServerLocation { get; set; }

            public NetworkComponentType ServerNetworkComponentType { get; set; }

            public bool DisableInputTimeout { get; set; }
        }

        private readonly AssignerServiceManager m_ServiceManager;
        private readonly ComponentType m_ServerComponentType;
        /// <summary>
        /// At most one client per location; a value may be null if creating that client failed.
        /// </summary>
        private readonly Dictionary<ServerLocation, AssignerClient> m_Clients = new Dictionary<ServerLocation, AssignerClient>();
        private static readonly SeverityTraceSource s_TraceMain = 
            new SeverityTraceSource("ConnectedAssigner", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Create a connected assigner with options
        /// </summary>
        /// <param name="serverLocation">The serverlocation (aka "Site") of this assigner (servers likely don't need to care about this)</param>
        /// <param name="componentType">The component type of this assigner, used by its clients and its service</param>
        /// <param name="netInfo">Indicate the networking preference of the remote host</param>
        /// <param name="latencyMode">The latency mode of the assigner</param>
        /// <param name="startServer">If true, enable an AssignerService on this assigner, with the instance name from the AssignerClient</param>
        /// <param name="serverHasTcpEndpoint">If true, the assigner server will have a remote (over the lan) service as well as a local (easily-securable) service</param>
        /// <param name="createSyncContextForServer">If true, the assigner server will use use a programmed SyncronisationContext threading mode rather than multithreaded</param>
        /// <param name="clientInfo">If non-null, prepopulate the list of clients with these entries, provied their serverlocation stings are unique.</param>
        public ConnectedAssigner(ServerLocation serverLocation, ComponentType componentType, HostNetworkInfo netInfo, 
            AssignerLatencyMode latencyMode = AssignerLatencyMode.Normal, 
            bool startServer = false, bool serverHasTcpEndpoint = false, bool createSyncContextForServer = true,
			IEnumerable<ClientCreationInfo> clientInfo = null)
            :base(serverLocation, latencyMode)
        {
            m_ServerComponentType = componentType;

			if (clientInfo != null)
			{
				// Sorting false before true puts NearServer entries first, so if NearServer
				// appears twice the first NearServer entry wins.
				foreach(ClientCreationInfo cli in clientInfo.OrderBy(z => z.ServerLocation != ServerLocation.NearServer))
				{
                    if (m_Clients.ContainsKey(cli.ServerLocation) == false)
                    {
                        // A failed creation stores null, which still occupies the location, so
                        // later duplicates are rejected and the null stays.
                        m_Clients[cli.ServerLocation] = MakeAnotherClient(cli, netInfo);
                    }
                    else
                    {
                        s_TraceMain.TraceEvent(TraceEventType.Error, 0, "Cannot create a duplicate client for {0}", cli.ServerLocation); 
                    }
                }
            }

            // Errors starting the service are logged and the assigner is still built, with
            // m_ServiceManager left null.
            try
            {
                if (startServer)
                {
                    m_ServiceManager = new AssignerServiceManager(this, componentType, serverHasTcpEndpoint, createSyncContextForServer);
                }
            }
            catch(Exception e)
            {
                s_TraceMain.TraceEvent(TraceEventType.Error, 0, 
                    "Failed to start assigner service {0}", e);
            }
        }

        private AssignerClient MakeAnotherClient(ClientCreationInfo cli, HostNetworkInfo netInfo)
        {
            try
			{
				AssignerClient client = new AssignerClient(cli.ServerLocation, this, m_ServerComponentType, netInfo, cli.ServerNetworkComponentType, cli.DisableInputTimeout);
				InstallClientForRemoteService(client);
				return client;
			}
			catch(Exception e)
			{
                s_TraceMain.TraceEvent(TraceEventType.Error, 0, 
                    "Failed to create AssignerClient for {0} {1}", cli.ServerLocation, e);
				// Returning null instead of throwing lets construction continue with the other
				// clients.
				return null;
			}

		}
		/// <summary>
		/// Return a designated client by location (cached, but ordered Near-first sorting at construction time).
		/// </summary>
		/// <param name="location">Which client server preference to find</param>
		/// <returns>The client if it exits or null</returns>
		public AssignerClient ClientForServerLocation(ServerLocation location)
		{
            // Returns null both for a location that was never configured and for one whose client
            // failed to build.
            return m_Clients.ContainsKey(location) ? m_Clients[location] : null;
		}

        /// <summary>
        /// Whether this assigner has any AssignerClient objects in use
        /// </summary>
        public bool HasClients
        {
            get
            {
                // Entries that hold null are not counted.
                return m_Clients.Values.Any(c => c != null);
            }
        }

		/// <summary>
		/// Pause the assigner until all associated clients have connected to their respective remote servers
		/// </summary>
		/// <param name="timeout">millisecond-based timeout to abort waiting early (default is wait forever)</param>
        /// <param name="ignoreList">ServerLocations which aren't required to be connected before the list is satisfied</param>
        /// <returns>locations that have not connected</returns>
        public List<ServerLocation> WaitForAssignerClientsToConnect(int timeout = -1, List<ServerLocation> ignoreList = null)
        {
            const int tickInterval = 100;

            int startTicks = Environment.TickCount;
			// Null entries from failed clients are skipped.
			List<AssignerClient> awaitedClients = new List<AssignerClient>(m_Clients.Values.Where(c => c != null));
            if (ignoreList != null)
            {
                awaitedClients.RemoveAll(cli => ignoreList.Contains(cli.ServerLocationFromClient));
            }

            while(awaitedClients.Count > 0)
            {
                bool offsetUsed = false;
                // After a Remove the loop breaks at once, since changing the list during foreach
                // would throw.
                foreach (AssignerClient client in awaitedClients)
                {
                    if (client.UnregisterActivator())
                    {
                        awaitedClients.Remove(client);
                        offsetUsed = true;
                        s_TraceMain.TraceEvent(TraceEventType.Information, 0, "Waited {0} for {1} client {2} to connect and subscribe", 
                                               Environment.TickCount - startTicks, client.ServerLocationFromClient, client.Name);
                        // Only one client is removed per pass; the next pass starts straight away
                        // without sleeping.
                        break;
                    }
                }

                // Comparing the elapsed difference stays correct when TickCount wraps to negative after
                // about 24.8 days of uptime.
                if (timeout != -1 && unchecked(Environment.TickCount - startTicks) > timeout)
                {
                    s_TraceMain.TraceEvent(TraceEventType.Information, 0, 
										   "Timed out waiting for clients [" + awaitedClients.AsString(false, false, " ") + "] to connect and subscribe");
                    break;
                }

                if (LifetimeManagement.ApplicationHasBegunShuttingDown)
			    {
				    break;
                }

                if (offsetUsed == false)
                {
                    // Sleeps only when no client connected in this pass, so clients that are ready
                    // are removed one after another without delay.
                    System.Threading.Thread.Sleep(tickInterval);  // really, check again, but don't kill the processor.
                }
            }
            // Empty when every client connected; otherwise lists the locations still pending after
            // a timeout or shutdown.
            return awaitedClients.Select(cli => cli.ServerLocationFromClient).ToList();
        }

        /// <summary>
        /// Pause the assigner until the designated client has subscribed to family functions availability
        /// </summary>
        /// <param name="location">the client to wait on</param>
        /// <param name="timeout">millisecond-based timeout to abort waiting early (default is wait forever)</param>
        /// <returns>true if the listed client has told us what servers/functions are available</returns>
        public bool WaitForClientsFunctionsToConnect(ServerLocation location, int timeout)
        {
            bool isConnected = false;
            int startTicks = Environment.TickCount;
            AssignerClient client = ClientForServerLocation(location);
            if (client != null)
            {
                // Returns false when there is no client for the location, with no wait.
                isConnected = client.WaitForProxyFunctionsToConnect(timeout);
                s_TraceMain.TraceEvent(TraceEventType.Information, 0, "Waited {0} for {1} client {2} to connect functions success {3}",
                                     Environment.TickCount - startTicks, client.ServerLocationFromClient, client.Name, isConnected);
            }
            else
            {
                s_TraceMain.TraceEvent(TraceEventType.Error, 0, 
                                       "WaitForClientsFunctionsToConnect: No client for location {0}.", location);
            }

            return isConnected;
        }

        public void OpenService()
        {
            // Throws NullReferenceException if the service was not started or failed to start.
            m_ServiceManager.Open();
        }
    }
}
