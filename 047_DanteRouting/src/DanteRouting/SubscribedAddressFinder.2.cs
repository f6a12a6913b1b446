/*
 * Resolves a Dante audio dest into the two network addresses that stand for its current
 * subscription: the dest's domain address and the domain address of the source it is subscribed
 * to. The returned Result tells callers which step failed. Any address that could not be found is
 * left as Address.FullyMasked. A single instance is created lazily, by a thread-safe Lazy, the
 * first time Instance is read.
 */
using System;
using System.Diagnostics;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    internal sealed class SubscribedAddressFinder
    {
        private readonly AudioSourceLookup audioSourceLookup = AudioSourceLookup.Instance;
        private readonly DanteIoRegistry ioRegistry = DanteIoRegistry.Instance;

        private SubscribedAddressFinder()
        {
        }

        private static readonly Lazy<SubscribedAddressFinder> LazyInstance
            = new Lazy<SubscribedAddressFinder>(() => new SubscribedAddressFinder());

        private static readonly TraceSource TraceSourceInstance = DanteRoutingTraceSource.Trace;

        private static TraceSource Trace
        {
            get { return TraceSourceInstance; }
        }

        public static SubscribedAddressFinder Instance
        {
            get { return LazyInstance.Value; }
        }

        public Result GetAddressesEquivalentToSubscription(
            IDanteAudioDest danteAudioDest,
            out Address sourceAddress,
            out Address destAddress)
        {
            PriroraAssert.Assert(danteAudioDest != null, "danteAudioDest != null");

            // This is set first so every exit path leaves sourceAddress defined. It stays fully
            // masked unless the source's domain is found.
            sourceAddress = Address.FullyMasked;
            Domain domain = ioRegistry.Dests.GetDomain(danteAudioDest);
            if (domain == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0,
                    "{0} no domain known for Dante audio dest {1}.",
                    "SubscribedAddressFinder.GetAddressesEquivalentToSubscription:",
                    danteAudioDest);
                destAddress = Address.FullyMasked;
                // On this path both out addresses are fully masked.
                return Result.UnknownDestination;
            }

            // From here on, destAddress holds the dest's domain address. The two CouldNotMakeRoute
            // exits below therefore still report the dest's domain while the source address stays
            // fully masked.
            destAddress = domain.Address;
            IDanteAudioSource danteAudioSource
                = StreamConverter.OpenIcon(danteAudioDest, audioSourceLookup, Trace);
            if (danteAudioSource == null)
            {
                // A dest with no resolvable source gives the same result as a source with no known
                // domain, so callers cannot tell these two cases apart by the result alone.
                return Result.CouldNotMakeRoute;
            }

            Domain sourceDomain = ioRegistry.Sources.GetDomain(danteAudioSource);
            if (sourceDomain == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0,
                    "{0} no domain known for Dante audio source {1}.",
                    "SubscribedAddressFinder.GetAddressesEquivalentToSubscription:",
                    danteAudioSource);
                return Result.CouldNotMakeRoute;
            }

            sourceAddress = sourceDomain.Address;
            return Result.OK;
        }
    }
}
