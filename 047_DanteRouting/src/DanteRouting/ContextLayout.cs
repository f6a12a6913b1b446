/*
 * Debounces subscription changes on Dante receive channels before handing them to
 * RegistryFactory.QuoteOptions. As NetworkEditor reports destinations registered or deregistered,
 * a SubscriptionChanged handler is attached to or detached from each destination's RxChannel. Each
 * change records a due time 2000 ms ahead in _changedDests. A background thread wakes every 100
 * ms, removes the entries that are due and quotes each one. Repeated changes to one destination
 * keep pushing its due time forward, so a burst of changes leads to a single call after 2 s of
 * quiet. The dictionary is shared between event threads and the monitor thread and is guarded by
 * locking on itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Monitors subscription changes at the destination Dante audio channel level and notifies
    /// when subscriptions change at that level.
    /// </summary>
    [Export(typeof(IDanteRoutingInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class ContextLayout : IDanteRoutingInitComponent
    {
        private static TraceSource Trace { get { return DanteRoutingTraceSource.Trace; } }

        /// <summary>
        /// Example: a change at tick 10,000 becomes due at 12,000 and is picked up by the first
        /// poll at or after that time, so it can be up to about 100 ms late.
        /// </summary>
        private const ulong ChangeAgeLimit = 2000; // milliseconds

        private readonly NetworkEditor _editor;
        private readonly RegistryFactory _registryFactory;
        /// <summary>
        /// Keyed by destination, so a second change before the due time replaces the entry rather
        /// than adding one.
        /// </summary>
        private readonly Dictionary<IDanteAudioDest, ulong> _changedDests = new Dictionary<IDanteAudioDest, ulong>();

        [ImportingConstructor]
        private ContextLayout(NetworkEditor editor, RegistryFactory registryFactory)
        {
            _editor = editor;
            _registryFactory = registryFactory;

            // The thread loops forever and is never stopped; IsBackground lets the process exit
            // without joining it.
            var thread = new Thread(MonitorThreadProc)
            {
                Name = "DanteRouting.NetworkTracking.SubscriptionTracker",
                IsBackground = true,
                Priority = ThreadPriority.BelowNormal,
            };

            thread.Start();
            ThreadManager.Add(thread);

            editor.DestDeregistered += DestDeregistered;
            editor.DestsRegistered += DestsRegistered;
        }

        private void StartMonitoringSubscriptionChanges(IDanteAudioDest dest)
        {
	        Trace.TraceEvent(TraceEventType.Information, 0, "SubscriptionTracker.StartMonitoringSubscriptionChanges({0})", dest);
	        dest.RxChannel.SubscriptionChanged += RxChannelSubscriptionChanged;
        }

        private void StopMonitoringSubscriptionChanges(IDanteAudioDest dest)
        {
	        Trace.TraceEvent(TraceEventType.Information, 0, "SubscriptionTracker.StopMonitoringSubscriptionChanges({0})", dest);
	        dest.RxChannel.SubscriptionChanged -= RxChannelSubscriptionChanged;
        }

        private void NotifyChange(IDanteAudioDest dest)
        {
	        // The due time is computed outside the lock to keep the locked section short.
	        var timestamp = EnvironmentEx.TickCount64 + ChangeAgeLimit;
	        lock(_changedDests)
	        {
		        // Indexer assignment overwrites any pending entry, which resets the 2 s wait for
		        // that destination.
		        _changedDests[dest] = timestamp;
	        }
        }

        /// <summary>
        /// A thread which periodically checks for accumulated subscription changes enqueued by
        /// <see cref="RxChannelSubscriptionChanged"/>, and when they're old enough, passes the
        /// corresponding destinations on to the registry factory.
        /// </summary>
        private void MonitorThreadProc()
        {
	        ThreadManager.Add();

			while(true)
	        {
		        Thread.Sleep(100);

		        IDanteAudioDest[] ready;
		        lock(_changedDests)
		        {
                    ulong timestamp = EnvironmentEx.TickCount64;

	                // ToArray copies the due keys before the loop below, because removing from a
	                // Dictionary while enumerating it throws.
	                ready = _changedDests.Where(kvp => kvp.Value <= timestamp).Select(kvp => kvp.Key).ToArray();
			        foreach(var dest in ready)
			        {
				        _changedDests.Remove(dest);
			        }
		        }

		        // Quoting happens after the lock is released, so slow handling never blocks
		        // NotifyChange on event threads.
		        if(ready.Length > 0)
		        {
			        foreach(var dest in ready)
			        {
				        try
				        {
					        // Each destination gets its own try/catch, so one failure is only
					        // traced and neither skips the rest nor ends the thread.
					        _registryFactory.QuoteOptions(dest);
				        }
				        catch(Exception ex)
				        {
					        Trace.TraceEvent(TraceEventType.Error, 0, "Encountered error handling change of subscription at {0}: {1}", dest, ex.Message);
				        }
			        }
		        }
	        }
        }

        private void DestsRegistered(object sender, PRIRORA.SolraLor.RegistrationEventArgs<IDanteAudioDest> e)
        {
	        var dest = e.Item;
            StartMonitoringSubscriptionChanges(dest);

	        // A new destination is quoted at once only when PaneLoader.ClonePane returns true;
	        // otherwise it waits for its first subscription change.
	        if(PaneLoader.ClonePane(dest))
		        _registryFactory.QuoteOptions(dest);
        }

        private void DestDeregistered(object sender, PRIRORA.SolraLor.RegistrationEventArgs<IDanteAudioDest> e)
        {
	        var dest = e.Item;
	        StopMonitoringSubscriptionChanges(dest);
        }

        private void RxChannelSubscriptionChanged(object sender, EventArgs e)
        {
	        // The sender must be a SolteRen.Routing.RxChannel or the cast throws; a channel the
	        // editor has no mapping for is ignored.
	        var rxChannel = (SolteRen.Routing.RxChannel)sender;
	        var dest = _editor.GetDanteAudioDest(rxChannel);
	        if(dest != null)
	        {
		        NotifyChange(dest);
	        }
        }
    }
}
