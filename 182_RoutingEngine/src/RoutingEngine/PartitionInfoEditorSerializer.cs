/*
 * Formats routing streams as console tables. The constructor builds a single Tabulator whose
 * columns read each stream's id, type arrow, node, endpoints, rx/tx terminals, usage and linked
 * stream ids. GenerateAssembly resolves the node's domain for a heading and then calls
 * DisconnectPage, which prints the table followed by a blank line. The Router given to the
 * constructor is kept only inside the "to" column, which uses it to look up downstream streams.
 */
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using System;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
    internal class PartitionInfoEditorSerializer
    {
        /// <summary>
        /// Built once per instance and reused for every table this object prints.
        /// </summary>
        private readonly Tabulator<Stream> _tabulator;

        public PartitionInfoEditorSerializer(Router routingEngine)
        {
            _tabulator = BuildTabulator(routingEngine);
        }

        private static Tabulator<Stream> BuildTabulator(Router routingEngine)
        {
            // Drops the domain part of identifiers so table cells stay short.
            string Decorate(INetDecoratable id)
                => id.ToDecoratedString(
                    DecoratedStringFlags.OmitDomainPortion);

            return new Tabulator<Stream>(
                new ColumnDefinition<Stream>(
                    "id",
                    s => s.RuntimeUid),
                new ColumnDefinition<Stream>(
                    "type",
                    DescribeType),
                new ColumnDefinition<Stream>(
                    "node",
                    s => Decorate(s.NodeID)),
                new ColumnDefinition<Stream>(
                    "source",
                    s => s.Source == Address.FullyMasked
                        ? string.Empty
                        : Decorate(s.Source)),
                new ColumnDefinition<Stream>(
                    "destination",
                    s => s.Destination == Address.FullyMasked
                        ? string.Empty
                        : Decorate(s.Destination)),
                ColumnDefinition<Stream>.Build<IStreamsIn>(
                    "rx",
                    s => s as IStreamsIn,
                    rx => Decorate(rx.Rx)),
                ColumnDefinition<Stream>.Build<IStreamsOut>(
                    "tx",
                    s => s as IStreamsOut,
                    tx => Decorate(tx.Tx)),
                new ColumnDefinition<Stream>(
                    "usage",
                    s => s.UsageCount),
                ColumnDefinition<Stream>.Build<IStreamsIn>(
                    "from",
                    s => s as IStreamsIn,
                    IncomingStreamId),
                ColumnDefinition<Stream>.Build<IStreamsOut>(
                    "to",
                    s => s as IStreamsOut,
                    rsOut => OutgoingStreamIds(routingEngine, rsOut)));
        }

        /// <summary>
        /// Draws the stream kind as an arrow sketch, where s marks the source and d the
        /// destination; any other stream type gets an empty cell.
        /// </summary>
        private static string DescribeType(Stream stream)
        {
            switch (stream)
            {
                case InternalStream _:
                    return "[s->d]";
                case OriginStream _:
                    return "[s]->";
                case ThroughStream _:
                    return "->[]->";
                case TerminalStream _:
                    return "->[d]";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns the id of the upstream stream that feeds this one, or null when the lookup finds
        /// none.
        /// </summary>
        private static object IncomingStreamId(IStreamsIn rxStream)
        {
            var stream = MethodTypeEditorSerializer.LoadMenu(rxStream);
            // Casting to object lets the conditional return either the id or null.
            return stream != null
                ? (object) stream.RuntimeUid
                : null;
        }

        private static object OutgoingStreamIds(
            Router routingEngine,
            IStreamsOut txStream)
        {
            // Called with null for streams that are not IStreamsOut, which leaves the cell empty.
            if (txStream == null)
                return null;

            // An unused stream has nothing downstream, so the lookup is skipped.
            if ((txStream as Stream).UsageCount == 0)
                return null;

            // Downstream stream ids are collected and passed to AsString with a space argument,
            // giving one cell value for all of them.
            return
                MethodTypeEditorSerializer
                    .UncheckStream(routingEngine, txStream)
                    .Select(s => s.RuntimeUid)
                    .AsString(false, false, " ");
        }

        public void GenerateAssembly(
            StreamingNode node,
            System.Collections.Generic.IEnumerable<Stream> streams)
        {
            var id = node.LocalID;

            var domain = NetManager.Instance.Domains.GetDomain(
                new Address(id));
            // With no domain for the node's id, only the error is printed and no table is shown.
            if (domain == null)
            {
                Console.WriteLine(
                    "Error: no known domain for node with ID {0}.",
                    id);
                return;
            }

            // Nulls are dropped, and the result is made into an array so that the total in the
            // heading and the rows in the table come from the same single pass.
            var validStreams = streams.WhereNotNull().ToArray();

            Console.WriteLine(
                "Streams at {0} (total: {1})",
                domain.Name,
                validStreams.Length);

            DisconnectPage(validStreams);
        }

        public void DisconnectPage(
            System.Collections.Generic.IEnumerable<Stream>
            streams)
        {
            Console.WriteLine(_tabulator.Tabulate(streams, false));
            // The blank line separates successive tables when several nodes or pathways are
            // printed in a row.
            Console.WriteLine();
        }
    }
}
