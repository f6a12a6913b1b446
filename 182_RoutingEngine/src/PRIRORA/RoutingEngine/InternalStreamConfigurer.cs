using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine;

/// <summary>(Re)creates internal streams (custom events, session state, link state).</summary>
internal sealed class InternalStreamConfigurer : StreamConfigurer
{
    public InternalStreamConfigurer(Path path) : base(path)
    {
        PriroraAssert.Assert(Path.IsInternal, "Path is not suitable for internal streaming");
    }

    /// <summary>
    /// Reuses the node's existing internal stream and builds one only on a dynamic node.
    /// </summary>
    protected override Result AddStreams()
    {
        // retrieve node
        var node = Router.Instance.RouteStreamer.Nodes.Get(Path.Source.HostID);
        if (node == null) return Result.UnknownNode;

        // retrieve internal stream
        var internalStream = node.FindInternalStream(Path);
        if (internalStream == null)
        {
            // only dynamic streaming nodes allow internal streaming
            var dynamicNode = node as DynamicStreamingNode;
            // A static node without an existing internal stream cannot get one.
            if (dynamicNode == null) return Result.UnknownStream;

            var localId = NetManager.Instance.LocalId;
            var result  = dynamicNode.StreamBuilder.BuildInternalStream(localId, Path, out internalStream);
            if (!result.IsOk()) return result;

            // dynamic nodes must be able to create an internal stream
            if (internalStream == null) return Result.InsufficientResources;
        }

        // Exactly one stream is added per call, existing or newly built.
        Streams.Add(internalStream);
        return Result.Ok;
    }
}
