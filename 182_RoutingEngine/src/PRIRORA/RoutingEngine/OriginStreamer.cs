using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine;

internal sealed class OriginStreamer : PathStreamer
{
    public OriginStreamer(Path path) : base(path) { }

    /// <summary>
    /// Tries, in order, an existing stream on the origin node, a stream fed into an existing
    /// external stream, then a newly allocated slot; only dynamic nodes reach the last two.
    /// </summary>
    public Result GetOriginStream(Connection originConnection, Connection nextConnection, out OriginStream? originStream)
    {
        PriroraAssert.Assert(originConnection != null, "originConnection is null");

        originStream = null;
        var originNode = Router.Instance.RouteStreamer.Nodes.Get(originConnection.FromTerminal.HostID);
        if (originNode == null) return Result.UnknownNode;

        // use existing stream?
        originStream = originNode.FindOriginStream(Path, originConnection);
        // Reusing an existing stream keeps its slot and skips allocation entirely.
        if (originStream != null) return Result.Ok;

        // create new stream on an intermediate node
        var dynamicNode = originNode as DynamicStreamingNode;
        if (dynamicNode == null)
            // only dynamic nodes can create new streams
            return Result.NoStream;

        var destinationNode = Router.Instance.RouteStreamer.Nodes.Get(originConnection.ToTerminal.HostID);
        if (destinationNode == null) return Result.UnknownNode;

        // is the destination an external node?
        if (!originConnection.IsVirtual)
        {
            // find an external stream for proper slot number
            var externalStream = destinationNode.FindStreamIn(Path, originConnection, nextConnection);
            if (externalStream != null)
            {
                var slotNumber = externalStream.Rx.SlotNumber;
                return dynamicNode.StreamBuilder.BuildOriginStream(NetManager.Instance.LocalId, Path, originConnection, slotNumber, externalStream, out originStream);
            }
        }

        // something we can't stream to
        if (destinationNode is StaticStreamingNode) return Result.NoStream;

        // allocate new slot
        return dynamicNode.StreamBuilder.AllocateOriginStream(NetManager.Instance.LocalId, Path, originConnection, out originStream);
    }
}
