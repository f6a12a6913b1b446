/*
 * Builds the "Streams" console command, which prints streams chosen by stream ID, by node name, or
 * across all nodes. Execute tries these modes in that order. Each Try method returns false only
 * when its own argument is absent. Once it has printed a result or an error it returns true, so
 * the later modes are skipped. For a node, GetStreams joins the sets chosen by the -i, -o, -h and
 * -e switches. It falls back to the node's RegisterTreeNode() result when none is given, then
 * narrows by terminal port. All printing goes through the TreeNodeAttributeDatabaseEditor created
 * in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    sealed class StubSettingsDatabaseEditor
    {
        /// <summary>
        /// These names tie the command declaration to the lookups in the methods below.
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

        readonly TreeNodeAttributeDatabaseEditor printer;



        public StubSettingsDatabaseEditor(IRoutingContext context)
        {
            this.context = context;
            printer = new TreeNodeAttributeDatabaseEditor(context);
        }

        static IEnumerable<Stream> FilterByTerminal(UserArgumentValues arguments, IEnumerable<Stream> streams)
        {
            int portNumber;

            // A stream is kept if it is inbound and its Rx terminal port matches, or outbound and
            // its Tx port matches. With -t 3, a stream with Rx port 3 and Tx port 5 is kept. When
            // no terminal number is given, the streams pass through unchanged.
            return arguments.GetInt32ValueForArgument(TerminalNumberArgument, out portNumber) ? streams.Where(s => (s is IStreamsIn && ((IStreamsIn)s).Rx.Terminal.Port == portNumber) || (s is IStreamsOut && ((IStreamsOut)s).Tx.Terminal.Port == portNumber)) : streams;
        }

        /// <summary>
        /// The sets are yielded in a fixed order: internal, originating, through, terminating.
        /// Several switches combine, and the sets are concatenated without removing duplicates.
        /// </summary>
        static IEnumerable<IEnumerable<Stream>> SelectStreamSets(StreamingNode node, UserArgumentValues arguments)
        {
            if (arguments.ArgumentIsPresent(InternalArgument))
                yield return node.InternalStreams;

            if (arguments.ArgumentIsPresent(OriginatingArgument))
                yield return node.OriginStreams;

            if (arguments.ArgumentIsPresent(ThroughArgument))
                yield return node.ThroughStreams;

            if (arguments.ArgumentIsPresent(TerminatingArgument))
                yield return node.TerminalStreams;
        }

        static IEnumerable<Stream> GetStreams(StreamingNode node, UserArgumentValues arguments)
        {
            // The sets are materialised so that Length can tell whether any switch was given.
            var allStreams = SelectStreamSets(node, arguments).ToArray();

            // With no switches, the node's RegisterTreeNode() result is used. Otherwise each
            // chosen set is copied and flattened.
            IEnumerable<Stream> applyAllFilters = allStreams.Length == 0 ? node.RegisterTreeNode() : allStreams.SelectMany(enumerable => enumerable.ToArray());

            return FilterByTerminal(arguments, applyAllFilters);
        }

        /// <summary>
        /// The stream ID is an optional plain value. -n and -t take values, and the remaining
        /// switches are flags.
        /// </summary>
        public Cmd UncheckConnection => new Cmd("Streams", "Query streams; provide no switches to show all streams at node(s) of interest.", Execute, new OptionalArgument(StreamIdArgument, "Runtime ID of any particular stream to display."), new SwitchArgument('p', PathArgument, "Show all streams involved in streaming pathways."), new SwitchValueArgument('n', NodeNameArgument, "Name of a streaming node host to filter by."), new SwitchValueArgument('t', TerminalNumberArgument, "Number of a node's terminal to filter by."), new SwitchArgument('i', InternalArgument, "Show streams that are internal to a node."), new SwitchArgument('o', OriginatingArgument, "Show streams for which the streamed signal originates at a node."), new SwitchArgument('h', ThroughArgument, "Show streams that pass through a node."), new SwitchArgument('e', TerminatingArgument, "Show streams for which the streamed signal terminates at a node."));

        void Execute(UserArgumentValues arguments)
        {
            if (TryShowStream(arguments))
            {
                return;
            }

            if (TryShowNode(arguments))
            {
                return;
            }

            ShowAllNodes(arguments);
        }

        bool TryShowStream(UserArgumentValues arguments)
        {
            int streamId;

            // If no stream ID is given, control falls through to the node-name mode.
            if (!arguments.GetInt32ValueForArgument(StreamIdArgument, out streamId))
                return false;

            // The ID is cast to uint, so a negative input such as -1 becomes 4294967295 before the
            // lookup.
            var stream = TeltanexStackDatabaseEditor.EnableQueue(context, (uint)streamId);

            if (stream == null)
            {
                Console.WriteLine("Failed to find any stream with ID {0}.", streamId);
                return true;
            }

            // With -p, only outbound streams can be traced, and each pathway is printed on its
            // own. Without -p, the single stream is wrapped in a one-element sequence for the same
            // printer method.
            if (arguments.ArgumentIsPresent(PathArgument))
            {
                var outStream = stream as IStreamsOut;

                if (outStream == null)
                {
                    Console.WriteLine("Specified stream is not valid for tracing onward pathways.");
                    return true;
                }

                var pathways = TeltanexStackDatabaseEditor.JoinCondition(context, outStream).ToArray();

                if (pathways.Length == 0)
                {
                    Console.WriteLine("No pathways from stream {0}.", streamId);
                    return true;
                }

                foreach (var pathway in pathways)
                    printer.DisconnectStub(pathway);
            }

            else
                printer.DisconnectStub(new[] {stream}.AsEnumerable());

            return true;
        }

        bool TryShowNode(UserArgumentValues arguments)
        {
            string nodeName;

            if (!arguments.GetValueForArgument(NodeNameArgument, out nodeName))
                return false;

            Address address = context.NetManager.Domains.Resolve(nodeName);

            // Resolution must yield a host ID specifically. Any other kind of address is reported
            // as a failure.
            if (!address.IsHostID)
            {
                Console.WriteLine("Failed to resolve a host from {0}.", nodeName);
                return true;
            }

            // The streaming node is found by host ID and may not exist even for a valid host.
            StreamingNode node = context.StreamManager.Nodes.Get(address.HostID);

            if (node == null)
            {
                Console.WriteLine("Failed to find a node at host {0}.", nodeName);
                return true;
            }

            printer.SortStream(node, GetStreams(node, arguments));

            return true;
        }

        void ShowAllNodes(UserArgumentValues arguments)
        {
            // Every node goes through the same stream-set switches and terminal filter as the
            // single-node mode.
            foreach (var node in TeltanexStackDatabaseEditor.RegisterTreeNode(context))
            {
                var nodeSnapshot = node;
                printer.SortStream(node, GetStreams(nodeSnapshot, arguments));
            }
        }
    }
}
