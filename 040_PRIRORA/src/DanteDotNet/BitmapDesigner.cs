/*
 * Queues deferred work for the Dante runtime and runs it in time-boxed slices each time the
 * runtime raises its device event. Each tick shares one time budget across three phases in a fixed
 * order: refreshing the routing devices, draining queued cancel actions, then running generator
 * work items while the base class reports fewer than PendingRequestLimit pending requests.
 * Generator work sits in a single locked list in which resubmissions form a prefix ahead of
 * ordinary items, and items can be dropped per device handle. Timing and count statistics from
 * each phase build up in fields that PublishDialog prints to the console.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SolteRen;
using SolteRen.Routing;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet
{
	internal sealed class BitmapDesigner : Devices
    {
        /// <summary>
        /// Cap on pending requests that the base class may report before SubmitRequestWork stops
        /// taking items; the same value is also passed to the base constructor.
        /// </summary>
        private const uint PendingRequestLimit = 8;

        /// <summary>
        /// Per-phase statistics: the Max fields hold the largest single-tick time and item count,
        /// and the Total and Count fields build up across ticks and are divided in PublishDialog to
        /// give an average.
        /// </summary>
        private long m_generatorWorkTimeMaxMs;
        private uint m_generatorWorkMaxCount;
        private long m_generatorWorkTimeTotalMs;
        private uint m_generatorWorkCount;

        private long m_refreshTimeMaxMs;
        private uint m_refreshMaxCount;
        private long m_refreshTimeTotalMs;
        private uint m_refreshCount;

        private long m_cancelTimeMaxMs;
        private uint m_cancelMaxCount;
        private long m_cancelTimeTotalMs;
        private uint m_cancelCount;

        /// <summary>
        /// Longest full tick seen, covering all three phases together.
        /// </summary>
        private long m_tickTimeMaxMs;

        /// <summary>
        /// Running count of items queued through ConnectForm; it is never lowered when items run or
        /// are removed.
        /// </summary>
        private uint m_generatorWorkTotalQueued;
        /// <summary>
        /// Pending generator work in run order. Resubmissions always come before every ordinary
        /// item, because ConnectForm appends, BatchBuild inserts right after the last resubmission,
        /// and removals keep the relative order.
        /// </summary>
        private readonly List<BitmapProvider> m_generatorWorkList = new List<BitmapProvider>();
        private readonly object m_generatorWorkListLock = new object();

        private uint m_generatorResubmitTotalQueued;

        /// <summary>
        /// Cancel actions use a concurrent queue instead of the locked list, so EditClient enqueues
        /// without taking m_generatorWorkListLock. These actions are not limited by
        /// PendingRequestLimit and are not touched by FreeVector.
        /// </summary>
        private readonly ConcurrentQueue<Action> m_cancelWorkList = new ConcurrentQueue<Action>();
        private uint m_cancelWorkTotalQueued;

        /// <summary>
        /// Queue sizes last written to the trace, so the "started" messages appear only when a size
        /// has changed since the previous log, not on every tick.
        /// </summary>
        private int m_lastCancelCount;
        private int m_lastWorkCount;

        /// <summary>
        /// Sum of the per-device counts returned by ChangeSolution, printed as refresh
        /// cancellations.
        /// </summary>
        private uint m_activeWorkCancellations;
        public BitmapDesigner(DapiEnvironment dapiEnvironment, TraceSource traceSource)
            : base(dapiEnvironment, traceSource, PendingRequestLimit)
        {
            // The runtime's device event drives every tick, and the registered callback lets the
            // runtime ask whether any queued or pending work remains.
            DanteRuntimeAccessor.Instance.DanteRuntime.RuntimeDeviceEvents += HandleTimerListTick;
            DanteRuntimeAccessor.Instance.DanteRuntime.RegisterWorkIsAvailableCallback(WorkIsAvailable);
        }
        /// <summary>
        /// Appends an ordinary item at the end, so it runs after all resubmissions and earlier
        /// ordinary items; flushRequired makes SubmitRequestWork end its tick right after this item
        /// runs.
        /// </summary>
        public void ConnectForm(Action workAction, IntPtr deviceResource = default(IntPtr), bool flushRequired = false)
        {
            lock (m_generatorWorkListLock)
            {
                m_generatorWorkList.Add(new BitmapProvider(deviceResource, workAction, flushRequired, false));
            }

            m_generatorWorkTotalQueued++;

            Trace.TraceEvent(TraceEventType.Verbose, 0,
                $"EnqueueRequestWork for ID {deviceResource}. Work list count: { m_generatorWorkList.Count }. Flush: {flushRequired}");
        }
        public void BatchBuild(Action workAction, IntPtr deviceResource = default(IntPtr))
        {
            lock (m_generatorWorkListLock)
            {
                // FindLastIndex returns -1 when no resubmission is queued, so the item goes to the
                // front. With [R1, R2, N1] the index is 1 + 1 = 2, giving [R1, R2, R3, N1], so
                // resubmissions run first and in their own arrival order.
                int index = m_generatorWorkList.FindLastIndex(wi => wi.IsResubmission) + 1;
                m_generatorWorkList.Insert(index, new BitmapProvider(deviceResource, workAction, false, true /* IsResubmission */ ));
            }

            m_generatorResubmitTotalQueued++;

            Trace.TraceEvent(TraceEventType.Verbose, 0,
                $"ResubmitRequestWork for ID {deviceResource}. Work list count: { m_generatorWorkList.Count }.");
        }
        /// <summary>
        /// Queues a cancel action for the next tick's cancel phase, which runs before that tick's
        /// generator work.
        /// </summary>
        public void EditClient(Action cancelAction)
        {
            m_cancelWorkList.Enqueue(cancelAction);
            m_cancelWorkTotalQueued++;
        }
        /// <summary>
        /// Drops every queued generator item whose DeviceResource equals the given handle and keeps
        /// queued cancel actions; deviceType is used only in the trace text.
        /// </summary>
        public void FreeVector(IntPtr deviceResource, string deviceType)
        {
            List<BitmapProvider> removed;
            lock (m_generatorWorkListLock)
            {
                // Matches are copied first because the list cannot change while Where enumerates
                // it. Each Remove then takes out one entry equal by value to a match, so duplicate
                // entries are each removed once.
                removed = new List<BitmapProvider>(m_generatorWorkList.Where(wi => wi.DeviceResource == deviceResource));
                foreach (var r in removed)
                {
                    m_generatorWorkList.Remove(r);
                }
            }

            if (removed.Count > 0)
            {
                Trace.TraceEvent(TraceEventType.Information, 0,
                    $"RemoveWorkForDevice for {deviceType} ({deviceResource}) removed {removed.Count} items.");
            }
        }
        /// <summary>
        /// Returns true while the base class has pending requests, a cancel action is queued, or
        /// generator work is queued; the lock guards only the generator list.
        /// </summary>
        private bool WorkIsAvailable()
        {
            lock (m_generatorWorkListLock)
            {
                return PendingRequestCount > 0 || !m_cancelWorkList.IsEmpty || m_generatorWorkList.Any();
            }
        }
        /// <summary>
        /// Passes the runtime's per-event time budget on to Tick.
        /// </summary>
        private void HandleTimerListTick(object sender, RuntimeRequestEventArgs eventArgs)
        {
            Tick(eventArgs.TimeoutMs);
        }
        private void Tick(uint timeoutMs)
        {
            var pendingRequestCount = PendingRequestCount;
            if (pendingRequestCount > 0)
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0,
                    "SubmitPendingRequests: DAPI pending request count {0}", pendingRequestCount);
            }

            var stopwatch = Stopwatch.StartNew();

            // One stopwatch spans the tick, and each later phase gets what is left of timeoutMs.
            // With 20 ms and a 5 ms refresh, cancel work gets 15; if the two phases took 17 ms,
            // request work gets 3. The uint is widened to long, so the remainder can go negative,
            // and a phase with queued items then yields before running any.
            RefreshTimedOutRequests(timeoutMs);
            SubmitCancelWork(timeoutMs - stopwatch.ElapsedMilliseconds);
            SubmitRequestWork(timeoutMs - stopwatch.ElapsedMilliseconds);
            stopwatch.Stop();
            var timeTakenMs = stopwatch.ElapsedMilliseconds;

            m_tickTimeMaxMs = System.Math.Max(timeTakenMs, m_tickTimeMaxMs);
        }
        /// <summary>
        /// Calls ChangeSolution on each routing device in turn until the budget runs out; devices
        /// after the cut are not visited in this tick. refreshed counts the devices that returned
        /// true, while refreshCount adds up the counts they report.
        /// </summary>
        private void RefreshTimedOutRequests(long timeoutMs)
        {
            var stopWatch = Stopwatch.StartNew();
            uint refreshCount = 0;
            uint refreshed = 0;
            foreach (var device in RoutingDevice.All)
            {
                // The check comes before each device, so a device that starts within budget runs
                // to the end even if it overruns.
                if (stopWatch.ElapsedMilliseconds > timeoutMs)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0,
                        "RefreshTimedOutRequests - yielding after {0} items in {1} ms",
                        refreshed, stopWatch.ElapsedMilliseconds);
                    break;
                }

                uint deviceRefreshCount;
                var deviceRefreshed = device.ChangeSolution(out deviceRefreshCount);

                refreshCount += deviceRefreshCount;
                if (deviceRefreshed)
                {
                    refreshed++;
                }
            }

            stopWatch.Stop();
            var timeTakenMs = stopWatch.ElapsedMilliseconds;

            m_refreshTimeMaxMs = System.Math.Max(timeTakenMs, m_refreshTimeMaxMs);
            m_refreshMaxCount = System.Math.Max(refreshed, m_refreshMaxCount);

            m_refreshTimeTotalMs += timeTakenMs;
            // m_refreshCount counts devices, not single requests, so the printed refresh average
            // is milliseconds per refreshed device.
            m_refreshCount += refreshed;
            m_activeWorkCancellations += refreshCount;
        }
        /// <summary>
        /// Runs queued cancel actions in arrival order until the queue is empty or the budget is
        /// exceeded, with no pending-request cap. An action that throws is logged and still
        /// counted, and later actions still run.
        /// </summary>
        private void SubmitCancelWork(long timeoutMs)
        {
            var stopWatch = Stopwatch.StartNew();

            if (m_cancelWorkList.Count != m_lastCancelCount)
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0,
                    "SubmitCancelWork started. {0} items currently queued. Timeout {1} ms.",
                    m_cancelWorkList.Count, timeoutMs);

                m_lastCancelCount = m_cancelWorkList.Count;
            }

            bool completed = true;
            uint itemCount = 0;

            while (!m_cancelWorkList.IsEmpty)
            {
                if (stopWatch.ElapsedMilliseconds > timeoutMs)
                {
                    completed = false;
                    Trace.TraceEvent(TraceEventType.Verbose, 0,
                                     "SubmitCancelWork - yielding after {0} items in {1} ms",
                                     itemCount, stopWatch.ElapsedMilliseconds);
                    break;
                }

                Action act;

                m_cancelWorkList.TryDequeue(out act);
                try
                {
                    act();
                }
                catch (Exception exc)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0,
                        $"Failed to invoke cancel work with {exc}");
                }

                itemCount++;
            }

            stopWatch.Stop();
            var timeTakenMs = stopWatch.ElapsedMilliseconds;

            if (itemCount > 0)
            {
                // In the message, C marks a drained queue and A marks a phase that yielded with
                // actions left.
                Trace.TraceEvent(TraceEventType.Verbose, 0,
                    "SubmitCancelWork complete. {0,2} requests in {1,3} ms {2}", itemCount, timeTakenMs, completed ? "C" : "A");
            }

            m_cancelTimeMaxMs = System.Math.Max(timeTakenMs, m_cancelTimeMaxMs);
            m_cancelMaxCount = System.Math.Max(itemCount, m_cancelMaxCount);

            m_cancelTimeTotalMs += timeTakenMs;
            m_cancelCount += itemCount;
        }
        /// <summary>
        /// Takes generator items from the front and runs them while the base class reports fewer
        /// than PendingRequestLimit pending requests. The count is read again before each item. A
        /// flush item that succeeds ends the phase and leaves later items for the next tick; a
        /// flush item that throws does not end it.
        /// </summary>
        private void SubmitRequestWork(long timeoutMs)
        {
            var stopWatch = Stopwatch.StartNew();

            if (m_generatorWorkListCount != m_lastWorkCount)
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0,
                                 "SubmitRequestWork started. {0} items currently queued. Timeout {1} ms.",
                                 m_generatorWorkListCount, timeoutMs);
                m_lastWorkCount = m_generatorWorkListCount;
            }

            uint itemCount = 0;

            while (PendingRequestCount < PendingRequestLimit && !m_generatorWorkListEmpty)
            {
                if (stopWatch.ElapsedMilliseconds > timeoutMs)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0,
                        "SubmitRequestWork - yielding after {0} requests in {1} ms",
                        itemCount, stopWatch.ElapsedMilliseconds);
                    break;
                }

                Action workItem;
                bool flushRuntimeWork;

                NextGeneratorWork(out workItem, out flushRuntimeWork);

                // A null action ends the phase. This happens when the list emptied between the
                // loop check and the dequeue, or when a null action was queued.
                if (workItem == null)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0,
                                     "SubmitRequestWork got null work action.");
                    break;
                }
                // Checked first so that Target and Method are formatted only when verbose tracing
                // is on.
                if (Trace.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0,
                                     "SubmitRequestWork - next item : {0} {1}",
                                     workItem.Target, workItem.Method);
                }

                try
                {
                    workItem();
                    if (flushRuntimeWork)
                    {
                        if (Trace.Switch.ShouldTrace(TraceEventType.Verbose))
                        {
                            Trace.TraceEvent(TraceEventType.Verbose, 0,
                                             "SubmitRequestWork - flushing runtime work after : {0} {1}",
                                             workItem.Target, workItem.Method);
                        }
                        // A flush item is counted in this tick's statistics before it leaves.
                        itemCount++;
                        // Stops after the flush item so that nothing else from the list runs in
                        // this tick.
                        break;
                    }
                }
                catch (Exception exc)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0,
                        $"Failed to invoke work with {exc}");
                }

                // Reached after a normal run or a caught exception, so failed items count toward
                // the statistics too.
                itemCount++;
            }

            stopWatch.Stop();
            var timeTakenMs = stopWatch.ElapsedMilliseconds;

            m_generatorWorkTimeMaxMs = System.Math.Max(timeTakenMs, m_generatorWorkTimeMaxMs);
            m_generatorWorkMaxCount = System.Math.Max(itemCount, m_generatorWorkMaxCount);

            m_generatorWorkTimeTotalMs += timeTakenMs;
            m_generatorWorkCount += itemCount;

            if (itemCount > 0)
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0,
                    "SubmitRequestWork complete. {0,2} requests in {1,3} ms.", itemCount, timeTakenMs);
            }
        }
        /// <summary>
        /// Each read takes the lock on its own, so the value can change before the caller acts on
        /// it; NextGeneratorWork therefore checks the list again.
        /// </summary>
        private bool m_generatorWorkListEmpty
        {
            get
            {
                lock (m_generatorWorkListLock)
                {
                    return !m_generatorWorkList.Any();
                }
            }
        }
        private int m_generatorWorkListCount
        {
            get
            {
                lock (m_generatorWorkListLock)
                {
                    return m_generatorWorkList.Count;
                }
            }
        }
        /// <summary>
        /// Removes the front item and returns its action and flush flag in one locked step; on an
        /// empty list the outputs stay null and false.
        /// </summary>
        private void NextGeneratorWork(out Action workItem, out bool flushRuntimeWork)
        {
            workItem = null;
            flushRuntimeWork = false;
            lock (m_generatorWorkListLock)
            {
                if (m_generatorWorkList.Any())
                {
                    var wi = m_generatorWorkList[0];
                    workItem = wi.WorkRequest;
                    m_generatorWorkList.RemoveAt(0);
                    flushRuntimeWork = wi.RuntimeFlush;
                }
            }
        }
        /// <summary>
        /// True when no generator work is queued and the base class reports no pending requests;
        /// queued cancel actions are not considered.
        /// </summary>
        public bool QuoteComponent
        {
            get { return m_generatorWorkListEmpty && PendingRequestCount == 0; }
        }
        /// <summary>
        /// Prints the built-up statistics as a console table. Averages use integer division and
        /// show 0 before any item has run, so 25 ms over 10 items prints 2.
        /// </summary>
        public void PublishDialog()
        {
            Console.WriteLine("            max ms    max count  total ms   total count   average ms");
            Console.WriteLine(
                $"work      :   {m_generatorWorkTimeMaxMs,4}          {m_generatorWorkMaxCount,3}  {m_generatorWorkTimeTotalMs,8}"
                + $"      {m_generatorWorkCount,8}          {(m_generatorWorkCount > 0 ? (m_generatorWorkTimeTotalMs/m_generatorWorkCount) : 0),3}");

            Console.WriteLine(
                $"refresh   :   {m_refreshTimeMaxMs,4}          {m_refreshMaxCount,3}  {m_refreshTimeTotalMs,8}"
                + $"      {m_refreshCount,8}          {(m_refreshCount > 0 ? m_refreshTimeTotalMs / m_refreshCount : 0),3}");
            Console.WriteLine(
                $"cancel    :   {m_cancelTimeMaxMs,4}          {m_cancelMaxCount,3}  {m_cancelTimeTotalMs,8}"
                + $"      {m_cancelCount,8}          {(m_cancelCount > 0 ? m_cancelTimeTotalMs / m_cancelCount : 0),3}");
            Console.WriteLine(
                $"work     cumulative total queued : {m_generatorWorkTotalQueued,6}. Currently queued :    {m_generatorWorkList.Count,3}");
            Console.WriteLine(
                $"resubmit cumulative total queued : {m_generatorResubmitTotalQueued,6}.");
            Console.WriteLine(
                $"cancel   cumulative total queued : {m_cancelWorkTotalQueued,6}. Currently queued :    {m_cancelWorkList.Count,3}");
            Console.WriteLine(
                $"dapi pending count               : {PendingRequestCount,6}. Request limit    :    {PendingRequestLimit,3}");

            // Stale cancellation counts are read from each routing device when printing, not
            // collected during ticks.
            int totalStaleCancellations = 0;
            foreach (var device in RoutingDevice.All)
            {
                totalStaleCancellations += device.StaleCancellationCount();
            }
            Console.WriteLine($"stale cancellations              : {totalStaleCancellations,6}");
            Console.WriteLine($"refresh cancellations            : {m_activeWorkCancellations,6}");
        }
        /// <summary>
        /// Immutable queue entry that pairs a work action with its device handle and two flags. As
        /// a struct it is stored in the list by value, and List.Remove compares entries field by
        /// field.
        /// </summary>
        private struct BitmapProvider
        {
            private readonly Action m_workAction;
            private readonly IntPtr m_resource;
            private readonly bool m_flushRequired;
            private readonly bool m_isResubmission;

            internal BitmapProvider(IntPtr resource, Action workAction, bool flushRequired = false, bool isResubmission = false)
            {
                m_resource = resource;
                m_workAction = workAction;
                m_flushRequired = flushRequired;
                m_isResubmission = isResubmission;
            }

            internal Action WorkRequest
            {
                get { return m_workAction; }
            }

            internal IntPtr DeviceResource
            {
                get { return m_resource; }
            }

            internal bool RuntimeFlush
            {
                get { return m_flushRequired; }
            }

            internal bool IsResubmission
            {
                get { return m_isResubmission; }
            }
        }
    }
}
