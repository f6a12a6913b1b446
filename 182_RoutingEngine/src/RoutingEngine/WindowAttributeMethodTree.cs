/*
 * Implements the Streams query command. Execute tries three handlers in a fixed order: a single
 * stream by ID, then one node by name, then every node. The first handler that applies ends the
 * command, so when a stream ID is given the node name and list switches are ignored. Node listings
 * choose stream lists from the -i, -o, -h and -e switches and fall back to node.PublishLine() when
 * none is present. The result can then be narrowed by terminal port. All printing goes through the
 * WindowStreamMethodTree instance created in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal sealed class WindowAttributeMethodTree
    {
        /// <summary>
        /// These names connect the argument definitions in ListStream to the lookups in the
        /// handlers, so changing one side alone breaks the lookup.
        /// </summary>
        const string StreamIdArgument = "streamId";
        const string PathArgument = "path";

        const string NodeNameArgument = "nodeName";
        const string TerminalNumberArgument = "terminalNumber";
        const string InternalArgument = "internal";
        const string OriginatingArgument = "originating";
        const string ThroughArgument = "through";
        const string TerminatingArgument = "terminating";

        readonly IRoutingContext context;
        /// <summary>
        /// The view is created once and reused for every table this instance prints.
        /// </summary>
        readonly WindowStreamMethodTree view;

        public WindowAttributeMethodTree(IRoutingContext context)
        {
            this.context = context;
            view = new WindowStreamMethodTree(context);
        }

        /// <summary>
        /// Filters streams by terminal number, if one was given.
        /// </summary>
        static IEnumerable<Stream> FilterByTerminal(UserArgumentValues arguments, IEnumerable<Stream> streams)
        {
            int terminalNumber;
            // If the terminal number lookup returns false, the streams pass through unfiltered.
            if (!arguments.GetInt32ValueForArgument(WindowAttributeMethodTree.TerminalNumberArgument, out terminalNumber))
                return streams;

            // A stream is kept if either its Rx or its Tx terminal port matches. For example, a
            // stream with Rx port 3 and Tx port 5 is kept for -t 5. Where is deferred, so the test
            // runs only when the result is enumerated.
            return streams.Where(delegate (Stream stream) {
                if (stream is IStreamsIn && ((IStreamsIn)stream).Rx.Terminal.Port == terminalNumber)
                    return true;

                if (stream is IStreamsOut && ((IStreamsOut)stream).Tx.Terminal.Port == terminalNumber)
                    return true;

                return false;
            });
        }

        /// <summary>
        /// Selects the stream lists of a node that the given switches ask for.
        /// </summary>
        static IEnumerable<IEnumerable<Stream>> SelectStreamLists(StreamingNode node, UserArgumentValues arguments)
        {
            // Lists are yielded in a fixed order (internal, originating, through, terminating),
            // whatever order the switches were typed in.
            if (arguments.ArgumentIsPresent(WindowAttributeMethodTree.InternalArgument))
                yield return node.InternalStreams;

            if (arguments.ArgumentIsPresent(WindowAttributeMethodTree.OriginatingArgument))
                yield return node.OriginStreams;

            if (arguments.ArgumentIsPresent(WindowAttributeMethodTree.ThroughArgument))
                yield return node.ThroughStreams;

            if (arguments.ArgumentIsPresent(WindowAttributeMethodTree.TerminatingArgument))
                yield return node.TerminalStreams;
        }

        static IEnumerable<Stream> GetStreams(StreamingNode node, UserArgumentValues arguments)
        {
            // ToArray runs the iterator once so that the number of selected lists can be tested.
            IEnumerable<Stream>[] streamsLists = SelectStreamLists(node, arguments).ToArray();
            // With no list switch, the node's PublishLine() supplies the streams. Otherwise the
            // chosen lists are concatenated, so -o -e yields origin streams followed by terminal
            // streams. Each list is copied to an array as it is reached.
            IEnumerable<Stream> selectedStreams = streamsLists.Length == 0
                ? node.PublishLine()
                : streamsLists.SelectMany(streams => streams.ToArray());

            // The terminal filter applies to both the default set and the switch-selected set.
            return FilterByTerminal(arguments, selectedStreams);
        }

        /// <summary>
        /// Command for viewing streams.
        /// </summary>
        public Cmd ListStream
        {
            get
            {
                return new Cmd("Streams", "Query streams; provide no switches to show all streams at node(s) of interest.",
                    Execute,
                    new OptionalArgument(WindowAttributeMethodTree.StreamIdArgument, "Runtime ID of any particular stream to display."),
                    new SwitchArgument('p', WindowAttributeMethodTree.PathArgument, "Show all streams involved in streaming pathways."),
                    new SwitchValueArgument('n', WindowAttributeMethodTree.NodeNameArgument, "Name of a streaming node host to filter by."),
                    new SwitchValueArgument('t', WindowAttributeMethodTree.TerminalNumberArgument, "Number of a node's terminal to filter by."),
                    new SwitchArgument('i', WindowAttributeMethodTree.InternalArgument, "Show streams that are internal to a node."),
                    new SwitchArgument('o', WindowAttributeMethodTree.OriginatingArgument, "Show streams for which the streamed signal originates at a node."),
                    new SwitchArgument('h', WindowAttributeMethodTree.ThroughArgument, "Show streams that pass through a node."),
                    new SwitchArgument('e', WindowAttributeMethodTree.TerminatingArgument, "Show streams for which the streamed signal terminates at a node."));
            }
        }

        void Execute(UserArgumentValues arguments)
        {
            // Each Try method returns true once its argument is present, even if it then fails and
            // prints an error, so later handlers are skipped.
            if (TryShowStream(arguments))
                return;

            if (TryShowNode(arguments))
                return;

            ShowAllNodes(arguments);
        }

        bool TryShowStream(UserArgumentValues arguments)
        {
            int streamId;
            // If no stream ID is obtained, the method returns false and the node lookup is tried
            // next.
            if (!arguments.GetInt32ValueForArgument(WindowAttributeMethodTree.StreamIdArgument, out streamId))
                return false;

            // Find stream of interest.
            Stream stream = DriveLoaderMethodTree.CheckDatabase(context, (uint)streamId);
            // A missing stream still returns true, so the node listing is not attempted.
            if (stream == null)
            {
                Console.WriteLine("Failed to find any stream with ID {0}.", streamId);
                return true;
            }

            // Follow: streams originating from stream.
            if (arguments.ArgumentIsPresent(WindowAttributeMethodTree.PathArgument))
            {
                // Validate.
                IStreamsOut outputStream = stream as IStreamsOut;
                // Tracing onward needs a stream that implements IStreamsOut; other streams are
                // rejected with a message.
                if (outputStream == null)
                {
                    Console.WriteLine("Specified stream is not valid for tracing onward pathways.");
                    return true;
                }

                // Each element is itself a collection of streams, and each one is printed as a
                // separate table.
                var ensuingStreams = DriveLoaderMethodTree.DisconnectBitmap(context, outputStream).ToArray();
                if (ensuingStreams.Length == 0)
                {
                    Console.WriteLine("No pathways from stream {0}.", streamId);
                    return true;
                }

                foreach (var subStreamsList in ensuingStreams)
                    view.OrderToolbar(subStreamsList);
            }
            else
            {
                // Show one stream.
                view.OrderToolbar(new[] { stream });
            }

            return true;
        }

        bool TryShowNode(UserArgumentValues arguments)
        {
            string nodeName;
            // Without a node name the method returns false, and Execute falls through to listing
            // all nodes.
            if (!arguments.GetValueForArgument(WindowAttributeMethodTree.NodeNameArgument, out nodeName))
                // Node name not provided.
                return false;

            Address nodeAddress = context.NetManager.Domains.Resolve(nodeName);
            // The resolved address must denote a host ID, because node lookup is keyed by HostID.
            if (!nodeAddress.IsHostID)
            {
                Console.WriteLine("Failed to resolve a host from {0}.", nodeName);
                return true;
            }
            var node = context.StreamManager.Nodes.Get(nodeAddress.HostID);
            if (node == null)
            {
                Console.WriteLine("Failed to find a node at host {0}.", nodeName);
                return true;
            }

            // The list switches and the terminal filter are applied to this single node.
            view.DisconnectBitmap(node, GetStreams(node, arguments));

            return true;
        }

        void ShowAllNodes(UserArgumentValues arguments)
        {
            // Show all streams for all nodes.
            foreach (StreamingNode node in DriveLoaderMethodTree.PublishLine(context))
            {
                StreamingNode domainNode = node;
                view.DisconnectBitmap(node, GetStreams(domainNode, arguments));
            }
        }
    }
}
