/*
 * Picks, for a streamed signal, the dynamic streaming node whose through streams can carry a Dante
 * endpoint. NominateThroughNode first resolves the signal's source address in the Dante registry.
 * If that gives a Dante source, it searches the nodes for a matching inbound through stream.
 * Otherwise it resolves the destination address and searches for a matching outbound through
 * stream. The imported allocation strategy decides each match, and the first matching node wins.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    ///     Nominates the dynamic streaming node through which a Dante source or dest is streamed.
    /// </summary>
    [Export(typeof (INominatesNodes))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DanteOutService : INominatesNodes
    {
        #region Fields

        /// <summary>
        /// Imported strategy that decides whether any of a node's through streams fits a given
        /// Dante source or dest; a non-null result from FindThroughStream counts as a match.
        /// </summary>
        private readonly AllocationStrategy m_AllocationStrategy;
        private readonly DanteIoRegistry m_Registry = DanteIoRegistry.Instance;

        #endregion

        #region Constructors

        [ImportingConstructor]
        private DanteOutService(AllocationStrategy allocationStrategy)
        {
            m_AllocationStrategy = allocationStrategy;
        }

        #endregion

        #region INominatesNodes Methods

        public DynamicStreamingNode NominateThroughNode(DynamicStreamingNode[] dynamicStreamingNodes,
            ISpecifiesStreamedSignal streamedSignalSpecifier)
        {
            Address source = streamedSignalSpecifier.Source;
            // A Dante source takes precedence: when the source address resolves, the destination
            // is never examined, even if it is also a Dante dest.
            IDanteAudioSource routableSource = m_Registry.Sources.GetByAddress(source);

            if (routableSource != null)
            {
                return AttemptSpecifyingEgressThroughNode(dynamicStreamingNodes, routableSource);
            }
            else
            {
                Address dest = streamedSignalSpecifier.Destination;
                IDanteAudioDest routableDest = m_Registry.Dests.GetByAddress(dest);

                // Null when neither address belongs to a Dante routable; FirstOrDefault in the
                // helpers also yields null when no node matches.
                return (routableDest != null) ? AttemptSpecifyingIngressThroughNode(dynamicStreamingNodes, routableDest) : null;
            }
        }

        private DynamicStreamingNode AttemptSpecifyingEgressThroughNode(IEnumerable<DynamicStreamingNode> streamingNodes,
            IDanteAudioSource routableSource)
        {
            // Nodes are tried in array order and the search stops at the first node with a
            // matching stream, so that order decides between several candidates.
            return streamingNodes.FirstOrDefault(node =>
            {
                IEnumerable<IStreamsIn> throughStreams = node.ThroughStreams;

                return m_AllocationStrategy.FindThroughStream(throughStreams, routableSource) != null;
            });
        }

        private DynamicStreamingNode AttemptSpecifyingIngressThroughNode(IEnumerable<DynamicStreamingNode> streamingNodes,
            IDanteAudioDest routableDest)
        {
            return streamingNodes.FirstOrDefault(node =>
            {
                IEnumerable<IStreamsOut> throughStreams = node.ThroughStreams;

                return m_AllocationStrategy.FindThroughStream(throughStreams, routableDest) != null;
            });
        }

        #endregion 
    }
}
