/*
 * Resolves a Dante dest into two network addresses: the dest's own domain address and the domain
 * address of the source it is taken to receive from. A single lazily created instance serves all
 * callers. The returned result and the two out addresses together show how far resolution got, and
 * SubscriptionRouteMatcher relies on that combination.
 */
using System;
using System.Diagnostics;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using SolteRen.Routing;
using RoutingResult = PRIRORA.RoutingEngine.Result;

namespace PRIRORA.DanteRouting {
    /// <summary>
    ///   For a given Dante Dest, determines the network address and multicast group of the Dante TX that the Dest is subscribed to.
    /// </summary>
    internal sealed class SubscribedAddressFinder {
        private readonly AudioSourceLookup audioSourceLookup = AudioSourceLookup.Instance;
        private readonly PRIRORA.DanteRouting.DanteIoRegistry ioRegistry = PRIRORA.DanteRouting.DanteIoRegistry.Instance;

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the instance once, even when several threads
        /// ask for it first at the same time.
        /// </summary>
        private static readonly Lazy<SubscribedAddressFinder> instance = new Lazy<SubscribedAddressFinder>(
            () => new SubscribedAddressFinder());

        private static readonly TraceSource trace = DanteRoutingTraceSource.Trace;

        // not instantiable from outside:
        private SubscribedAddressFinder() {}

        private static TraceSource Trace {
            get { return trace; }
        }

        /// <summary>
        ///   The solitary instance of <see cref="SubscribedAddressFinder" />.
        /// </summary>
        public static SubscribedAddressFinder Instance {
            get { return instance.Value; }
        }

        /// <summary>
        /// Fills the outputs step by step, and sourceAddress starts fully masked and is set only on
        /// success. A missing dest domain returns FailedByCombiningMasterAndSecondaryRx with both
        /// addresses masked. A missing source or source domain returns FailedByDanteDotRouting with
        /// destAddress already set, which lets callers tell the two cases apart.
        /// </summary>
        public RoutingResult GetAddressesEquivalentToSubscription(IDanteAudioDest danteAudioDest,
                                                       out Address sourceAddress, out Address destAddress) {
            PRIRORA.UtilsLib.PriroraAssert.Assert(danteAudioDest != null, "danteAudioDest != null");

            sourceAddress = Address.FullyMasked;

            Domain destDomain = this.ioRegistry.Dests.GetDomain(danteAudioDest);
            if (destDomain == null) {
                Trace.TraceEvent(TraceEventType.Warning, 0,
                    "{0} no domain known for Dante audio dest {1}.", "SubscribedAddressFinder.GetAddressesEquivalentToSubscription:",
                    danteAudioDest);
                destAddress = Address.FullyMasked;
                return RoutingResult.FailedByCombiningMasterAndSecondaryRx;
            }
            destAddress = destDomain.Address;

            // A null here returns with no warning from this method, unlike the two failed domain
            // lookups.
            IDanteAudioSource audioSource = BitmapDesigner.JoinCondition(danteAudioDest, this.audioSourceLookup, Trace);
            if (audioSource == null) {
                return RoutingResult.FailedByDanteDotRouting;
            }

            Domain sourceDomain = this.ioRegistry.Sources.GetDomain(audioSource);
            if (sourceDomain == null) {
                Trace.TraceEvent(TraceEventType.Warning, 0,
                    "{0} no domain known for Dante audio source {1}.", "SubscribedAddressFinder.GetAddressesEquivalentToSubscription:",
                    audioSource);
                return RoutingResult.FailedByDanteDotRouting;
            }
            sourceAddress = sourceDomain.Address;

            return RoutingResult.FinishedOk;
        }
    }
}
