/*
 * Refreshes routes whenever Dante audio sources become available, in batches rather than one
 * source at a time. The constructor subscribes to AudioSourceAvailable, and each event adds its
 * source to a Batcher. The Batcher later calls RefreshRoutes with the collected sources, which
 * passes the array to SubscriptionRouteMatcher.RefreshAllRoutesFromSources.
 */
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace PRIRORA.DanteRouting
{
    [PartCreationPolicy(CreationPolicy.Shared), Export(typeof(IDanteRoutingInitComponent))]
    internal sealed class SubscriptionTracker : IDanteRoutingInitComponent
    {
        private readonly Batcher<IDanteAudioSource> batcher;
        
        private readonly SubscriptionRouteMatcher routeMatcher;

        [ImportingConstructor]
        private SubscriptionTracker(SubscriptionRouteMatcher routeMatcher)
        {
            // The batcher must exist before the event subscription below, because events can
            // arrive once the handler is attached.
            this.batcher = new Batcher<IDanteAudioSource>("DanteRouting.SubscriptionTracker", DanteRoutingTraceSource.Trace, RefreshRoutes, 1000);
            this.routeMatcher = routeMatcher;

            AudioSourceLookup.Instance.AudioSourceAvailable += this.OnAudioSourceAvailable;
        }

        private void RefreshRoutes(IDanteAudioSource[] audioSources)
        {
            routeMatcher.RefreshAllRoutesFromSources(audioSources);
        }

        private void OnAudioSourceAvailable(object sender, RegistrationEventArgs<IDanteAudioSource> e)
        {
            // Only queues the source, so the route refresh runs later in the batcher's callback
            // and not on the event's thread of delivery.
            this.batcher.AddData(e.Item);
        }
    }
}
