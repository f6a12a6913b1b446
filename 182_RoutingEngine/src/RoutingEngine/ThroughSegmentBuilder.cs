/*
 * Builds the through stream on the host where one connection arrives and the next one leaves. The
 * host must be the same for both connections, and the stream is fed by the origin stream last
 * added to the shared list. An already allocated through stream for that feeder and transmitting
 * connection is reused. Otherwise a dynamic through node is asked to select one. Static target
 * nodes and non-dynamic through nodes are rejected before any stream is looked up.
 */
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal class ThroughSegmentBuilder : PathSegmentBuilder
    {
        private readonly List<Stream> streams;

        public ThroughSegmentBuilder(Path path, List<Stream> streams)
            : base(path)
        {
            PriroraAssert.Assert(streams != null);

            this.streams = streams;
        }

        /// <summary>
        /// The receiving connection's end host and the transmitting connection's start host must
        /// match. If they differ, an ArgumentException is thrown instead of a Result being
        /// returned.
        /// </summary>
        private StreamingNode GetThroughNode(Connection rxConnection, Connection txConnection)
        {
            HostID hostId = rxConnection.ToTerminal.HostID;

            if (hostId != txConnection.FromTerminal.HostID)
            {
                throw new ArgumentException("Invalid combination of connections");
            }

            return Router.Instance.RouteStreamer.Nodes.Get(hostId);
        }

        public Result BuildThroughStream(Connection rxConnection, Connection txConnection, out ThroughStream throughStream)
        {
            PriroraAssert.Assert(rxConnection != null, "rxConnection is null");
            PriroraAssert.Assert(txConnection != null, "txConnection is null");

            throughStream = null;

            StreamingNode throughNode = GetThroughNode(rxConnection, txConnection);
            if (throughNode == null)
            {
                return Result.UnknownNode;
            }

            StreamingNode targetNode = Router.Instance.RouteStreamer.Nodes.Get(txConnection.ToTerminal.HostID);
            if (targetNode == null)
            {
                return Result.UnknownNode;
            }

            // A static target node gives NotSupported. This check runs before the through node's
            // type is checked.
            if (targetNode is StaticStreamingNode)
            {
                return Result.NotSupported;
            }

            var dynamicThroughNode = throughNode as DynamicStreamingNode;
            if (dynamicThroughNode == null)
            {
                return Result.NoStream;
            }

            // Only an OriginStream is accepted as the last stream, so a through segment must
            // directly follow the origin segment in the list.
            var feedingStream = streams.LastStream() as OriginStream;
            if (feedingStream == null)
            {
                PriroraAssert.Fail("feedingStream is null");
                return Result.NoStream;
            }

            // The slot read from the origin stream's transmit side is passed to SelectAddin.
            var slot = feedingStream.Tx.SlotNumber;

            // Reusing an existing allocation avoids taking resources a second time for the same
            // feeder and outgoing connection.
            throughStream = throughNode.ThroughStreams.FirstAllocated(feedingStream, txConnection);
            if (throughStream == null)
            {
                throughStream = dynamicThroughNode.SelectAddin(rxConnection, slot, txConnection, feedingStream, Path);
            }

            // If neither reuse nor selection produced a stream, the result is
            // InsufficientResources and the out value stays null.
            if (throughStream == null)
            {
                return Result.InsufficientResources;
            }

            return Result.Ok;
        }
    }
}
