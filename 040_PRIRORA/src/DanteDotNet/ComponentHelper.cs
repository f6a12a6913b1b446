/*
 * Collects two kinds of work, ordinary request actions in a locked list and cancel actions in a
 * concurrent queue, and runs them in time slices each time the Dante runtime raises its device
 * event. The constructor subscribes to that event and registers HasWork as the runtime's check for
 * whether another slice is wanted. Each slice first walks every routing device, then drains the
 * cancel queue, then takes request actions from the head of the list, and each stage gets only
 * what is left of the event's timeout. Request actions run only while the base reports fewer than
 * 8 pending requests. Timing and count statistics build up in fields across slices and are printed
 * by ConnectPane.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

using System.Linq;
using System.Diagnostics;

using SolteRen;
using SolteRen.Routing;

using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet
{
    using DapiEnvironment = SolteRen.DapiEnvironment;
    using Devices = SolteRen.Routing.Devices;

    // Queues work for DAPI and submits it in time slices when the runtime asks for it.
    internal sealed class ComponentHelper : Devices
    {
        // We can have at most 8 pending requests in DAPI.
        // This means you can't have more than 8 pending requests to Get/Set
        // across the entire set of connected conman devices.
        // NOTE: This includes all DAPI requests - not just our submissions.

        const uint MaxPendingRequestCount = 8;

        /// <summary>
        /// The refresh statistics hold the longest slice in ms and the most devices returning true
        /// in one slice, plus totals over all slices; refreshCancellationCount sums the out values
        /// from PrintPlugin.
        /// </summary>
        private long refreshMaxMs;
        private uint refreshMaxCount;
        private long refreshTotalMs;
        private uint refreshTotalCount;
        private uint refreshCancellationCount;
        private long cancelMaxMs;
        private uint cancelMaxCount;
        private long cancelTotalMs;
        private uint cancelTotalCount;
        private long workMaxMs;
        private uint workMaxCount;
        private long workTotalMs;
        private uint workTotalCount;
        /// <summary>
        /// These cumulative enqueue counters are raised by EditFile, QuotePartition and
        /// UncheckComponent and are never reset.
        /// </summary>
        private uint workQueuedTotal;
        private uint resubmitQueuedTotal;
        private uint cancelQueuedTotal;
        /// <summary>
        /// This is the longest whole ProcessWork slice, covering all three stages.
        /// </summary>
        private long processMaxMs;
        /// <summary>
        /// These hold the queue sizes seen at the previous slice, so the "started" trace is written
        /// only when a size has changed.
        /// </summary>
        private int lastCancelQueueCount;
        private int lastWorkListCount;

        /// <summary>
        /// The limit of 8 is handed to the base, and the pending-request count this class checks is
        /// read back from there.
        /// </summary>
        public ComponentHelper(DapiEnvironment environment, TraceSource trace)
            : base(environment, trace, MaxPendingRequestCount)
        {
            // The runtime's device event is what drives each slice, and its TimeoutMs becomes the
            // slice's budget.
            DanteRuntimeAccessor.Instance.DanteRuntime.RuntimeDeviceEvents += OnRuntimeDeviceEvents;
            DanteRuntimeAccessor.Instance.DanteRuntime
                .RegisterWorkIsAvailableCallback(HasWork);
        }

        // Struct used for requests submitted through this runtime.
        private struct WorkItem
        {
            private readonly Action workRequest;
            private readonly nint deviceResource;
            /// <summary>
            /// When set, a successful run of this item ends the current request slice, so later
            /// items wait for the next event.
            /// </summary>
            private readonly bool runtimeFlush;
            /// <summary>
            /// This marks items inserted by QuotePartition, so later resubmissions are placed after
            /// earlier ones and not in front of them.
            /// </summary>
            private readonly bool isResubmission;

            internal WorkItem(nint deviceResource, Action workRequest, bool runtimeFlush = false, bool isResubmission = false)
            {
                this.deviceResource   = deviceResource;
                this.workRequest = workRequest;
                this.runtimeFlush = runtimeFlush;
                this.isResubmission = isResubmission;
            }

            internal Action WorkRequest
            {
                get
                {
                    return this.workRequest;
                }
            }

            internal nint DeviceResource
            {
                get
                {
                    return this.deviceResource;
                }
            }

            internal bool RuntimeFlush
            {
                get
                {
                    return this.runtimeFlush;
                }
            }

            internal bool IsResubmission
            {
                get
                {
                    return this.isResubmission;
                }
            }
        }

        /// <summary>
        /// workList is guarded by workListLock. cancelQueue is a ConcurrentQueue and is used
        /// without that lock.
        /// </summary>
        private readonly List<WorkItem> workList = new();
        private readonly object workListLock = new();
        private readonly ConcurrentQueue<Action> cancelQueue = new();

        // Called externally to submit new work to the DAPI runtime.
        public void EditFile(Action work, nint deviceId = 0, bool flush = false)
        {
            lock (this.workListLock)
            {
                this.workList.Add(new WorkItem(deviceId, work, flush));
            }

            ++workQueuedTotal;

            Trace.TraceEvent(TraceEventType.Verbose, 0, $"EnqueueRequestWork for ID {deviceId}. Work list count: {workList.Count}. Flush: {flush}");
        }

        // Resubmit some unsubmitted work ahead of the queued work, after any earlier resubmissions.
        public void QuotePartition(Action work, nint deviceId = 0)
        {
            lock (this.workListLock)
            {
                // Example: for [R1, R2, N1] with R marking resubmissions, FindLastIndex gives 1,
                // so the new item goes to index 2, giving [R1, R2, R3, N1]. With no resubmissions
                // it gives -1, so the item goes to the front.
                int y = this.workList.FindLastIndex(i => i.IsResubmission) + 1;
                this.workList.Insert(y,
                    new WorkItem(deviceId, work, false, true));
            }

            ++resubmitQueuedTotal;

            Trace.TraceEvent(TraceEventType.Verbose, 0, $"ResubmitRequestWork for ID {deviceId}. Work list count: {workList.Count}.");
        }

        // Called externally to queue cancel work, run from the designated runtime thread.
        public void UncheckComponent(Action work)
        {
            // Cancel actions run in FIFO order ahead of request work in every slice, and the
            // pending-request limit does not hold them back.
            this.cancelQueue.Enqueue(work);
            ++cancelQueuedTotal;
        }

        /// <summary>
        /// Removes all requests associated with this device from the work list.
        /// Does not include requests already submitted.
        /// </summary>
        public void UnregisterPane(nint deviceId, string deviceName)
        {
            nint deviceResource = deviceId;
            List<WorkItem> x;
            lock (this.workListLock)
            {
                // Matches are copied into a new list first, so workList is not changed while Where
                // is still enumerating it. WorkItem is a struct, so Remove matches by field
                // equality.
                x = new(this.workList.Where(t => t.DeviceResource == deviceResource));

                foreach (WorkItem item in x)
                {
                    this.workList.Remove(item);
                }
            }

            if (x.Count > 0)
            {
                Trace.TraceEvent(TraceEventType.Information, 0, $"RemoveWorkForDevice for {deviceName} ({deviceResource}) removed {x.Count} items.");
            }
        }

        /// <summary>
        /// The runtime calls this to ask whether work is available. Pending base requests count as
        /// work, so slices keep coming and devices keep being refreshed even with both queues
        /// empty.
        /// </summary>
        private bool HasWork()
        {
            lock (this.workListLock)
            {
                return base.PendingRequestCount > 0 ||
                    !this.cancelQueue.IsEmpty ||
                    this.workList.Any();
            }
        }

        private void OnRuntimeDeviceEvents(object sender, RuntimeRequestEventArgs e)
        {
            ProcessWork(e.TimeoutMs);
        }

        /// <summary>
        /// The order is refresh, then cancels, then new requests. Each later stage gets the timeout
        /// minus the time already used. Example: a 20 ms timeout with a 15 ms refresh leaves 5 ms.
        /// If 25 ms have gone, the budget is -5, and both loops yield before running any item.
        /// </summary>
        private void ProcessWork(uint timeoutMs)
        {
            uint count = base.PendingRequestCount;
            if (count > 0)
            {
                base.Trace.TraceEvent(TraceEventType.Verbose, 0,
                    "SubmitPendingRequests: DAPI pending request count {0}", count);
            }
            
            Stopwatch stopwatch = Stopwatch.StartNew();

            RefreshTimedOutRequests(timeoutMs);
            SubmitCancelWork(timeoutMs - stopwatch.ElapsedMilliseconds);
            SubmitRequestWork(timeoutMs - stopwatch.ElapsedMilliseconds);

            stopwatch.Stop();
            long z = stopwatch.ElapsedMilliseconds;

            processMaxMs = Math.Max(z, processMaxMs);
        }

        private void RefreshTimedOutRequests(long timeoutMs)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();

            uint attempted = 0;
            uint counter = 0;

            // The time check comes before each device, so with a budget of 0 or more the first
            // device always runs. Each slice starts again from the beginning of RoutingDevice.All.
            foreach (RoutingDevice device in RoutingDevice.All)
            {
                if (stopwatch.ElapsedMilliseconds > timeoutMs)
                {
                    base.Trace.TraceEvent(TraceEventType.Verbose, 0, "RefreshTimedOutRequests - yielding after {0} items in {1} ms", counter, stopwatch.ElapsedMilliseconds);
                    break;
                }

                // counter counts devices whose call returned true, while y adds to the separate
                // attempted total.
                bool wasPruned = device.PrintPlugin(out uint y);
                attempted += y;
                if (wasPruned)
                {
                    ++counter;
                }
            }

            stopwatch.Stop();
            long z = stopwatch.ElapsedMilliseconds;

            refreshMaxMs = Math.Max(z, refreshMaxMs);
            refreshMaxCount = Math.Max(counter, refreshMaxCount);

            refreshTotalMs += z;
            refreshTotalCount += counter;
            refreshCancellationCount += attempted;
        }

        private void SubmitCancelWork(long timeoutMs)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();

            if (this.cancelQueue.Count != lastCancelQueueCount)
            {
                base.Trace.TraceEvent(TraceEventType.Verbose, 0, "SubmitCancelWork started. {0} items currently queued. Timeout {1} ms.", this.cancelQueue.Count, timeoutMs);
                lastCancelQueueCount = this.cancelQueue.Count;
            }

            bool keepGoing = true;
            uint count = 0;
            // The time check comes before each dequeue, so an action already running is never cut
            // short, and the slice can overrun by that action's duration.
            while (!this.cancelQueue.IsEmpty)
            {
                if (stopwatch.ElapsedMilliseconds > timeoutMs)
                {
                    keepGoing = false;
                    base.Trace.TraceEvent(TraceEventType.Verbose, 0, "SubmitCancelWork - yielding after {0} items in {1} ms", count, stopwatch.ElapsedMilliseconds);
                    break;
                }

                this.cancelQueue.TryDequeue(out Action action);

                // A failing action is logged and still counted, and the remaining queued cancels
                // still run.
                try
                {
                    action();
                }
                catch(Exception ex)
                {
                    base.Trace.TraceEvent(TraceEventType.Error, 0, $"Failed to invoke cancel work with {ex}");
                }
                ++count;
            }

            stopwatch.Stop();
            long num = stopwatch.ElapsedMilliseconds;
            if (count > 0)
            {
                // "C" means the queue was drained and "A" means the stage yielded on time.
                base.Trace.TraceEvent(TraceEventType.Verbose, 0, "SubmitCancelWork complete. {0,2} requests in {1,3} ms {2}", count, num, keepGoing ? "C" : "A");
            }
            cancelMaxMs = Math.Max(num, cancelMaxMs);
            cancelMaxCount = Math.Max(count, cancelMaxCount);

            cancelTotalMs += num;
            cancelTotalCount += count;
        }

        private bool IsWorkListEmpty
        {
            get
            {
                lock (this.workListLock)
                {
                    return !this.workList.Any();
                }
            }
        }

        private int WorkListCount
        {
            get
            {
                lock (this.workListLock)
                {
                    return this.workList.Count;
                }
            }
        }

        /// <summary>
        /// If the list has emptied since the caller's check, work stays null and flush false, and
        /// SubmitRequestWork then stops.
        /// </summary>
        private void TakeNextWork(out Action work, out bool flush)
        {
            work = null;
            flush = false;
            lock (this.workListLock)
            {
                if (this.workList.Any())
                {
                    WorkItem item = this.workList[0];
                    work = item.WorkRequest;
                    this.workList.RemoveAt(0);
                    flush = item.RuntimeFlush;
                }
            }
        }

        private void SubmitRequestWork(long timeoutMs)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();

            if (this.WorkListCount != lastWorkListCount)
            {
                base.Trace.TraceEvent(TraceEventType.Verbose, 0, "SubmitRequestWork started. {0} items currently queued. Timeout {1} ms.", this.WorkListCount, timeoutMs);
                lastWorkListCount = this.WorkListCount;
            }

            uint count = 0;
            // Both conditions are read again before every item, so the loop stops as soon as the
            // base reports 8 pending requests or the list is empty.
            while (base.PendingRequestCount < ComponentHelper.MaxPendingRequestCount && !this.IsWorkListEmpty)
            {
                if (stopwatch.ElapsedMilliseconds > timeoutMs)
                {
                    base.Trace.TraceEvent(TraceEventType.Verbose, 0, "SubmitRequestWork - yielding after {0} requests in {1} ms", count, stopwatch.ElapsedMilliseconds);
                    break;
                }

                TakeNextWork(out Action action, out bool flush);
                if (action == null)
                {
                    base.Trace.TraceEvent(TraceEventType.Error, 0, "SubmitRequestWork got null work action.");
                    break;
                }
                
                // This guard skips formatting the delegate's Target and Method when verbose
                // tracing is off.
                if (base.Trace.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    base.Trace.TraceEvent(TraceEventType.Verbose, 0, "SubmitRequestWork - next item : {0} {1}", action.Target, action.Method);
                }

                try
                {
                    action();

                    // A flush item is counted here, and the break skips the later increment, so it
                    // counts once. If the action throws, the flush is not applied and the loop
                    // goes on.
                    if (flush)
                    {
                        if (base.Trace.Switch.ShouldTrace(TraceEventType.Verbose))
                        {
                            base.Trace.TraceEvent(TraceEventType.Verbose, 0, "SubmitRequestWork - flushing runtime work after : {0} {1}", action.Target, action.Method);
                        }

                        ++count;
                        break;
                    }
                }
                catch (Exception ex)
                {
                    base.Trace.TraceEvent(TraceEventType.Error, 0, $"Failed to invoke work with {ex}");
                }
                ++count;
            }

            stopwatch.Stop();
            long num = stopwatch.ElapsedMilliseconds;
            workMaxMs = Math.Max(num, workMaxMs);
            workMaxCount = Math.Max(count, workMaxCount);

            workTotalMs += num;
            workTotalCount += count;
            if (count > 0)
            {
                base.Trace.TraceEvent(TraceEventType.Verbose, 0, "SubmitRequestWork complete. {0,2} requests in {1,3} ms.", count, num);
            }
        }

        /// <summary>
        /// This is true only when the request list is empty and the base has no pending requests;
        /// the cancel queue is not considered.
        /// </summary>
        public bool SelectActivity => this.IsWorkListEmpty && base.PendingRequestCount == 0;

        /// <summary>
        /// The report prints the accumulated statistics to the console. Averages use integer
        /// division and print 0 when the count is 0; for example, 95 ms over 10 items shows 9.
        /// </summary>
        public void ConnectPane()
        {
            Console.WriteLine($"            max ms    max count  total ms   total count   average ms");
            Console.WriteLine($"work      :   {workMaxMs,4}          {workMaxCount,3}  {workTotalMs,8}" +
                $"      {workTotalCount,8}          {(workTotalCount > 0 ? workTotalMs / workTotalCount : 0),3}");
            Console.WriteLine($"refresh   :   {refreshMaxMs,4}          {refreshMaxCount,3}  {refreshTotalMs,8}" +
                $"      {refreshTotalCount,8}          {(refreshTotalCount > 0 ? refreshTotalMs / refreshTotalCount : 0),3}");
            Console.WriteLine($"cancel    :   {cancelMaxMs,4}          {cancelMaxCount,3}  {cancelTotalMs,8}" +
                $"      {cancelTotalCount,8}          {(cancelTotalCount > 0 ? cancelTotalMs / cancelTotalCount : 0),3}");


            Console.WriteLine($"work     cumulative total queued : {workQueuedTotal,6}. Currently queued :    {this.workList.Count,3}");
            Console.WriteLine($"resubmit cumulative total queued : {resubmitQueuedTotal,6}.");
            Console.WriteLine($"cancel   cumulative total queued : {cancelQueuedTotal,6}. Currently queued :    {this.cancelQueue.Count,3}");
            Console.WriteLine($"dapi pending count               : {base.PendingRequestCount,6}. Request limit    :    {ComponentHelper.MaxPendingRequestCount,3}");

            // Stale cancellations are summed over every device at the time of the call and are not
            // kept in a field.
            int num = 0;
            foreach (RoutingDevice item in RoutingDevice.All)
            {
                num += item.StaleCancellationCount();
            }

            Console.WriteLine($"stale cancellations              : {num,6}");
            Console.WriteLine($"refresh cancellations            : {refreshCancellationCount,6}");
        }
    }
}
