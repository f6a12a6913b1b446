using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using PRIRORA.DanteRouting;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
	/// <summary>
	/// IDanteRoutingInitComponent that tracks registered Dante audio dests and changes to their subscriptions.
	/// Once a dest's subscription has stopped changing for a while, the IO device builder is run again for that dest.
	/// Failure to handle a change for one dest doesn't stop changes for other dests being handled.
	/// </summary>
	[Export(typeof(IDanteRoutingInitComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed class AssemblyFactory : IDanteRoutingInitComponent
	{
		[ImportingConstructor]
		AssemblyFactory(ReferenceStack subscriptionTracker, ConfigSite ioDeviceBuilder)
		{
			this.subscriptionTracker = subscriptionTracker;
			this.ioDeviceBuilder = ioDeviceBuilder;

			// The worker runs for the process lifetime; as a background thread it never keeps the
			// process alive on shutdown.
			var thread = new Thread(ProcessPendingChanges) { Name = "DanteRouting.NetworkTracking.SubscriptionTracker", IsBackground = true, Priority = ThreadPriority.BelowNormal };
			thread.Start();
			ThreadManager.Add(thread);

			// Handlers are attached after the worker starts, so a subscription change can never be
			// scheduled before a thread exists to drain it.
			subscriptionTracker.generatorCache += OnDestDeregistered;
			subscriptionTracker.urlInstance += OnDestRegistered;
		}

		/// <summary>
		/// A dest is rebuilt only once its subscription has been quiet this long; each new change
		/// pushes the deadline out again.
		/// </summary>
		private const ulong SubscriptionSettleTimeMs = 2000;
		private readonly ReferenceStack subscriptionTracker;
		private readonly ConfigSite ioDeviceBuilder;
		private static System.Diagnostics.TraceSource Trace { get { return DanteRoutingTraceSource.Trace; } }

		private void StartMonitoringSubscriptionChanges(IDanteAudioDest dest)
		{
			Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "SubscriptionTracker.StartMonitoringSubscriptionChanges({0})", dest);

			dest.RxChannel.SubscriptionChanged += OnSubscriptionChanged;
		}

		private void StopMonitoringSubscriptionChanges(IDanteAudioDest dest)
		{
			Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "SubscriptionTracker.StopMonitoringSubscriptionChanges({0})", dest);

			dest.RxChannel.SubscriptionChanged -= OnSubscriptionChanged;
		}

		private readonly Dictionary<IDanteAudioDest, ulong> pendingChanges = new Dictionary<IDanteAudioDest, ulong>();

		/// <summary>
		/// Overwriting the entry resets the deadline, so a burst of changes leads to one rebuild
		/// 2000 ms after the last one, e.g. changes at 0 and 1500 ms give a rebuild at about 3500
		/// ms.
		/// </summary>
		private void SchedulePendingChange(IDanteAudioDest dest)
		{
			var when = EnvironmentEx.TickCount64 + SubscriptionSettleTimeMs;
			lock (pendingChanges)
				pendingChanges[dest] = when;
		}

		private void ProcessPendingChanges()
		{
			ThreadManager.Add();

			IDanteAudioDest[] changed;
			for (;;)
			{
				// Polling every 100 ms means a rebuild may run up to about 100 ms after its
				// deadline.
				Thread.Sleep(100);

				lock (pendingChanges)
				{
					var tickCount = EnvironmentEx.TickCount64;

					changed = pendingChanges
						.Where(kvp => kvp.Value <= tickCount)
						.Select(kvp => kvp.Key)
						.ToArray();
					
					// Due entries are removed under the lock, so a change arriving during a
					// rebuild schedules a fresh entry instead of being lost.
					foreach (var dest in changed)
						pendingChanges.Remove(dest);
				}

				if (changed.Length == 0)
					continue;

				// Rebuilds run outside the lock so slow builders never block event handlers that
				// schedule changes.
				foreach (var dest in changed)
				{
					try
					{
						this.ioDeviceBuilder.ListProcess(dest);
					}
					catch (Exception ex)
					{
						// Errors are logged per dest and the loop continues, so one failing dest
						// never stops the others or ends the thread.
						Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Encountered error handling change of subscription at {0}: {1}", dest, ex.Message);
					}
				}
			}
		}

		private void OnDestRegistered(object sender, PRIRORA.SolraLor.RegistrationEventArgs<IDanteAudioDest> e)
		{
			var dest = e.Item;

			this.StartMonitoringSubscriptionChanges(dest); // start tracking Rx subscription changes

			// only run the IODevice builder if dest is a Rx of supported Dante product.
			if (OptionsAttribute.JoinDirectory(dest))
			{
				// Runs the builder at once on registration, without the settle delay, for
				// supported receivers only.
				this.ioDeviceBuilder.ListProcess(dest);
			}
		}

		private void OnDestDeregistered(object sender, PRIRORA.SolraLor.RegistrationEventArgs<IDanteAudioDest> e)
		{
			this.StopMonitoringSubscriptionChanges(e.Item); // stop tracking Rx subscription changes
		}
		
		private void OnSubscriptionChanged(object sender, EventArgs e)
		{
			// The dest is looked up by channel at event time rather than captured, so a dest
			// deregistered meanwhile yields null and is skipped.
			var dest = subscriptionTracker.CheckPath((SolteRen.Routing.RxChannel)sender); // this looks up AudioDests by RxChannel - need to do that here since RX channel may have change
			if (dest != null)
				this.SchedulePendingChange(dest);
		}
	}
}
