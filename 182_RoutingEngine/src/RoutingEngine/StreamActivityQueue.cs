/*
 * Implements a console "Streams" command that prints tables of the streams known to a router.
 * AssemblyLoaderActivityQueue defines the command and, when it runs, tries three modes in turn: a
 * single stream by runtime ID, then one named node, then every node the router publishes. The
 * first mode that applies handles the request. For node modes, the streams come from whichever
 * internal, originating, through or terminating sets the switches select, or from all of the
 * node's streams when no switch is set, and may then be narrowed to one terminal port.
 * ConditionDictionaryActivityQueue builds one column layout per router and writes each set of
 * streams as a table followed by a blank line.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

using RuntimeUid = System.UInt32;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Formats streams as console tables. The column layout is built once in the constructor and
    /// reused for every call.
    /// </summary>
    internal class ConditionDictionaryActivityQueue
    {
        /// <summary>
        /// The columns capture the router passed to the constructor, so the "to" column always
        /// queries that router.
        /// </summary>
        readonly Tabulator<Stream> tabulator;

        public ConditionDictionaryActivityQueue (Router parentQuery)
        {
            tabulator = CreateTabulator (parentQuery);
        }

        static Tabulator<Stream> CreateTabulator (Router parentQuery)
        {
            // Shared formatter that renders node IDs, addresses and receive/transmit endpoints in
            // their decorated string form.
            Func<INetDecoratable, string> Decorate =
                _item => _item.ToDecoratedString (DecoratedStringFlags.ToString);

            // The columns appear in this order: id, type, node, source, destination, rx, tx,
            // usage, from, to. Source and destination print an empty string when the address
            // equals Address.FullyMasked. The rx/from and tx/to columns each pair an "as" cast,
            // which yields null for streams lacking that interface, with a formatter over the cast
            // value.
            return new Tabulator<Stream>
                (
                new ColumnDefinition<Stream>
                    (
                    "id",
                    _item => _item.RuntimeUid
                    ),
                new ColumnDefinition<Stream> ("type", GetStreamType),
                new ColumnDefinition<Stream>
                    (
                    "node",
                    _item => Decorate (_item.NodeID)
                    ),
                new ColumnDefinition<Stream>
                    (
                    "source",
                    _item =>
                        _item.Source == Address.FullyMasked
                            ? ""
                            : Decorate (_item.Source)
                    ),
                new ColumnDefinition<Stream>
                    (
                    "destination",
                    _item =>
                        _item.Destination == Address.FullyMasked
                            ? ""
                            : Decorate (_item.Destination)
                    ),
                ColumnDefinition<Stream>.Build<IStreamsIn>
                    (
                    "rx",
                    _item => _item as IStreamsIn,
                    _item => Decorate (_item.Rx)
                    ),
                ColumnDefinition<Stream>.Build<IStreamsOut>
                    (
                    "tx",
                    _item => _item as IStreamsOut,
                    _item => Decorate (_item.Tx)
                    ),
                new ColumnDefinition<Stream> ("usage", _item => _item.UsageCount),
                ColumnDefinition<Stream>.Build<IStreamsIn>
                    (
                    "from",
                    _item => _item as IStreamsIn,
                    _item => GetSourceStreamId (_item)
                    ),
                ColumnDefinition<Stream>.Build<IStreamsOut>
                    (
                    "to",
                    _item => _item as IStreamsOut,
                    _item => GetDestinationStreamIds (parentQuery, _item)
                    )
                );
        }

        /// <summary>
        /// The subtype checks run in a fixed order and the first match wins. A stream of any other
        /// type gets an empty string.
        /// </summary>
        static string GetStreamType (Stream input)
        {
            if (input is InternalStream)
                return "[s->d]";

            if (input is OriginStream)
                return "[s]->";

            if (input is ThroughStream)
                return "->[]->";

            if (input is TerminalStream)
                return "->[d]";

            return string.Empty;
        }

        /// <summary>
        /// Gives the runtime ID of the stream that ConnectEmulator returns, boxed for the table. It
        /// gives null rather than a value when that call returns null.
        /// </summary>
        static object GetSourceStreamId (IStreamsIn input)
        {
            Stream source = input.ConnectEmulator ();
            return source == null ? null : (object) source.RuntimeUid;
        }

        /// <summary>
        /// Returns null for a null input or for a stream whose UsageCount is zero, and skips the
        /// router query in that case. Otherwise it asks the router's FreeCondition for the
        /// connected streams and joins their runtime IDs with AsString.
        /// </summary>
        static object GetDestinationStreamIds (Router parentQuery, IStreamsOut input)
        {
            if (input == null)
                return null;

            if ((input as Stream).UsageCount == 0)
                return null;

            return (
                       from _stream in parentQuery.FreeCondition (input)
                       select _stream.RuntimeUid
                   ).AsString ();
        }

        /// <summary>
        /// Looks up the domain for the node's local host ID. If there is none, it prints an error
        /// and no table for that node. Otherwise it prints a header with the domain name and stream
        /// count, then the table.
        /// </summary>
        public void JoinCommand (StreamingNode streamingNode, IEnumerable<Stream> streams)
        {
            HostID nodeHostId = streamingNode.LocalID;

            PRIRORA.SolraLor.Domains.Domain nodeDomain = NetManager.Instance.Domains.GetDomain (new Address (nodeHostId));

            if (nodeDomain == null)
            {
                Console.WriteLine ("Error: no known domain for node with ID {0}.", nodeHostId);
                return;
            }

            // Null streams are dropped and the sequence is materialised once. The header count and
            // the table therefore describe the same streams, and a lazy filter from the caller is
            // evaluated only once.
            Stream[] nodeStreams = streams.WhereNotNull ().ToArray ();
            Console.WriteLine ("Streams at {0} (total: {1})", nodeDomain.Name, nodeStreams.Length);

            ChangeVector (nodeStreams);
        }

        /// <summary>
        /// Prints the table and then a blank line, so that tables printed one after another stay
        /// visually separate. Callers that pass streams here directly get no null filtering and no
        /// header.
        /// </summary>
        public void ChangeVector (IEnumerable<Stream> streams)
        {
            Console.WriteLine (tabulator.Tabulate (streams));
            Console.WriteLine ();
        }
    }

    /// <summary>
    /// Builds the "Streams" console command and dispatches its arguments to the stream, node or
    /// all-node views.
    /// </summary>
    internal sealed class AssemblyLoaderActivityQueue
    {
        /// <summary>
        /// These names link the argument definitions in AllocateImage to the lookups in the
        /// handlers, so a renamed constant changes both sides together.
        /// </summary>
        const string StreamIdArgument = "streamId";
        const string PathArgument = "path";
        const string NodeNameArgument = "nodeName";
        const string TerminalNumberArgument = "terminalNumber";
        const string InternalArgument = "internal";
        const string OriginatingArgument = "originating";
        const string ThroughArgument = "through";
        const string TerminatingArgument = "terminating";

        readonly Router router;
        /// <summary>
        /// Created with the same router, so the table's "to" column and the queries here see the
        /// same streams.
        /// </summary>
        readonly ConditionDictionaryActivityQueue streamTable;

        public AssemblyLoaderActivityQueue (Router input)
        {
            router = input;
            streamTable = new ConditionDictionaryActivityQueue (input);
        }

        /// <summary>
        /// When a terminal number is given, it keeps only streams whose Rx or Tx terminal port
        /// equals that number. Otherwise it returns the input unchanged. The out argument writes
        /// straight into the filter's field, so Matches sees the parsed value. For example, with -t
        /// 3, a stream with Rx port 3 and Tx port 5 is kept.
        /// </summary>
        static IEnumerable<Stream> FilterByTerminal (UserArgumentValues input, IEnumerable<Stream> key)
        {
            TerminalFilter
                filter = new TerminalFilter ();

            return
                input.GetInt32ValueForArgument (TerminalNumberArgument, out filter.terminalNumber)
                    ? key.Where (filter.Matches)
                    : key;
        }

        /// <summary>
        /// Yields the sets in a fixed order: internal, originating, through, terminating. Several
        /// switches may be combined, and each adds its set.
        /// </summary>
        static IEnumerable<IEnumerable<Stream>> SelectStreamSets (StreamingNode input, UserArgumentValues key)
        {
            if (key.ArgumentIsPresent (InternalArgument))
                yield return input.InternalStreams;

            if (key.ArgumentIsPresent (OriginatingArgument))
                yield return input.OriginStreams;

            if (key.ArgumentIsPresent (ThroughArgument))
                yield return input.ThroughStreams;

            if (key.ArgumentIsPresent (TerminatingArgument))
                yield return input.TerminalStreams;
        }

        static IEnumerable<Stream> GetNodeStreams (StreamingNode input, UserArgumentValues key)
        {
            // The selection is materialised to test whether any switch was set. With none set, the
            // node's full PublishDeployment is used; otherwise each chosen set is snapshotted with
            // ToArray and the sets are concatenated.
            IEnumerable<Stream>[] streamSets = SelectStreamSets (input, key).ToArray ();
            IEnumerable<Stream> streams =
                (
                    streamSets.Length == 0
                        ? input.PublishDeployment ()
                        : streamSets.SelectMany (_streams => _streams.ToArray ())
                );

            return FilterByTerminal (key, streams);
        }

        /// <summary>
        /// Each read builds a new command definition. The stream ID is an optional positional
        /// argument, and every other option is a single-letter switch.
        /// </summary>
        public Cmd AllocateImage
        {
            get
            {
                return new Cmd
                    (
                    "Streams",
                    "Query streams; provide no switches to show all streams at node(s) of interest.",
                    Execute,
                    new OptionalArgument (StreamIdArgument, "Runtime ID of any particular stream to display."),
                    new SwitchArgument ('p', PathArgument, "Show all streams involved in streaming pathways."),
                    new SwitchValueArgument ('n', NodeNameArgument, "Name of a streaming node host to filter by."),
                    new SwitchValueArgument ('t', TerminalNumberArgument, "Number of a node's terminal to filter by."),
                    new SwitchArgument ('i', InternalArgument, "Show streams that are internal to a node."),
                    new SwitchArgument
                        (
                        'o',
                        OriginatingArgument,
                        "Show streams for which the streamed signal originates at a node."
                        ),
                    new SwitchArgument ('h', ThroughArgument, "Show streams that pass through a node."),
                    new SwitchArgument
                        (
                        'e',
                        TerminatingArgument,
                        "Show streams for which the streamed signal terminates at a node."
                        )
                    );
            }
        }

        /// <summary>
        /// The order sets precedence: a stream ID overrides a node name, and a node name overrides
        /// the all-nodes view. The -p switch matters only with a stream ID, while the set and
        /// terminal switches matter only in the node views.
        /// </summary>
        void Execute (UserArgumentValues input)
        {
            if (TryShowStream (input))
                return;

            if (TryShowNode (input))
                return;

            ShowAllNodes (input);
        }

        /// <summary>
        /// Returns false only when no integer stream ID was given. It returns true after any
        /// output, including error messages, so Execute stops there. The int is cast to an unsigned
        /// runtime ID, so a negative input such as -1 becomes 4294967295.
        /// </summary>
        bool TryShowStream (UserArgumentValues input)
        {
            int streamId;

            if (false == input.GetInt32ValueForArgument (StreamIdArgument, out streamId))
                return false;

            Stream stream = router.BuildAssistant ((RuntimeUid)streamId);

            if (stream == null)
            {
                Console.WriteLine ("Failed to find any stream with ID {0}.", streamId);
                return true;
            }

            // Path tracing needs a stream that implements IStreamsOut. Each pathway the router
            // returns is printed as its own table.
            if (input.ArgumentIsPresent (PathArgument))
            {
                IStreamsOut tracing = stream as IStreamsOut;

                if (tracing == null)
                {
                    Console.WriteLine ("Specified stream is not valid for tracing onward pathways.");
                    return true;
                }

                IEnumerable<Stream>[] result =
                    router.JoinCommand (tracing).ToArray ();

                if (result.Length == 0)
                {
                    Console.WriteLine ("No pathways from stream {0}.", streamId);
                    return true;
                }

                foreach (IEnumerable<Stream> pathwayMember in result)
                    streamTable.ChangeVector (pathwayMember);
            }
            else
            {
                // Without -p, the single stream is shown as a one-row table.
                streamTable.ChangeVector (new[] {stream}.AsEnumerable ());
            }

            return true;
        }

        /// <summary>
        /// Returns false only when no node name was given. The name must resolve to a host ID, and
        /// that host must have a node in the router's streamer.
        /// </summary>
        bool TryShowNode (UserArgumentValues input)
        {
            string nodeName;

            if (false == input.GetValueForArgument (NodeNameArgument, out nodeName))
                return false;

            Address nodeId = NetManager.Instance.Domains.Resolve (nodeName);

            if (false == nodeId.IsHostID)
            {
                Console.WriteLine ("Failed to resolve a host from {0}.", nodeName);
                return true;
            }

            StreamingNode node = router.RouteStreamer.Nodes.Get (nodeId.HostID);

            if (node == null)
            {
                Console.WriteLine ("Failed to find a node at host {0}.", nodeName);
                return true;
            }

            // Passes the still-lazy filtered sequence; JoinCommand materialises it.
            streamTable.JoinCommand (node, GetNodeStreams (node, input));
            return true;
        }

        /// <summary>
        /// Every node the router publishes gets its own header and table, filtered by the same
        /// switches. A node without a known domain prints an error line, and the loop moves on to
        /// the next node.
        /// </summary>
        void ShowAllNodes (UserArgumentValues input)
        {
            foreach (StreamingNode node in router.PublishDeployment ())
            {
                StreamingNode
                    capturedNode
                    = node;

                streamTable.JoinCommand (node, GetNodeStreams (capturedNode, input));
            }
        }

        /// <summary>
        /// Holds the terminal number in a public field so that argument parsing can write into it
        /// through an out parameter.
        /// </summary>
        sealed class TerminalFilter
        {
            public int terminalNumber;

            public TerminalFilter ()
            {
            }

            /// <summary>
            /// Matches on either side. A stream implementing both interfaces is kept if either its
            /// Rx or its Tx port equals the number.
            /// </summary>
            internal bool Matches (Stream input)
            {
                return
                    (input is IStreamsIn && (input as IStreamsIn).Rx.Terminal.Port == terminalNumber) ||
                    (input is IStreamsOut && (input as IStreamsOut).Tx.Terminal.Port == terminalNumber);
            }
        }
    }
}
