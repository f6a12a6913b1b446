/*
 * Picks, from a set of dynamic streaming nodes, the node that should carry a streamed signal
 * between Dante endpoints. The signal's source address is looked up as a registered Dante source
 * first, and only if that fails is its destination address looked up as a Dante destination.
 * Either way, each node's through-streams are offered to ViewSettings.CloseStub, and the first
 * node giving a non-null result is returned; null means no match.
 */
namespace PRIRORA.DanteRouting
{
    using PRIRORA.DanteRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine.Streaming;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    [Export(typeof(INominatesNodes))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DanteNodeNominator : INominatesNodes
    {
        private readonly DanteIORegistry registry;

        private readonly ViewSettings streamLookup;

        [ImportingConstructor]
        private DanteNodeNominator(DanteIORegistry registry, ViewSettings streamLookup)
        {
            this.registry = registry;
            this.streamLookup = streamLookup;
        }
        /// <summary>
        /// The source takes precedence. Once the source address resolves, the destination is never
        /// examined, even when no node matches that source.
        /// </summary>
        public DynamicStreamingNode NominateThroughNode(DynamicStreamingNode[] dynamicStreamingNodes, ISpecifiesStreamedSignal streamedSignalSpecifier)
        {
            Address sourceAddress = streamedSignalSpecifier.Source;
            IDanteAudioSource source = registry.Sources.GetByAddress(sourceAddress);
            if (source != null)
            {
                return FindNodeForSource(dynamicStreamingNodes, source);
            }
            Address destAddress = streamedSignalSpecifier.Destination;
            IDanteAudioDest dest = registry.Dests.GetByAddress(destAddress);
            if (dest != null)
            {
                return FindNodeForDest(dynamicStreamingNodes, dest);
            }
            return null;
        }
        private DynamicStreamingNode FindNodeForSource(IEnumerable<DynamicStreamingNode> nodes, IDanteAudioSource source)
        {
            // Nodes are tried in array order, so the earliest match wins. An empty array gives
            // null.
            return nodes.FirstOrDefault(node => streamLookup.CloseStub(node.ThroughStreams, source) != null);
        }
        private DynamicStreamingNode FindNodeForDest(IEnumerable<DynamicStreamingNode> nodes, IDanteAudioDest dest)
        {
            return nodes.FirstOrDefault(node => streamLookup.CloseStub(node.ThroughStreams, dest) != null);
        }
    }

}
