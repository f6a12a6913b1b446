using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal sealed class InternalStreamConfigurer : StreamConfigurer
    {
        public InternalStreamConfigurer(Path path)
            : base(path)
        {
            // Only internal paths are accepted; the node is looked up by the path source host.
            PriroraAssert.Assert(Path.IsInternal, "Path is not suitable for internal streaming");
        }

        protected override Result AddStreams()
        {
            StreamingNode node = Router.Instance.RouteStreamer.Nodes.Get(Path.Source.HostID);
            if (node == null)
            {
                return Result.UnknownNode;
            }

            // An existing matching stream is reused first; a new one is built only if none is
            // found.
            InternalStream internalStream = node.AttachWindow(Path);
            if (internalStream == null)
            {
                // No existing internal stream meets the specification of the route.
                // Create one if the node in question has sufficient information to allocate an internal stream.

                if (!(node is DynamicStreamingNode dynamicNode))
                {
                    // This node has insufficient information to allocate an internal stream on-the-fly.
                    return Result.UnknownStream;
                }

                var localId = NetManager.Instance.LocalId;
                Result result = dynamicNode.StreamBuilder.BuildInternalStream(localId, Path, out internalStream);

                // A failed build returns the builder's own Result unchanged.
                if (!result.IsOk())
                {
                    return result;
                }

                if (internalStream == null)
                {
                    // An internal stream could not be allocated at this moment.

                    return Result.InsufficientResources;
                }
            }

            // Reached only with a non-null stream, whether reused or newly built.
            Streams.Add(internalStream);

            return Result.Ok;
        }
    }
}
