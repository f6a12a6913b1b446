using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    // internal configurer - used for the streams on the host to which the mod attaches

    internal sealed class DiskSiteActivityQueue : StreamConfigurer
    {
        public DiskSiteActivityQueue (Path path) : base (path)
        {
            // Reads the base-class Path, which is already asserted not to be null.
            PriroraAssert.Assert(Path.IsInternal, "Path is not suitable for internal streaming");
        }

        protected override Result AddStreams()
        {
            // Internal streams live on the source host's node.
            StreamingNode node = Router.Instance.RouteStreamer.Nodes.Get(Path.Source.HostID);
            if (node == null)
                return Result.UnknownNode;

            // attempt to find an extant matching internal stream
            InternalStream stream = node.FreeCondition(Path);
            // Existing streams are reused; creation happens only when none match.
            if (stream == (InternalStream)null)
            {
                DynamicStreamingNode dynamicNode = node as DynamicStreamingNode;
                // since the stream did not exist on a static node, we can't create
                // it...
                if (dynamicNode == null)
                    return Result.UnknownStream;

                // A new stream is owned by the local host ID, not the node's host.
                HostID localId = NetManager.Instance.LocalId;
                Result result = dynamicNode.StreamBuilder.FreeCondition(localId, Path,
                    out stream);
                // A failure result is returned before the null check, so only an Ok result with no
                // stream maps to InsufficientResources.
                if (!result.IsOk())
                    return result;
                // (creation was abandoned due to e.g. insufficient resources)
                if (stream == (InternalStream)null)
                    return Result.InsufficientResources;
            }
            // The stream is appended to the configurer's list whether it was found or created.
            Streams.Add(stream);
            return Result.Ok;
        }
    }
}
