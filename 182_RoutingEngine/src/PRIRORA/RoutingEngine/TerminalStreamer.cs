/*
 * Finds or builds the terminal stream at the receiving end of rxConnection for the path. The slot
 * comes from the TX side of the last recorded feeding stream, so the list must end with an
 * IStreamsOut stream. An existing terminal stream on the receiving node with that slot is reused.
 * Otherwise only a dynamic node builds a new one, and every other node returns NoStream.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine;

internal class TerminalStreamer : PathStreamer
{
    /// <summary>
    /// Only the last entry is read; the list reference is kept as passed.
    /// </summary>
    private readonly List<Stream> feedingStreams;

    public TerminalStreamer(Path path, List<Stream> feedingStreams) : base(path)
    {
        this.feedingStreams = feedingStreams;
    }

    public Result GetTerminalStream(Connection rxConnection, out TerminalStream? terminalStream)
    {
        PriroraAssert.Assert(rxConnection != null, "rxConnection is null");

        terminalStream = null;
        var node = Router.Instance.RouteStreamer.Nodes.Get(rxConnection.ToTerminal.HostID);
        if (node == null) return Result.UnknownNode;

        // find TX slot number
        if (feedingStreams.LastOrNull() is not IStreamsOut feedingStream)
        {
            PriroraAssert.Fail("feedingStream is null");
            return Result.NoStream;
        }

        var slotNumber = feedingStream.Tx.SlotNumber;
        terminalStream = node.FindTerminalStream(Path, rxConnection, slotNumber);
        if (terminalStream != null) return Result.Ok;

        // create new external stream on the way
        if (node is StaticStreamingNode) return Result.NoStream;

        // hop node
        if (node is DynamicStreamingNode dynamicNode) return dynamicNode.StreamBuilder.BuildTerminalStream(NetManager.Instance.LocalId, Path, rxConnection, slotNumber, out terminalStream);

        return Result.NoStream;
    }
}
