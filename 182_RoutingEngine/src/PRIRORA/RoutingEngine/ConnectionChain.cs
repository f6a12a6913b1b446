using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine;

/// <summary>Set of <see cref="ConnectionID"/>'s from origin node (<see cref="PRIRORA.SolraLor.NetManager.LocalId"/>) to destination node.</summary>
internal sealed class ConnectionChain
{
    private readonly HostID[] _visitedHostIds;
    private readonly ConnectionID[] _connectionIds;
    private readonly DynamicStreamingNode? _dynamicThroughNode;

    /// <summary>Constructs new <see cref="ConnectionChain"/>.</summary>
    /// <param name="connectionIds">Source <see cref="ConnectionID"/>'s of the path.</param>
    public ConnectionChain(ConnectionID[] connectionIds)
    {
        // Origin and Destination index into this array, so an empty chain would fail there; at
        // least one connection is required.
        PriroraAssert.Assert(connectionIds is { Length: not 0 }, "no connection IDs supplied");

        _connectionIds = connectionIds;
        // Computed once here; later changes to the connections do not update the visited hosts.
        _visitedHostIds = _connectionIds.VisitedHosts().ToArray();

        // Exactly three visited hosts means origin, one hop and destination, so only a single
        // middle node can be a dynamic through node; any other count leaves it null.
        if (VisitedHostIds.Length == 3)
        {
            // find dynamic streaming node in the middle
            var node = Router.Instance.RouteStreamer.Nodes.Get(VisitedHostIds[1]);
            // A middle node that is not dynamic leaves the field null rather than failing
            // construction.
            _dynamicThroughNode = node as DynamicStreamingNode;
        }
    }

    /// <summary>Visited <see cref="HostID">hosts</see> on the way.</summary>
    private HostID[] VisitedHostIds => _visitedHostIds;

    /// <summary>Source <see cref="ConnectionID"/>'s of the path.</summary>
    public ConnectionID[] ConnectionIds => _connectionIds;

    /// <summary>Rebuilds path from <see cref="ConnectionIds"/>.</summary>
    public Connection[] Connections
    {
        get
        {
            // Resolved again on every read, so callers see the current connection objects and
            // their status rather than copies taken at construction.
            var connections = NetManager.Instance.Connections;
            return ConnectionIds.Select(connections.GetConnection).ToArray();
        }
    }

    /// <summary><see cref="Terminal"/> where the first <see cref="Connection"/> starts.</summary>
    public Terminal Origin => ConnectionIds[0].From;

    /// <summary><see cref="Terminal"/> where the last <see cref="Connection"/> ends.</summary>
    public Terminal Destination => ConnectionIds[ConnectionIds.Length - 1].To;

    /// <summary>Is this connection node consistent?</summary>
    public bool AreConnectionsOnline => Connections.All(connection => connection.NetStatus != NetworkStatus.Offline);

    /// <summary>Is this connection node consistent?</summary>
    public bool AreNodesKnown
    {
        get
        {
            // A node that has left the registry since construction makes this false even if
            // connections are still online.
            var nodes = Router.Instance.RouteStreamer.Nodes;
            // all nodes on the path exist
            return VisitedHostIds.Select(nodes.Get).All(node => node != null);
        }
    }

    /// <summary>Found <see cref="DynamicStreamingNode"/>. Null if there is none.</summary>
    public DynamicStreamingNode? DynamicThroughNode => _dynamicThroughNode;

    public override string ToString() => ConnectionIds.Select(id => id.ToDecoratedString(DecoratedStringFlags.Short)).AsString();
}
