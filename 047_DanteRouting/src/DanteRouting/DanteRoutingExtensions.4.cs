/*
 * Extension helpers answer routing questions about Dante endpoints: whether a routing context has
 * a route, whether a dest holds a subscription, and which dests are subscribed to given sources.
 * Subscription matching goes through a disposable SubscribedDestsFinder, created for one source
 * and disposed within each call. FindSubscribedDests first narrows the registry's dests to those
 * with a subscription, then matches them source by source.
 */
using System.Collections.Generic;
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
        public static bool HasRoute(this IRoutingContext routingContext, Address source,
            Address dest)
        {
            PriroraAssert.Assert(routingContext != null, "routingContext != null");
            // A route exists only when the route table returns a non-null entry for this exact
            // source and dest pair.
            return routingContext.Routes.GetRoute(source, dest) != null;
        }

        public static bool HasSubscription(this IDanteAudioDest dest)
        {
            PriroraAssert.Assert(dest != null, "dest != null");
            var rxChannel = dest.RxChannel;
            // A dest counts as subscribed only if it has an RX channel and that channel's
            // subscription name is non-empty; a null or empty name both mean no subscription.
            return rxChannel != null && !string.IsNullOrEmpty(rxChannel.SubscriptionName);
        }

        public static bool IsSubscribedTo(this IDanteAudioDest audioDest, IDanteAudioSource audioSource)
        {
            PriroraAssert.Assert(audioDest != null, "audioDest != null");
            PriroraAssert.Assert(audioSource != null, "audioSource != null");
            using var finder = new SubscribedDestsFinder(audioSource);
            return finder.DestIsSubscribedToSource(audioDest);
        }

        public static IEnumerable<IDanteAudioDest> FindSubscribedDests(this IEnumerable<IDanteAudioSource> sources,
            DanteIoRegistry danteIoRegistry)
        {
            PriroraAssert.Assert(sources != null, "sources != null");
            PriroraAssert.Assert(danteIoRegistry != null, "danteIORegistry != null");
            // Materialized as a list because matched dests are removed from it below.
            var subscribedDests = danteIoRegistry.Dests.AllRoutables.Where(HasSubscription).ToList();
            return subscribedDests.Count == 0
                ? Enumerable.Empty<IDanteAudioDest>()
                : sources.Distinct().SelectMany(source =>
                {
                    var dests = subscribedDests.FindDestsSubscribedTo(source);
                    // Removing matched dests keeps each dest in the output at most once. With
                    // sources A and B and dest d1 subscribed to A, d1 is yielded for A and is no
                    // longer considered for B. Distinct() above likewise stops a repeated source
                    // from being matched twice.
                    foreach (var dest in dests) subscribedDests.Remove(dest);
                    return dests;
                });
        }

        public static IDanteAudioDest[] FindDestsSubscribedTo(this IEnumerable<IDanteAudioDest> dests,
            IDanteAudioSource source)
        {
            PriroraAssert.Assert(dests != null, "dests != null");
            PriroraAssert.Assert(source != null, "source != null");
            using var finder = new SubscribedDestsFinder(source);
            return finder.FindSubscribedDests(dests).ToArray();
        }

        public static IDanteAudioSource FindSubscribedSource(this IDanteAudioDest dest,
            AudioSourceLookup audioSourceLookup, System.Diagnostics.TraceSource trace)
        {
            PriroraAssert.Assert(dest != null, "dest != null");
            PriroraAssert.Assert(audioSourceLookup != null, "audioSourceLookup != null");
            PriroraAssert.Assert(trace != null, "trace != null");
            using var loader = new DeviceLoader(dest, trace);
            return loader.UnregisterImageAndClearServer(audioSourceLookup);
        }
    }
}
