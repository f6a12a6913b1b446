using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Diagnostics;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.DanteRouting.NetworkTracking;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.DanteRouting
{  
    // ReSharper disable once ClassNeverInstantiated.Local
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    // ReSharper disable once UnusedMember.Local
    internal sealed class DanteAudioSignalStreamsNominator : INominatesStreams
    {
        /// <summary>
        /// Registry of Dante I/O objects.
        /// </summary>
        private readonly DanteIoRegistry ioRegistry = DanteIoRegistry.Instance;

        /// <summary>
        /// Lookup of Dante audio sources.
        /// </summary>
        private readonly AudioSourceLookup audioSourceLookup = AudioSourceLookup.Instance;

        /// <summary>
        /// Restricted constructor for this singleton class due to MEF instantiation.
        /// </summary>
        private DanteAudioSignalStreamsNominator()
        {            
        }

        /// <summary>
        /// Class name for tracing purposes.
        /// </summary>
        private static readonly TraceSource traceSource =
            new SeverityTraceSource("DanteRouting.Streaming.DanteAudioSignalStreamsNominator");

        /// <summary>
        /// Select an <see cref="IStreamsIn"/> that is subscribed to the source.
        /// </summary>
        /// <param name="candidateStreams">Possibly matching <see cref="IStreamsIn"/>-s.</param>
        /// <param name="danteAudioSource">Source of audio to select an <see cref="IStreamsIn"/> for.</param>
        /// <returns>Selected <see cref="IStreamsIn"/>, or <c>null</c>.</returns>
        public IStreamsIn SelectStream(IEnumerable<IStreamsIn> candidateStreams, IDanteAudioSource danteAudioSource)
        {
            PriroraAssert.Assert(candidateStreams != null, "candidateStreams != null");
            PriroraAssert.Assert(danteAudioSource != null, "danteAudioSource != null");

            // The dest registry maps each candidate stream to the audio dest it carries; streams
            // with no such dest are skipped before the subscription test.
            var assignmentRegistry = DanteAudioSlotAssignmentRegistry.Dests;

            // The matcher is disposable, so it is scoped to this call; FirstOrDefault runs inside
            // the using block, which keeps the lazy query from running after disposal.
            using (var destSrcMatcher = new SubscribedDestsFinder(danteAudioSource))
            {
                // The first candidate in enumeration order wins, so the caller's ordering decides
                // between several subscribed streams; an empty or unmatched sequence yields null.
                return
                    candidateStreams
                        .Select(
                            s =>
                                new PaneHelper<IStreamsIn, IDanteAudioDest>(s,
                                    assignmentRegistry.GetStreamedAudioDest(s)))
                        .Where(pa => pa.audioDest != null)
                        .Where(pa => destSrcMatcher.DestIsSubscribedToSource(pa.audioDest))
                        .Select(pa => pa.stream)
                        .FirstOrDefault();
            }
        }

        /// <summary>
        /// Select an <see cref="IStreamsOut"/> producing the source the specified dest is subscribed to.
        /// </summary>
        /// <param name="candidateStreams">Possibly matching <see cref="IStreamsOut"/>-s.</param>
        /// <param name="danteAudioDest">Dest of audio to select an <see cref="IStreamsOut"/> for.</param>
        /// <returns>Selected <see cref="IStreamsOut"/>, or <c>null</c>.</returns>
        public IStreamsOut SelectStream(IEnumerable<IStreamsOut> candidateStreams, IDanteAudioDest danteAudioDest)
        {
            PriroraAssert.Assert(candidateStreams != null, "candidateStreams != null");
            PriroraAssert.Assert(danteAudioDest != null, "danteAudioDest != null");

            // This resolves the source the dest is subscribed to; without one no stream can match,
            // so null is returned before the registry is queried.
            var source = SymbolCollection.AddSelection(danteAudioDest, audioSourceLookup, traceSource);
            if (source == null) return null;

            // Each candidate's transmit terminal and slot are turned into a key for the source
            // assignment registry.
            var txsr = DanteAudioSlotAssignmentRegistry.Sources;
            return candidateStreams.FirstOrDefault(s =>
                    {
                        var sls =
                            new TerminalSlot(s.Tx.Terminal, s.Tx.SlotNumber);
                        // The casts to object force a reference comparison, so only the very same
                        // source instance counts as a match, never an equal one.
                        return (object)txsr.GetAssignment(sls) == (object)source;
                    });
        }

        #region Implementation of INominatesStreams

        /// <summary>
        /// Nominate an <see cref="IStreamsIn"/> for the <paramref name="source"/>.
        /// </summary>
        /// <param name="candidateStreams"><see cref="IStreamsIn"/>
        ///     candidates to search for the nomination of
        ///     specified <paramref name="source"/>.
        /// </param>
        /// <param name="source"><see cref="IStreamsOut"/>-source to nominate
        ///     suitable <paramref name="candidateStreams"/> for.
        /// </param>
        /// <returns><see cref="IStreamsIn"/> considered to be 
        ///     suitable for the nominating
        ///     of the stream for the specified <paramref name="source"/>,
        ///     or <c>null</c> if none of the specified
        ///     <paramref name="candidateStreams"/> appear suitable.
        /// </returns>
        IStreamsIn INominatesStreams.NominateStream(
            IEnumerable<IStreamsIn> candidateStreams,
            IStreamsOut source)
        {
            // Only a stream that the source registry maps to an audio source can be nominated;
            // anything else returns null.
            var audioSource = DanteAudioSlotAssignmentRegistry.Sources.GetStreamedAudioSource(source);

            if (audioSource == null) return null;

            return SelectStream(candidateStreams, audioSource);
        }

        /// <summary>
        /// Nominate an <see cref="IStreamsOut"/> for the <paramref name="address"/>.
        /// </summary>
        /// <param name="candidateStreams"><see cref="IStreamsOut"/>
        ///     candidates to search for the nomination of
        ///     specified <paramref name="address"/>.
        /// </param>
        /// <param name="address"><see cref="IStreamsIn"/>-address to nominate
        ///     suitable <paramref name="candidateStreams"/> for.
        /// </param>
        /// <returns><see cref="IStreamsOut"/> considered to be 
        ///     suitable for the nominating
        ///     of the stream for the specified <paramref name="address"/>,
        ///     or <c>null</c> if none of the specified
        ///     <paramref name="candidateStreams"/> appear suitable.
        /// </returns>
        IStreamsOut INominatesStreams.NominateStream(
            IEnumerable<IStreamsOut> candidateStreams,
            Address address)
        {
            // An address with no registered dest yields null rather than a nomination.
            var dest = ioRegistry.Dests.GetByAddress(address);

            if (dest == null) return null;

            return SelectStream(candidateStreams, dest);
        }

        #endregion
    }
}
