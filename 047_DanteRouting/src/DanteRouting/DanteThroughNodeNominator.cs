/*
 * Chooses which dynamic streaming node should carry a through stream for a Dante endpoint. The
 * streamed signal's source address is looked up first, and if it is a registered Dante source it
 * decides the choice; the destination is tried only otherwise. For the matched endpoint, the first
 * node whose ThroughStreams the injected matcher accepts wins. Null is returned when neither
 * address is Dante or when no node matches.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.DanteRouting;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.DanteRouting
{
    [Export(typeof(INominatesNodes))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DanteThroughNodeNominator : INominatesNodes
    {
        private readonly DanteIoRegistry danteIoRegistry = DanteIoRegistry.Instance;
        private readonly ProcessToken throughStreamMatcher;
        [ImportingConstructor]
        private DanteThroughNodeNominator(ProcessToken
            throughStreamMatcher)
        {
            this.throughStreamMatcher = throughStreamMatcher;
        }

        public DynamicStreamingNode NominateThroughNode(
            DynamicStreamingNode[] dynamicStreamingNodes,
            ISpecifiesStreamedSignal streamedSignalSpecifier)
        {
            var sourceAddress = streamedSignalSpecifier.Source;
            var source = danteIoRegistry.Sources.GetByAddress(sourceAddress);
            if (source != null) return NominateForSource(dynamicStreamingNodes, source);

            var destAddress = streamedSignalSpecifier.Destination;
            var dest = danteIoRegistry.Dests.GetByAddress(destAddress);
            return dest != null ? NominateForDest(dynamicStreamingNodes, dest) : null;
        }

        private DynamicStreamingNode NominateForSource(IEnumerable<DynamicStreamingNode> nodes,
            IDanteAudioSource source)
        {
            // A node is accepted when AddSelection returns non-null, and array order breaks ties,
            // so the earliest matching node is chosen.
            return nodes.FirstOrDefault(node =>
                throughStreamMatcher.AddSelection(node.ThroughStreams, source) != null);
        }

        private DynamicStreamingNode NominateForDest(IEnumerable<DynamicStreamingNode> nodes,
            IDanteAudioDest dest)
        {
            return nodes.FirstOrDefault(node =>
                throughStreamMatcher.AddSelection(node.ThroughStreams, dest) != null);
        }
    }
}
