/*
 * Renders streams as console tables. The constructor builds one Tabulator<Stream> with ten
 * columns: id, type symbol, node, source, destination, rx, tx, usage, from and to. Address-like
 * values are formatted with ToDecoratedString against the router's NetManager. NavigateLine prints
 * a node heading with a row count before the table, while CheckSelection prints just the table
 * followed by a blank line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using IRoutingContext = PRIRORA.RoutingEngine.IRoutingContext;
using Stream = PRIRORA.RoutingEngine.Streaming.Stream;
using StreamingNode = PRIRORA.RoutingEngine.Streaming.StreamingNode;
using IStreamsOut = PRIRORA.RoutingEngine.Streaming.IStreamsOut;
using IStreamsIn = PRIRORA.RoutingEngine.Streaming.IStreamsIn;
using OriginStream = PRIRORA.RoutingEngine.Streaming.OriginStream;
using ThroughStream = PRIRORA.RoutingEngine.Streaming.ThroughStream;
using TerminalStream = PRIRORA.RoutingEngine.Streaming.TerminalStream;
using InternalStream = PRIRORA.RoutingEngine.Streaming.InternalStream;

namespace PRIRORA.RoutingEngine
{
    internal class TeltanexQueueConditionInfo
    {
        /// <summary>
        /// Used only by NavigateLine to find the domain of a node.
        /// </summary>
        private readonly NetManager netManager;
        private readonly Tabulator<Stream> streamTabulator;

        public TeltanexQueueConditionInfo(IRoutingContext router)
        {
            netManager    = router.NetManager;
            streamTabulator = BuildTabulator(router);
        }

        private static Tabulator<Stream> BuildTabulator(IRoutingContext router)
        {
            var netManager = router.NetManager;
            // Captures the router's NetManager once and asks for console-style decoration; the
            // node, source, destination, rx and tx columns all use it.
            Func<INetDecoratable, string> decorate = f => f.ToDecoratedString(netManager, DecoratedStringFlags.OutputIsConsole);

            return new Tabulator<Stream>(new[]
            {
                new ColumnDefinition<Stream>(
                    heading: "id",
                    selector: stream => stream.RuntimeUid),

                new ColumnDefinition<Stream>(
                    heading: "type",
                    selector: GetStreamTypeSymbol),

                new ColumnDefinition<Stream>(
                    heading: "node",
                    selector: stream => decorate(stream.NodeID)),

                new ColumnDefinition<Stream>(
                    heading: "source",
                    selector: stream => stream.Source == Address.FullyMasked ? (object)string.Empty : decorate(stream.Source)),

                new ColumnDefinition<Stream>(
                    heading: "destination",
                    selector: stream => stream.Destination == Address.FullyMasked ? (object)string.Empty : decorate(stream.Destination)),

                ColumnDefinition<Stream>.Build(
                    heading: "rx",
                    selector: stream => stream as IStreamsIn,
                    renderer: streamsIn => decorate(streamsIn.Rx),
                    renderOnNullInput: null),

                ColumnDefinition<Stream>.Build(
                    heading: "tx",
                    selector: stream => stream as IStreamsOut,
                    renderer: streamsOut => decorate(streamsOut.Tx),
                    renderOnNullInput: null),

                new ColumnDefinition<Stream>(
                    heading: "usage",
                    selector: stream => stream.UsageCount),

                 ColumnDefinition<Stream>.Build(
                    heading: "from",
                    selector: stream => stream as IStreamsIn,
                    renderer: GetOriginUid,
                    renderOnNullInput: null),

                 ColumnDefinition<Stream>.Build(
                    heading: "to",
                    selector: stream => stream as IStreamsOut,
                    renderer: streamsOut => GetPathTerminalUids(router, streamsOut),
                    renderOnNullInput: null)
            });
        }

        /// <summary>
        /// The checks run in order (internal, origin, through, terminal), and the first match wins.
        /// A stream of none of these types gets an empty cell.
        /// </summary>
        private static string GetStreamTypeSymbol(Stream stream)
        {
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

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        private static object GetOriginUid(IStreamsIn streamsIn)
        {
            var source = OutlineTypeConditionInfo.FormatLine(streamsIn);

            // A null result from FormatLine becomes a null cell; otherwise the cell shows that
            // stream's RuntimeUid.
            return source == null ? (object)null : source.RuntimeUid;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        private static object GetPathTerminalUids(IRoutingContext router, IStreamsOut streamsOut)
        {
            // Returns null for a null argument or an unused stream (UsageCount of 0), so the
            // terminal lookup runs only for streams in use.
            if (streamsOut == null)
                return null;

            if ((streamsOut as Stream).UsageCount == 0)
                return null;

            // The runtime UIDs of the terminals returned by LoadCondition are joined into one
            // string with a single space as the delimiter.
            var paths = OutlineTypeConditionInfo.LoadCondition(router, streamsOut)
                                  .Select(terminal => terminal.RuntimeUid)
                                  .AsString(justLast: false, details: false, delimeter: " ");

            return paths;
        }

        /// <summary>
        /// Finds the node's domain from an Address built from its LocalID. If no domain is found,
        /// an error is printed and no table follows. Nulls are removed and the array is
        /// materialised, so the printed total equals the number of rows.
        /// </summary>
        public void NavigateLine(StreamingNode node, IEnumerable<Stream> streams)
        {
            var nodeId     = node.LocalID;
            var nodeDomain = netManager.Domains.GetDomain(new Address(nodeId));
            
            if (nodeDomain == null)
            {
                Console.WriteLine("Error: no known domain for node with ID {0}.", nodeId);
                return;
            }

            var filteredStreams = streams.WhereNotNull().ToArray();

            Console.WriteLine("Streams at {0} (total: {1})", nodeDomain.Name, filteredStreams.Length);
            CheckSelection(filteredStreams);
        }

        /// <summary>
        /// Tabulates to the console rather than to a file. The trailing blank line separates
        /// consecutive tables, for example one per pathway or one per node.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public void CheckSelection(IEnumerable<Stream> streams)
        {
            Console.WriteLine(streamTabulator.Tabulate(streams, outputToFile: false));
            Console.WriteLine();
        }
    }
}
