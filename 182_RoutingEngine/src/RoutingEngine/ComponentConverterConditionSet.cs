/*
 * Collects the chains of connections that could carry one signal path's streamed signal from its
 * source host to its destination host, and offers them in the order they should be tried. The
 * constructor fetches the chains from the context's connection manager, wraps each one, and keeps
 * only the wrappers that pass their check. SelectPartitionAndPublishAssistant yields the chains
 * with no dynamic through node first, then the dynamic chains allowed by the context's node
 * nominators. The path and the kept chains are held until Dispose, which disposes every kept
 * chain.
 */
namespace PRIRORA.RoutingEngine {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using SolraLor;
    using SolraLor.Connections;
    using UtilsLib;
    using PRIRORA.RoutingEngine.Streaming;

    internal sealed class ComponentConverterConditionSet : DisposableObject {
        private BitmapListConditionSet signalPath;

        public ComponentConverterConditionSet(BitmapListConditionSet wrapperLength) {
            // The chains are fetched before signalPath is assigned, so if the connection manager
            // returns null the exception leaves the instance without chains.
            System.Collections.Generic.IEnumerable<SolraLor.Connections.ConnectionID[]> connectionChains =
                GetConnectionChains(wrapperLength);
            signalPath = wrapperLength;
            // Only chains whose ViewXmlFileAndPublishAssistant is true are kept, the others are
            // disposed; the array is built once and reused by both chain sequences.
            chains =
                connectionChains.Select(ids => new EmulatorResolverConditionSet(wrapperLength.Context, ids))
                    .Where(chain => {
                        if (chain.ViewXmlFileAndPublishAssistant) return true;
                        chain.Dispose();
                        return false;
                    })
                    .ToArray();
        }

        /// <summary>
        ///     Returns the connection chains that lead from the source host to the destination host.
        /// </summary>
        private static IEnumerable<ConnectionID[]> GetConnectionChains(BitmapListConditionSet path) {
            SolraLor.Connections.ConnectionsManager connections = path.Context.NetManager.Connections;
            Streaming.ISpecifiesStreamedSignal specifier = path.StreamedSignalSpecifier;

            ConnectionID[][] result = connections.GetConnectionChains(specifier.Source.HostID,
                specifier.Destination.HostID, specifier.Signal,
                2);
            // An empty array is not an error here; it just leaves no chains to offer.
            if (result == null) {
                throw new ApplicationException("Got null connection chains for external path");
            }
            return result;
        }

        private TraceSource Tracer {
            get { return signalPath.Context.Trace; }
        }

        public IEnumerable<EmulatorResolverConditionSet> SelectPartitionAndPublishAssistant {
            get {
                // Both getters run while the array is built: StaticChains only creates a lazy
                // iterator, but DynamicChains sorts its chains and asks the nominators right away.
                return Enumerables.Flatten(new[] { StaticChains, DynamicChains });
            }
        }

        /// <summary>
        ///     Return the connection chains that pass through no dynamic node, shortest first.
        /// </summary>
        private IEnumerable<EmulatorResolverConditionSet> StaticChains {
            get {
                // OrderBy is stable, so chains of equal path length keep the order the connection
                // manager returned them in; for example, lengths 3, 2, 2 become 2, 2, 3 with the
                // two 2s in their original order.
                IEnumerable<EmulatorResolverConditionSet> ordered =
                    chains.Where(chain => chain.DynamicThroughNode == null).
                        OrderBy(chain => chain.FormatPathAndPublishAssistant.Length);
                foreach (EmulatorResolverConditionSet chain in ordered) {
                    // The message is built by a lambda, so the chain is only turned into text when
                    // verbose tracing is on.
                    TraceLazy(TraceEventType.Verbose,
                        () => "Nominating static chain " + chain);
                    yield return chain;
                }
            }
        }

        /// <summary>
        ///     Return the connection chains that pass through a dynamic node, limited to the
        ///     dynamic nodes that the node nominators nominate.
        /// </summary>
        private IEnumerable<EmulatorResolverConditionSet> DynamicChains {
            get {
                // ToArray fixes the descending order once, so the candidate nodes and the final
                // filter see the same chains in the same order.
                EmulatorResolverConditionSet[] dynamicChains =
                    chains.Where(chain => chain.DynamicThroughNode != null)
                        .OrderByDescending(chain => chain.AllocateTreeNodeAndPublishAssistant)
                        .ToArray();
                HashSet<DynamicStreamingNode> nominated =
                    NominateDynamicNodes(DeploymentEventArgsConditionSet.HideEmulator(dynamicChains));
                TraceLazy(TraceEventType.Verbose,
                    () => $"Nominated dynamic nodes: {DescribeNodes(nominated)}.");
                return DeploymentEventArgsConditionSet.PublishAssistant(dynamicChains, nominated);
            }
        }

        /// <summary>
        ///     Return the distinct dynamic nodes that the node nominators nominate
        /// </summary>
        private HashSet<DynamicStreamingNode> NominateDynamicNodes(DynamicStreamingNode[] candidates) {
            // Every nominator is asked with the same candidates and the path's signal specifier;
            // null answers are dropped and repeats collapse, so having no nominators gives an
            // empty set.
            return
                new HashSet<DynamicStreamingNode>(
                    signalPath.Context.NodeNominators.Select(nominator => nominator.NominateThroughNode(candidates,
                            signalPath.StreamedSignalSpecifier))
                        .WhereNotNull().Distinct());
        }

        private void TraceLazy(TraceEventType eventType, Func<string> message) {
            if (Tracer.Switch.ShouldTrace(eventType)) {
                Tracer.TraceEvent(eventType, 0, message());
            }
        }

        private string DescribeNodes(ICollection<DynamicStreamingNode> nodes) {
            // For example, no nodes gives "none", and two nodes give their decorated local IDs
            // joined by ", ".
            return nodes.Count <= 0
                ? "none"
                : nodes.Select(DescribeNode).AsString(false, false, ", ");
        }

        /// <summary>
        /// </summary>
        /// <param name="canDisposeManagedResources"> True to release both managed and unmanaged
        ///     resources; false to release only unmanaged resources. </param>
        protected override void Dispose(bool canDisposeManagedResources) {
            // The finally block makes the base disposal run even if disposing a chain throws.
            try {
                if (canDisposeManagedResources) {
                    signalPath = null;
                    // Setting chains to null afterwards makes a second call skip the chain
                    // disposal.
                    EmulatorResolverConditionSet[] toDispose = chains;
                    if (toDispose != null) {
                        toDispose.DisposeAll();
                        chains = null;
                    }
                }
            } finally {
                base.Dispose(canDisposeManagedResources);
            }
        }

        private string DescribeNode(DynamicStreamingNode node) {
            return node.LocalID.ToDecoratedString(signalPath.Context.NetManager,
                DecoratedStringFlags.LocalPrefix);
        }

        private EmulatorResolverConditionSet[] chains;
    }
}
