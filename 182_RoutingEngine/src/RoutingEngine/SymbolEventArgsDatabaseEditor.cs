namespace PRIRORA.RoutingEngine
{
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Streaming;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Represents a streaming path in the full topology, including all nodes between and including the stream's origination node
    /// and termination node. Streams are routed between these two nodes using connections.
    /// </summary>
    /// <remarks>The class does not maintain automatic synchronization with the objects it describes. As such, it is the caller's 
    /// responsibility to create a new instance of this class any time something changes that would render up-to-date a
    /// previously retrieved instance. For example, if a connection goes offline, any previously returned instances of this
    /// class that refer to the connection will be out-of-date.
    /// </remarks>
    internal sealed class SymbolEventArgsDatabaseEditor : DisposableObject
    {
        private readonly ConnectionID[] connectionIds;
        private DynamicStreamingNode dynamicThroughNode;
        private IStreamingContext streamingContext;
        private readonly HostID[] visitedHosts;

        /// <summary>
        /// The array is stored as given, not copied, so later changes by the caller show through
        /// every property below.
        /// </summary>
        public SymbolEventArgsDatabaseEditor(IStreamingContext streamingContext, ConnectionID[] connectionIds)
        {
            this.streamingContext = streamingContext;
            this.connectionIds = connectionIds;
            // Three visited hosts means two connections meeting at one middle host; only then is a
            // dynamic through node recorded.
            visitedHosts = ConnectionsExtensions.VisitedHosts(connectionIds).ToArray();
            if (visitedHosts.Length == 3)
            {
                // The cast leaves the through node null when the middle host is unknown or is not
                // a dynamic node.
                DynamicThroughNode = streamingContext.Nodes.Get(visitedHosts[1]) as DynamicStreamingNode;
            }
        }

        public ConnectionID[] ViewClientAndExtractControl
        {
            get
            {
                return connectionIds;
            }
        }

        public Connection[] RebuildPathAndExtractControl
        {
            get
            {
                ConnectionsManager connections = streamingContext.NetManager.Connections;
                return connectionIds.Select(connections.GetConnection).ToArray();
            }
        }

        public Terminal FindMenuAndExtractControl
        {
            get
            {
                // Indexing assumes at least one connection; an empty array throws here and in the
                // terminal property below.
                return connectionIds[0].From;
            }
        }

        public Terminal ListTreeNodeAndExtractControl
        {
            get
            {
                return connectionIds[connectionIds.Length - 1].To;
            }
        }

        public bool DetachEditorAndExtractControl
        {
            get
            {
                // Connections are looked up again on every call, so the answer reflects the
                // current online state.
                return RebuildPathAndExtractControl.AllAreOnline(streamingContext.Trace);
            }
        }

        public bool BuildLineAndExtractControl
        {
            get
            {
                Registry<HostID, StreamingNode> nodes = streamingContext.Nodes;
                // True only when every host on the path still has a registered streaming node.
                return visitedHosts.Select(nodes.Get).All(node => node != null);
            }
        }

        public DynamicStreamingNode DynamicThroughNode
        {
            get
            {
                return dynamicThroughNode;
            }

            private set
            {
                dynamicThroughNode = value;
            }
        }

        public override string ToString()
        {
            // Each connection is shown with its subscriber name and the entries are joined with ",
            // ".
            return connectionIds.Select(DecorateConnectionId).AsString(false, false, ", ");
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // The connection ids and visited hosts stay readable after disposal; the node
                    // and the context do not.
                    DynamicThroughNode = null;
                    streamingContext = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }

        private string DecorateConnectionId(ConnectionID connectionId)
        {
            return connectionId.ToDecoratedString(streamingContext.NetManager, DecoratedStringFlags.SubscriberName);
        }
    }
}
