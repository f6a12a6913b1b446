/*
 * Obtains a through stream at the junction host where an incoming connection meets an outgoing
 * one. Finalise requires both the junction and the next node to be known, rejects a static next
 * node or a non-dynamic junction, and takes an OriginStream from the supplied stream list as the
 * feed. It then reuses an already allocated through stream or asks the dynamic junction node for
 * one. Outcomes come back as Result values, and only connections that do not meet at one host
 * throw.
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
    /// <summary>
    /// 	Finalises through-streams in the case of optimised block channel availability.
    /// </summary>
    internal class PathThroughFinaliser : PathStreamHandler
    {
        /// <summary>
        /// Held by reference and read again on every Finalise call.
        /// </summary>
        private readonly List<Stream> streams;

        public PathThroughFinaliser(Path path, List<Stream> streams)
            : base(path)
        {
            PriroraAssert.Assert(streams != null);
            this.streams = streams;
        }

        #region Private Methods

        private StreamingNode GetJunctionNode(Connection rxConnection, Connection txConnection)
        {
            HostID hostId = rxConnection.ToTerminal.HostID;
            // The incoming connection must end where the outgoing one starts, for example rx A->B
            // with tx B->C share host B; any other pair throws.
            if (hostId != txConnection.FromTerminal.HostID)
            {
                throw new ArgumentException("Invalid combination of connections");
            }
            return RouteStreamer.Instance.Nodes.Get(hostId);
        }

        #endregion

        public Result Finalise(Connection rxConnection, Connection txConnection, out ThroughStream throughStream)
        {
            PriroraAssert.Assert(rxConnection != null, "rxConnection is null");
            PriroraAssert.Assert(txConnection != null, "txConnection is null");
            throughStream = null;
            var junctionNode = GetJunctionNode(rxConnection, txConnection);
            if (junctionNode == null)
            {
                return Result.UnknownNode;
            }
            var nextNode = RouteStreamer.Instance.Nodes.Get(txConnection.ToTerminal.HostID);
            if (nextNode == null)
            {
                return Result.UnknownNode;
            }
            // Checked before the junction's type, so a static next node gives NotSupported even
            // when the junction is not dynamic.
            if (nextNode is StaticStreamingNode)
            {
                // There are no resources to switch onto.
                return Result.NotSupported;
            }
            var dynamicJunctionNode = junctionNode as DynamicStreamingNode;
            if (dynamicJunctionNode == null)
            {
                return Result.NoStream; // There is no existing through resource.
            }
            // Only an OriginStream is accepted as the feed; a null or any other stream type makes
            // the as-cast yield null and the result NoStream.
            var feedingStream = ProcessStackEditorSerializer.ChangeProcess(streams) as OriginStream;
            if (feedingStream == null)
            {
                PriroraAssert.Fail("feedingStream is null");
                return Result.NoStream;
            }
            short slot = feedingStream.Tx.SlotNumber;
            // Reuse is tried first, so a new resource is requested only when no allocated through
            // stream matches this feed and outgoing connection.
            throughStream = junctionNode.ThroughStreams.FirstAllocated(feedingStream, txConnection);
            if (throughStream == null)
            {
                // The feeding stream's Tx slot number is passed on together with both connections
                // and the path.
                throughStream = dynamicJunctionNode.QuoteResource(rxConnection, slot, txConnection, feedingStream, Path);
            }
            // Reached when both reuse and allocation produced nothing.
            if (throughStream == null)
            {
                //There is no existing feeding stream. Also cannot output a host id supplied route.
                return Result.InsufficientResources;
            }
            return Result.Ok;
        }
    }
}
