/*
 * Chooses, for a routing path, which dynamic streaming node it passes through, and which candidate
 * streams can precede or follow a Dante or RENSAVIA67 endpoint. StreamingNodesNominator resolves
 * the path's source address, or failing that its destination address, to an endpoint through
 * DanteIoRegistry or Rensavia67IORegistry. It then asks the singleton
 * DanteAudioSignalStreamsNominator whether any of each node's through streams matches that
 * endpoint. The stream nominator relates streams to endpoints through
 * DanteAudioSlotAssignmentRegistry and transmit addresses, and its explicit INominatesStreams
 * members turn a stream or an address into an endpoint before calling the typed overloads. At
 * every stage, null means no match.
 */
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// One shared instance serves every importer; its fields only hold references to singletons, so
    /// calls share no per-path state.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared), Export(typeof(INominatesNodes))]
    internal sealed class StreamingNodesNominator : INominatesNodes
    {
        /// <summary>
        /// Created at SourceLevels.Information, while every event this class writes is Verbose.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("StreamingNodesNominator", SourceLevels.Information);
        private readonly DanteIoRegistry ioRegistry = DanteIoRegistry.Instance;
        /// <summary>
        /// Both lookups are taken from their singleton instances once, when this object is
        /// constructed.
        /// </summary>
        private readonly DanteAudioSignalStreamsNominator streamsNominator = Singleton<DanteAudioSignalStreamsNominator>.Instance;

        /// <summary>
        /// Checks are made in a fixed order: a Dante source at the path's source address, then an
        /// RENSAVIA67 source, then a Dante dest at the destination. The first match decides the node,
        /// and the destination is only consulted when the source is neither kind.
        /// </summary>
        public DynamicStreamingNode NominateThroughNode(DynamicStreamingNode[] dynamicStreamingNodes, Path path)
        {
            trace.TraceEvent(TraceEventType.Verbose, "Nominating DynamicStreamingNode for path {0}", path);
            Address source = path.Source;

            // A null here means no Dante source is registered at the path's source address.
            IDanteAudioSource danteAudioSource = ioRegistry.Sources.GetByAddress(source);
            if (danteAudioSource != null)
            {
                return NominateNodeForSource(dynamicStreamingNodes, danteAudioSource);
            }
            Rensavia67AudioSource rensavia67AudioSource;
            // The out value is only read when TryGetRensavia67AudioSource returns true.
            if (Rensavia67IORegistry.TryGetRensavia67AudioSource(source, out rensavia67AudioSource))
            {
                return NominateNodeForSource(dynamicStreamingNodes, rensavia67AudioSource);
            }

            // This point is reached only when the source address matched neither registry.
            Address destination = path.Destination;
            IDanteAudioDest danteAudioDest = ioRegistry.Dests.GetByAddress(destination);
            if (danteAudioDest != null)
            {
                return NominateNodeForDest(dynamicStreamingNodes, danteAudioDest);
            }
            // Null when neither end of the path is a known endpoint.
            return null;
        }

        private DynamicStreamingNode NominateNodeForSource(IEnumerable<DynamicStreamingNode> nodes, IDanteAudioSource audioSource)
        {
            trace.TraceEvent(TraceEventType.Verbose, "Nominating DynamicStreamingNode for Dante audio source {0}", audioSource);

            // Nodes are scanned in array order, and the first node with a through stream that the
            // stream nominator accepts wins. If nodes A and B both match, A is returned, so the
            // caller's ordering sets priority.
            foreach (DynamicStreamingNode dynamicStreamingNode in nodes)
            {
                if (streamsNominator.NominateStream(dynamicStreamingNode.ThroughStreams, audioSource) != null)
                {
                    trace.TraceEvent(TraceEventType.Verbose, "Found DynamicStreamingNode {0}", dynamicStreamingNode);
                    return dynamicStreamingNode;
                }
            }
            return null;
        }

        /// <summary>
        /// The static type of the source selects this overload and the RENSAVIA67 overload of
        /// NominateStream. The loop is otherwise the same as the Dante one.
        /// </summary>
        private DynamicStreamingNode NominateNodeForSource(IEnumerable<DynamicStreamingNode> nodes, Rensavia67AudioSource audioSource)
        {
            trace.TraceEvent(TraceEventType.Verbose, "Nominating DynamicStreamingNode for RENSAVIA67 audio source {0}", audioSource);

            foreach (DynamicStreamingNode dynamicStreamingNode in nodes)
            {
                if (streamsNominator.NominateStream(dynamicStreamingNode.ThroughStreams, audioSource) != null)
                {
                    trace.TraceEvent(TraceEventType.Verbose, "Found DynamicStreamingNode {0}", dynamicStreamingNode);
                    return dynamicStreamingNode;
                }
            }
            return null;
        }

        private DynamicStreamingNode NominateNodeForDest(IEnumerable<DynamicStreamingNode> nodes, IDanteAudioDest dest)
        {
            trace.TraceEvent(TraceEventType.Verbose, "Nominating DynamicStreamingNode for dest {0}", dest);

            foreach (DynamicStreamingNode dynamicStreamingNode in nodes)
            {
                // ThroughStreams is passed here as IStreamsOut candidates, because a destination
                // is matched by a stream that follows it. The source overloads pass it as
                // IStreamsIn candidates.
                if (streamsNominator.NominateStream(dynamicStreamingNode.ThroughStreams, dest) != null)
                {
                    trace.TraceEvent(TraceEventType.Verbose, "Found DynamicStreamingNode {0}", dynamicStreamingNode);
                    return dynamicStreamingNode;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Matches routing engine streams to Dante and RENSAVIA67 endpoints by looking at subscriptions, not
    /// at addresses alone.
    /// </summary>
    internal sealed class DanteAudioSignalStreamsNominator : Singleton<DanteAudioSignalStreamsNominator>, INominatesStreams
    {
        /// <summary>
        /// Shared by every instance, since the class is a singleton and the source is static.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteAudioSignalStreamsNominator", SourceLevels.Information);

        /// <summary>
        /// Each candidate input stream is mapped to the dest its slot is assigned to. The first
        /// stream whose dest is non-null and passes PublishSelection with this source is returned.
        /// </summary>
        public IStreamsIn NominateStream(IEnumerable<IStreamsIn> candidateStreams, IDanteAudioSource danteAudioSource)
        {
            // Both arguments are preconditions checked by PriroraAssert before any lookup.
            PriroraAssert.Assert(candidateStreams != null, "candidateStreams is null");
            PriroraAssert.Assert(danteAudioSource != null, "danteAudioSource is null");

            trace.TraceEvent(TraceEventType.Verbose, "Nominating IStreamsIn for Dante audio source {0}", danteAudioSource);

            foreach (IStreamsIn preceedingStream in candidateStreams)
            {
                // Streams with no slot-assigned dest are skipped, not treated as failures.
                IDanteAudioDest audioDest = DanteAudioSlotAssignmentRegistry.Dests.GetAudioDest(preceedingStream);
                if (audioDest != null && OutlineProviderEditorSerializer.PublishSelection(audioDest, danteAudioSource))
                {
                    trace.TraceEvent(TraceEventType.Verbose, "Found stream {0} with subscribed dest {1}", preceedingStream, audioDest);
                    return preceedingStream;
                }
            }

            return null;
        }

        /// <summary>
        /// Same scan as the Dante overload, but PublishSelection is given the RENSAVIA67 source.
        /// </summary>
        public IStreamsIn NominateStream(IEnumerable<IStreamsIn> candidateStreams, Rensavia67AudioSource rensavia67AudioSource)
        {
            PriroraAssert.Assert(candidateStreams != null, "candidateStreams is null");
            // The cast gives null the source's type, so the comparison is made against
            // Rensavia67AudioSource.
            PriroraAssert.Assert(rensavia67AudioSource != (Rensavia67AudioSource)null, "rensavia67AudioSource is null");

            trace.TraceEvent(TraceEventType.Verbose, "Nominating IStreamsIn for RENSAVIA67 audio source {0}", rensavia67AudioSource);

            foreach (var preceedingStream in candidateStreams)
            {
                IDanteAudioDest audioDest = DanteAudioSlotAssignmentRegistry.Dests.GetAudioDest(preceedingStream);
                if (audioDest != null && OutlineProviderEditorSerializer.PublishSelection(audioDest, rensavia67AudioSource))
                {
                    trace.TraceEvent(TraceEventType.Verbose, "Found stream {0} with subscribed dest {1}", preceedingStream, audioDest);
                    return preceedingStream;
                }
            }

            return null;
        }

        /// <summary>
        /// For a dest, the nominator first finds the endpoint the dest is subscribed to. It then
        /// looks for the candidate output stream that carries that endpoint.
        /// </summary>
        public IStreamsOut NominateStream(IEnumerable<IStreamsOut> candidateStreams, IDanteAudioDest danteAudioDest)
        {
            PriroraAssert.Assert(candidateStreams != null, "candidateStreams is null");
            PriroraAssert.Assert(danteAudioDest != null, "danteAudioDest is null");

            trace.TraceEvent(TraceEventType.Verbose, "Nominating IStreamsOut for dest {0}", danteAudioDest);

            // A Dante subscription takes precedence. Once one is found, the RENSAVIA67 lookup is never
            // tried, even if no candidate stream matches it.
            IDanteAudioSource subscribedAudioSource = OutlineProviderEditorSerializer.LoadMenu(danteAudioDest, trace);
            if (subscribedAudioSource != null)
            {
                // Match up dante audio source to a stream subscribing to that audio source
                foreach (IStreamsOut succeedingStream in candidateStreams)
                {
                    // The candidate's own slot-assigned Dante source is compared with the
                    // subscribed source by Equals. Streams without one are skipped.
                    IDanteAudioSource streamDanteAudioSource = DanteAudioSlotAssignmentRegistry.Sources.GetAudioSource(succeedingStream);
                    if (streamDanteAudioSource != null && streamDanteAudioSource.Equals(subscribedAudioSource))
                    {
                        trace.TraceEvent(TraceEventType.Verbose, "Found stream {0} with subscription source {1}", succeedingStream, subscribedAudioSource);
                        return succeedingStream;
                    }
                }
                return null;
            }

            // Match up stream outbox address to an rensavia67 audio source address
            Rensavia67AudioSource rensavia67AudioSources = OutlineProviderEditorSerializer.GenerateAssembly(danteAudioDest, trace);
            // Reached only when LoadMenu found no Dante subscription for the dest.
            if (rensavia67AudioSources != (Rensavia67AudioSource)null)
            {
                foreach (IStreamsOut succeedingStream in candidateStreams)
                {
                    Rensavia67AudioSource rensavia67AudioSource;
                    // For RENSAVIA67, a candidate is matched through its transmit address. Streams
                    // whose address is not registered as an RENSAVIA67 source are skipped.
                    if (Rensavia67IORegistry.TryGetRensavia67AudioSource(succeedingStream.Tx.Address, out rensavia67AudioSource) && rensavia67AudioSource.Equals(rensavia67AudioSources))
                    {
                        trace.TraceEvent(TraceEventType.Verbose, "Found stream {0} with subscription source {1}", succeedingStream, rensavia67AudioSources);
                        return succeedingStream;
                    }
                }
                // A RENSAVIA67 subscription was found, but no candidate's transmit address
                // resolves to an equal source.
                return null;
            }

            // A stream cannot succeed a dest which has no subscription.
            trace.TraceEvent(TraceEventType.Verbose, "No subscription audio source found.");
            return null;
        }

        /// <summary>
        /// This explicit interface member resolves the preceding stream to a Dante source first and
        /// then to an RENSAVIA67 source, and delegates to the matching overload.
        /// </summary>
        IStreamsIn INominatesStreams.NominateStream(IEnumerable<IStreamsIn> candidateStreams, IStreamsOut precedingStream)
        {
            trace.TraceEvent(TraceEventType.Verbose, "Nominating IStreamsIn for preceding stream {0}", precedingStream);

            // A Dante source is resolved through the slot-assignment registry and a RENSAVIA67
            // source through the stream's transmit address. These are the same two ways the
            // IStreamsOut overload matches its candidates, so both directions of the search agree.
            IDanteAudioSource danteAudioSource = DanteAudioSlotAssignmentRegistry.Sources.GetAudioSource(precedingStream);
            if (danteAudioSource != null)
            {
                return NominateStream(candidateStreams, danteAudioSource);
            }

            Rensavia67AudioSource rensavia67AudioSource;
            if (Rensavia67IORegistry.TryGetRensavia67AudioSource(precedingStream.Tx.Address, out rensavia67AudioSource))
            {
                return NominateStream(candidateStreams, rensavia67AudioSource);
            }

            // Stream is not dante audio source or rensavia67 audio source.
            return null;
        }

        IStreamsOut INominatesStreams.NominateStream(IEnumerable<IStreamsOut> candidateStreams, Address destination)
        {
            trace.TraceEvent(TraceEventType.Verbose, "Nominating IStreamsOut for destination {0}", destination);

            // Only Dante dests are looked up, because the typed overload needs an IDanteAudioDest
            // to find a subscription.
            IDanteAudioDest myDest = DanteIoRegistry.Instance.Dests.GetByAddress(destination);
            if (myDest == null)
            {
                // There isn't a dest at this address, can't continue path
                return null;
            }

            // The subscription-based matching in the typed overload decides the result.
            return NominateStream(candidateStreams, myDest);
        }
    }
}
