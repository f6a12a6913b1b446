using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using PRIRORA.AssignerInterface;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerService
{
  /// <summary>
  /// Object held by AssignerService about a subscriber.
  /// </summary>
  public class AssignerServiceSubscriberInfo
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="context">The WCF context for the subscriber</param>
    /// <param name="clientConnection">Connection information for the subscriber</param>
    /// <param name="clientsIdeaOfServerLocation">The subscriber's idea of our location</param>
    /// <param name="service">The service holding this subscriber</param>
    public AssignerServiceSubscriberInfo(OperationContext context, ClientConnectionData clientConnection, ServerLocation clientsIdeaOfServerLocation, AssignerService service)
    {
      // Name, EndpointType and ClientInstanceId read _connectionData, so it must be assigned
      // before _fullName is built.
      _connectionData = clientConnection;
      _context = context;
      _clientsIdeaOfServerLocation = clientsIdeaOfServerLocation;
      _service = service;
      // Creating the Batcher starts its sending thread at once; it reads Name and ClientInstanceId
      // from this object, which depend on _connectionData set above.
      _batcher = new Batcher(this);
      _fullName = Name + "|" + ConnectionData.EndpointType + "|" + ClientInstanceId;

      // Without an Index the surface ID is left at its default and only an error is traced;
      // construction still succeeds.
      if (clientConnection.Index.HasValue)
        SurfaceId = new SurfaceId(clientConnection.ConnectivityMode, clientConnection.Index.Value);
      else
        _trace.TraceEvent(TraceEventType.Error, 0, "AssignerServiceSubscriberInfo: Could not set Surface ID as Index was null.");

      // Starts the last-update clock at creation so a new subscriber does not look stale before
      // its first batch is sent.
      LastUpdateTicks = Environment.TickCount;
    }


    /// <summary>
    /// The device's idea of its Surface ID
    /// </summary>
    public SurfaceId SurfaceId
    {
      get => _surfaceId;
      set => _surfaceId = value;
    }


    /// <summary>
    /// The device's idea of its (server) location
    /// </summary>
    public ServerLocation ClientsIdeaOfServerLocation => _clientsIdeaOfServerLocation;


    /// <summary>
    /// Connection information for this subscriber.
    /// </summary>
    public ClientConnectionData ConnectionData => _connectionData;


    /// <summary>
    /// Only traces on inactive access and returns the state; it never throws, so callers must check
    /// the result themselves.
    /// </summary>
    private bool CheckActive()
    {
      if (!_active)
        _trace.TraceEvent(TraceEventType.Error, 0, "CheckActive: Attempt to access a subscriber {0} which has been prepared for removal.", _fullName);
      return _active;
    }


    /// <summary>
    /// Prepare subscriber for removal.
    /// Ensures shutdown of batcher thread.
    /// Nulls batcher reference to reclaim resources.
    /// </summary>
    public void PrepareSubscriberForRemoval()
    {
      // Cleared first so AddToBatch callers stop queueing before the batcher is ended.
      _active = false;

      // Blocks until the batcher thread has left its loop, so nothing is still sending once this
      // returns.
      _batcher.End();

      // After this any Show or Batch call on the subscriber must go through the _active check, or
      // it would dereference null.
      _batcher = null;
    }


    #region Properties
    /// <summary>
    /// Whether this subscriber is active i.e. has not been prepared for removal (will be once removed)
    /// </summary>
    public bool Active => _active;


    /// <summary>
    /// The WCF context for the subscriber.
    /// Access through this property to get an exception if an existing subscriber was finished with.
    /// </summary>
    public OperationContext Context
    {
      get
      {
        // Only traces when inactive; the context is still returned.
        CheckActive();

        return _context;
      }
    }


    /// <summary>
    /// Name of the client.
    /// Wrapper around _connectionData.EndpointMachineName.
    /// </summary>
    public string Name => ConnectionData.EndpointMachineName;


    /// <summary>
    /// Instance id of the client.
    /// Wrapper around _connectionData.InstanceId.
    /// </summary>
    public int ClientInstanceId => ConnectionData.InstanceId;


    /// <summary>
    /// FullName of the subscriber (for diagnostics).
    /// </summary>
    public string DiagName => _fullName;


    /// <summary>
    /// When the last update from this subscriber was processed.
    /// </summary>
    public int LastUpdateTicks
    {
      get { lock (_lockLastUpdateTimeObj) { return _lastUpdateTime; } }
      set { lock (_lockLastUpdateTimeObj) { _lastUpdateTime = value; } }
    }
    #endregion


    /// <summary>
    /// Abort the underlying WCF channel if not already closed
    /// Wrapper for Context.Channel.Abort.
    /// </summary>
    public void AbortChannel()
    {
      CheckActive();

      if (Context.Channel.State != CommunicationState.Closed)
        Context.Channel.Abort();
    }


    /// <summary>
    /// Return the service callback version.
    /// </summary>
    public int CallbackVersion()
    {
      // The version is asked of the client once and cached; a failed call caches 1, so it is never
      // retried.
      if (!_callbackVersion.HasValue)
      {
        try
        {
          _callbackVersion = Context.GetCallbackChannel<IAssignerServiceCallback>().AssignerServiceCallbackVersion();
        }
        catch (Exception)
        {
          _trace.TraceEvent(TraceEventType.Error, 0, "CallbackVersion: Failed to determine callback version.");
          _callbackVersion = 1;
        }
      }

      return _callbackVersion.Value;
    }

    /// <summary>
    /// Wraps within 0..0x7fffffff by masking the sign bit, so the number never goes negative and
    /// never collides with TimeCodeSequenceNo (-2). For example, 0x7fffffff plus 1 masks to 0.
    /// </summary>
    private int IncrementSequenceNo()
    {
      lock (_sequenceNoLock)
      {
        _sequenceNo = ++_sequenceNo & 0x7fffffff;
        return _sequenceNo;
      }
    }

    /// <summary>
    /// Add an item to the batch to be returned to the subscriber on this HouseKeeping period or sooner
    /// if the batch fills up.
    /// </summary>
    /// <param name="functionHandle">The functionHandle for this message</param>
    /// <param name="e">The value event args indicating the change of value</param>
    public void BatchSpecificReturnProxyDisplay(int functionHandle, ref ValueEventArgs e)
    {
      if (!CheckActive())
      {
        _trace.TraceEvent(TraceEventType.Error, 0, "BatchSpecificReturnProxyDisplay: Subscriber {0} is not active.", _fullName);
        return;
      }

      // The caller's args are cloned so the queued element is not changed by later edits; the
      // caller receives the stamped copy through ref only if queueing did not throw.
      ValueEventArgs copiedE = (ValueEventArgs)e.Clone();
      // Timecode values already stamped with TimeCodeSequenceNo keep that marker; every other
      // value gets a fresh number.
      if (!(copiedE is TimecodeValueEventArgs) ||
          copiedE.SequenceNo != TimeCodeSequenceNo)
        copiedE.SequenceNo = IncrementSequenceNo();

      try
      {
        _batcher.AddToBatch(new ReturnProxyDisplayBatchElem(functionHandle, copiedE) { SequenceNo = copiedE.SequenceNo });

        e = copiedE;
      }
      catch (Exception oe)
      {
        _trace.TraceEvent(TraceEventType.Error, 0, "BatchSpecificReturnProxyDisplay: Failed for subscriber {0} because {1}", _fullName, oe);
      }
    }


    /// <summary>
    /// Add an item to the batch to be returned to the subscriber on this HouseKeeping period or sooner
    /// if the batch fills up.
    /// </summary>
    /// <param name="functionHandle">The functionHandle for this message</param>
    /// <param name="controlHandle">The controlHandle for this message</param>
    /// <param name="e">The value event args indicating the change of value</param>
    public void BatchSpecificReturnProxyPrepareAndControlHandle(int functionHandle, int controlHandle, ref PrepareEventArgs e)
    {
      if (!CheckActive())
      {
        _trace.TraceEvent(TraceEventType.Error, 0, "BatchSpecificReturnProxyPrepareAndControlHandle: Subscriber {0} is not active.", _fullName);
        return;
      }

      PrepareEventArgs copiedE = (PrepareEventArgs)e.Clone();
      // As with display values, the TimeCodeSequenceNo marker is kept and any other value is
      // renumbered.
      if (copiedE.SequenceNo != TimeCodeSequenceNo)
        copiedE.SequenceNo = IncrementSequenceNo();

      try
      {
        _batcher.AddToBatch(new ReturnProxyPrepareAndControlInfoBatchElem(functionHandle, controlHandle, copiedE) { SequenceNo = copiedE.SequenceNo });

        e = copiedE;
      }
      catch (Exception oe)
      {
        _trace.TraceEvent(TraceEventType.Error, 0, "BatchSpecificReturnProxyPrepareAndControlHandle: Failed for subscriber {0} because {1}", _fullName, oe);
      }
    }


    /// <summary>
    /// Add an item to the batch to be returned to the subscriber on this HouseKeeping period or sooner
    /// if the batch fills up.
    /// </summary>
    /// <param name="functionHandle">The functionHandle for this message</param>
    /// <param name="controlHandle">The controlHandle for this message</param>
    public void BatchReturnExpiredFunctionHandle(int functionHandle, int controlHandle)
    {
      if (!CheckActive())
      {
        _trace.TraceEvent(TraceEventType.Error, 0, "BatchReturnExpiredFunctionHandle: Subscriber {0} is not active.", _fullName);
        return;
      }

      try
      {
        _batcher.AddToBatch(new ReturnExpiredFunctionHandleBatchElem(functionHandle, controlHandle));
      }
      catch (Exception oe)
      {
        _trace.TraceEvent(TraceEventType.Error, 0, "BatchReturnExpiredFunctionHandle: Failed for subscriber {0} because {1}", _fullName, oe);
      }
    }

    internal void SendNewFunctionAddedMessage(FunctionId functionId)
    {
      if (!CheckActive())
      {
        _trace.TraceEvent(TraceEventType.Error, 0, "BatchSpecificReturnNewFunctionAdded: Subscriber {0} is not active.", _fullName);
        return;
      }

      // Unlike the other Batch methods this has no try/catch, so a failure reaches the caller.
      _batcher?.AddToBatch(new ReturnNewFunctionAddedElem
      {
        FunctionId = new FunctionId(functionId)
      });
    }
    #region ToString, Show
    /// <summary>
    /// Show (assumed multi-line) information about this subscriber.
    /// </summary>
    /// <param name="preamble">Preamble to put on the front of every string written.</param>
    public void Show(string preamble)
    {
      Console.WriteLine("{0}Active {1}", preamble, _active);
      Console.WriteLine("{0}Subscriber's (other end's) EndpointType [{1}]", preamble, ConnectionData.EndpointType);
      Console.WriteLine("{0}Subscriber's (other end's) name \"{1}\"", preamble, ConnectionData.EndpointMachineName);
      Console.WriteLine("{0}Subscriber's (other end's) instance ID [{1}]", preamble, ConnectionData.InstanceId);
      Console.WriteLine("{0}Subscriber's (other end's) idea of our location [{1}]", preamble, _clientsIdeaOfServerLocation);
      Console.WriteLine("{0}Service callback version [{1}]", preamble, _callbackVersion.HasValue ? _callbackVersion.Value.ToString() : "Not Determined");
      Console.WriteLine("{0}Subscriber's (other end's) Surface ID [{1}]", preamble, _surfaceId);

      Console.WriteLine("{0}Detailed Connection info:", preamble);
      ConnectionData.Show(preamble + "  ");

      // After removal the batcher is null, so metrics are shown only while active.
      if (_active)
      {
        Console.WriteLine("{0}Batcher Metrics:", preamble);
        _batcher?.QueueMetrics.Show(preamble + "  ");
      }

      Console.WriteLine("{0}Information on AssignerService:", preamble);
      _service.Show(preamble + "  ");
    }

    /// <summary>
    /// To string.
    /// </summary>
    /// <returns>String version of this.</returns>
    public override string ToString()
    {
      return string.Format("{0}:{1}:{2}:ChanState={3}:Active={4}", ConnectionData.EndpointMachineName, ComponentTypeEx.ShortEnumName(ConnectionData.EndpointType), ConnectionData.InstanceId, ConnectionData.Channel != null ? ConnectionData.Channel.State.ToString() : "null", _active);
    }

    internal class QueueMetrics
    {
      public QueueMetrics()
      {
      }

      public QueueMetrics(QueueMetrics rhs)
      {
        MaxBatchQueueDepth = rhs.MaxBatchQueueDepth;
        MaxTimeTakenForQueueSend = rhs.MaxTimeTakenForQueueSend;
        MaxTimeTakenForElemListSend = rhs.MaxTimeTakenForElemListSend;
        MaxTotalCount = rhs.MaxTotalCount;
        TotalElementCount = rhs.TotalElementCount;
        MaxTimeTakenForIndividualElemSend = rhs.MaxTimeTakenForIndividualElemSend;
        TotalSendCallCount = rhs.TotalSendCallCount;
        AggregateSendCallTicks = rhs.AggregateSendCallTicks;
      }

      public int MaxBatchQueueDepth { get; set; }
      public int MaxTimeTakenForQueueSend { get; set; }
      public int MaxTotalCount { get; set; }
      public int MaxTimeTakenForElemListSend { get; set; }
      public int TotalElementCount { get; set; }
      public int MaxTimeTakenForIndividualElemSend { get; set; }
      public int TotalSendCallCount { get; set; }
      public double AggregateSendCallTicks { get; set; }

      public override string ToString()
      {
        return string.Format("Max queue depth={0}: max queue send time={1}ms: max elemList send time={2}ms", MaxBatchQueueDepth, MaxTimeTakenForQueueSend,
          MaxTimeTakenForElemListSend);
      }

      public void Show(string preamble)
      {
        // Locks on this instance, the same lock the batcher takes around _queueMetrics; a snapshot
        // copy is not shared with it, though. With no calls yet the average divides by zero and
        // prints NaN.
        lock (this)
        {
          Console.WriteLine("{0}Max queue depth {1} batches of items.", preamble, MaxBatchQueueDepth);
          Console.WriteLine("{0}Max total count {1} items.", preamble, MaxTotalCount);
          Console.WriteLine("{0}Max queue send time {1}ms.", preamble, MaxTimeTakenForQueueSend);
          Console.WriteLine("{0}Max elem list send time {1}.", preamble, MaxTimeTakenForElemListSend);
          Console.WriteLine("{0}Total elements sent {1}", preamble, TotalElementCount);
          Console.WriteLine("{0}Total WCF calls made {1}", preamble, TotalSendCallCount);
          Console.WriteLine("{0}Total / Average WCF call time {1} {2}", preamble, AggregateSendCallTicks, AggregateSendCallTicks / TotalSendCallCount);
          Console.WriteLine("{0}Longest WCF call time {1}", preamble, MaxTimeTakenForIndividualElemSend);
        }
      }
    }
    #endregion


    #region Batching

    private class Batcher
    {
      /// <summary>
      /// Used both as the batch size limit, in elements, and as the warning threshold for send
      /// time, in ms.
      /// </summary>
      private const int MaxTimeToSendBatchElemList = 100;

      public Batcher(AssignerServiceSubscriberInfo service)
      {
        _service = service;

        _batchName = _service.Name + "|" + _service.ConnectionData.EndpointType;

        Thread thread = new Thread(ThreadFn) { IsBackground = true, Priority = ThreadPriority.Normal, Name = "Assigner Output Batcher " + _batchName };
        thread.Start();
        ThreadManager.Add(thread);
      }

      private string BatcherName => string.Format("{0}|{1}", _batchName, _service.ClientInstanceId);

      /// <summary>
      /// Returns a copy under _lockObj and the _queueMetrics lock so readers never see a half-updated set of metrics.
      /// </summary>
      public QueueMetrics QueueMetrics { get { lock (_lockObj) { lock (_queueMetrics) { return new QueueMetrics(_queueMetrics); } } } }

      public void End()
      {
        // Order matters: clear _running, wake the thread so it sees the flag, then wait for it to
        // signal that it has stopped before freeing the queues.
        _running = false;
        _queueProcrastinatorMRE.Set();
        _stoppedAutoMRE.WaitOne();

        lock (_lockObj)
        {
          _batch?.Clear();
          _batch = null;

          _batchQueue.Clear();
          _batchQueue = null;

          _queueProcrastinatorMRE.Dispose();
          _stoppedAutoMRE.Dispose();
        }
      }

      public void AddToBatch(AssignerBatchElem elem)
      {
        if (!_running)
        {
          _trace.TraceEvent(TraceEventType.Error, 0, "AddToBatch: Call to add message to stopped batcher {0}", BatcherName);
          return;
        }

        lock (_lockObj)
        {
          // End may have run since the check above; its queues and events are then gone.
          if (!_running)
            return;

          // A full batch is moved to the queue rather than sent here; sending happens only on the
          // batcher thread. For example, the 101st element starts a new list.
          if (_batch != null && _batch.Count >= MaxTimeToSendBatchElemList)
          {
            _batchQueue.Enqueue(_batch);
            _batch = null;
          }
          if (_batch == null)
            _batch = new List<AssignerBatchElem>();

          ReturnProxyDisplayBatchElem displayElem = elem as ReturnProxyDisplayBatchElem;
          bool replaced = false;
          // A timecode display replaces the newest unsent entry for the same handle and args type,
          // so only the latest value is sent. This applies only within the current list, not to
          // lists already queued.
          if (displayElem?.Display is TimecodeValueEventArgs)
          {
            for (int i = _batch.Count - 1; i >= 0; i--)
            {
              ReturnProxyDisplayBatchElem existing = _batch[i] as ReturnProxyDisplayBatchElem;
              if (existing != null && existing.FunctionHandle == displayElem.FunctionHandle &&
                  existing.Display.GetType() == displayElem.Display.GetType())
              {
                _batch[i] = elem;
                replaced = true;
                break;
              }
            }
          }

          if (!replaced)
            _batch.Add(elem);

          // An auto-reset event, so many adds between sends wake the thread only once.
          _queueProcrastinatorMRE.Set();
        }
      }



      private void ThreadFn()
      {
        ThreadManager.Add((string)null);
        while (_running)
        {
          try
          {
            _queueProcrastinatorMRE.WaitOne();

            if (_running)
            {
              List<AssignerBatchElem> batch;
              Queue<List<AssignerBatchElem>> batchQueue = null;
              int tickStart = Environment.TickCount;
              int elemCount = 0;
              // Starts from the stored maximum, so UpdateMetrics only ever raises it.
              int maxTimeTakenForElemListSend = QueueMetrics.MaxTimeTakenForElemListSend;

              // lock to prevent other thread writing to batches while sending out content
              lock (_lockObj)
              {
                tickStart = Environment.TickCount;

                TakeStatisticsSnapshot();

                if (_batchQueue.Count > 0)
                {
                  batchQueue = _batchQueue;
                  _batchQueue = new Queue<List<AssignerBatchElem>>();
                }

                batch = _batch;
                _batch = null;
              }

              if (_running)
              {
                List<AssignerBatchElem> sendList;

                // Drains the queued lists first, then the current batch, and stops once both are
                // empty.
                do
                {
                  if (batchQueue != null && batchQueue.Count > 0)
                    sendList = batchQueue.Dequeue();
                  else
                  {
                    sendList = batch;
                    batch = null;
                  }

                  if (sendList != null && _running)
                  {
                    try
                    {
                      int tick = Environment.TickCount;

                      elemCount += sendList.Count;

                      ReturnBatchToClient(sendList);

                      int delta = Environment.TickCount;

                      // LastUpdateTicks becomes the time of the last successful send, not of the
                      // last client input.
                      _service.LastUpdateTicks = delta;

                      // Environment.TickCount wraps, but int subtraction still gives the right
                      // elapsed value across the wrap.
                      int batchToClientTicks = delta - tick;

                      if (batchToClientTicks > maxTimeTakenForElemListSend)
                        maxTimeTakenForElemListSend = batchToClientTicks;
                      if (batchToClientTicks > MaxTimeToSendBatchElemList)
                        _trace.TraceEvent(TraceEventType.Warning, 0, "BatchSender: {0} elem List send time for {1} elems was {2}ms", BatcherName, sendList.Count, batchToClientTicks);
                    }
                    catch (Exception e)
                    {
                      _trace.TraceEvent(TraceEventType.Error, 0, "BatchSender: Failed to return batch to client {0} because {1}", BatcherName, e.Message);
                      // Any send failure aborts the channel and stops this batcher permanently;
                      // elements still pending are dropped.
                      _service.AbortChannel();
                      _running = false;
                    }
                  }
                  Thread.Yield();
                } while (sendList != null && _running);

                UpdateMetrics(maxTimeTakenForElemListSend, Environment.TickCount - tickStart, elemCount);
              }
            }

          }
          catch (Exception e)
          {
            _trace.TraceEvent(TraceEventType.Error, 0, "BatchSender: Unhandled exception for batcher {0}: {1}", BatcherName, e);
            if (ProcessUtil.UnhandledExceptionsTerminateProcess)
              throw;
            // else continue
          }

          Thread.Yield();
        } // _running loop

        _trace.TraceEvent(TraceEventType.Information, 0, "BatchSender: Batcher {0} terminating...", BatcherName);

        _stoppedAutoMRE.Set();
      }

      private void ReturnBatchToClient(List<AssignerBatchElem> sendList)
      {
        // When the channel is not open the list is traced and discarded, not requeued.
        if (_service.Context.Channel.State == CommunicationState.Opened)
        {
          int tickStart = Environment.TickCount;
          _service.Context.GetCallbackChannel<IAssignerServiceCallback>().ReturnBatch(_service._service.ServerInstanceId, _service._clientsIdeaOfServerLocation, new AssignerBatchSend(sendList));
          int delta = Environment.TickCount - tickStart;
          lock (_queueMetrics)
          {
            if (delta > _queueMetrics.MaxTimeTakenForIndividualElemSend)
              _queueMetrics.MaxTimeTakenForIndividualElemSend = delta;
            _queueMetrics.AggregateSendCallTicks += delta;
            _queueMetrics.TotalSendCallCount++;
          }
        }
        else
          _trace.TraceEvent(TraceEventType.Error, 0, "BatchSender: Cannot send batch as channel is not opened {0}", BatcherName);
      }

      /// <summary>
      /// Called while _lockObj is already held; the nested lock is re-entrant, and the order
      /// _lockObj then _queueMetrics matches UpdateMetrics, avoiding deadlock.
      /// </summary>
      private void TakeStatisticsSnapshot()
      {
        lock (_lockObj)
        {
          lock (_queueMetrics)
          {
            if (_batchQueue.Count > _queueMetrics.MaxBatchQueueDepth)
              _queueMetrics.MaxBatchQueueDepth = _batchQueue.Count;
          }
        }
      }

      private void UpdateMetrics(int maxTimeForElemListSend, int elapsedTime, int elemCount)
      {
        lock (_lockObj)
        {
          lock (_queueMetrics)
          {
            if (elapsedTime > _queueMetrics.MaxTimeTakenForQueueSend)
              _queueMetrics.MaxTimeTakenForQueueSend = elapsedTime;
            if (elemCount > _queueMetrics.MaxTotalCount)
              _queueMetrics.MaxTotalCount = elemCount;
            if (maxTimeForElemListSend > _queueMetrics.MaxTimeTakenForElemListSend)
              _queueMetrics.MaxTimeTakenForElemListSend = maxTimeForElemListSend;
            _queueMetrics.TotalElementCount += elemCount;
          }
        }
      }

      // ReSharper disable once InconsistentNaming
      private readonly AssignerServiceSubscriberInfo _service;
      private List<AssignerBatchElem> _batch;
      private Queue<List<AssignerBatchElem>> _batchQueue = new Queue<List<AssignerBatchElem>>();
      // ReSharper disable once InconsistentNaming
      private readonly object _lockObj = new object();
      // ReSharper disable once InconsistentNaming
      private readonly string _batchName;
      /// <summary>
      /// Despite the name this is auto-reset: each Set wakes the thread for exactly one pass.
      /// </summary>
      private readonly AutoResetEvent _queueProcrastinatorMRE = new AutoResetEvent(false);
      private bool _running = true;
      private readonly ManualResetEvent _stoppedAutoMRE = new ManualResetEvent(false);
      private readonly QueueMetrics _queueMetrics = new QueueMetrics();
    }
    #endregion


    #region Fields
    const int SequenceMax = 0x7fffffff;
    const int TimeCodeSequenceNo = -2;
    private readonly object _sequenceNoLock = new object();
    /// <summary>
    /// Starts 100 below the maximum, so the wrap to 0 happens early in a session. For example, the
    /// 101st increment gives 0.
    /// </summary>
    private int _sequenceNo = SequenceMax - 100;

    // ReSharper disable once InconsistentNaming
    private Batcher _batcher;
    // ReSharper disable once InconsistentNaming
    private readonly OperationContext _context;
    // ReSharper disable once InconsistentNaming
    private readonly ClientConnectionData _connectionData;
    // ReSharper disable once InconsistentNaming
    private readonly ServerLocation _clientsIdeaOfServerLocation;
    // ReSharper disable once InconsistentNaming
    private readonly AssignerService _service;
    // ReSharper disable once InconsistentNaming
    private readonly object _lockLastUpdateTimeObj = new object(); // only for lastUpdateTime
    // ReSharper disable once InconsistentNaming
    private int _lastUpdateTime;
    // ReSharper disable once InconsistentNaming
    private readonly string _fullName;

    // ReSharper disable once InconsistentNaming
    private int? _callbackVersion;
    // ReSharper disable once InconsistentNaming
    private SurfaceId _surfaceId;
    private bool _active = true;
    // ReSharper disable once InconsistentNaming
    private static readonly SeverityTraceSource _trace = new SeverityTraceSource("AssignerServiceSubscriberInfo");
    #endregion

  }
}
