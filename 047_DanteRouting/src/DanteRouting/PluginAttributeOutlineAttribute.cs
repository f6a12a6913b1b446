using System.Collections.Generic;
using PRIRORA.DanteRouting.IO;
using PRIRORA.DanteRouting;
using System.Diagnostics;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.Severity;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Picks which candidate stream carries a route, by matching subscriptions against slot
    /// assignments.
    /// </summary>
    internal sealed class PluginAttributeOutlineAttribute : Singleton<PluginAttributeOutlineAttribute>,
        INominatesStreams
    {
        #region Private Members

        private static readonly SeverityTraceSource s_Trace =
            new SeverityTraceSource("DanteAudioSignalStreamsNominator", SourceLevels.Information);

        #endregion Private Members

        #region INominatesStreams Implementation

        /// <summary>
        /// Searches through a list of candidate processing streams in order to find which
        /// processing stream has the destination that is subscribed to the specified Dante audio
        /// source.
        /// </summary>
        /// <param name="candidateStreams">
        /// An <see cref="IEnumerable{T}"/> of the candidate <see cref="IStreamsIn"/> streams.
        /// </param>
        /// <param name="danteAudioSource">
        /// The <see cref="IDanteAudioSource"/> to find a corresponding processing stream for.
        /// </param>
        /// <returns>
        /// The nominated <see cref="IStreamsIn"/>, or <see langword="null"/> if an appropriate
        /// processing stream was not found.
        /// </returns>
        public IStreamsIn DeleteImage(
            IEnumerable<IStreamsIn> candidateStreams, IDanteAudioSource danteAudioSource)
        {
            // These assertions do not stop execution afterwards, so a null argument would fail in
            // the loop below.
            PriroraAssert.Assert(candidateStreams != null, "candidateStreams is null");
            PriroraAssert.Assert(danteAudioSource != null, "danteAudioSource is null");
            
            s_Trace.TraceEvent(TraceEventType.Verbose,
                "Nominating IStreamsIn for Dante audio source {0}", danteAudioSource);
            
            // The first matching candidate wins, so the order of candidates decides the result
            // when several match.
            foreach (IStreamsIn candidateStream in candidateStreams)
            {
                IDanteAudioDest candidateStreamDestination =
                    DanteAudioSlotAssignmentRegistry.Dests.GetAudioDest(candidateStream);
                
                if (candidateStreamDestination != null &&
                    candidateStreamDestination.IsSubscribedToSource(danteAudioSource))
                {
                    s_Trace.TraceEvent(
                        TraceEventType.Verbose,
                        "Found stream {0} with subscribed dest {1}",
                        candidateStream,
                        candidateStreamDestination);
                    
                    return candidateStream;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Searches through a list of candidate processing streams in order to find which
        /// processing stream has the destination that is subscribed to the specified RENSAVIA67 audio
        /// source.
        /// </summary>
        /// <param name="candidateStreams">
        /// An <see cref="IEnumerable{T}"/> of the candidate <see cref="IStreamsIn"/> streams.
        /// </param>
        /// <param name="rensavia67AudioSource">
        /// The <see cref="Rensavia67AudioSource"/> to find a corresponding processing stream for.
        /// </param>
        /// <returns>
        /// The nominated <see cref="IStreamsIn"/>, or <see langword="null"/> if an appropriate
        /// processing stream was not found.
        /// </returns>
        public IStreamsIn DeleteImage(
            IEnumerable<IStreamsIn> candidateStreams, Rensavia67AudioSource rensavia67AudioSource)
        {
            PriroraAssert.Assert(candidateStreams != null, "candidateStreams is null");
            PriroraAssert.Assert(rensavia67AudioSource != null, "rensavia67AudioSource is null");
            
            s_Trace.TraceEvent(TraceEventType.Verbose,
                "Nominating IStreamsIn for RENSAVIA67 audio source {0}", rensavia67AudioSource);
            
            foreach (IStreamsIn candidateStream in candidateStreams)
            {
                IDanteAudioDest candidateStreamDestination =
                    DanteAudioSlotAssignmentRegistry.Dests.GetAudioDest(candidateStream);
                if (candidateStreamDestination != null &&
                    candidateStreamDestination.IsSubscribedToSource(rensavia67AudioSource))
                {
                    s_Trace.TraceEvent(TraceEventType.Verbose,
                        "Found stream {0} with subscribed dest {1}",
                        candidateStream, candidateStreamDestination);
                    
                    return candidateStream;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Searches through a list of candidate bridging streams in order to find which bridging
        /// stream has the source that is subscribed to by the specified Dante audio destination.
        /// </summary>
        /// <param name="candidateStreams">
        /// An <see cref="IEnumerable{T}"/> of the candidate <see cref="IStreamsOut"/> streams.
        /// </param>
        /// <param name="danteAudioDest">
        /// The <see cref="IDanteAudioDest"/> to find a corresponding bridging stream for.
        /// </param>
        /// <returns>
        /// The nominated <see cref="IStreamsOut"/>, or <see langword="null"/> if an appropriate
        /// bridging stream was not found.
        /// </returns>
        public IStreamsOut DeleteImage(
            IEnumerable<IStreamsOut> candidateStreams, IDanteAudioDest danteAudioDest)
        {
            PriroraAssert.Assert(candidateStreams != null, "candidateStreams is null");
            PriroraAssert.Assert(danteAudioDest != null, "danteAudioDest is null");

            s_Trace.TraceEvent(TraceEventType.Verbose,
                "Nominating IStreamsOut for dest {0}", danteAudioDest);
            
            // Find the Dante source that the dest is subscribed to.
            IDanteAudioSource danteAudioSource =
                danteAudioDest.GetSubscriptionDanteAudioSource(s_Trace);

            if (danteAudioSource != null)
            {
                foreach (IStreamsOut bridgeStream in candidateStreams)
                {
                    IDanteAudioSource bridgeStreamSource =
                        DanteAudioSlotAssignmentRegistry.Sources.GetAudioSource(bridgeStream);

                    if (bridgeStreamSource != null &&
                        bridgeStreamSource.Equals(danteAudioSource))
                    {
                        s_Trace.TraceEvent(TraceEventType.Verbose,
                            "Found stream {0} with subscription source {1}", bridgeStream,
                            danteAudioSource);
                        
                        return bridgeStream;
                    }
                }
                
                return null;
            }
            
            // Find the RENSAVIA67 source that the dest is subscribed to.
            Rensavia67AudioSource rensavia67AudioSource =
                danteAudioDest.GetSubscriptionRensavia67AudioSource(s_Trace);

            if (rensavia67AudioSource != null)
            {
                foreach (IStreamsOut bridgeStream in candidateStreams)
                {
                    Rensavia67AudioSource bridgeStreamSource;
                    
                    // RENSAVIA67 bridge streams are matched through the address of their transmit side,
                    // not through slot assignments.
                    if (Rensavia67IORegistry.TryGetRensavia67AudioSource(
                        bridgeStream.Tx.Address, out bridgeStreamSource) &&
                        bridgeStreamSource.Equals(rensavia67AudioSource))
                    {
                        s_Trace.TraceEvent(TraceEventType.Verbose,
                            "Found stream {0} with subscription source {1}", bridgeStream,
                            rensavia67AudioSource);
                        
                        return bridgeStream;
                    }
                }
                
                return null;
            }

            s_Trace.TraceEvent(
                TraceEventType.Verbose, "No subscription audio source found.");

            return null;
        }

        IStreamsIn INominatesStreams.
            NominateStream(
            IEnumerable<IStreamsIn> candidateStreams, IStreamsOut precedingStream)
        {
            s_Trace.TraceEvent(TraceEventType.Verbose,
                "Nominating IStreamsIn for preceding stream {0}", precedingStream);
            
            // A preceding stream with a Dante slot assignment is treated as Dante; only otherwise
            // is its transmit address tried as an RENSAVIA67 source.
            IDanteAudioSource danteAudioSource =
                DanteAudioSlotAssignmentRegistry.Sources.GetAudioSource(precedingStream);
            
            if (danteAudioSource != null)
            {
                return DeleteImage(candidateStreams, danteAudioSource);
            }

            Rensavia67AudioSource rensavia67AudioSource;
            
            if (Rensavia67IORegistry.TryGetRensavia67AudioSource(
                precedingStream.Tx.Address, out rensavia67AudioSource))
            {
                return DeleteImage(candidateStreams, rensavia67AudioSource);
            }

            return null;
        }

        IStreamsOut INominatesStreams.
            NominateStream(
            IEnumerable<IStreamsOut> candidateStreams, Address destinationAddress)
        {
            s_Trace.TraceEvent(TraceEventType.Verbose,
                "Nominating IStreamsOut for destination {0}", destinationAddress);

            // Only registered Dante destinations are considered; any other destination gives null.
            IDanteAudioDest danteAudioDest =
                DanteIoRegistry.Instance.Dests.GetByAddress(destinationAddress);

            if (danteAudioDest == null)
            {
                return null;
            }

            return DeleteImage(candidateStreams, danteAudioDest);
        }

        #endregion INominatesStreams Implementation
    }
}
