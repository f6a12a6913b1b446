/*
 * Holds an ordered, non-empty array of connection IDs that a route runs along, together with the
 * hosts it visits. Connection objects, open status and node availability are looked up again from
 * the network manager and the router's node collection on every property read, so results follow
 * the current network state. A streaming node is cached only once, at construction, and only for
 * chains that visit exactly three hosts.
 */
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    ///     Describes the chain of connections along which a route runs.
    /// </summary>
    internal sealed class ConnectionChain
    {
        private readonly HostID[] visitedHostIds;
        private readonly ConnectionID[] connectionIds;
        private readonly DynamicStreamingNode dynamicThroughNode;

        public ConnectionChain(ConnectionID[] connectionIds)
        {
            // Origin and Destination index the first and last IDs, so an empty array would break
            // them.
            PriroraAssert.Assert(connectionIds != null && connectionIds.Length != 0, "no connection IDs supplied");

            this.connectionIds = connectionIds;
            visitedHostIds = connectionIds.VisitedHosts()
                                          .ToArray();

            // With exactly three visited hosts, the host at index 1 sits between the two ends. The
            // "as" cast leaves the field null when that node is missing or is not dynamic.
            if (VisitedHostIds.Length == 3)
            {
                // Set the dynamic through node if there is a connection set of 3 hosts.
                dynamicThroughNode = Router.Instance.RouteStreamer.Nodes.Get(VisitedHostIds[1]) as DynamicStreamingNode;
            }
        }

        private HostID[] VisitedHostIds
        {
            get
            {
                return visitedHostIds;
            }
        }

        public ConnectionID[] ConnectionIds
        {
            get
            {
                return connectionIds;
            }
        }

        public Connection[] Connections
        {
            get
            {
                ConnectionsManager am = NetManager.Instance.Connections;
                // A new array is built on each access, so callers that read it twice may see
                // different connection objects.
                return ConnectionIds.Select(am.GetConnection)
                                    .ToArray();
            }
        }

        public Terminal Origin
        {
            get
            {
                return ConnectionIds[0].From;
            }
        }

        public Terminal Destination
        {
            get
            {
                return ConnectionIds[ConnectionIds.Length - 1]
                   .To;
            }
        }

        public bool IsOpen
        {
            get
            {
                // An empty or fully non-closed chain counts as open, and a single closed
                // connection makes the whole chain closed.
                return Connections.All(connection => connection.NetStatus != NetworkStatus.Closed);
            }
        }

        public bool AllNodesKnown
        {
            get
            {
                var nodes = Router.Instance.RouteStreamer.Nodes;
                // This is false as soon as any visited host has no streaming node registered with
                // the router.
                return VisitedHostIds.Select(nodes.Get)
                                     .All(node => node != null);
            }
        }

        public DynamicStreamingNode DynamicThroughNode
        {
            get
            {
                return dynamicThroughNode;
            }
        }

        public override string ToString()
        {
            return ConnectionIds.Select(connectionId => connectionId.ToDecoratedString())
                                .AsString();
        }
    }
}
