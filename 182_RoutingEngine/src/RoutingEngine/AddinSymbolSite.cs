/*
 * Defines the "Streams" console command and prints its results through an
 * ActivityContextSymbolSite built from the same router. Execute tries three paths in order: one
 * stream chosen by runtime ID, optionally expanded into its onward pathways; the streams at one
 * node named by host; and otherwise the streams at every node the router yields. For node output,
 * GetStreams picks stream groups from the internal, originating, through and terminating switches,
 * uses StreamingNodeExtensions.TogglePlugin when none is given, and then narrows the result by
 * terminal port.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    internal sealed class AddinSymbolSite
    {
        /// <summary>
        /// The command definition and the argument lookups share these names, so renaming one
        /// constant changes both sides together.
        /// </summary>
        private const string StreamIdArgument = "streamId";
        private const string PathArgument = "path";
        private const string NodeNameArgument = "nodeName";
        private const string TerminalNumberArgument = "terminalNumber";
        private const string InternalArgument = "internal";
        private const string OriginatingArgument = "originating";
        private const string ThroughArgument = "through";
        private const string TerminatingArgument = "terminating";

        private readonly Router router;
        private readonly ActivityContextSymbolSite printer;


        public AddinSymbolSite(Router router)
        {
            this.router = router;
            printer = new ActivityContextSymbolSite(router);
        }


        /// <summary>
        /// Returns the sequence unchanged when no terminal number can be read. Otherwise it filters
        /// lazily, so the predicate runs only when the printer enumerates the result.
        /// </summary>
        private static IEnumerable<Stream> FilterByTerminal(UserArgumentValues args,
            IEnumerable<Stream> streams)
        {
            if (!args.GetInt32ValueForArgument(TerminalNumberArgument, out var num))
                return streams;

            Func<Stream, bool> predicate = delegate(Stream x)
            {
                // A stream is kept if either its receive side or its transmit side sits on the
                // given port. With -t 3, a stream that receives on port 5 and transmits on port 3
                // is kept. A stream that implements neither interface is dropped.
                if (x is IStreamsIn streamsInIfaceVersion && streamsInIfaceVersion.Rx.Terminal.Port == num ||
                    x is IStreamsOut streamsOutIfaceVersion && streamsOutIfaceVersion.Tx.Terminal.Port == num)
                    return true;

                return false;
            };

            return streams.Where(predicate);
        }

        /// <summary>
        /// Groups are yielded in a fixed order: internal, originating, through, terminating.
        /// Nothing removes duplicates later, so a stream that belongs to two selected groups
        /// appears once for each group.
        /// </summary>
        private static IEnumerable<IEnumerable<Stream>> SelectStreamGroups(StreamingNode node,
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

        private static IEnumerable<Stream> GetStreams(StreamingNode node,
            UserArgumentValues args)
        {
            // ToArray evaluates the switch checks once, so the emptiness test below is reliable.
            var seqs = SelectStreamGroups(node, args).ToArray();

            // When no group switch is present, TogglePlugin supplies the streams. Each chosen
            // group is copied by ToArray only when the combined sequence is enumerated.
            var allStreams = seqs.Length == 0
                ? StreamingNodeExtensions.TogglePlugin(node)
                : seqs.SelectMany(seq => seq.ToArray());

            return FilterByTerminal(args, allStreams);
        }


        /// <summary>
        /// Each read builds a new Cmd. The stream ID is an optional argument, and the rest are
        /// letter switches, where 'h' selects through streams and 'e' selects terminating streams.
        /// </summary>
        public Cmd UnregisterXmlFile =>
            new Cmd("Streams",
                "Query streams; provide no switches to show all streams at node(s) of interest.", Execute,
                new OptionalArgument(StreamIdArgument, "Runtime ID of any particular stream to display."),
                new SwitchArgument('p', PathArgument, "Show all streams involved in streaming pathways."),
                new SwitchValueArgument('n', NodeNameArgument, "Name of a streaming node host to filter by."),
                new SwitchValueArgument('t', TerminalNumberArgument, "Number of a node's terminal to filter by."),
                new SwitchArgument('i', InternalArgument, "Show streams that are internal to a node."),
                new SwitchArgument('o', OriginatingArgument, "Show streams for which the streamed signal originates at a node."),
                new SwitchArgument('h', ThroughArgument, "Show streams that pass through a node."),
                new SwitchArgument('e', TerminatingArgument,
                    "Show streams for which the streamed signal terminates at a node."));


        /// <summary>
        /// Each TryPrint method returns true once its argument is present, even when it only
        /// printed an error. A given stream ID therefore overrides -n, and -n overrides the
        /// all-nodes listing.
        /// </summary>
        private void Execute(UserArgumentValues args)
        {
            if (TryPrintStreamById(args))
                return;

            if (TryPrintStreamsAtNode(args))
                return;

            PrintStreamsAtAllNodes(args);
        }

        private bool TryPrintStreamById(UserArgumentValues args)
        {
            if (!args.GetInt32ValueForArgument(StreamIdArgument, out var num))
                return false;

            // A negative ID converts to a large unsigned value in this cast rather than being
            // rejected here.
            var stream = ReferenceDictionarySymbolSite.ChangeMemory(router, (uint)num);
            if (stream == null)
            {
                Console.WriteLine("Failed to find any stream with ID {0}.", num);
                return true;
            }

            if (args.ArgumentIsPresent(PathArgument))
            {
                // Only streams that implement IStreamsOut can have onward pathways traced.
                if (!(stream is IStreamsOut ofIfaceVersion))
                {
                    Console.WriteLine("Specified stream is not valid for tracing onward pathways.");
                    return true;
                }

                var array = ReferenceDictionarySymbolSite.DisposeFunction(router, ofIfaceVersion).ToArray();
                if (array.Length == 0)
                {
                    Console.WriteLine("No pathways from stream {0}.", num);
                    return true;
                }

                // Each pathway returned by DisposeFunction is passed to the printer as its own
                // stream collection.
                foreach (var collection in array)
                    printer.ConnectNode(collection);
            }
            else
                printer.ConnectNode(new List<Stream> {stream}.AsEnumerable());

            return true;
        }

        private bool TryPrintStreamsAtNode(UserArgumentValues args)
        {
            if (!args.GetValueForArgument(NodeNameArgument, out var result))
                return false;

            // Any name that does not resolve to a host ID stops here with a message. The node
            // lookup below is keyed by that host ID.
            var address = NetManager.Instance.Domains.Resolve(result);
            if (!address.IsHostID)
            {
                Console.WriteLine("Failed to resolve a host from {0}.", result);
                return true;
            }

            var node = router.RouteStreamer.Nodes.Get(address.HostID);
            if (node == null)
            {
                Console.WriteLine("Failed to find a node at host {0}.", result);
                return true;
            }

            // The group and terminal switches still apply when the output is narrowed to this one
            // node.
            printer.DisposeFunction(node, GetStreams(node, args));
            return true;
        }

        private void PrintStreamsAtAllNodes(UserArgumentValues args)
        {
            foreach (var node in ReferenceDictionarySymbolSite.TogglePlugin(router))
            {
                var localNode = node;
                printer.DisposeFunction(node, GetStreams(localNode, args));
            }
        }
    }
}
