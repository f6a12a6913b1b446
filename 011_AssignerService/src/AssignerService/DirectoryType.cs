/*
 * Holds one connected client's state and queues outgoing elements (display values, prepare and
 * control info, expired handles, new-function notices) for that client. A nested Batcher groups
 * the elements into lists, and a background thread sends them through the callback channel's
 * ReturnBatch. Calls go in this order: the constructor first, which starts the sender thread, then
 * any number of add methods, then AttachNode, which deactivates the subscriber and stops the
 * thread. After AttachNode, add calls are only logged. The class also keeps a shared sequence
 * counter, a last-activity tick count, a cached callback version and send metrics that can be
 * dumped to the console.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.ServiceModel;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerService;

namespace AssignerService
{
    public class DirectoryType
    {
        /// <summary>
        /// Static, so all instances and the nested Batcher trace through one source.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("AssignerServiceSubscriberInfo", true);

        /// <summary>
        /// Holds the sender's high-water marks and running element total; Batcher guards its copy
        /// with syncLock.
        /// </summary>
        internal class MenuSerializer
        {
            public MenuSerializer() { }
            /// <summary>
            /// Copies all five properties, so Batcher.Metrics can hand out a snapshot taken under
            /// the lock instead of the live, changing object.
            /// </summary>
            public MenuSerializer(MenuSerializer other)
            {
                this.MaxBatchQueueDepth = other.MaxBatchQueueDepth;
                this.MaxTimeTakenForQueueSend = other.MaxTimeTakenForQueueSend;
                this.MaxTimeTakenForElemListSend = other.MaxTimeTakenForElemListSend;
                this.MaxTotalCount = other.MaxTotalCount;
                this.TotalElementCount = other.TotalElementCount;
            }

            public int MaxBatchQueueDepth { get; set; }
            public int MaxTimeTakenForQueueSend { get; set; }
            public int MaxTotalCount { get; set; }
            public int MaxTimeTakenForElemListSend { get; set; }
            public int TotalElementCount { get; set; }

            /// <summary>
            /// Covers only the queue depth and the two send times; MaxTotalCount and
            /// TotalElementCount are left out.
            /// </summary>
            public override string ToString()
            {
                return string.Format("Max queue depth={0}: max queue send time={1}ms: max elemList send time={2}ms",
                                    MaxBatchQueueDepth, MaxTimeTakenForQueueSend, MaxTimeTakenForElemListSend);
            }

            /// <summary>
            /// Writes each metric on its own console line after the prefix; BatchBuildIcon passes a
            /// deeper prefix so the lines nest under its own output.
            /// </summary>
            public void DisconnectAspect(string prefix)
            {
                Console.WriteLine("{0}Max queue depth {1} batches of items.", prefix, MaxBatchQueueDepth);
                Console.WriteLine("{0}Max total count {1} items.", prefix, MaxTotalCount);
                Console.WriteLine("{0}Max queue send time {1}ms.", prefix, MaxTimeTakenForQueueSend);
                Console.WriteLine("{0}Max elem list send time {1}.", prefix, MaxTimeTakenForElemListSend);
                Console.WriteLine("{0}Total elements sent {1}", prefix, TotalElementCount);
            }
        }

        /// <summary>
        /// Producer/consumer pair: AddToBatch runs on the caller's thread and fills currentBatch
        /// under syncLock, moving full lists to pendingBatches. BatchSender runs on its own thread,
        /// takes both under the lock and sends them outside it, so adds are not blocked by network
        /// time.
        /// </summary>
        private class Batcher
        {
            /// <summary>
            /// Used both as the element count at which the open batch is closed (100 elements) and
            /// as the millisecond send time above which a warning is traced.
            /// </summary>
            private const int ElemListSendWarningThresholdMs = 100;

            /// <summary>
            /// Null means no batch is open; AddToBatch creates it lazily, and the sender takes it
            /// and resets it to null.
            /// </summary>
            private List<AssignerBatchElem> currentBatch = null;
            /// <summary>
            /// Closed batches in FIFO order; the sender swaps in a fresh queue when it takes them,
            /// and Stop sets it to null.
            /// </summary>
            private Queue<List<AssignerBatchElem>> pendingBatches = new Queue<List<AssignerBatchElem>>();
            private readonly object syncLock = new object();
            /// <summary>
            /// Each Set releases one wait. Several Sets before the sender waits collapse into one
            /// wake, which loses nothing because the sender takes everything present.
            /// </summary>
            private readonly AutoResetEvent workAvailable = new AutoResetEvent(false);
            /// <summary>
            /// Set by the sender thread as it leaves its loop; Stop waits on it before tearing
            /// anything down.
            /// </summary>
            private readonly ManualResetEvent senderStopped = new ManualResetEvent(false);
            /// <summary>
            /// Cleared by Stop or by the sender after a failed send; once false, AddToBatch drops
            /// elements and the sender loop ends.
            /// </summary>
            private bool running = true;
            private readonly MenuSerializer metrics = new MenuSerializer();
            private readonly DirectoryType subscriber;

            /// <summary>
            /// Reads NavigateDialog and ConnectionData, so the subscriber's ConnectionData must
            /// already be set. The thread starts here, so the sender is waiting before the first
            /// AddToBatch. IsBackground keeps it from holding the process open.
            /// </summary>
            public Batcher(DirectoryType iSubscriberNInfo)
            {
                this.subscriber = iSubscriberNInfo;
                this.batcherId = iSubscriberNInfo.NavigateDialog + "|" + iSubscriberNInfo.ConnectionData.EndpointType;
                // now start up our worker thread...
                Thread backgroundWorker = new Thread(this.BatchSender)
                {
                    IsBackground = true,
                    Priority = ThreadPriority.Normal,
                    Name = string.Format("Assigner Output Batcher {0}", batcherId)
                };
                backgroundWorker.Start();
                ToolbarEventArgsServerLayout.UncheckMethod(backgroundWorker);
            }

            private readonly string batcherId;
            /// <summary>
            /// Appends the subscriber's instance id each time it is read; it is used only in trace
            /// text.
            /// </summary>
            private string BatcherName { get { return this.batcherId + "|" + this.subscriber.CopyEmulator; } }

            /// <summary>
            /// Takes syncLock so the copy never mixes values from before and after a RecordMetrics
            /// update.
            /// </summary>
            public MenuSerializer Metrics
            {
                get
                {
                    lock (this.syncLock)
                    {
                        return new MenuSerializer(this.metrics);
                    }
                }
            }

            /// <summary>
            /// The order matters. Clearing running and setting workAvailable wakes the sender so it
            /// can exit. Stop then blocks until senderStopped, so the collections are cleared only
            /// after the sender stops touching them. The events are disposed last because disposing
            /// them earlier would leave the sender's WaitOne or Set on a disposed handle.
            /// </summary>
            public void Stop()
            {
                this.running = false;
                this.workAvailable.Set();
                this.senderStopped.WaitOne();
                lock (this.syncLock)
                {
                    if (this.currentBatch != null) this.currentBatch.Clear();
                    this.currentBatch = null;
                    this.pendingBatches.Clear();
                    this.pendingBatches = null;
                }
                this.workAvailable.Dispose();
                this.senderStopped.Dispose();
            }

            /// <summary>
            /// Example: with 100 elements already open, the 101st call closes that list onto
            /// pendingBatches and starts a new one holding the new element. Every accepted element
            /// sets workAvailable, even when it only replaced an older one.
            /// </summary>
            public void AddToBatch(AssignerBatchElem newBatchElem)
            {
                if (this.running)
                {
                    lock (this.syncLock)
                    {
                        // Assign message to a batch...
                        // If current batch is full...
                        if (currentBatch != null && currentBatch.Count >= ElemListSendWarningThresholdMs)
                        {
                            pendingBatches.Enqueue(currentBatch);
                            currentBatch = null;
                        }
                        // Start batch if we haven't got one...
                        if (this.currentBatch == null)
                        {
                            this.currentBatch = new List<AssignerBatchElem>();
                        }
                        // if a timecode display update for the same function is already batched, replace it rather than add a new update!
                        ReturnProxyDisplayBatchElem newDispBatchElem = newBatchElem as ReturnProxyDisplayBatchElem;
                        bool updateInBatch = false;
                        // Only timecode display elements are merged. The search runs from the
                        // newest entry back and needs the same FunctionHandle and exactly the same
                        // Display type. Only the open batch is searched, so elements already in
                        // pendingBatches are never replaced.
                        if (newDispBatchElem != null && newDispBatchElem.Display is PRIRORA.NetworkTypes.TimecodeLib.TimecodeValueEventArgs)
                        {
                            for (int i = this.currentBatch.Count - 1; i >= 0; --i)
                            {
                                ReturnProxyDisplayBatchElem dispBatchElem = this.currentBatch[i] as ReturnProxyDisplayBatchElem;
                                if (dispBatchElem != null &&
                                    dispBatchElem.FunctionHandle == newDispBatchElem.FunctionHandle &&
                                    dispBatchElem.Display.GetType() == newDispBatchElem.Display.GetType())
                                {
                                    currentBatch[i] = newBatchElem;
                                    updateInBatch = true;
                                    // Ends the loop after the first, most recent match, so at most
                                    // one entry is replaced.
                                    i = -1;
                                }

                            }
                        }

                        if (!updateInBatch)
                        {
                            currentBatch.Add(newBatchElem);
                        }
                        this.workAvailable.Set();
                    }
                }
                else if (DirectoryType.TraceSource.Switch.ShouldTrace(TraceEventType.Error))
                {
                    // The element is dropped; it is traced only when the switch allows errors.
                    DirectoryType.TraceSource.TraceEvent(TraceEventType.Error, 0,
                        "AddToBatch: Call to add message to stopped batcher {0}", this.BatcherName);
                }
            }

            /// <summary>
            /// Each wake takes everything queued so far and sends it. The loop ends when running is
            /// false, and only then is senderStopped set.
            /// </summary>
            private void BatchSender()
            {
                ToolbarEventArgsServerLayout.UncheckMethod();

                while (this.running) // We should only terminate after the SenderShouldStop signal has been set.
                {
                    try
                    {
                        this.workAvailable.WaitOne(); // Don't start until we are signalled work is available.
                        // ... We will be signalled when termination is due.

                        // Even though we know work is available, it is possible that the queue will have been
                        // cleared by the main thread before we can get to it. Check for a clear prior to doing work.
                        if (this.running)
                        {
                            Queue<List<AssignerBatchElem>> tempActiveQueue = null;   // Declared outside of scope to avoid heap activity.
                            List<AssignerBatchElem> finalBatch;
                            int batchCount = 0;
                            // Starts from the recorded maximum, so the value passed to
                            // RecordMetrics is never lower than the stored one. Metrics takes
                            // syncLock itself, but no lock is held at this point.
                            int maxListSendTime = this.Metrics.MaxTimeTakenForElemListSend;   // get the current one...
                            int startTime;

                            lock (this.syncLock)
                            {
                                // The timer starts before the swap, so the queue send time
                                // includes time spent waiting for the lock.
                                startTime = Environment.TickCount;
                                // Takes syncLock again inside the held lock; Monitor locks are
                                // reentrant, so this does not deadlock.
                                RecordQueueDepth();
                                if (this.pendingBatches.Count > 0)
                                {
                                    // Swapping queues lets AddToBatch keep filling new lists while
                                    // this thread sends the old ones outside the lock.
                                    tempActiveQueue = this.pendingBatches;
                                    this.pendingBatches = new Queue<List<AssignerBatchElem>>();
                                }
                                // Can be null when an earlier wake already drained the batch that
                                // a later Set announced.
                                finalBatch = this.currentBatch;
                                this.currentBatch = null;
                            }

                            if (this.running)
                            {
                                List<AssignerBatchElem> workingBatch;
                                // Any more batched to send?
                                do
                                {
                                    // First send any batches that are waiting...
                                    if (tempActiveQueue != null && tempActiveQueue.Count > 0)
                                        workingBatch = tempActiveQueue.Dequeue();
                                    else
                                    {
                                        // if this is last batch then work with finalBatch
                                        workingBatch = finalBatch;
                                        // Clearing it makes the next pass see null, which ends the
                                        // do-while. Example: queue [Q1,Q2] with F open sends Q1,
                                        // Q2, then F, then exits on the fourth pass; with nothing
                                        // queued and F null it exits on the first pass.
                                        finalBatch = null;
                                    }

                                    if (workingBatch != null && this.running)
                                    {
                                        try
                                        {
                                            int startSendTime = Environment.TickCount;
                                            // Counted before the channel check, so elements
                                            // dropped on a closed channel still count toward the
                                            // metrics.
                                            batchCount += workingBatch.Count;
                                            // If the channel is not Opened the batch is only
                                            // logged and dropped; it is not queued again.
                                            if (this.subscriber.CheckMenuItem.Channel.State == CommunicationState.Opened)
                                            {
                                                this.subscriber.CheckMenuItem.GetCallbackChannel<IAssignerServiceCallback>()
                                                                            .ReturnBatch(this.subscriber.outer.LoadOutline,
                                                                                         this.subscriber.clientLocation,
                                                                                         new AssignerBatchSend(workingBatch));
                                            }
                                            else
                                            {
                                                DirectoryType.TraceSource.TraceEvent(TraceEventType.Error, 0,
                                                    "BatchSender: Cannot send batch as channel is not opened {0}",
                                                    this.BatcherName);
                                            }
                                            int endSendTime = Environment.TickCount;
                                            // Records the attempt time as the subscriber's last
                                            // activity whether or not the send took place.
                                            this.subscriber.UpdateDisk = endSendTime;
                                            // TickCount wraps, but the int subtraction still gives
                                            // the right short duration across the wrap in an
                                            // unchecked context.
                                            int sendTime = endSendTime - startSendTime;
                                            if (sendTime > maxListSendTime)
                                                maxListSendTime = sendTime;
                                            if (sendTime > ElemListSendWarningThresholdMs) // arbitrary
                                                DirectoryType.TraceSource.TraceEvent(TraceEventType.Warning, 0,
                                                    "BatchSender: {0} elem List send time for {1} elems was {2}ms",
                                                    this.BatcherName, workingBatch.Count, sendTime);
                                        }
                                        catch (Exception ex)
                                        {
                                            DirectoryType.TraceSource.TraceEvent(TraceEventType.Error, 0,
                                                "BatchSender: Failed to return batch to client {0}",
                                                this.BatcherName);
                                            DirectoryType.TraceSource.TraceEvent(TraceEventType.Error, 0,
                                                "{0}", ex);
                                            // Aborts the channel. Clearing running then ends this
                                            // loop, so any batches left in tempActiveQueue are not
                                            // sent and later adds are dropped.
                                            this.subscriber.ShowXmlFile(); // Close the faulted channel
                                            this.running = false;
                                        }
                                    }
                                    Thread.Yield();
                                } while (workingBatch != null && this.running);

                                RecordMetrics(maxListSendTime, Environment.TickCount - startTime, batchCount);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        DirectoryType.TraceSource.TraceEvent(TraceEventType.Error, 0,
                            "BatchSender: Unhandled exception for batcher {0}: {1}",
                            this.BatcherName, ex);
                        // we don't want to keep on running
                        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                            throw; // will commit suicide...
                    }
                    // The rethrow above leaves this loop without reaching senderStopped.Set.
                    Thread.Yield();
                }
                DirectoryType.TraceSource.TraceEvent(TraceEventType.Information, 0, "BatchSender: Batcher {0} terminating...",
                    this.BatcherName);
                this.senderStopped.Set();
            }

            /// <summary>
            /// Records the high-water mark of closed batches waiting at the moment the sender
            /// wakes.
            /// </summary>
            private void RecordQueueDepth()
            {
                // Record queue depth...
                lock (this.syncLock)
                {
                    if (this.pendingBatches.Count > this.metrics.MaxBatchQueueDepth)
                        this.metrics.MaxBatchQueueDepth = this.pendingBatches.Count;
                }
            }

            /// <summary>
            /// Keeps maxima for queue time, elements per wake and single-list send time, and adds
            /// this wake's elements to the running total.
            /// </summary>
            private void RecordMetrics(int maxListSendTime, int queueProcessingTime, int batchCount)
            {
                lock (this.syncLock)
                {
                    if (queueProcessingTime > this.metrics.MaxTimeTakenForQueueSend)
                        this.metrics.MaxTimeTakenForQueueSend = queueProcessingTime;
                    if (batchCount > this.metrics.MaxTotalCount)
                        this.metrics.MaxTotalCount = batchCount;
                    if (maxListSendTime > this.metrics.MaxTimeTakenForElemListSend)
                        this.metrics.MaxTimeTakenForElemListSend = maxListSendTime;
                    this.metrics.TotalElementCount += batchCount;
                }
            }
        }

        private Batcher batcher;   // HAS to be non-readonly to allow for lifetime management (Dispose)

        /// <summary>
        /// Captured at construction; all callback calls go through its GetCallbackChannel.
        /// </summary>
        private readonly OperationContext callbackChannel;
        private readonly ServerLocation clientLocation;
        private readonly PRIRORA.AssignerService.AssignerService outer;
        /// <summary>
        /// Shared by the display and prepare paths and incremented under batchLock, so numbers
        /// match the order in which elements enter the batcher.
        /// </summary>
        private int sequenceNo;
        private int lastActivity;
        private readonly string subscriberKey;
        private int? callbackVersion;
        private ClientConnectionData connectionData;
        /// <summary>
        /// Serializes the add methods with AttachNode, so the batcher cannot be stopped or nulled
        /// while an add is using it.
        /// </summary>
        private readonly object batchLock = new object();
        private readonly object lastActivityLock = new object();   // lock object to guard the lastActivity
        private bool active = true;

        /// <summary>
        /// ConnectionData is assigned first because the Batcher constructor and subscriberKey both
        /// read machine name and endpoint type from it. The sender thread is running before the
        /// constructor returns.
        /// </summary>
        public DirectoryType(OperationContext callbackChannel, ClientConnectionData connectionData, ServerLocation locationClientHasLocatedUsFor, PRIRORA.AssignerService.AssignerService outer)
        {
            this.ConnectionData = connectionData;

            this.callbackChannel = callbackChannel;
            this.clientLocation = locationClientHasLocatedUsFor;
            this.outer = outer;
            this.batcher = new Batcher(this);

            this.subscriberKey = this.NavigateDialog + "|" + this.ConnectionData.EndpointType + "|" + this.CopyEmulator;
            this.UpdateDisk = Environment.TickCount;
        }

        public ServerLocation SortReference { get { return this.clientLocation; } }

        public ClientConnectionData ConnectionData
        {
            get { return this.connectionData; }
            private set { this.connectionData = value; }
        }

        /// <summary>
        /// Only logs when inactive; the flag is returned, and callers that ignore it carry on.
        /// </summary>
        private bool CheckActive()
        {
            if (!this.active)
                DirectoryType.TraceSource.TraceEvent(TraceEventType.Error, 0, "CheckActive: Attempt to access a subscriber {0} which has been prepared for removal.", this.subscriberKey);
            return this.active;
        }

        /// <summary>
        /// Must be called only once, since a second call finds batcher null. Holding batchLock
        /// waits out any add in progress, and clearing active first makes later adds see the
        /// subscriber as inactive. Stop blocks until the sender thread exits.
        /// </summary>
        public void AttachNode()
        {
            lock (this.batchLock)
            {
                this.active = false;
                // Now do the shutdown
                this.batcher.Stop();
                this.batcher = null;
            }
        }

        public bool InsertSymbol { get { return this.active; } }

        /// <summary>
        /// Still returns the channel after deactivation; CheckActive only adds a trace entry.
        /// </summary>
        public OperationContext CheckMenuItem
        {
            get
            {
                this.CheckActive();
                return this.callbackChannel;
            }
        }

        public string NavigateDialog { get { return this.ConnectionData.EndpointMachineName; } }

        public int CopyEmulator { get { return this.ConnectionData.InstanceId; } }

        /// <summary>
        /// Locked because the sender thread writes it after every send while other threads read it.
        /// </summary>
        public int UpdateDisk
        {
            get
            {
                lock (this.lastActivityLock) { return this.lastActivity; }
            }
            set
            {
                lock (this.lastActivityLock) { this.lastActivity = value; }
            }
        }

        /// <summary>
        /// Abort tears the channel down at once instead of closing it gracefully, which suits a
        /// faulted channel; it is skipped when the state is already Closed.
        /// </summary>
        public void ShowXmlFile()
        {
            this.CheckActive();
            CommunicationState state = this.CheckMenuItem.Channel.State;
            if (state != CommunicationState.Closed) this.CheckMenuItem.Channel.Abort(); // Close channel on faulted channel
        }

        /// <summary>
        /// Asks the client once and caches the answer. After any failure it caches 1, so later
        /// calls return 1 without asking again.
        /// </summary>
        public int EditDrive()
        {
            if (!this.callbackVersion.HasValue)
            {
                try
                {
                    this.callbackVersion = this.CheckMenuItem.GetCallbackChannel<IAssignerServiceCallback>().AssignerServiceCallbackVersion();
                }
                catch (Exception)
                {
                    DirectoryType.TraceSource.TraceEvent(TraceEventType.Error, 0, "CallbackVersion: Failed to determine callback version.");
                    this.callbackVersion = 1;
                }
            }
            return this.callbackVersion.Value;
        }

        /// <summary>
        /// The caller's event is cloned, so the queued copy is not changed afterwards. Non-timecode
        /// values get the next sequence number, for example 41 becomes 42. Timecode values keep
        /// theirs because later ones may replace them in the batch. ev is replaced with the clone
        /// only if AddToBatch does not throw. The counter still advances when it does throw.
        /// </summary>
        public void AttachContext(int activeFunction, ref ValueEventArgs ev)
        {
            ValueEventArgs evLocal;
            if (this.CheckActive())
            {
                lock (this.batchLock)
                {
                    evLocal = (ValueEventArgs)ev.Clone();
                    if (!(evLocal is PRIRORA.NetworkTypes.TimecodeLib.TimecodeValueEventArgs))
                        evLocal.SequenceNo = ++this.sequenceNo;
                    try
                    {
                        this.batcher.AddToBatch(new ReturnProxyDisplayBatchElem(activeFunction, evLocal));
                        ev = evLocal;
                    }
                    catch (Exception ex)
                    {
                        DirectoryType.TraceSource.TraceEvent(TraceEventType.Error, 0,
                            "BatchSpecificReturnProxyDisplay: Failed for subscriber {0} because {1}",
                            subscriberKey, ex);
                    }
                }
            }
            else
            {
                DirectoryType.TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "BatchSpecificReturnProxyDisplay: Subscriber {0} is not active.", subscriberKey);
            }
        }

        /// <summary>
        /// Works like AttachContext, but every prepare event gets a sequence number from the shared
        /// counter, so display and prepare elements are ordered together.
        /// </summary>
        public void CloseFunction(int activeFunction, int clientsControlHandle, ref PrepareEventArgs ev)
        {
            PrepareEventArgs evLocal;
            if (this.CheckActive())
            {
                lock (this.batchLock)
                {
                    evLocal = (PrepareEventArgs)ev.Clone();
                    evLocal.SequenceNo = ++this.sequenceNo;
                    try
                    {
                        this.batcher.AddToBatch(new ReturnProxyPrepareAndControlInfoBatchElem(activeFunction, clientsControlHandle, evLocal));
                        ev = evLocal;
                    }
                    catch (Exception ex)
                    {
                        DirectoryType.TraceSource.TraceEvent(TraceEventType.Error, 0,
                            "BatchSpecificReturnProxyPrepareAndControlHandle: Failed for subscriber {0} because {1}",
                            subscriberKey, ex);
                    }
                }
            }
            else
            {
                DirectoryType.TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "BatchSpecificReturnProxyPrepareAndControlHandle: Subscriber {0} is not active.", subscriberKey);
            }
        }

        /// <summary>
        /// Queues only the function and control handles, with no event and no sequence number.
        /// </summary>
        public void ExitPlugin(int activeFunction, int clientsControlHandle)
        {
            if (this.CheckActive())
            {
                lock (this.batchLock)
                {
                    try
                    {
                        this.batcher.AddToBatch(new ReturnExpiredFunctionHandleBatchElem(activeFunction, clientsControlHandle));
                    }
                    catch (Exception ex)
                    {
                        DirectoryType.TraceSource.TraceEvent(TraceEventType.Error, 0,
                            "BatchReturnExpiredFunctionHandle: Failed for subscriber {0} because {1}",
                            subscriberKey, ex);
                    }
                }
            }
            else
            {
                DirectoryType.TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "BatchReturnExpiredFunctionHandle: Subscriber {0} is not active.", subscriberKey);
            }
        }

        /// <summary>
        /// Batcher metrics are printed only while active, because AttachNode sets the batcher to
        /// null.
        /// </summary>
        public void BatchBuildIcon(string prefix)
        {
            Console.WriteLine("{0}Active {1}", prefix, this.active);
            Console.WriteLine("{0}Subscribers's (other end's) EndpointType [{1}]", prefix, this.ConnectionData.EndpointType);
            Console.WriteLine("{0}Subscribers's (other end's) name \"{1}\"", prefix, this.ConnectionData.EndpointMachineName);
            Console.WriteLine("{0}Subscribers's (other end's) instance ID [{1}]", prefix, this.ConnectionData.InstanceId);
            Console.WriteLine("{0}Subscribers's (other end's) idea of our location [{1}]", prefix, this.clientLocation);
            Console.WriteLine("{0}Service callback version [{1}]", prefix, this.callbackVersion.HasValue ? this.callbackVersion.Value.ToString() : "Not Determined");
            Console.WriteLine("{0}Detailed Connection info:", prefix);
            this.ConnectionData.Show(prefix + "  ");
            if (this.active) // Don't do when we have deactivated.
            {
                Console.WriteLine("{0}Batcher Metrics:", prefix);
                this.batcher.Metrics.DisconnectAspect(prefix + "  ");
            }
            Console.WriteLine("{0}Infomation on AssignerService:", prefix);
            this.outer.RebuildDomain(prefix + "  ");
        }

        /// <summary>
        /// Reports the state of ConnectionData.Channel, which is a different object from the
        /// callback OperationContext used for sending.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}:{1}:{2}:ChanState={3}:Active={4}",
                                 this.ConnectionData.EndpointMachineName,
                                 ComponentTypeEx.ShortEnumName(this.ConnectionData.EndpointType),
                                 this.ConnectionData.InstanceId,
                                 this.ConnectionData.Channel != null ? this.ConnectionData.Channel.State.ToString() : "null",
                                 this.active);
        }

        /// <summary>
        /// active is checked again inside batchLock because AttachNode may run between CheckActive
        /// and taking the lock. FunctionId is copied so the queued element does not share the
        /// caller's instance.
        /// </summary>
        internal void ChangeGroup(FunctionId activeFunction)
        {
            if (this.CheckActive())
            {
                // Unlike the other add methods, this does not catch exceptions.
                // An exception from AddToBatch reaches the caller.
                lock (this.batchLock)
                {
                    if (this.active)
                        this.batcher.AddToBatch(new ReturnNewFunctionAddedElem() { FunctionId = new FunctionId(activeFunction) });
                }
            }
            else
            {
                DirectoryType.TraceSource.TraceEvent(TraceEventType.Error, 0, "BatchSpecificReturnNewFunctionAdded: Subscriber {0} is not active.", subscriberKey);
            }
        }
    }
}
