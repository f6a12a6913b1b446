/*
 * Collects Dante audio sources as AudioSourceLookup reports them available, and hands them in
 * batches to SubscriptionRouteMatcher.RefreshAllRoutesFromSources. The constructor subscribes to
 * the event, so tracking starts as soon as MEF creates the shared instance.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
	/// <summary>
	/// Responds to notifications that Dante sources are available. 
	/// </summary>
	[Export(typeof(IDanteRoutingInitComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed class SubscriptionTracker : IDanteRoutingInitComponent
	{
		readonly Batcher<IDanteAudioSource> _batcher;
		readonly SubscriptionRouteMatcher _routeMatcher;

		[ImportingConstructor]
		SubscriptionTracker(SubscriptionRouteMatcher routeMatcher)
		{
			// Sources added through AddData reach RefreshRoutes as an array, rather than as one
			// route refresh per event.
			_batcher = new Batcher<IDanteAudioSource>("DanteRouting.SubscriptionTracker",
				DanteRoutingTraceSource.Trace,
				RefreshRoutes,
				1000);
			_routeMatcher = routeMatcher;

			AudioSourceLookup.Instance.AudioSourceAvailable +=
				OnAudioSourceAvailable;
		}

		void RefreshRoutes(IDanteAudioSource[] audioSources)
		{
			_routeMatcher.RefreshAllRoutesFromSources(audioSources);
		}

		void OnAudioSourceAvailable(object sender,
			RegistrationEventArgs<IDanteAudioSource> e)
		{
			_batcher.AddData(e.Item);
		}
	}
}
