/*
 * Extension helpers that query Dante routing state: whether a routing context holds a route,
 * whether a receive channel has a subscription, and which destinations follow which sources.
 * Matching between sources and destinations is delegated to finder objects. Each finder is built
 * for a single call and disposed by a using block before that call returns.
 */
namespace PRIRORA.DanteRouting
{
    using PRIRORA.DanteRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    internal static class DanteRoutingExtensions
    {
        public static bool HasRoute(this IRoutingContext context, Address source, Address dest)
        {
            return context.Routes.GetRoute(source, dest) != null;
        }
        public static bool HasSubscription(this IDanteAudioDest dest)
        {
            PRIRORA.DanteDotNet.Routing.RxChannel rxChannel = dest.RxChannel;
            // A destination counts as subscribed only when it has a receive channel whose
            // SubscriptionName is non-empty. A null channel means false.
            return rxChannel != null && !string.IsNullOrEmpty(((SolteRen.Routing.RxChannel)rxChannel).SubscriptionName);
        }
        public static bool IsSubscribedTo(this IDanteAudioDest dest, IDanteAudioSource source)
        {
            using (PRIRORA.DanteRouting.NetworkTracking.SubscribedDestsFinder finder = new PRIRORA.DanteRouting.NetworkTracking.SubscribedDestsFinder(source))
            {
                return finder.DestIsSubscribedToSource(dest);
            }
        }
        /// <summary>
        /// Each matched destination is removed from the shared list, so it is reported under at
        /// most one source, and Distinct drops repeated sources. SelectMany is lazy, so the
        /// removals happen while the result is enumerated, not when this method returns. When no
        /// destination is subscribed, the sources are never examined.
        /// </summary>
        public static IEnumerable<IDanteAudioDest> GetSubscribedDests(this IEnumerable<IDanteAudioSource> sources, DanteIORegistry registry)
        {
            List<IDanteAudioDest> subscribedDests = registry.Dests.AllRoutables.Where(HasSubscription).ToList();
            if (subscribedDests.Count == 0)
            {
                return Enumerable.Empty<IDanteAudioDest>();
            }
            return sources.Distinct().SelectMany(source =>
            {
                IDanteAudioDest[] dests = subscribedDests.FindSubscribedDests(source);
                foreach (IDanteAudioDest dest in dests)
                {
                    subscribedDests.Remove(dest);
                }
                return dests;
            });
        }
        public static IDanteAudioDest[] FindSubscribedDests(this IEnumerable<IDanteAudioDest> dests, IDanteAudioSource source)
        {
            using (PRIRORA.DanteRouting.NetworkTracking.SubscribedDestsFinder finder = new PRIRORA.DanteRouting.NetworkTracking.SubscribedDestsFinder(source))
            {
                return finder.FindSubscribedDests(dests).ToArray();
            }
        }
        /// <summary>
        /// Builds a TemplateAttribute from the destination and trace, asks it for the source
        /// through sourceLookup, and disposes it afterwards.
        /// </summary>
        public static IDanteAudioSource FindSubscribedSource(this IDanteAudioDest dest, StubStream sourceLookup, TraceSource trace)
        {
            using (TemplateAttribute finder = new TemplateAttribute(dest, trace))
            {
                return finder.ListTreeNodeAndClonePane(sourceLookup);
            }
        }
    }

}
