/*
 * Picks, from the candidate dynamic streaming nodes, the one that already carries the stream a
 * signal specification refers to. The source address is tried first: if it names a registered
 * Dante source, the first node whose through streams the stream lookup matches to that source is
 * returned. The destination address is tried the same way only when the source is not registered.
 */
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;

using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.DanteRouting
{
    [Export(typeof (INominatesNodes))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ToolbarScope : INominatesNodes
    {
        readonly DanteIORegistry ioRegistry;
        readonly ComponentToken streamLookup;
        [ImportingConstructor]
        ToolbarScope(DanteIORegistry ioRegistry,
                     ComponentToken streamLookup)
        {
            this.ioRegistry = ioRegistry;
            this.streamLookup = streamLookup;
        }

        #region INominatesNodes Members

        public DynamicStreamingNode NominateThroughNode(DynamicStreamingNode[] dynamicStreamingNodes,
                                                        ISpecifiesStreamedSignal streamedSignalSpecifier)
        {
            Address sourceAddress = streamedSignalSpecifier.Source;
            IDanteAudioSource audioSource = this.ioRegistry.Sources.GetByAddress(sourceAddress);
            // A registered source that no node carries still yields null here, and the destination
            // is not consulted.
            if (audioSource != null)
            {
                return this.FindNodeForSource(dynamicStreamingNodes, audioSource);
            }

            Address destAddress = streamedSignalSpecifier.Destination;
            IDanteAudioDest audioDest = this.ioRegistry.Dests.GetByAddress(destAddress);
            if (audioDest != null)
            {
                return this.FindNodeForDest(dynamicStreamingNodes, audioDest);
            }

            // Null when neither address is a registered Dante endpoint.
            return null;
        }

        #endregion

        DynamicStreamingNode FindNodeForSource(System.Collections.Generic.IEnumerable<DynamicStreamingNode> streamingNodes,
                                        IDanteAudioSource audioSource)
        {
            // Nodes are checked in order, and the first match wins.
            return streamingNodes.FirstOrDefault(streamingNode => this.streamLookup.ExtractComponent(streamingNode.ThroughStreams, audioSource) != null);
        }
        DynamicStreamingNode FindNodeForDest(System.Collections.Generic.IEnumerable<DynamicStreamingNode> streamingNodes,
                                          IDanteAudioDest audioDest)
        {
            return streamingNodes.FirstOrDefault(streamingNode => this.streamLookup.ExtractComponent(streamingNode.ThroughStreams, audioDest) != null);
        }
    }
}
