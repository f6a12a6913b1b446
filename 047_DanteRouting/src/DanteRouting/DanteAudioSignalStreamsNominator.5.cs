/*
 * Picks, from a list of candidate streams, the one that matches a Dante audio source or dest,
 * using DanteAudioSlotAssignmentRegistry. For incoming streams, a candidate wins when the registry
 * maps it to a dest that a SubscribedDestsFinder reports as subscribed to the source. For outgoing
 * streams, a candidate wins when the source assigned to its transmit terminal and slot equals the
 * source that StreamConverter.OpenIcon yields for the dest. The two explicit interface methods
 * first turn a stream or an Address into a source or dest, return null if that fails, and
 * otherwise delegate to the public overloads.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.DanteRouting.NetworkTracking;
using PRIRORA.SolraLor;

namespace PRIRORA.DanteRouting
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class DanteAudioSignalStreamsNominator : INominatesStreams
    {
        private readonly DanteIoRegistry ioRegistry = DanteIoRegistry.Instance;
        private readonly AudioSourceLookup audioSourceLookup = AudioSourceLookup.Instance;

        private DanteAudioSignalStreamsNominator()
        {
        }

        private static readonly TraceSource NominatorTrace
            = new SeverityTraceSource("DanteRouting.Streaming.DanteAudioSignalStreamsNominator");

        public IStreamsIn NominateStream(
            IEnumerable<IStreamsIn> candidateStreams, IDanteAudioSource danteAudioSource)
        {
            PriroraAssert.Assert(candidateStreams != null, "candidateStreams != null");
            PriroraAssert.Assert(danteAudioSource != null, "danteAudioSource != null");

            var destRegistry = DanteAudioSlotAssignmentRegistry.Dests;
            // The finder is disposed when the method returns, including right after FirstOrDefault
            // stops early, so it lives only for this one search.
            using (var subscribedDestsFinder = new SubscribedDestsFinder(danteAudioSource))
            {
                // The pipeline is lazy, so candidates are checked in order and evaluation stops at
                // the first match. Candidates with no streamed dest in the registry are dropped
                // before the subscription check. Null comes back when candidateStreams is empty or
                // nothing matches.
                var stream = candidateStreams
                    .Select(candidate => new TeltanexOptions<IStreamsIn, IDanteAudioDest>(
                        candidate, destRegistry.GetStreamedAudioDest(candidate)))
                    .Where(pair => pair.audioDest != null)
                    .Where(pair => subscribedDestsFinder.DestIsSubscribedToSource(pair.audioDest))
                    .Select(pair => pair.stream)
                    .FirstOrDefault();
                return stream;
            }
        }

        public IStreamsOut NominateStream(
            IEnumerable<IStreamsOut> candidateStreams, IDanteAudioDest danteAudioDest)
        {
            PriroraAssert.Assert(candidateStreams != null, "candidateStreams != null");
            PriroraAssert.Assert(danteAudioDest != null, "danteAudioDest != null");

            IDanteAudioSource subscribedSource
                = StreamConverter.OpenIcon(danteAudioDest, audioSourceLookup, NominatorTrace);
            // With no source for the dest, no candidate can match, so null is returned without
            // enumerating the candidates.
            if (subscribedSource == null)
            {
                return null;
            }

            var sourceRegistry = DanteAudioSlotAssignmentRegistry.Sources;
            return candidateStreams.FirstOrDefault(candidate =>
            {
                var terminalSlot = new TerminalSlot(
                    candidate.Tx.Terminal, candidate.Tx.SlotNumber);
                var source = sourceRegistry.GetAssignment(terminalSlot);
                // A candidate matches when its assigned source equals the resolved source under
                // ==. The first such candidate in enumeration order is returned, or null if none
                // matches.
                return source == subscribedSource;
            });
        }

        IStreamsIn INominatesStreams.NominateStream(
            IEnumerable<IStreamsIn> candidateStreams, IStreamsOut streamOut)
        {
            var source = DanteAudioSlotAssignmentRegistry.Sources
                                                         .GetStreamedAudioSource(streamOut);
            if (source == null)
            {
                return null;
            }

            return NominateStream(candidateStreams, source);
        }

        IStreamsOut INominatesStreams.NominateStream(
            IEnumerable<IStreamsOut> candidateStreams, Address address)
        {
            var audioDest = ioRegistry.Dests.GetByAddress(address);
            if (audioDest == null)
            {
                return null;
            }
            
            return NominateStream(candidateStreams, audioDest);
        }
    }
}
