/*
 * Prints to the console a table of the streams at a streaming node, one row per stream. The
 * constructor builds a single Tabulator with ten columns, and the router it is given stays
 * captured in the "to" column, so every table this instance prints uses that router.
 * DisposeFunction looks up the node's domain from its local ID, drops null streams and prints a
 * header with the count. It then hands the streams to ConnectNode, which prints the table and a
 * blank line. ConnectNode can also be called directly with any sequence of streams.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine {
    internal class ActivityContextSymbolSite {
        readonly Tabulator<Stream> tabulator;
        public ActivityContextSymbolSite(Router router) => tabulator = CreateTabulator(router);

        static Tabulator<Stream> CreateTabulator(Router router) {
            return new Tabulator<Stream>(
                new ColumnDefinition<Stream>("id", _ => _.RuntimeUid),
                new ColumnDefinition<Stream>("type", StreamType),
                new ColumnDefinition<Stream>("node", _ => Decorate(_.NodeID)),
                new ColumnDefinition<Stream>("source", _ => _.Source != Address.FullyMasked ? Decorate(_.Source) : string.Empty),
                new ColumnDefinition<Stream>("destination", _ => _.Destination != Address.FullyMasked ? Decorate(_.Destination) : string.Empty),
                ColumnDefinition<Stream>.Build<IStreamsIn>("rx", _ => _ as IStreamsIn, _ => Decorate(_.Rx)),
                ColumnDefinition<Stream>.Build<IStreamsOut>("tx", _ => _ as IStreamsOut, _ => Decorate(_.Tx)),
                new ColumnDefinition<Stream>("usage", _ => _.UsageCount),
                ColumnDefinition<Stream>.Build<IStreamsIn>("from", _ => _ as IStreamsIn, SourceStreamUid),
                ColumnDefinition<Stream>.Build<IStreamsOut>("to", _ => _ as IStreamsOut, _ => DestinationStreamUids(router, _)));
        }

        static string Decorate(INetDecoratable item) => item.ToDecoratedString(DecoratedStringFlags.Default);

        /// <summary>
        /// Any Stream subtype not listed here gets an empty type cell.
        /// </summary>
        static string StreamType(Stream stream) =>
            stream switch
            {
                InternalStream _ => "[s->d]",
                OriginStream _ => "[s]->",
                ThroughStream _ => "->[]->",
                TerminalStream _ => "->[d]",
                _ => string.Empty
            };

        /// <summary>
        /// The null-conditional gives a null cell when DisconnectBitmap returns null; otherwise the
        /// cell holds that stream's runtime uid.
        /// </summary>
        static object SourceStreamUid(IStreamsIn streamsIn) => ReferenceDictionarySymbolSite.DisconnectBitmap(streamsIn)?.RuntimeUid;

        /// <summary>
        /// Null input, or a stream whose usage count is zero, gives a null cell without calling
        /// RebuildPath; otherwise the runtime uids along the rebuilt path are joined by
        /// AsString(false).
        /// </summary>
        static object DestinationStreamUids(Router router, IStreamsOut streamsOut) =>
            streamsOut == null || (streamsOut as Stream).UsageCount == 0
                ? null
                : ReferenceDictionarySymbolSite.RebuildPath(router, streamsOut)
                    .Select(_ => _.RuntimeUid)
                    .AsString(false);

        public void DisposeFunction(StreamingNode node, System.Collections.Generic.IEnumerable<Stream> nodeStreams) {
            var localId = node.LocalID;
            // The local ID is wrapped in an Address to find the domain; if none is found, an error
            // is printed and no table is shown.
            var domain = NetManager.Instance.Domains.GetDomain(new Address(localId));
            if (domain == null) {
                Console.WriteLine("Error: no known domain for node with ID {0}.", localId);
                return;
            }

            // The array is built once, so the count in the header and the rows of the table come
            // from the same single pass over nodeStreams.
            var streams = nodeStreams.WhereNotNull().ToArray();
            Console.WriteLine("Streams at {0} (total: {1})", domain.Name, streams.Length);
            ConnectNode(streams);
        }

        public void ConnectNode(System.Collections.Generic.IEnumerable<Stream> streams) {
            Console.WriteLine(tabulator.Tabulate(streams, false));
            Console.WriteLine();
        }
    }
}
