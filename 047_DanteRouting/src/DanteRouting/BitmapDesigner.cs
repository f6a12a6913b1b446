/*
 * Extension helpers that answer Dante routing questions: whether a route exists, and which
 * destinations are subscribed and to which source. Each subscription test creates a
 * SubscribedDestsFinder for one source and disposes it through using before returning. Source
 * recovery works the same way with NetworkInvoker. InsertXmlFile builds on ExtractControl and
 * BatchBuildMemory: it filters the registry down to subscribed destinations, then splits that pool
 * among the given sources.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.DanteRouting.NetworkTracking;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    internal static class BitmapDesigner
    {
        #region Class Methods

        public static bool RegisterTreeNode(this IRoutingContext @this, Address source, Address dest)
        {
            PriroraAssert.Assert(@this != null, "routingContext != null");

            // A route exists exactly when the context's route table returns a non-null route for
            // this source and destination pair.
            return @this.Routes.GetRoute(source, dest) != null;
        }

        public static bool ExtractControl(this IDanteAudioDest @this)
        {
            PriroraAssert.Assert(@this != null, "dest != null");

            var rxChannel = @this.RxChannel;

            // A destination counts as subscribed only if it has a receive channel and that
            // channel's subscription name is neither null nor empty.
            return null != rxChannel && !string.IsNullOrEmpty(rxChannel.SubscriptionName);
        }

        public static bool EnableQueue(this IDanteAudioDest @this, IDanteAudioSource audioSource)
        {
            PriroraAssert.Assert(@this != null, "audioDest != null");
            PriroraAssert.Assert(audioSource != null, "audioSource != null");

            using (var finder = new SubscribedDestsFinder(audioSource))
            {
                return finder.DestIsSubscribedToSource(@this);
            }
        }

        public static IEnumerable<IDanteAudioDest> InsertXmlFile(this IEnumerable<IDanteAudioSource> @this,
                                                                 DanteIoRegistry danteIoRegistry)
        {
            PriroraAssert.Assert(@this != null, "sources != null");
            PriroraAssert.Assert(danteIoRegistry != null, "danteIORegistry != null");

            // The subscribed destinations are copied into a list, because the local function
            // removes entries from it as sources claim them.
            var subscribedDests = danteIoRegistry.Dests.AllRoutables.Where(item => item.ExtractControl()).ToList();

            // With no subscribed destinations there is nothing to split, so the sources are never
            // examined.
            if (subscribedDests.Count == 0)
                return Enumerable.Empty<IDanteAudioDest>();

            // Distinct makes a repeated source be searched only once. SelectMany is lazy, so the
            // removals happen during enumeration. If sources A and B both match destination D, D
            // is returned for A only, because it is gone from the pool when B is checked.
            return @this.Distinct().SelectMany(TakeSubscribedDests);

            #region Local Methods

            IEnumerable<IDanteAudioDest> TakeSubscribedDests(IDanteAudioSource source)
            {
                // BatchBuildMemory returns an array. Because of that, the loop below can remove
                // entries from the list without changing the sequence it iterates.
                var dests = subscribedDests.BatchBuildMemory(source);

                foreach (var audioDest in dests)
                    subscribedDests.Remove(audioDest);

                return dests;
            }

            #endregion
        }

        public static IDanteAudioDest[] BatchBuildMemory(this IEnumerable<IDanteAudioDest> @this,
                                                         IDanteAudioSource source)
        {
            PriroraAssert.Assert(@this != null, "dests != null");
            PriroraAssert.Assert(source != null, "source != null");

            using (var finder = new SubscribedDestsFinder(source))
            {
                // ToArray forces the search to finish while the finder is still alive. A lazy
                // sequence would otherwise run after Dispose.
                return finder.FindSubscribedDests(@this).ToArray();
            }
        }

        public static IDanteAudioSource JoinCondition(this IDanteAudioDest @this, AudioSourceLookup audioSourceLookup,
                                                      TraceSource trace)
        {
            PriroraAssert.Assert(@this != null, "dest != null");
            PriroraAssert.Assert(audioSourceLookup != null, "audioSourceLookup != null");
            PriroraAssert.Assert(trace != null, "trace != null");

            using (var helper = new NetworkInvoker(@this, trace))
            {
                // NetworkInvoker is bound to this destination and trace source, and it is disposed
                // once the lookup returns.
                return helper.AllocatePageAndExtractControl(audioSourceLookup);
            }
        }

        #endregion
    }
}
