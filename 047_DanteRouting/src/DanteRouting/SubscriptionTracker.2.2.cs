using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Threading;

using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.DanteRouting;
using RxChannel = SolteRen.Routing.RxChannel;

namespace PRIRORA.DanteRouting
{
	/// <summary>
	/// This class ensures that any time a subscription changes, the router is consulted and (maybe) a shadow route
	/// is created to match the operator/users subscription.  Such a shadow route is only created if the subscribed-to address
	/// belongs to a known domain.
	///
	/// Having a route to match a subscription if possible means that the user can always see what the best route would be given
	/// the current subscription.  This is especially relevant when there are two physical routes to a destination, in which case
	/// creation of a shadow route will ensure (when possible) that the user can see which is the best route.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IDanteRoutingInitComponent))]
	internal sealed class SubscriptionTracker : IDanteRoutingInitComponent
	{
		private readonly PcDataQueue<IDanteAudioDest> subscriptionChangeQueue;
		private readonly DanteSubscriptionTracker destTracker;
		private readonly SubscriptionRouteMatcher routeMatcher;

		/// <summary>
		/// The trace source to use.
		/// </summary>
		private static TraceSource Trace => DanteRoutingTraceSource.Trace;

		[ImportingConstructor]
		private SubscriptionTracker(SubscriptionRouteMatcher routeMatcher)
		{
			destTracker = DanteSubscriptionTracker.Instance;
			this.routeMatcher = routeMatcher;

			// Subscription changes are queued and handled on the queue's own thread, so the
			// channel's event thread is not held up by routing work.
			subscriptionChangeQueue = new PcDataQueue<IDanteAudioDest>("DanteRouting.NetworkTracking.SubscriptionTracker", Trace, HandleSubscriptionChange, ThreadPriority.Normal);

			// Events are hooked only after the queue exists, since a registration event may at
			// once raise subscription changes.
			destTracker.ItemUnregistered += OnDestUnregistered;
			destTracker.ItemRegistered += OnDestRegistered;
		}

		/// <summary>
		/// New dests come in through registration events.
		/// We watch for SubscriptionChanged events to fire on watched objects.
		/// </summary>
		/// <param name="audioDest"></param>
		private void StartMonitoringSubscriptionChanges(IDanteAudioDest audioDest)
		{
			PriroraAssert.Assert(audioDest != null, scope: "audioDest != null");
			Trace.TraceEvent(TraceEventType.Information, id: 0, "SubscriptionTracker.StartMonitoringSubscriptionChanges({0})", audioDest);

			var rxChannel = audioDest.RxChannel;

			PriroraAssert.Assert(rxChannel != null, scope: "rxChannel != null");
			rxChannel.SubscriptionChanged += OnSubscriptionChanged;
		}

		private void StopMonitoringSubscriptionChanges(IDanteAudioDest audioDest)
		{
			PriroraAssert.Assert(audioDest != null, scope: "audioDest != null");
			Trace.TraceEvent(TraceEventType.Information, id: 0, "SubscriptionTracker.StopMonitoringSubscriptionChanges({0})", audioDest);

			var rxChannel = audioDest.RxChannel;
			PriroraAssert.Assert(rxChannel != null, scope: "rxChannel != null");
			rxChannel.SubscriptionChanged -= OnSubscriptionChanged;
		}

		private void OnDestRegistered(object sender, RegistrationEventArgs<IDanteAudioDest> e)
		{
			var audioDest = e.Item;
			// Monitoring starts before the first update so a change arriving during the update is
			// still queued.
			StartMonitoringSubscriptionChanges(audioDest);
			// The route is matched straight away on registration because no SubscriptionChanged
			// event may follow for an existing subscription.
			routeMatcher.UpdateRouterUsingCurrentSubscription(audioDest);
		}

		private void OnDestUnregistered(object sender, RegistrationEventArgs<IDanteAudioDest> e)
		{
			var audioDest = e.Item;
			StopMonitoringSubscriptionChanges(audioDest);
		}

		private void OnSubscriptionChanged(object rxChannel, EventArgs e)
		{
			var notifier = destTracker.GetDanteAudioDest((RxChannel)rxChannel);
			// Changes from channels whose dest was already deregistered are ignored.
			if (notifier == null)
				return;

			subscriptionChangeQueue.Enqueue(notifier);
		}

		private void HandleSubscriptionChange(IDanteAudioDest audioDest)
		{
			try
			{
				routeMatcher.UpdateRouterUsingCurrentSubscription(audioDest);
			}
			catch (Exception ex)
			{
				Trace.TraceEvent(TraceEventType.Error, id: 0, "Encountered error handling change of subscription at {0}: {1}", audioDest, ex.Message);
			}
		}
	}
}
