/*
 * Formats streams as console tables for the Streams command. The constructor builds one Tabulator
 * whose columns show a stream's ID, type symbol, node, source and destination, receive and
 * transmit terminals, usage count, and the IDs of linked upstream and downstream streams. Node,
 * address and terminal values are printed as decorated strings through the routing context's
 * NetManager. ShowNodeStreams adds a per-node heading with a stream count before delegating to
 * ShowStreams, which prints the table.
 */
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using System.Linq;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    class StreamTableWriter
    {
        readonly NetManager netManager;
        /// <summary>
        /// The tabulator is built once per writer and reused for every table it prints.
        /// </summary>
        readonly Tabulator<Stream> tabulator;

        public StreamTableWriter(PRIRORA.RoutingEngine.IRoutingContext routingContext)
        {
            this.netManager = routingContext.NetManager;
            tabulator = CreateTabulator(routingContext);
        }

        static Tabulator<Stream> CreateTabulator(IRoutingContext routingContext)
        {
            var context = routingContext;
            var contextNetManager = context.NetManager;
            // Node IDs, addresses and terminals are all rendered through this one helper, so they
            // share the same decoration flags.
            Func<INetDecoratable, string> nodeNameString = decoratable => decoratable.ToDecoratedString(contextNetManager,
                                                                                                        DecoratedStringFlags.IntroducePathAutomatically);

            // Columns print in the order they are listed here. The source and destination columns
            // stay blank when the address equals Address.FullyMasked.
            return new Tabulator<Stream>(new ColumnDefinition<Stream>("id",
                                                                      stream => stream.RuntimeUid),
                                    new ColumnDefinition<Stream>("type", DescribeType),
                                    new ColumnDefinition<Stream>("node",
                                                                 stream => nodeNameString(stream.NodeID)),
                                    new ColumnDefinition<Stream>("source",
                                                                 stream => stream.Source != Address.FullyMasked
                                                                                  ? nodeNameString(stream.Source)
                                                                                  : string.Empty),
                                    new ColumnDefinition<Stream>("destination",
                                                                 stream => stream.Destination != Address.FullyMasked
                                                                                  ? nodeNameString(stream.Destination)
                                                                                  : string.Empty),
                                    ColumnDefinition<Stream>.Build("rx",
                                                                   stream => stream as IStreamsIn,
                                                                   streamIn => nodeNameString(streamIn.Rx)),
                                    ColumnDefinition<Stream>.Build("tx",
                                                                   stream => stream as IStreamsOut,
                                                                   streamOut => nodeNameString(streamOut.Tx)),
                                    new ColumnDefinition<Stream>("usage",
                                                                 stream => stream.UsageCount),
                                    ColumnDefinition<Stream>.Build("from",
                                                                   stream => stream as IStreamsIn,
                                                                   GetSourceStreamId),
                                    ColumnDefinition<Stream>.Build("to",
                                                                   stream => stream as IStreamsOut,
                                                                   streamOut => GetDestinationStreamIds(context,
                                                                                                        streamOut))
                    );
        }

        /// <summary>
        /// Each stream kind maps to a symbol (s is source, d is destination). A stream of any other
        /// type gets an empty cell.
        /// </summary>
        static string DescribeType(Stream stream)
        {
            if (stream is InternalStream)
                return @"[s->d]";

            if (stream is OriginStream)
                return @"[s]->";

            if (stream is ThroughStream)
                return @"->[]->";

            if (stream is TerminalStream)
                return @"->[d]";

            return string.Empty;
        }

        /// <summary>
        /// Returns the upstream stream's runtime ID boxed as an object, or null when CloseStub
        /// finds no source stream.
        /// </summary>
        static object GetSourceStreamId(IStreamsIn streamIn)
        {
            Stream sourceStream = ServerEventArgsActivityService.CloseStub(streamIn);

            return sourceStream == null
                       ? null
                       : (object)sourceStream.RuntimeUid;
        }

        /// <summary>
        /// A null stream, or a stream whose usage count is zero, returns null without querying the
        /// routing context for downstream streams.
        /// </summary>
        static object GetDestinationStreamIds(PRIRORA.RoutingEngine.IRoutingContext routingContext,
                                              IStreamsOut streamOut)
        {
            if (streamOut == null)
                return null;

            if ((streamOut as Stream).UsageCount == 0)
                return null;

            IEnumerable<Stream> streams = ServerEventArgsActivityService.IncreaseAction(routingContext,
                                                                                        streamOut);

            // The runtime IDs of the downstream streams are turned into one string by AsString,
            // with " " as the last argument.
            return streams.Select(stream => stream.RuntimeUid)
                          .AsString(false,
                                    false,
                                    " ");
        }

        /// <summary>
        /// Streams are printed under the name of the node's domain. If the node's LocalID maps to
        /// no known domain, an error is printed and no table is shown.
        /// </summary>
        public void ShowNodeStreams(StreamingNode node,
                           IEnumerable<Stream> streams)
        {
            HostID hostId = node.LocalID;
            PRIRORA.SolraLor.Domains.Domain hostDomain = netManager.Domains.GetDomain(new Address(hostId));
            if (hostDomain == null)
            {
                Console.WriteLine("Error: no known domain for node with ID {0}.",
                                  hostId);
                return;
            }

            // Null entries are dropped before counting, so the total in the heading equals the
            // number of rows in the table.
            Stream[] nodeStreams = streams.WhereNotNull()
                                          .ToArray();

            Console.WriteLine("Streams at {0} (total: {1})",
                              hostDomain.Name,
                              nodeStreams.Length);
            ShowStreams(nodeStreams);
        }

        /// <summary>
        /// A blank line follows each table so that consecutive tables, such as one per pathway or
        /// per node, stay separated.
        /// </summary>
        public void ShowStreams(IEnumerable<Stream> streams)
        {
            Console.WriteLine(tabulator.Tabulate(streams));
            Console.WriteLine();
        }
    }
}
