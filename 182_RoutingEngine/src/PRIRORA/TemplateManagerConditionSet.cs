/*
 * Prints the streams of a streaming node as a console table. The constructor builds one tabulator
 * that is reused for every print. Its columns show each stream's id, a type marker, node, source
 * and destination, rx and tx, usage count, and the uids of linked upstream and downstream streams.
 * GenerateToolbar looks up the node's domain, drops null streams, and prints a header with the
 * count before InsertBuilder prints the table. InsertBuilder can also be called directly with any
 * sequence of streams.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using Console = System.Console;
using OutputFormatting = PRIRORA.CmdInterp.OutputFormatting;

namespace PRIRORA {
    namespace RoutingEngine {
        internal class TemplateManagerConditionSet {
            private readonly NetManager mNetMan;
            /// <summary>
            /// The tabulator is built once, and its column lambdas capture the routing context, so
            /// later prints use that context's current state.
            /// </summary>
            private readonly OutputFormatting.Tabulator<Stream> mStreamsTabulator;

            public TemplateManagerConditionSet( IRoutingContext routingContext ) {
                mNetMan = routingContext.NetManager;
                mStreamsTabulator = BuildStreamsTabulator( routingContext );
            }

            private static OutputFormatting.Tabulator<Stream> BuildStreamsTabulator( IRoutingContext routingContext ) {
                var netman = routingContext.NetManager;
                // This helper renders any decoratable value with labels only, and several columns
                // share it to keep their formatting consistent.
                Func<INetDecoratable, string> wstr = decoratable => decoratable.ToDecoratedString( netman, DecoratedStringFlags.LabelsOnly );
                // The columns appear in the order given here. Source and destination are left
                // blank when the address equals Address.FullyMasked. The rx, tx, from and to
                // columns cast the stream to IStreamsIn or IStreamsOut, and that cast yields null
                // for a stream that does not implement the interface. The "to" column also passes
                // the routing context so it can look up downstream streams.
                return new OutputFormatting.Tabulator<Stream>(
                                             new OutputFormatting.ColumnDefinition<Stream>( "id",
                                                                                            stream =>
                                                                                             stream.RuntimeUid ),
                                             new OutputFormatting.ColumnDefinition<Stream>( "type",
                                                                                            stream => SignalingTypeString( stream ) ),
                                             new OutputFormatting.ColumnDefinition<Stream>( "node",
                                                                                            stream =>
                                                                                             wstr( stream.NodeID ) ),
                                             new OutputFormatting.ColumnDefinition<Stream>( "source",
                                                                                            stream =>
                                                                                             stream.Source != Address.FullyMasked
                                                                                              ? wstr( stream.Source )
                                                                                              : string.Empty ),
                                             new OutputFormatting.ColumnDefinition<Stream>( "destination",
                                                                                            stream =>
                                                                                             stream.Destination != Address.FullyMasked
                                                                                              ? wstr( stream.Destination )
                                                                                              : string.Empty ),
                                             OutputFormatting.ColumnDefinition<Stream>.Build<IStreamsIn>( "rx",
                                                                                                          stream => stream as IStreamsIn,
                                                                                                          nextInStream => wstr( nextInStream.Rx ),
                                                                                                          null ),
                                             OutputFormatting.ColumnDefinition<Stream>.Build<IStreamsOut>( "tx",
                                                                                                           stream => stream as IStreamsOut,
                                                                                                           nextOutStream => wstr( nextOutStream.Tx ),
                                                                                                           null ),
                                             new OutputFormatting.ColumnDefinition<Stream>( "usage",
                                                                                            stream =>
                                                                                             stream.UsageCount ),
                                             OutputFormatting.ColumnDefinition<Stream>.Build<IStreamsIn>( "from",
                                                                                                          stream => stream as IStreamsIn,
                                                                                                          nextInStream =>
                                                                                                           PreviousStreamUid(
                                                                                                                             nextInStream ),
                                                                                                          null
                                                                    ),
                                             OutputFormatting.ColumnDefinition<Stream>.Build<IStreamsOut>( "to",
                                                                                                           stream => stream as IStreamsOut,
                                                                                                           nextOutStream =>
                                                                                                            NextStreamUids(
                                                                                                                           routingContext,
                                                                                                                           nextOutStream ),
                                                                                                           null
                                                                    )
                                            );
            }

            /// <summary>
            /// The first matching type test decides the marker, and any other stream subtype gets
            /// an empty string.
            /// </summary>
            private static string SignalingTypeString( Stream stream ) {
                if( stream is InternalStream ) {
                    return "[s->d]";
                }
                if( stream is OriginStream ) {
                    return "[s]->";
                }
                if( stream is ThroughStream ) {
                    return "->[]->";
                }
                if( stream is TerminalStream ) {
                    return "->[d]";
                }
                return string.Empty;
            }

            /// <summary>
            /// The result is boxed as object so that null can be returned when DeployCommand finds
            /// no stream. Otherwise the found stream's runtime uid is returned.
            /// </summary>
            private static object PreviousStreamUid( IStreamsIn nextInStream ) {
                var node = FormManagerConditionSet.DeployCommand( nextInStream );
                return node == null
                        ? null
                        : (object)node.RuntimeUid;
            }

            /// <summary>
            /// This returns null when the stream is null or its usage count is 0. Otherwise it
            /// selects the runtime uids of the streams returned by AttachDialog and joins them into
            /// one string with AsString.
            /// </summary>
            private static object NextStreamUids( IRoutingContext routingContext, IStreamsOut nextOutStream ) {
                if( nextOutStream == null ) {
                    return null;
                }
                var stream = nextOutStream as Stream;
                return stream.UsageCount == 0
                        ? null
                        : FormManagerConditionSet.AttachDialog(
                                                 routingContext,
                                                 nextOutStream )
                                 .Select( t => t.RuntimeUid )
                                 .AsString( false, false, " " );
            }

            public void GenerateToolbar( StreamingNode streamingNode, IEnumerable<Stream> nodeStreams ) {
                var hostID = streamingNode.LocalID;
                // The node's LocalID is wrapped in an Address to look up its domain. When no
                // domain is found, an error is printed and no table is shown.
                var domain = mNetMan.Domains.GetDomain( new Address( hostID ) );
                if( domain == null ) {
                    Console.WriteLine( "Error: no known domain for node with ID {0}.", hostID );
                    return;
                }
                // Null entries are removed and the rest are copied into an array, so the total in
                // the header matches the rows passed to the table.
                var streams = nodeStreams.WhereNotNull()
                                             .ToArray();
                Console.WriteLine( "Streams at {0} (total: {1})",
                                  domain.Name,
                                  streams.Length );

                InsertBuilder( streams );
            }

            public void InsertBuilder( IEnumerable<Stream> streams ) {
                Console.WriteLine( mStreamsTabulator.Tabulate( streams, false ) );
                // The blank line separates this table from any output that follows.
                Console.WriteLine();
            }
        }
    }
}
