using System.ComponentModel.Composition;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Tracks newly available Dante audio sources and asks for routes
    /// to be refreshed to match network subscription state.
    /// </summary>
    [Export(typeof(IDanteRoutingInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    // ReSharper disable once UnusedMember.Local
    internal sealed class SubscriptionTracker : IDanteRoutingInitComponent
    {
        /// <summary>
        /// Batching class to use to handle batches of source changes.
        /// </summary>
        private readonly Batcher<IDanteAudioSource> sourceBatcher;

        /// <summary>
        /// Object that we can hand batches of sources to
        /// so that routes are refreshed to match subscriptions.
        /// </summary>
        private readonly SubscriptionRouteMatcher routeMatcher;

        /// <summary>
        /// Singleton as needed only once.
        /// </summary>
        /// <param name="routeMatcher">
        ///     <see cref="SubscriptionRouteMatcher"/> so that
        ///     we can ask it to refresh routes to match device changes.
        /// </param>
        [ImportingConstructor]
        // ReSharper disable once UnusedMember.Local
        private SubscriptionTracker(SubscriptionRouteMatcher routeMatcher)
        {
            // Source arrivals are collected and handed on together, so a burst of newly available
            // sources is refreshed in one batch rather than one at a time.
            sourceBatcher = new Batcher<IDanteAudioSource>("DanteRouting.SubscriptionTracker",
                DanteRoutingTraceSource.Trace,
                HandleSourceBatch, 1000);
            this.routeMatcher = routeMatcher;
            // The subscription is made last, once the batcher and route matcher are set, so an
            // event raised during construction finds both fields assigned.
            AudioSourceLookup.Instance.AudioSourceAvailable += OnAudioSourceAvailable;
        }

        /// <summary>
        /// Handler for a batch of newly added sources.
        /// </summary>
        /// <param name="audioSources">Sources to handle.</param>
        private void HandleSourceBatch(IDanteAudioSource[] audioSources)
        {
            // Every source in the batch is passed on; the matcher finds the related dests itself.
            routeMatcher.RefreshAllRoutesFromSources(audioSources);
        }
        
        /// <summary>
        /// Handler for available sources.  Queues the source for the next batch.
        /// </summary>
        /// <param name="sender">Object registry of sources.</param>
        /// <param name="e">The updated source.</param>
        private void OnAudioSourceAvailable(object sender, RegistrationEventArgs<IDanteAudioSource> e)
        {
            sourceBatcher.AddData(e.Item);
        }
    }
}
