using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal sealed class OriginSegmentBuilder : PathSegmentBuilder
    {
        public OriginSegmentBuilder(Path path)
            : base(path)
        {
        }


        /// <summary>
        ///     Builds the origin stream for the current <see cref="PathSegmentBuilder.Path" /> based on the specified
        ///     origin connection.
        /// </summary>
        /// <param name="originConnection">The connection that is (part of) the origin of the multimedia path.</param>
        /// <param name="nextConnection">
        ///     If the multimedia route is through the local node, this is the connection over which the outgoing
        ///     multimedia data is to be sent; otherwise this should be null.
        /// </param>
        /// <param name="originStream">
        ///     Receives a valid <see cref="OriginStream" /> if this invocation was successful; if the function does not
        ///     succeed, null gets assigned.
        /// </param>
        /// <returns>
        ///     One of the <see cref="Result" /> values describing the outcome of the function.
        /// </returns>
        public Result BuildOriginStream(Connection originConnection, Connection nextConnection, out OriginStream originStream)
        {
            // Streams are tried in order: a copy offered by the source node, then a stream fed
            // into a registered tree node at the target, then a freshly allocated one.
            PriroraAssert.Assert(originConnection != null, "originConnection is null");

            // Cleared first so every early return leaves the out value null.
            originStream = null;

            StreamingNode sourceNode = Router.Instance.RouteStreamer.Nodes.Get(originConnection.FromTerminal.HostID);
            if (sourceNode == null)
            {
                return Result.UnknownNode;
            }

            originStream = sourceNode.CopyBuilder(Path, originConnection);
            if (originStream != null)
            {
                return Result.Ok;
            }

            // Only a dynamic source node can build or allocate a stream on the fly; a static one
            // stops here.
            var dynamicSourceNode = sourceNode as DynamicStreamingNode;
            if (dynamicSourceNode == null)
            {
                return Result.NoStream;
            }

            StreamingNode targetNode = Router.Instance.RouteStreamer.Nodes.Get(originConnection.ToTerminal.HostID);
            if (targetNode == null)
            {
                return Result.UnknownNode;
            }

            // Virtual connections never register a tree node and go straight to allocation.
            if (!originConnection.IsVirtual)
            {
                IStreamsIn inputStream = targetNode.RegisterTreeNode(Path, originConnection, nextConnection);
                if (inputStream != null)
                {
                    // The origin stream takes the slot of the input stream it feeds, so both ends
                    // agree on the slot.
                    var slot = inputStream.Rx.SlotNumber;
                    return dynamicSourceNode.StreamBuilder.BuildOriginStream(NetManager.Instance.LocalId, Path, originConnection, slot, inputStream, out originStream);
                }
            }

            // A static target cannot take an allocated stream, so no allocation is attempted.
            if (targetNode is StaticStreamingNode)
            {
                return Result.NoStream;
            }

            return dynamicSourceNode.StreamBuilder.AllocateOriginStream(NetManager.Instance.LocalId, Path, originConnection, out originStream);
        }
    }
}
