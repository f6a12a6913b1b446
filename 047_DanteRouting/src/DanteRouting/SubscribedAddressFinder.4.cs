using System;
using System.Diagnostics;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// This class can answer the question: given a Dante audio dest, which
    /// source and destination addresses correspond to its subscription?
    /// </summary>
    internal sealed class SubscribedAddressFinder
    {
        /// <summary>
        /// For resolving text names into Dante audio sources.
        /// </summary>
        private readonly AudioSourceLookup audioSourceLookup = AudioSourceLookup.Instance;

        /// <summary>
        /// Registry of top-level objects.  Use for now.
        /// </summary>
        private readonly DanteIoRegistry ioRegistry = DanteIoRegistry.Instance;

        /// <summary>
        /// Private constructor; use <see cref="Instance"/>.
        /// </summary>
        private SubscribedAddressFinder()
        {
        }

        /// <summary>
        /// Lazily created single instance.
        /// </summary>
        private static readonly Lazy<SubscribedAddressFinder> LazyInstance =
            new Lazy<SubscribedAddressFinder>(() => new SubscribedAddressFinder());

        /// <summary>
        /// Trace source backing <see cref="Trace"/>.
        /// </summary>
        private static readonly TraceSource TraceSourceField = DanteRoutingTraceSource.Trace;

        /// <summary>
        /// Trace source for this class.
        /// </summary>
        private static TraceSource Trace
        {
            get { return TraceSourceField; }
        }

        /// <summary>
        /// The single instance of this class.
        /// </summary>
        public static SubscribedAddressFinder Instance
        {
            get { return LazyInstance.Value; }
        }

        /// <summary>
        /// Find the addresses that correspond to the subscription of the specified dest.
        /// </summary>
        /// <param name="danteAudioDest"><see cref="IDanteAudioDest"/> whose subscription we want to get
        /// addresses information for.</param>
        /// <param name="sourceAddress">The address of the source that <paramref name="danteAudioDest"/> is
        /// subscribed to.</param>
        /// <param name="destAddress">The address of <paramref name="danteAudioDest"/> itself.</param>
        /// <returns><see cref="Result.OK"/> if addresses were discovered, otherwise the reason they weren't.</returns>
        public Result GetAddressesEquivalentToSubscription(IDanteAudioDest danteAudioDest, out Address sourceAddress, out Address destAddress)
        {
            PriroraAssert.Assert(danteAudioDest != null, "danteAudioDest != null");
            // The source address starts fully masked so every early return leaves it in that state
            // rather than unassigned.
            sourceAddress = Address.FullyMasked;

            var d = ioRegistry.Dests.GetDomain(danteAudioDest);
            // Without a dest domain neither address can be given, so the dest address is also
            // masked and the dest is reported as a bad parameter.
            if (d == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0,
                    "{0} no domain known for Dante audio dest {1}.",
                    "SubscribedAddressFinder.GetAddressesEquivalentToSubscription:", danteAudioDest);
                destAddress = Address.FullyMasked;
                return Result.BadParameters;
            }

            // The dest address is filled in before the subscription lookup, so a NoMatch result
            // still carries a usable dest address; the route matcher relies on this to drop stale
            // routes.
            destAddress = d.Address;
            var source = SymbolCollection.AddSelection(danteAudioDest, audioSourceLookup, Trace);
            // NoMatch here means the dest has no resolvable subscription source.
            if (source == null) return Result.NoMatch;

            var d2 = ioRegistry.Sources.GetDomain(source);
            if (d2 == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0,
                    "{0} no domain known for Dante audio source {1}.",
                    "SubscribedAddressFinder.GetAddressesEquivalentToSubscription:", source);
                // A source without a domain is also NoMatch, leaving the source address masked
                // while the dest address stays set.
                return Result.NoMatch;
            }

            sourceAddress = d2.Address;
            return Result.OK;
        }
    }
}
