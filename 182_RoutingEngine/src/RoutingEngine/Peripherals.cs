using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using Route = PRIRORA.RoutingEngine.Route;
using Result = PRIRORA.RoutingEngine.Result;
using Address = PRIRORA.SolraLor.Address;
using HostID = PRIRORA.SolraLor.HostID;
using SnapshottedHost = PRIRORA.SolraLor.Snapshotting.SnapshottedHost;
using SnapshotServer = PRIRORA.SolraLor.Snapshotting.HostsResolver;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Handles allocating routes based on routing information on the server.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public sealed class MemoryDesignerServerLayout
    {
        private readonly VectorProviderServerLayout m_router;
        private readonly ServerFactoryServerLayout m_allocator;
        private readonly SnapshotServer m_snapshotServer;
        private readonly PRIRORA.SolraLor.NetManager m_client;

        [ImportingConstructor]
        private MemoryDesignerServerLayout(
            VectorProviderServerLayout router,
            ServerFactoryServerLayout allocator,
            SnapshotServer snapshotServer,
            PRIRORA.SolraLor.NetManager client)
        {
            m_snapshotServer = snapshotServer;
            m_router = router;
            m_allocator = allocator;
            m_client = client;
        }

        public static readonly PRIRORA.Severity.SeverityTraceSource nextPropStore
            = PackageStreamServerLayout.nextPropStore;

        private HostID LocalHostID
        {
            get
            {
                return m_client.LocalID;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the router has unsaved data.
        /// </summary>
        public bool QuoteReference
        {
            get
            {
                var dataChanged = m_router.DataChanged;

                nextPropStore.TraceEvent(TraceEventType.Verbose, 0,
                    dataChanged ? "Router detected unsaved data." : "Router detects no unsaved data.");

                return dataChanged;
            }
        }

        /// <summary>
        /// Resets the data changed flag.
        /// </summary>
        public void UncheckMethod()
        {
            m_router.ResetDataChanged();
        }

        /// <summary>
        /// Gets a snapshot of the state of the router.
        /// </summary>
        public PRIRORA.RoutingEngine.Router.Snapshot GenerateDockingPane
        {
            get
            {
                nextPropStore.TraceEvent(TraceEventType.Verbose, 0,
                    "Router taking new snapshot of data.");

                return new PRIRORA.RoutingEngine.Router.Snapshot(
                    m_client, m_router);
            }
        }

        /// <summary>
        /// Loads the specified snapshot into the router.
        /// </summary>
        /// <param name="snapshot">The snapshot to load.</param>
        /// <returns>
        /// false if the snapshot is not valid for loading, and true otherwise.
        /// </returns>
        public bool DisableWindow(PRIRORA.RoutingEngine.Router.Snapshot snapshot)
        {
            // An invalid snapshot is rejected before any hosts are resolved or routes are sent.
            if (!snapshot.DeployIcon)
            {
                nextPropStore.TraceEvent(TraceEventType.Error,
                    0, "Snapshot is not valid for loading.");

                return false;
            }

            // the resulting snapshot represents all the hosts on the network
            // at some point in time.
            var generation = m_snapshotServer.ResolveHostsInSnapshot(snapshot.NetSnapshot);

            // Only routes whose client is this host are replayed; routes owned by other hosts in
            // the snapshot are skipped.
            foreach (Route route in GetLocalRoutes(snapshot))
            {
                // Each route is loaded on its own; a failure is logged and does not stop the
                // remaining routes.
                LoadRoute(route, generation);
            }

            return true;
        }

        /// <summary>
        /// Uploads the current state of the router to the server.
        /// </summary>
        public void ExitActivator()
        {
            m_allocator.InsertSymbol(LocalHostID);
        }

        /// <summary>
        /// Gets all the routes of the snapshot belonging to the local host.
        /// </summary>
        /// <param name="snapshot">The snapshot whose routes to look up.</param>
        /// <returns>An enumerable of the matching routes.</returns>
        private IEnumerable<Route> GetLocalRoutes(PRIRORA.RoutingEngine.Router.Snapshot snapshot)
        {
            var localHostID = LocalHostID;
            // The host ID is read once so every route is compared against the same value.
            return snapshot.Routes.Where(i => i.ClientID.Equals(localHostID));
        }

        /// <summary>
        /// Adds the specified route configuration to the routing configuration.
        /// </summary>
        /// <param name="route">The route to add.</param>
        /// <param name="hosts">The available hosts in the network.</param>
        private void LoadRoute(Route route, SnapshottedHost[] hosts)
        {
            nextPropStore.TraceEvent(TraceEventType.Information, 0,
                "Loading route {0}.", route);
            try
            {
                var sourceId = m_snapshotServer.GetRegisteredAddress(hosts, route.Source.Address);
                var destinationId = m_snapshotServer.GetRegisteredAddress(hosts, route.Destination.Address);
                // Source, destination and client are remapped from their values in the snapshot
                // onto the hosts registered now.
                var clientId = m_snapshotServer.GetRegisteredHostId(hosts, route.ClientID);

                nextPropStore.TraceEvent(TraceEventType.Information, 0,
                    "Making loaded route \"{0}\" from '{1}' to '{2}' for client {3}.",
                    route, sourceId, destinationId, clientId);

                // Replace is set so the loaded route overrides whatever route is already in place
                // at the destination.
                var routingRequest = new LineLayoutServerLayout(sourceId, destinationId)
                {
                    ClientId = clientId,
                    Replace = true,
                    FailurePolicy = AssemblyInvokerServerLayout.syncObjectCache
                };

                var results = ActionSiteServerLayout.LoadPage(m_allocator.QuoteReference(routingRequest))
                    .ToArray();

                // Only the first result returned by the server is logged; an empty result is
                // treated as success.
                if (results.Any())
                {
                    nextPropStore.TraceEvent(TraceEventType.Warning,
                        0, "Server returned \"{0}\" making loaded route \"{1}\" from '{2}' to '{3}' for client {4}.",
                        results.First(), route, sourceId, destinationId, clientId);
                }
            }
            catch (InvalidOperationException)
            {
                nextPropStore.TraceEvent(TraceEventType.Error, 0,
                    "Unable to recover data required to make loaded route {0}", route);
            }
        }
    }

    /// <summary>
    /// Handles control of deployment of signal streaming internally on application.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DeploymentServerLayout
    {
        private readonly Object m_lock = new Object();
        /// <summary>
        /// Every streamer registered through PrintStub lands here, and these are the streamers the
        /// per-remote and per-requester maps may hold.
        /// </summary>
        private readonly HashSet<ClientStreamServerLayout> m_wildcardClients = new HashSet<ClientStreamServerLayout>();
        private readonly Dictionary<PRIRORA.SolraLor.Connections.Terminal, HashSet<ClientStreamServerLayout>> m_clientsByRemote
            = new Dictionary<PRIRORA.SolraLor.Connections.Terminal, HashSet<ClientStreamServerLayout>>();
        private readonly Dictionary<HostID, HashSet<ClientStreamServerLayout>> m_clientsByRequester
            = new Dictionary<HostID, HashSet<ClientStreamServerLayout>>();

        [ImportingConstructor]
        private DeploymentServerLayout(
            [ImportMany]
            IEnumerable<ClientStreamServerLayout> clients,
            [Import]
            PRIRORA.SolraLor.Domains.DomainsManager domainsManager,
            [Import]
            PRIRORA.SolraLor.Connections.ConnectionsManager connectionsManager)
        {
            domainsManager.DomainToBeDeregistered += DomainsManager_DomainToBeDeregistered;
            connectionsManager.ConnectionToBeDeregistered += ConnectionsManager_ConnectionToBeDeregistered;

            // Every imported client is registered as a wildcard streamer, so each one can later be
            // tied to a remote or a requester.
            foreach (var client in clients)
            {
                PrintStub(client);
            }
        }

        /// <summary>
        /// Registers a wildcard signal streamer.
        /// </summary>
        /// <param name="signalStreamer">The signal streamer to register.</param>
        public void PrintStub(ClientStreamServerLayout signalStreamer)
        {
            lock (m_lock)
            {
                m_wildcardClients.Add(signalStreamer);
            }
        }

        /// <summary>
        /// Registers a remote terminal signal streamer.
        /// </summary>
        /// <param name="remote">The remote with which the signal streamer is associated.</param>
        /// <param name="signalStreamer">The signal streamer to register.</param>
        public void DisconnectAspect(
            PRIRORA.SolraLor.Connections.Terminal remote, ClientStreamServerLayout signalStreamer)
        {
            lock (m_lock)
            {
                // A streamer must be registered as a wildcard before it can be tied to a remote.
                if (!m_wildcardClients.Contains(signalStreamer))
                {
                    throw new ArgumentException(
                        "Signal streamer has not been registered.", "signalStreamer");
                }

                HashSet<ClientStreamServerLayout> clients;
                if (!m_clientsByRemote.TryGetValue(remote, out clients))
                {
                    m_clientsByRemote[remote] = clients = new HashSet<ClientStreamServerLayout>();
                }
                else if (clients.Contains(signalStreamer))
                {
                    // Associating the same streamer with the same terminal twice throws instead of
                    // being ignored.
                    throw new ArgumentException(
                        "Signal streamer has already been associated with provided terminal",
                        "signalStreamer");
                }

                clients.Add(signalStreamer);
            }
        }

        /// <summary>
        /// Unregisters a remote terminal signal streamer.
        /// </summary>
        /// <param name="remote">The remote from which to unregister the signal streamer.</param>
        /// <returns>true if the signal streamer is unregistered, and false if it was not registered.</returns>
        public Boolean QuoteReference(PRIRORA.SolraLor.Connections.Terminal remote)
        {
            lock (m_lock)
            {
                if (!m_clientsByRemote.ContainsKey(remote))
                {
                    return false;
                }

                // The remote's whole set is dropped; streamers are not removed one at a time.
                m_clientsByRemote.Remove(remote);
            }

            return true;
        }

        /// <summary>
        /// Registers an internal signal streamer.
        /// </summary>
        /// <param name="requester">The object that is requesting access to internal signal streaming.</param>
        /// <param name="signalStreamer">The signal streamer to register.</param>
        public void UncheckMethod(HostID requester, ClientStreamServerLayout signalStreamer)
        {
            // This check runs before the lock is taken, because it reads only the streamer itself.
            if (!signalStreamer.DisconnectAspect)
            {
                throw new ArgumentException("Signal streamer must be capable of internal streaming.", "signalStreamer");
            }

            lock (m_lock)
            {
                if (!m_wildcardClients.Contains(signalStreamer))
                {
                    throw new ArgumentException(
                        "Signal streamer has not been registered.", "signalStreamer");
                }

                HashSet<ClientStreamServerLayout> clients;
                if (!m_clientsByRequester.TryGetValue(requester, out clients))
                {
                    m_clientsByRequester[requester] = clients = new HashSet<ClientStreamServerLayout>();
                }
                else if (clients.Contains(signalStreamer))
                {
                    throw new ArgumentException(
                        "Signal streamer has already been associated with provided terminal.",
                        "signalStreamer");
                }

                clients.Add(signalStreamer);
            }
        }

        /// <summary>
        /// Unregisters an internal signal streamer.
        /// </summary>
        /// <param name="requester">The requester from which to unregister the signal streamer.</param>
        public void GenerateDockingPane(HostID requester)
        {
            lock (m_lock)
            {
                // Dropping a requester also drops every remote terminal on that host, so no
                // association for the host survives.
                m_clientsByRequester.Remove(requester);
                foreach (var remote in
                    m_clientsByRemote.Keys.Where(terminal => terminal.HostID.Equals(requester)).ToArray())
                {
                    m_clientsByRemote.Remove(remote);
                }
            }
        }

        /// <summary>
        /// Gets the ClientStreamer to be used to stream the specified internal signal.
        /// </summary>
        /// <param name="internalSignal">The internal signal to be streamed.</param>
        /// <param name="internalSignaling">Whether or not the connection is for internal 
        /// signaling in which a relay would be necessary if no streamer passed back.</param>
        /// <returns>The ClientStreamer.</returns>
        public ClientStreamServerLayout DisableWindow(PRIRORA.RoutingEngine.Streams.InternalStream internalSignal, out Boolean internalSignaling)
        {
            lock (m_lock)
            {
                HashSet<ClientStreamServerLayout> clients;
                ClientStreamServerLayout client;
                var nodeId = internalSignal.NodeID;
                var signal = internalSignal.Signal;

                // A streamer specific to the requesting node wins; otherwise the wildcard set is
                // used and internalSignaling is false.
                if (m_clientsByRequester.TryGetValue(nodeId, out clients) &&
                    (client = ConditionTypeServerLayout.LoadPage(clients, signal)) != null)
                {
                    internalSignaling = true;
                    return client;
                }

                internalSignaling = false;
                return ConditionTypeServerLayout.LoadPage(m_wildcardClients, signal);
            }
        }

        /// <summary>
        /// Gets the ClientStreamer to be used to stream the specified signal on the specified destination.
        /// </summary>
        /// <param name="signal">The signal to be streamed.</param>
        /// <param name="destination">The destination on which the signal is to be streamed.</param>
        /// <param name="relay">Whether the ClientStreamer was returned for demuxing due to no internal streamer being specify for the signal/destination pair.</param>
        /// <returns>The ClientStreamer.</returns>
        public ClientStreamServerLayout ExitActivator(PRIRORA.SolraLor.Signals signal, PRIRORA.SolraLor.Connections.Terminal destination, out Boolean relay)
        {
            HashSet<ClientStreamServerLayout> set;

            lock (m_lock)
            {
                // A destination with its own set reports relay true even if no streamer in that
                // set matches, and it does not fall back to the wildcards.
                if (m_clientsByRemote.TryGetValue(destination, out set))
                {
                    relay = true;
                }
                else 
                {
                    relay = false;
                    set = m_wildcardClients;
                }

                return ConditionTypeServerLayout.LoadPage(set, signal);
            }
        }

        private void DomainsManager_DomainToBeDeregistered(Object sender, PRIRORA.SolraLor.RegistrationEventArgs<PRIRORA.SolraLor.Address> args)
        {
            var addr = args.Item;
            // Only addresses that are host IDs carry registrations to clear.
            if (addr.IsHostID)
            {
                GenerateDockingPane(addr.HostID);
            }
        }

        private void ConnectionsManager_ConnectionToBeDeregistered(Object sender, PRIRORA.SolraLor.RegistrationEventArgs<PRIRORA.SolraLor.Connections.ConnectionID> args)
        {
            var id = args.Item;
            // Both ends of the connection are cleared; a false return for an unregistered end is
            // ignored.
            QuoteReference(id.From);
            QuoteReference(id.To);
        }
    }

    /// <summary>
    /// Object for unambiguously identifying a route tree node.
    /// </summary>
    public sealed class TreeNodeHelperServerLayout
    {
        private readonly
            DeploymentEditorServerLayout
                m_sourceDevice;

        private readonly
            PRIRORA.SolraLor.Connections.Connection
                m_connection;

        private readonly
            PRIRORA.SolraLor.Signals
                m_signal;

        /// <summary>
        /// The slot may be set only once and cannot be read before it is set; GenerateDockingPane
        /// reports whether it has been set.
        /// </summary>
        private Nullable<Int16> m_slot = null;

        internal TreeNodeHelperServerLayout(
            DeploymentEditorServerLayout sourceDevice,
            PRIRORA.SolraLor.Signals signal,
            PRIRORA.SolraLor.Connections.Connection connection)
        {
            m_sourceDevice = sourceDevice;
            m_signal = signal;
            m_connection = connection;
        }

        /// <summary>
        /// The source device associated with the node.
        /// </summary>
        public DeploymentEditorServerLayout PrintStub
        {
            get
            {
                return m_sourceDevice;
            }
        }

        /// <summary>
        /// The connection associated with the node.
        /// </summary>
        public PRIRORA.SolraLor.Connections.Connection DisconnectAspect
        {
            get
            {
                return m_connection;
            }
        }

        /// <summary>
        /// The block signal configured on the node.
        /// </summary>
        public PRIRORA.SolraLor.Signals QuoteReference
        {
            get
            {
                return m_signal;
            }
        }

        /// <summary>
        /// The slot of the block signal configured for the node.
        /// </summary>
        public Int16 UncheckMethod
        {
            get
            {
                if (!m_slot.HasValue)
                {
                    throw new InvalidOperationException("Slot has not been set.");
                }
                return m_slot.Value;
            }
            set
            {
                if (m_slot.HasValue)
                {
                    throw new InvalidOperationException("Slot has already been set.");
                }
                m_slot = value;
            }
        }

        /// <summary>
        /// Whether the route tree node has had its slot set.
        /// </summary>
        public Boolean GenerateDockingPane
        {
            get
            {
                return m_slot.HasValue;
            }
        }
    }

}
