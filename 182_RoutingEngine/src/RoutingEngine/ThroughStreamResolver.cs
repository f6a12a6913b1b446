using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Route;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Test helper class for getting stuff out of the (root) routing context
    /// </summary>
    internal class ThroughStreamResolver : StreamResolver
    {
        private DatabaseSiteBuilderType upstream;

        public ThroughStreamResolver(IRoutingContext routingContext, Path path, DatabaseSiteBuilderType upstream) : base(
            routingContext, path)
        {
            this.upstream = upstream;
        }

        /// <summary>
        /// Throws ArgumentException unless the rx connection ends at the node where the tx
        /// connection starts.
        /// </summary>
        StreamingNode GetThroughNode(Connection rxConnection, Connection txConnection)
        {
            // both connections must be to the same node, and to the current node
            HostID id = rxConnection.ToTerminal.HostID;
            if (id != txConnection.FromTerminal.HostID)
            {
                throw new ArgumentException("Invalid combination of connections");
            }
            return GetStreamingNode(id);
        }

        /// <summary>
        /// try and create (or revive) the specified through stream
        /// if one doesn't exist
        /// </summary>
        public ThroughStream ResolveThroughStream(Connection rxConnection, Connection txConnection)
        {
            // resolve the streaming node
            // outbound path doesn't matter, only the next hop
            StreamingNode rxStreamingNode = GetThroughNode(rxConnection, txConnection);
            if (rxStreamingNode == null)
            {
                Result = Result.UnknownNode;
                return null;
            }

            // Node at the far end of the tx connection; it must exist and must not be static for a
            // through stream to feed it.
            StreamingNode txStreamingNode = GetStreamingNode(txConnection.ToTerminal.HostID);
            if (txStreamingNode == null)
            {
                Result = Result.UnknownNode;
                return null;
            }


            // can't create any more streams on a static node
            var staticStreamingNode = txStreamingNode as StaticStreamingNode;
            if (staticStreamingNode != null)
            {
                Result = Result.NotSupported;
                return null;
            }

            // The through node itself must be dynamic to hold a new through stream.
            var dynamicStreamingNode = rxStreamingNode as DynamicStreamingNode;
            // can only create a stream if there is a slot available
            if (dynamicStreamingNode == null)
            {
                Result = Result.NoStream;
                return null;
            }

            // Both the lookup and the allocation use the upstream out stream's tx slot as the rx
            // slot.
            IStreamsOut outStream = upstream.SearchDevice as IStreamsOut;
            short txTokenNumber = outStream.Tx.SlotNumber;
            // try and find an adequate pre-existing stream
            var throughStream = rxStreamingNode.FindThroughStream(outStream, txConnection);
            if (throughStream == null)
            {
                throughStream = dynamicStreamingNode.AllocateThroughStream(rxConnection, txTokenNumber, txConnection);
            }

            if (throughStream == null)
            {
                Result = Result.InsufficientResources;
            }
            else
            {
                Result = Result.Ok;
            }
            return throughStream;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    upstream = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
