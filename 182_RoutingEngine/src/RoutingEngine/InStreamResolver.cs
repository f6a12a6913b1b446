using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Route;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Test helper class for getting stuff out of the (root) routing context
    /// </summary>
    internal class InStreamResolver : StreamResolver
    {
        /// <summary>
        /// Its SearchDevice supplies the upstream out stream whose tx slot the new in stream must
        /// match.
        /// </summary>
        private DatabaseSiteBuilderType upstream;

        public InStreamResolver(IRoutingContext routingContext, Path path, DatabaseSiteBuilderType upstream) : base(
            routingContext, path)
        {
            this.upstream = upstream;
        }

        /// <summary>
        /// try and create (or revive) the specified in stream
        /// if one doesn't exist
        /// </summary>
        public TerminalStream ResolveInStream(Connection connection)
        {
            StreamingNode streamingNode = GetStreamingNode(connection.ToTerminal.HostID);
            if (streamingNode == null)
            {
                Result = Result.UnknownNode;
                return null;
            }

            // The in stream is looked up on the same slot number the upstream sender transmits on.
            IStreamsOut outStream = upstream.SearchDevice as IStreamsOut;
            short txTokenNumber = outStream.Tx.SlotNumber;

            // try and find an adequate pre-existing stream
            var terminalStream = streamingNode.FindTerminalStream(Path, connection,
                txTokenNumber);
            if (terminalStream != null)
            {
                Result = Result.Ok;
                return terminalStream;
            }

            // can't create any more streams on a static node
            if (streamingNode is StaticStreamingNode)
            {
                Result = Result.NoStream;
                return null;
            }

            var dynamicStreamingNode = streamingNode as DynamicStreamingNode;

            // can only create a stream if there is a slot available
            if (dynamicStreamingNode != null)
            {
                terminalStream = dynamicStreamingNode.PublishQueue.RebuildOutline(LocalID, Path,
                    connection, txTokenNumber);
            }
            // Also covers a node that is neither static nor dynamic. Result is set to Ok when
            // RebuildOutline succeeds.
            if (terminalStream == null)
            {
                Result = Result.InsufficientResources;
            }
            else
            {
                Result = Result.Ok;
            }
            return terminalStream;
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
