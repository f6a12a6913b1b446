/*
 * Schedules routing work against a runtime that signals when it can take more, and caches managed
 * flow objects so they are rebuilt only when their underlying handles change. AssistantStack keeps
 * a locked list of work delegates and a concurrent queue of cancel delegates. Each runtime device
 * event spends one time budget on three passes in fixed order: per-device timed-out request
 * refresh, then draining cancels, then running queued work while the base pending-request count
 * stays under 8. XmlFileManager walks items through three delegates under one lock, reusing
 * objects by index. The other types are small value, extension and holder helpers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using RoutingDevice = PRIRORA.DanteDotNet.Routing.RoutingDevice;

namespace PRIRORA.DanteDotNet
{
    /// Class to serialize a combination of resource + networkId
    internal sealed class MemorySerializer<TResourceType, TNetworkId>
    {
        public TResourceType resource { get; }
        public TNetworkId networkId    { get; }

        /// <summary>
        /// Both parts are stored as given; nulls are allowed and take part in equality and hashing
        /// through the default comparers.
        /// </summary>
        public MemorySerializer (TResourceType resource, TNetworkId networkId)
        {
            this.resource  = resource;
            this.networkId = networkId;
        }

        /// <summary>
        /// Instances with a different generic argument pair are never equal, even when the values
        /// match, because the pattern needs the same closed type.
        /// </summary>
        public override bool Equals (object value)
            => value is MemorySerializer<TResourceType, TNetworkId> element &&
               EqualityComparer<TResourceType>.Default.Equals (resource, element.resource) &&
               EqualityComparer<TNetworkId>.Default.Equals (networkId, element.networkId);

        /// <summary>
        /// Multiply-and-add combining makes the hash order sensitive, so (a, b) and (b, a) usually
        /// hash differently. It uses the same default comparers as Equals, so equal instances
        /// always hash alike.
        /// </summary>
        public override int GetHashCode ()
        {
            var hashCode = -1702389613;
            hashCode = hashCode * -1521134295 + EqualityComparer<TResourceType>.Default.GetHashCode(resource);
            hashCode = hashCode * -1521134295 + EqualityComparer<TNetworkId>.Default.GetHashCode(networkId);
            return hashCode;
        }

        /// <summary>
        /// The doubled braces produce literal braces, e.g. resource 5 and networkId 2 give "{
        /// resource = 5, networkId = 2 }".
        /// </summary>
        public override string ToString() => $"{{ resource = {resource}, networkId = {networkId} }}";
    }

    internal static class ActionDictionary
    {
        /// <summary>
        /// Joins each element's text with ", " and no trailing separator, e.g. [1, 2, 3] gives "1,
        /// 2, 3". An empty sequence gives "", and a null element adds nothing between its
        /// separators.
        /// </summary>
        public static string RegisterTreeNode<TSource>(this IEnumerable<TSource> e)
        {
            var sb           = new StringBuilder();
            var first        = true;
            foreach (var rde in e)
            {
                if (!first)
                {
                    sb.Append(", ");
                }

                sb.Append(rde);
                first = false;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Copies the pairs into a new dictionary. ToDictionary throws on a duplicate or null key
        /// rather than keeping one of them.
        /// </summary>
        public static Dictionary<TKey, TValue> ExtractControl<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source)
        {
            return source.ToDictionary(item => item.Key, item => item.Value);
        }
    }

    /// <summary>
    /// Bundles the work scheduler with a trace source; the client and interface indices are left
    /// null until a caller assigns them through the setters.
    /// </summary>
    internal sealed class DirectoryTree
    {
        private readonly AssistantStack assistStack;

        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private Client conMonClient;
        private readonly TraceSource       traceSource;
        private PerNetworkResources<int> osInterfaceIndices;

        public DirectoryTree (AssistantStack assistStack, TraceSource traceSource)
        {
            this.assistStack = assistStack;
            this.traceSource = traceSource;
        }

        public AssistantStack Devices           => assistStack;
        public Client ConMonClient
        {
            get => conMonClient;
            set => conMonClient = value;
        }
        public TraceSource TraceSource          => traceSource;
        public PerNetworkResources<int> OsInterfaceIndices
        {
            get => osInterfaceIndices;
            set => osInterfaceIndices = value;
        }
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal sealed class AssistantStack : SolteRen.Routing.Devices
    {
        /// <summary>
        /// Passed to the base as its pending-request limit and checked again before each work item,
        /// so at most this many requests are meant to be pending at once.
        /// </summary>
        private const uint MAX_DAPI_PENDING_REQUEST_COUNT = 8;

        /// <summary>
        /// Statistics written only by the three submit passes and the enqueue methods, and read
        /// only by EditTeltanex. None are ever reset.
        /// </summary>
        private long maxSubmitUpdatesMs;
        private uint maxSubmitUpdatesCount;
        private long cumulativeSubmitUpdatesMs;
        private uint cumulativeSubmitUpdatesCount;
        private uint cumulativeWorkEnqueueCount;
        private long maxRefreshTimedOutRequestsMs;
        private long cumulativeRefreshTimedOutRequestsMs;
        private uint maxRefreshRequestsCount;
        private uint cumulativeRefreshRequestsCount;
        private long maxSubmitCancelWorkMs;
        private uint maxSubmitCancelWorkCount;
        private long cumulativeSubmitCancelWorkMs;
        private uint cumulativeSubmitCancelWorkCount;
        private uint cumulativeCancelEnqueueCount;
        private uint cumulativeWorkResubmitCount;
        /// <summary>
        /// Sums the out counts returned by RemoveMethod across every refresh pass.
        /// </summary>
        private uint refreshCancellationCount;
        private long maxSubmitPendingRequestsMs;

        /// <summary>
        /// One queued work entry. DeviceResource lets ListAspect remove a device's entries,
        /// IsResubmission keeps resubmitted work at the front, and RuntimeFlush ends a submit pass
        /// after the entry runs.
        /// </summary>
        private struct Condition
        {
            private readonly Action workRequest;
            private readonly IntPtr  deviceResource;
            private readonly bool    runtimeFlush;
            private readonly bool    isResubmission;

            internal Condition (IntPtr  deviceResource,
                                 Action  workRequest,
                                 bool    runtimeFlush = false,
                                 bool    isResubmission = false)
            {
                this.deviceResource = deviceResource;
                this.workRequest    = workRequest;
                this.runtimeFlush   = runtimeFlush;
                this.isResubmission = isResubmission;
            }

            internal Action WorkRequest  => workRequest;
            internal IntPtr DeviceResource => deviceResource;
            internal bool    RuntimeFlush  => runtimeFlush;
            internal bool    IsResubmission => isResubmission;
        };

        /// <summary>
        /// Work list guarded by outstandingRequestsLockObject. Cancel delegates use a
        /// ConcurrentQueue instead and are not taken under that lock.
        /// </summary>
        private readonly System.Collections.Generic.List<Condition> outstandingRequests = new System.Collections.Generic.List<Condition>();
        private readonly object                  outstandingRequestsLockObject = new object();
        private readonly ConcurrentQueue<Action> outstandingDrops              = new ConcurrentQueue<Action>();
        /// <summary>
        /// These two remember the last logged queue size so the "started" trace line is written
        /// only when the size changes between passes.
        /// </summary>
        private          int                     lastOutstandingCancelCount;
        private          int                     lastOutstandingRequestCount;

        /// <summary>
        /// Scheduling is driven from outside: the runtime's device event runs the submit passes,
        /// and the registered callback lets it ask whether any work remains.
        /// </summary>
        public AssistantStack (SolteRen.DapiEnvironment environment, TraceSource traceSource)
            : base (environment, traceSource, MAX_DAPI_PENDING_REQUEST_COUNT)
        {
            DanteRuntimeAccessor.Instance.DanteRuntime.RuntimeDeviceEvents += OnFlowUpdate;
            DanteRuntimeAccessor.Instance.DanteRuntime.RegisterWorkIsAvailableCallback(IsWorkAvailable);
        }

        /// <summary>
        /// Appends at the tail, behind all resubmissions and earlier work. With the default handle,
        /// the entry has IntPtr.Zero, so ListAspect for IntPtr.Zero would remove it with every
        /// other such entry.
        /// </summary>
        public void SortPartition (Action workAction,
                                     IntPtr deviceResource = default(IntPtr),
                                     bool   flushRuntime   = false)
        {
            lock (outstandingRequestsLockObject)
            {
                // Add new
                outstandingRequests.Add (new Condition (deviceResource, workAction, flushRuntime));
            }

            cumulativeWorkEnqueueCount++;
            Trace.TraceEvent (TraceEventType.Verbose, 0, $"EnqueueRequestWork for ID {deviceResource}. Work list count: {outstandingRequests.Count}. Flush: {flushRuntime}");
        }

        public void GeneratePage(Action workAction, IntPtr deviceResource = default(IntPtr))
        {
            lock (outstandingRequestsLockObject)
            {
                // Insert ahead of new work, but behind any other re-submissions.
                var firstNonResubmit = outstandingRequests.FindLastIndex (item => item.IsResubmission) + 1;
                outstandingRequests.Insert (firstNonResubmit, new Condition (deviceResource, workAction, false, true));
            }

            cumulativeWorkResubmitCount++;
            Trace.TraceEvent (TraceEventType.Verbose, 0, $"ResubmitRequestWork for ID {deviceResource}. Work list count: {outstandingRequests.Count}.");
        }

        /// <summary>
        /// Queued cancels run in FIFO order in the next pass, before any queued work from the list.
        /// </summary>
        public void ExitProcess (Action dropAction)
        {
            outstandingDrops.Enqueue (dropAction);
            cumulativeCancelEnqueueCount++;
        }

        /// <summary>
        /// Removes only entries still waiting in the list. Cancel delegates and work already taken
        /// by DequeueWork are not affected; deviceId is used only in the trace.
        /// </summary>
        public void ListAspect (IntPtr deviceResource, string deviceId)
        {
            // Remove any previous (but not yet submitted) work for this device
            List<Condition> removed;
            lock (outstandingRequestsLockObject)
            {
                // The matches are copied first because the list cannot be changed while Where
                // enumerates it. Removing each copy by struct value equality then deletes every
                // matching entry.
                removed = new System.Collections.Generic.List<Condition>(outstandingRequests.Where (item => item.DeviceResource == deviceResource));

                foreach (var work in removed)
                {
                    outstandingRequests.Remove (work);
                }
            }

            if (removed.Count > 0)
            {
                Trace.TraceEvent (TraceEventType.Information, 0, $"RemoveWorkForDevice for {deviceId} ({deviceResource}) removed {removed.Count} items.");
            }
        }

        /// <summary>
        /// Reports work while any of three things holds: requests still pending in the base, queued
        /// cancels, or queued work.
        /// </summary>
        private bool IsWorkAvailable ()
        {
            lock (outstandingRequestsLockObject)
            {
                return base.PendingRequestCount > 0 || !outstandingDrops.IsEmpty ||
                    outstandingRequests.Any();
            }
        }

        [SuppressMessage ("ReSharper", "UnusedParameter.Local")]
        private void OnFlowUpdate (object sender, RuntimeRequestEventArgs e)
        {
            SubmitPendingRequests (e.TimeoutMs);
        }

        private void SubmitPendingRequests (uint timeoutMs)
        {
            var pendingCount = PendingRequestCount;
            if (pendingCount > 0)
            {
                Trace.TraceEvent (TraceEventType.Verbose, 0, "SubmitPendingRequests: DAPI pending request count {0}", pendingCount);
            }

            // One stopwatch spans all three steps, and each later step gets only the budget that
            // is left. E.g. with 20 ms, if refresh takes 5 then cancels get 15; if cancels take
            // 12, work gets 3. A budget that has gone negative makes a step stop before its first
            // item.
            var deadline = Stopwatch.StartNew();
            RefreshTimedOutRequests (timeoutMs);
            SubmitCancelWork (timeoutMs - deadline.ElapsedMilliseconds);
            SubmitRequestWork (timeoutMs - deadline.ElapsedMilliseconds);
            deadline.Stop();

            var elapsedMs = deadline.ElapsedMilliseconds;
            // Only the longest whole pass is kept; there is no running total for it.
            maxSubmitPendingRequestsMs = Math.Max (elapsedMs, maxSubmitPendingRequestsMs);
        }

        /// <summary>
        /// Visits every device in RoutingDevice.All, checking the budget before each one. Devices
        /// skipped after a timeout wait until the next pass enumerates the collection again.
        /// </summary>
        private void RefreshTimedOutRequests (long timeoutMs)
        {
            var sw = Stopwatch.StartNew();
            uint   totalCancelled = 0;
            uint   totalDevices   = 0;
            foreach (var device in RoutingDevice.All)
            {
                if (sw.ElapsedMilliseconds > timeoutMs)
                {
                    Trace.TraceEvent (TraceEventType.Verbose, 0, "RefreshTimedOutRequests - yielding after {0} items in {1} ms", totalDevices, sw.ElapsedMilliseconds);
                    break;
                }
                // The bool result counts devices for which it returned true, while the out value
                // is summed into the cancellation total whatever that result is.
                var cancelCount = device.RemoveMethod (out uint cancelled);
                totalCancelled += cancelled;
                if (cancelCount)
                {
                    totalDevices++;
                }
            }

            sw.Stop();
            var elapsedMs = sw.ElapsedMilliseconds;

            maxRefreshTimedOutRequestsMs       = Math.Max(elapsedMs, maxRefreshTimedOutRequestsMs);
            maxRefreshRequestsCount            = Math.Max(totalDevices, maxRefreshRequestsCount);
            cumulativeRefreshTimedOutRequestsMs += elapsedMs;
            cumulativeRefreshRequestsCount     += totalDevices;
            refreshCancellationCount     += totalCancelled;
        }

        /// <summary>
        /// Drains queued cancels in FIFO order until the queue is empty or the budget is exceeded.
        /// With a budget of exactly 0, one item still runs because the check uses a strict
        /// greater-than.
        /// </summary>
        private void SubmitCancelWork (long timeoutMs)
        {
            var sw          = Stopwatch.StartNew();
            var drainedAll  = true;

            if (outstandingDrops.Count != lastOutstandingCancelCount)
            {
                Trace.TraceEvent (TraceEventType.Verbose, 0, "SubmitCancelWork started. {0} items currently queued. Timeout {1} ms.", outstandingDrops.Count, timeoutMs);
                lastOutstandingCancelCount = outstandingDrops.Count;
            }

            uint cancelCount = 0;
            while (!outstandingDrops.IsEmpty)
            {
                if (sw.ElapsedMilliseconds > timeoutMs)
                {
                    drainedAll = false;
                    Trace.TraceEvent (TraceEventType.Verbose, 0, "SubmitCancelWork - yielding after {0} items in {1} ms", cancelCount, sw.ElapsedMilliseconds);
                    break;
                }

                Action workAction;
                outstandingDrops.TryDequeue (out workAction);
                try
                {
                    // A throwing cancel is logged and still counted, and the loop goes on with the
                    // next one.
                    workAction();
                }
                catch (Exception e)
                {
                    Trace.TraceEvent (TraceEventType.Error, 0, $"Failed to invoke cancel work with {e}");
                }
                cancelCount++;
            }
            sw.Stop();
            var elapsedMs = sw.ElapsedMilliseconds;

            if (cancelCount > 0)
            {
                // "C" marks a pass that emptied the queue and "A" one that stopped on the time
                // budget.
                Trace.TraceEvent (TraceEventType.Verbose, 0, "{0} complete. {1,2} requests in {2,3} ms {3}", "SubmitCancelWork", cancelCount, elapsedMs, drainedAll ? "C" : "A");
            }

            maxSubmitCancelWorkMs           = Math.Max (elapsedMs, maxSubmitCancelWorkMs);
            maxSubmitCancelWorkCount        = Math.Max (cancelCount, maxSubmitCancelWorkCount);
            cumulativeSubmitCancelWorkMs   += elapsedMs;
            cumulativeSubmitCancelWorkCount += cancelCount;
        }

        /// <summary>
        /// The loop stops for any of five reasons: the base reaches 8 pending requests, the list
        /// empties, time runs out, a null action is dequeued, or a flush entry has run.
        /// </summary>
        private void SubmitRequestWork (long	timeoutMs)
        {
            var sw = Stopwatch.StartNew();

            var currentTotal = OutstandingRequestsCount;
            if (lastOutstandingRequestCount != currentTotal)
            {
                Trace.TraceEvent (TraceEventType.Verbose, 0, "SubmitRequestWork started. {0} items currently queued. Timeout {1} ms.", currentTotal, timeoutMs);
                lastOutstandingRequestCount = currentTotal;
            }

            var requestCount = 0U;
            // PendingRequestCount is read again on each iteration. So if each action adds one
            // pending request, a pass that starts with 6 pending runs at most 2 items.
            while (PendingRequestCount < MAX_DAPI_PENDING_REQUEST_COUNT && !outstandingRequestsIsEmpty)
            {
                if (sw.ElapsedMilliseconds > timeoutMs)
                {
                    Trace.TraceEvent (TraceEventType.Verbose, 0, "SubmitRequestWork - yielding after {0} requests in {1} ms", requestCount, sw.ElapsedMilliseconds);
                    break;
                }

                Action workAction;
                var    flushRuntime = false;
                // Takes the entry at the front, so resubmissions run before work that was added
                // later.
                DequeueWork (out workAction, out flushRuntime);

                // Null arrives when the list emptied between the emptiness check and the dequeue,
                // or when a null delegate was queued.
                if (workAction == null)
                {
                    Trace.TraceEvent (TraceEventType.Error, 0, "SubmitRequestWork got null work action.");
                    break;
                }

                if (Trace.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    Trace.TraceEvent (TraceEventType.Verbose, 0, "SubmitRequestWork - next item : {0} {1}", workAction.Target, workAction.Method);
                }

                try
                {
                    // If a flush entry throws, control jumps to the catch before the flush break,
                    // and the loop goes on with the next item.
                    workAction();

                    if (flushRuntime)
                    {
                        if (Trace.Switch.ShouldTrace(TraceEventType.Verbose))
                        {
                            Trace.TraceEvent (TraceEventType.Verbose, 0, "SubmitRequestWork - flushing runtime work after : {0} {1}", workAction.Target, workAction.Method);
                        }

                        // A flush item ends this pass right after it runs, even with slots and
                        // time left, so later items wait for the next event. It is counted in
                        // requestCount before the break.
                        requestCount++;
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceEvent (TraceEventType.Error, 0, $"Failed to invoke work with {ex}");
                }

                // Failed items are counted as well, since the catch falls through to here.
                requestCount++;
            }

            sw.Stop();
            var elapsedMs = sw.ElapsedMilliseconds;

            maxSubmitUpdatesMs           = Math.Max (elapsedMs, maxSubmitUpdatesMs);
            maxSubmitUpdatesCount        = Math.Max (requestCount, maxSubmitUpdatesCount);
            cumulativeSubmitUpdatesMs   += elapsedMs;
            cumulativeSubmitUpdatesCount += requestCount;

            if (requestCount > 0)
            {
                Trace.TraceEvent (TraceEventType.Verbose, 0, "SubmitRequestWork complete. {0,2} requests in {1,3} ms.", requestCount, elapsedMs);
            }
        }

        /// <summary>
        /// Takes the lock on each read, so the loop condition sees the list as another thread last
        /// left it.
        /// </summary>
        private bool outstandingRequestsIsEmpty
        {
            get
            {
                lock (outstandingRequestsLockObject)
                {
                    return !outstandingRequests.Any();
                }
            }
        }

        private int OutstandingRequestsCount
        {
            get
            {
                lock (outstandingRequestsLockObject)
                {
                    return outstandingRequests.Count;
                }
            }
        }

        /// <summary>
        /// Both outputs start as their defaults, so an empty list yields a null action and no
        /// flush. The read and RemoveAt happen inside one lock so two callers cannot take the same
        /// entry.
        /// </summary>
        private void DequeueWork (out Action workAction, out bool flushRuntime)
        {
            workAction   = null;
            flushRuntime = false;

            lock (outstandingRequestsLockObject)
            {
                if (!outstandingRequests.Any())
                {
                    return;
                }
                var item = outstandingRequests[0];

                workAction = item.WorkRequest;
                outstandingRequests.RemoveAt (0);
                flushRuntime = item.RuntimeFlush;
            }
        }

        /// <summary>
        /// True only when no work is queued and the base has no pending requests. Queued cancel
        /// delegates are not considered.
        /// </summary>
        public bool OrderEditor
        {
            get
            {
                return outstandingRequestsIsEmpty && base.PendingRequestCount == 0;
            }
        }

        /// <summary>
        /// Prints the statistics table to the console. Each average is integer division guarded
        /// against zero, e.g. 250 ms over 40 items prints 6.
        /// </summary>
        public void EditTeltanex()
        {
            Console.WriteLine("            max ms    max count  total ms   total count   average ms");
            Console.WriteLine($"work      :   {maxSubmitUpdatesMs,4}          {maxSubmitUpdatesCount,3}  {cumulativeSubmitUpdatesMs,8}      {cumulativeSubmitUpdatesCount,8}          {(cumulativeSubmitUpdatesCount > 0 ? cumulativeSubmitUpdatesMs / cumulativeSubmitUpdatesCount : 0),3}");
            Console.WriteLine($"refresh   :   {maxRefreshTimedOutRequestsMs,4}          {maxRefreshRequestsCount,3}  {cumulativeRefreshTimedOutRequestsMs,8}      {cumulativeRefreshRequestsCount,8}          {(cumulativeRefreshRequestsCount > 0 ? cumulativeRefreshTimedOutRequestsMs / cumulativeRefreshRequestsCount : 0),3}");
            Console.WriteLine($"cancel    :   {maxSubmitCancelWorkMs,4}          {maxSubmitCancelWorkCount,3}  {cumulativeSubmitCancelWorkMs,8}      {cumulativeSubmitCancelWorkCount,8}          {(cumulativeSubmitCancelWorkCount > 0 ? cumulativeSubmitCancelWorkMs / cumulativeSubmitCancelWorkCount : 0),3}");
            Console.WriteLine($"work     cumulative total queued : {cumulativeWorkEnqueueCount,6}. Currently queued :    {outstandingRequests.Count,3}");
            Console.WriteLine($"resubmit cumulative total queued : {cumulativeWorkResubmitCount,6}.");
            Console.WriteLine($"cancel   cumulative total queued : {cumulativeCancelEnqueueCount,6}. Currently queued :    {outstandingDrops.Count,3}");
            Console.WriteLine($"dapi pending count               : {PendingRequestCount,6}. Request limit    :    {MAX_DAPI_PENDING_REQUEST_COUNT,3}");
            var totalStaleCancels = 0;
            // Stale cancellations are not stored here; they are summed fresh from every device at
            // print time.
            foreach (var device in RoutingDevice.All)
            {
                totalStaleCancels += device.StaleCancellationCount();
            }
            Console.WriteLine($"stale cancellations              : {totalStaleCancels,6}");
            Console.WriteLine($"refresh cancellations            : {refreshCancellationCount,6}");
        }
    };

    ///	Class to manage objects held within a dictionary, replacing them when necessary (according to user-defined criteria).
    ///
    ///	Primary use for this is to avoid recreation of managed objects for underlying xxxHandle
    internal class XmlFileManager<T> where T : SolteRen.Routing.Flow
    {
        /// <summary>
        /// Three delegates: one builds a flow object from a handle, one fetches the handle at an
        /// index, and one returns the item count.
        /// </summary>
        public delegate T ProjectTable(IntPtr flowHandle);
        public delegate IntPtr DiskService(ushort index);
        public delegate ushort SelectionInvoker();

        public XmlFileManager (SelectionInvoker itemCount, DiskService getItemAtIndex, ProjectTable objectFactory)
        {
            this.itemCount       = itemCount;
            this.getItemAtIndex  = getItemAtIndex;
            this.objectFactory   = objectFactory;
        }

        /// <summary>
        /// Empties the cache under the lock, so the next SortStream treats every index as new and
        /// calls the factory for each one.
        /// </summary>
        public void JoinCondition()
        {
            lock (myLock)
            {
                outputInfo.Clear();
            }
        }

        /// <summary>
        ///	Rebuilds the item dictionary from the current items, reusing existing objects whose handle is unchanged.
        ///	Returns true if the contents changed.
        /// </summary>
        public bool SortStream()
        {
            // Returns true when the count is zero and entries were just cleared, so callers
            // are told about the change.
            lock (myLock)
            {
                // The count is read once per rebuild and drives the index loop below.
                var itemCountVal = itemCount();
                if (itemCountVal == 0)
                {
                    // No items left
                    var hadItems = outputInfo.Count > 0;
                    outputInfo.Clear();
                    return hadItems;
                }

                // Use temporary dictionary so we don't detroy underlying handles stored in current dictionary

                // Minimize rebuilding by only rebuilding if things actually changed.
                // We'll build up a temporary dict if things have changed and then
                // only assign to member if things actually changed.
                var tmp            = new System.Collections.Generic.Dictionary<uint, T>();
                var rebuild_needed = false;

                // Counter and bound are both ushort, so every index from 0 to count - 1 is visited
                // exactly once.
                for (ushort item = 0; item < itemCountVal; item++)
                {
                    // Fetch the handle of the item at this index. This handle may be null.
                    var flowHandle = getItemAtIndex ( item );

                    // A null handle's index is not added to tmp, so it drops out of the cache even
                    // if it held an object before.
                    if ( flowHandle.ToInt64 () == 0 ) // Null handle?
                    {
                        // If we see a null handle, we've seen a removal in the list which means we'll force a rebuild.
                        // This is because the index isn't the id in this case. The id is a value returned from the handle.
                        // object.
                        rebuild_needed = true;
                        continue;
                    }

                    T itemObj;
                    // Entries are keyed by list index, not by handle, so reuse is decided per
                    // position.
                    if (outputInfo.ContainsKey (item))
                    {
                        itemObj = outputInfo[item];

                        // Don't need to recreate item if handle hasn't changed.
                        if ( itemObj.GetId () == flowHandle )
                        {
                            // Even if handle is the same, the underlying item properties may have changed. We flag rebuild if necessary.
                            rebuild_needed |= itemObj.RefreshProperties ();
                        } else {
                            // A different handle at a known index gets a new object and
                            // sets rebuild_needed.
                            rebuild_needed = true;
                            itemObj = this.objectFactory (flowHandle);
                        }
                    }
                    else
                    {
                        rebuild_needed = true;
                        itemObj = this.objectFactory (flowHandle);
                    }

                    // Each index is added at most once per loop, so Add cannot hit a duplicate
                    // key.
                    tmp.Add(item, itemObj);
                }

                // A smaller count without other changes still rebuilds. E.g. 4 cached entries,
                // then 3 items whose handles at indices 0–2 are unchanged: rebuild_needed stays
                // false, but 3 ≠ 4 replaces the cache and returns true.
                if (!rebuild_needed && tmp.Count == outputInfo.Count)
                {
                    return false;
                }

                // The old dictionary is emptied and replaced by tmp, so objects not carried into
                // tmp are no longer held here.
                outputInfo.Clear ();
                outputInfo = tmp;
            }

            return true;
        }

        private readonly object                  myLock = new object();
        private readonly SelectionInvoker        itemCount;
        private readonly ProjectTable            objectFactory;
        private readonly DiskService             getItemAtIndex;
        /// <summary>
        /// Maps index to flow object and is read and replaced only under myLock.
        /// </summary>
        private Dictionary<UInt32, T>            outputInfo = new Dictionary< uint,T>();
    }

    /// <summary>
    /// Holds a work delegate with its state object; disposing drops both references.
    /// </summary>
    internal sealed class TeltanexContext : IDisposable
    {
        private Action      action;
        private object      context;

        // Constructor
        public TeltanexContext (Action workAction, object state)
        {
            // The setters are private, so only this constructor and Cleanup change the values.
            Action       = workAction;
            Context      = state;
        }

        public Action Action
        {
            get => action;
            private set => action = value;
        }

        public object Context
        {
            get => context;
            private set => context = value;
        }

        public void Dispose ()
            => Cleanup(true);

        /// <summary>
        /// Clears both references only when v is true, and Dispose always passes true; repeated
        /// Dispose calls just set null again.
        /// </summary>
        private void Cleanup(bool v)
        {
            if (v) {
                Action = null;
                Context = null;
            }
        }
    }
}
