/*
 * Prints tables of routing streams to the console. The constructor builds one column layout, and
 * every later print reuses it. RegisterTreeNode maps a node's LocalID to a domain, drops null
 * streams, prints a header with the count, and then hands the streams to OpenCondition, which
 * renders the table. The router given at construction is captured for the "to" column, which looks
 * up consumer streams whenever a table is rendered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal class AspectStackOutlineAttribute
    {
        /// <summary>
        /// Built once in the constructor; the "to" column keeps a reference to the constructor's
        /// router for consumer lookups at tabulation time.
        /// </summary>
        private readonly Tabulator<Stream>
            tabulator;  // table display of Streams

        public AspectStackOutlineAttribute(Router router)
        {
            this.tabulator = BuildTabulator(router);
        }

        private static Tabulator<Stream> BuildTabulator(Router router)
        {
            // Node and address cells show only the Name part of the decorated string.
            Func<INetDecoratable, string> decorate =
                decoratable => decoratable.ToDecoratedString(DecoratedStringFlags.Name);
            return new Tabulator<Stream>(
                new ColumnDefinition<Stream>("id", stream => stream.RuntimeUid),
                new ColumnDefinition<Stream>("type", GetStreamType),
                new ColumnDefinition<Stream>("node", stream => decorate(stream.NodeID)),
                new ColumnDefinition<Stream>("source",
                    stream => stream.Source == Address.FullyMasked
                        ? string.Empty
                        : decorate(stream.Source)),
                new ColumnDefinition<Stream>("destination",
                    stream => stream.Destination == Address.FullyMasked
                        ? string.Empty
                        : decorate(stream.Destination)),
                ColumnDefinition<Stream>.Build<IStreamsIn>("rx",
                    stream => stream as IStreamsIn,
                    streamsIn => decorate(streamsIn.Rx)),
                ColumnDefinition<Stream>.Build<IStreamsOut>("tx",
                    stream => stream as IStreamsOut,
                    streamsOut => decorate(streamsOut.Tx)),
                new ColumnDefinition<Stream>("usage", stream => stream.UsageCount),
                ColumnDefinition<Stream>.Build<IStreamsIn>("from",
                    stream => stream as IStreamsIn,
                    streamsIn => GetSourceStreamId(streamsIn)),
                ColumnDefinition<Stream>.Build<IStreamsOut>("to",
                    stream => stream as IStreamsOut,
                    streamsOut => GetDestinationStreamIds(router, streamsOut)));
        }

        /// <summary>
        /// The checks run in order and the first match wins; for example, a ThroughStream returns
        /// "-&gt;[]-&gt;". A stream of none of the four types gets an empty label.
        /// </summary>
        private static string GetStreamType(Stream stream)
        {
            if (stream is InternalStream)
                return "[s->d]";
            if (stream is OriginStream)
                return "[s]->";
            if (stream is ThroughStream)
                return "->[]->";
            return stream is TerminalStream ? "->[d]" : string.Empty;
        }

        /// <summary>
        /// Returns null when nothing feeds this stream; otherwise it returns the feeding stream's
        /// RuntimeUid, boxed as object for the cell.
        /// </summary>
        private static object GetSourceStreamId(IStreamsIn streamsIn)
        {
            var sourceStream = RouterStreamExtensions.GetFeedingStream(streamsIn);
            if (sourceStream == null)
                return null;
            return sourceStream.RuntimeUid;
        }

        /// <summary>
        /// Returns null for a null argument or a stream with UsageCount 0, so unused streams skip
        /// the consumer query. Otherwise the consumers' ids are joined with spaces, for example "12
        /// 15".
        /// </summary>
        private static object GetDestinationStreamIds(Router router, IStreamsOut streamsOut)
        {
            if (streamsOut == null)
                return null;
            if ((streamsOut as Stream).UsageCount == 0)
                return null;
            return RouterStreamExtensions.GetConsumers(router, streamsOut)
                .Select(stream => stream.RuntimeUid)
                .AsString(delimiter: " ");
        }

        /// <summary>
        /// If LocalID maps to no known domain, only an error line is printed and no table appears.
        /// </summary>
        public void RegisterTreeNode(StreamingNode node, IEnumerable<Stream> streams)
        {
            var localId = node.LocalID;
            var instance = NetManager.Instance;
            var domain = instance.Domains.GetDomain(new Address(localId));
            if (domain == null)
            {
                Console.WriteLine("Error: no known domain for node with ID {0}.",
                    localId);
                return;
            }

            // The header count and the table both use this null-free array, so the total matches
            // the rows shown.
            var knownStreams = streams.WhereNotNull().ToArray();
            Console.WriteLine("Streams at {0} (total: {1})",
                domain.Name, knownStreams.Length);
            OpenCondition(knownStreams);
        }

        /// <summary>
        /// Tabulates the streams exactly as given, then prints a blank line to separate consecutive
        /// tables.
        /// </summary>
        public void OpenCondition(IEnumerable<Stream> streams)
        {
            Console.WriteLine(this.tabulator.Tabulate(streams));
            Console.WriteLine();
        }
    }
}
