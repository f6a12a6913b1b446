using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.DanteRouting.IO;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

using PRIRORA.DanteRouting;

namespace PRIRORA.DanteRouting.Streaming
{
    /// <summary>
    /// Implements <see cref="PRIRORA.RoutingEngine.Streaming.INominatesNodes"/>, for nominating nodes through which routes will pass.
    /// </summary>
    /// <remarks>
    /// Nominates nodes on the basis of their stream ends.
    /// This will include checking whether nodes expose the needed streaming to and from audio sources and destinations.
    /// </remarks>
    public sealed class StreamingNodesNominator : INominatesNodes
    {
        #region Private fields

        /// <summary>
        /// Both registries are captured once when the nominator is built and are shared with every
        /// other user of the same singletons.
        /// </summary>
        readonly DanteIoRegistry _ioRegistry = DanteIoRegistry.Instance;
        private readonly DanteAudioSignalStreamsNominator _streamsNominator = Singleton<DanteAudioSignalStreamsNominator>.Instance;

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(
            "StreamingNodesNominator", SourceLevels.Information);

        #endregion

        #region Public methods

        /// <summary>
        /// Picks between multiple <see cref="DynamicStreamingNode"/>s as being able to provide the routing through which a path can pass.
        /// </summary>
        /// <param name="dynamicStreamingNodes">The nodes to select from.</param>
        /// <param name="path">The path against which to check whether a node is wide enough to route the path through.</param>
        /// <returns>The node which can route the path through.</returns>
        public DynamicStreamingNode NominateThroughNode(DynamicStreamingNode[] dynamicStreamingNodes, Path path)
        {
            traceSource.TraceEvent(TraceEventType.Verbose,
                                "Nominating DynamicStreamingNode for path {0}", path);

            // look for audio sources
            var sourceAddress = path.Source;
            // Source-side matching takes precedence. If the path's source is a Dante or RENSAVIA67
            // source, the destination is never consulted, even when no node matches the source.
            var audioSource = _ioRegistry.Sources.GetByAddress(sourceAddress);
            if (audioSource != null) return NominateNodeForSource(dynamicStreamingNodes, audioSource);
            if (Rensavia67IORegistry.TryGetRensavia67AudioSource(sourceAddress, out var rensavia67Source))
                return NominateNodeForSource(dynamicStreamingNodes, rensavia67Source);

            // look for audio destinations
            var destinationAddress = path.Destination;
            var audioDest = _ioRegistry.Dests.GetByAddress(destinationAddress);
            // When neither end resolves to a known source or destination, no node is nominated.
            return audioDest == null ? null : NominateNodeForDest(dynamicStreamingNodes, audioDest);
        }
        
        #endregion
        #region Private methods

        private DynamicStreamingNode NominateNodeForSource(IEnumerable<DynamicStreamingNode> candidateNodes, IDanteAudioSource danteAudioSource)
        {
            traceSource.TraceEvent(TraceEventType.Verbose,
                "Nominating DynamicStreamingNode for Dante audio source {0}", danteAudioSource);
            // A node qualifies if any of its through streams is subscribed to the source. The
            // first qualifying node in array order is returned.
            foreach (var candidateNode in candidateNodes)
            {
                if (_streamsNominator.NominateStream(candidateNode.ThroughStreams, danteAudioSource) == null) continue;
                traceSource.TraceEvent(TraceEventType.Verbose, "Found DynamicStreamingNode {0}", candidateNode);
                return candidateNode;
            }
            return null;
        }

        private DynamicStreamingNode NominateNodeForSource(IEnumerable<DynamicStreamingNode> candidateNodes, Rensavia67AudioSource rensavia67AudioSource)
        {
            traceSource.TraceEvent(TraceEventType.Verbose,
                "Nominating DynamicStreamingNode for RENSAVIA67 audio source {0}", rensavia67AudioSource);
            // Same first-match rule as the Dante overload, using the RENSAVIA67 subscription test on
            // each node's through streams.
            foreach (var candidateNode in candidateNodes)
            {
                if (_streamsNominator.NominateStream(candidateNode.ThroughStreams, rensavia67AudioSource) == null) continue;
                traceSource.TraceEvent(TraceEventType.Verbose, "Found DynamicStreamingNode {0}", candidateNode);
                return candidateNode;
            }
            return null;
        }


        private DynamicStreamingNode NominateNodeForDest(IEnumerable<DynamicStreamingNode> candidateNodes, IDanteAudioDest danteAudioDest)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, "Nominating DynamicStreamingNode for dest {0}", danteAudioDest);
            // A node qualifies if one of its through streams is the current subscription source of
            // the destination. Null if none qualify or the array is empty.
            foreach (var candidateNode in candidateNodes)
            {
                if (_streamsNominator.NominateStream(candidateNode.ThroughStreams, danteAudioDest) == null) continue;
                traceSource.TraceEvent(TraceEventType.Verbose, "Found DynamicStreamingNode {0}", candidateNode);
                return candidateNode;
            }
            return null;
        }

        #endregion
    }
}
