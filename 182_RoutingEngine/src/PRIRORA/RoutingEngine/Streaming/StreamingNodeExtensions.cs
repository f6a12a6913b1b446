/*
 * Provides lookups over a StreamingNode's stream lists that pick or create the stream a path needs
 * on that node. Searches match on signal together with source, destination, terminal or slot, and
 * return the first match or null. Input streams are terminal streams unless an rx connection is
 * given, in which case they are through streams. A dynamic node may nominate a through stream
 * before the existing ones are searched. Through streams count as both input and output streams.
 */
namespace PRIRORA.RoutingEngine.Streaming
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SolraLor;
    using SolraLor.Connections;
    using SolraLor.Domains;
    using UtilsLib;

    public static class StreamingNodeExtensions
    {
        /// <summary>
        /// The result is copied to an array, so callers get a snapshot that later list changes do
        /// not affect.
        /// </summary>
        internal static IEnumerable<Stream> GetAllStreams(this StreamingNode node)
        {
            PriroraAssert.Assert(node != null, "node is null");

            return Enumerables.Flatten(new IEnumerable<Stream>[]
                {
                    node.InternalStreams,
                    node.OriginStreams,
                    node.ThroughStreams,
                    node.TerminalStreams
                })
                .ToArray();
        }

        /// <summary>
        /// Unlike GetAllStreams, this and GetStreamsIn are evaluated lazily over the live lists.
        /// </summary>
        internal static IEnumerable<IStreamsOut> GetStreamsOut(this StreamingNode node)
        {
            return Enumerables.Flatten(new IEnumerable<IStreamsOut>[]
                {
                    node.OriginStreams,
                    node.ThroughStreams
                });
        }

        internal static IEnumerable<IStreamsIn> GetStreamsIn(this StreamingNode node)
        {
            return Enumerables.Flatten(new IEnumerable<IStreamsIn>[]
                {
                    node.TerminalStreams,
                    node.ThroughStreams
                });
        }

        internal static InternalStream FindInternalStream(this StreamingNode node, Path path)
        {
            PriroraAssert.Assert(node != null, "node is null");

            var signal = path.Signal;
            var sourceAddress = path.Source;
            var destinationAddress = path.Destination;

            return node.InternalStreams.FirstOrDefault(internalStream =>
                internalStream.Signal == signal &&
                internalStream.Source == sourceAddress &&
                internalStream.Destination == destinationAddress);
        }

        /// <summary>
        /// Origin streams are matched by signal, source and transmitting terminal; the path's
        /// destination plays no part.
        /// </summary>
        internal static OriginStream FindOriginStream(this StreamingNode node, Path path, Connection txConnection)
        {
            PriroraAssert.Assert(node != null, "node is null");
            PriroraAssert.Assert(path != null, "path is null");
            PriroraAssert.Assert(txConnection != null, "txConnection is null");

            var signal = path.Signal;
            var sourceAddress = path.Source;
            var txTerminal = txConnection.FromTerminal;

            return node.OriginStreams.FirstOrDefault(originStream =>
                originStream.Signal == signal &&
                originStream.Source == sourceAddress &&
                originStream.Tx.Terminal.Equals(txTerminal));
        }

        internal static IStreamsIn FindStreamIn(this StreamingNode node, Path path, Connection txConnection, Connection rxConnection = null)
        {
            PriroraAssert.Assert(node != null, "node is null");
            PriroraAssert.Assert(path != null, "path is null");
            PriroraAssert.Assert(txConnection != null, "rxConnection is null");

            // An rx connection means the path passes through this node, so a through stream is
            // wanted; without one, the path ends here in a terminal stream.
            if (rxConnection != null)
            {
                var dynamicNode = node as DynamicStreamingNode;

                if (dynamicNode != null)
                {
                    var throughStream = dynamicNode.NominateThroughStream(txConnection, rxConnection, path.Destination, path.Signal);

                    if (throughStream != null)
                    {
                        return throughStream;
                    }
                }

                // The list is copied before filtering so the query runs on a fixed set of through
                // streams.
                return node.ThroughStreams.
                    ToArray().
                    Where(throughStream => throughStream.Signal == path.Signal).
                    WhereBetween(txConnection, rxConnection).
                    FirstOrDefault();
            }
            else
            {
                // Without an rx connection, the terminal that receives is the tx connection's
                // ToTerminal.
                var rxTerminal = txConnection.ToTerminal;

                var terminalStream = node.TerminalStreams.
                    ToArray().
                    Where(candidateStream => candidateStream.Signal == path.Signal).
                    TerminatingAt(path.Destination, rxTerminal).
                    FirstOrDefault();

                if (terminalStream == null)
                {
                    // We have to add an additional TerminalStream to partially satisfy the terminating path

                    terminalStream = node.AddAdditionalTerminalStream(path.Destination, rxTerminal);
                }

                return terminalStream;
            }
        }

        /// <summary>
        /// Returns only a terminal stream with no current users. The slot must match the given
        /// slotNumber, except over a virtual connection, where any slot on the terminal qualifies.
        /// </summary>
        internal static TerminalStream FindTerminalStream(this StreamingNode node, Path path, Connection txConnection, short slotNumber)
        {
            PriroraAssert.Assert(node != null, "node is null");
            PriroraAssert.Assert(path != null, "path is null");
            PriroraAssert.Assert(txConnection != null, "rxConnection is null");

            var addresses = node.TerminalStreams.
                Where(candidateStream => candidateStream.Signal == path.Signal).
                TerminatingAt(path.Destination, txConnection.ToTerminal);

            // Allow TerminalStreams there were vitual connections to the terminal to be selected.
            if (!txConnection.IsVirtual)
            {
                addresses = addresses.Where(terminalStream => terminalStream.Rx.SlotNumber == slotNumber);
            }

            return addresses.FirstOrDefault(terminalStream => terminalStream.UsageCount == 0);
        }

        /// <summary>
        /// Gets the hardware slots allocated on a given connection, on a given node.
        /// </summary>
        /// <param name="node">The StreamingNode to search.</param>
        /// <param name="connection">The connection to use in the search.</param>
        /// <returns>The slot numbers allocated, or null if the connection is neither transmitted nor received.</returns>
        public static short[] GetSlotsAllocatedOnConnection(this StreamingNode node, Connection connection)
        {
            PriroraAssert.Assert(node != null, "node is null");
            PriroraAssert.Assert(connection != null, "connection is null");

            // Transmit looks at output streams on the FromTerminal port; Receive looks at input
            // streams on the ToTerminal port. Through streams appear in both cases. Any other flow
            // value falls through to null.
            switch (connection.SignalFlows)
            {
                case SignalFlows.Transmit:
                {
                    var txPort = connection.FromTerminal.Port;

                    return node.GetStreamsOut().
                        Where(originStream => originStream.Tx.Terminal.Port == txPort).
                        Select(originStream => originStream.Tx.SlotNumber).
                        ToArray();
                }

                case SignalFlows.Receive:
                {
                    var rxPort = connection.ToTerminal.Port;

                    return node.GetStreamsIn().
                        Where(terminalStream => terminalStream.Rx.Terminal.Port == rxPort).
                        Select(terminalStream => terminalStream.Rx.SlotNumber).
                        ToArray();
                }
            }

            return null;
        }
    }
}
