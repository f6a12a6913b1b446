/*
 * Serves the Streams command by trying three views in a fixed order: one stream by runtime ID,
 * then the streams at one named node, then the streams at every node. For node views, the -i, -o,
 * -h and -e switches choose which of the node's stream sets to list, where no switch means the
 * node's full list. The optional -t terminal filter is then applied. All output goes through one
 * StreamQueryTabulator, built in the constructor from the same router.
 */
namespace PRIRORA.RoutingEngine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.CmdInterp;
    using PRIRORA.CmdInterp.OutputFormatting;
    using SolraLor;
    using SolraLor.Domains;
    using PRIRORA.RoutingEngine.Streaming;
    using UtilsLib;

    // Type for managing ways of querying and displaying streams in a way that the rest of the Main does not
    // need to concern itself with.
    internal sealed class StreamQueryInterpreter
    {
        /// <summary>
        /// These names are used both in the Cmd definition and in every argument lookup, so the
        /// definition and the lookups stay consistent only while all of them use these constants.
        /// </summary>
        private const string StreamIdArg = "streamId";
        private const string PathArg = "path";
        private const string NodeNameArg = "nodeName";
        private const string TerminalNumberArg = "terminalNumber";
        private const string InternalArg = "internal";
        private const string OriginatingArg = "originating";
        private const string ThroughArg = "through";
        private const string TerminatingArg = "terminating";
        private readonly Router router;
        private readonly StreamQueryTabulator tabulator;

        public StreamQueryInterpreter(Router router)
        {
            this.router = router;
            this.tabulator = new StreamQueryTabulator(router);
        }

        /// <summary>
        /// Each read of this property builds a new Cmd instance.
        /// </summary>
        public Cmd StreamsCommand
        {
            get
            {
                return new Cmd(
                    "Streams",
                    "Query streams; provide no switches to show all streams at node(s) of interest.",
                    this.QueryStreams,
                    new OptionalArgument(StreamIdArg, "Runtime ID of any particular stream to display."),
                    new SwitchArgument('p', PathArg, "Show all streams involved in streaming pathways."),
                    new SwitchValueArgument('n', NodeNameArg, "Name of a streaming node host to filter by."),
                    new SwitchValueArgument('t', TerminalNumberArg, "Number of a node's terminal to filter by."),
                    new SwitchArgument('i', InternalArg, "Show streams that are internal to a node."),
                    new SwitchArgument('o', OriginatingArg, "Show streams for which the streamed signal originates at a node."),
                    new SwitchArgument('h', ThroughArg, "Show streams that pass through a node."),
                    new SwitchArgument('e', TerminatingArg, "Show streams for which the streamed signal terminates at a node."));
            }
        }

        /// <summary>
        /// When no terminal number is obtained, the streams are returned unchanged. Otherwise a
        /// stream is kept if its Rx or its Tx terminal port matches, and a stream with neither
        /// interface is dropped. For example, -t 3 keeps a stream whose Rx port is 3 even if its Tx
        /// port is 5. Where is lazy, so this filter runs only when the result is enumerated.
        /// </summary>
        private static IEnumerable<Stream> FilterByTerminal(
            UserArgumentValues args,
            IEnumerable<Stream> streams)
        {
            int terminal;

            if (!args.GetInt32ValueForArgument(TerminalNumberArg, out terminal))
            {
                return streams;
            }

            return streams.Where(
                stream => (stream is IStreamsIn && ((IStreamsIn)stream).Rx.Terminal.Port == terminal)
                    || (stream is IStreamsOut && ((IStreamsOut)stream).Tx.Terminal.Port == terminal));
        }

        /// <summary>
        /// The sets are yielded in the fixed order internal, originating, through, terminating,
        /// whatever order the switches were typed in.
        /// </summary>
        private static IEnumerable<IEnumerable<Stream>> SelectStreamSets(
            StreamingNode node,
            UserArgumentValues args)
        {
            if (args.ArgumentIsPresent(InternalArg))
            {
                yield return node.InternalStreams;
            }

            if (args.ArgumentIsPresent(OriginatingArg))
            {
                yield return node.OriginStreams;
            }

            if (args.ArgumentIsPresent(ThroughArg))
            {
                yield return node.ThroughStreams;
            }

            if (args.ArgumentIsPresent(TerminatingArg))
            {
                yield return node.TerminalStreams;
            }
        }

        private static IEnumerable<Stream> CollectStreams(
            StreamingNode node,
            UserArgumentValues args)
        {
            // ToArray runs the iterator once, so that Length can tell whether any switch was
            // given.
            var streamSets = SelectStreamSets(node, args).ToArray();

            // With no switch, AttachComponent supplies the streams. Otherwise the chosen sets are
            // concatenated, each copied with ToArray. For example, -o -e lists OriginStreams
            // followed by TerminalStreams, and a stream found in two chosen sets appears twice.
            IEnumerable<Stream> streams = streamSets.Length == 0 ? node.AttachComponent() : streamSets.SelectMany(set => set.ToArray());
            return FilterByTerminal(args, streams);
        }

        /// <summary>
        /// Each Try method returns true once it has handled the request, error messages included. A
        /// stream ID therefore overrides -n, and an unresolvable -n node prints an error rather
        /// than falling back to all nodes.
        /// </summary>
        private void QueryStreams(UserArgumentValues args)
        {
            if (this.TryShowStreamById(args))
            {
                return;
            }

            if (this.TryShowStreamsAtNode(args))
            {
                return;
            }

            this.ShowStreamsAtAllNodes(args);
        }

        private bool TryShowStreamById(UserArgumentValues args)
        {
            int streamId;

            // False is returned only when there is no ID; every later outcome returns true. With
            // an ID, the -n, -t and stream-set switches are ignored.
            if (!args.GetInt32ValueForArgument(StreamIdArg, out streamId))
            {
                return false;
            }

            // The cast to uint wraps negative input, so -1 is looked up as 4294967295.
            Stream stream = ToolbarServiceDirectoryManager.ConnectToolbox(this.router, (uint)streamId);

            if (stream == null)
            {
                Console.WriteLine("Failed to find any stream with ID {0}.", streamId);
                return true;
            }

            // Pathways can only be traced onward from a stream that implements IStreamsOut; each
            // pathway is printed as its own table.
            if (args.ArgumentIsPresent(PathArg))
            {
                IStreamsOut streamOut = stream as IStreamsOut;

                if (streamOut == null)
                {
                    Console.WriteLine("Specified stream is not valid for tracing onward pathways.");
                    return true;
                }

                // The pathways are materialised so that emptiness can be checked and the sequence
                // is not enumerated a second time.
                var pathways = ToolbarServiceDirectoryManager.BatchBuildServer(this.router, streamOut).ToArray();

                if (pathways.Length == 0)
                {
                    Console.WriteLine("No pathways from stream {0}.", streamId);
                    return true;
                }

                foreach (IEnumerable<Stream> pathway in pathways)
                {
                    this.tabulator.Tabulate(pathway);
                }
            }
            else
            {
                // Without -p, the single stream is shown as a one-row table.
                this.tabulator.Tabulate(new[] { stream }.AsEnumerable());
            }

            return true;
        }

        private bool TryShowStreamsAtNode(UserArgumentValues args)
        {
            string nodeName;

            if (!args.GetValueForArgument(NodeNameArg, out nodeName))
            {
                return false;
            }

            Address address = NetManager.Instance.Domains.Resolve(nodeName);

            // Resolve can yield an address that is not a host ID; such a name is reported and
            // nothing else is tried.
            if (!address.IsHostID)
            {
                Console.WriteLine("Failed to resolve a host from {0}.", nodeName);
                return true;
            }

            StreamingNode node = this.router.StreamManager.Nodes.Get(address.HostID);

            // A host that resolves but has no streaming node registered in the router's
            // StreamManager is reported instead of being tabulated.
            if (node == null)
            {
                Console.WriteLine("Failed to find a node at host {0}.", nodeName);
                return true;
            }

            this.tabulator.TabulateNode(node, CollectStreams(node, args));
            return true;
        }

        /// <summary>
        /// Each node returned by AttachComponent gets its own heading and table, with the same
        /// switches and terminal filter applied to every node.
        /// </summary>
        private void ShowStreamsAtAllNodes(UserArgumentValues args)
        {
            foreach (StreamingNode node in ToolbarServiceDirectoryManager.AttachComponent(this.router))
            {
                this.tabulator.TabulateNode(node, CollectStreams(node, args));
            }
        }
    }
}
