using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting {
    /// <summary>
    ///   Handles newly discovered Dante audio sources, extending routing capabilities where required.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IDanteRoutingInitComponent))]
    internal sealed class DanteAudioSourceAvailabilityListener : IDanteRoutingInitComponent {
        /// <summary>
        /// Sources are gathered and handed over in batches, so a burst of discoveries leads to
        /// fewer route refreshes.
        /// </summary>
        private readonly Batcher<IDanteAudioSource> sourceBatcher;

        private readonly SubscriptionRouteMatcher routeMatcher;

        /// <summary>
        ///   Constructor.
        /// </summary>
        [ImportingConstructor]
        private DanteAudioSourceAvailabilityListener(SubscriptionRouteMatcher routeMatcher) {
            this.sourceBatcher = new Batcher<IDanteAudioSource>("DanteRouting.SubscriptionTracker",
                DanteRoutingTraceSource.Trace,
                HandleSourceBatch, 1000);
            this.routeMatcher = routeMatcher;

            // Subscribed in the constructor; the shared instance keeps the handler for the life of
            // the lookup.
            AudioSourceLookup.Instance.AudioSourceAvailable += OnAudioSourceAvailable;
        }

        /// <summary> Refreshes routes for a batch of newly available audio sources. </summary>
        private void HandleSourceBatch(IDanteAudioSource[] audioSources) {
            this.routeMatcher.RefreshAllRoutesFromSources(audioSources);
        }

        /// <summary> Handler for <see cref="AudioSourceLookup.AudioSourceAvailable" /> events. </summary>
        private void OnAudioSourceAvailable(object sender, RegistrationEventArgs<IDanteAudioSource> e) {
            // Queues only; the route work happens later, when the batch is handled.
            this.sourceBatcher.Add(e.Item);
        }
    }
}
