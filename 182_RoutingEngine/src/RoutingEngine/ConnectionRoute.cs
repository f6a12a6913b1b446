/*
 * Wraps a non-empty array of connection IDs, works out the hosts they pass through once, and keeps
 * the node for the single middle host when that node is a DynamicStreamingNode. Connections,
 * AreConnectionsValid and AreNodesKnown query the live connection and node registries on every
 * access, so their answers follow current network state rather than the state at construction.
 * Source and Destination read the first and last IDs directly.
 */
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// 	Represents an ordered set of connections against which complex search criteria can be invoked efficiently.
    /// 	
    /// 	Immutable. Not thread-safe.
    ///
    /// 	Invariants:
    /// 		ConnectionIds != null <==> ConnectionIds.Length > 0
    ///
    /// 		ConnectionIds != null ==> connectionIds[k].TxTerminal.Host == connectionIds[k+1].RxTerminal.Host
    ///
    /// 		ConnectionIds != null ==> VisitedHostIds != null
    ///
    /// 		VisitedHostIds != null <==> VisitedHostIds.Length > 0
    ///
    /// 		ConnectionIds != null ==> VisitedHostIds.Length == ConnectionIds.Length + 1
    ///
    /// 		VisitedHostIds != null ==> VisitedHostIds[0] == ConnectionIds[0].FromTerminal.HostID
    ///
    /// 		VisitedHostIds != null ==> VisitedHostIds[VisitedHostIds.Length - 1] == ConnectionIds[ConnectionIds.Length - 1].ToTerminal.HostID
    /// </summary>
    ///
    internal sealed class ConnectionRoute
    {
        public ConnectionRoute(ConnectionID[] connectionIds)
        {
            // Source, Destination and the host calculation below all index the first or last
            // element, so a null or empty array cannot be allowed.
            PriroraAssert.Assert(connectionIds != null && connectionIds.Length > 0, "no connection IDs supplied");
            this.connectionIds = connectionIds;
            // Computed once and reused by AreNodesKnown and the through-hop check below.
            visitedHostIds = connectionIds.VisitedHosts().ToArray();
            // Two connections visit three hosts, for example A->B and B->C give [A, B, C], so
            // index 1 is the junction host B.
            if (VisitedHostIds.Length == 3) // This is a single through-hop
            {
                // The as-cast leaves the field null when the junction node is unknown or not
                // dynamic, and it stays null for routes of any other length.
                dynamicThroughNode = RouteStreamer.Instance.Nodes.Get(VisitedHostIds[1]) as DynamicStreamingNode;
            }
        }

        private HostID[] VisitedHostIds
        {
            get { return visitedHostIds; }
        }

        public ConnectionID[] ConnectionIds
        {
            get { return connectionIds; }
        }
        public Connection[] Connections
        {
            get
            {
                // A new array is built on each access, so AreConnectionsValid repeats every lookup
                // each time it is read.
                var connections = NetManager.Instance.Connections;
                return ConnectionIds.Select(connections.GetConnection).ToArray();
            }
        }

        public Terminal Source
        {
            get { return ConnectionIds[0].From; }
        }

        public Terminal Destination
        {
            get { return ConnectionIds[ConnectionIds.Length - 1].To; }
        }

        public bool AreConnectionsValid
        {
            // Only the Invalid status fails the check; every other status counts as valid.
            get { return Connections.All(connection => connection.NetStatus != NetworkStatus.Invalid); }
        }

        public bool AreNodesKnown
        {
            get
            {
                var nodes = RouteStreamer.Instance.Nodes;
                // Source and destination hosts are checked as well as the middle ones; one missing
                // node makes the result false.
                return VisitedHostIds.Select(nodes.Get).All(node => node != null);
            }
        }

        public DynamicStreamingNode DynamicThroughNode
        {
            get { return dynamicThroughNode; }
        }

        public override string ToString()
        {
            return ConnectionIds.Select(connectionId => connectionId.ToDecoratedString(DecoratedStringFlags.Short)).AsString(false, false, ", ");
        }

        #region Fields

        private readonly HostID[] visitedHostIds;
        private readonly ConnectionID[] connectionIds;
        private readonly DynamicStreamingNode dynamicThroughNode;

        #endregion
    }
}
