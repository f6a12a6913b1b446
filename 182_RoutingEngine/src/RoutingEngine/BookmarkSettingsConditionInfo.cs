/*
 * Builds the "Streams" console command and answers it in one of three ways: a single stream by
 * runtime ID (optionally expanded into the pathways leading on from it), the streams at one named
 * node, or the streams at every node. The handler tries these in that order, and the first one
 * whose argument is present handles the command. For node displays, the set switches pick which of
 * the node's stream collections to show, and the terminal filter is applied last. All output goes
 * through one TeltanexQueueConditionInfo that is created with the instance and reused by every
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using IRoutingContext = PRIRORA.RoutingEngine.IRoutingContext;
using StreamingNode = PRIRORA.RoutingEngine.Streaming.StreamingNode;
using StreamingNodeExtensions = PRIRORA.RoutingEngine.Streaming.StreamingNodeExtensions;
using Stream = PRIRORA.RoutingEngine.Streaming.Stream;
using IStreamsOut = PRIRORA.RoutingEngine.Streaming.IStreamsOut;
using IStreamsIn = PRIRORA.RoutingEngine.Streaming.IStreamsIn;

namespace PRIRORA.RoutingEngine
{
    internal sealed class BookmarkSettingsConditionInfo
    {
        private readonly IRoutingContext       router;
        /// <summary>
        /// Built once in the constructor from the same router, so every query made through this
        /// instance prints with the same column layout.
        /// </summary>
        private readonly TeltanexQueueConditionInfo streamTabulator;

        public BookmarkSettingsConditionInfo(IRoutingContext router)
        {
            this.router     = router;
            streamTabulator = new TeltanexQueueConditionInfo(router);
        }

        /// <summary>
        /// If no terminal number is given, or it does not parse as an Int32, the streams come back
        /// unchanged. Otherwise a stream is kept when its Rx terminal port or its Tx terminal port
        /// equals the number, so a stream that implements both interfaces matches through either
        /// side. The query is lazy and runs only when the tabulator enumerates it.
        /// </summary>
        private static IEnumerable<Stream> FilterByTerminal(UserArgumentValues args, IEnumerable<Stream> streams)
        {
            int terminalNumber;
            
            if (!args.GetInt32ValueForArgument(TerminalNumberArg, out terminalNumber))
                return streams;

            return from stream in streams
                   where stream is IStreamsIn && ((IStreamsIn)stream).Rx.Terminal.Port == terminalNumber
                      || stream is IStreamsOut && ((IStreamsOut)stream).Tx.Terminal.Port == terminalNumber
                         select stream;
        }

        /// <summary>
        /// Yields the chosen collections in a fixed order: internal, originating, through,
        /// terminating. Switches that are absent are skipped, so "-o -e" yields the origin streams
        /// and then the terminal streams.
        /// </summary>
        private static IEnumerable<IEnumerable<Stream>> GetSelectedStreamSets(StreamingNode node, UserArgumentValues args)
        {
            if (args.ArgumentIsPresent(InternalArg))
                yield return node.InternalStreams;

            if (args.ArgumentIsPresent(OriginatingArg))
                yield return node.OriginStreams;

            if (args.ArgumentIsPresent(ThroughArg))
                yield return node.ThroughStreams;

            if (args.ArgumentIsPresent(TerminatingArg))
                yield return node.TerminalStreams;
        }

        private static IEnumerable<Stream> GetStreamsToShow(StreamingNode node, UserArgumentValues args)
        {
            // Materialised so that the count can be checked; the iterator itself would otherwise
            // stay lazy.
            var streamSets = GetSelectedStreamSets(node, args).ToArray();

            // When at least one set switch is present, the chosen sets are flattened in the order
            // above. When none is present, StreamingNodeExtensions.ProcessPlugin(node) supplies
            // the streams instead.
            var streams = streamSets.Length != 0
                              ? streamSets.SelectMany(streamSet => streamSet.ToArray())
                              : StreamingNodeExtensions.ProcessPlugin(node);

            // The terminal filter applies on both branches, so "-t" also narrows the fallback set.
            return FilterByTerminal(args, streams);
        }

        /// <summary>
        /// These names are used both in the Cmd definition and in the argument lookups, so the two
        /// must stay identical for a lookup to find its value.
        /// </summary>
        private const string StreamIdArg       = "streamId";
        private const string PathArg           = "path";
        private const string NodeNameArg       = "nodeName";
        private const string TerminalNumberArg = "terminalNumber";
        private const string InternalArg       = "internal";
        private const string OriginatingArg    = "originating";
        private const string ThroughArg        = "through";
        private const string TerminatingArg    = "terminating";

        /// <summary>
        /// Returns a new Cmd on every get. streamId is positional and optional. The nodeName and
        /// terminalNumber switches take a value, while the other switches are plain flags.
        /// </summary>
        public Cmd ClosePage
        {
            get
            {
                return new Cmd(
                    heading: "Streams",
                    description: "Query streams; provide no switches to show all streams at node(s) of interest.",
                    handler: HandleStreamsCmd,
                    arguments: new Argument[]
                    {
                        new OptionalArgument(
                            name: StreamIdArg,
                            description: "Runtime ID of any particular stream to display."),

                        new SwitchArgument(
                            abbreviation: 'p',
                            name: PathArg,
                            description: "Show all streams involved in streaming pathways."),

                        new SwitchValueArgument(
                            abbreviation: 'n',
                            name: NodeNameArg,
                            description: "Name of a streaming node host to filter by."),

                        new SwitchValueArgument(
                            abbreviation: 't',
                            name: TerminalNumberArg,
                            description: "Number of a node's terminal to filter by."),

                        new SwitchArgument(
                            abbreviation: 'i',
                            name: InternalArg,
                            description: "Show streams that are internal to a node."),

                        new SwitchArgument(
                            abbreviation: 'o',
                            name: OriginatingArg,
                            description: "Show streams for which the streamed signal originates at a node."),

                        new SwitchArgument(
                            abbreviation: 'h',
                            name: ThroughArg,
                            description: "Show streams that pass through a node."),

                        new SwitchArgument(
                            abbreviation: 'e',
                            name: TerminatingArg,
                            description: "Show streams for which the streamed signal terminates at a node.")
                    });
            }
        }

        /// <summary>
        /// The order sets the precedence. A stream ID overrides every other argument except the
        /// path switch. A node name uses the set switches and the terminal switch. With neither,
        /// every node is listed.
        /// </summary>
        private void HandleStreamsCmd(UserArgumentValues args)
        {
            if (TryShowStreamById(args))
                return;

            if (TryShowStreamsAtNode(args))
                return;

            ShowStreamsAtAllNodes(args);
        }

        /// <summary>
        /// Returns false only when the stream ID is absent or not an Int32. Every other outcome,
        /// including a lookup that finds nothing, returns true so that no other display mode runs.
        /// </summary>
        private bool TryShowStreamById(UserArgumentValues args)
        {
            int streamId;
            
            if (!args.GetInt32ValueForArgument(StreamIdArg, out streamId))
                return false;

            // The cast to uint wraps negative input, so an ID of -1 is looked up as 4294967295.
            var stream = OutlineTypeConditionInfo.ReplaceControl(router, (uint)streamId);
            
            if (stream == null)
            {
                Console.WriteLine("Failed to find any stream with ID {0}.", streamId);
                return true;
            }

            // Pathways can only be traced from a stream implementing IStreamsOut. Each pathway
            // that CheckMenu returns is printed as its own table.
            if (args.ArgumentIsPresent(PathArg))
            {
                var streamsOut = stream as IStreamsOut;
                
                if (streamsOut == null)
                {
                    Console.WriteLine("Specified stream is not valid for tracing onward pathways.");
                    return true;
                }

                // Materialised so that an empty result can be reported before anything is printed.
                var paths = OutlineTypeConditionInfo.CheckMenu(router, streamsOut).ToArray();
                
                if (paths.Length == 0)
                {
                    Console.WriteLine("No pathways from stream {0}.", streamId);
                    return true;
                }

                foreach (var path in paths)
                    streamTabulator.CheckSelection(path);
            }
            else
            {
                // Without the path switch, the stream is shown as a one-row table.
                streamTabulator.CheckSelection(new[] { stream }.AsEnumerable());
            }

            return true;
        }

        /// <summary>
        /// Returns false only when no node name is given. Failures to resolve the name or to find
        /// the node are printed and still return true.
        /// </summary>
        private bool TryShowStreamsAtNode(UserArgumentValues args)
        {
            string nodeName;

            if (!args.GetValueForArgument(NodeNameArg, out nodeName))
                return false;

            var address = router.NetManager.Domains.Resolve(nodeName);
            
            // The name must resolve to a host address, because the node lookup below is keyed by
            // host ID.
            if (!address.IsHostID)
            {
                Console.WriteLine("Failed to resolve a host from {0}.", nodeName);
                return true;
            }

            var node = router.StreamManager.Nodes.Get(address.HostID);
            
            if (node == null)
            {
                Console.WriteLine("Failed to find a node at host {0}.", nodeName);
                return true;
            }

            // The stream sequence is passed lazily; NavigateLine drops nulls and counts what
            // remains before printing.
            streamTabulator.NavigateLine(node, GetStreamsToShow(node, args));
            return true;
        }

        /// <summary>
        /// Prints a header and a table for each node that OutlineTypeConditionInfo.ProcessPlugin
        /// returns. A node without a known domain prints an error line, and the loop carries on.
        /// </summary>
        private void ShowStreamsAtAllNodes(UserArgumentValues args)
        {
            foreach (var node in OutlineTypeConditionInfo.ProcessPlugin(router))
            {
                var n = node;
                streamTabulator.NavigateLine(node, GetStreamsToShow(n, args));
            }
        }
    }
}
