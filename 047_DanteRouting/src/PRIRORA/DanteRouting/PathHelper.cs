/*
 * Listens to DriveConverter's add and remove events to hook and unhook each dest's rx channel
 * SubscriptionChanged event. A subscription change maps the channel back to its dest and records a
 * due time two seconds ahead in dueTimes. A background thread started in the constructor polls
 * that map every 100 ms, takes out each entry that is due and passes that dest to the
 * EmulatorResolver's RemoveDrive. A newly added dest may also be passed on at once, when
 * SymbolCollection.ClearServer returns true for it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using SolteRen.Routing;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Node;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
	/// <summary>
	/// Watches subscription changes at the receive channels of Dante audio dests and, after a short delay,
	/// hands each changed dest on for handling.
	/// </summary>
	[Export(typeof(IDanteRoutingInitComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class PathHelper : IDanteRoutingInitComponent
	{
		#region Construction

		[ImportingConstructor]
		private PathHelper(EmulatorResolver subscriptionHandler)
		{
			destTracker = DriveConverter.RemoveDrive;
			this.subscriptionHandler = subscriptionHandler;

			// The polling thread is started before the event handlers are attached; it is a
			// below-normal-priority background thread, so it never keeps the process alive.
			Thread trackerThread = new Thread(ProcessPendingChanges);
			trackerThread.Name = "DanteRouting.NetworkTracking.SubscriptionTracker";
			trackerThread.IsBackground = true;
			trackerThread.Priority = ThreadPriority.BelowNormal;
			trackerThread.Start();
			ThreadManager.Add(trackerThread);

			// Hook up to Dante network subscription notifications.
			destTracker.rootUri += OnDestRemoved;
			destTracker.propStoreLength += OnDestAdded;
		}

		#endregion

		#region Private Members

		private void StartMonitoringSubscriptionChanges(IDanteAudioDest audioDest)
		{
			PriroraAssert.Assert(audioDest != null, "audioDest != null");

			DanteRoutingTraceSource.Trace.TraceEvent(TraceEventType.Information, 0,
				"SubscriptionTracker.StartMonitoringSubscriptionChanges({0})", audioDest);

			var rxChannel = audioDest.RxChannel;
			PriroraAssert.Assert(rxChannel != null, "rxChannel != null");
			rxChannel.SubscriptionChanged += OnSubscriptionChanged;         // Hook-up to recieve 
		}

		private void StopMonitoringSubscriptionChanges(IDanteAudioDest audioDest)
		{
			PriroraAssert.Assert(audioDest != null, "audioDest != null");

			DanteRoutingTraceSource.Trace.TraceEvent(TraceEventType.Information, 0,
				"SubscriptionTracker.StopMonitoringSubscriptionChanges({0})", audioDest);

			var rxChannel = audioDest.RxChannel;
			PriroraAssert.Assert(rxChannel != null, "rxChannel != null");
			rxChannel.SubscriptionChanged -= OnSubscriptionChanged;         // Unhook from receiving 
		}

		private void ScheduleUpdate(IDanteAudioDest audioDest)
		{
			// Writing the same key again replaces its due time, so repeated changes push handling
			// back. A change at tick 10000 sets 12000, and another at 11500 moves it to 13500; the
			// dest is then handled once, at the first poll at or after 13500.
			var dueTime = EnvironmentEx.TickCount64 + UpdateDelayMs; // generous delay

			lock (dueTimes)
			{
				dueTimes[audioDest] = dueTime;
			}
		}

		private void ProcessPendingChanges()
		{
			ThreadManager.Add();
			while (true)
			{
				Thread.Sleep(100);

				IDanteAudioDest[] dueDests;
				lock (dueTimes)
				{
					var now = EnvironmentEx.TickCount64;
					dueDests = dueTimes.Where(entry => entry.Value <= now)
						.Select(entry => entry.Key).ToArray();
					foreach (var audioDest in dueDests)
					{
						dueTimes.Remove(audioDest);
					}
				}

				// The handler runs outside the lock, so new changes can be scheduled meanwhile; a
				// failure for one dest is traced and the loop carries on with the rest.
				if (dueDests.Length != 0)
				{
					foreach (var audioDest in dueDests)
					{
						try
						{
							subscriptionHandler.RemoveDrive(audioDest);
						}
						catch (Exception exception)
						{
							DanteRoutingTraceSource.Trace.TraceEvent(TraceEventType.Error, 0,
								"Encountered error handling change of subscription at {0}: {1}", audioDest, exception.Message);
						}
					}
				}
			}
		}

		private void OnDestAdded(object sender, RegistrationEventArgs<IDanteAudioDest> e)
		{
			var audioDest = e.Item;

			StartMonitoringSubscriptionChanges(audioDest);
			if (SymbolCollection.ClearServer(audioDest))
			{
				// This call runs directly on the thread raising the add event, bypassing the
				// delay.
				subscriptionHandler.RemoveDrive(audioDest);
			}
		}

		private void OnDestRemoved(object sender, RegistrationEventArgs<IDanteAudioDest> e)
		{
			var audioDest = e.Item;

			StopMonitoringSubscriptionChanges(audioDest);
		}

		private void OnSubscriptionChanged(object sender, EventArgs e)
		{
			// Changes on a channel that is not, or no longer, tracked give null and are dropped.
			var audioDest = destTracker.ShowTreeNode((RxChannel)sender);
			if (audioDest != null)
			{
				ScheduleUpdate(audioDest);
			}
		}

		#endregion

		#region Private fields and constants

		private const ulong UpdateDelayMs = 2000UL; // 2 sec

		// Due times of the dests whose subscription changes are waiting to be handled.
		//
		private readonly Dictionary<IDanteAudioDest, ulong> dueTimes = new Dictionary<IDanteAudioDest, ulong>();

		private readonly DriveConverter destTracker;

		private readonly EmulatorResolver subscriptionHandler;
		#endregion
	}

}
