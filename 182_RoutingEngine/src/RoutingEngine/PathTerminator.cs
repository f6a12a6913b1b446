using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    ///     Enables finalising streams across a certain Path at the destination.
    /// </summary>
    internal class PathTerminator : PathStreamHandler
    {
        private readonly List<Stream> streams;

        public PathTerminator(Path path, List<Stream> streams)
            : base(path)
        {
            this.streams = streams;
        }

        /// <summary>
        ///     Creates a <see cref="TerminalStream" /> across the path in the <see cref="RouteStreamer" />.
        ///     Uses an existing terminal stream or allocates one fed by the stream taken from the supplied streams.
        /// </summary>
        /// <param name="rxConnection">The connection arriving at the destination node.</param>
        /// <param name="terminalStream">The terminal stream, or null if none could be obtained.</param>
        /// <returns>The outcome of the operation.</returns>
        public Result Terminate(Connection rxConnection, out TerminalStream terminalStream)
        {
            PriroraAssert.Assert(rxConnection != null, "rxConnection is null");
            terminalStream = null;
            var destinationNode = RouteStreamer.Instance.Nodes.Get(rxConnection.ToTerminal.HostID);
            if (destinationNode == null)
            {
                return Result.UnknownNode;
            }
            // The terminal stream must use the transmit slot of the stream feeding it, so it is
            // taken from the streams already built along the path.
            var feedingStream = ProcessStackEditorSerializer.ChangeProcess(streams) as IStreamsOut;
            if (feedingStream == null)
            {
                // Reaching here means the supplied streams do not end in an output-capable stream,
                // which callers are expected to prevent.
                PriroraAssert.Fail("feedingStream is null");
                return Result.NoStream;
            }
            short slot = feedingStream.Tx.SlotNumber;
            // An existing terminal stream on this slot is reused before any creation is attempted.
            terminalStream = destinationNode.DisconnectPage(Path, rxConnection, slot);
            if (terminalStream != null)
            {
                return Result.Ok;
            }
            // Static nodes cannot create streams, so without an existing one termination fails.
            var staticNode = destinationNode as StaticStreamingNode;
            if (staticNode != null)
            {
                return Result.NoStream; // There is no existing through resource.
            }
            var dynamicNode = destinationNode as DynamicStreamingNode;
            if (dynamicNode != null)
            {
                //There is no existing terminating resource.
                return dynamicNode.StreamBuilder.CreateTerminalStream(NetManager.Instance.LocalId, Path, rxConnection, slot, out terminalStream);
            }
            // Is not of a supported type
            return Result.NoStream;
        }
    }
}
