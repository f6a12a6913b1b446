using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{

    /// <summary>
    /// Exported Part responsible for Dante network subscription matching.
    /// </summary>
    [Export(typeof(IDanteRoutingInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DanteInitComponent
        : IDanteRoutingInitComponent
    {
        private readonly Batcher<IDanteAudioSource> availableSourcesBatcher;
        private readonly SubscriptionRouteMatcher subscriptionRouteMatcher;

        /// <summary>
        /// Stops external instantiation.
        /// </summary>
        /// <param name="routeMatcher"></param>
        [ImportingConstructor]
        private DanteInitComponent(SubscriptionRouteMatcher routeMatcher)

        {
            // Sources arriving close together are gathered and handed to RefreshRoutes as one
            // array, so a burst of announcements causes one refresh pass instead of one per
            // source.
            this.availableSourcesBatcher = new Batcher<IDanteAudioSource>("DanteRouting.SubscriptionTracker",
                DanteRoutingTraceSource.Trace, RefreshRoutes, 1000);
            this.subscriptionRouteMatcher = routeMatcher;
            // The handler stays subscribed to the singleton lookup for the life of this shared
            // part; nothing here unsubscribes it.
            AudioSourceLookup.Instance.AudioSourceAvailable +=
                OnAudioSourceAvailable;
        }

        /// <summary>
        /// Forces update of all routes.
        /// </summary>
        /// <param name="audioSources">Sources that became available.</param>
        private void RefreshRoutes(IDanteAudioSource[] audioSources)
        {
            subscriptionRouteMatcher.RefreshAllRoutesFromSources(audioSources);
        }

        /// <summary>
        /// Handles new Dante audio sources becoming available.
        /// </summary>
        private void OnAudioSourceAvailable(object sender, RegistrationEventArgs<IDanteAudioSource> e)
            => availableSourcesBatcher.AddData(e.Item);
    }
}
