using System;
using System.Collections.Generic;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine;

/// <summary>Path to a destination streams (both external and internal) through hops.</summary>
internal class ThroughStreamer : PathStreamer
{
    /// <summary>Recorded feeding streams from origin to destination.</summary>
    private readonly List<Stream> feedingStreams;

    /// <summary>Constructs new path.</summary>
    /// <param name="path">Information about path.</param>
    /// <param name="feedingStreams">Recorded feeding streams from origin to destination.</param>
    public ThroughStreamer(Path path, List<Stream> feedingStreams) : base(path)
    {
        PriroraAssert.Assert(feedingStreams != null);

        this.feedingStreams = feedingStreams;
    }

    /// <summary>Finds relevant <see cref="StreamingNode"/> for packet retransmission.</summary>
    /// <param name="rxConnection"><see cref="Connection"/> which the packet came from.</param>
    /// <param name="txConnection"><see cref="Connection"/> which the packet was destined to.</param>
    /// <returns><see cref="StreamingNode"/> to stream through.</returns>
    private StreamingNode? GetHopNode(Connection rxConnection, Connection txConnection)
    {
        var hostId = rxConnection.ToTerminal.HostID;
        // The two connections must meet on one host: the rx connection ends where the tx
        // connection starts.
        if (hostId != txConnection.FromTerminal.HostID)
            throw new ArgumentException("Invalid combination of connections");

        return Router.Instance.RouteStreamer.Nodes.Get(hostId);
    }

    /// <summary>Streams throughput stream through passed nodes.</summary>
    /// <param name="rxConnection"><see cref="Connection"/> the packet came from.</param>
    /// <param name="txConnection"><see cref="Connection"/> the packet is destined to.</param>
    /// <param name="throughStream">Created stream.</param>
    /// <returns>Operation result.</returns>
    public Result GetThroughStream(Connection rxConnection, Connection txConnection, out ThroughStream? throughStream)
    {
        PriroraAssert.Assert(rxConnection != null, "rxConnection is null");
        PriroraAssert.Assert(txConnection != null, "txConnection is null");

        throughStream = null;
        var hopNode = GetHopNode(rxConnection, txConnection);
        if (hopNode == null) return Result.UnknownNode;

        var destinationNode = Router.Instance.RouteStreamer.Nodes.Get(txConnection.ToTerminal.HostID);
        if (destinationNode == null) return Result.UnknownNode;

        // A static destination is reported as NotSupported, while a static hop gives NoStream, so
        // callers can tell the two apart.
        if (destinationNode is StaticStreamingNode)
        {
            // we have no way how to pass the stream through a static node
            return Result.NotSupported;
        }

        if (hopNode is not DynamicStreamingNode dynamicNode)
        {
            // we have no way how to pass the stream through a static node
            return Result.NoStream;
        }

        // get prepared external stream
        if (feedingStreams.LastOrNull() is not OriginStream feedingStream)
        {
            PriroraAssert.Fail("feedingStream is null");
            return Result.NoStream;
        }

        var slotNumber = feedingStream.Tx.SlotNumber;
        // An already allocated through stream for the same feed and connection is reused before
        // registering a new one.
        throughStream = hopNode.ThroughStreams.FirstAllocated(feedingStream, txConnection);
        if (throughStream == null)
            throughStream = dynamicNode.ReplacePage(rxConnection, slotNumber, txConnection, feedingStream, Path);

        // Null after registration is treated as running out of slots, not as an unknown node.
        return throughStream == null ? Result.InsufficientResources : Result.Ok;
    }
}
