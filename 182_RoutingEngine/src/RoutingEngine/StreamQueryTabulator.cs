/*
 * Renders streams as console tables through a single ten-column Tabulator<Stream>, built in the
 * constructor with the router captured for the "to" column. TabulateNode looks up the node's
 * domain, prints a heading with the domain name and stream count, then passes the streams to
 * Tabulate. Tabulate prints the table followed by a blank line. The rx, tx, from and to columns
 * each cast the stream to IStreamsIn or IStreamsOut before formatting.
 */
namespace PRIRORA.RoutingEngine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.CmdInterp.OutputFormatting;
    using SolraLor;
    using SolraLor.Domains;
    using PRIRORA.RoutingEngine.Streaming;
    using UtilsLib;

    internal class StreamQueryTabulator
    {
        private readonly Tabulator<Stream> tabulator;

        public StreamQueryTabulator(Router router)
        {
            this.tabulator = BuildTabulator(router);
        }

        private static Tabulator<Stream> BuildTabulator(Router router)
        {
            // Network values are shown with the Host decoration flag.
            Func<INetDecoratable, string> format = decoratable => decoratable.ToDecoratedString(DecoratedStringFlags.Host);

            return new Tabulator<Stream>(
                new ColumnDefinition<Stream>(
                    "id",
                    stream => stream.RuntimeUid),
                new ColumnDefinition<Stream>("type", DescribeType),
                new ColumnDefinition<Stream>("node", stream => format(stream.NodeID)),
                new ColumnDefinition<Stream>("source", stream => stream.Source != Address.FullyMasked ? format(stream.Source) : string.Empty),
                new ColumnDefinition<Stream>("destination", stream => stream.Destination != Address.FullyMasked ? format(stream.Destination) : string.Empty),
                ColumnDefinition<Stream>.Build<IStreamsIn>("rx", stream => stream as IStreamsIn, streamIn => format(streamIn.Rx)),
                ColumnDefinition<Stream>.Build<IStreamsOut>("tx", stream => stream as IStreamsOut, streamOut => format(streamOut.Tx)),
                new ColumnDefinition<Stream>("usage", stream => stream.UsageCount),
                ColumnDefinition<Stream>.Build<IStreamsIn>("from", stream => stream as IStreamsIn, FormatUpstreamId),
                ColumnDefinition<Stream>.Build<IStreamsOut>("to", stream => stream as IStreamsOut, streamOut => FormatDownstreamIds(router, streamOut)));
        }

        /// <summary>
        /// The concrete types are tested in order, and any other stream type gives an empty string.
        /// </summary>
        private static string DescribeType(Stream stream)
        {
            if (stream is InternalStream)
            {
                return "[s->d]";
            }
            else if (stream is OriginStream)
            {
                return "[s]->";
            }
            else if (stream is ThroughStream)
            {
                return "->[]->";
            }
            else if (stream is TerminalStream)
            {
                return "->[d]";
            }

            return string.Empty;
        }

        private static object FormatUpstreamId(IStreamsIn streamIn)
        {
            Stream upstream = ToolbarServiceDirectoryManager.DisconnectEditor(streamIn);

            // The test is the same as upstream == null; returning null leaves the cell's rendering
            // to the tabulator.
            if (!(upstream != null))
            {
                return null;
            }

            return upstream.RuntimeUid;
        }

        private static object FormatDownstreamIds(Router router, IStreamsOut streamOut)
        {
            if (streamOut == null)
            {
                return null;
            }

            // A stream with a usage count of zero returns null without looking up downstream
            // streams.
            if ((streamOut as Stream).UsageCount == 0)
            {
                return null;
            }

            // The downstream runtime IDs are joined with single spaces; for example, IDs 12 and 15
            // give "12 15".
            return ToolbarServiceDirectoryManager.SortStore(router, streamOut).Select(stream => stream.RuntimeUid).AsString(false, false, " ");
        }

        public void TabulateNode(StreamingNode node, IEnumerable<Stream> streams)
        {
            HostID hostId = node.LocalID;
            Domain domain = NetManager.Instance.Domains.GetDomain(new Address(hostId));

            // A node whose host address maps to no domain gets an error line instead of a heading
            // and table.
            if (domain == null)
            {
                Console.WriteLine("Error: no known domain for node with ID {0}.", hostId);
                return;
            }

            // Null entries are dropped and the rest materialised, so the printed total and the
            // table rows come from the same items. This is also where lazy filters such as
            // FilterByTerminal actually run.
            Stream[] nodeStreams = streams.WhereNotNull().ToArray();
            Console.WriteLine("Streams at {0} (total: {1})", domain.Name, nodeStreams.Length);
            this.Tabulate(nodeStreams);
        }

        public void Tabulate(IEnumerable<Stream> streams)
        {
            Console.WriteLine(this.tabulator.Tabulate(streams, false));
            Console.WriteLine();
        }
    }
}
