/*
 * Extension helpers that answer routing questions about Dante sources and destinations: whether a
 * route exists, whether a destination carries a subscription, which destinations follow a given
 * source, and which source a destination follows. Finder and loader objects are created per call
 * and disposed by using blocks, so every result is fully built before disposal.
 */
namespace PRIRORA.DanteRouting
{
    internal static class OptionsAttribute
    {
        public static bool ProcessIcon(this PRIRORA.RoutingEngine.IRoutingContext routingContext, PRIRORA.SolraLor.Address source, PRIRORA.SolraLor.Address destination)
        {
            return routingContext.Routes.GetRoute(source, destination) != null;
        }

        public static bool JoinDirectory(this PRIRORA.DanteRouting.IDanteAudioDest audioDest)
        {
            SolteRen.Routing.RxChannel avtRxChannel = audioDest.RxChannel;
            // A destination counts as subscribed when its receive channel exists and names a
            // subscription; a null channel or an empty name means unsubscribed.
            return avtRxChannel != null && !string.IsNullOrEmpty(avtRxChannel.SubscriptionName);
        }

        public static bool LoadEditor(this PRIRORA.DanteRouting.IDanteAudioDest audioDest, PRIRORA.DanteRouting.IDanteAudioSource audioSource)
        {
            using (PRIRORA.DanteRouting.NetworkTracking.SubscribedDestsFinder finder = new PRIRORA.DanteRouting.NetworkTracking.SubscribedDestsFinder(audioSource))
            {
                return finder.DestIsSubscribedToSource(audioDest);
            }
        }

        public static System.Collections.Generic.IEnumerable<PRIRORA.DanteRouting.IDanteAudioDest> CopyResource(this System.Collections.Generic.IEnumerable<PRIRORA.DanteRouting.IDanteAudioSource> audioSources, PRIRORA.DanteRouting.DanteIORegistry registry)
        {
            SubscribedDestsCollector collector = new SubscribedDestsCollector();

            // The candidate list is built eagerly from the registry and keeps only destinations
            // that have a subscription; when there are none, the result is empty and no source is
            // searched.
            collector.remainingDests = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(registry.Dests.AllRoutables, JoinDirectory));

            if (collector.remainingDests.Count == 0)
            {
                return System.Linq.Enumerable.Empty<PRIRORA.DanteRouting.IDanteAudioDest>();
            }

            // Duplicate sources are searched once, and each match is removed from the shared list,
            // so a destination appears at most once. For sources A, A, B, with D1 following A and
            // D2 following B, A yields D1 and B searches only D2. The sequence is lazy and shares
            // one collector, so enumerating it a second time searches only the destinations left
            // over by the first.
            return System.Linq.Enumerable.SelectMany(System.Linq.Enumerable.Distinct(audioSources), collector.TakeSubscribedDests);
        }

        public static PRIRORA.DanteRouting.IDanteAudioDest[] CheckPath(this System.Collections.Generic.IEnumerable<PRIRORA.DanteRouting.IDanteAudioDest> audioDests, PRIRORA.DanteRouting.IDanteAudioSource audioSource)
        {
            using (PRIRORA.DanteRouting.NetworkTracking.SubscribedDestsFinder finder = new PRIRORA.DanteRouting.NetworkTracking.SubscribedDestsFinder(audioSource))
            {
                // ToArray runs inside the using block because a deferred query would otherwise run
                // after the finder has been disposed.
                return System.Linq.Enumerable.ToArray(finder.FindSubscribedDests(audioDests));
            }
        }

        public static PRIRORA.DanteRouting.IDanteAudioSource ExtractComponent(this PRIRORA.DanteRouting.IDanteAudioDest audioDest, OutlineSerializer sourceLookup, System.Diagnostics.TraceSource trace)
        {
            using (ActivityLoader loader = new ActivityLoader(audioDest, trace))
            {
                return loader.CleanNodeAndJoinDirectory(sourceLookup);
            }
        }

        private sealed class SubscribedDestsCollector
        {
            public System.Collections.Generic.List<PRIRORA.DanteRouting.IDanteAudioDest> remainingDests;

            internal System.Collections.Generic.IEnumerable<PRIRORA.DanteRouting.IDanteAudioDest> TakeSubscribedDests(PRIRORA.DanteRouting.IDanteAudioSource audioSource)
            {
                PRIRORA.DanteRouting.IDanteAudioDest[] subscribedDests = CheckPath(this.remainingDests, audioSource);

                foreach (PRIRORA.DanteRouting.IDanteAudioDest audioDest in subscribedDests)
                {
                    this.remainingDests.Remove(audioDest);
                }

                return subscribedDests;
            }
        }
    }
}
