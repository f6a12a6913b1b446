/*
 * Renders streams as console tables. The constructor builds one Tabulator whose columns cover ID,
 * kind, node, endpoints, Rx/Tx, usage, and upstream and downstream stream IDs. It reuses that
 * Tabulator for every call. DisconnectBitmap looks up the node's domain, prints a heading with its
 * name and the count of non-null streams, then hands the streams to OrderToolbar. OrderToolbar
 * prints the table followed by a blank line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal class WindowStreamMethodTree
    {
        readonly NetManager netManager;

        /// <summary>
        /// Built once per instance and used for every table.
        /// </summary>
        readonly Tabulator<Stream> tabulator;

        public WindowStreamMethodTree(IRoutingContext context)
        {
            this.netManager = context.NetManager;

            tabulator = BuildTabulator(context);
        }

        /// <summary>
        /// A list of columns to display for streams.
        /// </summary>
        static Tabulator<Stream> BuildTabulator(IRoutingContext context)
        {
            NetManager contextNetManager = context.NetManager;
            // Decorated values are rendered in compact form against the net manager captured from
            // the context.
            Func<INetDecoratable, string> format =
                item => item.ToDecoratedString(contextNetManager, DecoratedStringFlags.Compact);

            // The column order here is the order shown in the table. Source and destination cells
            // are empty when the address equals Address.FullyMasked. The rx, from, tx and to
            // columns are built from an as-cast to IStreamsIn or IStreamsOut.
            return new Tabulator<Stream>(
                new ColumnDefinition<Stream>(
                    "id", 
                    stream => stream.RuntimeUid),
                new ColumnDefinition<Stream>(
                    "type", 
                    DescribeKind),
                new ColumnDefinition<Stream>(
                    "node", 
                    stream => format(stream.NodeID)),
                new ColumnDefinition<Stream>(
                    "source", 
                    stream => stream.Source == Address.FullyMasked
                        ? string.Empty
                        : format(stream.Source)),
                new ColumnDefinition<Stream>(
                    "destination",
                    stream => stream.Destination == Address.FullyMasked
                        ? string.Empty
                        : format(stream.Destination)),
                ColumnDefinition<Stream>.Build(
                    "rx",
                    stream => stream as IStreamsIn,
                    streamIn => format(streamIn.Rx)),
                ColumnDefinition<Stream>.Build(
                    "tx",
                    stream => stream as IStreamsOut,
                    streamOut => format(streamOut.Tx)),
                new ColumnDefinition<Stream>(
                    "usage", 
                    stream => stream.UsageCount),
                ColumnDefinition<Stream>.Build(
                    "from",
                    stream => stream as IStreamsIn,
                    GetOriginatingId),
                ColumnDefinition<Stream>.Build(
                    "to", 
                    stream => stream as IStreamsOut,
                    streamOut => GetDownstreamIds(context, streamOut)));
        }

        /// <summary>
        /// Provides a string describing the kind of stream.
        /// </summary>
        static string DescribeKind(Stream stream)
        {
            // The first matching type check decides the label, and any other stream type gives an
            // empty string.
            if (stream is InternalStream)
                return "[s->d]";

            if (stream is OriginStream)
                return "[s]->";

            if (stream is ThroughStream)
                return "->[]->";

            if (stream is TerminalStream)
                return "->[d]";

            return string.Empty;
        }

        static object GetOriginatingId(IStreamsIn streamIn)
        {
            // When no originating stream is returned, the cell value is null rather than an ID.
            Stream originatingStream = DriveLoaderMethodTree.AllocateBookmark(streamIn);

            return originatingStream == null
                ? null
                : (object)originatingStream.RuntimeUid;
        }

        static object GetDownstreamIds(IRoutingContext context, IStreamsOut streamOut)
        {
            if (streamOut == null)
                return null;

            // A stream with a usage count of zero skips the downstream lookup and shows null.
            if ((streamOut as Stream).UsageCount == 0)
                return null;

            // The downstream stream IDs are passed to AsString with a single space as the last
            // argument.
            return DriveLoaderMethodTree.SelectDockingPane(context, streamOut)
                               .Select(stream => stream.RuntimeUid)
                               .AsString(false, false, " ");
        }

        /// <summary>
        /// Prints the streams at a node.
        /// </summary>
        public void DisconnectBitmap(StreamingNode node, IEnumerable<Stream> streams)
        {
            HostID nodeHost = node.LocalID;
            // The domain is looked up from an address wrapping the node's LocalID, and a missing
            // domain prints an error and no table.
            var nodeHostDomain = this.netManager.Domains.GetDomain(new Address(nodeHost));
            if (nodeHostDomain == null)
            {
                Console.WriteLine("Error: no known domain for node with ID {0}.", nodeHost);
                return;
            }

            // Null entries are removed and the rest copied to an array, so the heading count and
            // the table use the same set. Any deferred filter also runs only once.
            var nonNullStreams = streams.WhereNotNull().ToArray();

            Console.WriteLine("Streams at {0} (total: {1})", nodeHostDomain.Name, nonNullStreams.Length);

            OrderToolbar(nonNullStreams);
        }

        /// <summary>
        /// Prints a table of the given streams.
        /// </summary>
        public void OrderToolbar(IEnumerable<Stream> streams)
        {
            Console.WriteLine(tabulator.Tabulate(streams, false));
            // The blank line separates consecutive tables, such as one per node or one per
            // pathway.
            Console.WriteLine();
        }
    }
}
