/*
 * Extension helpers that answer subscription questions about Dante sources and dests. The
 * single-pair check and the per-source search each build a short-lived finder object inside a
 * using block, so it is disposed as soon as the answer is computed. FindSubscribedDests builds on
 * FindDestsSubscribedTo. It maps a set of sources to the registry dests currently subscribed to
 * any of them.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.DanteRouting.NetworkTracking;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    internal static class DanteRoutingExtensions
    {
        public static bool HasRoute(this IRoutingContext routingContext, Address destAddress, Address sourceAddress)
        {
            PriroraAssert.Assert(routingContext != null, "routingContext != null");

            // Arguments go to GetRoute in dest-then-source order, which matches this method's own
            // parameter order.
            return routingContext.Routes.GetRoute(destAddress, sourceAddress) != null;
        }

        public static bool HasSubscription(this IDanteAudioDest dest)
        {
            PriroraAssert.Assert(dest != null, "dest != null");

            RxChannel rxChannel = dest.RxChannel;

            // A dest counts as subscribed only when it has a receive channel and that channel
            // carries a non-empty subscription name; this says nothing about which source it is.
            return (rxChannel != null) && (!string.IsNullOrEmpty(rxChannel.SubscriptionName));
        }

        public static bool IsSubscribedTo(this IDanteAudioDest dest, IDanteAudioSource source)
        {
            PriroraAssert.Assert(dest != null, "audioDest != null");
            PriroraAssert.Assert(source != null, "audioSource != null");

            using (SubscribedDestsFinder subDestFinder = new SubscribedDestsFinder(source))
            {
                return subDestFinder.DestIsSubscribedToSource(dest);
            }
        }

        public static IEnumerable<IDanteAudioDest> FindSubscribedDests
            (this IEnumerable<IDanteAudioSource> sources, DanteIoRegistry danteIoRegistry)
        {
            PriroraAssert.Assert(sources != null, "sources != null");
            PriroraAssert.Assert(danteIoRegistry != null, "danteIORegistry != null");

            // Snapshot of subscribed dests taken when the method is called; later subscription
            // changes are not reflected in it.
            List<IDanteAudioDest> subscribedDests
                = (from dest in danteIoRegistry.Dests.AllRoutables
                    where dest.HasSubscription()
                    select dest).ToList();

            // With no subscribed dests, the per-source search is skipped entirely.
            return (subscribedDests.Count == 0)
                ? Enumerable.Empty<IDanteAudioDest>()
                : sources.Distinct().SelectMany(source =>
                {
                    IDanteAudioDest[] result = subscribedDests.FindDestsSubscribedTo(source);

                    foreach (IDanteAudioDest subscribedDest in result)
                    {
                        subscribedDests.Remove(subscribedDest);
                    }

                    return result;
                });
        }

        public static IDanteAudioDest[] FindDestsSubscribedTo(this IEnumerable<IDanteAudioDest> dests, IDanteAudioSource source)
        {
            PriroraAssert.Assert(dests != null, "dests != null");
            PriroraAssert.Assert(source != null, "source != null");

            using (SubscribedDestsFinder subscribedDestsFinder = new SubscribedDestsFinder(source))
            {
                // ToArray runs the search to completion before the finder is disposed at the end
                // of the using block.
                return subscribedDestsFinder.FindSubscribedDests(dests).ToArray();
            }
        }

        public static IDanteAudioSource FindSubscribedSource(this IDanteAudioDest dest, AudioSourceLookup audioSourceLookup, TraceSource trace)
        {
            PriroraAssert.Assert(dest != null, "dest != null");
            PriroraAssert.Assert(audioSourceLookup != null, "audioSourceLookup != null");
            PriroraAssert.Assert(trace != null, "trace != null");

            // Resolves the dest's source through the given lookup; the trace source is handed to
            // the finder.
            using (SubscribedSourceFinder subscribedSourceFinder = new SubscribedSourceFinder(dest, trace))
            {
                return subscribedSourceFinder.FindSource(audioSourceLookup);
            }
        }
    }
}
