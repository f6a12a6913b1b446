/*
 * Implements the "Streams" console command: it declares the command's arguments and sends each
 * call to one of three handlers. A stream ID comes first, then a node name, and otherwise every
 * node is listed. Node listings are built by GetFilteredStreams. It picks a node's streams by the
 * position switches given, or falls back to StreamingNodeExtensions.OrderResource when there are
 * none, and then narrows them by terminal number. All printing goes through one
 * StreamsQueryFormatter built from the same router.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Utilities to inspect known streams.
    /// </summary>
    internal sealed class StreamsQueryCommand
    {
        #region Argument names

        /// <summary>
        /// Each constant is both the argument name declared in CmdDecl and the key the handlers
        /// look up, so declaration and lookup stay in step through one value.
        /// </summary>
        const string streamIdArgName = "streamId";
        const string routeArgName = "path";
        const string nodeArgName = "nodeName";
        const string portArgName = "terminalNumber";
        const string internalArgName = "internal";
        const string originArgName = "originating";
        const string throughArgName = "through";
        const string terminalArgName = "terminating";

        #endregion // Argument names

        #region Construction

        readonly Router router;
        readonly StreamsQueryFormatter formatter;

        public StreamsQueryCommand(Router router)
        {
            this.router = router;
            formatter = new StreamsQueryFormatter(router);
        }

        #endregion // Construction

        #region Internals

        /// <summary>
        /// With no terminal number parsed, the input comes back unchanged. Otherwise a stream is
        /// kept when its receive terminal or its transmit terminal has that port, and a stream that
        /// implements both interfaces matches on either side. Streams that implement neither
        /// interface are dropped, and the filter runs lazily when the listing is enumerated.
        /// </summary>
        static IEnumerable<Stream> FilterStreams(UserArgumentValues argv, IEnumerable<Stream> streams)
        {
            if (!argv.GetInt32ValueForArgument(portArgName, out int port))
                return streams;
            return streams.Where(stream =>
                (stream is IStreamsIn streamIn && streamIn.Rx.Terminal.Port == port) ||
                (stream is IStreamsOut streamOut && streamOut.Tx.Terminal.Port == port));
        }

        /// <summary>
        /// Yields one sequence for each switch present, always in the order internal, origin,
        /// through, terminal. Several switches combine, and no switches yields nothing.
        /// </summary>
        static IEnumerable<IEnumerable<Stream>> FilterByPosition(StreamingNode node, UserArgumentValues argv)
        {
            if (argv.ArgumentIsPresent(internalArgName))
                yield return node.InternalStreams;
            if (argv.ArgumentIsPresent(originArgName))
                yield return node.OriginStreams;
            if (argv.ArgumentIsPresent(throughArgName))
                yield return node.ThroughStreams;
            if (argv.ArgumentIsPresent(terminalArgName))
                yield return node.TerminalStreams;
        }

        static IEnumerable<Stream> GetFilteredStreams(StreamingNode node, UserArgumentValues argv)
        {
            // The iterator is materialised once so that its count can be tested without running
            // the switch checks twice.
            var positions = FilterByPosition(node, argv).ToArray();
            // For example, -i -e gives the node's internal streams followed by its terminal
            // streams, each copied with ToArray. With no position switch, the node's streams come
            // from StreamingNodeExtensions.OrderResource.
            var streams = positions.Length != 0
                ? positions.SelectMany(s => s.ToArray())
                : StreamingNodeExtensions.OrderResource(node);
            return FilterStreams(argv, streams);
        }

        #endregion // Internals

        #region Command declaration

        /// <summary>
        /// A new Cmd is built on each read of this property, and every form of the command is
        /// routed to HandleCmd.
        /// </summary>
        public Cmd CmdDecl =>
            new Cmd("Streams", "Query streams; provide no switches to show all streams at node(s) of interest.",
                HandleCmd, new Argument[]
            {
                new OptionalArgument(streamIdArgName, "Runtime ID of any particular stream to display."),
                new SwitchArgument('p', routeArgName, "Show all streams involved in streaming pathways."),
                new SwitchValueArgument('n', nodeArgName, "Name of a streaming node host to filter by."),
                new SwitchValueArgument('t', portArgName, "Number of a node's terminal to filter by."),
                new SwitchArgument('i', internalArgName, "Show streams that are internal to a node."),
                new SwitchArgument('o', originArgName, "Show streams for which the streamed signal originates at a node."),
                new SwitchArgument('h', throughArgName, "Show streams that pass through a node."),
                new SwitchArgument('e', terminalArgName, "Show streams for which the streamed signal terminates at a node.")
            });

        #endregion // Command declaration

        #region Command handlers

        /// <summary>
        /// The order sets precedence: when a stream ID is given, -n and the filter switches are
        /// ignored. The -i, -o, -h, -e and -t switches affect only node listings.
        /// </summary>
        void HandleCmd(UserArgumentValues argv)
        {
            if (TrySinglestreamQuery(argv))
                return;

            if (TryQueryNodeStreams(argv))
                return;

            // default is to show all streams on all nodes
            QueryAllStreams(argv);
        }

        /// <summary>
        /// Returns false only when no stream ID could be read. Once an ID is present, every
        /// outcome, including "not found", counts as handled.
        /// </summary>
        bool TrySinglestreamQuery(UserArgumentValues argv)
        {
            if (!argv.GetInt32ValueForArgument(streamIdArgName, out int streamId))
                return false;
            // A null result is treated as no stream having this ID.
            var stream = ConnectionTypeDriveConverter.CheckComponent(router, (uint)streamId);
            if (stream == null)
            {
                Console.WriteLine("Failed to find any stream with ID {0}.", streamId);
                return true;
            }

            // With -p, the stream must implement IStreamsOut. Each pathway returned by
            // DisposeGroup is then printed as its own table.
            if (argv.ArgumentIsPresent(routeArgName))
            {
                if (!(stream is IStreamsOut outStream))
                {
                    Console.WriteLine("Specified stream is not valid for tracing onward pathways.");
                    return true;
                }

                var paths = ConnectionTypeDriveConverter.DisposeGroup(router, outStream).ToArray();
                if (paths.Length == 0)
                {
                    Console.WriteLine("No pathways from stream {0}.", streamId);
                    return true;
                }

                foreach (var path in paths)
                    formatter.QueryStreams(path);
            }
            else
                formatter.QueryStreams(new[] { stream }.AsEnumerable());
            return true;
        }

        /// <summary>
        /// The name is resolved to a host through NetManager before the router's node table is
        /// searched by host ID. A failure at either step prints a message and still counts as
        /// handled.
        /// </summary>
        bool TryQueryNodeStreams(UserArgumentValues argv)
        {
            if (!argv.GetValueForArgument(nodeArgName, out string nodeName))
                return false;
            var host = NetManager.Instance.Domains.Resolve(nodeName);
            if (!host.IsHostID)
            {
                Console.WriteLine("Failed to resolve a host from {0}.", nodeName);
                return true;
            }
            var node = router.RouteStreamer.Nodes.Get(host.HostID);
            if (node == null)
            {
                Console.WriteLine("Failed to find a node at host {0}.", nodeName);
                return true;
            }

            formatter.NodeStreamsQueryListing(node, GetFilteredStreams(node, argv));
            return true;
        }

        /// <summary>
        /// Prints one listing per node, in the order given by
        /// ConnectionTypeDriveConverter.OrderResource. The same position and terminal filters apply
        /// to every node.
        /// </summary>
        void QueryAllStreams(UserArgumentValues argv)
        {
            foreach (var node in ConnectionTypeDriveConverter.OrderResource(router))
            {
                var n = node;
                formatter.NodeStreamsQueryListing(node, GetFilteredStreams(n, argv));
            }
        }

        #endregion // Command handlers
    }
}
