/*
 * Extension methods that pick streams out of a StreamingNode's four collections (internal, origin,
 * through and terminal) by comparing signal, source, destination, terminals and, for non-virtual
 * connections, slot numbers. The Find and Allocate methods return the first match or null and
 * never add a stream. GetSuitableInStream is the exception: when no tx connection is given and no
 * terminal stream matches, it falls back to AddAdditionalTerminalStream. Through streams both
 * receive and transmit, so they appear in both the in-stream and out-stream views. Those views
 * feed GetSlotsAllocatedOnConnection, which reports the slots already used on a connection's port.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.Route;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.Streaming
{
    /// <summary>
    /// Simple extensions that simplify working with streambased nodes
    /// </summary>
    public static class StreamingExtensions
    {
        /// <summary>
        /// The four collections are concatenated in a fixed order. ToArray materializes the result
        /// here, while the two methods below return the result of Flatten as it is.
        /// </summary>
        internal static IEnumerable<Stream> GetAllStreams(this StreamingNode streamingNode)
        {
            return new IEnumerable<Stream>[]
            {
                streamingNode.InternalStreams,
                streamingNode.OriginStreams,
                streamingNode.ThroughStreams,
                streamingNode.TerminalStreams
            }.Flatten().ToArray();
        }

        /// <summary>
        /// Origin and through streams both transmit, so both count as out streams. GetInStreams
        /// likewise pairs through streams with terminal streams as receivers.
        /// </summary>
        internal static IEnumerable<IStreamsOut> GetOutStreams(this StreamingNode streamingNode)
        {
            return new IEnumerable<IStreamsOut>[]
            {
                streamingNode.OriginStreams,
                streamingNode.ThroughStreams
            }.Flatten();
        }

        internal static IEnumerable<IStreamsIn> GetInStreams(this StreamingNode streamingNode)
        {
            return new IEnumerable<IStreamsIn>[]
            {
                streamingNode.TerminalStreams,
                streamingNode.ThroughStreams
            }.Flatten();
        }

        internal static InternalStream FindInternalStream(this StreamingNode streamingNode, Path path)
        {
            // A match needs signal, source and destination all equal; null is returned when
            // nothing matches.
            return streamingNode.InternalStreams.FirstOrDefault(internalStream =>
            {
                if (internalStream.Signal != path.Signal)
                {
                    return false;
                }
                if (internalStream.Source != path.Source)
                {
                    return false;
                }
                if (internalStream.Destination != path.Destination)
                {
                    return false;
                }
                return true;
            });
        }

        internal static OriginStream FindOriginStream(this StreamingNode streamingNode, Path path, Connection connection)
        {
            // Destination is not compared here; instead the stream's Tx terminal must equal the
            // connection's FromTerminal, the end that sends onto the connection.
            return streamingNode.OriginStreams.FirstOrDefault(originStream =>
            {
                if (originStream.Signal != path.Signal)
                {
                    return false;
                }
                if (originStream.Source != path.Source)
                {
                    return false;
                }
                return originStream.Tx.Terminal.Equals(connection.FromTerminal);
            });
        }

        /// <summary>
        /// Get the inStreams that are sourced from a node on a given conduit 
        /// and using a given path
        /// </summary>
        public static IStreamsIn GetSuitableInStream(
            this StreamingNode node, Path path,
            Connection rxConnection, Connection txConnection = null)
        {
            var rxTerminal = rxConnection.ToTerminal;

            // search through streams if using a tx conduit
            if (txConnection != null)
            {
                var txTerminal = txConnection.FromTerminal;
                // In this branch only through streams are considered, and a miss returns null
                // without creating anything.
                return node.ThroughStreams.FirstOrDefault(throughStream =>
                {
                    // A through stream that already has a feeding stream is taken, so only unfed
                    // ones qualify.
                    if (((IStreamsIn)throughStream).FeedingStream != null)
                    {
                        return false;
                    }

                    var signal = throughStream.Signal;
                    if (signal != path.Signal)
                    {
                        return false;
                    }

                    // make sure one side of the through stream is connected with the intended in stream
                    if (throughStream.Rx.Terminal.Equals(rxTerminal) == false)
                    {
                        return false;
                    }

                    // the other side must be with the connection we're wanting to use
                    if (throughStream.Tx.Terminal.Equals(txTerminal) == false)
                    {
                        return false;
                    }
                    return true;
                });
            }

            // With no tx connection, an unfed terminal stream on the rx terminal with the path's
            // signal and destination is preferred. Otherwise the ?? operator makes this method
            // return whatever AddAdditionalTerminalStream returns.
            return node.TerminalStreams.FirstOrDefault(terminalStream =>
                   {
                       if (((IStreamsIn)terminalStream).FeedingStream != null)
                       {
                           return false;
                       }
                       if (terminalStream.Signal != path.Signal)
                       {
                           return false;
                       }
                       if (terminalStream.Rx.Address != path.Destination)
                       {
                           return false;
                       }
                       return terminalStream.Rx.Terminal.Equals(rxTerminal);
                   })
                   ?? node.AddAdditionalTerminalStream(path.Destination, rxTerminal);
        }

        internal static ThroughStream FindThroughStream(this StreamingNode streamingNode, IStreamsOut outStream, Connection connection)
        {
            // Equals is called on outStream, so outStream must not be null; the match also
            // requires the stream to transmit from the connection's FromTerminal.
            return streamingNode.ThroughStreams.FirstOrDefault(throughStream =>
            {
                if (outStream.Equals(((IStreamsIn)throughStream).FeedingStream) == false)
                {
                    return false;
                }
                return throughStream.Tx.Terminal.Equals(connection.FromTerminal);
            });
        }

        /// <summary>
        /// try and create (or revive) the specified through stream
        /// if one doesn't exist
        /// </summary>
        public static ThroughStream AllocateThroughStream(
            this StreamingNode streamingNode, Connection rxConnection,
            short rxSlot, Connection txConnection)
        {
            // This query is lazy, so the slot filter appended below is applied in the same pass by
            // FirstOrDefault. Only unfed through streams between the two given terminals qualify.
            IEnumerable<ThroughStream> matches =
                streamingNode.ThroughStreams.Where(throughStream =>
                {
                    if (throughStream.Rx.Terminal.Equals(rxConnection.ToTerminal) == false)
                    {
                        return false;
                    }
                    if (throughStream.Tx.Terminal.Equals(txConnection.FromTerminal) == false)
                    {
                        return false;
                    }
                    return ((IStreamsIn)throughStream).FeedingStream == null;
                });

            // add a second LINQ to the results based on whether we're virtual or not
            if (rxConnection.IsVirtual == false)
            {
                matches = matches.Where(throughStream => throughStream.Rx.SlotNumber == rxSlot);
            }
            return matches.FirstOrDefault();
        }

        internal static TerminalStream FindTerminalStream(this StreamingNode streamingNode, Route.Path path, Connection connection, short slot)
        {
            IEnumerable<TerminalStream> matches = streamingNode.TerminalStreams.Where(terminalStream =>
            {
                if (terminalStream.Signal != path.Signal)
                {
                    return false;
                }
                if (terminalStream.Destination != path.Destination)
                {
                    return false;
                }
                return terminalStream.Rx.Terminal.Equals(connection.ToTerminal);
            });
            if (connection.IsVirtual == false)
            {
                matches = matches.Where(terminalStream => terminalStream.Rx.SlotNumber == slot);
            }
            // Even a stream matching path, terminal and slot is skipped unless its UsageCount is
            // 0, so a stream already in use is never returned.
            return matches.FirstOrDefault(terminalStream => terminalStream.UsageCount == 0);
        }

        /// <summary>
        /// Can return null if the connection isn't preset on the node
        /// </summary>
        public static short[] GetSlotsAllocatedOnConnection(this StreamingNode node, Connection connection)
        {
            // The comparison is by port, not by whole terminal. For Src, the slots come from the
            // Tx side of out streams on the FromTerminal's port; for Dst, from the Rx side of in
            // streams on the ToTerminal's port.
            switch (connection.SignalFlows)
            {
                case SolraLor.SignalFlows.Src:
                    var txPort = connection.FromTerminal.Port;
                    return node.GetOutStreams().Where(outStream => outStream.Tx.Terminal.Port == txPort).Select(outStream => outStream.Tx.SlotNumber).ToArray();

                case SolraLor.SignalFlows.Dst:
                    var rxPort = connection.ToTerminal.Port;
                    return node.GetInStreams().Where(inStream => inStream.Rx.Terminal.Port == rxPort).Select(inStream => inStream.Rx.SlotNumber).ToArray();

                // Any other signal flow yields null rather than an empty array, so callers must
                // check for null.
                default:
                    return null;
            }
        }
    }
}
