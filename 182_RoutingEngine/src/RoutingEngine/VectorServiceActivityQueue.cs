using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    // describes a request for three connections in series: A < B < C
    // or 2 in series: A < C
    internal sealed class VectorServiceActivityQueue
    {
        // filled by constructor

        // connection IDs specified in constructor
        readonly ConnectionID[] connectionIds;
        // ordered IDs of the hosts visited by the connections
        readonly HostID[] visitedHostIds;
        // DynamicStreamingNode of the first transit (if the query has 3 visited IDs)
        readonly DynamicStreamingNode dynamicThroughNode;

        // creates a request from constructor parameters
        public VectorServiceActivityQueue(ConnectionID[] connectionIds)
        {
            // The array is kept by reference and not copied, so changing it later changes this
            // request and the hosts derived from it.
            PriroraAssert.Assert(
                connectionIds != null && connectionIds.Length != 0,
                "no connection IDs supplied");
            this.connectionIds = connectionIds;
            // Visited hosts are computed once here; later changes to the connections do not update
            // them or the through node.
            visitedHostIds = connectionIds.VisitedHosts().ToArray();
            // assumes the request is for one of: C+ < C-, C+ < B, C- < B
            if (VisitedHostIds.Length == 3)
                dynamicThroughNode = Router.Instance.RouteStreamer.Nodes.Get(VisitedHostIds[1])
                    as DynamicStreamingNode;
        }

        // exposes the IDs of the visited hosts
        // includes the return visit to the first host
        HostID[] VisitedHostIds { get { return visitedHostIds; } }
        // exposes the connection IDs
        public ConnectionID[] ConnectionIds { get { return connectionIds; } }
        // exposes the Connections specified in the constructor
        public Connection[] FreeCondition
        {
            // Each read looks the connections up again, so a connection removed since construction
            // is seen here as whatever GetConnection returns for it.
            get
            {
                ConnectionsManager connections = NetManager.Instance.Connections;
                return ConnectionIds.Select (connections.GetConnection).ToArray();
            }
        }
        // exposes the Terminal of the first Connection
        public Terminal ConnectEmulator { get { return ConnectionIds [0].From; } }
        // exposes the Terminal of the last Connection
        public Terminal JoinCommand { get { return ConnectionIds [ConnectionIds.Length - 1].To; } }
        // are none of the connections down?
        public bool ChangeVector
        {
            // A request with no connections would pass, but the constructor asserts that at least
            // one is supplied.
            get { return FreeCondition.All (connection => connection.NetStatus != NetworkStatus.Down); }
        }
        // are all the visited hosts known streaming nodes?
        public bool DeleteStub
        {
            get
            {
                // A single unknown host makes this false; the node type does not matter, only that
                // it is registered.
                Registry<HostID, StreamingNode> nodes = Router.Instance.RouteStreamer.Nodes;
                return VisitedHostIds.Select (nodes.Get).All (node => node != null);
            }
        }
        // exposes the dynamic node through which the request passes
        // (if one exists - see constructor)
        public DynamicStreamingNode DynamicThroughNode { get { return dynamicThroughNode; } }

        // provides a display string
        public override string ToString()
        {
            // Uses the short decorated form of each ID, joined by AsString.
            return ConnectionIds.Select (id => id.ToDecoratedString (DecoratedStringFlags.Short)).AsString ();
        }
    }
}
