/*
 * Schedules routing work for a device runtime. Callers enqueue deferred method invocations into
 * three queues, and the runtime later calls SubmitWork with a time budget to drain them. Each
 * SubmitWork pass runs three stages in a fixed order: cancelling timed-out requests on every
 * RoutingDevice, invoking queued cancel work, then issuing queued requests while the base class's
 * pending count stays under RequestLimit. Work items are pooled WorkContext objects that are
 * marked done rather than removed, and CompactQueues later frees them. Browser node events open,
 * update or look up RoutingDevice objects kept in a map keyed by network node id, while timing and
 * queue counters feed DisplayStats and are cleared by ResetStats.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using SolteRen;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.MemoryPool;
using PRIRORA.UtilsLib.Reflection;
using Device = SolteRen.Routing.Device;
using OpenRemoteRequest = SolteRen.Routing.OpenRemoteRequest;

namespace PRIRORA.DanteDotNet.Routing
{
    /// <summary>
    ///   Owned by DAPI
    /// </summary>
    public sealed class Devices : SolteRen.Routing.Devices
    {
        /// <summary>
        /// Main trace source at Information level; the static constructor also hands it to
        /// SetTrace.
        /// </summary>
        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("Routing.Devices", SourceLevels.Information);

        /// <summary>
        /// Diagnostic trace source, Off by default. Most checks below compare its level for
        /// equality with one level, so a given message appears only when the switch is set to
        /// exactly that level, not to a more verbose one.
        /// </summary>
        private static readonly SeverityTraceSource DiagLog =
            new SeverityTraceSource("Routing.Devices.Diag", SourceLevels.Off);

        /// <summary>
        /// Passed to the base constructor as the starting RequestLimit; SubmitRequestWork stops
        /// issuing once PendingRequestCount reaches the limit.
        /// </summary>
        private const uint DefaultRequestLimit = 100;

        /// <summary>
        /// Maps a browsed node's NetworkNodeId to its RoutingDevice wrapper; every access in this
        /// class is made under a lock on the dictionary itself.
        /// </summary>
        private readonly Dictionary<uint, DeviceContext> deviceContexts =
            new Dictionary<uint, DeviceContext>();

        /// <summary>
        /// One stopwatch per stage, each restarted when its stage begins and stopped when it ends,
        /// so ElapsedMilliseconds inside a stage is the time spent in that stage alone; the
        /// SubmitWork stopwatch spans all three stages.
        /// </summary>
        private readonly Stopwatch submitWorkStopwatch = new Stopwatch();
        private readonly Stopwatch cancelTimedOutStopwatch = new Stopwatch();
        private readonly Stopwatch cancelWorkStopwatch = new Stopwatch();
        private readonly Stopwatch requestWorkStopwatch = new Stopwatch();

        /// <summary>
        /// Normal request work, locked on itself wherever items are added, peeked, marked or
        /// compacted. Items stay in the queue after they run and are removed only by CompactQueue.
        /// </summary>
        private readonly DeList<WorkContext>
            requestQueue = new DeList<WorkContext>(0);

        /// <summary>
        /// Holds follow-up parts of requests. SubmitRequestWork scans it before requestQueue, so
        /// resubmitted work is issued ahead of new requests.
        /// </summary>
        private readonly DeList<WorkContext>
            resubmitQueue = new DeList<WorkContext>(0);

        /// <summary>
        /// Unlike the other two queues, cancel work runs in FIFO order and is dequeued as it runs;
        /// no lock is taken around this queue in this class.
        /// </summary>
        private readonly Queue<WorkContext>
            cancelQueue = new Queue<WorkContext>();

        /// <summary>
        /// Statistics: each stage keeps a maximum and a running total of elapsed ms and of item
        /// counts, and DisplayStats derives averages as total divided by count. The get figures
        /// time the gap before each peeked item, and the action figures time each invoked method.
        /// </summary>
        private long timedOutMaxMs;
        private uint timedOutMaxCount;
        private long timedOutTotalMs;
        private uint timedOutTotalCount;
        private uint totalRequestsCancelled;
        private long cancelWorkMaxMs;
        private uint cancelWorkMaxCount;
        private long cancelWorkTotalMs;
        private uint cancelWorkTotalCount;
        private long getMaxMs;
        private long getTotalMs;
        private uint getTotalCount;
        private long actionMaxMs;
        private long actionTotalMs;
        private uint actionTotalCount;
        private long requestWorkMaxMs;
        private uint requestWorkMaxCount;
        private long requestWorkTotalMs;
        private uint requestWorkTotalCount;
        private uint requestQueueMax;
        private uint resubmitQueueMax;
        private uint cancelQueueMax;
        /// <summary>
        /// Queue totals count every enqueue; the maxima record the largest Count seen right after
        /// an enqueue.
        /// </summary>
        private uint requestQueueTotal;
        private uint resubmitQueueTotal;
        private uint cancelQueueTotal;
        private long submitWorkMaxMs;
        private uint queueCompactions;
        /// <summary>
        /// The last* fields hold the value seen on the previous pass, so the diagnostic start
        /// messages are written only when a count changes.
        /// </summary>
        private long lastPendingRequestCount;
        private long pendingRequestMax;
        private int lastCancelQueueCount;
        private int lastQueuedItemCount;

        /// <summary>
        ///   An alert that is raised when a routing device has been created. Use this
        ///   event to get notified when a new device has been created
        /// </summary>
        public static EventHandler<RoutingDeviceEventArgs> DeviceCreated;

        /// <summary>
        ///  An alert that is raised when a routing device has been destroyed. Use this
        ///  event to get notified when the device was destroyed.
        /// </summary>
        public static EventHandler<RoutingDeviceEventArgs> DeviceDestroyed;

        /// <summary>
        /// Runs once before first use. It registers Log with the base through SetTrace and looks up
        /// the MethodInfo of SetRequestLimit through MethodInfoCache. The lookup result is not
        /// kept, so the call matters only for what MethodInfoCache does with it, ahead of
        /// RequestSetRequestLimit asking for the same method.
        /// </summary>
        static Devices()
        {
            SetTrace(Log);
            MethodInfoCache.GetMethodInfo(typeof(Devices), nameof(SetRequestLimit), BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        }

        /// <summary>
        ///   This is the initialisation of the <see cref="Devices"/> object. It hooks into the events of Dante so that we can
        ///   receive notification of device added/removed/modified.
        /// </summary>
        public Devices(DapiEnvironment dapiEnvironment, DanteRuntime danteRuntime)
            : base((SolteRen.DapiEnvironment)dapiEnvironment, DefaultRequestLimit)
        {
            // SubmitWork becomes this object's processor for Routing work on the runtime, which
            // supplies the millisecond budget for each pass.
            danteRuntime.RegisterProcessWork(DanteRuntime.WorkType.Routing, SubmitWork);
            // Lets the runtime ask whether any queue, or DAPI's pending requests, still need
            // servicing.
            danteRuntime.RegisterWorkIsAvailableCallback(WorkIsAvailable);
    }

        /// <summary>
        ///   Re-initialises the routing device cache.
        ///   This should <b>only</b> be called from <see cref="DapiLayer" /> after a dapi alteration.
        /// </summary>
        public void Initialise()
        {
            // Node events drive the deviceContexts map: added and modified nodes may open a
            // RoutingDevice, while removed nodes and status changes reach only an existing one.
            DanteAPI.Browser.NodeAdded         += OnNodeAdded;
            DanteAPI.Browser.NodeModified      += OnNodeModified;
            DanteAPI.Browser.NodeRemoved       += OnNodeRemoved;
            DanteAPI.Browser.NodeNetworkStatusChanged += OnNodeNetworkStatusChanged;
        }

        /// <summary>
        /// Inserts a work item at the front of the appropriate queue. 
        /// Items in the queues must be related to a unique (current) device.
        /// </summary>
        internal void EnqueueWork(MethodInfoInvoker methodInvoker, IntPtr deviceResourceId, bool resubmit = false, bool isRoutingRequest = false, bool runtimeFlush = false)
        {
            // A null invoker is logged with the caller's stack trace and dropped, so no
            // WorkContext is created for it.
            if (methodInvoker == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Null MethodInfoInvoker from {0}", System.Environment.StackTrace); return;
            }

            //Unlike the other queues the resubmission queue contains multiple parts of the same
            //request so it needs a separate queue.
            if (resubmit)
            {
                // The item is appended at the back under the queue's lock, and WorkContext.Create
                // takes a pooled context marked as requiring processing. The counters after the
                // lock are updated without holding it.
                lock (resubmitQueue)
                    resubmitQueue.AddBack(WorkContext.Create(methodInvoker, deviceResourceId, isRoutingRequest, runtimeFlush));

                resubmitQueueTotal += 1;
                resubmitQueueMax    = Math.Max(resubmitQueueMax, (uint)resubmitQueue.Count);

                if (DiagLog.Switch.Level == SourceLevels.Verbose)
                {
                    DiagLog.TraceEvent(TraceEventType.Verbose, 0, "EnqueueWork for ID {0}. Resubmit queue count: {1}, Flush {2}",deviceResourceId,resubmitQueue.Count,runtimeFlush);
                }
            }
            else
            {
                // Ordinary work goes to requestQueue, which SubmitRequestWork reaches only after
                // every resubmit item has been peeked in that pass.
                lock (requestQueue)
                    requestQueue.AddBack(WorkContext.Create(methodInvoker, deviceResourceId, isRoutingRequest, runtimeFlush));

                requestQueueTotal += 1;
                requestQueueMax = Math.Max(requestQueueMax, (uint)requestQueue.Count);

                if (DiagLog.Switch.Level == SourceLevels.Verbose)
                {
                    DiagLog.TraceEvent(TraceEventType.Verbose, 0, "EnqueueWork for ID {0}. Request queue count: {1}, Flush: {2}", deviceResourceId, requestQueue.Count, runtimeFlush);
                }
            }
    }

        /// <summary>
        /// Queues a cancel invocation; SubmitCancelWork later invokes it and frees its context.
        /// </summary>
        internal void EnqueueCancelWork(MethodInfoInvoker methodInvoker)
        {
            if (methodInvoker == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Null MethodInfoInvoker from {0}", System.Environment.StackTrace); return;
            }

            // The zero handle ties the context to no device.
            cancelQueue.Enqueue(WorkContext.Create(methodInvoker, IntPtr.Zero));

            cancelQueueTotal  += 1;
            cancelQueueMax = Math.Max(cancelQueueMax, (uint)cancelQueue.Count);

            if (DiagLog.Switch.Level == SourceLevels.Verbose)
            {
                DiagLog.TraceEvent(TraceEventType.Verbose, 0, "EnqueueCancelWork. Cancel queue count: {0}", cancelQueue.Count);
            }
    }

        /// <summary>
        /// Removes the specified handle and all items in the request queues related to the device handle
        /// </summary>
        /// <param name="deviceResourceId"> Device handle</param>
        /// <param name="deviceName">  Device Name</param>
        internal void RemoveWorkForDevice(IntPtr deviceResourceId, string deviceName)
        {
            // A zero handle is rejected with a warning, because zero is the handle given to work
            // that belongs to no device, and matching on it would obsolete unrelated items.
            if (deviceResourceId == IntPtr.Zero) { Log.TraceEvent(TraceEventType.Warning, 0, "Must have a valid deviceResource to cancel device work."); return; }

            // Matching items are only flagged, not removed or freed. SubmitRequestWork skips
            // flagged items and CompactQueue frees them later, and obsoletedCount feeds only the
            // warning message.
            var obsoletedCount = 0;

            lock (requestQueue)
            {
                foreach (var ctx in requestQueue.Where(ctx => ctx.DeviceResourceId == deviceResourceId))
                {
                    obsoletedCount++;            //Debugging Only
                    ctx.RequiresProcessing = false;  //Work is invalid due to device going offline
                }
            }

            lock (resubmitQueue)
            {
                foreach (var ctx in resubmitQueue.Where(ctx => ctx.DeviceResourceId == deviceResourceId))
                {
                    obsoletedCount++;            //Debugging Only
                    ctx.RequiresProcessing = false;  //Work is invalid due to device going offline
                }
            }

            // Written only when the diagnostic switch is exactly Warning.
            if (DiagLog.Switch.Level == SourceLevels.Warning)
            {
                DiagLog.TraceEvent(TraceEventType.Warning, 0, "RemoveWorkForDevice for {0} ({1}) obsoleted {2} items.",deviceName,deviceResourceId,obsoletedCount);
            }
        }

        /// <summary>
        /// True when DAPI still has requests pending or any of the three queues holds items. Items
        /// already run or obsoleted still count until compaction removes them, and the counts are
        /// read without taking the queue locks.
        /// </summary>
        public bool WorkIsAvailable()
        {
            return PendingRequestCount > 0 || cancelQueue.Count > 0 || !resubmitQueue.IsEmpty || !requestQueue.IsEmpty;
        }

        /// <summary>
        /// Reports whether routing-specific work remains. That means a routing item in either
        /// queue, including one already run or obsoleted because such items stay until compacted,
        /// or an active routing request on any open Device.
        /// </summary>
        public bool RoutingWorkIsAvailable()
        {
            lock (resubmitQueue)
                if (resubmitQueue.Any(ctx => ctx.IsRoutingRequest))
                    return true;

            lock (requestQueue)
                if (requestQueue.Any(ctx => ctx.IsRoutingRequest))
                    return true;

            if (Device.GetAllOpenDevices().Any(device => device.GetAllActiveRequests().Any(request => request.IsRoutingRequest)))
                return true;

            return false;
        }

        /// <summary>
        /// Service the DAPI layer.
        /// </summary>
        /// <param name="budgetMs">The time to expend in ms</param>
        private bool SubmitWork(uint budgetMs)
        {
            // Restarted on every call, so the budget handed to each stage is budgetMs minus the
            // time the earlier stages used.
            submitWorkStopwatch.Restart();

            // Tracks the highest DAPI pending request count seen, and logs the count only when it
            // differs from the previous pass.
            var pendingCount = PendingRequestCount;
            pendingRequestMax = Math.Max(pendingRequestMax,      pendingCount);

            if (pendingCount != lastPendingRequestCount)
            {
                if (DiagLog.Switch.Level == SourceLevels.Information)
                    DiagLog.TraceEvent(TraceEventType.Information, 0, "SubmitPendingRequests: DAPI pending request count {0}",pendingCount);
            }
            lastPendingRequestCount = pendingCount;

            //Split remaining time between the various services
            CancelTimedOutRequests(budgetMs - submitWorkStopwatch.ElapsedMilliseconds);
            // Each stage gets whatever is left. For example, with a 20 ms budget and 6 ms spent
            // cancelling timed-out requests, SubmitCancelWork gets 14 ms. The subtraction is done
            // in long, so an overrun gives a negative budget and the stage does no items.
            SubmitCancelWork(budgetMs - submitWorkStopwatch.ElapsedMilliseconds);
            // flush is true only when the last item SubmitRequestWork invoked carried
            // RuntimeFlush.
            var flush = SubmitRequestWork(budgetMs - submitWorkStopwatch.ElapsedMilliseconds);

            //Stopwatch duration
            submitWorkStopwatch.Stop();
            var elapsedMs           = submitWorkStopwatch.ElapsedMilliseconds;
            // Only a maximum is kept for the whole pass. The return value is false after a flush
            // item ran and true otherwise.
            submitWorkMaxMs        = Math.Max(elapsedMs, submitWorkMaxMs);

            //We have for now finished if SubmitRequestWork returns false
            return !flush;
        }

        /// <summary>
        /// Submit NetworkStatus active requests that need to be canceled as the
        /// Routing NetworkStatus is cancelling requests too slowly.
        /// There is a bug that needs fixing in Routing NetworkStatus.
        /// </summary>
        private void CancelTimedOutRequests(long budgetMs)
        {
            // Walks every RoutingDevice and asks each to cancel its own timed-out requests. The
            // budget is checked before each device, so one slow device can still overrun it.
            cancelTimedOutStopwatch.Restart();

            var cancelledCount = 0u;
            var deviceCount = 0u;

            foreach (var ctx in RoutingDevice.All)
            {
                if (cancelTimedOutStopwatch.ElapsedMilliseconds > budgetMs)
                {
                    // Both branches break; the yield message is written only at exactly
                    // Information level.
                    if (DiagLog.Switch.Level != SourceLevels.Information) break;
                    DiagLog.TraceEvent(TraceEventType.Information, 0, "CancelTimedOutRequests - yielding after {0} items in {1} ms",deviceCount,cancelTimedOutStopwatch.ElapsedMilliseconds); break;
                }

                var cancelled = false;
                var requestCount = 0u;
                // A failure on one device is logged and the walk continues; that device is not
                // counted as one where cancelling happened.
                try { cancelled = ctx.CancelTimedOutRequests(out requestCount); }
                catch (Exception ex) { Log.TraceEvent(TraceEventType.Error, 0, $"Failed to cancel timed out requests on \"{ctx.DebugName}\" with {ex}"); }

                // cancelledCount sums cancelled requests across devices, while deviceCount counts
                // devices that reported a cancellation. For example, devices returning (true, 3),
                // (false, 0) and (true, 1) give deviceCount 2 and cancelledCount 4.
                cancelledCount += requestCount;

                if (cancelled)
                    deviceCount++;
            }

            cancelTimedOutStopwatch.Stop();
            var elapsedMs = cancelTimedOutStopwatch.ElapsedMilliseconds;
            timedOutMaxMs = Math.Max(elapsedMs, timedOutMaxMs);
            timedOutMaxCount = Math.Max(deviceCount, timedOutMaxCount);
            timedOutTotalMs += elapsedMs;
            timedOutTotalCount += deviceCount;
            totalRequestsCancelled += cancelledCount;
        }

        /// <summary>
        /// Before a device is destroyed several tasks need to cancel requests. This can take
        /// a long time and blocks the DAPI for potentially several seconds.
        /// This method is used to shift some of the cancellation work to the async queue. 
        /// </summary>
        private void SubmitCancelWork(long budgetMs)
        {
            // Runs queued cancel invocations oldest first until the queue is empty or the budget
            // is spent.
            cancelWorkStopwatch.Restart();

            if (cancelQueue.Count != lastCancelQueueCount)
            {
                if (DiagLog.Switch.Level == SourceLevels.Information)
                    DiagLog.TraceEvent(TraceEventType.Information, 0, "SubmitCancelWork started. {0} items currently queued. Allowed duration {1} ms.",cancelQueue.Count,budgetMs);
            lastCancelQueueCount = cancelQueue.Count; }

            var submittedCount = 0u;

            while (cancelQueue.Count > 0)
            {
                if (cancelWorkStopwatch.ElapsedMilliseconds > budgetMs)
                {
                    // Either way the loop stops here; the message is only the diagnostic record of
                    // yielding.
                    if (DiagLog.Switch.Level != SourceLevels.Information)     break;
                    DiagLog.TraceEvent(TraceEventType.Information, 0, "SubmitCancelWork - yielding after {0} items in {1} ms",submittedCount,cancelWorkStopwatch.ElapsedMilliseconds); break;
                }

                // Each context is dequeued before it is invoked and freed in finally. A throwing
                // invocation is therefore logged, and its context and invoker still go back to the
                // pool.
                var ctx = cancelQueue.Dequeue();
                try { ctx.MethodInfoInvoker.InvokeMethod(); }
                catch (Exception ex) { Log.TraceEvent(TraceEventType.Error, 0, $"Failed to invoke cancel work with {ex}"); }
                finally { ctx.Free(); }

                // Invocations that threw are counted too.
                submittedCount++;
            }

            cancelWorkStopwatch.Stop();
            var elapsedMs = cancelWorkStopwatch.ElapsedMilliseconds;
            if (submittedCount > 0 && DiagLog.Switch.Level == SourceLevels.Information)
                DiagLog.TraceEvent(TraceEventType.Information, 0, "SubmitCancelWork complete. {0,2} requests in {1,3} ms",submittedCount,elapsedMs);

            cancelWorkMaxMs = Math.Max(elapsedMs, cancelWorkMaxMs);
            cancelWorkMaxCount  = Math.Max(submittedCount, cancelWorkMaxCount);
            cancelWorkTotalMs += elapsedMs;
            cancelWorkTotalCount += submittedCount;
        }

        /// <summary>
        /// Makes DAPI request calls. Sets a responsibility flag appropriately.
        /// </summary>
        private bool SubmitRequestWork(long budgetMs)
        {
            // Restarted so that the budget check and the get and action timings are measured from
            // the start of this call.
            requestWorkStopwatch.Restart();

            //Remove once in a while so we don't grow too big.
            CompactQueues();

            // CompactQueues runs before any budget check, so a compaction is charged to this
            // stage's time.
            if (QueuedItemCount != lastQueuedItemCount)
            {
                if (DiagLog.Switch.Level == SourceLevels.Information) 
                    DiagLog.TraceEvent(TraceEventType.Information, 0, "SubmitRequestWork started. {0} items currently queued. Allowed duration {1} ms.",QueuedItemCount,budgetMs);
            lastQueuedItemCount = QueuedItemCount;}

            // flush stays false unless an invoked item carries RuntimeFlush.
            var flush = false;
            var submittedCount = 0u;

            // Scanning starts at index 0 of resubmitQueue. Items are peeked in place rather than
            // removed, so index moves past items that were run, obsoleted or blocked alike.
            var queue = resubmitQueue;
            var index = 0;

            var lastIssueTime = requestWorkStopwatch.ElapsedMilliseconds;

            // The loop ends when DAPI's pending count reaches RequestLimit, the budget is spent, a
            // flush item has run, or both queues are exhausted.
            while (PendingRequestCount < RequestLimit)
            {
                if (requestWorkStopwatch.ElapsedMilliseconds > budgetMs)
                {
                    if (DiagLog.Switch.Level != SourceLevels.Information)     break;
                    DiagLog.TraceEvent(TraceEventType.Information, 0, "SubmitRequestWork - yielding after {0} requests in {1} ms",submittedCount,requestWorkStopwatch.ElapsedMilliseconds); break;
                }

                bool haveWork;
                WorkContext context;

                //Find some work to do
                lock (queue) { haveWork = queue.TryPeekAt(index, out context); }

                // On a hit, index advances before the item is examined, so a skipped item is
                // passed over. When resubmitQueue runs out, the scan restarts at index 0 of
                // requestQueue; when requestQueue runs out, the ReferenceEquals check ends the
                // loop.
                if (haveWork)
                {
                    index++;
                }
                else
                {
                    //Don't switch queues twice - infinite loop
                    if (!ReferenceEquals(queue, resubmitQueue))
                        break;

                    queue = requestQueue;
                    index = 0;
                    continue;
                }

                // Time since the previous invoked item, or since the start of the call. It is
                // recorded as the get figure for each peeked item, whether or not that item is
                // then invoked.
                var rqstIssueTime = requestWorkStopwatch.ElapsedMilliseconds - lastIssueTime; //Approx time of issuing of async call.

                getMaxMs  = Math.Max(rqstIssueTime, getMaxMs);
                getTotalMs += rqstIssueTime;
                getTotalCount++;

                //C8991 Take out of queue and submit
                if (context.RequiresProcessing && context.DeviceHasRequestSpace)
                {
                    // Items already run or obsoleted, and items whose device has no request space,
                    // are left in place and passed over. A blocked item keeps RequiresProcessing
                    // true and is tried again on a later pass from index 0. An item with a null
                    // invoker is marked done so it is not tried again.
                    if (context.MethodInfoInvoker == null)
                    {
                        Log.TraceEvent(TraceEventType.Warning, 0, $"Null MethodInfoInvoker from {context.DeviceResourceId}");
                        context.RequiresProcessing = false;
                        continue;
                    }

                    if (DiagLog.Switch.Level == SourceLevels.Verbose)
                        DiagLog.TraceEvent(TraceEventType.Verbose, 0, "SubmitRequestWork - next item : {0}",context);

                    var apiIssueTime = requestWorkStopwatch.ElapsedMilliseconds;
                    // The item is marked done before it is invoked, so an item whose invocation
                    // throws is not retried and CompactQueue can free it later.
                    context.RequiresProcessing = false;
                    // Takes the value of each invoked item, so after the loop it reflects the last
                    // item invoked.
                    flush = context.RuntimeFlush;
                    try { context.MethodInfoInvoker.InvokeMethod(); }
                    catch (Exception ex)
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, $"Failed to invoke work with {ex}");
                        Log.TraceInformation(context.ToString());
                    }
                    // Counted even when the invocation threw.
                    submittedCount++;
                
                    var actionMs = requestWorkStopwatch.ElapsedMilliseconds - apiIssueTime;
                    actionMaxMs = Math.Max(actionMs, actionMaxMs);
                    actionTotalMs += actionMs;
                    actionTotalCount++;

                    // A flush item ends the pass at once at any log level, which makes SubmitWork
                    // return false.
                    if (flush)
                    {
                        if (DiagLog.Switch.Level != SourceLevels.Information) break;
                        DiagLog.TraceEvent(TraceEventType.Information, 0, "SubmitRequestWork - flushing runtime work after : {0}",context);
                        break; //We want to get out now
                    }

                    // Reset only after an invoked item, so the next get figure is measured from
                    // here.
                    lastIssueTime = requestWorkStopwatch.ElapsedMilliseconds;
                }
            }

            //Results
            requestWorkStopwatch.Stop();
            // Per-call totals accumulate across passes until ResetStats.
            var elapsedMs = requestWorkStopwatch.ElapsedMilliseconds;
            requestWorkMaxMs = Math.Max(elapsedMs, requestWorkMaxMs);
            requestWorkMaxCount = Math.Max(submittedCount, requestWorkMaxCount);
            requestWorkTotalMs += elapsedMs;
            requestWorkTotalCount += submittedCount;

            if (submittedCount > 0 && DiagLog.Switch.Level == SourceLevels.Information)
                DiagLog.TraceEvent(TraceEventType.Information, 0, "SubmitRequestWork complete. {0,2} requests in {1,3} ms.",submittedCount,elapsedMs);

            return flush;  //Flush? 
        }

        /// <summary>
        /// Includes items that are already done but not yet compacted, and is read without the
        /// queue locks.
        /// </summary>
        private int QueuedItemCount => requestQueue.Count + resubmitQueue.Count;

        /// <summary>
        /// This is really just a memory leak check. If a device is added our removed while a work 
        /// item is executing we may not process its flag. in SubmitWork method
        /// </summary>
        private void CompactQueues()
        {
            //Scale by the number of open devices
            //Don't process the queues too regularly so that we only really
            //just run it when things get real backlogged (>500).
            //e.g. a remote routing sequence contains ~200 discrete device/request components.
            var threshold = Math.Max(500, Device.GetOpenDeviceCount()*20);

            // The threshold is Math.Max(500, open devices times 20): 10 open devices give 500 and
            // 40 give 800. The resubmit queue is compacted first.
            CompactQueue(resubmitQueue,threshold);  //Most likely to back up
            CompactQueue(requestQueue, threshold);
        }

        /// <summary>
        /// At or above the threshold, every item whose RequiresProcessing is false is freed and
        /// removed, run by run. Below it, only the dead items at the front are freed, which keeps
        /// the common case short. Both paths run under the queue's lock.
        /// </summary>
        private void CompactQueue(DeList<WorkContext> queue, int threshold)
        {
            lock (queue)
            {
                if (queue.Count >= threshold)
                {
                    queueCompactions++;           // Should be v unlikely
                    var countBefore = queue.Count;    //Remove dead contexts from the queue
                    var start = 0;
                    while (start < queue.Count)
                    {
                        // Each round finds the first dead item from start and extends end over the
                        // dead items that follow, then frees and removes that run. start is not
                        // advanced afterwards, because the next live item now sits at start. For
                        // example, flags [live, dead, dead, live, dead] first lose indices 1 and
                        // 2, giving [live, live, dead], and the next round removes index 2,
                        // leaving [live, live].
                        while (start < queue.Count && queue[start].RequiresProcessing) { start++; }                           //Seek front
                        var end = start + 1;
                        while (end < queue.Count && !queue[end].RequiresProcessing) { end++; }                         //Seek end
                        // When no dead item remains after start, start equals Count and the outer
                        // loop ends with nothing removed.
                        if (start < queue.Count)
                        {
                            var length = end - start;
                            for (var i = start; i < end; i++)    //Clean up contexts in the range
                                queue[i].Free();
                            queue.RemoveRange(start, length);
                        }
                    }
                    var countAfter = queue.Count;

                    // The percentage is taken of countBefore, which is at least the threshold and
                    // so never zero here.
                    if (DiagLog.Switch.Level == SourceLevels.Warning)
                        DiagLog.TraceEvent(TraceEventType.Warning, 0, "Queue compaction removed {0} items ({1}%)",countBefore - countAfter,(float)(countBefore - countAfter) / countBefore * 100);
                }
                else
                {
                    // Free contexts with no work from the front
                    while (queue.TryPeekFront(out WorkContext frontContext) && !frontContext.RequiresProcessing)
                    {
                        // The front trim stops at the first live item; dead items behind it stay
                        // until a full compaction is triggered.
                        if (queue.TryRemoveFront(out WorkContext removedContext))
                            removedContext.Free();
                    }
                }
            }
        }

        /// <summary>
        /// Inserts a 'SetRequestLimit' work item at the front of the appropriate work queue.
        /// SetRequestLimit should be called asynchronously from the DAPI.
        /// </summary>
        public void RequestSetRequestLimit(ValueRequest<uint> request)
        {
            // Builds an invoker for SetRequestLimit bound to request and appends it to
            // requestQueue with a zero handle. DeviceHasRequestSpace is therefore always true for
            // it, and it runs on a later SubmitRequestWork pass.
            try
            {
                EnqueueWork(
                    this.GetMethodInvoker(nameof(SetRequestLimit), request, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic),IntPtr.Zero);
            }
            catch (Exception ex)
            {
                // Failures while building or enqueueing the invoker are logged, not thrown.
                Log.TraceEvent(TraceEventType.Error, 0, $"Unable to enqueue {nameof(SetRequestLimit)} work with {ex}.");
            }
        }

        /// <summary>
        /// Writes the stage statistics table to the console. Totals are formatted with metric
        /// prefixes, and each average is integer division guarded against a zero count, so 250 ms
        /// over a count of 3 shows 83.
        /// </summary>
        public void DisplayStats()
        {
            var timedOutMsText = MetricUnitsHelper.ToPrefixedUnits(timedOutTotalMs, "", "0.###");
            var timedOutCountText = MetricUnitsHelper.ToPrefixedUnits(timedOutTotalCount, "", "0.###");
            var cancelWorkMsText = MetricUnitsHelper.ToPrefixedUnits(cancelWorkTotalMs, "", "0.###");
            var cancelWorkCountText = MetricUnitsHelper.ToPrefixedUnits(cancelWorkTotalCount, "", "0.###");
            var requestWorkMsText = MetricUnitsHelper.ToPrefixedUnits(requestWorkTotalMs, "", "0.###");
            var requestWorkCountText = MetricUnitsHelper.ToPrefixedUnits(requestWorkTotalCount, "", "0.###");
            var getMsText = MetricUnitsHelper.ToPrefixedUnits(getTotalMs, "", "0.###");
            var getCountText = MetricUnitsHelper.ToPrefixedUnits(getTotalCount, "", "0.###");
            var actionMsText = MetricUnitsHelper.ToPrefixedUnits(actionTotalMs, "", "0.###");
            var actionCountText = MetricUnitsHelper.ToPrefixedUnits(actionTotalCount, "", "0.###");
            var cancelQueueMaxText = MetricUnitsHelper.ToPrefixedUnits(cancelQueueMax, "", "0.###");
            var cancelQueueTotalText = MetricUnitsHelper.ToPrefixedUnits(cancelQueueTotal, "", "0.###");
            var resubmitQueueMaxText = MetricUnitsHelper.ToPrefixedUnits(resubmitQueueMax, "", "0.###");
            var resubmitQueueTotalText = MetricUnitsHelper.ToPrefixedUnits(resubmitQueueTotal, "", "0.###");
            var requestQueueMaxText = MetricUnitsHelper.ToPrefixedUnits(requestQueueMax, "", "0.###");
            var requestQueueTotalText = MetricUnitsHelper.ToPrefixedUnits(requestQueueTotal, "", "0.###");

            Console.WriteLine($@"             max ms  max count  total ms  total count  average ms");
            Console.WriteLine($@"req cancel : {timedOutMaxMs,6}     {timedOutMaxCount,6}  {timedOutMsText,8}     {timedOutCountText,8}        {(timedOutTotalCount>0? timedOutTotalMs/timedOutTotalCount: 0),4}");
            Console.WriteLine($@"sub cancel : {cancelWorkMaxMs,6}     {cancelWorkMaxCount,6}  {cancelWorkMsText,8}     {cancelWorkCountText,8}        {(cancelWorkTotalCount>0? cancelWorkTotalMs/cancelWorkTotalCount: 0),4}");
            Console.WriteLine($@"request    : {requestWorkMaxMs,6}     {requestWorkMaxCount,6}  {requestWorkMsText,8}     {requestWorkCountText,8}        {(requestWorkTotalCount>0? requestWorkTotalMs/requestWorkTotalCount: 0),4}");
            Console.WriteLine($@" - get     : {getMaxMs,6}     {"------",6}  {getMsText,8}     {getCountText,8}        {(getTotalCount>0? getTotalMs/getTotalCount: 0),4}");
            Console.WriteLine($@" - action  : {actionMaxMs,6}     {"------",6}  {actionMsText,8}     {actionCountText,8}        {(actionTotalCount>0? actionTotalMs/actionTotalCount: 0),4}");
            // Current queue counts are read without the queue locks.
            Console.WriteLine($@"cancel Q   current : {cancelQueue.Count,8} max : {cancelQueueMaxText,8} total : {cancelQueueTotalText,8} ");
            Console.WriteLine($@"resubmit Q current : {resubmitQueue.Count,8} max : {resubmitQueueMaxText,8} total : {resubmitQueueTotalText,8}");
            Console.WriteLine($@"request Q  current : {requestQueue.Count,8} max : {requestQueueMaxText,8} total : {requestQueueTotalText,8}");
            Console.WriteLine($@"DAPI pending count current : {PendingRequestCount} max : {pendingRequestMax} limit : {RequestLimit}");
            Console.WriteLine($@"total requests cancelled: {totalRequestsCancelled}");
            Console.WriteLine($@"total queue compactions: {queueCompactions}");
        }

        /// <summary>
        /// Zeroes every statistic, including pendingRequestMax and lastPendingRequestCount. Queue
        /// contents, lastCancelQueueCount and lastQueuedItemCount are left as they are.
        /// </summary>
        public void ResetStats()
        {
            timedOutMaxMs = 0;
            timedOutMaxCount = 0;
            timedOutTotalMs = 0;
            timedOutTotalCount = 0;
            totalRequestsCancelled = 0;
            cancelWorkMaxMs = 0;
            cancelWorkMaxCount = 0;
            cancelWorkTotalMs = 0;
            cancelWorkTotalCount = 0;
            getMaxMs = 0;
            getTotalMs = 0;
            getTotalCount = 0;
            actionMaxMs = 0;
            actionTotalMs = 0;
            actionTotalCount = 0;
            requestWorkMaxMs = 0;
            requestWorkMaxCount = 0;
            requestWorkTotalMs = 0;
            requestWorkTotalCount = 0;
            requestQueueMax = 0;
            resubmitQueueMax = 0;
            cancelQueueMax = 0;
            requestQueueTotal = 0;
            resubmitQueueTotal = 0;
            cancelQueueTotal = 0;
            submitWorkMaxMs = 0;
            queueCompactions = 0;
            pendingRequestMax = 0;
            lastPendingRequestCount = 0;
        }

        /// <summary>
        /// Open a remote routing device that isn't on a local 
        /// host. This call blocks the DAPI.
        /// </summary>
        /// <param name="deviceName">Name of the device to open</param>
        /// <returns><see cref="RoutingDevice" /></returns>
        public RoutingDevice OpenRemoteDevice(string deviceName)
        {
            // Creates a RoutingDevice and asks it to open the named remote device. The new object
            // is returned before the open completes, and the outcome arrives through the request
            // callback.
            if (Log.Switch.Level == SourceLevels.Verbose)
                Log.TraceEvent(TraceEventType.Verbose, 0, $"Opening remote routing device with name {deviceName}");
            var routingDevice = new RoutingDevice(this);
            // The managed-domain flag is read once, when the request is built.
            var openRequest = new OpenRemoteRequest(deviceName, DanteAPI.DomainHandler.IsInManagedDomain())
            {
                Callback = request => HandleOpenRemoteRequestResult(routingDevice, request)
            };
            routingDevice.RequestOpenRemote(openRequest);
            return routingDevice;
        }

        /// <summary>
        /// Only a successful open is followed up; nothing here logs or retries a failed one.
        /// </summary>
        private void HandleOpenRemoteRequestResult(RoutingDevice routingDevice, OpenRemoteRequest request)
        {
            if (request.WasSuccessful)
            {
                // Runs on a thread-pool task. It names the thread for debugging, applies the
                // browser's current network status for the browsed name, then raises the static
                // DeviceCreated handler with this object as sender. Any failure is logged, and the
                // debug name is always cleared.
                Task.Run(
                    () =>
                        {
                            try
                            {
                                ThreadManager.AddAndSetDebugName(
                                    "Device.HandleOpenRemoteRequestResult");

                                routingDevice.ApplyNetworkStatus(
                                    DanteAPI.Browser.GetDeviceNetworkStatus(
                                        request
                                            .BrowsedName));

                                DeviceCreated?.Invoke(this, new RoutingDeviceEventArgs(routingDevice));
                            }
                            catch (Exception ex)
                            {
                                Log.TraceEvent(
                                    TraceEventType.Error,
                                    0,
                                    "Failed to initialise new routing device with {0}",
                                    ex);
                            }
                            finally
                            {
                                ThreadManager.ClearDebugName();
                            }
                        });
            }
        }

        /// <summary>
        /// Only browsed devices are handled. An existing RoutingDevice for the node id is reused,
        /// otherwise one is opened if OpenRoutingDevice's conditions hold. The event is forwarded
        /// only if a device then exists.
        /// </summary>
        private void OnNodeAdded(object sender, NodeEventArgs e)
        {
            //If we can make a routing device of it do so
            if (!(e.Node is SolteRen.Browsing.Device device)) return;

            var routingDevice = FindRoutingDevice(device.NetworkNodeId);

            if (routingDevice == null)
                routingDevice = OpenRoutingDevice(device);
            routingDevice?.HandleBrowserEvent(Browser.WorkItemEvent.NodeAdded, device);
        }

        /// <summary>
        /// Same find-or-open path as OnNodeAdded, so a node that becomes usable through a
        /// modification gets its RoutingDevice at that point.
        /// </summary>
        private void OnNodeModified(object sender, NodeEventArgs e)
        {
            if (!(e.Node is SolteRen.Browsing.Device device)) return;

            var routingDevice = FindRoutingDevice(device.NetworkNodeId);

            if (routingDevice == null)
                routingDevice = OpenRoutingDevice(device);
            routingDevice?.HandleBrowserEvent(Browser.WorkItemEvent.NodeModified, device);
        }

        /// <summary>
        /// Forwards the removal to an existing RoutingDevice without opening one; the
        /// deviceContexts entry is kept.
        /// </summary>
        private void OnNodeRemoved(object sender, NodeEventArgs e)
        {
            if (!(e.Node is SolteRen.Browsing.Device device)) return;

            var routingDevice = FindRoutingDevice(device.NetworkNodeId);
            routingDevice?.HandleBrowserEvent(Browser.WorkItemEvent.NodeRemoved, device);
        }

        /// <summary>
        /// Network status changes reach only a RoutingDevice already in deviceContexts; they never
        /// open one.
        /// </summary>
        private void OnNodeNetworkStatusChanged(object sender, NodeNetworkStatusEventArgs e)
        {
            //Try to find the node.
            var routingDevice = FindRoutingDevice(e.NetworkNode.NetworkNodeId);
            routingDevice?.ApplyNetworkStatus(e.NodeNetworkStatus);
        }

        /// <summary>
        /// Returns null for a node id not in deviceContexts.
        /// </summary>
        private RoutingDevice FindRoutingDevice(uint networkNodeId)
        {
            lock (deviceContexts)
            {
                if (deviceContexts.TryGetValue(networkNodeId, out DeviceContext deviceContext))
                    return deviceContext.RoutingDevice;
            }
            return null;
        }

        /// <summary>
        /// Opens only a device that is Dante-enabled, in contact and has a device id, and records
        /// it under its NetworkNodeId. Any other device yields null.
        /// </summary>
        private RoutingDevice OpenRoutingDevice(SolteRen.Browsing.Device browsedDevice)
        {
            RoutingDevice result = null;

            //Only managed routing if we have a device id
            if (browsedDevice.IsDanteEnabled && browsedDevice.InContact && browsedDevice.SafelyGetDeviceId() != null)
            {
                result = OpenRemoteDevice(browsedDevice.Name);

                if (result != null)
                {
                    // Dictionary.Add throws if the node id is already present, which is why both
                    // callers look the id up with FindRoutingDevice first.
                    var context = new DeviceContext(result);

                    //Keep track of this device
                    lock (deviceContexts)
                        deviceContexts.Add(browsedDevice.NetworkNodeId, context);
                }
            }
            return result;
        }

        /// <summary>
        /// Base disposal runs only on the runtime thread; from any other thread, the runtime is
        /// asked to dispose this object there instead.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            if (DanteRuntime.IsOnRuntimeThread())
                base.Dispose(canDisposeManagedResources);
            else
                DanteAPI.DanteRuntime.DisposeOnRuntimeThread(this);
        }

        /// <summary>
        /// Holds the RoutingDevice for one node id in deviceContexts.
        /// </summary>
        private class DeviceContext
        {
            private readonly RoutingDevice routingDevice;

            public DeviceContext(RoutingDevice routingDevice)
            {
                this.routingDevice = routingDevice;
            }

            public RoutingDevice RoutingDevice => routingDevice;
        }

        /// <summary>
        /// A pooled record of one queued invocation: the invoker, the device handle it targets, its
        /// routing and flush flags, and whether it still needs running. Contexts come from Create
        /// and go back through Free, and a freed context must not be used again.
        /// </summary>
        private class WorkContext : IMemoryPoolable
        {
            /// <summary>
            /// Shared by every queue; Create takes contexts from it and Free returns them.
            /// </summary>
            private static readonly MemoryPool<WorkContext> Pool = new MemoryPool<WorkContext>(true);

            private MethodInfoInvoker methodInfoInvoker;
            private IntPtr deviceResourceId;
            private bool isRoutingRequest;
            private bool runtimeFlush;
            /// <summary>
            /// Set true by Create. It is cleared when the item runs, when RemoveWorkForDevice
            /// obsoletes it, or when its invoker is null, and cleared items are the ones
            /// CompactQueue frees.
            /// </summary>
            private bool requiresProcessing;

            public WorkContext(){}

            public MethodInfoInvoker MethodInfoInvoker { get => methodInfoInvoker; private set => methodInfoInvoker = value; }
            public IntPtr DeviceResourceId { get => deviceResourceId; private set => deviceResourceId = value; }
            public bool IsRoutingRequest { get => isRoutingRequest; private set => isRoutingRequest = value; }
            public bool RuntimeFlush { get => runtimeFlush; private set => runtimeFlush = value; }
            public bool RequiresProcessing { get => requiresProcessing; set => requiresProcessing = value; }

            /// <summary>
            /// True when the context targets no device (zero handle), when no Device is found for
            /// the handle, or when that device reports request space. It is false only for a found
            /// device without space.
            /// </summary>
            public bool DeviceHasRequestSpace
            {
                get
                {
                    var hasSpace = true;
                    if (DeviceResourceId != IntPtr.Zero)
                    {
                        var device = Device.GetByHandle(DeviceResourceId);
                        hasSpace = device == null || device.HasRequestSpace();
                    }
                    return hasSpace;
                }
            }

            /// <summary>
            /// Takes a context from the pool and overwrites every field, so RequiresProcessing
            /// always starts true.
            /// </summary>
            public static WorkContext Create(MethodInfoInvoker methodInvoker, IntPtr deviceResourceId, bool isRoutingRequest = false, bool runtimeFlush = false)
            {
                var workContext = Pool.Get();
                workContext.MethodInfoInvoker = methodInvoker;
                workContext.DeviceResourceId = deviceResourceId;
                workContext.IsRoutingRequest = isRoutingRequest;
                workContext.RuntimeFlush = runtimeFlush;
                workContext.RequiresProcessing = true;

                return workContext;
            }

            /// <summary>
            /// Empty because Create sets every field.
            /// </summary>
            public void Reset() {} 

            /// <summary>
            /// Frees the invoker and clears the reference before returning this context to the
            /// pool.
            /// </summary>
            public void Free()
            {
                MethodInfoInvoker.Free();
                MethodInfoInvoker = null;

                Pool.Free(this);
            }

            /// <summary>
            /// Formats the fields in declaration order, so a non-routing, non-flush item still to
            /// run ends in ",False,False,True]".
            /// </summary>
            public override string ToString()
            {
                var builder = new StringBuilder(256)
                    .Append("[")
                    .Append(MethodInfoInvoker)
                    .Append(",")
                    .Append(DeviceResourceId)
                    .Append(",")
                    .Append(IsRoutingRequest)
                    .Append(",")
                    .Append(RuntimeFlush)
                    .Append(",")
                    .Append(RequiresProcessing)
                    .Append("]");

                return builder.ToString();
            }
        }
    }
}
