/*
 * Collects Dante audio sources as they become available and hands them in batches to the shared
 * route matcher, so routes are refreshed for groups of sources rather than one by one. The
 * constructor subscribes to the lookup's AudioSourceAvailable event; each event adds its item to a
 * batcher, and the batcher's callback passes the collected array to RefreshAllRoutesFromSources.
 */
namespace PRIRORA.DanteRouting
{
    using PRIRORA.DanteRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using PRIRORA.UtilsLib;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using PRIRORA.DanteRouting.IO;

    /// <summary>Monitors DanteAudioSources and ties them in to the Router's RoutingServer.</summary>
    [Export(typeof(IDanteRoutingInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AudioSourceTracker : IDanteRoutingInitComponent
    {
        #region fields

        private readonly Batcher<IDanteAudioSource> audioSourceBatcher;
        private readonly SubscriptionRouteMatcher routeMatcher;

        #endregion

        [ImportingConstructor]
        private AudioSourceTracker(SubscriptionRouteMatcher routeMatcher)
        {
            audioSourceBatcher = new Batcher<IDanteAudioSource>(
                "DanteRouting.SubscriptionTracker",
                DanteRoutingTraceSource.Trace,
                OnAudioSourcesBatched,
                1000);
            this.routeMatcher = routeMatcher;

            // Subscribed only after both fields are assigned, so an event raised at once already
            // finds the batcher and matcher in place.
            AudioSourceLookup.Instance.AudioSourceAvailable += OnAudioSourceAvailable;
        }

        private void OnAudioSourcesBatched(IDanteAudioSource[] audioSources)
        {
            routeMatcher.RefreshAllRoutesFromSources(audioSources);
        }

        private void OnAudioSourceAvailable(object sender, RegistrationEventArgs<IDanteAudioSource> e)
        {
            // Only queues the source; route work happens when the batcher calls
            // OnAudioSourcesBatched with the collected array.
            audioSourceBatcher.AddData(e.Item);
        }
    }
}
