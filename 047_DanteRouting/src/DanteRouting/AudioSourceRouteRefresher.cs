/*
 * Collects audio sources as the shared lookup reports them available and passes them, through a
 * batcher, to the shared route matcher, which refreshes routes for the destinations subscribed to
 * them. The batcher is the only link between the availability event and the refresh.
 */
using System.ComponentModel.Composition;

using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;


namespace PRIRORA.DanteRouting {
    /// <summary>
    /// Reactively makes Routes through the DanteRouting system when audio sources become accessible.  
    /// </summary>
    [Export(typeof(IDanteRoutingInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class AudioSourceRouteRefresher : IDanteRoutingInitComponent
    {
        #region Constructors

        [ImportingConstructor]
        private AudioSourceRouteRefresher(SubscriptionRouteMatcher routeMatcher)
        {
            // RefreshRoutes is the batch callback, and the sources given to AddData arrive there
            // as an array.
            availableSources = new Batcher<IDanteAudioSource>("DanteRouting.SubscriptionTracker",
                                              DanteRoutingTraceSource.Trace,
                                              RefreshRoutes, 1000);
            this.routeMatcher = routeMatcher;

            // Subscribed last, after both fields are set, so an event raised at once finds the
            // batcher and matcher ready.
            AudioSourceLookup.Instance.AudioSourceAvailable += OnAudioSourceAvailable;
        }
        #endregion

        #region Fields

        private readonly Batcher<IDanteAudioSource> availableSources;
        private readonly SubscriptionRouteMatcher routeMatcher;
        #endregion

        #region Private methods

        private void RefreshRoutes(IDanteAudioSource[] audioSources)
        {
            routeMatcher.RefreshAllRoutesFromSources(audioSources);
        }

        private void OnAudioSourceAvailable(object sender, RegistrationEventArgs<IDanteAudioSource> e)
        {
            availableSources.AddData(e.Item);
        }
        #endregion
    }
}
