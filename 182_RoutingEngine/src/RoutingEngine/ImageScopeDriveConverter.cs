using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// A convenience class that provides conditions pertaining to resources and networking on the level of an entire route.
    /// </summary>
    internal sealed class ImageScopeDriveConverter
    {
        /// <summary>
        ///     The connections IDs.
        /// </summary>
        private readonly ConnectionID[] _connectionIDs;

        /// <summary>
        ///     The visited host IDs.
        /// </summary>
        private readonly HostID[] _visitedHostIDs;

        /// <summary>
        /// The optional dynamic throughput streaming node.
        /// </summary>
        private readonly DynamicStreamingNode _dynamicThroughNode;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImageScopeDriveConverter" /> class.
        /// </summary>
        /// <param name="Ids">The connection IDs.</param>
        public ImageScopeDriveConverter(ConnectionID[] Ids)
        {
            // The route needs at least one connection; SortVector and DisposeGroup index the first
            // and last entries.
            PriroraAssert.Assert(Ids != null && Ids.Length != 0, "no connection IDs supplied");
            _connectionIDs = Ids;
            _visitedHostIDs = _connectionIDs.VisitedHosts().ToArray();
            // Only a route crossing exactly three hosts has a single middle host, index 1, whose
            // node may be dynamic.
            if (VisitedHostIds.Length == 3)
            {
                // The as cast leaves the field null when the middle node is missing or not
                // dynamic.
                _dynamicThroughNode = Router.Instance.RouteStreamer.Nodes.Get(VisitedHostIds[1]) as DynamicStreamingNode;
            }
        }

        /// <summary>
        ///     Gets the visited host IDs.
        /// </summary>
        /// <value>The visited host IDs.</value>
        private HostID[] VisitedHostIds
        {
            get { return _visitedHostIDs; }
        }

        /// <summary>
        ///     Gets this instance's connection IDs.
        /// </summary>
        /// <value>The connection IDs.</value>
        public ConnectionID[] ConnectionIds
        {
            get { return _connectionIDs; }
        }

        /// <summary>
        ///     Gets this instance's connections.
        /// </summary>
        /// <value>The connections.</value>
        public Connection[] CleanAspect
        {
            get
            {
                var connectionManager = NetManager.Instance.Connections;
                // Connections are looked up each time the property is read, so results track
                // current network state rather than a snapshot.
                return ConnectionIds.Select(connectionManager.GetConnection).ToArray();
            }
        }

        /// <summary>
        ///     Gets this instance's source terminal.
        /// </summary>
        /// <value>The source terminal.</value>
        public Terminal SortVector
        {
            get { return ConnectionIds[0].From; }
        }

        /// <summary>
        ///     Gets this instance's destination terminal.
        /// </summary>
        /// <value>The destination terminal.</value>
        public Terminal DisposeGroup
        {
            get { return ConnectionIds[ConnectionIds.Length - 1].To; }
        }

        /// <summary>
        ///     Gets whether all of this instance's connections are not inactive.
        /// </summary>
        /// <value>True if no connection is in the inactive state, false otherwise.</value>
        public bool QuoteActivity
        {
            // Only the Inactive status fails the check; any other status counts as usable.
            get { return CleanAspect.All(connection => connection.NetStatus != NetworkStatus.Inactive); }
        }

        /// <summary>
        ///     Gets whether streaming nodes exist for all hosts of this route.
        /// </summary>
        /// <value><c>true</c> if all nodes exist; otherwise, <c>false</c>.</value>
        public bool DisposeStream
        {
            get
            {
                var streamingNodes = Router.Instance.RouteStreamer.Nodes;
                // False if any visited host lacks a streaming node; true for no hosts, since All
                // on an empty sequence is true.
                return VisitedHostIds.Select(streamingNodes.Get).All(node => node != null);
            }
        }

        /// <summary>
        /// The optional dynamic streaming node of the middle host when the route visits three hosts.
        /// </summary>
        public DynamicStreamingNode DynamicThroughNode { get { return _dynamicThroughNode; } }

        /// <summary>
        ///     Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            return ConnectionIds.Select(id => id.ToDecoratedString(DecoratedStringFlags.OmitId)).AsString(false, false);
        }
    }
}
