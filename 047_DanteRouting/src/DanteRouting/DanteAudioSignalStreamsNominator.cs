using System;
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;


namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Uses the DanteRouting subscription managers to be able to tell whether an edge is an Output to an Input, for nominating the stream through which routes pass.
    /// </summary>
    sealed class DanteAudioSignalStreamsNominator : Singleton<DanteAudioSignalStreamsNominator>, INominatesStreams
    {
        #region Constructors

        /// <summary>
        /// Parameterless so it can serve as the Singleton instance; all state is static, so every
        /// instance behaves the same.
        /// </summary>
        public DanteAudioSignalStreamsNominator()
        {
        }

        #endregion

        #region Fields

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(
            "DanteAudioSignalStreamsNominator", SourceLevels.Information);

        #endregion

        #region Public methods
        
        /// <summary>
        /// Looks for an <see cref="IStreamsIn"/> object in an enumeration which is authorized to receive audio from a given <see cref="IDanteAudioSource"/>.
        /// </summary>
        /// <param name="candidateStreams">The candidate streaming inputs to validate.</param>
        /// <param name="danteAudioSource">The Dante audio source targeted.</param>
        /// <returns>
        /// An <see cref="IStreamsIn"/> object from the input enumeration whose destination device exists and currently has its index channel's subscribed source equal to the provided Dante audio source.
        /// </returns>
        public IStreamsIn NominateStream(IEnumerable<IStreamsIn> candidateStreams, IDanteAudioSource danteAudioSource)
        {
            PriroraAssert.Assert(candidateStreams != null, "candidateStreams is null");
            PriroraAssert.Assert(danteAudioSource != null, "danteAudioSource is null");

            traceSource.TraceEvent(TraceEventType.Verbose,
                                        "Nominating IStreamsIn for Dante audio source {0}", danteAudioSource);

            // The first candidate whose destination is subscribed to the source wins, so the
            // enumeration order decides the nominee when several qualify. An empty enumeration
            // gives null.
            foreach (var candidateStream in candidateStreams)
            {
                // A stream with no registered Dante destination is skipped rather than failing the
                // search.
                var audioDest = DanteAudioSlotAssignmentRegistry.Dests.GetAudioDest(candidateStream);
                if (audioDest != null
                    && audioDest.IsSubscribedToSource(danteAudioSource))
                {
                    traceSource.TraceEvent(TraceEventType.Verbose,
                                                "Found stream {0} with subscribed dest {1}", candidateStream, audioDest);
                    return candidateStream;
                }
            }
            // Null means no candidate is currently subscribed to this source; callers treat that
            // as "no stream to nominate".
            return null;
        }


        /// <summary>
        /// Looks for an <see cref="IStreamsIn"/> object in an enumeration which is authorized to receive audio from a given <see cref="Rensavia67AudioSource"/>.
        /// </summary>
        /// <param name="candidateStreams">The candidate streaming inputs to validate.</param>
        /// <param name="rensavia67AudioSource">The RENSAVIA67 audio source targeted.</param>
        /// <returns>
        /// An <see cref="IStreamsIn"/> object from the input enumeration whose destination device exists and currently has its index channel's subscribed source equal to the provided RENSAVIA67 audio source.
        /// </returns>
        public IStreamsIn NominateStream(IEnumerable<IStreamsIn> candidateStreams, Rensavia67AudioSource rensavia67AudioSource)
        {
            PriroraAssert.Assert(candidateStreams != null, "candidateStreams is null");
            PriroraAssert.Assert(rensavia67AudioSource != null, "rensavia67AudioSource is null");

            traceSource.TraceEvent(TraceEventType.Verbose,
                                        "Nominating IStreamsIn for RENSAVIA67 audio source {0}", rensavia67AudioSource);

            // Same first-match rule as the Dante overload, but the destination's subscription is
            // compared against an RENSAVIA67 source.
            foreach (var candidateStream in candidateStreams)
            {
                var audioDest = DanteAudioSlotAssignmentRegistry.Dests.GetAudioDest(candidateStream);
                if (audioDest != null
                    && audioDest.IsSubscribedToSource(rensavia67AudioSource))
                {
                    traceSource.TraceEvent(TraceEventType.Verbose,
                                                "Found stream {0} with subscribed dest {1}", candidateStream, audioDest);
                    return candidateStream;
                }
            }
            return null;
        }


        /// <summary>
        /// Looks for an <see cref="IStreamsOut"/> object in an enumeration which is the currently subscribed source for a given <see cref="IDanteAudioDest"/>.
        /// </summary>
        /// <param name="candidateStreams">The candidate streaming outputs to validate.</param>
        /// <param name="danteAudioDest">The Dante audio destination to use as a target for nominating a candidate streaming output</param>
        /// <returns>
        /// An <see cref="IStreamsOut"/> object from the input enumeration whose source device exists and currently is the subscribed source of the provided Dante audio destination.
        /// </returns>
        public IStreamsOut NominateStream(IEnumerable<IStreamsOut> candidateStreams, IDanteAudioDest danteAudioDest)
        {
            PriroraAssert.Assert(candidateStreams != null, "candidateStreams is null");
            PriroraAssert.Assert(danteAudioDest != null, "danteAudioDest is null");

            traceSource.TraceEvent(TraceEventType.Verbose,
                                        "Nominating IStreamsOut for dest {0}", danteAudioDest);

            // A Dante source subscription is checked before an RENSAVIA67 one. If a Dante source is
            // found, the RENSAVIA67 branch is never reached, even when no candidate matches.
            var subscribedSource = danteAudioDest.GetSubscriptionDanteAudioSource(traceSource);
            if (subscribedSource != null)
            {   // audio source

                foreach (var candidateStream in candidateStreams)
                {
                    var audioSource = DanteAudioSlotAssignmentRegistry.Sources.GetAudioSource(candidateStream);
                    // Equals is called on the registry's source with the subscribed source as the
                    // argument, so a null subscribed source never reaches Equals here.
                    if (audioSource != null && audioSource.Equals(subscribedSource))
                    {
                        traceSource.TraceEvent(TraceEventType.Verbose,
                                                    "Found stream {0} with subscription source {1}", candidateStream, subscribedSource);
                        return candidateStream;
                    }
                }
                // Returns null rather than falling through to the RENSAVIA67 search, because the
                // destination's subscription is already known to be a Dante source.
                return null;
            }

            var subscribedRensavia67Source = danteAudioDest.GetSubscriptionRensavia67AudioSource(traceSource);
            if (subscribedRensavia67Source != null)
            {   // RENSAVIA67 audio source
                foreach (var candidateStream in candidateStreams)
                {
                    // Candidates are matched by their transmit address through the RENSAVIA67 registry,
                    // not through the slot assignment registry.
                    if (Rensavia67IORegistry.TryGetRensavia67AudioSource(candidateStream.Tx.Address, out var candidateRensavia67Source)
                        && candidateRensavia67Source.Equals(subscribedRensavia67Source))
                    {
                        traceSource.TraceEvent(TraceEventType.Verbose,
                                                    "Found stream {0} with subscription source {1}", candidateStream, subscribedRensavia67Source);
                        return candidateStream;
                    }
                }
                return null;
            }

            // The destination exists but is subscribed to nothing, so no output stream can be the
            // feeding one.
            traceSource.TraceEvent(TraceEventType.Verbose,
                "No subscription audio source found.");

            return null;
        }

        #endregion
        
        #region Implementation of INominatesStreams

        IStreamsIn INominatesStreams.NominateStream(IEnumerable<IStreamsIn> candidateStreams, IStreamsOut precedingStream)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, "Nominating IStreamsIn for preceding stream {0}",
                                        precedingStream);

            // The preceding stream is resolved as a Dante source first, then as an RENSAVIA67 source by
            // its transmit address. The overload picked depends on which resolves.
            var audioSource = DanteAudioSlotAssignmentRegistry.Sources.GetAudioSource(precedingStream);
            if (audioSource != null)
            {   // source = audio source
                return NominateStream(candidateStreams, audioSource);
            }

            if (Rensavia67IORegistry.TryGetRensavia67AudioSource(precedingStream.Tx.Address, out var rensavia67Source))
            {   // source = RENSAVIA67 audio source
                return NominateStream(candidateStreams, rensavia67Source);
            }

            return null; // no valid preceding audio source.
        }


        IStreamsOut INominatesStreams.NominateStream(IEnumerable<IStreamsOut> candidateStreams, Address destination)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, "Nominating IStreamsOut for destination {0}",
                                        destination);

            // An address with no registered Dante destination yields null without searching the
            // candidates.
            var audioDest = DanteIoRegistry.Instance.Dests.GetByAddress(destination);
            return audioDest == null ? null : NominateStream(candidateStreams, audioDest);
        }

        #endregion
    }
}
