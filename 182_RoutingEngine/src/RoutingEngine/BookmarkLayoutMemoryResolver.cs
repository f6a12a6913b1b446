/*
 * Implements the Streams query command, which lists streaming components by runtime ID, by the
 * node hosting them, or across every node. Execute tries the stream-ID path first, then the
 * node-name path, and otherwise falls back to all nodes. Each path returns true once it has
 * handled the request, even when it only printed an error, so a later path runs only when the
 * earlier path's selecting argument is absent. Category and terminal switches become a stream
 * sequence in FilterStreams. All tables are printed by one IconManagerMemoryResolver held by the
 * resolver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine
{
    internal sealed class BookmarkLayoutMemoryResolver
    {
        /// <summary>
        /// Argument names are shared by the command definition and the lookups, so one constant
        /// keeps both in step.
        /// </summary>
        private const string StreamID = "streamId";
        private const string Pathway = "path";
        private const string Node = "nodeName";
        private const string Terminal = "terminalNumber";
        private const string Internal = "internal";
        private const string Originating = "originating";
        private const string Through = "through";
        private const string Terminating = "terminating";

        private readonly IRoutingContext context;
        private readonly IconManagerMemoryResolver streamDisplay;

        public BookmarkLayoutMemoryResolver(IRoutingContext context)
        {
            this.context = context;
            streamDisplay = new IconManagerMemoryResolver(context);
        }

        public Cmd CheckAddin
        {
            get
            {
                return new Cmd(
                    "Streams",
                    "Query streams; provide no switches to show all streams at node(s) of interest.",
                    Execute,
                    new OptionalArgument(StreamID, "Runtime ID of any particular stream to display."),
                    new SwitchArgument('p', Pathway, "Show all streams involved in streaming pathways."),
                    new SwitchValueArgument('n', Node, "Name of a streaming node host to filter by."),
                    new SwitchValueArgument('t', Terminal, "Number of a node's terminal to filter by."),
                    new SwitchArgument('i', Internal, "Show streams that are internal to a node."),
                    new SwitchArgument('o', Originating, "Show streams for which the streamed signal originates at a node."),
                    new SwitchArgument('h', Through, "Show streams that pass through a node."),
                    new SwitchArgument('e', Terminating, "Show streams for which the streamed signal terminates at a node.")
                );
            }
        }

        private void Execute(UserArgumentValues args)
        {
            // A supplied stream ID takes precedence over -n, so the node name and every category
            // and -t switch are ignored when both are given.
            if (ExecuteStreamFilter(args)) return;
            if (ExecuteNodeFilter(args)) return;

            ExecuteFallback(args);
        }

        private bool ExecuteStreamFilter(UserArgumentValues args)
        {
            int streamID;

            if (!args.GetInt32ValueForArgument(StreamID, out streamID)) return false;

            var stream = PackageTableMemoryResolver.LoadEditor(context, (uint) streamID);
            if (stream is null)
            {
                Console.WriteLine("Failed to find any stream with ID {0}.", streamID);
                return true;
            }

            // With -p the stream must implement IStreamsOut, and each pathway found from it is
            // printed as its own table rather than one merged list.
            if (args.ArgumentIsPresent(Pathway))
            {
                if (!(stream is IStreamsOut streamsOut))
                {
                    Console.WriteLine("Specified stream is not valid for tracing onward pathways.");
                    return true;
                }

                var pathways = PackageTableMemoryResolver.ExtractComponent(context, streamsOut).ToArray();
                if (pathways.Length == 0)
                {
                    Console.WriteLine("No pathways from stream {0}.", streamID);
                    return true;
                }

                foreach (var pathway in pathways)
                    streamDisplay.JoinVector(pathway);
            }
            else
            {
                // Without -p the single stream is wrapped in a one-element sequence so the same
                // table printer can be used.
                streamDisplay.JoinVector(new[] { stream }.AsEnumerable());
            }

            return true;
        }

        private bool ExecuteNodeFilter(UserArgumentValues args)
        {
            if (!args.GetValueForArgument(Node, out var nodeName)) return false;

            var address = context.NetManager.Domains.Resolve(nodeName);

            // Only a name that resolves to a host ID is accepted; any other address kind is
            // reported and ends the command.
            if (!address.IsHostID)
            {
                Console.WriteLine("Failed to resolve a host from {0}.", nodeName);
                return true;
            }

            var node = context.StreamManager.Nodes.Get(address.HostID);
            if (node is null)
            {
                Console.WriteLine("Failed to find a node at host {0}.", nodeName);
                return true;
            }

            streamDisplay.ListProcess(node, FilterStreams(node, args));

            return true;
        }

        /// <summary>
        /// Runs when neither a stream ID nor a node name was given, printing one table per node
        /// with the same switch filtering applied to each.
        /// </summary>
        private void ExecuteFallback(UserArgumentValues args)
        {
            foreach (var node in PackageTableMemoryResolver.ProcessIcon(context))
                streamDisplay.ListProcess(node, FilterStreams(node, args));
        }

        /// <summary>
        /// Yields one of the node's stream collections for each category switch present, always in
        /// the order internal, originating, through, terminating, so -e -i lists internal streams
        /// before terminating ones.
        /// </summary>
        private static IEnumerable<IEnumerable<Stream>> EnumerateFilteredStreamHolders(StreamingNode node, UserArgumentValues args)
        {
            if (args.ArgumentIsPresent(Internal))
                yield return node.InternalStreams;

            if (args.ArgumentIsPresent(Originating))
                yield return node.OriginStreams;

            if (args.ArgumentIsPresent(Through))
                yield return node.ThroughStreams;

            if (args.ArgumentIsPresent(Terminating))
                yield return node.TerminalStreams;
        }

        private static IEnumerable<Stream> FilterStreams(StreamingNode node, UserArgumentValues args)
        {
            var enumeration = EnumerateFilteredStreamHolders(node, args).ToArray();

            // No category switch means no restriction, so all of the node's streams are used;
            // otherwise the chosen collections are concatenated, each copied to an array when
            // enumerated.
            IEnumerable<Stream> filtered = enumeration.Length == 0
                ? StreamingNodeExtensions.ProcessIcon(node)
                : enumeration.SelectMany(e => e.ToArray());

            // The -t filter narrows whichever set was chosen: a stream passes when its receive
            // terminal port or its send terminal port equals the number. With -t 3, a stream
            // implementing both interfaces passes if either side is on port 3.
            if (args.GetInt32ValueForArgument(Terminal, out var terminalNumber))
            {
                filtered = filtered.Where(
                    x =>
                        x is IStreamsIn streamsIn && streamsIn.Rx.Terminal.Port == terminalNumber ||
                        x is IStreamsOut streamsOut && streamsOut.Tx.Terminal.Port == terminalNumber
                );
            }

            return filtered;
        }
    }
}
