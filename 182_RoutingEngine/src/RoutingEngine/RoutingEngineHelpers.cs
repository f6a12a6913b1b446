/*
 * Extension helpers on Router walk the streaming graph and resolve routing requests, and a console
 * command prints the signal streamer registry. Streaming nodes come from the router's stream
 * manager for each host known to the NetManager.Instance singleton. Their streams are flattened,
 * filtered by which stream feeds which, and walked depth-first into source-to-leaf chains.
 * ResolveToAddressedRoutesSpecifier turns named client, source and destination domains into
 * addresses through the same singleton, stopping at the first failure. SignalTypeStreamersCommand
 * picks one of three report modes from its arguments and writes tables built by one shared
 * Tabulator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine {
    internal static class RouterExtensions {
        /// <summary>
        /// Maps every host known to NetManager to its HostID, looks each up in the router's node
        /// registry and drops the null results, so only hosts that have a streaming node appear.
        /// The query is lazy and is re-run on each enumeration.
        /// </summary>
        public static IEnumerable<StreamingNode> GetStreamingNodes(this Router router) {
            Registry<HostID, StreamingNode> streamingNodes = router.StreamManager.Nodes;
            return
                NetManager.Instance.Hosts.AllHosts.Select(host => host.Address.HostID)
                          .Select(streamingNodes.Get)
                          .WhereNotNull();
        }

        /// <summary>
        /// Flattens the streams that StreamingNodeExtensions.ChangeProcess yields for each
        /// streaming node. Like GetStreamingNodes it is lazy, so every enumeration walks the hosts
        /// again.
        /// </summary>
        public static IEnumerable<Stream> GetAllStreams(this Router router) {
            return router.GetStreamingNodes()
                         .SelectMany(node => StreamingNodeExtensions.ChangeProcess(node));
        }

        /// <summary>
        /// Linear scan over all streams; returns the first stream with a matching RuntimeUid, or
        /// null when none matches.
        /// </summary>
        public static Stream FindStreamByRuntimeUid(this Router router, uint runtimeUid) {
            return router.GetAllStreams().FirstOrDefault(stream => stream.RuntimeUid == runtimeUid);
        }

        /// <summary>
        /// Keeps only streams that take input and whose feeding stream is the given source,
        /// compared by reference. ToArray takes a snapshot, so each call scans all streams once and
        /// the caller can iterate the result repeatedly.
        /// </summary>
        public static IEnumerable<Stream> GetStreamsFedBy(this Router router, IStreamsOut source) {
            return
                router.GetAllStreams()
                      .OfType<IStreamsIn>()
                      .Where(streamsIn => GetFeedingStream(streamsIn) == source)
                      .Cast<Stream>()
                      .ToArray();
        }

        /// <summary>
        /// Returns null both for a null argument and when FeedingStream is not a Stream, so such
        /// inputs never match a source in GetStreamsFedBy.
        /// </summary>
        public static Stream GetFeedingStream(IStreamsIn streamsIn) {
            if (streamsIn == null) {
                return null;
            }
            return streamsIn.FeedingStream as Stream;
        }

        /// <summary>
        /// Seeds the shared stack with the source and starts the depth-first walk. If source is not
        /// a Stream, null is pushed and the walk yields a single chain holding just null.
        /// </summary>
        public static IEnumerable<IEnumerable<Stream>> GetStreamChains(this Router router, IStreamsOut source) {
            var nextStreamStack = new Stack<Stream>();
            nextStreamStack.Push(source as Stream);
            return GetStreamChains(router, nextStreamStack);
        }

        /// <summary>
        /// Depth-first walk over a shared stack whose top is the current stream. A top that is not
        /// IStreamsOut is a leaf, and the stack is copied in reverse so the chain runs source
        /// first. Example: A feeds B and C, and B feeds D, where C and D are not IStreamsOut; the
        /// chains are [A,B,D] and [A,C]. An IStreamsOut with nothing fed by it yields no chain.
        /// Because the iterator is lazy, the stack changes as the caller advances, but each yielded
        /// array is an independent copy.
        /// </summary>
        public static IEnumerable<Stream[]> GetStreamChains(this Router router, Stack<Stream> streamStack) {
            var streamsIn = streamStack.Peek() as IStreamsOut;
            if (streamsIn == null) {
                yield return streamStack.Reverse().ToArray();
                yield break;
            }

            foreach (Stream nextStream in router.GetStreamsFedBy(streamsIn)) {
                // Pushing before recursing and popping afterwards restores the stack, so each
                // sibling branch starts from the same prefix.
                streamStack.Push(nextStream);
                foreach (Stream[] streams in router.GetStreamChains(streamStack)) {
                    yield return streams;
                }
                streamStack.Pop();
            }
        }

        /// <summary>
        /// Resolves the client, then every source, then every destination, returning the first
        /// failing Result. On any failure the out parameter stays null. It is only set when all
        /// names resolve.
        /// </summary>
        public static Result ResolveToAddressedRoutesSpecifier(
            this Router router,
            NamedRoutesSpecifier namedSpecifier,
            out AddressedRoutesSpecifier addressedSpecifier) {
            PriroraAssert.Assert(namedSpecifier != null);
            addressedSpecifier = null;

#pragma warning disable SA1008 // Opening parenthesis must be spaced correctly
            var sources = namedSpecifier.Sources.ToArray();
            var destinations = namedSpecifier.Destinations.ToArray();
#pragma warning restore SA1008 // Opening parenthesis must be spaced correctly

            HostID clientId;
            DomainName clientName = namedSpecifier.ClientName;
            // With no client name, the local host becomes the routing client.
            if (clientName == null) {
                clientId = NetManager.Instance.LocalId;
                router.Trace.TraceEvent(
                                       System.Diagnostics.TraceEventType.Verbose,
                                       0,
                                       "ResolveToAddressedRoutesSpecifier: implicitly using local host {0} as routing client",
                                       clientId);
            }
            else {
                Address resolve = NetManager.Instance.Domains.Resolve(clientName);
                clientId = resolve.HostID;
                // An unset HostID means the client name did not resolve to any host.
                if (!clientId.IsSet) {
                    router.Trace.TraceEvent(
                                           System.Diagnostics.TraceEventType.Error,
                                           0,
                                           "ResolveToAddressedRoutesSpecifier: unknown client {0}",
                                           clientName);
                    return Result.UnknownClient;
                }
            }

            var sourceAddr = new List<Address>();
            foreach (DomainName source in sources) {
                try {
                    // Sources are resolved with IoStyle.Input. The qualification check below
                    // rejects addresses that resolve to less than a routing interface.
                    Address address = NetManager.Instance.Domains.Resolve(source, IoStyle.Input);

                    // There has to be at least a routing interface or higher. FullyMasked means someone is broken in some way
                    if (address.QualifiedTo < Address.QualificationLevel.RoutingInterface) {
                        router.Trace.TraceEvent(
                                               System.Diagnostics.TraceEventType.Error,
                                               0,
                                               "ResolveToAddressedRoutesSpecifier: unknown source domain '{0}'",
                                               source);
                        return Result.UnknownSource;
                    }
                    router.Trace.TraceEvent(
                                           System.Diagnostics.TraceEventType.Verbose,
                                           0,
                                           "ResolveToAddressedRoutesSpecifier: got '{0}' for '{1}",
                                           address,
                                           source);
                    sourceAddr.Add(address);
                }
                catch (FormatException) {
                    // A malformed source name surfaces as FormatException from Resolve and gets
                    // the same UnknownSource result as an under-qualified one.
                    router.Trace.TraceEvent(
                                           System.Diagnostics.TraceEventType.Error,
                                           0,
                                           "ResolveToAddressedRoutesSpecifier: badly formatted source domain '{0}'",
                                           source);
                    return Result.UnknownSource;
                }
            }

            var destAddr = new List<Address>();
            foreach (DomainName destination in destinations) {
                try {
                    // Mirrors the source loop, but resolves with IoStyle.Output and reports
                    // UnknownDestination.
                    Address address = NetManager.Instance.Domains.Resolve(destination, IoStyle.Output);

                    // There has to be at least a routing interface or higher. FullyMasked means someone is broken in some way
                    if (address.QualifiedTo < Address.QualificationLevel.RoutingInterface) {
                        router.Trace.TraceEvent(
                                               System.Diagnostics.TraceEventType.Error,
                                               0,
                                               "ResolveToAddressedRoutesSpecifier: unknown destination domain '{0}'",
                                               destination);
                        return Result.UnknownDestination;
                    }
                    router.Trace.TraceEvent(
                                           System.Diagnostics.TraceEventType.Verbose,
                                           0,
                                           "ResolveToAddressedRoutesSpecifier: got '{0}' for '{1}",
                                           address,
                                           destination);
                    destAddr.Add(address);
                }
                catch (FormatException) {
                    router.Trace.TraceEvent(
                                           System.Diagnostics.TraceEventType.Error,
                                           0,
                                           "ResolveToAddressedRoutesSpecifier: badly formatted destination domain '{0}'",
                                           destination);
                    return Result.UnknownDestination;
                }
            }

            // Client, layer and replace mode come from the named specifier, while the failure
            // policy is always Abort.
            addressedSpecifier = new AddressedRoutesSpecifier(sourceAddr, destAddr) {
                ClientId = clientId,
                Layer = namedSpecifier.Layer,
                Behaviour = new RoutingBehaviour(FailurePolicy.Abort, namedSpecifier.ReplaceMode)
            };

            return Result.Ok;
        }
    }

    /// <summary>
    ///     Handles the command-interpreter level logic of the 'SignalTypeStreamers' command.
    /// </summary>
    internal sealed class SignalTypeStreamersCommand {
        /// <summary>
        /// These argument names are used both when the Cmd is declared and when Execute reads
        /// values, so the two must stay identical.
        /// </summary>
        private const string HostArgument = "host";
        private const string InstalledArgument = "installed";

        /// <summary>
        ///     Table for displaying information about signal streamer types.
        /// </summary>
        private static readonly Tabulator<IStreamsSignalTypes> StreamerTable =
            new Tabulator<IStreamsSignalTypes>(
                new ColumnDefinition<IStreamsSignalTypes>(
                    "signal types",
                    streamer => streamer.SignalTypes),
                new ColumnDefinition<IStreamsSignalTypes>(
                    "supports internal",
                    streamer => streamer.SupportsInternalStreams.ToCheckMarkString()),
                new ColumnDefinition<IStreamsSignalTypes>(
                    "type name",
                    streamer => streamer.GetType()));

        private readonly Router routingEngine;

        /// <summary>
        /// The registry supplies three views used below: all installed streamers, internal
        /// streamers keyed by HostID, and streamers keyed by Terminal.
        /// </summary>
        private readonly SignalTypeStreamerRegistry streamerRegistry;

        public SignalTypeStreamersCommand(Router routingEngine, SignalTypeStreamerRegistry streamerRegistry) {
            this.routingEngine = routingEngine;
            this.streamerRegistry = streamerRegistry;
        }

        /// <summary>
        /// Builds a new Cmd on every read, bound to Execute with an optional host filter and the
        /// installed switch.
        /// </summary>
        public Cmd Command =>
            new Cmd(
                "SignalTypeStreamers",
                "Print information about streaming capabilities for supported signal types.",
                Execute,
                new OptionalArgument(HostArgument, "Filter by a specific host."),
                new SwitchArgument('s', InstalledArgument, "Print all installed signal streamers"));

        /// <summary>
        /// Precedence: the installed switch wins over a host filter, and with neither present every
        /// known host is printed.
        /// </summary>
        private void Execute(UserArgumentValues arguments) {
            if (arguments.ArgumentIsPresent(InstalledArgument)) {
                PrintInstalledStreamers();
                return;
            }

            string hostName;
            if (arguments.GetValueForArgument(HostArgument, out hostName)) {
                PrintStreamersForHost(hostName);
                return;
            }

            PrintStreamersForAllHosts();
        }

        private void PrintInstalledStreamers() {
            HashSet<IStreamsSignalTypes> streamers = streamerRegistry.SignalStreamers;
            Console.WriteLine("Installed signal streamers ({0} in total):", streamers.Count);
            Console.WriteLine(StreamerTable.Tabulate(streamers));
        }

        private void PrintStreamersForHost(string hostName) {
            // A fully masked address means the name resolved to nothing; the error is printed and
            // no exception is raised.
            Address streamFor = NetManager.Instance.Domains.Resolve(hostName);

            if (streamFor.IsFullyMasked) {
                Console.WriteLine("Error: failed to resolve a host from \"{0}\".", hostName);
                return;
            }

            PrintStreamersForHost(streamFor);
        }

        private void PrintStreamersForHost(Address hostAddress) {
            // Reverse lookup gives the display name; an address with no domain prints an error and
            // skips both sections.
            DomainName hostDomain = NetManager.Instance.Domains.Lookup(hostAddress);
            if (hostDomain == null) {
                Console.WriteLine("Error: no host associated with {0}.", hostAddress);
                return;
            }

            HostID hostId = hostAddress.HostID;

            // First handle streamers that do not translate to network connections.
            if (!streamerRegistry.InternalSignalStreamersByHostId.ContainsKey(hostId)) {
                Console.WriteLine("No internal signal streamers associated with {0}.", hostDomain);
            }
            else {
                HashSet<IStreamsSignalTypes> streamers = streamerRegistry.InternalSignalStreamersByHostId[hostId];
                Console.WriteLine("Signal streamers within {0} ({1} in total):", hostDomain, streamers.Count);
                Console.WriteLine(StreamerTable.Tabulate(streamers));
            }

            // Terminal streamers are matched by the HostID of their terminal. The array is
            // materialised so it is summed and then iterated without rescanning the registry.
            KeyValuePair<Terminal, HashSet<IStreamsSignalTypes>>[] streamsForHost =
                streamerRegistry.SignalStreamersByTerminal
                                .Where(kvp => kvp.Key.HostID == hostId)
                                .ToArray();

            // This counts streamers, not terminals. Each terminal can hold several streamers, so
            // the printed total sums the streamers of every terminal group.
            int streamersCountTotal = streamsForHost.Sum(kvp => kvp.Value.Count);
            // The total is also zero when matching terminals exist but all their sets are empty,
            // so nothing but this message is printed in that case.
            if (streamersCountTotal == 0) {
                Console.WriteLine("No signal streamers associated with any terminals of {0}.", hostDomain);
                return;
            }

            Console.WriteLine(
                               "Signal streamers at terminals of {0} ({1} in total):",
                               hostDomain,
                               streamersCountTotal);
            foreach (KeyValuePair<Terminal, HashSet<IStreamsSignalTypes>> kvp in streamsForHost) {
                // Each terminal group gets its own heading and table.
                string streamersKey = kvp.Key.ToDecoratedString();
                Console.WriteLine("At terminal " + streamersKey + ":");
                Console.WriteLine(StreamerTable.Tabulate(kvp.Value));
            }
        }

        private void PrintStreamersForAllHosts() {
            // Passes each host's Address straight to the Address overload, skipping name
            // resolution. A host without a domain prints an error line and the loop continues.
            foreach (Address label in NetManager.Instance.Hosts.AllHosts.Select(host => host.Address)) {
                PrintStreamersForHost(label);
            }
        }
    }
}
