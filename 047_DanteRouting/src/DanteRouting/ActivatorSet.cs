/*
 * Finds the streaming node that a streamed signal should pass through when one end of the signal
 * is a known Dante endpoint. The MEF container creates one shared instance and supplies the
 * TextFile it needs. The public method looks up the signal's source in the Dante registry
 * singleton first, and its destination only if the source is unknown. The private helpers scan the
 * candidate nodes in array order and keep the first node whose through-streams give a non-null
 * result from TextFile.BatchBuildMemory.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;

namespace PRIRORA.DanteRouting
{
    [Export(typeof (INominatesNodes))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ActivatorSet : INominatesNodes
    {
        #region Constructors

        /// <summary>
        /// The constructor is private, so only MEF composition, through the ImportingConstructor
        /// attribute, can create the instance.
        /// </summary>
        [ImportingConstructor]
        private ActivatorSet(TextFile textFile)
        {
            this.textFile = textFile;
        }

        #endregion

        #region Instance Values

        private readonly TextFile textFile;

        private readonly DanteIoRegistry danteIoRegistry = DanteIoRegistry.Instance;

        #endregion

        #region INominatesNodes Implementations

        public DynamicStreamingNode NominateThroughNode(DynamicStreamingNode[] dynamicStreamingNodes,
                                                        ISpecifiesStreamedSignal streamedSignalSpecifier)
        {
            Address source = streamedSignalSpecifier.Source;
            IDanteAudioSource audioSource = danteIoRegistry.Sources.GetByAddress(source);

            // The source takes precedence. When both ends are Dante endpoints, the destination is
            // never looked up.
            if (null != audioSource)
            {
                return NominateBySource(dynamicStreamingNodes, audioSource);
            }

            Address dest = streamedSignalSpecifier.Destination;
            IDanteAudioDest audioDest = danteIoRegistry.Dests.GetByAddress(dest);

            if (null != audioDest)
            {
                return NominateByDest(dynamicStreamingNodes, audioDest);
            }

            // Null means neither end resolved to a registered Dante source or destination.
            return null;
        }

        #endregion

        #region Instance Methods

        private DynamicStreamingNode NominateBySource(IEnumerable<DynamicStreamingNode> dynamicStreamingNodes,
                                                      IDanteAudioSource audioSource)
        {
            // Every candidate must be a StreamingNode, or the cast throws InvalidCastException.
            // The result is null for an empty array or when no node matches.
            return dynamicStreamingNodes.FirstOrDefault(item =>
                                                        null !=
                                                        textFile.BatchBuildMemory(
                                                            ((StreamingNode) item).ThroughStreams, audioSource));
        }

        private DynamicStreamingNode NominateByDest(IEnumerable<DynamicStreamingNode> dynamicStreamingNodes,
                                                    IDanteAudioDest audioDest)
        {
            // This mirrors NominateBySource, but it matches nodes against a destination instead of
            // a source.
            return dynamicStreamingNodes.FirstOrDefault(item =>
                                                        null !=
                                                        textFile.BatchBuildMemory(
                                                            ((StreamingNode) item).ThroughStreams, audioDest));
        }

        #endregion
    }
}
