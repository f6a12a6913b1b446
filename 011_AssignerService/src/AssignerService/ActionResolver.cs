/*
 * Buffers outgoing messages for one connected client and delivers them on a dedicated background
 * thread through the client's WCF callback channel. Callers on any thread queue display, prepare
 * and function-added elements through ActionResolver. Batcher collects them under a lock into
 * lists of at most 100 and wakes its send thread with an AutoResetEvent; the thread then swaps the
 * lists out and sends them oldest first. Sequence numbers are assigned and elements queued inside
 * one lock, so they reach the batcher in numbering order. A failed send aborts the channel and
 * stops the thread, after which any further queueing throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.ServiceModel;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerService;
using Severity = PRIRORA.Severity.SeverityTraceSource;
using ProcessUtil = PRIRORA.UtilsLib.ProcessUtil;
using TimecodeValueEventArgs = PRIRORA.NetworkTypes.TimecodeLib.TimecodeValueEventArgs;

namespace AssignerService
{
    /// <summary>
    /// Holds one client's connection data, operation context and location, the time of its last
    /// successful send, and the Batcher that delivers to it.
    /// </summary>
    public class ActionResolver
    {
        /////////////////////////////////////////////////////////////////////
        // Private class --------------------------------------------------
        private class Batcher
        {
            /// <summary>
            /// Returns a copy taken under the lock, so the caller reads a consistent set of
            /// high-water marks that later updates do not change.
            /// </summary>
            public BatcherMetrics AttachContext
            {
                get
                {
                    lock(syncLock)
                    {
                        return new BatcherMetrics(metrics);
                    }
                }
            }

            /// <summary>
            /// Clearing running makes later DisableNode calls throw, and setting the event wakes
            /// the thread from WaitOne so it sees the flag and leaves its loop; elements still
            /// buffered at that point are not sent.
            /// </summary>
            public void CloseConfig()
            {
                running = false;
                eventAddElemList.Set();
            }
            /// <summary>
            /// Size at which the current list is closed and moved to the queue; the check runs
            /// before adding, so a list holds at most 100 elements and the 101st call starts a new
            /// list.
            /// </summary>
            const int largestInefficientListSize = 100;

            /// <summary>
            /// Adds one element to the current list and signals the send thread; elements are only
            /// appended or, for timecode displays, replaced in place, so delivery follows call
            /// order apart from coalesced timecodes.
            /// </summary>
            public void DisableNode(AssignerBatchElem batchElem)
            {
                // send can happen as batcher is shutting down
                if (running)
                {
                    lock (syncLock)
                    {
                        // A reader that falls behind therefore finds a queue of full lists plus
                        // one partial list, which SendLoop sends in that order.
                        if (elemList != null && elemList.Count >= largestInefficientListSize)
                        {
                            elemListQueue.Enqueue(elemList);
                            elemList = null;
                        }

                        // Null after the send thread took the list, or after the previous full
                        // list was queued.
                        if (elemList == null)
                        {
                            elemList = new List<AssignerBatchElem>();
                        }

                        if (batchElem is ReturnProxyDisplayBatchElem)
                        {
                            ReturnProxyDisplayBatchElem newDispStateEvent = batchElem as ReturnProxyDisplayBatchElem;
                            // A timecode display replaces the newest element in the current list
                            // with the same function handle and display type, e.g. [T(5), D(7)]
                            // plus a new T(5) becomes [newT(5), D(7)] instead of three elements;
                            // lists already queued or taken by the send thread are not searched.
                            if (newDispStateEvent.Display is TimecodeValueEventArgs)
                            {
                                for (int replaceIndex = elemList.Count - 1; replaceIndex >= 0; replaceIndex--)
                                {
                                    ReturnProxyDisplayBatchElem oldDispStateEvent = elemList[replaceIndex] as ReturnProxyDisplayBatchElem;
                                    if (oldDispStateEvent != null
                                     && oldDispStateEvent.FunctionHandle == newDispStateEvent.FunctionHandle
                                     && oldDispStateEvent.Display.GetType() == newDispStateEvent.Display.GetType())
                                    {
                                        elemList[replaceIndex] = batchElem;
                                        batchElem = null;
                                        // Setting the index to -1 ends the search after the first
                                        // match; clearing batchElem stops the append below.
                                        replaceIndex = -1;
                                    }
                                }
                            }
                        }

                        if (batchElem != null)
                        {
                            elemList.Add(batchElem);
                        }

                        // Several Sets before the thread waits collapse into one wake-up, which
                        // loses nothing because the thread drains everything present when it takes
                        // the lock.
                        eventAddElemList.Set();
                    }
                }
                else
                {
                    if (traceSource.Switch.ShouldTrace(TraceEventType.Error))
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "Call to add message to stopped batcher {0}", name);
                        traceSource.TraceEvent(TraceEventType.Error, 0, "StackTrace:\n{0}", Environment.StackTrace);
                    }
                    // ToggleConnection and UncheckAddin catch and trace this; DisconnectBookmark
                    // lets it reach its caller.
                    throw new InvalidOperationException("Cannot add message to stopped batcher");
                }
            }
            /// <summary>
            /// Body of the batcher thread: waits for a signal, takes ownership of all buffered
            /// lists under the lock, then sends them outside the lock so producers are not blocked
            /// during the remote call.
            /// </summary>
            void SendLoop()
            {
                Utils.ControlProviderPaneSite.DisconnectServer();

                while (running)
                {
                    try
                    {
                        eventAddElemList.WaitOne();
                        if (running)
                        {
                            Queue<List<AssignerBatchElem>> queue = null;
                            List<AssignerBatchElem> pending;

                            // Starts from the stored maximum, so UpdateMetrics can only raise it.
                            int maxSendTime = AttachContext.MaxTimeTakenForElemListSend;
                            int totalCount = 0;
                            int startTime;

                            lock (syncLock)
                            {
                                startTime = Environment.TickCount;
                                UpdateMaxQueueDepth();

                                if (elemListQueue.Count > 0)
                                {
                                    // Swapping in a fresh queue and nulling elemList hands the
                                    // current contents to this thread while producers fill new
                                    // containers.
                                    queue = elemListQueue;
                                    elemListQueue = new Queue<List<AssignerBatchElem>>();
                                }
                                pending = elemList;
                                elemList = null;
                            }

                            List<AssignerBatchElem> templist;
                            // Sends queued full lists first in FIFO order, then the partial list,
                            // matching the order elements were added; e.g. two queued lists and a
                            // pending list take three sends, and a fourth pass finds nothing and
                            // exits.
                            do
                            {
                                if (queue != null && queue.Count > 0)
                                {
                                    templist = queue.Dequeue();
                                }
                                else
                                {
                                    templist = pending;
                                    pending = null;
                                }

                                if (templist != null)
                                {
                                    try
                                    {
                                        int elemListSendStartTime = Environment.TickCount;
                                        totalCount += templist.Count;
                                        // Synchronous call to the client over the context captured
                                        // when this connection was created; any exception is
                                        // treated as loss of the client.
                                        owner.CloseConfig
                                            .GetCallbackChannel<IAssignerServiceCallback>()
                                            .ReturnBatch(
                                                owner.host.ExtractAssistant,
                                                owner.serverLocation,
                                                new AssignerBatchSend(templist));

                                        int elemListSendEndTime = Environment.TickCount;
                                        // Only a successful send updates the last-send time.
                                        owner.CleanTextFile = elemListSendEndTime; // data sent, reset "timeSinceLastSend"
                                        // TickCount wraps, but int subtraction in the default
                                        // unchecked context still yields the elapsed milliseconds
                                        // for intervals under about 24 days.
                                        int elemListSendTimeTaken = (elemListSendEndTime - elemListSendStartTime);
                                        if (elemListSendTimeTaken > maxSendTime)
                                            maxSendTime = elemListSendTimeTaken;

                                        const int slowElemListSendTimeLimit = 100; // ms
                                        if (elemListSendTimeTaken > slowElemListSendTimeLimit)
                                        {
                                            if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
                                                traceSource.TraceEvent(TraceEventType.Verbose,
                                                    0,
                                                    "Batcher {0} elem List send time for {1} elems was {2}ms",
                                                    name,
                                                    templist.Count,
                                                    elemListSendTimeTaken);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        if (traceSource.Switch.ShouldTrace(TraceEventType.Error))
                                            traceSource.TraceEvent(TraceEventType.Error,
                                                0,
                                                "Failed to return batch to client \"{0}\" InstanceID {1}",
                                                name,
                                                owner.ChangeMethod);
                                        if (traceSource.Switch.ShouldTrace(TraceEventType.Error))
                                            traceSource.TraceEvent(TraceEventType.Error, 0, "{0}", e);
                                        // Aborts the channel and stops the thread; the do-while
                                        // condition ends this pass and the outer loop exits, so
                                        // later DisableNode calls throw.
                                        owner.UnregisterProcess();
                                        running = false;
                                    }
                                }

                                Thread.Yield(); // Let other send their events
                            }
                            while (templist != null && running);
                            // totalCount covers the elements of this wake-up; the queue send time
                            // runs from taking the lock to the end of the last send.
                            UpdateMetrics(maxSendTime, (Environment.TickCount - startTime), totalCount);
                        }
                    }
                    catch (Exception exception)
                    {
                        if (traceSource.Switch.ShouldTrace(TraceEventType.Error))
                            traceSource.TraceEvent(TraceEventType.Error,
                                0,
                                "Unhandled exception for batcher {0}: {1}",
                                name,
                                exception);
                        // With the flag set the exception leaves the thread; otherwise it is
                        // logged and the loop goes back to waiting.
                        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                            throw;
                    }
                    Thread.Yield(); // Other guy's turn for the complete thread, now!
                }
                if (traceSource.Switch.ShouldTrace(TraceEventType.Error))
                    traceSource.TraceEvent(TraceEventType.Error,
                        0,
                        "Batcher {0} InstanceID {1} terminating...",
                        name,
                        owner.ChangeMethod);
            }

            void UpdateMaxQueueDepth()
            {
                // Called while SendLoop already holds syncLock; Monitor locks are re-entrant, so
                // this nested lock does not block.
                lock(syncLock)
                {
                    //
                    // calc max queue depth
                    //
                    if (elemListQueue.Count > metrics.MaxBatchQueueDepth)
                    {
                        metrics.MaxBatchQueueDepth = elemListQueue.Count;
                    }
                }
            }

            /// <summary>
            /// Each field is a high-water mark: a value replaces the stored one only when it is
            /// larger.
            /// </summary>
            void UpdateMetrics(int maxSendTime, int queueSendTime, int totalCount)
            {
                lock(syncLock)
                {
                    if (queueSendTime > metrics.MaxTimeTakenForQueueSend)
                    {
                        metrics.MaxTimeTakenForQueueSend = queueSendTime;
                    }
                    if (totalCount > metrics.MaxTotalCount)
                    {
                        metrics.MaxTotalCount = totalCount;
                    }
                    if (maxSendTime > metrics.MaxTimeTakenForElemListSend)
                    {
                        metrics.MaxTimeTakenForElemListSend = maxSendTime;
                    }
                }
            }

            public Batcher(ActionResolver resolver)
            {
                owner = resolver;
                // Used in thread and trace names: machine name and endpoint type joined by "|".
                name = resolver.DisableNode + "|" + resolver.ConnectionData.EndpointType;

                Thread tempThread = new Thread(SendLoop);
                // Background, so this thread does not keep the process alive on exit.
                tempThread.IsBackground = true;
                tempThread.Priority = ThreadPriority.Normal;
                tempThread.Name = String.Format("Assigner Output Batcher {0}", name);
                tempThread.Start();

                Utils.ControlProviderPaneSite.DisconnectServer(tempThread);
            }

            /// <summary>
            /// Full lists waiting to be sent, oldest first; SendLoop replaces it rather than
            /// clearing it.
            /// </summary>
            Queue<List<AssignerBatchElem>> elemListQueue = new Queue<List<AssignerBatchElem>>();
            /// <summary>
            /// Current partial list; null until the first element after a hand-off.
            /// </summary>
            List<AssignerBatchElem> elemList;

            readonly ActionResolver owner;
            readonly string name;
            readonly object syncLock = new object();
            readonly AutoResetEvent eventAddElemList = new AutoResetEvent(false);
            /// <summary>
            /// Written by the send thread and by CloseConfig; once false it is never set true
            /// again.
            /// </summary>
            bool running = true;
            readonly BatcherMetrics metrics = new BatcherMetrics();

            // End of Private class -------------------------------------------
            /////////////////////////////////////////////////////////////////////
        }

        /////////////////////////////////////////////////////////////////////
        // Internal class -------------------------------------------------
        internal class BatcherMetrics
        {
            public BatcherMetrics()
            {
            }
            /// <summary>
            /// Copy constructor used for the snapshots AttachContext hands out.
            /// </summary>
            public BatcherMetrics(BatcherMetrics from)
            {
                MaxBatchQueueDepth = from.MaxBatchQueueDepth;
                MaxTimeTakenForQueueSend = from.MaxTimeTakenForQueueSend;
                MaxTimeTakenForElemListSend = from.MaxTimeTakenForElemListSend;
                MaxTotalCount = from.MaxTotalCount;
            }
            public int MaxBatchQueueDepth { get; set; }
            public int MaxTimeTakenForQueueSend { get; set; }
            public int MaxTotalCount { get; set; }
            public int MaxTimeTakenForElemListSend { get; set; }

            public override string ToString()
            {
                return String.Format("Max queue depth={0}: " +
                                        "max queue send time={1}ms: max elemList send time={2}ms",
                                        MaxBatchQueueDepth,
                                        MaxTimeTakenForQueueSend, MaxTimeTakenForElemListSend);
            }

            /// <summary>
            /// Writes the four metrics to the console, each line prefixed with indent.
            /// </summary>
            public void OrderDisk(string indent)
            {
                Console.WriteLine("{0}Max queue depth {1} batches of items.", indent, MaxBatchQueueDepth);
                Console.WriteLine("{0}Max total count {1} items.", indent, MaxTotalCount);
                Console.WriteLine("{0}Max queue send time {1}ms.", indent, MaxTimeTakenForQueueSend);
                Console.WriteLine("{0}Max elem list send time {1}.", indent, MaxTimeTakenForElemListSend);
            }
        }
        // End of Internal class -------------------------------------------
        /////////////////////////////////////////////////////////////////////

        static readonly Severity traceSource = new Severity("AssignerServiceSubscriberInfo", true);

        readonly Batcher batcher;

        /// <summary>
        /// WCF context captured at construction; the batcher sends through its callback channel and
        /// UnregisterProcess aborts its Channel.
        /// </summary>
        public OperationContext CloseConfig
        {
            get { return operationContext; }
        }

        public string DisableNode
        {
            get { return ConnectionData.EndpointMachineName; }
        }

        public int ChangeMethod
        {
            get { return ConnectionData.InstanceId; }
        }

        public ServerLocation FindDockingPane
        {
            get { return serverLocation; }
        }

        public ClientConnectionData ConnectionData
        {
            get { return connectionData; }
            private set { connectionData = value; }
        }

        readonly OperationContext operationContext;
        readonly ServerLocation serverLocation;
        readonly PRIRORA.AssignerService.AssignerService host;

        public ActionResolver(OperationContext context,
                        ClientConnectionData clientConnectionData,
                        ServerLocation location,
                        PRIRORA.AssignerService.AssignerService host)
        {
            // All fields must be set before the Batcher is created: its constructor reads
            // ConnectionData for the name and starts a thread that reads operationContext, host
            // and serverLocation.
            ConnectionData = clientConnectionData;
            operationContext = context;
            serverLocation = location;
            this.host = host;
            batcher = new Batcher(this);
            // Until the first successful send, the time since the last send is measured from
            // construction.
            CleanTextFile = Environment.TickCount;
        }

        /// <summary>
        /// TickCount of the last successful send, or of construction; guarded by its own lock
        /// because the batcher thread writes it.
        /// </summary>
        public int CleanTextFile
        {
            get
            {
                lock (lastSendTimeLock)
                {
                    return lastSendTime;
                }
            }
            set
            {
                lock (lastSendTimeLock)
                {
                    lastSendTime = value;
                }
            }
        }

        /// <summary>
        /// Also called by the batcher thread when a send fails.
        /// </summary>
        public void UnregisterProcess()
        {
            // Might have already been killed off (aka disconnected) - i.e. CloseState == Closed.
            // Calling abort when Closed (already aborted) is a no-no.
            if (CloseConfig.Channel.State != CommunicationState.Closed)
                CloseConfig.Channel.Abort();
        }

        /// <summary>
        /// After this, queueing throws inside the batcher.
        /// </summary>
        public void Exit()
        {
            batcher.CloseConfig();
        }

        public void ToggleConnection(int functionHandle, ref ValueEventArgs displayState)
        {
            // Incrementing sequenceNo and queueing in the same lock means elements enter the
            // batcher in sequence-number order even with several calling threads.
            lock(sequenceLock)
            {
                // clone EventArgs - needed by Displays, which suffer from alieasing
                // error and turn off ALL selected Controls - different instances each state sent to assigner!!!!

                ValueEventArgs clonedDisplayState = (ValueEventArgs)displayState.Clone();

                // Timecode values keep whatever SequenceNo the clone carries and consume no
                // number.
                if (!(clonedDisplayState is TimecodeValueEventArgs))
                {
                    clonedDisplayState.SequenceNo = ++sequenceNo;
                }

                try
                {
                    batcher.DisableNode(new ReturnProxyDisplayBatchElem(functionHandle, clonedDisplayState));
                    // The caller's reference is replaced by the clone only after queueing
                    // succeeds; on failure it keeps the original, though sequenceNo has already
                    // advanced.
                    displayState = clonedDisplayState;
                }
                catch (Exception e)
                {
                    traceSource.TraceEvent(TraceEventType.Error,
                        0,
                        "BatchSpecificReturnProxyDisplay failed because {0}",
                        e);
                }
            }
        }

        public void UncheckAddin(int functionHandle, int childNr, ref PrepareEventArgs prepareArgs)
        {
            lock(sequenceLock)
            {
                // clone argument - needed through threads.
                PrepareEventArgs clonedArgs = (PrepareEventArgs)prepareArgs.Clone();

                // Prepare elements always take the next number, unlike timecode displays.
                clonedArgs.SequenceNo = ++sequenceNo;

                try
                {
                    batcher.DisableNode(
                        new ReturnProxyPrepareAndControlInfoBatchElem(functionHandle, childNr, clonedArgs));
                    // As in ToggleConnection, the caller sees the numbered clone only when
                    // queueing succeeded.
                    prepareArgs = clonedArgs;
                }
                catch (Exception e)
                {
                    traceSource.TraceEvent(TraceEventType.Error,
                        0,
                        "BatchSpecificReturnProxyPrepareAndControlHandle failed because {0}",
                        e);
                }
            }
        }

        public void IncreasePane()
        {
            Console.WriteLine("      Client's (other end's) EndpointType [{0}]", ConnectionData.EndpointType);
            Console.WriteLine("      Client's (other end's) name \"{0}\"", ConnectionData.EndpointMachineName);
            Console.WriteLine("      Client's (other end's) instance ID [{0}]", ConnectionData.InstanceId);
            Console.WriteLine("      Client's (other end's) idea of our location [{0}]", serverLocation);
            Console.WriteLine("      Infomation on AssignerService:");
            host.FormatActivity();
            Console.WriteLine("      Detailed Connection info:");
            Console.WriteLine("      {0}", ConnectionData);
            Console.WriteLine("      Batcher Metrics:");
            // Prints a snapshot, so the numbers may lag behind a send in progress.
            batcher.AttachContext.OrderDisk("        ");
        }

        public override string ToString()
        {
            // E.g. machine:shortType:instanceId:ChanState=Opened, or ChanState=null when the
            // connection data has no channel.
            return String.Format("{0}:{1}:{2}:ChanState={3}",
                                  ConnectionData.EndpointMachineName,
                                  ComponentTypeHelper.ShortEnumName(ConnectionData.EndpointType),
                                  ConnectionData.InstanceId,
                                  ConnectionData.Channel != null ? ConnectionData.Channel.State.ToString() : "null");
        }

        internal void DisconnectBookmark(FunctionId functionId)
        {
            // Runs outside sequenceLock and without a catch: no sequence number is assigned, and a
            // stopped batcher's InvalidOperationException reaches the caller.
            batcher.DisableNode(new ReturnNewFunctionAddedElem(){FunctionId=new FunctionId(functionId)});
        }

        // Called from multiple threads - ie Publish thread, receive/commit thread and batcher thread.
        readonly object sequenceLock = new object();
        readonly object lastSendTimeLock = new object();

        /// <summary>
        /// Last number handed out; changed only under sequenceLock.
        /// </summary>
        int sequenceNo;
        int lastSendTime;
        ClientConnectionData connectionData;
    }
}
