/*
 * Obtains or creates the through stream on an intermediate host that relays an incoming connection
 * onto an outgoing one. JoinCommand finds the host shared by both connections and rejects a static
 * destination node. It requires a dynamic intermediate node and takes the last stream in the list,
 * which must be an OriginStream, as the feeder. It then reuses an allocated through stream or asks
 * the dynamic node to create one on the feeder's slot.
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
    // implements content management for external streaming
    // primarily used for streams on the intermediate point entry point

    internal class TextFileSiteActivityQueue : XmlFileAttributeActivityQueue
    {
        /// <summary>
        /// The list is kept by reference, so JoinCommand uses whatever is last in it at call time,
        /// not at construction.
        /// </summary>
        readonly List<Stream> streams;

        public TextFileSiteActivityQueue (Path path, List<Stream> streams) : base (path)
        {
            PriroraAssert.Assert(streams != null);
            this.streams = streams;
        }

        StreamingNode ResolveIntermediateNode (Connection rxConnection, Connection txConnection)
        {
            HostID hostId = rxConnection.ToTerminal.HostID;
            // Both connections must meet on one host. For example, rx ending on host B and tx
            // starting on host C throws ArgumentException instead of returning a Result.
            if (hostId != txConnection.FromTerminal.HostID)
                throw new ArgumentException("Invalid combination of connections");
            return Router.Instance.RouteStreamer.Nodes.Get(hostId);
        }

        public Result JoinCommand(Connection rxConnection, Connection txConnection,
            out ThroughStream throughStream)
        {
            PriroraAssert.Assert(rxConnection != null, "rxConnection is null");
            PriroraAssert.Assert(txConnection != null, "txConnection is null");
            throughStream = null;
            // attempt to resolve the intermediate point node (from the txConnection)
            StreamingNode intermediateNode = ResolveIntermediateNode(rxConnection, txConnection);
            if (intermediateNode == null)
                return Result.UnknownNode;

            StreamingNode destinationNode = Router.Instance.RouteStreamer.Nodes.Get(txConnection.ToTerminal.HostID);
            if (destinationNode == null)
                return Result.UnknownNode;

            // A static destination is rejected before the intermediate node's kind is checked, so
            // it gives NotSupported even when the intermediate node is dynamic.
            if (destinationNode is StaticStreamingNode)
                return Result.NotSupported;

            // attempt to resolve the dynamic node
            DynamicStreamingNode dynamicNode = intermediateNode as DynamicStreamingNode;
            if (dynamicNode == null)
                return Result.NoStream;

            // An empty list makes PublishDeployment return null, and a last stream that is not an
            // OriginStream makes the cast null. Both reach the failed assertion and NoStream.
            OriginStream feedingStream = streams.PublishDeployment() as OriginStream;
            if (feedingStream == (OriginStream)null)
            {
                PriroraAssert.Fail("feedingStream is null");
                return Result.NoStream;
            }
            // The slot comes from the feeder's transmit side and is used only if a new through
            // stream must be created.
            short slot = feedingStream.Tx.SlotNumber;
            // attempt to obtain the target stream
            throughStream = intermediateNode.ThroughStreams.FirstAllocated(feedingStream, txConnection);
            // if there isn't one...
            if (throughStream == (ThroughStream)null)
                throughStream = dynamicNode.ClearView(rxConnection, slot, txConnection,
                    feedingStream,
                    Path);
            // Neither lookup nor creation produced a stream, which is reported as
            // InsufficientResources with a null out value.
            if (throughStream == (ThroughStream)null)
                return Result.InsufficientResources;

            return Result.Ok;
        }
    }
}
