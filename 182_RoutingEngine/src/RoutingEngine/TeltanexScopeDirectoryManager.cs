/*
 * Builds the single stream for an internal path. It asks the streaming node of the path's source
 * host for an existing internal stream. If there is none and the node is dynamic, the node's
 * stream builder creates one for the local host. Any failure is returned before Streams is
 * touched, so on failure the list stays empty.
 */
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal sealed class TeltanexScopeDirectoryManager : NodeTableDirectoryManager
    {
        public TeltanexScopeDirectoryManager(Path path)
            : base(path)
        {
            // Asserts that the path is internal, on top of the base class's checks.
            PriroraAssert.Assert(path.IsInternal, "Path is not suitable for internal streaming");
        }

        protected override Result SortStore()
        {
            // The node is looked up by the source host's ID, so an unknown source host gives
            // UnknownNode.
            StreamingNode streamingNode = RouteStreamer.Instance.Nodes.Get(Path.Source.HostID);
            if (streamingNode == null)
            {
                return Result.UnknownNode;
            }

            InternalStream internalStream = streamingNode.SortStore(Path);

            // check to see if the stream was created, and deploy a new internal stream
            if (internalStream == null)
            {
                DynamicStreamingNode dynamicStreamingNode = streamingNode as DynamicStreamingNode;
                if (dynamicStreamingNode == null)
                {
                    // This is not a dynamic stream
                    return Result.UnknownStream;
                }

                Result deployResult = dynamicStreamingNode.StreamBuilder.SortStore(NetManager.Instance.LocalId, Path, out internalStream); // create the missing stream
                if (!deployResult.IsOk())
                {
                    return deployResult;
                }

                // A builder that reports success but produces no stream is treated as
                // InsufficientResources.
                if (internalStream == null)
                {
                    return Result.InsufficientResources;
                }
            }

            // Exactly one stream is added for an internal path.
            Streams.Add(internalStream);
            return Result.Ok;
        }
    }
}
