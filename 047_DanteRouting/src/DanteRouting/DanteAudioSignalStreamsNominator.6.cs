/*
 * Chooses, from a set of candidate streams, the one that carries a given Dante audio signal, in
 * either direction. For an inbound choice, each candidate is paired with the dest its slot is
 * assigned to, and the first whose dest is subscribed to the wanted source is taken. For an
 * outbound choice, the dest's source is found first, and the first stream whose transmit slot is
 * assigned to that source is taken. The two explicit interface methods turn a stream or an address
 * into a Dante source or dest and then call the public methods. Both directions read the shared
 * slot assignment registry and return null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.DanteRouting.NetworkTracking;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting {
    /// <summary>
    ///   An audio signal routing algorithm that uses Dante Names and Routing
    ///   for Dante signal patching and Dante Subscription Tracking for determining likely signal patches.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class DanteAudioSignalStreamsNominator : INominatesStreams {
        /// <summary>
        /// The dest registry held here is used only to turn an address into a dest in the explicit
        /// NominateStream overload.
        /// </summary>
        private readonly PRIRORA.DanteRouting.DanteIoRegistry ioRegistry =
            PRIRORA.DanteRouting.DanteIoRegistry.Instance;

        private readonly AudioSourceLookup audioSourceLookup = AudioSourceLookup.Instance;

        private static readonly TraceSource trace =
            new SeverityTraceSource("DanteRouting.Streaming.DanteAudioSignalStreamsNominator");

        private DanteAudioSignalStreamsNominator() {}

        /// <summary>
        /// Returns the first candidate, in enumeration order, whose assigned dest is subscribed to
        /// the given source, or null when none is or the sequence is empty.
        /// </summary>
        public IStreamsIn NominateStreamForSource(IEnumerable<IStreamsIn> candidateStreams,
                                                  IDanteAudioSource danteAudioSource) {
            var destLookup = new DestLookup();

            PriroraAssert.Assert(candidateStreams != null, "candidateStreams != null");
            PriroraAssert.Assert(danteAudioSource != null, "danteAudioSource != null");

            destLookup.destAssignments = DanteAudioSlotAssignmentRegistry.Dests;
            // The finder is built for this one source and disposed in the finally block, so each
            // call creates and releases its own.
            var subscriptionFilter = new SubscriptionFilter { finder = new SubscribedDestsFinder(danteAudioSource) };

            try {
                // The query is lazy, and FirstOrDefault runs it inside the try, so the finder is
                // still undisposed while streams are tested. It stops at the first match, so later
                // streams are never paired. Streams with no assigned dest are dropped before the
                // subscription test runs.
                return (from pair
                            in (from stream in candidateStreams select destLookup.Pair(stream))
                        where pair.audioDest != null
                        where subscriptionFilter.IsSubscribed(pair)
                        select pair.stream).FirstOrDefault();
            } finally {
                ((IDisposable)subscriptionFilter.finder)?.Dispose();
            }
        }

        /// <summary>
        /// Returns null at once when the dest's source can't be determined; otherwise returns the
        /// first candidate whose transmit slot is assigned to that source.
        /// </summary>
        public IStreamsOut NominateStreamForDest(IEnumerable<IStreamsOut> candidateStreams,
                                                 IDanteAudioDest danteAudioDest) {
            var sourceMatcher = new SourceMatcher();

            PriroraAssert.Assert(candidateStreams != null, "candidateStreams != null");
            PriroraAssert.Assert(danteAudioDest != null, "danteAudioDest != null");

            // The value from BitmapDesigner.JoinCondition is taken as the source this dest
            // receives. A null ends the search before any candidate is examined.
            sourceMatcher.audioSource = BitmapDesigner.JoinCondition(danteAudioDest, audioSourceLookup, trace);
            if (sourceMatcher.audioSource == null) {
                return null;
            }

            sourceMatcher.sourceAssignments = DanteAudioSlotAssignmentRegistry.Sources;
            return candidateStreams.FirstOrDefault(sourceMatcher.IsAssignedToSource);
        }

        /// <summary>
        /// Finds the source carried by the outbound stream from its slot assignment. An unassigned
        /// stream yields null without scanning the candidates.
        /// </summary>
        IStreamsIn INominatesStreams.NominateStream(IEnumerable<IStreamsIn> candidateStreams, IStreamsOut streamOut) {
            IDanteAudioSource audioSource = DanteAudioSlotAssignmentRegistry.Sources.GetStreamedAudioSource(streamOut);
            if (audioSource == null) {
                return null;
            }

            return NominateStreamForSource(candidateStreams, audioSource);
        }

        /// <summary>
        /// Maps the address to a Dante dest. An address with no dest yields null without scanning
        /// the candidates.
        /// </summary>
        IStreamsOut INominatesStreams.NominateStream(IEnumerable<IStreamsOut> candidateStreams, Address destAddress) {
            IDanteAudioDest audioDest = this.ioRegistry.Dests.GetByAddress(destAddress);
            if (audioDest == null) {
                return null;
            }

            return NominateStreamForDest(candidateStreams, audioDest);
        }

        #region Nested type: SourceMatcher

        /// <summary>
        /// Holds the state for the predicate used in NominateStreamForDest. Both fields must be set
        /// before IsAssignedToSource is called.
        /// </summary>
        private sealed class SourceMatcher {
            public DanteAudioSlotAssignmentRegistry.SourceToTerminalSlotAssignmentRegistry
                sourceAssignments;

            public IDanteAudioSource audioSource;

            internal bool IsAssignedToSource(IStreamsOut stream) {
                PRIRORA.RoutingEngine.IO.TerminalSlot slot = new PRIRORA.RoutingEngine.IO.TerminalSlot(stream.Tx.Terminal,
                                                                          stream.Tx.SlotNumber);

                // Both operands are typed as an interface, so this is a reference comparison: the
                // slot must map to this same source object.
                return sourceAssignments.GetAssignment(slot) == audioSource;
            }
        }

        #endregion

        #region Nested type: SubscriptionFilter

        private sealed class SubscriptionFilter {
            public SubscribedDestsFinder finder;

            internal bool IsSubscribed(ClientScope<IStreamsIn, IDanteAudioDest> pair) {
                return this.finder.DestIsSubscribedToSource(pair.audioDest);
            }
        }

        #endregion

        #region Nested type: DestLookup

        private sealed class DestLookup {
            public DanteAudioSlotAssignmentRegistry.DestToTerminalSlotAssignmentRegistry
                destAssignments;

            /// <summary>
            /// Pairs a stream with the dest its slot is assigned to. The dest may be null, and the
            /// query's first where clause filters those pairs out.
            /// </summary>
            internal ClientScope<IStreamsIn, IDanteAudioDest> Pair(IStreamsIn stream) {
                return new ClientScope<IStreamsIn, IDanteAudioDest>(stream,
                    this.destAssignments.GetStreamedAudioDest(stream));
            }
        }

        #endregion
    }
}
