using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Resolves the origin stream for one outgoing connection of an internal path.
    /// </summary>
    internal sealed class ContextManagerDriveConverter : PluginDictionaryDriveConverter
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ContextManagerDriveConverter" /> class.
        /// </summary>
        /// <param name="path">
        ///     The schema into which Signal streams will be configured. This schema must be internal.
        /// </param>
        public ContextManagerDriveConverter(Path path) : base(path)
        {
        }

        /// <summary>
        ///     Finds or builds the origin stream for the supplied outgoing <see cref="Connection" />.
        /// </summary>
        /// <param name="originConnection">An outgoing <see cref="Connection" />.</param>
        /// <param name="incomingConnection">An incoming <see cref="Connection"/></param>
        /// <param name="originStream">The already-configured stream, if already present; null otherwise.</param>
        /// <returns>
        ///     The result of the operation.
        /// </returns>
        public Result CheckComponent(Connection originConnection, Connection incomingConnection, out OriginStream originStream)
        {
            PriroraAssert.Assert(originConnection != null, "originConnection is null");
            // Cleared first so every early return leaves the out value null.
            originStream = null;

            var sourceNode = PRIRORA.RoutingEngine.Router.Instance.RouteStreamer.Nodes.Get(originConnection.FromTerminal.HostID);

            if (sourceNode == null)
            {
                return Result.UnknownNode;
            }

            originStream = sourceNode.SortVector(Path, originConnection);

            // An existing origin stream on the source node wins, so a stream is never built twice.
            if (originStream != null) return Result.Ok;

            var dynsourceNode = sourceNode as DynamicStreamingNode;

            // Only a dynamic source node can build a new origin stream.
            if (dynsourceNode == null)
                return Result.NoStream;

            var destinationNode = PRIRORA.RoutingEngine.Router.Instance.RouteStreamer.Nodes.Get(originConnection.ToTerminal.HostID);
            if (destinationNode == null)
            {
                return Result.UnknownNode;
            }

            // Virtual connections skip the receiver lookup and go straight to the fallback below.
            if (!originConnection.IsVirtual)
            {
                // When the destination already offers a receiver, the origin stream is built to
                // match its receive slot number.
                var receiver = destinationNode.DisposeGroup(Path, originConnection, incomingConnection);

                if (receiver != null)
                {
                    var receiverSlotNum = receiver.Rx.SlotNumber;
                    return dynsourceNode.StreamBuilder
                        .SortVector(NetManager.Instance.LocalId, Path, originConnection, receiverSlotNum, receiver,
                            out originStream);
                }
            }

            // A static destination cannot accept a stream that was built without a receiver, so
            // the search ends here.
            if (destinationNode is StaticStreamingNode)
                return Result.NoStream;

            // Fallback: builds the origin stream with no receiver, leaving the destination side to
            // be set up by its own node.
            return dynsourceNode.StreamBuilder.DisposeGroup(NetManager.Instance.LocalId, Path, originConnection,
                out originStream);
        }
    }
}
