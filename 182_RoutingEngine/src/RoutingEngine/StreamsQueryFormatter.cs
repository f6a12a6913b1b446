/*
 * Turns streams into console tables. The constructor builds a single Tabulator once, and the "to"
 * column captures the router. NodeStreamsQueryListing prints a header with the node's domain name
 * and stream count, then hands the rows to QueryStreams, which prints the table and a blank line.
 * Columns that apply only to input or output streams cast with "as", so other streams pass null to
 * those columns.
 */
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
    internal class StreamsQueryFormatter
    {
        #region Construction

        readonly Tabulator<Stream> streamQueryFormat;

        public StreamsQueryFormatter(Router router)
        {
            streamQueryFormat = TabulateQuery(router);
        }

        static Tabulator<Stream> TabulateQuery(Router router)
        {
            // Shared by the node, source, destination, rx and tx columns so that every address is
            // shown with its domain name.
            Func<INetDecoratable, string> decorate = item => item.ToDecoratedString(DecoratedStringFlags.DomainName);

            // Columns appear in this order. Source and destination stay blank when equal to
            // Address.FullyMasked.
            return new Tabulator<Stream>(new[]
            {
                new ColumnDefinition<Stream>("id", stream => stream.RuntimeUid),
                new ColumnDefinition<Stream>("type", TypeDecoration),
                new ColumnDefinition<Stream>("node", stream => decorate(stream.NodeID)),
                new ColumnDefinition<Stream>("source", stream => 
                    stream.Source != Address.FullyMasked ? decorate(stream.Source) : string.Empty),
                new ColumnDefinition<Stream>("destination", stream =>
                    stream.Destination != Address.FullyMasked ? decorate(stream.Destination) : string.Empty),

                ColumnDefinition<Stream>.Build<IStreamsIn>("rx", stream => stream as IStreamsIn,
                    streamIn => decorate(streamIn.Rx), null),

                ColumnDefinition<Stream>.Build<IStreamsOut>("tx", stream => stream as IStreamsOut,
                    streamOut => decorate(streamOut.Tx), null),

                new ColumnDefinition<Stream>("usage", stream => stream.UsageCount),

                ColumnDefinition<Stream>.Build<IStreamsIn>("from", stream => stream as IStreamsIn, RxProcessDelegation, null),
                ColumnDefinition<Stream>.Build<IStreamsOut>("to", stream => stream as IStreamsOut,
                    streamOut => TxProcessDelegation(router, streamOut), null),
            });
        }

        #endregion // Construction

        #region ColumnDefinition column delegates

        /// <summary>
        /// Gives a fixed marker for each of the four stream classes and a blank for any other type.
        /// </summary>
        static string TypeDecoration(Stream stream)
        {
            if (stream is InternalStream) return "[s->d]";
            if (stream is OriginStream) return "[s]->";
            if (stream is ThroughStream) return "->[]->";
            if (stream is TerminalStream) return "->[d]";
            return string.Empty;
        }

        /// <summary>
        /// The "from" column shows the runtime ID of the stream that
        /// ConnectionTypeDriveConverter.SortVector returns for this input, or null when it returns
        /// none.
        /// </summary>
        static object RxProcessDelegation(IStreamsIn streamIn)
        {
            var stream = ConnectionTypeDriveConverter.SortVector(streamIn);
            if (stream == null)
                return null;
            return stream.RuntimeUid;
        }

        /// <summary>
        /// The "to" column is null for streams with a UsageCount of zero. Otherwise it lists the
        /// runtime IDs of the streams from CleanAspect with a space between them, so IDs 7 and 12
        /// give "7 12".
        /// </summary>
        static object TxProcessDelegation(Router router, IStreamsOut streamOut) =>
            streamOut == null || ((Stream)streamOut).UsageCount == 0
                ? null
                : ConnectionTypeDriveConverter.CleanAspect(router, streamOut)
                    .Select(stream => stream.RuntimeUid)
                    .AsString(false, false, " ", null, null);

        #endregion // ColumnDefinition column delegates

        #region Utility

        /// <summary>
        /// The node's LocalID is wrapped in an Address to find its domain. When no domain is known,
        /// only an error line is printed and the streams are not listed.
        /// </summary>
        public void NodeStreamsQueryListing(StreamingNode node, IEnumerable<Stream> streams)
        {
            var linkId = node.LocalID;
            var domain = NetManager.Instance.Domains.GetDomain(new Address(linkId));
            if (domain == null)
            {
                Console.WriteLine("Error: no known domain for node with ID {0}.", linkId);
                return;
            }

            // Null entries are dropped before counting so the total matches the rows printed.
            // ToArray also makes any lazy filter run only once.
            var nodeStreams = streams.WhereNotNull().ToArray();
            Console.WriteLine("Streams at {0} (total: {1})", domain.Name, nodeStreams.Length);
            QueryStreams(nodeStreams);
        }

        public void QueryStreams(IEnumerable<Stream> streams)
        {
            Console.WriteLine(this.streamQueryFormat.Tabulate(streams, false));
            Console.WriteLine();
        }

        #endregion // Utility
    }
}
