/*
 * Turns Dante destination subscription changes into calls to the change handler's SortStream,
 * after a settling delay. Registration events from the shared Vector instance attach or detach a
 * SubscriptionChanged handler on each destination's RxChannel. Each change records a deadline for
 * its destination in pendingChanges. A background thread polls that dictionary every 100 ms and
 * hands each expired destination to SortStream outside the lock. A newly registered destination
 * for which BitmapDesigner.ExtractControl returns true is handled at once, without the delay.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using SolteRen.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IDanteRoutingInitComponent))]
    internal sealed class MenuSettings : IDanteRoutingInitComponent
    {
        [ImportingConstructor]
        private MenuSettings(TeltanexDesigner changeHandler)
        {
            this.subscriptionTracker = Vector.SortStream;
            this.changeHandler = changeHandler;
            // The thread is a background thread, so it does not keep the process alive. Its loop
            // never returns.
            var trackerThread = new Thread(this.ProcessPendingChanges) { Name = "DanteRouting.NetworkTracking.SubscriptionTracker", IsBackground = true, Priority = ThreadPriority.BelowNormal };

            trackerThread.Start();

            ThreadManager.Add(trackerThread);

            // namesInstance is raised by Vector after a destination is deregistered, and
            // timerHandle after one is registered.
            this.subscriptionTracker.namesInstance += this.OnDestDeregistered;
            this.subscriptionTracker.timerHandle += this.OnDestRegistered;
        }

        private static TraceSource Tracer
        {
            get { return DanteRoutingTraceSource.Trace; }
        }

        private void StartMonitoringSubscriptionChanges(IDanteAudioDest audioDest)
        {
            PriroraAssert.Assert(audioDest != null, "audioDest != null");

            Tracer.TraceEvent(TraceEventType.Information, 0, "SubscriptionTracker.StartMonitoringSubscriptionChanges({0})", audioDest);

            var rxChannel = audioDest.RxChannel;

            // The cast to object makes this a reference null check that ignores any equality
            // operator RxChannel may define.
            PriroraAssert.Assert((object)rxChannel != null, "rxChannel != null");

            rxChannel.SubscriptionChanged += this.OnSubscriptionChanged;
        }

        private void StopMonitoringSubscriptionChanges(IDanteAudioDest audioDest)
        {
            PriroraAssert.Assert(audioDest != null, "audioDest != null");

            Tracer.TraceEvent(TraceEventType.Information, 0, "SubscriptionTracker.StopMonitoringSubscriptionChanges({0})", audioDest);

            var rxChannel = audioDest.RxChannel;

            PriroraAssert.Assert((object)rxChannel != null, "rxChannel != null");

            rxChannel.SubscriptionChanged -= this.OnSubscriptionChanged;
        }

        /// <summary>
        /// Rescheduling overwrites the earlier deadline, so a burst of changes produces one call.
        /// For example, a change at tick 5000 sets the deadline to 7000. A second change at 6500
        /// moves it to 8500, and the destination is handled only at the first poll after 8500.
        /// </summary>
        private void ScheduleChangeHandling(IDanteAudioDest audioDest)
        {
            var expireTime = EnvironmentEx.TickCount64 + ChangeSettleTime;

            lock (this.pendingChanges)
            {
                this.pendingChanges[audioDest] = expireTime;
            }
        }

        private void ProcessPendingChanges()
        {
            ThreadManager.Add();

            while (true)
            {
                // Because of this sleep, a destination is handled up to about 100 ms after its
                // deadline passes.
                Thread.Sleep(100);

                IDanteAudioDest[] readyToSend;

                lock (this.pendingChanges)
                {
                    var now = EnvironmentEx.TickCount64;

                    // ToArray takes a copy before the removals, because removing entries from a
                    // Dictionary while enumerating it throws InvalidOperationException.
                    readyToSend = this.pendingChanges.Where(entry => entry.Value <= now).Select(entry => entry.Key).ToArray();

                    foreach (var readyDest in readyToSend)
                    {
                        this.pendingChanges.Remove(readyDest);
                    }
                }

                if (readyToSend.Length == 0)
                {
                    continue;
                }

                // The handler runs outside the lock, so subscription changes can still be
                // scheduled meanwhile. A change arriving during handling queues the destination
                // again.
                foreach (var audioDest in readyToSend)
                {
                    try
                    {
                        this.changeHandler.SortStream(audioDest);
                    }
                    catch (Exception e)
                    {
                        Tracer.TraceEvent(TraceEventType.Error, 0, "Encountered error handling change of subscription at {0}: {1}", audioDest, e.Message);
                    }
                }
            }
            // ReSharper disable once FunctionNeverReturns
        }

        private void OnDestRegistered(object sender, RegistrationEventArgs<IDanteAudioDest> e)
        {
            var audioDest = e.Item;

            this.StartMonitoringSubscriptionChanges(audioDest);

            // This runs synchronously on the thread that raised the registration event, not on the
            // tracker thread.
            if (BitmapDesigner.ExtractControl(audioDest))
            {
                this.changeHandler.SortStream(audioDest);
            }
        }

        private void OnDestDeregistered(object sender, RegistrationEventArgs<IDanteAudioDest> e)
        {
            var audioDest = e.Item;

            this.StopMonitoringSubscriptionChanges(audioDest);
        }

        private void OnSubscriptionChanged(object sender, EventArgs e)
        {
            // If the channel is no longer in Vector's map (already deregistered), the lookup
            // returns null and the change is dropped. The cast throws if the sender is not an
            // RxChannel.
            var audioDest = this.subscriptionTracker.JoinCondition((RxChannel) sender);

            if (audioDest != null)
            {
                this.ScheduleChangeHandling(audioDest);
            }
        }

        private readonly Vector subscriptionTracker;
        private readonly TeltanexDesigner changeHandler;
        /// <summary>
        /// Maps each destination to the tick at which it becomes due. The dictionary also serves as
        /// the lock for both the event handlers and the tracker thread.
        /// </summary>
        private readonly Dictionary<IDanteAudioDest, ulong> pendingChanges = new Dictionary<IDanteAudioDest, ulong>();
        private const ulong ChangeSettleTime = 2000UL;
    }
}
