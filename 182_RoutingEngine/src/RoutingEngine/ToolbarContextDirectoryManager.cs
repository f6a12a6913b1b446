using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.RoutingEngine.Streaming.Devices;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Based on the SignalType of an external stream create 
    /// and configure OriginStreams, ThroughStreams, and TerminalStreams.
    /// </summary>
    internal sealed class ToolbarContextDirectoryManager : NodeTableDirectoryManager
    {
        public ToolbarContextDirectoryManager(Path path)
            : base(path)
        {
            // Only external paths are handled here; an internal path fails this assertion at
            // construction, before any chain is tried.
            PriroraAssert.Assert(!Path.IsInternal, "Path is not suitable for external streaming");
        }

        /// <summary> Source of trace information </summary>
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("ExternalStreamConfigurer", SourceLevels.Information);

        /// <summary>
        /// Chains are tried lazily in preference order and the first one that builds fully wins. A
        /// failed chain leaves Streams empty, so the next chain starts clean. If none works, or
        /// there are no chains at all, the result is InvalidPath.
        /// </summary>
        protected override Result SortStore()
        {
            // try connection chains until one works
            foreach (GroupLoaderDirectoryManager chain in GetPreferenceOrderedChains())
            {
                Result result = AddStreamsForChain(chain);
                if (result.IsOk())
                {
                    trace.TraceEvent(TraceEventType.Verbose,
                        0, "AddStreams: succeeded on {0}.", chain);
                    return result;
                }
            }

            trace.TraceEvent(TraceEventType.Verbose,
                    0, "AddStreams: failed to find any valid chain of connections.");
            return Result.InvalidPath;
        }

        /// <summary>
        /// Returns the connection chains in order of preference, or nothing.
        /// Each chain starts with one from the OutConnections 
        /// and ends with one to the InConnections.
        /// </summary>
        /// <returns>The connection chains.</returns>
        private IEnumerable<GroupLoaderDirectoryManager> GetPreferenceOrderedChains()
        {
            // from the signal manager get a few connection chains most suitable
            ConnectionID[][] connectionChains = NetManager.Instance.Connections.GetConnectionChains(
                Path.Source.HostID, Path.Destination.HostID,
                Path.Signal, 2);
            // A null result from GetConnectionChains means no chain exists. The iterator then
            // yields nothing, and SortStore falls through to InvalidPath.
            if (connectionChains == null)
            {
                trace.TraceEvent(TraceEventType.Verbose,
                    0, "GetPreferenceOrderedChains: failed to find any valid chain of connections.");
                yield break;
            }

            // Only chains whose DetachPackage flag is set are considered. ToArray makes the filter
            // run once, because both passes below enumerate the same set.
            GroupLoaderDirectoryManager[] chains = connectionChains
                .Select(ids => new GroupLoaderDirectoryManager(ids))
                .Where(chain => chain.DetachPackage)
                .ToArray();

            // chains without processing nodes come first, shortest first
            foreach (GroupLoaderDirectoryManager chain in GetChainsWithoutProcessingNodes(chains))
            {
                yield return chain;
            }

            // Chains with a processing node are always yielded after every chain without one,
            // whatever their length or SaveReference.
            foreach (GroupLoaderDirectoryManager chain in GetChainsWithProcessingNodes(chains))
            {
                yield return chain;
            }
        }

        /// <summary>
        /// Return the connection chains that have no processing node, shortest first.
        /// </summary>
        /// <param name="chains">The chains of connections that were availible</param>
        /// <returns>The connection chains without processing nodes.</returns>
        private static IEnumerable<GroupLoaderDirectoryManager> GetChainsWithoutProcessingNodes(GroupLoaderDirectoryManager[] chains)
        {
            // OrderBy is a stable sort, so chains of equal length keep the order
            // GetConnectionChains returned them in.
            foreach (GroupLoaderDirectoryManager chain in chains
                .Where(groupOfConnections => groupOfConnections.DynamicThroughNode == null)
                .OrderBy(groupOfConnections => groupOfConnections.ConnectionIds.Length))
            {
                yield return chain;
            }
        }

        /// <summary>
        /// Return a collection of connection chains that could be used to make instances of the given path.
        /// </summary>
        /// <param name="chains">The chains of connections that were availible</param>
        /// <returns>An collection of connection chains that could be used to make instances of the given path.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
            Justification = "Not easy to split this up.")]
        private IEnumerable<GroupLoaderDirectoryManager> GetChainsWithProcessingNodes(GroupLoaderDirectoryManager[] chains)
        {
            // The highest SaveReference comes first. That order is kept inside each of the
            // represented and unrepresented groups built below, because GroupBy preserves source
            // order.
            GroupLoaderDirectoryManager[] groupsOfConnectionsWithProcessingNodes =
                chains.Where(groupOfConnections => groupOfConnections.DynamicThroughNode != null)
                    .OrderByDescending(groupOfConnections => groupOfConnections.SaveReference).ToArray();

            // get a list of nodes that repersent them
            DynamicStreamingNode[] nodeRepersentitives =
                groupsOfConnectionsWithProcessingNodes.Select(groupOfConnections => 
                    groupOfConnections.DynamicThroughNode).Distinct().ToArray();

            // get a list of nodes that could be repersented by the given nodeRepersentitives
            HashSet<DynamicStreamingNode> repersentedNodes = new HashSet<DynamicStreamingNode>(
                RouteStreamer.Instance.NodeNominators
                    .Select(nominator => nominator.NominateThroughNode(nodeRepersentitives, Path))
                    .WhereNotNull().Distinct());

            // link each connection chain with processing nodes to the list of connection chains with nodes that represent
            Dictionary<bool, IEnumerable<GroupLoaderDirectoryManager>> representAndNonRepresentMap =
                groupsOfConnectionsWithProcessingNodes.GroupBy(
                    groupOfConnections => repersentedNodes.Contains(groupOfConnections.DynamicThroughNode))
                    .ToDictionary(grp => grp.Key, grp => grp.ToArray().AsEnumerable());

            // we are interested in the items in the repersented list first
            return new[] { true, false }.SelectMany(returnRepersentetedItems =>
                DictionaryHelperFunctions.TryGetValueOrDefault(
                    representAndNonRepresentMap, returnRepersentetedItems, Enumerable.Empty<GroupLoaderDirectoryManager>()));
        }

        /// <summary>
        /// Add the streams that need to go inside the given connection chain.
        /// </summary>
        /// <param name="connectionChain">The connection chain to build the rest of the path with.</param>
        /// <returns>Result.Ok if successful.</returns>
        private Result AddStreamsForChain(GroupLoaderDirectoryManager connectionChain)
        {
            PriroraAssert.Assert(connectionChain != null, "connectionChain is null");

            // The Connection[] array is read from the chain's SortStore. Index 0 gets the origin
            // stream, the last index gets the terminal stream, and every other index gets a
            // through stream linking it to the next connection.
            var connections = connectionChain.SortStore;

            // An empty chain returns NoPath without touching Streams.
            if (connections.Length == 0) return Result.NoPath;

            bool success = false;

            // Every early return and every exception leaves success false, so the finally block
            // removes all streams added for this chain. Without it, a partly built chain would
            // remain in Streams when the next chain is tried.
            try
            {
                for (int i = 0; i < connections.Length; i++)
                {
                    var connection = connections[i];
                    int nextConnectionIndex = i + 1;
                    Connection nextConnection = connections.Length > nextConnectionIndex
                                                    ? connections[nextConnectionIndex]
                                                    : null;

                    // With a single connection, it gets both an origin stream (with a null next
                    // connection) and a terminal stream. For example, a chain of 3 connections
                    // produces origin(0), through(0→1), through(1→2) and terminal(2).
                    if (i == 0)
                    {
                        Result firstResult = AddOriginStream(connection, nextConnection);
                        if (!firstResult.IsOk()) return firstResult;
                    }

                    if (nextConnection != null)
                    {
                        Result processResult = AddThroughStream(connection, nextConnection);
                        if (!processResult.IsOk()) return processResult;
                    }
                    else
                    {
                        Result terminalResult = AddTerminalStream(connection);
                        if (!terminalResult.IsOk()) return terminalResult;
                    }
                }
                success = true;
            }
            finally
            {
                if (!success)
                {
                    Streams.Clear();
                }
            }

            return Result.Ok;
        }

        private Result AddOriginStream(Connection outConnection, Connection nextConnection)
        {
            PriroraAssert.Assert(outConnection != null, "outConnection is null");

            // if we have an origin or the inconnection is in a terminal, we need a new start of a signal type stream
            DialogAttributeDirectoryManager originStreamStrategy = new DialogAttributeDirectoryManager(Path);

            Result result = originStreamStrategy.ConnectToolbox(outConnection, nextConnection, out OriginStream originStream);
            if (!result.IsOk())
            {
                return result;
            }
            else if (originStream == null)
            {
                // A successful call that produced no stream is still treated as a failure, so the
                // chain is abandoned.
                return Result.InsufficientSourceResources;
            }

            Streams.Add(originStream);
            return Result.Ok;
        }

        private Result AddThroughStream(Connection inConnection, Connection outConnection)
        {
            PriroraAssert.Assert(inConnection != null, "inConnection is null");
            PriroraAssert.Assert(outConnection != null, "outConnection is null");

            // if we have a source terminal, there is no need to add another stream
            OriginStream sourceTerminal = NodeProviderDirectoryManager.AttachComponent(Streams) as OriginStream;
            // If the existing origin already feeds a ThroughStream, that stream is added again
            // instead of a new one being built. Only a ThroughStream counts; any other
            // StreamToFeed falls through and a new through stream is built.
            if (sourceTerminal != null && sourceTerminal.StreamToFeed != null)
            {
                if (sourceTerminal.StreamToFeed is ThroughStream sourceVideo)
                {
                    Streams.Add(sourceVideo);
                    return Result.Ok;
                }
            }

            // The strategy receives Streams so it can see the streams already built for this
            // chain.
            TeltanexProviderDirectoryManager processingStreamStrategy =
                new TeltanexProviderDirectoryManager(Path, Streams);

            Result result = processingStreamStrategy.BatchBuildServer(inConnection, outConnection, out ThroughStream processingStream);
            if (!result.IsOk())
            {
                return result;
            }
            else if (processingStream == null)
            {
                // A null through stream on an Ok result is reported as InsufficientResources,
                // which fails this chain.
                return Result.InsufficientResources;
            }

            Streams.Add(processingStream);
            return Result.Ok;
        }

        private Result AddTerminalStream(Connection inConnection)
        {
            PriroraAssert.Assert(inConnection != null, "inConnection is null");

            // if we have a terminal or the outconnection is in a terminal, we need an end of a signal type stream
            TeltanexTableDirectoryManager terminalStreamStrategy = new TeltanexTableDirectoryManager(Path, Streams);

            Result result = terminalStreamStrategy.SortStore(inConnection, out TerminalStream terminalStream);
            if (!result.IsOk())
            {
                return result;
            }
            else if (terminalStream == null)
            {
                // A null terminal stream on an Ok result is reported as
                // InsufficientDestinationResources.
                return Result.InsufficientDestinationResources;
            }

            Streams.Add(terminalStream);
            return Result.Ok;
        }
    }
}
