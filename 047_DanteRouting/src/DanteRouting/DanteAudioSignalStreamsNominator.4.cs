using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.DanteRouting.NetworkTracking;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Nominates candidate streams to export or import given source or destination based on supported
    /// and active subscription.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DanteAudioSignalStreamsNominator :
        INominatesStreams
    {
        /// <summary>
        /// The nominator reads the shared Dante IO registry singleton rather than taking it from
        /// composition, so every export sees the same dests.
        /// </summary>
        private readonly DanteIoRegistry danteRegistry =
            DanteIoRegistry.Instance;

        private readonly AudioSourceLookup _audioSourceLookup =
            AudioSourceLookup.Instance;

        #region Constructors

        /// <summary>
        /// Stops external instantiation.
        /// </summary>
        private DanteAudioSignalStreamsNominator()
        {
        }

        #endregion

        private static readonly TraceSource Trace =
            new SeverityTraceSource(
                "DanteRouting.Streaming.DanteAudioSignalStreamsNominator");

        /// <summary>
        /// Chooses from the given collection those streams that are assigned to dests presently subscribed
        /// to the given source, and returns the first. If the result is null, no such subscriptions currently exist.
        /// </summary>
        public IStreamsIn NominateInputStream(IEnumerable<IStreamsIn> candidateStreams,
            IDanteAudioSource danteAudioSource)
        {
            // Both arguments are required; the LINQ below would throw on a null candidate
            // collection.
            PriroraAssert.Assert(candidateStreams != null, "candidateStreams != null");
            PriroraAssert.Assert(danteAudioSource != null, "danteAudioSource != null");
            var destSlotAssignments = DanteAudioSlotAssignmentRegistry.Dests;
            // The finder captures the source's host device, device name, labels and channel name
            // once, so every candidate is compared against one snapshot; disposing it clears the
            // device so later checks return false.
            using (var subscribedDestsFinder = new SubscribedDestsFinder(danteAudioSource))
            {
                // Candidates whose stream has no streamed audio dest assigned are dropped before
                // the subscription test, which needs a non-null dest. Order follows the candidate
                // sequence, so with two matching streams the earlier one wins.
                return candidateStreams
                    .Select(stream => new ActivityStreamMethodTree<IStreamsIn, IDanteAudioDest>(
                        stream,
                        destSlotAssignments.GetStreamedAudioDest(stream)))
                    .Where(candidate => candidate.audioDest != null)
                    .Where(candidate => subscribedDestsFinder.DestIsSubscribedToSource(candidate.audioDest))
                    .Select(candidate => candidate.stream)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Chooses from the given collection the first stream whose transmit slot is assigned to the source
        /// to which the given dest is presently subscribed. If the result is null, no such stream or
        /// subscription currently exists.
        /// </summary>
        public IStreamsOut NominateOutputStream(IEnumerable<IStreamsOut> candidateStreams,
            IDanteAudioDest danteAudioDest)
        {
            PriroraAssert.Assert(candidateStreams != null, "candidateStreams != null");
            PriroraAssert.Assert(danteAudioDest != null, "danteAudioDest != null");
            // A null result means the dest has no resolvable subscribed source, so no output
            // stream can carry its audio.
            var subscribedSource = VectorFactoryMethodTree.DisconnectBitmap(danteAudioDest, _audioSourceLookup, Trace);
            if (subscribedSource == null)
            {
                return null;
            }

            var sourceSlotAssignments = DanteAudioSlotAssignmentRegistry.Sources;
            // Matching is by reference: the slot assignment must be the very source object found
            // above, not an equal one.
            return candidateStreams.FirstOrDefault(stream =>
                ReferenceEquals(
                    sourceSlotAssignments.GetAssignment(
                        new PRIRORA.RoutingEngine.IO.TerminalSlot(stream.Tx.Terminal, stream.Tx.SlotNumber)),
                    subscribedSource));
        }

        /// <summary>
        /// A stream whose streamed audio source is not a Dante source yields null rather than a
        /// nomination.
        /// </summary>
        IStreamsIn INominatesStreams.NominateStream(IEnumerable<IStreamsIn> outputCollection,
            IStreamsOut childWrapper) =>
            DanteAudioSlotAssignmentRegistry.Sources
                .GetStreamedAudioSource(childWrapper) is IDanteAudioSource danteAudioSource
                    ? NominateInputStream(outputCollection, danteAudioSource)
                    : null;

        /// <summary>
        /// An address with no Dante dest registered yields null.
        /// </summary>
        IStreamsOut INominatesStreams.NominateStream(IEnumerable<IStreamsOut> outputCollection, Address childWrapper) =>
            danteRegistry.Dests.GetByAddress(childWrapper) is IDanteAudioDest audioDest
                ? NominateOutputStream(outputCollection, audioDest)
                : null;
    }
}
