/*
 * Turns callbacks from the base browser's backend threads into queued work items that a dedicated
 * activity thread replays, in arrival order, as the public node and network events. Start creates
 * that thread and Stop ends it by cancelling its token. Per node, the browser keeps a tracked
 * network status under a lock. The first status seen is reported at once; later changes are held
 * by one-shot timers (15 s for Offline by default, 1 s for any other status) before
 * NodeNetworkStatusChanged is raised. Rediscover, restart and reconfirm requests go into a
 * separate action queue, which the runtime drains in time-limited slices through ProcessQueuedWork
 * after HasQueuedWork reports pending actions. Disposal runs on the runtime thread, or is handed
 * to the runtime from any other thread.
 */
using SolteRen.Browsing;
using SolteRen.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Device = SolteRen.Browsing.Device;
using DapiEnvironment = SolteRen.DapiEnvironment;

namespace PRIRORA.DanteDotNet.Browsing
{
    /// <summary>
    /// A network browser for Dante devices and SDPs. Call <see cref="Start(int[])"/> to begin browsing.
    /// To receive notifications when nodes are added, removed or modified, subscribe to the NodeAdded, etc. events.
    /// A BlockingCollection is used to store and process the events and timed events are also generated
    ///     at suitable intervals when a node's network status changes.
    /// </summary>
    public sealed class Browser : SolteRen.Browsing.Browser
    {
        /// <summary>
        /// Runtime that drains the action queue and decides where disposal happens; it is set once
        /// in the constructor.
        /// </summary>
        private readonly DanteRuntime DanteRuntime;
        /// <summary>
        /// Kinds of work item passed from the callbacks to the activity thread; PingFailed comes
        /// from ReportDevicePingResult rather than from the base browser.
        /// </summary>
        internal enum WorkItemEvent
        {
            NodeAdded,
            NodeModified,
            NodeRemoved,
            NetworkChanged,
            PingFailed
        }

        /// <summary>
        /// Immutable pairing of an event kind with its node; Node is null for NetworkChanged items.
        /// </summary>
        private class WorkItem
        {
            private readonly WorkItemEvent _event;
            private readonly NetworkNode _node;

            public WorkItem(WorkItemEvent workItemEvent, NetworkNode node)
            {
                _event = workItemEvent;
                _node = node;
            }

            public WorkItemEvent Event => _event;
            public NetworkNode Node => _node;
        }

        /// <summary>
        /// Per-node tracking record: NodeNetworkStatus is the latest status observed,
        /// NodeNetworkStatusRaised is the last status reported to subscribers, and DeferTimer is
        /// non-null while a change waits out its debounce delay.
        /// </summary>
        private class NodeNetworkTracking
        {
            private NetworkNode _networkNode;
            private NodeNetworkStatus _nodeNetworkStatus;
            /// <summary>
            /// GetNetworkNodeNetworkStatus reads this value, so callers see the same debounced
            /// status that the events report.
            /// </summary>
            private NodeNetworkStatus _nodeNetworkStatusRaised;
            private Timer _deferTimer;

            public NetworkNode NetworkNode { get => _networkNode; set => _networkNode = value; }
            public NodeNetworkStatus NodeNetworkStatus { get => _nodeNetworkStatus; set => _nodeNetworkStatus = value; }

            public NodeNetworkStatus NodeNetworkStatusRaised { get => _nodeNetworkStatusRaised; set => _nodeNetworkStatusRaised = value; }
            public Timer DeferTimer { get => _deferTimer; set => _deferTimer = value; }
        }

        private const int ONLINE_NOTIFY_DEBOUNCE_MS = 1000;
        private const int OFFLINE_NOTIFY_DEBOUNCE_MS = 15000;
        /// <summary>
        /// Used as the offline debounce delay only when the network interface availability changes,
        /// so those transitions to Offline wait 60 s instead of 15 s.
        /// </summary>
        private const int PING_FORCE_ONLINE_CLEAR_MS = 60000;

        /// <summary>
        /// Backing the collection with a ConcurrentQueue keeps items first-in first-out; the
        /// base-browser handlers and ReportDevicePingResult add items, and only the activity thread
        /// takes them.
        /// </summary>
        private readonly BlockingCollection<WorkItem> _workItemQueue = new BlockingCollection<WorkItem>(new ConcurrentQueue<WorkItem>());
        private static readonly SeverityTraceSource _trace;
        private Thread _browserActivityThread;
        /// <summary>
        /// Volatile because Stop clears the flag on one thread while the activity loop reads it on
        /// another.
        /// </summary>
        private volatile bool _isStarted = false;
        /// <summary>
        /// Decides whether a node that cannot be reached counts as Offline (network up) or Unknown
        /// (network down); it is updated only by the interface availability handler.
        /// </summary>
        private bool _networkAvailable;
        /// <summary>
        /// Stop cancels this source to end the activity thread's blocking wait; Start replaces a
        /// cancelled source before browsing again.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Keyed by NetworkNodeId and locked on itself, because the activity thread, timer
        /// callbacks, domain changes and interface changes all read or update it.
        /// </summary>
        private readonly Dictionary<uint, NodeNetworkTracking> _nodeNetworkTracking = new Dictionary<uint, NodeNetworkTracking>();

        /// <summary>
        /// Restarted at the start of every ProcessQueuedWork call to measure that call's time
        /// budget.
        /// </summary>
        private readonly Stopwatch _workStopwatch = new Stopwatch();

        /// <summary>
        /// One trace source at Information level serves every instance and is also handed to the
        /// base class through SetTrace.
        /// </summary>
        static Browser()
        {
            _trace = new SeverityTraceSource("Browser", SourceLevels.Information);
            SetTrace(_trace);
        }

        // Work queue for requests like rediscover and restart.
        //   The queued requests are processed by the runtime rather than in the event handlers.
        private readonly ConcurrentQueue<Action> _workQueue = new ConcurrentQueue<Action>();
        /// <summary>
        /// Runs queued actions until the queue is empty or the time budget is spent. The budget is
        /// checked before each action, so an action that has started always finishes. With a 10 ms
        /// budget and 4 ms actions, the check sees 0, 4 and 8 ms and runs three actions, then sees
        /// 12 ms and yields. An action that throws is logged and counted, and the loop moves on to
        /// the next action.
        /// </summary>
        private bool ProcessQueuedWork(uint maxDurationMs)
        {
            _workStopwatch.Restart();

            bool isIdle = true;
            uint requestsProcessed = 0;
            while (HasQueuedWork())
            {
                if (_workStopwatch.ElapsedMilliseconds > maxDurationMs)
                {
                    isIdle = false;
                    _trace.TraceEvent(TraceEventType.Verbose, 0,
                        "ProcessQueuedWork - yielding after {0} requests in {1} ms", requestsProcessed, _workStopwatch.ElapsedMilliseconds);
                    break;
                }

                // A failed dequeue or a null action ends this slice instead of looping; anything
                // still queued waits for the next call.
                if (!_workQueue.TryDequeue(out Action action) || action == null)
                {
                    _trace.TraceEvent(TraceEventType.Error, 0, "Unable to dequeue work action.");
                    break;
                }

                try
                {
                    action.Invoke();
                }
                catch (Exception e)
                {
                    _trace.TraceEvent(TraceEventType.Error, 0,
                        $"Failed to invoke work action with {e}");
                }

                requestsProcessed++;
            }

            _workStopwatch.Stop();
            if (requestsProcessed > 0)
            {
                long elapsedMilliseconds = _workStopwatch.ElapsedMilliseconds;
                // The trailing marker is C when the loop ended without using up the budget and A
                // when it yielded with work left.
                _trace.TraceEvent(TraceEventType.Verbose, 0,
                    "ProcessQueuedWork ended. {0,2} requests in {1,3} ms {2}", requestsProcessed, elapsedMilliseconds,
                    isIdle ? "C" : "A");
            }

            // The result is true whether the queue was drained or the slice yielded early.
            return true;
        }

        /// <summary>
        /// A device that is invalidated or has lost contact gets the no-contact status; one in
        /// contact is Online; otherwise it stays Unknown. An SDP is Online unless invalidated. Any
        /// other node type is Unknown and logs a warning. Example: a device that lost contact while
        /// the interface is unplugged maps to Unknown, not Offline.
        /// </summary>
        private NodeNetworkStatus GetNodeNetworkStatus(NetworkNode node)
        {
            NodeNetworkStatus nodeNetworkStatus = NodeNetworkStatus.Unknown;

            if (node is Device device)
            {
                if (device.IsInvalidated || device.LostContact)
                    nodeNetworkStatus = GetNoContactNodeNetworkStatus();
                else if (device.InContact)
                    nodeNetworkStatus = NodeNetworkStatus.Online;
            }
            else if (node is Sdp sdp)
            {
                nodeNetworkStatus = sdp.IsInvalidated ? GetNoContactNodeNetworkStatus() : NodeNetworkStatus.Online;
            }

            if(nodeNetworkStatus == NodeNetworkStatus.Unknown)
                _trace.TraceEvent(TraceEventType.Warning, 0, "Unable to determine network status for {0}", node);

            return nodeNetworkStatus;
        }

        /// <summary>
        /// When no network interface is available, failing to reach a node says nothing about the
        /// node itself, so its status is Unknown rather than Offline.
        /// </summary>
        private NodeNetworkStatus GetNoContactNodeNetworkStatus()
        {
            return _networkAvailable ? NodeNetworkStatus.Offline : NodeNetworkStatus.Unknown;
        }

        /// <summary>
        /// Reads the plugged-in state before subscribing to its changes, then registers
        /// ProcessQueuedWork under the Browser work type and HasQueuedWork with the runtime.
        /// </summary>
        public Browser(DapiEnvironment dapiEnvironment, bool browseForSdps, DanteRuntime danteRuntime) : base(dapiEnvironment, browseForSdps)
        {
            PriroraAssert.Assert(dapiEnvironment != null, "dapiEnvironment != null");


            // Local time at construction; it does not change afterwards.
            BuildTime = DateTime.Now;

            _networkAvailable = DanteAPI.NetworkInterfaceManager.PluggedIn;
            DanteAPI.NetworkInterfaceManager.PluggedInChanged += OnNetworkInterfaceAvailabilityChanged;

            DanteRuntime = danteRuntime;

            DanteRuntime.RegisterProcessWork(DanteRuntime.WorkType.Browser, ProcessQueuedWork);
            DanteRuntime.RegisterWorkIsAvailableCallback(HasQueuedWork);
        }

        private bool HasQueuedWork() => !_workQueue.IsEmpty;

        /// <summary>
        /// Each read builds a new snapshot that copies the four counters at that moment.
        /// </summary>
        public ActivitySnapshot ActivitySnapshot
        {
            get
            {
                return new ActivitySnapshot
                {
                    NetworkChangeCount = NetworkChangeCount,
                    NodeAdditionCount = NodeAdditionCount,
                    NodeModificationCount = NodeModificationCount,
                    NodeRemovalCount = NodeRemovalCount
                };
            }
        }

        public DateTime BuildTime { get; }

        #region Statistics

        /// <summary>
        /// These counters go up when a base-browser callback queues its work item, not when the
        /// matching public event is raised.
        /// </summary>
        public uint NetworkChangeCount { get; private set; } = 0;
        public uint NodeAdditionCount { get; private set; } = 0;
        public uint NodeModificationCount { get; private set; } = 0;
        public uint NodeRemovalCount { get; private set; } = 0;
        /// <summary>
        /// Computed on each read from the three node counters.
        /// </summary>
        public uint NodeChangeCount => NodeAdditionCount + NodeModificationCount + NodeRemovalCount;

        #endregion

        #region Event handlers related

        public event EventHandler NetworkChanged;
        public event EventHandler<NodeEventArgs> NodeAdded;
        public event EventHandler<NodeEventArgs> NodeModified;
        public event EventHandler<NodeEventArgs> NodeRemoved;
        /// <summary>
        /// Raised from several threads: the activity thread, timer callbacks, and whichever thread
        /// calls HandleDomainChanging.
        /// </summary>
        public event EventHandler<NodeNetworkStatusEventArgs> NodeNetworkStatusChanged;

        /// <summary>
        /// The devices the browser currently holds as valid.
        /// </summary>
        public IEnumerable<Device> AllValidDevices => Device.GetAllValidDevices();

        /// <summary>
        /// Finds the device by browsed name; an unknown name gives Unknown, otherwise the device's
        /// tracked status is returned.
        /// </summary>
        public NodeNetworkStatus GetDeviceNetworkStatus(string browsedName)
        {
            Device deviceWithBrowsedName = DeviceExtensions.GetDevice(browsedName);

            if (deviceWithBrowsedName != null)
                return GetNetworkNodeNetworkStatus(deviceWithBrowsedName);

            return NodeNetworkStatus.Unknown;
        }

        /// <summary>
        /// Returns the last status raised to subscribers, not the latest one observed, and Unknown
        /// for a node never tracked. A removal updates the entry instead of deleting it, so removed
        /// nodes still return their raised status.
        /// </summary>
        public NodeNetworkStatus GetNetworkNodeNetworkStatus(NetworkNode networkNode)
        {
            NodeNetworkStatus nodeNetworkStatus;

            lock (_nodeNetworkTracking)
            {
                if (_nodeNetworkTracking.TryGetValue(networkNode.NetworkNodeId, out NodeNetworkTracking currentRecord))
                {
                    nodeNetworkStatus = currentRecord.NodeNetworkStatusRaised;
                }
                else
                    nodeNetworkStatus = NodeNetworkStatus.Unknown;
            }

            return nodeNetworkStatus;
        }

        #endregion

        #region Start/Stop

        /// <summary>
        /// Starts the base browser first; if that fails, nothing else changes. A second call while
        /// already started logs an error but still returns true.
        /// </summary>
        public override bool Start(int[] networkInterfaceIndices)
        {
            if (!_isStarted)
            {
                if (!base.Start(networkInterfaceIndices))
                {
                    _trace.TraceEvent(TraceEventType.Error, 0, "Failed to start browsing.");
                    return false;
                }

                _isStarted = true;
                // A browser stopped before has cancelled its token; browsing again needs a fresh one.
                if (_cancellationTokenSource.IsCancellationRequested)
                    _cancellationTokenSource = new CancellationTokenSource();

                // A background thread, so it does not keep the process alive; it is registered
                // with ThreadManager before it starts.
                _browserActivityThread = new Thread(RunBrowserActivity) { IsBackground = true, Name = "Browser Activity Thread", Priority = ThreadPriority.Normal };
                ThreadManager.Add(_browserActivityThread);
                _browserActivityThread.Start();

                _trace.TraceEvent(TraceEventType.Information, 0, "Started browsing.");
            }
            else
                _trace.TraceEvent(TraceEventType.Error, 0, "Browsing already started.");

            return true;
        }

        /// <summary>
        /// Clearing the flag and cancelling the token ends the activity thread's blocking wait. The
        /// thread is not joined, only released. False is returned only when the base stop fails,
        /// and by then the flag is already cleared.
        /// </summary>
        public override bool Stop()
        {
            if (_isStarted)
            {
                _isStarted = false;

                _cancellationTokenSource.Cancel();
                _browserActivityThread = null;

                if (!base.Stop())
                {
                    _trace.TraceEvent(TraceEventType.Error, 0, "Failed to stop browsing.");
                    return false;
                }

                _trace.TraceEvent(TraceEventType.Information, 0, "Stopped browsing.");
            }

            return true;
        }

        #endregion

        #region Generate network activity

        /// <summary>
        /// These requests only queue a closure; the rediscover or restart runs later when the
        /// runtime calls ProcessQueuedWork, not on the caller's thread.
        /// </summary>
        public void RequestRediscover(RediscoverRequest rediscoverRequest) { _workQueue.Enqueue(() => Rediscover(rediscoverRequest)); }
        public void RequestRestart(RestartRequest restartRequest) { _workQueue.Enqueue(() => Restart(restartRequest)); }

        /// <summary>
        /// Only failures are acted on, and only when a device with the routing device's browsed
        /// name is found; the work item is then handled in order with the node events.
        /// </summary>
        public void ReportDevicePingResult(RoutingDevice routingDevice, bool success)
        {
            if (!success)
            {
                Device device = DeviceExtensions.GetDevice(routingDevice.Names.BrowsedName);
                if (device != null)
                {
                    _workItemQueue.Add(new WorkItem(WorkItemEvent.PingFailed, device));
                }
            }
        }

        public void RequestReconfirm(ReconfirmRequest reconfirmRequest) { _workQueue.Enqueue(() => Reconfirm(reconfirmRequest)); }

        #endregion


        #region Event handling

        /// <summary>
        /// Cancels every pending debounce timer and forces each tracked node to Offline. An event
        /// goes out only where the raised status was not already Offline; for example, a node
        /// raised as Online with a pending Unknown change is reported as Offline. The events are
        /// collected under the lock and raised after it is released.
        /// </summary>
        public void HandleDomainChanging()
        {
            _trace.TraceInformation("Domain is changing - flagging all nodes as offline.");

            var events = new List<NodeNetworkStatusEventArgs>();

            lock (_nodeNetworkTracking)
            {
                foreach (KeyValuePair<uint, NodeNetworkTracking> node in _nodeNetworkTracking)
                {
                    NodeNetworkTracking nodeTracking = node.Value;
                    if (nodeTracking.DeferTimer != null)
                    {
                        nodeTracking.DeferTimer.Dispose();
                        nodeTracking.DeferTimer = null;
                    }

                    if (nodeTracking.NodeNetworkStatus != NodeNetworkStatus.Offline)
                    {
                        nodeTracking.NodeNetworkStatus = NodeNetworkStatus.Offline;

                        if (nodeTracking.NodeNetworkStatusRaised != NodeNetworkStatus.Offline)
                        {
                            nodeTracking.NodeNetworkStatusRaised = NodeNetworkStatus.Offline;
                            events.Add(new NodeNetworkStatusEventArgs(nodeTracking.NetworkNode, NodeNetworkStatus.Offline));
                        }
                    }
                }
            }

            // Release NodeNetworkTracking lock before doing anything that might deadlock!
            foreach (NodeNetworkStatusEventArgs nodeNetworkStatusEvent in events)
            {
                _trace.TraceEvent(TraceEventType.Information, 0, "Raising event for node {0} {1}", nodeNetworkStatusEvent.NetworkNode, nodeNetworkStatusEvent.NodeNetworkStatus);
                RaiseNodeNetworkStatusChangedForThreadSafety(nodeNetworkStatusEvent);
            }
        }

        #endregion

        #region Handlers for base browser events (backend threads)

        /// <summary>
        /// Each backend callback only counts and queues, so subscriber code runs on the activity
        /// thread instead of blocking the base browser.
        /// </summary>
        protected override void OnNetworkChanged() { NetworkChangeCount++; _workItemQueue.Add(new WorkItem(WorkItemEvent.NetworkChanged, null)); }

        protected override void OnNodeAdded(NetworkNode node)
        {
            NodeAdditionCount++;
            _workItemQueue.Add(new WorkItem(WorkItemEvent.NodeAdded, node));
        }

        protected override void OnNodeModified(NetworkNode node)
        {
            NodeModificationCount++;
            _workItemQueue.Add(new WorkItem(WorkItemEvent.NodeModified, node));
        }

        protected override void OnNodeRemoved(NetworkNode node)
        {
            NodeRemovalCount++;
            _workItemQueue.Add(new WorkItem(WorkItemEvent.NodeRemoved, node));
        }

        #endregion

        #region Browser-side event handling (network activity)

        /// <summary>
        /// The inner catch logs a failure and keeps the loop running unless the process is set to
        /// terminate on unhandled exceptions. The flag and shutdown checks run only after the
        /// consuming enumeration ends, for example on cancellation.
        /// </summary>
        private void RunBrowserActivity()
        {
            ThreadManager.Add();
            try
            {

                while (_isStarted && !LifetimeManagement.ApplicationIsShuttingDown)
                {
                    try
                    {
                        foreach (WorkItem workItem in _workItemQueue.GetConsumingEnumerable(_cancellationTokenSource.Token))
                        {
                            ProcessWorkItem(workItem);
                        }
                    }
                    catch (Exception e)
                    {
                        _trace.TraceEvent(TraceEventType.Error, 0, "BrowserActivityThread encountered exception: {0}", e);

                        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                            throw;
                    }
                }
            }
            catch (Exception e)
            {
                _trace.TraceEvent(TraceEventType.Critical, 0, "BrowserActivityThread exiting with exception: {0}", e);

                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
        }

        /// <summary>
        /// Subscribers receive NodeAdded or NodeModified before the node's status is updated, so
        /// the first NodeNetworkStatusChanged for a new node comes after its NodeAdded.
        /// </summary>
        private void ProcessWorkItem(WorkItem workItem)
        {
            NetworkNode node = workItem.Node;

            switch (workItem.Event)
            {
                case WorkItemEvent.NodeAdded:
                    Trace.TraceEvent(TraceEventType.Information, 0, $"NodeAdded: {node}");
                    NodeAdded?.Invoke(this, new NodeEventArgs(node));
                    UpdateNodeNetworkStatus(node, GetNodeNetworkStatus(node));
                    break;

                case WorkItemEvent.NodeModified:
                    Trace.TraceEvent(TraceEventType.Information, 0, $"NodeModified: {node}");
                    NodeModified?.Invoke(this, new NodeEventArgs(node));
                    UpdateNodeNetworkStatus(node, GetNodeNetworkStatus(node));
                    break;

                case WorkItemEvent.NodeRemoved:
                    Trace.TraceEvent(TraceEventType.Information, 0, $"NodeRemoved: {node}");
                    NodeRemoved?.Invoke(this, new NodeEventArgs(node));
                    // A removed node takes the no-contact status: Offline when the network is
                    // available, Unknown when it is not, after the usual debounce.
                    UpdateNodeNetworkStatus(node, GetNoContactNodeNetworkStatus());
                    break;

                case WorkItemEvent.NetworkChanged:
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "NetworkChanged");
                    NetworkChanged?.Invoke(this, EventArgs.Empty);
                    break;
                case WorkItemEvent.PingFailed:
                    Trace.TraceEvent(TraceEventType.Information, 0, $"PingFailed: {node}");
                    // A failed ping leads to a reconfirm only in an unmanaged domain, and the
                    // reconfirm is queued by device name on the action queue.
                    if (node is Device device)
                    {
                        if (DanteAPI.DomainHandler.IsInUnmanagedDomain())
                        {
                            RequestReconfirm(new ReconfirmRequest(device.Name));
                        }
                    }
                    break;
            }
        }
        #endregion

        /// <summary>
        /// The first status seen for a node is stored as both observed and raised and reported at
        /// once. A different later status replaces any pending timer and starts a new one. A repeat
        /// of the latest status changes nothing. Example: a node raised as Online goes Offline at 0
        /// s and starts a 15 s timer; it comes back Online at 5 s, so a 1 s timer replaces it, and
        /// when that timer fires the raised status already matches, so no event is raised.
        /// </summary>
        private void UpdateNodeNetworkStatus(NetworkNode node, NodeNetworkStatus status, int offlineDebounceMs = OFFLINE_NOTIFY_DEBOUNCE_MS)
        {
            bool raiseEvent = false;
            lock (_nodeNetworkTracking)
            {
                if (!_nodeNetworkTracking.TryGetValue(node.NetworkNodeId, out NodeNetworkTracking nodeTracking))
                {
                    _trace.TraceEvent(TraceEventType.Verbose, 0, "Initialising {0} network status with {1}", node, status);
                    nodeTracking = new NodeNetworkTracking
                    {
                        NetworkNode = node,
                        NodeNetworkStatus = status,
                        NodeNetworkStatusRaised = status,
                        DeferTimer = null
                    };

                    _nodeNetworkTracking.Add(node.NetworkNodeId, nodeTracking);

                    raiseEvent = true;
                }
                else if (status != nodeTracking.NodeNetworkStatus)
                {
                    // Update status
                    _trace.TraceEvent(TraceEventType.Verbose, 0, "Updating {0} network status with {1}", node, status);

                    // Dispose any timer
                    if (nodeTracking.DeferTimer != null)
                    {
                        nodeTracking.DeferTimer.Dispose();
                        nodeTracking.DeferTimer = null;
                    }

                    // Create timer to see if the status change persists
                    int dueTimeMs = status == NodeNetworkStatus.Offline ? offlineDebounceMs : ONLINE_NOTIFY_DEBOUNCE_MS;
                    // A one-shot timer (period Infinite) whose state is the boxed node id, which
                    // the callback unboxes to find the record.
                    nodeTracking.DeferTimer = new Timer(ApplyNetworkNodeStatusCallback, node.NetworkNodeId, dueTimeMs, Timeout.Infinite); 
                    nodeTracking.NodeNetworkStatus = status;
                }
            }

            // The event is raised after the lock is released, so subscriber code does not run
            // while this method holds the tracking lock.
            if (raiseEvent)
            {
                _trace.TraceEvent(TraceEventType.Information, 0, "Raising event for {0} {1}", node, status);
                RaiseNodeNetworkStatusChangedForThreadSafety(new NodeNetworkStatusEventArgs(node, status));
            }
        }

        /// <summary>
        /// Runs on a timer thread. It acts only when the node is still tracked and still has a
        /// timer. It then disposes that timer and raises the latest observed status, but only if it
        /// differs from the status last raised.
        /// </summary>
        private void ApplyNetworkNodeStatusCallback(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("Browser.ApplyNetworkNodeStatusCallback");

                NetworkNode nodeToRaiseEvent = null;
                NodeNetworkStatus nodeNetworkStatus = NodeNetworkStatus.Unknown;
                lock (_nodeNetworkTracking)
                {
                    // Unboxes the NetworkNodeId passed as state when the timer was created.
                    uint nodeId = (uint)state;
                    if (_nodeNetworkTracking.TryGetValue(nodeId, out NodeNetworkTracking nodeTracking) && nodeTracking.DeferTimer != null)
                    {
                        nodeTracking.DeferTimer.Dispose();
                        nodeTracking.DeferTimer = null;

                        if (nodeTracking.NodeNetworkStatusRaised != nodeTracking.NodeNetworkStatus)
                        {
                            nodeToRaiseEvent = nodeTracking.NetworkNode;
                            nodeNetworkStatus = nodeTracking.NodeNetworkStatus;
                            nodeTracking.NodeNetworkStatusRaised = nodeTracking.NodeNetworkStatus;
                        }
                    }
                }

                if (nodeToRaiseEvent != null)
                {
                     _trace.TraceEvent(TraceEventType.Information, 0, "Raising event for {0} {1}", nodeToRaiseEvent, nodeNetworkStatus);
                    RaiseNodeNetworkStatusChangedForThreadSafety(new NodeNetworkStatusEventArgs(nodeToRaiseEvent, nodeNetworkStatus));
                }
            }
            catch (Exception e)
            {
                _trace.TraceEvent(TraceEventType.Error, 0, $"ApplyNetworkNodeStatusCallback failed with {e}");
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Ignores notifications that do not change availability. Otherwise it stores the new value
        /// first, so GetNoContactNodeNetworkStatus uses it, and then re-evaluates every tracked
        /// node with the 60 s offline delay. Example: when the network is unplugged, lost-contact
        /// nodes move to Unknown after 1 s. When it is plugged back in, they are reported Offline
        /// only if they stay unreachable for 60 s.
        /// </summary>
        private void OnNetworkInterfaceAvailabilityChanged(object sender, EventArgs e)
        {
            var networkChanged = DanteAPI.NetworkInterfaceManager.PluggedIn;
            if(networkChanged == _networkAvailable)
                return;

            _networkAvailable = networkChanged;
            _trace.TraceEvent(TraceEventType.Information, "Updating network node status due to Dante network connection availability change ({0})", (networkChanged ? "available" : "not available"));

            lock (_nodeNetworkTracking)
            {
                // UpdateNodeNetworkStatus takes the same lock again on this thread, which a
                // Monitor lock allows. Every node here is already tracked, so no dictionary entry
                // is added while it is being enumerated.
                foreach (NetworkNode node in _nodeNetworkTracking.Values.Select(s => s.NetworkNode))
                    UpdateNodeNetworkStatus(node, GetNodeNetworkStatus(node), PING_FORCE_ONLINE_CLEAR_MS);
            }
        }

        /// <summary>
        /// The null-conditional call reads the event field once, so an unsubscription between the
        /// check and the call cannot cause a null invocation.
        /// </summary>
        private void RaiseNodeNetworkStatusChangedForThreadSafety(NodeNetworkStatusEventArgs eventArgs)
        {
            NodeNetworkStatusChanged?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Dispose managed resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Off the runtime thread, the browser is handed to the runtime to dispose instead of
            // being disposed here.
            if (DanteRuntime.IsOnRuntimeThread())
            {
                try
                {
                    // Only a disposing call releases managed state; in both cases the base class
                    // is disposed afterwards.
                    if (disposing)
                    {
                        // Ensure no more notifications during shutdown
                        NetworkChanged = null;
                        // Clearing the event fields stops further node and network events from
                        // reaching subscribers during shutdown.
                        NodeAdded = null;
                        NodeModified = null;
                        NodeRemoved = null;

                        // Stop cancels the activity thread's wait before the queue and token
                        // source it uses are disposed.
                        Stop();

                        _workItemQueue?.Dispose();
                        _cancellationTokenSource?.Dispose();

                        // Unregistering stops the runtime from polling HasQueuedWork and calling
                        // ProcessQueuedWork on a disposed browser.
                        DanteRuntime.UnregisterWorkIsAvailableCallback(HasQueuedWork);
                        DanteRuntime.UnregisterProcessWork(DanteRuntime.WorkType.Browser);
                    }
                }
                finally
                {
                    // Runs even if the cleanup above throws, so the base browser is always
                    // disposed.
                    base.Dispose(disposing);
                }
            }
            else
                DanteRuntime.DisposeOnRuntimeThread(this);
        }
    }
}
