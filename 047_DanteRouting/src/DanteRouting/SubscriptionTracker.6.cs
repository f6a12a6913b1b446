/*
 * Listens for Dante audio sources becoming available and collects them in a Batcher. The Batcher
 * hands arrays of sources to SubscriptionRouteMatcher.RefreshAllRoutesFromSources. The constructor
 * subscribes to the event, so tracking starts as soon as composition creates the shared instance.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IDanteRoutingInitComponent))]
    internal sealed class SubscriptionTracker : IDanteRoutingInitComponent
    {
        private readonly Batcher<IDanteAudioSource> sourceBatcher;
        private readonly SubscriptionRouteMatcher routeMatcher;

        [ImportingConstructor]
        private SubscriptionTracker(SubscriptionRouteMatcher routeMatcher)
        {
            sourceBatcher = new Batcher<IDanteAudioSource>(
                "DanteRouting.SubscriptionTracker",
                DanteRoutingTraceSource.Trace,
                RefreshRoutes,
                1000);
            this.routeMatcher = routeMatcher;
            // This subscription comes last, after the batcher and matcher are set, so an event
            // raised right away finds both ready.
            AudioSourceLookup.Instance.AudioSourceAvailable += OnAudioSourceAvailable;
        }

        private void RefreshRoutes(IDanteAudioSource[] audioSources)
        {
            routeMatcher.RefreshAllRoutesFromSources(audioSources);
        }

        private void OnAudioSourceAvailable(object sender, RegistrationEventArgs<IDanteAudioSource> e)
        {
            // This only queues the source. Routes are refreshed later, when the batcher calls
            // RefreshRoutes with a batch.
            sourceBatcher.AddData(e.Item);
        }
    }
}
