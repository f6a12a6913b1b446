using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;

namespace PRIRORA.RoutingEngine.Streaming
{
    /// <summary>
    /// Filters over a node's streams by the connections and terminals they use.
    /// </summary>
    internal static class StreamEnumerableExtensions
    {
        /// <summary>
        /// The through streams that receive from the incoming connection and send on the outgoing one.
        /// </summary>
        public static IEnumerable<ThroughStream> WhereBetween(this IEnumerable<ThroughStream> streams, Connection incoming, Connection outgoing)
        {
            return streams.Where(stream => stream.Rx.Terminal.Equals(incoming.ToTerminal) && stream.Tx.Terminal.Equals(outgoing.FromTerminal));
        }

        /// <summary>
        /// The terminal streams that end at the destination on the terminal.
        /// </summary>
        public static IEnumerable<TerminalStream> TerminatingAt(this IEnumerable<TerminalStream> streams, Address destination, Terminal terminal)
        {
            return streams.Where(stream => stream.Destination == destination && stream.Rx.Terminal.Equals(terminal));
        }

        /// <summary>
        /// The first through stream in use that the feeding stream feeds and that sends on the
        /// outgoing connection; null if there is none.
        /// </summary>
        public static ThroughStream FirstAllocated(this IEnumerable<ThroughStream> streams, IStreamsOut feedingStream, Connection outgoing)
        {
            return streams.FirstOrDefault(stream => stream.UsageCount > 0 && ReferenceEquals(((IStreamsIn)stream).FeedingStream, feedingStream) && stream.Tx.Terminal.Equals(outgoing.FromTerminal));
        }
    }
}
