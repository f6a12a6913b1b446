/*
 * Feeds newly registered Dante audio sources into a Batcher instead of acting on each one. Each
 * versionAvailable event adds the source, and the Batcher later hands an accumulated array to
 * SubscribedSourceUpdater.RefreshAllRoutesFromSources. Routes are therefore refreshed per batch
 * rather than per event.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.NetworkTracking;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting {
	[Export(typeof(IDanteRoutingInitComponent)), PartCreationPolicy(CreationPolicy.Shared)]
	sealed class DanteAudioSourceMonitor : IDanteRoutingInitComponent
	{
		readonly Batcher<IDanteAudioSource> sourcesOfPendingAttentionByDests;
		readonly SubscribedSourceUpdater subscribedSourceUpdater;

		#region Constructor

		[ImportingConstructor]
		DanteAudioSourceMonitor(
			StubStream sourceAggregate,
			SubscribedSourceUpdater subscribedSourceUpdater) {

			this.sourcesOfPendingAttentionByDests = new Batcher<IDanteAudioSource>(
				"DanteRouting.SubscriptionTracker",
				DanteRoutingTraceSource.Trace,
				BatchedRegister,
				1000);

			this.subscribedSourceUpdater  = subscribedSourceUpdater;

			// Subscribed last, after both fields are assigned, so an event raised at once finds
			// the batcher and updater in place.
			sourceAggregate.versionAvailable += OnDanteAudioSourceAdded;
		}

		#endregion // Constructor

		void BatchedRegister(IDanteAudioSource[] sourcesOfPendingAttention) => subscribedSourceUpdater.RefreshAllRoutesFromSources(sourcesOfPendingAttention);

		void OnDanteAudioSourceAdded(object sender, RegistrationEventArgs<IDanteAudioSource> registrationEventArgs) => sourcesOfPendingAttentionByDests.AddData(registrationEventArgs.Item);
	}
}
