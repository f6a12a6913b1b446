namespace PRIRORA.RoutingEngine
{
    using System.Linq;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Streaming;
    using PRIRORA.UtilsLib;

    /// <summary>A sequence of connections through the network, together with the dynamic streaming node it passes through.</summary>
    sealed class ConnectionRoute : DisposableObject
    {
        private IStreamingContext context;
        private readonly ConnectionID[] connectionIds;
        private readonly HostID[] hosts;
        private DynamicStreamingNode dynamicThroughNode;

        public ConnectionRoute(IStreamingContext context, ConnectionID[] connectionIds)
        {
            this.context = context;
            this.connectionIds = connectionIds;
            // Each hop of the route passes through one more host, so a two-hop route visits
            // exactly three hosts.
            hosts = connectionIds.VisitedHosts().ToArray();
            // Only a two-hop route has a through node; shorter or longer routes leave
            // DynamicThroughNode null.
            if (hosts.Length == 3)
            {
                // The middle host may have no node, or a node that isn't dynamic; either way the
                // through node stays null.
                DynamicThroughNode = context.Nodes.Get(hosts[1]) as DynamicStreamingNode;
            }
        }

        /// <summary>The IDs of the connections along the route.</summary>
        public ConnectionID[] ConnectionIds
        {
            get { return connectionIds; }
        }

        /// <summary>The connections along the route, as known to the network manager.</summary>
        public Connection[] Connections
        {
            get
            {
                var connections = context.NetManager.Connections;
                // Looked up again on every read, so the result reflects the network manager's
                // current connections rather than a snapshot.
                return connectionIds.Select<ConnectionID, Connection>(connections.GetConnection).ToArray();
            }
        }

        /// <summary>The terminal at the start of the route.</summary>
        public Terminal Source
        {
            // Assumes at least one connection; an empty ID array throws here and in Destination.
            get { return connectionIds[0].From; }
        }

        /// <summary>The terminal at the end of the route.</summary>
        public Terminal Destination
        {
            get { return connectionIds[connectionIds.Length - 1].To; }
        }

        /// <summary>Determines if all the connections exist and are online.</summary>
        public bool AllConnectionsOnline
        {
            get { return Connections.AllAreOnline(context.Trace); }
        }

        /// <summary>Determines if all the nodes exist.</summary>
        public bool AllNodesExist
        {
            get
            {
                var nodes = context.Nodes;
                // True for an empty host list, since All over no elements is true.
                return hosts.Select<HostID, StreamingNode>(nodes.Get).All(Nd => Nd != null);
            }
        }

        /// <summary>The dynamic streaming node at the intermediate host of the route, if any.</summary>
        public DynamicStreamingNode DynamicThroughNode
        {
            get { return dynamicThroughNode; }
            private set { dynamicThroughNode = value; }
        }

        public override string ToString()
        {
            return connectionIds.Select<ConnectionID, string>(Decorate).AsString(false, false, ", ");
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // Clearing these references means ToString, Connections and the other
                    // context-based members fail after disposal.
                    DynamicThroughNode = null;
                    context = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }

        private string Decorate(ConnectionID connectionId)
        {
            return connectionId.ToDecoratedString(context.NetManager, DecoratedStringFlags.HostName);
        }
    }
}
