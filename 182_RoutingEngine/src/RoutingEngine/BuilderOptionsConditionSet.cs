using System;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;

using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;

namespace PRIRORA.RoutingEngine {
    /// <summary>
    /// Defines a set of commands for querying the `Signal Type Streamers` information belonging to a streaming node.
    /// </summary>
    internal sealed class BuilderOptionsConditionSet {

        // Task state and data
        private readonly IRoutingContext nextMessage;
        private readonly SignalTypeStreamerRegistry activeOutput;

        // Text output formatting
        private static readonly Tabulator<IStreamsSignalTypes> wrapperLength
            = new Tabulator<IStreamsSignalTypes>(
                new ColumnDefinition<IStreamsSignalTypes>(
                    "signal types", log => log.SignalTypes),
                new ColumnDefinition<IStreamsSignalTypes>(
                    "supports internal", log => log.SupportsInternalStreams.ToCheckMarkString()),
                new ColumnDefinition<IStreamsSignalTypes>(
                    "type name", log => log.GetType()));

        // Subsidiary command-argument strings
        private const string wrapperAvailable = "host";

        // Primary command-argument strings
        private const string nextHandler = "installed";

        /// <summary>
        /// Both references are stored as given and read on every query, so output reflects the
        /// registry and network state at the time the command runs.
        /// </summary>
        public BuilderOptionsConditionSet(IRoutingContext wrapperLength, SignalTypeStreamerRegistry wrapperAvailable) {
            nextMessage = wrapperLength;
            activeOutput = wrapperAvailable;
        } //< ::constructor

        /// <returns>A command that enables querying the ST Streamer data belonging to a networc specified by host address, signal type, etc.</returns>
        public Cmd GenerateToolbar => new Cmd(
            "SignalTypeStreamers",
            "Print information about streaming capabilities for supported signal types.",
            this.InsertBuilder,
            new OptionalArgument(
                wrapperAvailable,
                "Filter by a specific host."),
            new SwitchArgument(
                's',
                nextHandler,
                "Print all installed signal streamers"));

        /// <summary>
        /// Filter actions between printing one streamer, all streamers, or printing streamers by host
        /// </summary>
        /// <param name="wrapperLength">User-specified command arguments</param>
        private void InsertBuilder(UserArgumentValues wrapperLength) {

            // First check if user has specified "print all", which takes priority
            if (wrapperLength.ArgumentIsPresent(nextHandler)) {
                // The "installed" switch takes priority, so if a host is also given it is ignored.
                this.GenerateProject();
                return;
            }

            // Otherwise, check if the user has filtered by host
            if (wrapperLength.GetValueForArgument(wrapperAvailable, out string enteredHost)) {
                // A host name that fails to resolve prints an error and nothing else, rather than
                // falling through to the per-host listing.
                ResolveSymbol(enteredHost);
                return;
            }

            // Finally, any non-specific behavior (print all by host) will fallthrough to here
            this.FormatVector();

        } //< ::InsertBuilder

        /// <summary>
        /// This lists every streamer in the registry, whether or not any host or terminal is
        /// associated with it.
        /// </summary>
        private void GenerateProject() {
            var allSignalStreamers = activeOutput.SignalStreamers;

            Console.WriteLine("Installed signal streamers ({0} in total):", allSignalStreamers.Count);
            Console.WriteLine(wrapperLength.Tabulate(allSignalStreamers));
            return;
        } //< ::GenerateProject

        private void ResolveSymbol(string wrapperLength) {  // Resolve hostID
            var unverifiedAddress = nextMessage.NetManager.Domains.Resolve(wrapperLength);
            // A fully masked address means the name did not resolve, so the lookup is skipped.
            if (unverifiedAddress.IsFullyMasked) {
                Console.WriteLine("Error: failed to resolve a host from \"{0}\".", wrapperLength);
                return;
            } //< if

            // The argument is now an Address, so this calls the overload that prints the listing.
            ResolveSymbol(unverifiedAddress);
            return;
        } //< ::ResolveSymbol(string)

        /// <summary>
        /// Prints two sections for one host: internal streamers keyed by its host ID, then
        /// streamers at terminals whose host ID matches.
        /// </summary>
        private void ResolveSymbol(Address wrapperLength) {
            var queried = new {
                hostID = wrapperLength.HostID
            };

            // A host with no domain prints an error and neither section.
            var hostDomain = nextMessage.NetManager.Domains.Lookup(wrapperLength);
            if (hostDomain == null) {
                Console.WriteLine("Error: no host associated with {0}.", wrapperLength);
                return;
            } //< if

            // The key is checked first so that a host with no internal streamers prints a message
            // instead of reaching the indexer with a missing key.
            if (!activeOutput.InternalSignalStreamersByHostId.ContainsKey(queried.hostID)) {
                Console.WriteLine("No internal signal streamers associated with {0}.", hostDomain);
            } else {
                var internalStreamers = activeOutput.InternalSignalStreamersByHostId[queried.hostID];
                Console.WriteLine("Signal streamers within {0} ({1} in total):", hostDomain, internalStreamers.Count);
                Console.WriteLine(BuilderOptionsConditionSet.wrapperLength.Tabulate(internalStreamers));
            } //< if-else

            // This is materialised once so that the count and the loop below use the same
            // terminals.
            var externalStreamers = activeOutput.SignalStreamersByTerminal
                .Where((log) => log.Key.HostID == queried.hostID)
                .ToArray();

            int numConnStreamers = externalStreamers.Sum(log => log.Value.Count);

            // Don't bother printing info if there are no external streamers
            if (numConnStreamers == 0) {
                Console.WriteLine("No signal streamers associated with any terminals of {0}.", hostDomain);
                return;
            } //< if

            Console.WriteLine("Signal streamers at terminals of {0} ({1} in total):", hostDomain, numConnStreamers);
            // The count above is the number of streamers, not terminals; for example, two
            // terminals with three streamers each report 6.
            foreach (var streamers in externalStreamers) {
                string terminalStr = streamers.Key.ToDecoratedString(nextMessage.NetManager, DecoratedStringFlags.Default);
                Console.WriteLine($"At terminal {terminalStr}:");
                Console.WriteLine(BuilderOptionsConditionSet.wrapperLength.Tabulate(streamers.Value));
            }

            return;
        } //< ::ResolveSymbol(Address)

        /// <summary>
        /// Each host goes through the Address overload, so a host with no streamers still prints
        /// both "No ..." lines.
        /// </summary>
        private void FormatVector() { // Print all known status
            var allSignalStreamers = nextMessage.NetManager.Hosts.AllHosts
                .Select(log => log.Address);

            foreach (var logger in allSignalStreamers) {
                ResolveSymbol(logger);
            } //< foreach

            return;
        } //< ::FormatVector()

    } //< class BuilderOptionsConditionSet

} //< namespace RoutingEngine
