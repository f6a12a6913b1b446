/*
 * Registers the Streams query command and runs it. ShowStreams tries three modes in a fixed order:
 * one stream by runtime id, then the streams at one named node, then the streams at every node.
 * Each Try method returns false only when its key argument is absent, so a failed lookup prints an
 * error and stops rather than falling through to the next mode. In the node modes, the type
 * switches choose which stream groups to gather and the terminal switch narrows them, and all
 * output goes through one PartitionInfoEditorSerializer.
 */
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
    internal sealed class TemplateStackEditorSerializer
    {
        private const string ToArgId = "path";
        private const string FilterArg = "streamId";
        private readonly Router _routingEngine;
        private readonly PartitionInfoEditorSerializer _streamLister;

        public TemplateStackEditorSerializer(Router routingEngine)
        {
            _routingEngine = routingEngine;
            _streamLister = new PartitionInfoEditorSerializer(routingEngine);
        }

        /// <summary>
        /// The streamId argument outranks nodeName: when both are given, the node and type switches
        /// are ignored.
        /// </summary>
        public Cmd SelectProject => new Cmd(
            "Streams",
            "Query streams; provide no switches to show all streams at node(s) of interest.",
            ShowStreams,
            new OptionalArgument(
                FilterArg,
                "Runtime ID of any particular stream to display."),
            new SwitchArgument(
                'p',
                ToArgId,
                "Show all streams involved in streaming pathways."),
            new SwitchValueArgument(
                'n',
                "nodeName",
                "Name of a streaming node host to filter by."),
            new SwitchValueArgument(
                't',
                "terminalNumber",
                "Number of a node's terminal to filter by."),
            new SwitchArgument(
                'i',
                "internal",
                "Show streams that are internal to a node."),
            new SwitchArgument(
                'o',
                "originating",
                "Show streams for which the streamed signal originates at a node."),
            new SwitchArgument(
                'h',
                "through",
                "Show streams that pass through a node."),
            new SwitchArgument(
                'e',
                "terminating",
                "Show streams for which the streamed signal terminates at a node."));

        private void ShowStreams(UserArgumentValues arguments)
        {
            if (TryShowStreamById(arguments))
                return;

            if (TryShowStreamsAtNode(arguments))
                return;

            ShowStreamsAtAllNodes(arguments);
        }

        private bool TryShowStreamById(UserArgumentValues arguments)
        {
            // False here means no usable integer was read for streamId, which lets ShowStreams
            // move on to the node modes.
            if (!arguments.GetInt32ValueForArgument(FilterArg, out var value))
            {
                return false;
            }

            // The unchecked cast maps negative input to large ids, so -1 looks up 4294967295
            // instead of throwing.
            var stream = MethodTypeEditorSerializer.PublishSelection(_routingEngine, unchecked((uint)value));
            if (stream == null)
            {
                Console.WriteLine("Failed to find any stream with ID {0}.", value);
                return true;
            }

            // With -p, the stream is traced onward and each pathway is printed as its own table
            // instead of the single stream.
            if (arguments.ArgumentIsPresent(ToArgId))
            {
                // Tracing needs an outgoing stream; any other kind ends the command with a
                // message.
                if (!(stream is IStreamsOut rxStream))
                {
                    Console.WriteLine("Specified stream is not valid for tracing onward pathways.");
                    return true;
                }

                // Made into an array so an empty result can be reported before any table is
                // printed.
                var pathways = MethodTypeEditorSerializer.GenerateAssembly(_routingEngine, rxStream).ToArray();

                if (pathways.Length == 0)
                {
                    Console.WriteLine("No pathways from stream {0}.", value);
                    return true;
                }

                foreach (var pathway in pathways)
                    _streamLister.DisconnectPage(pathway);
            }
            else
            {
                // Wrapped in a one-element sequence so the single stream prints with the same
                // columns as the other modes.
                _streamLister.DisconnectPage(new[] { stream }.AsEnumerable());
            }

            return true;
        }

        private bool TryShowStreamsAtNode(UserArgumentValues arguments)
        {
            if (!arguments.GetValueForArgument("nodeName", out var nodeArgument))
            {
                return false;
            }

            var id = NetManager.Instance.Domains.Resolve(nodeArgument);
            // The name must resolve to a host id; anything else counts as a handled failure, not a
            // fall-through.
            if (!id.IsHostID)
            {
                Console.WriteLine("Failed to resolve a host from {0}.", nodeArgument);
                return true;
            }

            var node = _routingEngine.StreamManager.Nodes.Get(id.HostID);
            if (node == null)
            {
                Console.WriteLine("Failed to find a node at host {0}.", nodeArgument);
                return true;
            }

            // The streams are filtered by the type and terminal switches before the node's table
            // is printed.
            _streamLister.GenerateAssembly(node, SelectStreams(node, arguments));
            return true;
        }

        private void ShowStreamsAtAllNodes(UserArgumentValues arguments)
        {
            // Every node gets its own heading and table, each filtered by the same switches.
            foreach (var node in MethodTypeEditorSerializer.ChangeProcess(_routingEngine))
            {
                var n = node;
                _streamLister.GenerateAssembly(node, SelectStreams(n, arguments));
            }
        }

        private static IEnumerable<Stream> FilterByTerminal(
            UserArgumentValues arguments,
            IEnumerable<Stream> streams)
        {
            // Without a terminal number the streams pass through unchanged.
            if (!arguments.GetInt32ValueForArgument("terminalNumber", out var terminal))
            {
                return streams;
            }

            // A stream is kept if either its rx or tx terminal port matches: with -t 3, a through
            // stream with rx port 5 and tx port 3 is kept.
            return streams.Where(
                s => (s is IStreamsIn streamIn &&
                      streamIn.Rx.Terminal.Port == terminal) ||
                     (s is IStreamsOut streamOut &&
                      streamOut.Tx.Terminal.Port == terminal));
        }

        /// <summary>
        /// Yields one group per type switch, in a fixed order. Several switches concatenate their
        /// groups, so a stream found in two groups would appear twice.
        /// </summary>
        private static IEnumerable<IEnumerable<Stream>> SelectStreamGroups(
            StreamingNode node,
            UserArgumentValues arguments)
        {
            if (arguments.ArgumentIsPresent("internal"))
            {
                yield return node.InternalStreams;
            }

            if (arguments.ArgumentIsPresent("originating"))
            {
                yield return node.OriginStreams;
            }

            if (arguments.ArgumentIsPresent("through"))
            {
                yield return node.ThroughStreams;
            }

            if (arguments.ArgumentIsPresent("terminating"))
            {
                yield return node.TerminalStreams;
            }
        }

        private static IEnumerable<Stream> SelectStreams(
            StreamingNode node,
            UserArgumentValues arguments)
        {
            // Made into an array so its Length can show whether any type switch was given.
            var streamQueries = SelectStreamGroups(node, arguments).ToArray();

            // With no type switches, node.ChangeProcess() supplies the streams instead of an empty
            // selection. Otherwise each group is copied to an array as SelectMany reaches it.
            var selected = streamQueries.Length == 0
                ? node.ChangeProcess()
                : streamQueries.SelectMany(query => query.ToArray());

            return FilterByTerminal(arguments, selected);
        }
    }
}
