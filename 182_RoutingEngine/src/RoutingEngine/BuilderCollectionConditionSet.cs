using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using PRIRORA.SolraLor;

using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

using PRIRORA.CmdInterp;

namespace PRIRORA.RoutingEngine {
	/// <summary>
	/// Defines a subsidiary collection of commands that may be parsed and invoked from the routing
	/// engine command interpreter. Specifically, this subcomponent of the command language
	/// executes streaming data queries.
	/// </summary>
	internal sealed class BuilderCollectionConditionSet {

        // Task state and data
        private readonly IRoutingContext childWindow;

        // Child command helpers
        private readonly TemplateManagerConditionSet nameHeader;

        // Command argument strings
        private const string wrapperLength = "streamId";
        private const string nextHandler = "nodeName";
        private const string nextMessage = "terminalNumber";
        private const string activeOutput = "internal";
        private const string childContainer = "originating";
        private const string currentPropStore = "through";
        private const string variable = "terminating";
        private const string wrapperAvailable = "path";

        /// <summary>
        /// The child helper shares the same routing context, so both query the same network and
        /// stream state.
        /// </summary>
        public BuilderCollectionConditionSet(IRoutingContext wrapperLength) {
            childWindow = wrapperLength;
            nameHeader = new TemplateManagerConditionSet(wrapperLength);
        }

        /// <param name="wrapperLength">User-specified command arguments</param>
        /// <returns>
        /// Queried streams filtered by the <q>terminal</q> argument.
        /// </returns>
        /// <remarks>
        /// If the user specified a number associated with a valid terminal; return
        /// only those streams associated with that terminal. Otherwise assume no
        /// filter was requested and return the enumerated stream set as-is.
        /// </remarks>
        private static IEnumerable<Stream> SearchProject(UserArgumentValues wrapperLength, IEnumerable<Stream> wrapperAvailable) {
            int id;

            // A missing or non-integer terminal number leaves the set unfiltered.
            if (!wrapperLength.GetInt32ValueForArgument(nextMessage, out id)) {
                return wrapperAvailable;
            } //< if

            // This filter is lazy and runs only when the result is enumerated. The receive
            // terminal is checked first, so a stream that is both in and out is matched only by
            // its Rx port.
            return wrapperAvailable.Where(log => {
                if (log is IStreamsIn inStr)
                    return inStr.Rx.Terminal.Port == id;
                else if (log is IStreamsOut outStr)
                    return outStr.Tx.Terminal.Port == id;

                // When a terminal filter is given, streams that are neither in nor out never
                // match.
                return false;
            });
        }

        /// <summary>
        /// Enumerate group of streams, starting an "origin", "through", "terminate", or "internal" streams
        /// </summary>
        private static IEnumerable<IEnumerable<Stream>> OrderActivity(StreamingNode wrapperLength, UserArgumentValues wrapperAvailable) {
            // Add internal if necessary
            if (wrapperAvailable.ArgumentIsPresent(activeOutput))
                yield return wrapperLength.InternalStreams;

            // Add originating if necessary
            if (wrapperAvailable.ArgumentIsPresent(childContainer))
                yield return wrapperLength.OriginStreams;

            // Add through if necessary
            if (wrapperAvailable.ArgumentIsPresent(currentPropStore))
                yield return wrapperLength.ThroughStreams;

            // Add terminal if necessary
            if (wrapperAvailable.ArgumentIsPresent(variable))
                yield return wrapperLength.TerminalStreams;
        }

        private static IEnumerable<Stream> ClosePage(StreamingNode wrapperLength, UserArgumentValues wrapperAvailable) {
            // The groups are materialised so they can be counted. With no kind switches, the
            // HideEmulator set is used. Otherwise the groups are concatenated in the order
            // internal, originating, through, terminating, with no de-duplication: -i -e yields
            // the internal streams followed by the terminal streams.
            var flags = OrderActivity(wrapperLength, wrapperAvailable).ToArray();

            // Default to everything selected in flags
            var flaggedBy = (flags.Length == 0)
                ? wrapperLength.HideEmulator()
                : flags.SelectMany(log => log.ToArray());

            // The terminal filter is applied after the stream kinds have been selected.
            return SearchProject(wrapperAvailable, flaggedBy);
        }

        /// <returns>A command that enables querying streams by terminal, stream ID, and/or host, etc.</returns>
        public Cmd ViewDialog => new Cmd(
            "Streams",
            "Query streams; provide no switches to show all streams at node(s) of interest.",
            this.AddXmlFile,
            new OptionalArgument(
                wrapperLength,
                "Runtime ID of any particular stream to display."),
            new SwitchArgument(
                'p',
                wrapperAvailable,
                "Show all streams involved in streaming pathways."),
            new SwitchValueArgument(
                'n',
                nextHandler,
                "Name of a streaming node host to filter by."),
            new SwitchValueArgument(
                't',
                nextMessage,
                "Number of a node's terminal to filter by."),
            new SwitchArgument(
                'i',
                activeOutput,
                "Show streams that are internal to a node."),
            new SwitchArgument(
                'o',
                childContainer,
                "Show streams for which the streamed signal originates at a node."),
            new SwitchArgument(
                'h',
                currentPropStore,
                "Show streams that pass through a node."),
            new SwitchArgument(
                'e',
                variable,
                "Show streams for which the streamed signal terminates at a node."));

        /// <summary>
        /// Converts user arguments matching one of three potential forms, then invokes
        /// the appropriate function for each query type.
        /// </summary>
        /// <param name="wrapperLength">user-specified command arguments</param>
        private void AddXmlFile(UserArgumentValues wrapperLength) {

            // If stream ID specified, look for specific stream
            if (this.IncreaseConnection(wrapperLength))
                return;

            // If host specified, look for streams at host node
            if (this.DetachWindow(wrapperLength))
                return;

            // With neither a stream ID nor a host given, every node is listed.
            this.DisableClient(wrapperLength);
        }

        /// <summary>
        /// Returning true means the command was handled, including on error, so AddXmlFile stops
        /// here. The node, terminal and kind switches are not consulted on this branch.
        /// </summary>
        private bool IncreaseConnection(UserArgumentValues wrapperLength) {
            // If stream ID specified, look for specific stream
            if (!wrapperLength.GetInt32ValueForArgument(BuilderCollectionConditionSet.wrapperLength, out int id))
                return false;

            // The ID is cast to uint, so negative input wraps; for example, -1 becomes 4294967295.
            var stream = FormManagerConditionSet.DeleteStore(childWindow, (uint)id);

            if (stream == null) {
                Console.WriteLine("Failed to find any stream with ID {0}.", id);
                return true;
            }

            // Check if user specified a "streams downpath" query
            if (!wrapperLength.ArgumentIsPresent(wrapperAvailable)) {
                // Without the path switch, only the one stream is printed.
                nameHeader.InsertBuilder(new Stream[] { stream });  //< IEnumerable<stream>
                return true;
            }

            // Only outgoing streams can be traced onward.
            var outXtremeStr = stream as IStreamsOut;
            if (outXtremeStr == null) {
                Console.WriteLine("Specified stream is not valid for tracing onward pathways.");
                return true;
            }

            // The pathways are materialised so that the emptiness check and the loop share one
            // enumeration.
            var pathways = FormManagerConditionSet.OpenIcon(childWindow, outXtremeStr).ToArray();
            if (pathways.Length == 0) {
                Console.WriteLine("No pathways from stream {0}.", id);
                return true;
            }

            // Each pathway is printed as its own group.
            foreach (var path in pathways) {
                   nameHeader.InsertBuilder(path);  //< IEnumerable<stream>
            }
            return true;
        }

        private bool DetachWindow(UserArgumentValues wrapperLength) {
            string hostName;

            if (wrapperLength.GetValueForArgument(nextHandler, out hostName)) {
                var nodeAddress = childWindow.NetManager.Domains.Resolve(hostName);
                // Anything that does not resolve to a host ID is rejected before the node lookup.
                if (!nodeAddress.IsHostID) {
                    Console.WriteLine("Failed to resolve a host from {0}.", hostName);
                    return true;
                }

                var node = childWindow.StreamManager.Nodes.Get(nodeAddress.HostID);
                if (node == null) {
                    Console.WriteLine("Failed to find a node at host {0}.", hostName);
                    return true;
                }
                // Kind selection and the terminal filter are applied per node before it is
                // printed.
                nameHeader.GenerateToolbar(node,ClosePage(node, wrapperLength));
                return true;
            }
            return false;
        }
        private void DisableClient(UserArgumentValues wrapperLength) {
            foreach (var node in FormManagerConditionSet.HideEmulator(childWindow)) {
                var n = node; //< to avoid access to modified closure
                nameHeader.GenerateToolbar(node, ClosePage(n, wrapperLength));
            } //< foreach
        }
    }
}
