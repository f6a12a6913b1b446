/*
 * Completes a path by producing the terminal stream on the node that receives the last connection.
 * The slot it uses is taken from the transmit side of the last stream already in the shared list,
 * so that stream must have been added first. An existing terminal stream on the node is reused
 * when there is one. Otherwise only a dynamic node builds one, through its stream builder.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal class TerminalSegmentBuilder : PathSegmentBuilder
    {
        /// <summary>
        /// The list is shared with the caller, and only its last element is read here. The list is
        /// not null-checked.
        /// </summary>
        private readonly List<Stream> streams;

        public TerminalSegmentBuilder(Path path, List<Stream> streams)
            : base(path)
        {
            this.streams = streams;
        }

        public Result BuildTerminalStream(Connection rxConnection, out TerminalStream terminalStream)
        {
            PriroraAssert.Assert(rxConnection != null, "rxConnection is null");

            terminalStream = null;

            StreamingNode node = Router.Instance.RouteStreamer.Nodes.Get(rxConnection.ToTerminal.HostID);
            if (node == null)
            {
                return Result.UnknownNode;
            }

            // The last stream must transmit. An empty list or a non-transmitting stream trips an
            // assertion and returns NoStream.
            var feedingStream = streams.LastStream() as IStreamsOut;
            if (feedingStream == null)
            {
                PriroraAssert.Fail("feedingStream is null");
                return Result.NoStream;
            }

            var slot = feedingStream.Tx.SlotNumber;

            // A matching existing stream on the node is preferred to building a new one.
            terminalStream = node.OpenCondition(Path, rxConnection, slot);
            if (terminalStream != null)
            {
                return Result.Ok;
            }

            // Static nodes cannot build streams on the fly.
            if (node is StaticStreamingNode)
            {
                return Result.NoStream;
            }

            var dynamicNode = node as DynamicStreamingNode;
            if (dynamicNode != null)
            {
                return dynamicNode.StreamBuilder.BuildTerminalStream(NetManager.Instance.LocalId, Path, rxConnection, slot, out terminalStream);
            }

            return Result.NoStream;
        }
    }
}
