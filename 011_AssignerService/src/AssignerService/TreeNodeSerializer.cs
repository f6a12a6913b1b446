/*
 * Manages one subscriber's WCF operation context and sends it batched updates. ProcessSolution,
 * CopyBookmark, AttachConfig and SplitStub wrap their arguments in batch elements and pass them to
 * the nested BatchSender. Display and prepare elements are cloned and given sequence numbers
 * first. BatchSender gathers elements into lists of up to 100, queues each full list, and a
 * background thread sends the queued lists and then the current partial list through the callback
 * channel's ReturnBatch. CheckMenuItem marks the subscriber inactive and blocks until that thread
 * ends. A failed send aborts the channel through SelectMenu and stops the thread. ViewDesigner
 * holds the send metrics, which are read as locked snapshots.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using Console = System.Console;
using Environment = System.Environment;
using Thread = System.Threading.Thread;
using PRIRORA.AssignerService;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.UtilsLib;
using System.Diagnostics;

namespace AssignerService
{
    //  -------------------------------------------------------------------------------------------
    /// <summary>
    /// TreeNodeSerializer is the class that does all the hard work for a subscriber of the AssignerService.  It provides an easy
    /// to use interface and keeps all the complicated work for TreeNodeSerializer and BatchSender in one source file.
    /// 
    /// It manages the interface between the AssignerService and a single subscriber endpoint.
    /// </summary>
    public class TreeNodeSerializer
    {
        /// <summary>
        /// Created in the constructor and set to null by CheckMenuItem. ProcessSolution,
        /// CopyBookmark and AttachConfig use it after CheckActive passes, while SplitStub reads it
        /// into a local and checks for null.
        /// </summary>
        private BatchSender _batcher;
        private readonly OperationContext _operationContext;
        private readonly ServerLocation _serverLocation;
        private readonly PRIRORA.AssignerService.AssignerService _assignerService;
        /// <summary>
        /// One counter shared by prepare elements and non-timecode display elements, incremented
        /// only under _sendLock. The first number handed out is 1.
        /// </summary>
        private int _sequenceNo;
        /// <summary>
        /// Holds an Environment.TickCount value, set at construction and again by the batcher
        /// thread after each list it sends. It is read and written only through QuoteDisk.
        /// </summary>
        private int _lastActivityTicks;
        private readonly string _subscriberId;
        /// <summary>
        /// Stays null until DisposeTemplate first asks the client, and is cached from then on,
        /// including the fallback value.
        /// </summary>
        private int? _callbackVersion;
        private SurfaceId _surfaceId;
        private ClientConnectionData _connectionData;
        /// <summary>
        /// Serializes cloning, sequence numbering and adding, so elements enter the batch in the
        /// same order as their sequence numbers.
        /// </summary>
        private readonly object _sendLock = new object();
        private readonly object _activityLock = new object();
        /// <summary>
        /// Starts true and is only ever set to false, by CheckMenuItem. Nothing sets it back.
        /// </summary>
        private bool _active = true;

        /// <summary>
        /// Static, so every subscriber instance writes to the same trace source.
        /// </summary>
        private static readonly SeverityTraceSource _trace = new SeverityTraceSource("AssignerServiceSubscriberInfo", true);

        //  -------------------------------------------------------------------------------------------
        public TreeNodeSerializer(OperationContext operationContext, ClientConnectionData connectionData,
            ServerLocation serverLocation, PRIRORA.AssignerService.AssignerService assignerService)
        {
            // Must be assigned before the BatchSender is built and before _subscriberId is formed,
            // because both read ConnectionData through DisposeDirectory, EndpointType and
            // ProcessNetwork.
            ConnectionData = connectionData;
            _operationContext = operationContext;
            _serverLocation = serverLocation;
            _assignerService = assignerService;
            // The BatchSender constructor starts its sending thread straight away, so the batcher
            // is live before this constructor returns.
            _batcher = new BatchSender(this);
            // Identifier used only in log messages. For example, machine "HOSTA" with instance 3
            // gives "HOSTA|<EndpointType>|3".
            _subscriberId = DisposeDirectory + "|" + ConnectionData.EndpointType + "|" + ProcessNetwork;

            // When Index is null, SurfaceId is left at its field default and the subscriber is
            // still built. Only an error is traced.
            if (connectionData.Index.HasValue)
            {
                SurfaceId = new SurfaceId(connectionData.ConnectivityMode, connectionData.Index.Value);
            }
            else
            {
                _trace.TraceEvent(TraceEventType.Error, 0, "{0}: Could not set Surface ID as Index was null.", "AssignerServiceSubscriberInfo");
            }

            // Sets the activity time to now, so any measure of idleness starts from creation and
            // not from zero.
            QuoteDisk = Environment.TickCount;
        }

        //  -------------------------------------------------------------------------------------------
        public SurfaceId SurfaceId
        {
            get { return _surfaceId; }
            set { _surfaceId = value; }
        }

        //  -------------------------------------------------------------------------------------------
        public ServerLocation RebuildImage
        {
            get { return _serverLocation; }
        }

        //  -------------------------------------------------------------------------------------------
        public ClientConnectionData ConnectionData
        {
            get { return _connectionData; }
            private set { _connectionData = value; }
        }

        //  -------------------------------------------------------------------------------------------
        private bool CheckActive()
        {
            // Only logs. It never throws, and callers decide what to do with the returned flag.
            if (!_active)
            {
                _trace.TraceEvent(TraceEventType.Error, 0,
                    "{0}: Attempt to access a subscriber {1} which has been prepared for removal.",
                    "CheckActive", _subscriberId);
            }
            return _active;
        }

        //  -------------------------------------------------------------------------------------------
        public void CheckMenuItem()
        {
            // The order matters. Clearing _active first makes the add methods reject new work.
            // Stop then blocks until the sending thread has exited, and only after that is the
            // reference dropped. A second call would dereference the null _batcher and throw.
            _active = false;
            _batcher.Stop();
            _batcher = null;
        }

        //  -------------------------------------------------------------------------------------------
        public bool HideMethod
        {
            // Returns the flag directly, without the error trace that CheckActive writes.
            get { return _active; }
        }

        //  -------------------------------------------------------------------------------------------
        public OperationContext ExtractBuilder
        {
            get
            {
                // Logs when the subscriber is inactive, but still returns the context either way.
                CheckActive();
                return _operationContext;
            }
        }

        //  -------------------------------------------------------------------------------------------
        public string DisposeDirectory
        {
            get { return ConnectionData.EndpointMachineName; }
        }

        //  -------------------------------------------------------------------------------------------
        public int ProcessNetwork
        {
            get { return ConnectionData.InstanceId; }
        }

        //  -------------------------------------------------------------------------------------------
        public int QuoteDisk
        {
            get
            {
                // Locked because the batcher thread writes this value while other threads may read
                // it.
                lock (_activityLock) { return _lastActivityTicks; }
            }
            set
            {
                lock (_activityLock) { _lastActivityTicks = value; }
            }
        }

        //  -------------------------------------------------------------------------------------------
        public void SelectMenu()
        {
            // Aborts the channel unless it is already Closed. The batcher thread calls this when a
            // send to the client throws.
            CheckActive();
            if (ExtractBuilder.Channel.State != CommunicationState.Closed)
            {
                ExtractBuilder.Channel.Abort();
            }
        }

        //  -------------------------------------------------------------------------------------------
        public int DisposeTemplate()
        {
            // The first call makes a round trip to the client over the callback channel. Any
            // exception falls back to version 1, and that value is cached too, so the client is
            // never asked again.
            if (!_callbackVersion.HasValue)
            {
                try
                {
                    _callbackVersion = ExtractBuilder.GetCallbackChannel<IAssignerServiceCallback>().AssignerServiceCallbackVersion();
                }
                catch (Exception)
                {
                    _trace.TraceEvent(TraceEventType.Error, 0, "{0}: Failed to determine callback version.", "CallbackVersion");
                    _callbackVersion = 1;
                }
            }
            return _callbackVersion.Value;
        }

        //  -------------------------------------------------------------------------------------------
        public void ProcessSolution(int functionHandle, ref ValueEventArgs display)
        {
            // On success the caller's reference is replaced with the clone that was batched, so
            // the caller sees the sequence number that was assigned. If adding throws, the caller
            // keeps the original object. Timecode displays get no new sequence number, because
            // AddToBatch may overwrite an earlier queued one.
            if (CheckActive())
            {
                lock (_sendLock)
                {
                    // The clone is what enters the batch, so later changes to the caller's object
                    // cannot alter what is sent.
                    var displayCopy = (ValueEventArgs)display.Clone();
                    if (!(displayCopy is TimecodeValueEventArgs))
                    {
                        // For example, if _sequenceNo is 4, this display becomes 5. The number is
                        // used up even if AddToBatch then throws, which leaves a gap.
                        displayCopy.SequenceNo = ++_sequenceNo;
                    }

                    try
                    {
                        _batcher.AddToBatch(new ReturnProxyDisplayBatchElem(functionHandle, displayCopy));
                        // This is reached even when the batcher has stopped after a send failure.
                        // AddToBatch then only traces, and the caller still receives the numbered
                        // copy.
                        display = displayCopy;
                    }
                    catch (Exception oEx)
                    {
                        _trace.TraceEvent(TraceEventType.Error, 0, "{0}: Failed for subscriber {1} because {2}",
                            "BatchSpecificReturnProxyDisplay", _subscriberId, oEx);
                    }
                }
            }
            else
            {
                _trace.TraceEvent(TraceEventType.Error, 0, "{0}: Subscriber {1} is not active.",
                    "BatchSpecificReturnProxyDisplay", _subscriberId);
            }
        }

        //  -------------------------------------------------------------------------------------------
        public void CopyBookmark(int functionHandle, int controlHandle, ref PrepareEventArgs prepare)
        {
            // Same pattern as ProcessSolution, but every prepare clone is numbered, because
            // prepare elements are never merged in the batch.
            if (CheckActive())
            {
                lock (_sendLock)
                {
                    var prepareCopy = (PrepareEventArgs)prepare.Clone();
                    prepareCopy.SequenceNo = ++_sequenceNo;

                    try
                    {
                        _batcher.AddToBatch(new ReturnProxyPrepareAndControlInfoBatchElem(functionHandle, controlHandle, prepareCopy));
                        prepare = prepareCopy;
                    }
                    catch (Exception oEx)
                    {
                        _trace.TraceEvent(TraceEventType.Error, 0, "{0}: Failed for subscriber {1} because {2}",
                            "BatchSpecificReturnProxyPrepareAndControlHandle", _subscriberId, oEx);
                    }
                }
            }
            else
            {
                _trace.TraceEvent(TraceEventType.Error, 0, "{0}: Subscriber {1} is not active.",
                    "BatchSpecificReturnProxyPrepareAndControlHandle", _subscriberId);
            }
        }

        //  -------------------------------------------------------------------------------------------
        public void AttachConfig(int functionHandle, int expiredHandle)
        {
            // Neither cloned nor numbered, but still added under _sendLock, so it keeps its place
            // in order relative to numbered elements.
            if (CheckActive())
            {
                lock (_sendLock)
                {
                    try
                    {
                        _batcher.AddToBatch(new ReturnExpiredFunctionHandleBatchElem(functionHandle, expiredHandle));
                    }
                    catch (Exception oEx)
                    {
                        _trace.TraceEvent(TraceEventType.Error, 0, "{0}: Failed for subscriber {1} because {2}",
                            "BatchReturnExpiredFunctionHandle", _subscriberId, oEx);
                    }
                }
            }
            else
            {
                _trace.TraceEvent(TraceEventType.Error, 0, "{0}: Subscriber {1} is not active.",
                    "BatchReturnExpiredFunctionHandle", _subscriberId);
            }
        }

        //  -------------------------------------------------------------------------------------------
        public void ListMemory(string indent)
        {
            // Writes a diagnostic dump to the console, with every line prefixed by indent.
            Console.WriteLine("{0}Active {1}", indent, _active);
            Console.WriteLine("{0}Subscriber's (other end's) EndpointType [{1}]", indent, ConnectionData.EndpointType);
            Console.WriteLine("{0}Subscriber's (other end's) name \"{1}\"", indent, ConnectionData.EndpointMachineName);
            Console.WriteLine("{0}Subscriber's (other end's) instance ID [{1}]", indent, ConnectionData.InstanceId);
            Console.WriteLine("{0}Subscriber's (other end's) idea of our location [{1}]", indent, _serverLocation);
            Console.WriteLine("{0}Service callback version [{1}]", indent,
                _callbackVersion.HasValue ? _callbackVersion.Value.ToString() : "Not Determined");
            Console.WriteLine("{0}Subscriber's (other end's) Surface ID [{1}]", indent, SurfaceId);
            Console.WriteLine("{0}Detailed Connection info:", indent);
            ConnectionData.Show(indent + "  ");
            // After CheckMenuItem _batcher is null, so metrics are shown only while the subscriber
            // is active.
            if (_active)
            {
                Console.WriteLine("{0}Batcher Metrics:", indent);
                // Metrics returns a snapshot copy, so printing does not hold the batcher's locks.
                _batcher.Metrics.NavigateSolution(indent + "  ");
            }
            Console.WriteLine("{0}Infomation on AssignerService:", indent);
            _assignerService.TestToolbox(indent + "  ");
        }

        //  -------------------------------------------------------------------------------------------
        public override string ToString()
        {
            // Prints "null" for the channel state when ConnectionData has no channel.
            return string.Format("{0}:{1}:{2}:ChanState={3}:Active={4}",
                ConnectionData.EndpointMachineName,
                ComponentTypeEx.ShortEnumName(ConnectionData.EndpointType),
                ConnectionData.InstanceId,
                ConnectionData.Channel != null ? ConnectionData.Channel.State.ToString() : "null",
                _active);
        }

        //  -------------------------------------------------------------------------------------------
        internal void SplitStub(FunctionId functionId)
        {
            // Reads the field once into a local, so the null check and the call use the same
            // reference. Unlike the other add methods, this one is not under _sendLock and gets no
            // sequence number.
            var batcher = _batcher;
            if (batcher != null && CheckActive())
            {
                // The element carries a new FunctionId constructed from the argument, not the
                // argument itself.
                batcher.AddToBatch(new ReturnNewFunctionAddedElem { FunctionId = new FunctionId(functionId) });
                return;
            }

            _trace.TraceEvent(TraceEventType.Error, 0, "{0}: Subscriber {1} is not active.",
                "BatchSpecificReturnNewFunctionAdded", _subscriberId);
        }

        //  -------------------------------------------------------------------------------------------
        /// <summary>
        /// Class to hold the metrics for the BatchSender
        /// </summary>
        internal class ViewDesigner
        {
            //  -------------------------------------------------------------------------------------------
            public ViewDesigner() { }

            //  -------------------------------------------------------------------------------------------
            public ViewDesigner(ViewDesigner metricsFrom)
            {
                // Used by BatchSender.Metrics to build a snapshot that callers can read without
                // holding the batcher's locks.
                MaxBatchQueueDepth = metricsFrom.MaxBatchQueueDepth;
                MaxTimeTakenForQueueSend = metricsFrom.MaxTimeTakenForQueueSend;
                MaxTimeTakenForElemListSend = metricsFrom.MaxTimeTakenForElemListSend;
                MaxTotalCount = metricsFrom.MaxTotalCount;
                TotalElementCount = metricsFrom.TotalElementCount;
                MaxTimeTakenForIndividualElemSend = metricsFrom.MaxTimeTakenForIndividualElemSend;
                TotalSendCallCount = metricsFrom.TotalSendCallCount;
                AggregateSendCallTicks = metricsFrom.AggregateSendCallTicks;
            }

            //  -------------------------------------------------------------------------------------------
            /// <summary>
            /// Max count of any single batch queue.
            /// </summary>
            public int MaxBatchQueueDepth { get; set; } = 0;

            //  -------------------------------------------------------------------------------------------
            /// <summary>
            /// Time taken (in ms) to process any BatchQ send queue.  This is the sum of all the WCF calls
            /// made to send all the batches in a single BatchQ.
            /// </summary>
            public int MaxTimeTakenForQueueSend { get; set; } = 0;

            //  -------------------------------------------------------------------------------------------
            /// <summary>
            /// Max count of elements sent in one pass of the batcher (the sum of all the batch counts in a single queue).
            /// </summary>
            public int MaxTotalCount { get; set; } = 0;

            //  -------------------------------------------------------------------------------------------
            /// <summary>
            /// The time (in ms) of any one batch being sent in the batch queue.
            /// </summary>
            public int MaxTimeTakenForElemListSend { get; set; } = 0;

            //  -------------------------------------------------------------------------------------------
            /// <summary>
            /// The aggregate number of elements sent to this client connection after dequeuing from the batch queue.
            /// </summary>
            public int TotalElementCount { get; set; } = 0;

            //  -------------------------------------------------------------------------------------------
            /// <summary>
            /// The time (in ms) of any one individual WCF call made to the client to return the batch.
            /// </summary>
            public int MaxTimeTakenForIndividualElemSend { get; set; } = 0;

            //  -------------------------------------------------------------------------------------------
            /// <summary>
            /// How many WCF calls have been made to the client.
            /// </summary>
            public int TotalSendCallCount { get; set; } = 0;

            //  -------------------------------------------------------------------------------------------
            /// <summary>
            /// The aggregate time for all the WCF calls made.  Used to figure out the average time to call.
            /// </summary>
            public double AggregateSendCallTicks { get; set; } = 0.0;

            //  -------------------------------------------------------------------------------------------
            /// <summary>
            /// Really quick way to output the metrics.
            /// </summary>
            public override string ToString()
            {
                // Shows only the three peak values. Totals and call counts appear only in
                // NavigateSolution.
                return string.Format("Max queue depth={0}: max queue send time={1}ms: max elemList send time={2}ms",
                    MaxBatchQueueDepth, MaxTimeTakenForQueueSend, MaxTimeTakenForElemListSend);
            }

            //  -------------------------------------------------------------------------------------------
            public void NavigateSolution(string indent)
            {
                // ListMemory calls this on a snapshot from Metrics, so the lock does not contend
                // with the batcher thread. With no calls yet the average is 0.0 divided by 0,
                // which prints NaN.
                lock (this)
                {
                    Console.WriteLine("{0}Max queue depth {1} batches of items.", indent, MaxBatchQueueDepth);
                    Console.WriteLine("{0}Max total count {1} items.", indent, MaxTotalCount);
                    Console.WriteLine("{0}Max queue send time {1}ms.", indent, MaxTimeTakenForQueueSend);
                    Console.WriteLine("{0}Max elem list send time {1}.", indent, MaxTimeTakenForElemListSend);
                    Console.WriteLine("{0}Total elements sent {1}", indent, TotalElementCount);
                    Console.WriteLine("{0}Total WCF calls made {1}", indent, TotalSendCallCount);
                    Console.WriteLine("{0}Total / Average WCF call time {1} {2}", indent, AggregateSendCallTicks, AggregateSendCallTicks / TotalSendCallCount);
                    Console.WriteLine("{0}Longest WCF call time {1}", indent, MaxTimeTakenForIndividualElemSend);
                }
            }
        }


        //  -------------------------------------------------------------------------------------------
        /// <summary>
        /// Class to batch and send AssignerBatchElems to the endpoint.
        /// Basic flow is Produce/Consume -- somebody calls AddToBatch to add an element, and
        /// a dedicated thread created by the BatchSender takes the queued batches
        /// and sends them to the IAssignerServiceCallback of the subscriber.
        /// </summary>
        private class BatchSender
        {
            // The maximum number of elements held in a single list before it is queued as a batch.
            // The same value is used as the threshold (in ms) for warning about slow list sends.
            private const int maxListsizeSize = 100;

            //  -------------------------------------------------------------------------------------------
            // Define a queue for batches of updates

            private List<AssignerBatchElem> _elemList;
            /// <summary>
            /// Holds full lists waiting to be sent, oldest first. RunBatcher swaps it out for a
            /// fresh queue, and Stop clears it and sets it to null.
            /// </summary>
            private Queue<List<AssignerBatchElem>> _batchQ = new Queue<List<AssignerBatchElem>>();
            private readonly TreeNodeSerializer _localTreeNodeSerializer;
            private readonly string batcherId;
            /// <summary>
            /// Guards _elemList and _batchQ. Wherever both locks are taken, _monitorObject comes
            /// before _batchMetrics. SendListToDlr takes only _batchMetrics, so the order stays
            /// consistent.
            /// </summary>
            private readonly object _monitorObject = new object();
            /// <summary>
            /// Auto-reset, so several adds made before the thread waits collapse into a single
            /// wake-up. That is enough, because each wake-up drains everything pending.
            /// </summary>
            private readonly AutoResetEvent _batchAvailableOrBatcherStopping = new AutoResetEvent(false);
            /// <summary>
            /// Manual-reset and set once, when RunBatcher leaves its loop. Stop waits on it.
            /// </summary>
            private readonly ManualResetEvent _batcherStoppedEvent = new ManualResetEvent(false);
            /// <summary>
            /// Cleared by Stop, or by RunBatcher itself when a send throws. Nothing sets it back to
            /// true.
            /// </summary>
            private bool _batcherRunning = true;

            private readonly ViewDesigner _batchMetrics = new ViewDesigner();

            //  -------------------------------------------------------------------------------------------
            public BatchSender(TreeNodeSerializer oUpdateMessageSender)
            {
                _localTreeNodeSerializer = oUpdateMessageSender;
                // Does not include the instance ID, which LogId appends for log messages.
                batcherId = oUpdateMessageSender.DisposeDirectory + "|" + oUpdateMessageSender.ConnectionData.EndpointType;

                // A background thread, so it does not keep the process alive on its own.
                var oThread = new Thread(RunBatcher) { IsBackground = true, Priority = ThreadPriority.Normal, Name = string.Format("Assigner Output Batcher {0}", batcherId) };
                oThread.Start();
                Utils.StoreEventArgsStubLoader.QuoteOptions(oThread);
            }

            //  -------------------------------------------------------------------------------------------
            private string LogId { get { return batcherId + "|" + _localTreeNodeSerializer.ProcessNetwork; } } // for logging

            //  -------------------------------------------------------------------------------------------
            public ViewDesigner Metrics
            {
                get
                {
                    // Takes both locks in the standard order and returns a copy. RunBatcher also
                    // uses this to read the current peak list send time before it takes the lock.
                    lock (_monitorObject) { lock (_batchMetrics) { return new ViewDesigner(_batchMetrics); } }
                }
            }

            //  -------------------------------------------------------------------------------------------
            public void Stop()
            {
                _batcherRunning = false; // get RunBatcher to exit on next check of _batcherRunning
                _batchAvailableOrBatcherStopping.Set(); // wake up RunBatcher in case it is waiting
                // If the thread already exited after a send failure, the event is already set and
                // this returns at once. Otherwise it blocks until any ReturnBatch call in progress
                // has returned.
                _batcherStoppedEvent.WaitOne(); // let RunBatcher terminate normally before destroying any objects it uses
                // Runs only after the thread has exited. Any elements not yet sent are thrown away
                // and never reach the client.
                lock (_monitorObject)
                {
                    if (_elemList != null) _elemList.Clear();
                    _elemList = null;
                    _batchQ.Clear();
                    _batchQ = null;
                }
            }

            //  -------------------------------------------------------------------------------------------
            public void AddToBatch(AssignerBatchElem oAssignerBatchElem)
            {
                // Checked outside the lock. Once the batcher has stopped, new elements are only
                // traced and then dropped.
                if (_batcherRunning)
                {
                    lock (_monitorObject)
                    {
                        // Rolls the current list over when it is full, so every queued list holds
                        // exactly 100 elements. For example, 250 adds with no drain in between
                        // leave two queued lists and a current list of 50.
                        if (_elemList != null && _elemList.Count >= maxListsizeSize)
                        {
                            _batchQ.Enqueue(_elemList);
                            _elemList = null;
                        }

                        if (_elemList == null) _elemList = new List<AssignerBatchElem>();

                        var newProxyDisplay = oAssignerBatchElem as ReturnProxyDisplayBatchElem;
                        bool replacedElem = false;
                        // Merges timecode displays. The newest earlier entry in the current list
                        // with the same function handle and the same display runtime type is
                        // overwritten in place, keeping its position. Lists already queued are not
                        // searched. For example, with [A(h1), B(h2), C(h1)] a new h1 element
                        // replaces C and leaves A.
                        if (newProxyDisplay != null && newProxyDisplay.Display is TimecodeValueEventArgs)
                        {
                            for (var i = _elemList.Count - 1; i >= 0; i--)
                            {
                                var oldProxyDisplay = _elemList[i] as ReturnProxyDisplayBatchElem;
                                if (oldProxyDisplay != null &&
                                    oldProxyDisplay.FunctionHandle == newProxyDisplay.FunctionHandle &&
                                    oldProxyDisplay.Display.GetType() == newProxyDisplay.Display.GetType())
                                {
                                    _elemList[i] = oAssignerBatchElem;
                                    replacedElem = true;
                                    // Setting i to -1 ends the loop after the first match,
                                    // counting from the end.
                                    i = -1;
                                }
                            }
                        }

                        if (!replacedElem)
                        {
                            _elemList.Add(oAssignerBatchElem);
                        }

                        // Set while still holding the lock, so the woken thread finds this element
                        // when it takes the lock.
                        _batchAvailableOrBatcherStopping.Set();
                    }
                }
                else
                {
                    // Checks the switch first, so the message is only formatted when error tracing
                    // is enabled.
                    if (_trace.Switch.ShouldTrace(TraceEventType.Error))
                    {
                        _trace.TraceEvent(TraceEventType.Error, 0,
                            "{0}: Call to add message to stopped batcher {1}",
                            "AddToBatch", LogId);
                    }
                }
            }

            //  -------------------------------------------------------------------------------------------
            private void RunBatcher()
            {
                Utils.StoreEventArgsStubLoader.QuoteOptions();

                // Each pass waits for a signal, then sends everything that has built up since the
                // last pass.
                while (_batcherRunning)
                {
                    try
                    {
                        // Waits with no timeout. Only AddToBatch and Stop set this event.
                        _batchAvailableOrBatcherStopping.WaitOne();

                        if (_batcherRunning)
                        {
                            Queue<List<AssignerBatchElem>> qList = null;
                            int totalData = 0;
                            // Starts from the stored peak, so the value passed to
                            // UpdateSendMetrics is never lower than the recorded maximum.
                            int longestSend = Metrics.MaxTimeTakenForElemListSend;

                            List<AssignerBatchElem> pendingList;
                            List<AssignerBatchElem> workList;
                            bool lockTaken = false;
                            int queueSendStart;

                            try
                            {
                                // Uses the lockTaken pattern, so the finally block releases the
                                // monitor only if it was acquired. UpdateQueueDepthMetric enters
                                // the same monitor again, which is allowed because Monitor is
                                // reentrant.
                                Monitor.Enter(_monitorObject, ref lockTaken);
                                queueSendStart = Environment.TickCount;

                                UpdateQueueDepthMetric();

                                if (_batchQ.Count > 0)
                                {
                                    // Swaps in an empty queue, so producers can keep adding while
                                    // this thread sends without holding the lock.
                                    qList = _batchQ;
                                    _batchQ = new Queue<List<AssignerBatchElem>>();
                                }

                                // Also takes the partial list, so the next AddToBatch starts a new
                                // one. Nothing waits for the list to fill up.
                                pendingList = _elemList;
                                _elemList = null;
                            }
                            finally
                            {
                                if (lockTaken)
                                    Monitor.Exit(_monitorObject);
                            }

                            if (_batcherRunning)
                            {
                                // Sends the queued lists first, in FIFO order, and then the
                                // partial list, which keeps the order in which elements were
                                // added. For example, with two queued lists and a partial list
                                // there are three sends, and the fourth pass finds workList null
                                // and exits.
                                do
                                {
                                    if (qList != null && qList.Count > 0)
                                    {
                                        workList = qList.Dequeue();
                                    }
                                    else
                                    {
                                        workList = pendingList;
                                        pendingList = null;
                                    }

                                    if (workList != null && _batcherRunning)
                                    {
                                        try
                                        {
                                            var listQueueSend = Environment.TickCount;
                                            // Counted before sending, so the elements of a list
                                            // whose send throws are still included in the total.
                                            totalData += workList.Count;

                                            // If the channel is not Opened, the list is dropped
                                            // with only an error trace. It still counts as sent
                                            // and updates the activity time.
                                            SendListToDlr(workList);

                                            var listQueueSendEnd = Environment.TickCount;
                                            _localTreeNodeSerializer.QuoteDisk = listQueueSendEnd;
                                            // The durations come from subtracting int TickCount
                                            // values. That subtraction stays correct when the
                                            // counter wraps, because int arithmetic is unchecked
                                            // by default.
                                            var listQueueSendTime = listQueueSendEnd - listQueueSend;

                                            if (listQueueSendTime > longestSend)
                                                longestSend = listQueueSendTime;

                                            // The list-size constant is reused here as a 100 ms
                                            // warning threshold.
                                            if (listQueueSendTime > maxListsizeSize)
                                            {
                                                _trace.TraceEvent(TraceEventType.Warning, 0,
                                                    "{0}: {1} elem List send time for {2} elems was {3}ms", "BatchSender", 
                                                    LogId, workList.Count, listQueueSendTime);
                                            }
                                        }
                                        catch (Exception oEx)
                                        {
                                            _trace.TraceEvent(TraceEventType.Error, 0, "{0}: Failed to return batch to client {1}", "BatchSender", LogId);
                                            _trace.TraceEvent(TraceEventType.Error, 0, "{0}", oEx);
                                            // Aborts the channel and ends the loop, so any
                                            // remaining lists are dropped and the thread exits.
                                            // _active on the serializer stays true, so later adds
                                            // reach AddToBatch, which only traces them.
                                            _localTreeNodeSerializer.SelectMenu();
                                            _batcherRunning = false;
                                        }
                                    }
                                    Thread.Yield();
                                }
                                while (workList != null && _batcherRunning);

                                // The time recorded runs from taking the lock to now, covering
                                // every send and yield in this pass. It is recorded even when a
                                // send failed during the pass.
                                UpdateSendMetrics(longestSend, Environment.TickCount - queueSendStart, totalData);
                            }
                        }
                    }
                    catch (Exception oEx)
                    {
                        _trace.TraceEvent(TraceEventType.Error, 0, "{0}: Unhandled exception for batcher {1}: {2}", "BatchSender", LogId, oEx);
                        // Otherwise the exception is swallowed and the loop waits again. A rethrow
                        // leaves RunBatcher before _batcherStoppedEvent is set.
                        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                            throw;
                    }

                    Thread.Yield();
                }

                _trace.TraceEvent(TraceEventType.Information, 0, "{0}: Batcher {1} terminating...", "BatchSender", LogId);
                // Releases Stop, which is blocked waiting for this thread to finish.
                _batcherStoppedEvent.Set();
            }

            //  -------------------------------------------------------------------------------------------
            private void SendListToDlr(List<AssignerBatchElem> elemList)
            {
                // Reads the channel state and the callback channel through ExtractBuilder, which
                // still works but traces an error once the subscriber is inactive.
                if (_localTreeNodeSerializer.ExtractBuilder.Channel.State == CommunicationState.Opened)
                {
                    var start = Environment.TickCount;
                    // Sends the service's AllocateContext, the server location and the list
                    // wrapped in an AssignerBatchSend to the subscriber's callback.
                    _localTreeNodeSerializer.ExtractBuilder.GetCallbackChannel<IAssignerServiceCallback>().ReturnBatch(
                            _localTreeNodeSerializer._assignerService.AllocateContext, _localTreeNodeSerializer._serverLocation, new AssignerBatchSend(elemList));
                    var callDuration = Environment.TickCount - start;

                    // Only _batchMetrics is locked here, since the caller does not hold
                    // _monitorObject. The timing covers only calls that were actually made.
                    lock (_batchMetrics)
                    {
                        if (callDuration > _batchMetrics.MaxTimeTakenForIndividualElemSend)
                            _batchMetrics.MaxTimeTakenForIndividualElemSend = callDuration;
                        _batchMetrics.AggregateSendCallTicks += callDuration;
                        _batchMetrics.TotalSendCallCount += 1;
                    }
                }
                else
                {
                    _trace.TraceEvent(TraceEventType.Error, 0, "{0}: Cannot send batch as channel is not opened {1}", "BatchSender", LogId);
                }
            }

            //  -------------------------------------------------------------------------------------------
            private void UpdateQueueDepthMetric()
            {
                // The caller already holds _monitorObject, so this nested lock re-enters it. The
                // depth counts full lists, not elements: three queued lists give a depth of 3,
                // which is 300 elements.
                lock (_monitorObject)
                {
                    lock (_batchMetrics)
                    {
                        if (_batchQ.Count > _batchMetrics.MaxBatchQueueDepth)
                            _batchMetrics.MaxBatchQueueDepth = _batchQ.Count;
                    }
                }
            }

            //  -------------------------------------------------------------------------------------------
            private void UpdateSendMetrics(int longestSend, int batchSendTime, int batchTotal)
            {
                // Raises each peak only when exceeded and adds this pass's element count to the
                // running total, including elements dropped because the channel was not open.
                lock (_monitorObject)
                {
                    lock (_batchMetrics)
                    {
                        if (batchSendTime > _batchMetrics.MaxTimeTakenForQueueSend)
                            _batchMetrics.MaxTimeTakenForQueueSend = batchSendTime;
                        if (batchTotal > _batchMetrics.MaxTotalCount)
                            _batchMetrics.MaxTotalCount = batchTotal;
                        if (longestSend > _batchMetrics.MaxTimeTakenForElemListSend)
                            _batchMetrics.MaxTimeTakenForElemListSend = longestSend;
                        _batchMetrics.TotalElementCount += batchTotal;
                    }
                }
            }
        }
    }
}
