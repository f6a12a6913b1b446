/*
 * Formats streams as console tables. The constructor builds one Tabulator whose column functions
 * capture the routing context, so address decoration and upstream and downstream lookups run as
 * each row is rendered. ListProcess prints a heading with the node's domain name and a count, then
 * hands the streams to JoinVector, which prints the table and a blank line.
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
    internal class IconManagerMemoryResolver
    {
        private readonly NetManager netManager;
        private readonly Tabulator<Stream> tabulator;

        public IconManagerMemoryResolver(IRoutingContext context)
        {
            netManager = context.NetManager;
            tabulator = InitializeTabulator(context);
        }

        private static Tabulator<Stream> InitializeTabulator(IRoutingContext context)
        {
            var netManager = context.NetManager;

            string ResolveAddress(INetDecoratable decoratable) => 
                decoratable.ToDecoratedString(netManager, DecoratedStringFlags.NoPort);

            return new Tabulator<Stream>(
                new ColumnDefinition<Stream>("id", x => x.RuntimeUid),
                new ColumnDefinition<Stream>("type", GetStreamType),
                new ColumnDefinition<Stream>("node", x => ResolveAddress(x.NodeID)),
                new ColumnDefinition<Stream>("source", x => x.Source == Address.FullyMasked ? "" : ResolveAddress(x.Source)),
                new ColumnDefinition<Stream>("destination", x => x.Destination == Address.FullyMasked ? "" : ResolveAddress(x.Destination)),
                ColumnDefinition<Stream>.Build<IStreamsIn>("rx", x => x as IStreamsIn, x => ResolveAddress(x.Rx), null),
                ColumnDefinition<Stream>.Build<IStreamsOut>("tx", x => x as IStreamsOut, x => ResolveAddress(x.Tx), null),
                new ColumnDefinition<Stream>("usage", x => x.UsageCount),
                ColumnDefinition<Stream>.Build<IStreamsIn>("from", x => x as IStreamsIn, GetSourceStreamID, null),
                ColumnDefinition<Stream>.Build<IStreamsOut>("to", x => x as IStreamsOut, x => GetDestinationStreams(context, x), null)
            );
        }

        /// <summary>
        /// Gives each of the four stream classes a short arrow-diagram label; any other Stream
        /// subtype gets an empty type cell.
        /// </summary>
        private static string GetStreamType(Stream stream) =>
            stream is InternalStream ? "[s->d]" :
            stream is OriginStream   ? "[s]->"  :
            stream is ThroughStream  ? "->[]->" :
            stream is TerminalStream ? "->[d]"  :
            string.Empty;

        private static object GetSourceStreamID(IStreamsIn streamsIn) =>
            PackageTableMemoryResolver.CheckPath(streamsIn)?.RuntimeUid;

        /// <summary>
        /// A stream whose usage count is zero skips the lookup and shows nothing. Otherwise the
        /// downstream runtime UIDs are joined with single spaces, so streams 4 and 9 give "4 9".
        /// </summary>
        private static object GetDestinationStreams(IRoutingContext context, IStreamsOut streamsOut) =>
            streamsOut == null || (streamsOut as Stream).UsageCount == 0
                ? (object) null
                : PackageTableMemoryResolver.CopyResource(context, streamsOut).Select(s => s.RuntimeUid).AsString(false, false, " ");

        public void ListProcess(StreamingNode node, IEnumerable<Stream> streams)
        {
            var nodeID = node.LocalID;

            // Without a known domain the heading has no name, so the error is printed and no table
            // follows.
            var optNode = netManager.Domains.GetDomain(new Address(nodeID));
            if (optNode == null)
            {
                Console.WriteLine("Error: no known domain for node with ID {0}.", nodeID);
                return;
            }

            // Null entries are dropped and the sequence is materialised once, so the printed total
            // matches the rows tabulated.
            var allStreams = streams.WhereNotNull().ToArray();
            Console.WriteLine("Streams at {0} (total: {1})", optNode.Name, allStreams.Length);

            JoinVector(allStreams);
        }

        public void JoinVector(IEnumerable<Stream> streams)
        {
            Console.WriteLine(tabulator.Tabulate(streams, false));
            Console.WriteLine();
        }
    }
}
