using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.DanteDotNet.Routing;

using PRIRORA.DanteRouting.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

using FacadeRxChannel = SolteRen.Routing.RxChannel;

namespace PRIRORA.DanteRouting
{
	/// <summary>
	/// Class to update model when the Dante receive subscription changes.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IDanteRoutingInitComponent))]
	internal sealed class SubscriptionTracker : IDanteRoutingInitComponent
	{
		private static TraceSource TraceSource => DanteRoutingTraceSource.Trace;

		/// <summary>
		/// Created once by MEF (shared part); the constructor starts a background polling thread
		/// that runs for the life of the process, so constructing a second instance would start a
		/// second poller.
		/// </summary>
		[ImportingConstructor]
		private SubscriptionTracker(
			SubscriptionRouteMatcher modelUpdater)
		{
			this.danteSubscriptionTracker = DanteSubscriptionTracker.Instance;
			this.modelUpdater = modelUpdater;

			// Below-normal priority and background so the polling loop never delays audio work and
			// never keeps the process alive at shutdown.
			Thread trackingThread = new Thread(ProcessPendingChecks)
			{
				Name = "DanteRouting.NetworkTracking.SubscriptionTracker",
				IsBackground = true,
				Priority = ThreadPriority.BelowNormal
			};
			trackingThread.Start();
			ThreadManager.Add(trackingThread);

			// Subscribed after the thread starts, so any check requested from an added dest is
			// picked up by a loop that is already running.
			danteSubscriptionTracker.DestRemoved += this.OnDestRemoved;
			danteSubscriptionTracker.DestAdded += this.OnDestAdded;
		}

		private void StartMonitoringSubscriptionChanges(IDanteAudioDest audioDest)
		{
			PriroraAssert.Assert(audioDest != null, "audioDest != null");
			TraceSource.TraceEvent(
				TraceEventType.Information,
				0,
				"SubscriptionTracker.StartMonitoringSubscriptionChanges({0})",
				audioDest);

			RxChannel rxChannel = audioDest.RxChannel;
			PriroraAssert.Assert(rxChannel != null, "rxChannel != null");

			rxChannel.SubscriptionChanged += this.OnSubscriptionChanged;
		}

		private void StopMonitoringSubscriptionChanges(IDanteAudioDest audioDest)
		{
			PriroraAssert.Assert(audioDest != null, "audioDest != null");
			TraceSource.TraceEvent(
				TraceEventType.Information,
				0,
				"SubscriptionTracker.StopMonitoringSubscriptionChanges({0})",
				audioDest);

			RxChannel rxChannel = audioDest.RxChannel;
			PriroraAssert.Assert(rxChannel != null, "rxChannel != null");

			rxChannel.SubscriptionChanged -= this.OnSubscriptionChanged;
		}

		private void RequestCheck(IDanteAudioDest audioDest)
		{
			// Milliseconds; a request at tick 10000 becomes due at 12000 and is handled within
			// about 100 ms of that.
			const ulong checkDelay = 2000;

			// Set master domain for device after some delay - some Dante devices drop subscriptions and then
			// reinstate them when they are reset (so the new subscription came from the subscription loader, which
			// means it's not shared), only to drop them immediately afterwards. This seems to lead to race conditions
			// in the ATS.
			// Motivation 2: tryb restarts and torii+non-master tryb restart acting on the same Dante receives can lead
			// to race conditions - the receives are activating after the processor has restarted because a line check 
			// was in progress.

			ulong deadline = EnvironmentEx.TickCount64 + checkDelay;
			lock (this.pendingChecks)
			{
				// Indexer overwrites any earlier deadline, so repeated changes on one dest within
				// the delay collapse into a single check, pushed back to two seconds after the
				// latest change.
				this.pendingChecks[audioDest] = deadline;
			}
		}

		private void ProcessPendingChecks()
		{
			ThreadManager.Add();
			for (;;)
			{
				// Polling granularity; a due check may run up to 100 ms after its deadline.
				Thread.Sleep(100);

				IDanteAudioDest[] dueDests;
				lock (this.pendingChecks)
				{
					ulong now = EnvironmentEx.TickCount64; // Note we use GetTickCount64() rather than DateTime.Now
														   // to avoid problems if the wall clock time changes (e.g.
														   // PTP jump), since that different behaviour on different
														   // systems can confuse the ATS.
					dueDests = this.pendingChecks
						.Where(entry => entry.Value <= now)
						.Select(entry => entry.Key)
						.ToArray();
					// Due entries are removed under the lock so a change arriving while they are
					// being handled schedules a fresh check rather than being lost.
					foreach (IDanteAudioDest dueDest in dueDests)
					{
						this.pendingChecks.Remove(dueDest);
					}
				}

				if (dueDests.Length == 0)
				{
					continue;
				}

				// Work is done outside the lock so event handlers calling RequestCheck are not
				// blocked by slow model updates.
				foreach (IDanteAudioDest audioDest in dueDests)
				{
					// Each dest is handled separately so one failure is logged and does not stop
					// the rest or kill the polling thread.
					try
					{
						this.modelUpdater.UpdateRouterUsingCurrentSubscription(audioDest);
					}
					catch (Exception ex)
					{
						TraceSource.TraceEvent(
							TraceEventType.Error,
							0,
							@"Encountered error handling change of subscription at {0}: {1}",
							audioDest,
							ex.Message);
					}
				}
			}
		}

		/// <summary>
		///     Handles addition of dest to model by starting to monitor subscription changes.
		/// </summary>
		/// <param name="sender">Source of event.</param>
		/// <param name="e">Event data.</param>
		private void OnDestAdded(object sender, RegistrationEventArgs<IDanteAudioDest> e)
		{
			IDanteAudioDest audioDest = e.Item;
			this.StartMonitoringSubscriptionChanges(audioDest);

			// A newly added dest gets an immediate update, not a delayed one, when it is already
			// subscribed.
			if (audioDest.IsSubscribed())
			{
				try
				{
					this.modelUpdater.UpdateRouterUsingCurrentSubscription(audioDest);
				}
				catch (Exception ex)
				{
					TraceSource.TraceEvent(
						TraceEventType.Error,
						0,
						@"Encountered error handling addition of {0}: {1}",
						audioDest,
						ex.Message);
				}
			}
		}

		/// <summary>
		///     Handles removal of dest from model by stopping monitoring subscription changes.
		/// </summary>
		/// <param name="sender">Source of event.</param>
		/// <param name="e">Event data.</param>
		private void OnDestRemoved(object sender, RegistrationEventArgs<IDanteAudioDest> e)
		{
			IDanteAudioDest audioDest = e.Item;
			this.StopMonitoringSubscriptionChanges(audioDest);
		}

		/// <summary>
		///     Handles change of subscription by requesting another check.
		/// </summary>
		/// <param name="sender">Source of event.</param>
		/// <param name="e">Event data.</param>
		private void OnSubscriptionChanged(object sender, EventArgs e)
		{
			// The sender is the facade channel used as the key when tracking began; a channel no
			// longer tracked yields null and is ignored.
			IDanteAudioDest audioDest = this.danteSubscriptionTracker.GetDanteAudioDest((FacadeRxChannel)sender);
			if (audioDest != null)
			{
				this.RequestCheck(audioDest);
			}
		}

		private readonly DanteSubscriptionTracker danteSubscriptionTracker;
		private readonly SubscriptionRouteMatcher modelUpdater;

		/// <summary>
		///     List of destinations which have received a change of subscription event to be handled and a deadline for when
		///     they should be handled by (to re-establish the master domain for the associated device).
		/// </summary>
		private readonly Dictionary<IDanteAudioDest, ulong> pendingChecks = new Dictionary<IDanteAudioDest, ulong>();
	}
}
