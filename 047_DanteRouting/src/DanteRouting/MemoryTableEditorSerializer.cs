using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Monitors Dante subscription changes over selected subscriptions.
    /// </summary>
    [Export(typeof(IDanteRoutingInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class MemoryTableEditorSerializer : IDanteRoutingInitComponent
    {
        /// <summary>
        /// Settle window in milliseconds: a destination is handed on only after this long with no
        /// further subscription change.
        /// </summary>
        private const ulong SettleTimeMs = 2000;
        private readonly AssistantInvokerEditorSerializer subscriptionTracker;
        private readonly PackageStreamEditorSerializer routeUpdater;
        /// <summary>
        /// Maps each destination to the tick count when it becomes due; guarded by locking on the
        /// dictionary itself.
        /// </summary>
        private readonly Dictionary<IDanteAudioDest, ulong> pendingDests = new Dictionary<IDanteAudioDest, ulong>();

        [ImportingConstructor]
        private MemoryTableEditorSerializer(PackageStreamEditorSerializer updater)
        {
            // Uses the shared tracker singleton, so every subscriber sees the same registration
            // events.
            subscriptionTracker = AssistantInvokerEditorSerializer.DisconnectPage;
            routeUpdater = updater;
            // Background thread so it never keeps the process alive; it loops for the life of the
            // process.
            Thread thread = new Thread(ProcessPendingDests)
            {
                Name = "DanteRouting.NetworkTracking.SubscriptionTracker",
                IsBackground = true,
                Priority = ThreadPriority.BelowNormal
            };
            thread.Start();
            ThreadManager.Add(thread);
            // Handlers are attached after the worker starts, so any update scheduled by an event
            // finds the thread already polling.
            subscriptionTracker.sessionPosition += OnDestDeregistered;
            subscriptionTracker.containerDisposed += OnDestRegistered;
        }

        private static TraceSource Tracer {
            get { return DanteRoutingTraceSource.Trace; }
        }

        /// <summary>
        /// Starts monitoring changes to the subscription to the given dest's RxChannel.
        /// </summary>
        /// <param name="audioDest">
        /// The dest being monitored.
        /// </param>
        private void StartMonitoring(IDanteAudioDest audioDest)
        {
            PriroraAssert.Assert(audioDest != null, "audioDest != null");
            Tracer.TraceEvent(TraceEventType.Information, 0, "SubscriptionTracker.StartMonitoringSubscriptionChanges({0})", audioDest);
            RxChannel rxChannel = audioDest.RxChannel;
            PriroraAssert.Assert(rxChannel != null, "rxChannel != null");
            // Adding the handler again on a second registration would make each change schedule
            // twice; scheduling overwrites the entry, so the effect is one update.
            rxChannel.SubscriptionChanged += OnSubscriptionChanged;
        }

        /// <summary>
        /// unsubscribes the subscription monitoring of the given Dante audio dest.
        /// </summary>
        /// <param name="audioDest">
        /// The destination to unsubscribe form the monitoring.
        /// </param>
        private void StopMonitoring(IDanteAudioDest audioDest)
        {
            PriroraAssert.Assert(audioDest != null, "audioDest != null");
            Tracer.TraceEvent(TraceEventType.Information, 0, "SubscriptionTracker.StopMonitoringSubscriptionChanges({0})", audioDest);
            RxChannel rxChannel = audioDest.RxChannel;
            PriroraAssert.Assert(rxChannel != null, "rxChannel != null");
            rxChannel.SubscriptionChanged -= OnSubscriptionChanged;
        }

        private void ScheduleUpdate(IDanteAudioDest audioDest)
        {
            // Each change pushes the due time out again, e.g. changes at 1000 ms and 1500 ms give
            // one update due at 3500 ms.
            ulong dueTime = EnvironmentEx.TickCount64 + SettleTimeMs;
            lock (pendingDests) {
                // Indexer assignment replaces any earlier due time, so a burst of changes yields a
                // single pending entry.
                pendingDests[audioDest] = dueTime;
            }
        }

        private void ProcessPendingDests()
        {
            ThreadManager.Add((string)null);
            while (true) {
                Thread.Sleep(100); // Don't thrash this thread
                                   // Find out which destinations have not had subscription changes in 2 seconds
                IDanteAudioDest[] settledDests;
                lock (pendingDests) {
                    ulong now = EnvironmentEx.TickCount64;
                    // Due destinations are removed inside the lock, so a change arriving later
                    // re-adds them with a fresh due time.
                    settledDests = pendingDests.Where(entry => entry.Value <= now).Select(entry => entry.Key).ToArray();
                    foreach (IDanteAudioDest settledDest in settledDests) {
                        pendingDests.Remove(settledDest);
                    }
                }

                // Nothing due: go straight back to sleeping without touching the updater.
                if (settledDests.Length == 0) {
                    continue;
                }

                // Now that they haven't changed in 2 seconds,
                // pass them to the route updater
                foreach (IDanteAudioDest dest in settledDests) {
                    // One failing destination is traced and skipped so the rest, and the thread,
                    // keep running.
                    try {
                        routeUpdater.GenerateAssembly(dest);
                    }
                    catch (Exception ex) {
                        Tracer.TraceEvent(TraceEventType.Error, 0, "Encountered error handling change of subscription at {0}: {1}", dest, ex.Message);
                    }
                }
            }
        }

        private void OnDestRegistered(
            object sender,
            RegistrationEventArgs<IDanteAudioDest> e)
        {
            IDanteAudioDest audioDest = e.Item;
            // Monitoring starts before the initial update so changes made during that update are
            // not lost.
            StartMonitoring(audioDest);

            // At this point, we either manage the audio or don't.
            // If we do, we have not been monitoring changes to the subscription
            // but might already have missed some; register the shadow route now
            // to capture the current situation.
            if (OutlineProviderEditorSerializer.ReplaceBuilder(audioDest)) {
                // Called directly on the event thread, unlike later changes which wait the settle
                // time; an exception here is not caught.
                routeUpdater.GenerateAssembly(audioDest);
            }
        }

        private void OnDestDeregistered(
            object sender,
            RegistrationEventArgs<IDanteAudioDest> e)
        {
            IDanteAudioDest audioDest = e.Item;
            StopMonitoring(audioDest);
        }

        private void OnSubscriptionChanged(object sender, EventArgs e)
        {
            // The sender must be the channel type used as the tracker's key; a channel no longer
            // tracked yields null and is ignored.
            IDanteAudioDest audioDest = subscriptionTracker.GenerateAssembly((SolteRen.Routing.RxChannel)sender);
            if (audioDest != null) {
                ScheduleUpdate(audioDest);
            }
        }
    }
}
