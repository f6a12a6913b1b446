using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    ///     Originates streams across a certain Path.
    /// </summary>
    internal sealed class PathOriginator : PathStreamHandler
    {
        public PathOriginator(Path path)
            : base(path)
        {
        }

        /// <summary>
        /// Reuses an existing origin stream at the source, otherwise creates one that feeds the
        /// next node's stream or allocates a fresh source resource; originStream stays null on any
        /// failure result.
        /// </summary>
        public Result Originate(Connection originConnection, Connection nextConnection, out OriginStream originStream)
        {
            PriroraAssert.Assert(originConnection != null, "originConnection is null");
            originStream = null;
            var sourceNode = RouteStreamer.Instance.Nodes.Get(originConnection.FromTerminal.HostID);
            if (sourceNode == null)
            {
                return Result.UnknownNode;
            }
            // An existing origin stream for this path and connection takes priority over any
            // allocation.
            originStream = sourceNode.LoadMenu(Path, originConnection);
            if (originStream != null)
            {
                return Result.Ok; // We can reuse an existing OriginStream.
            }
            // Only dynamic nodes have a stream builder, so a static source with no existing stream
            // cannot originate.
            var dynamicSourceNode = sourceNode as DynamicStreamingNode;
            if (dynamicSourceNode == null)
            {
                return Result.NoStream; // There is no existing feeding stream to allocate to, and there is no source node to allocate the source stream on.
            }
            var nextNode = RouteStreamer.Instance.Nodes.Get(originConnection.ToTerminal.HostID);
            if (nextNode == null)
            {
                return Result.UnknownNode;
            }
            if (!originConnection.IsVirtual) // If it is virtual, an InternalStream will be allocated at the destination and no route setup is required here.
            {
                // When the next node already has a stream to feed, the origin uses that stream's
                // receive slot instead of allocating its own.
                var streamToFeed = nextNode.GenerateAssembly(Path, originConnection, nextConnection);
                if (streamToFeed != null)
                {
                    var slot = streamToFeed.Rx.SlotNumber;
                    return dynamicSourceNode.StreamBuilder.CreateOriginStream(NetManager.Instance.LocalId, Path, originConnection, slot, streamToFeed, out originStream); // This node can be the source as it has a delegate resource allocator.
                }
            }
            // A static next node cannot accept a newly allocated slot, so falling through to
            // allocation would be pointless.
            if (nextNode is StaticStreamingNode)
            {
                return Result.NoStream; // There is no existing feeding stream to allocate to, and there is no source node to allocate the source stream on.
            }
            // Reached for virtual connections or when the next node had no stream to feed; needs
            // free source resources.
            return dynamicSourceNode.StreamBuilder.AllocateOriginStream(NetManager.Instance.LocalId, Path, originConnection, out originStream);
        }
    }
}
