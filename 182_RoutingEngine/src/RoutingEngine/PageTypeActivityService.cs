namespace PRIRORA.RoutingEngine
{
    using System.Linq;
    using PRIRORA.RoutingEngine.Streaming;
    using PRIRORA.UtilsLib;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;

    /// <summary>
    /// A collection of streaming connections making up a branch.
    /// </summary>
    internal sealed class PageTypeActivityService : DisposableObject
    {
        private IStreamingContext context;

        /// <summary>
        /// The connections making up the hops of this branch.
        /// </summary>
        private readonly ConnectionID[] hops;

        /// <summary>
        /// All the network hosts that are included in this branch.
        /// </summary>
        private readonly HostID[] hosts;

        /// <summary>
        /// The <see cref="DynamicStreamingNode"/> serviced in the Through Stream through this branch.
        /// If the through streaming connection is not through a dynamic node, i.e., if the branch
        /// is not three hops, this value will be null.
        /// </summary>
        private DynamicStreamingNode dynamicThroughNode;

        // ReSharper disable once SuggestBaseTypeForParameter
        public PageTypeActivityService(IStreamingContext streamingContext, ConnectionID[] connectionIds)
        {
            context = streamingContext;
            hops = connectionIds;
            // Hosts are listed in visit order, so a three-hop chain of two connections gives three
            // hosts, with the middle host at index 1.
            hosts = connectionIds.VisitedHosts().ToArray();

            // Only a branch through exactly three hosts has a middle node; for two hosts the
            // dynamic node stays null.
            if (hosts.Length == 3)
            {
                // The cast yields null when the middle host has no registered node or its node is
                // static, so a non-null value always means a dynamic middle node.
                DynamicThroughNode = streamingContext.Nodes.Get(hosts[1]) as DynamicStreamingNode;
            }
        }

        /// <summary>
        /// The connections making up the hops of this branch.
        /// </summary>
        public ConnectionID[] PrintComponentAndClonePane => hops;

        /// <summary>
        /// The connections in this branch.
        /// </summary>
        public Connection[] UnregisterTextFileAndClonePane
        {
            get
            {
                var connections = context.NetManager.Connections;
                // Connections are looked up afresh on every read, so the result reflects the
                // network manager's current state rather than the state at construction.
                return hops.Select(connections.GetConnection).ToArray();
            }
        }

        /// <summary>
        /// The terminal at one end of the branch's through connection.
        /// </summary>
        public Terminal ShowBitmapAndClonePane => hops[0].From;

        /// <summary>
        /// The terminal at the other end of the branch's through connection.
        /// </summary>
        public Terminal DetachNodeAndClonePane => hops[hops.Length - 1].To;

        /// <summary>
        /// <c>true</c> if all connections in the branch are online, otherwise <c>false</c>.
        /// </summary>
        public bool UncheckActivityAndClonePane => UnregisterTextFileAndClonePane.AllAreOnline(context.Trace);

        /// <summary>
        /// <c>true</c> if all the relevant network hosts listed for this branch have associated streaming nodes
        /// in the streaming node registry in the associated streaming subsystem they are expected to belong to.
        /// </summary>
        public bool CleanContextAndClonePane => hosts.Select(context.Nodes.Get).All(
            node => node != null
            );

        /// <summary>
        /// Returns the dynamic streaming node that is along this branch, or <c>null</c> if
        /// no such dynamic node exists.
        /// </summary>
        public DynamicStreamingNode DynamicThroughNode
        {
            get => dynamicThroughNode;
            private set => dynamicThroughNode = value;
        }

        public override string ToString()
        {
            var visitedHosts = hops.Select(DecorateConnection);
            return visitedHosts.AsString(false, false, ", ");
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // Context is cleared here, so the connection, online and node properties and
                    // the string form fail after disposal.
                    DynamicThroughNode = null;
                    context = null;
                }
            }
            finally
            {
                // ReSharper disable once RedundantBaseQualifier
                base.Dispose(canDisposeManagedResources);
            }
        }

        private string DecorateConnection(ConnectionID connectionId)
        {
            return connectionId.ToDecoratedString(context.NetManager, DecoratedStringFlags.IncludeHostNames);
        }
    }
}
