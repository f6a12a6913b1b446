/*
 * Provides the Streams console command, which prints stream tables in one of three modes: one
 * stream by runtime ID, optionally traced along its pathways; the streams of one node named with
 * -n; or the streams of every node. In the node modes, the -i, -o, -h and -e switches pick which
 * stream sets to include, and -t then keeps only streams on a given terminal port. Every table is
 * rendered by a StreamTableWriter that the command creates once and reuses.
 */
using PRIRORA.CmdInterp;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using System.Linq;
using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.RoutingEngine
{
    sealed class StreamQueryCommand
    {
        /// <summary>
        /// These names are used both to declare the arguments in Command and to look up their
        /// values, so a rename must keep the two in step.
        /// </summary>
        const string StreamIdArgument = "streamId";
        const string PathArgument = "path";
        const string NodeNameArgument = "nodeName";
        const string TerminalNumberArgument = "terminalNumber";
        const string InternalArgument = "internal";
        const string OriginatingArgument = "originating";
        const string ThroughArgument = "through";
        const string TerminatingArgument = "terminating";

        readonly PRIRORA.RoutingEngine.IRoutingContext routingContext;
        readonly StreamTableWriter tableWriter;

        public StreamQueryCommand(PRIRORA.RoutingEngine.IRoutingContext routingContext)
        {
            this.routingContext = routingContext;
            tableWriter = new StreamTableWriter(routingContext);
        }

        /// <summary>
        /// Since &amp;&amp; binds tighter than ||, a stream matches when its Rx terminal port or
        /// its Tx terminal port equals the number. For example, with -t 3, a stream that has both
        /// interfaces, with Rx on port 3 and Tx on port 5, is kept. Without -t, the streams pass
        /// through unchanged.
        /// </summary>
        static IEnumerable<Stream> FilterByTerminal(UserArgumentValues args,
                                                    IEnumerable<Stream> streams)
        {
            int terminalNumber;
            return args.GetInt32ValueForArgument(TerminalNumberArgument, out terminalNumber)
                                       ? streams.Where(stream => stream is IStreamsIn && ((IStreamsIn)stream).Rx.Terminal.Port == terminalNumber ||
                                                                 stream is IStreamsOut && ((IStreamsOut)stream).Tx.Terminal.Port == terminalNumber)
                                       : streams;
        }

        /// <summary>
        /// Sets are yielded in a fixed order (internal, originating, through, terminating),
        /// whatever order the switches were typed in.
        /// </summary>
        static IEnumerable<IEnumerable<Stream>> SelectStreamSets(StreamingNode node,
                                                                 UserArgumentValues args)
        {
            if (args.ArgumentIsPresent(InternalArgument))
                yield return node.InternalStreams;

            if (args.ArgumentIsPresent(OriginatingArgument))
                yield return node.OriginStreams;

            if (args.ArgumentIsPresent(ThroughArgument))
                yield return node.ThroughStreams;

            if (args.ArgumentIsPresent(TerminatingArgument))
                yield return node.TerminalStreams;
        }

        static IEnumerable<Stream> GetNodeStreams(StreamingNode node,
                                                  UserArgumentValues args)
        {
            // The sequence is materialised so the number of requested sets can be tested.
            IEnumerable<Stream>[] streamSets = SelectStreamSets(node, args)
                .ToArray();

            // For example, -i -o yields the internal streams followed by the originating ones.
            // With no type switch, node.BuildMemory() is used, which the command help describes as
            // all streams at the node. The terminal filter applies in both cases.
            IEnumerable<Stream> streams = streamSets.Length != 0
                                                    ? streamSets.SelectMany(streamSet => streamSet.ToArray())
                                                    : node.BuildMemory();

            return FilterByTerminal(args,
                                    streams);
        }

        public Cmd Command
        {
            get
            {
                // The stream ID is positional. The other arguments are switches; -n and -t take a
                // value, and -p only has an effect together with a stream ID.
                return new Cmd("Streams", "Query streams; provide no switches to show all streams at node(s) of interest.",
                    Execute,
                    new OptionalArgument(StreamIdArgument, "Runtime ID of any particular stream to display."),
                    new SwitchArgument('p', PathArgument, "Show all streams involved in streaming pathways."),
                    new SwitchValueArgument('n', NodeNameArgument, "Name of a streaming node host to filter by."),
                    new SwitchValueArgument('t', TerminalNumberArgument, "Number of a node's terminal to filter by."),
                    new SwitchArgument('i', InternalArgument, "Show streams that are internal to a node."),
                    new SwitchArgument('o', OriginatingArgument, "Show streams for which the streamed signal originates at a node."),
                    new SwitchArgument('h', ThroughArgument, "Show streams that pass through a node."),
                    new SwitchArgument('e', TerminatingArgument, "Show streams for which the streamed signal terminates at a node.")
                    );
            }
        }

        /// <summary>
        /// The modes are tried in order of precedence. A stream ID wins over -n, so "Streams 12 -n
        /// X" ignores the node, and the type switches only matter in the two node modes.
        /// </summary>
        void Execute(UserArgumentValues args)
        {
            if (TryShowSpecificStream(args))
                return;
                
            if (TryShowNodeStreams(args))
                return;

            ShowAllNodes(args);
        }

        /// <summary>
        /// Returns false only when no stream ID was given. Once an ID is present it returns true
        /// even after printing an error, so Execute does not fall through to the node modes.
        /// </summary>
        bool TryShowSpecificStream(UserArgumentValues args)
        {
            int streamId;
            if (!args.GetInt32ValueForArgument(StreamIdArgument,
                                               out streamId))
                return false;

            Stream stream = ServerEventArgsActivityService.LoadActivity(routingContext, (uint)streamId);
            if (stream == null)
            {
                Console.WriteLine("Failed to find any stream with ID {0}.", streamId);
                return true;
            }

            // With -p, the stream must be an IStreamsOut so its onward pathways can be traced.
            // Each pathway QuoteOptions returns is printed as its own table.
            if (args.ArgumentIsPresent(PathArgument))
            {
                IStreamsOut rootOut = stream as IStreamsOut;
                if (rootOut == null)
                {
                    Console.WriteLine("Specified stream is not valid for tracing onward pathways.");
                    return true;
                }

                IEnumerable<Stream>[] pathways =
                    ServerEventArgsActivityService.QuoteOptions(routingContext, rootOut)
                                                   .ToArray();
                if (pathways.Length == 0)
                {
                    Console.WriteLine("No pathways from stream {0}.", streamId);
                    return true;
                }

                foreach (IEnumerable<Stream> pathway in pathways)
                    tableWriter.ShowStreams(pathway);
            }
            else
                tableWriter.ShowStreams(new[] {stream }.AsEnumerable());
                    
            return true;
        }

        /// <summary>
        /// Like TryShowSpecificStream, this returns true once -n is present, even when resolving
        /// the host or finding the node fails.
        /// </summary>
        bool TryShowNodeStreams(UserArgumentValues args)
        {
            string nodeName;
            if (!args.GetValueForArgument(NodeNameArgument,
                                          out nodeName))
                return false;

            // The name must resolve to a host ID address; any other kind of address is reported as
            // unresolved.
            Address nodeNameAsAddress = routingContext.NetManager.Domains.Resolve(nodeName);
            if (!nodeNameAsAddress.IsHostID)
            {
                Console.WriteLine("Failed to resolve a host from {0}.", nodeName);
                return true;
            }

            StreamingNode node = routingContext.StreamManager.Nodes.Get(nodeNameAsAddress.HostID);
            if (node == null)
            {
                Console.WriteLine("Failed to find a node at host {0}.", nodeName);
                return true;
            }

            tableWriter.ShowNodeStreams(node,
                              GetNodeStreams(node,
                                             args));
            return true;
        }

        /// <summary>
        /// Each node returned by BuildMemory on the routing context gets its own table, built with
        /// the same switch and terminal filtering as the -n mode.
        /// </summary>
        private void ShowAllNodes(UserArgumentValues args)
        {
            foreach (StreamingNode node in ServerEventArgsActivityService.BuildMemory(this.routingContext))
            {
                StreamingNode thisNode = node;
                this.tableWriter.ShowNodeStreams(node,
                                   GetNodeStreams(thisNode,
                                                  args));
            }
        }
    }
}
