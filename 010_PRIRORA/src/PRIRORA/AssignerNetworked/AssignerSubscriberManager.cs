/*
 * Accepts subscriber registrations and batched requests from remote assigner clients and turns
 * them into proxy controls, input delivery and assignment messages on the connected assigner.
 * HandleBatchInput sorts each batch element by type: create, expire and input elements go into
 * three separate worker queues, and assignment requests are merged into a pending dictionary. A
 * background thread drains that dictionary one assignment at a time. Subscribers are kept in a
 * dictionary keyed by client instance id. That dictionary doubles as a lock, and each subscriber
 * object is locked while its proxy controls change. Input that is too old is dropped, and a
 * rate-limited resynchronise request is sent for it. Diagnostic console commands report the last
 * batch, the last proxy execution and the subscriber list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerService;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerNetworked
{
    public class AssignerSubscriberManager : ISupportsAssignerService
    {
        #region ISupportsAssignerService Members
        /// <summary>
        /// Minimum gap between two resynchronise requests. It is shared by all subscribers through
        /// m_lastResynchroniseRequestTicks, so stale input from several clients still triggers at
        /// most one request per 2000 ms.
        /// </summary>
        const int ResynchroniseRequestIntervalMs = 2000;  // ms

        /// <summary>
        /// Registered subscribers keyed by client instance id. The dictionary object is also the
        /// lock that guards it, and Monitor locks are re-entrant, so FindSubscriber can be called
        /// while the lock is already held.
        /// </summary>
        readonly Dictionary<int, AssignerSubscriberInfo> m_subscribers = new Dictionary<int,AssignerSubscriberInfo>();
        static readonly SeverityTraceSource s_trace = new SeverityTraceSource("AssignerSubscriberManager", SourceLevels.Information);
        /// <summary>
        /// Signalled by MakeAssignmentForClient and waited on by MakeAssignmentForClientThread. As
        /// an auto-reset event, several signals before one wait wake the thread once, which is
        /// enough because the thread takes the whole pending dictionary.
        /// </summary>
        readonly AutoResetEvent m_assignmentsPending = new AutoResetEvent(false);
        readonly object m_pendingAssignmentsLock = new object();
        /// <summary>
        /// Null whenever nothing is pending; created on demand by MakeAssignmentForClient and
        /// swapped out to null by the worker thread, both under m_pendingAssignmentsLock.
        /// </summary>
        Dictionary<ulong, PendingAssignment> m_pendingAssignments;
        /// <summary>
        /// Consumer queues for the three kinds of batch element. Each is built in the constructor
        /// with its own action and thread priority, and every element put in them is a pooled
        /// QueuedBatchElem.
        /// </summary>
        PcDataQueue<QueuedBatchElem> m_proxyInputQueue;
        PcDataQueue<QueuedBatchElem> m_createProxyControlQueue;
        PcDataQueue<QueuedBatchElem> m_expireProxyControlQueue;
        /// <summary>
        /// Last batch size and arrival time, written by HandleBatchInput and only read by
        /// ShowServerInfo.
        /// </summary>
        int m_lastBatchSize;
        DateTime m_lastBatchRxTime;
        /// <summary>
        /// Set around each pac.Send in InjectProxyInput without locking, so ShowServerInfo copies
        /// them to locals before testing for null. Start and duration are raw Stopwatch timestamps,
        /// not milliseconds.
        /// </summary>
        ProxyAssignerControl m_currentlyExecuting, m_lastExecuted;
        long m_executionStartTimestamp, m_lastExecutionDuration;
        /// <summary>
        /// Age in milliseconds beyond which queued input counts as stale; fixed at 1000 by the
        /// constructor.
        /// </summary>
        readonly uint m_staleInputTimeoutMs;

        /// <summary>
        /// Immutable snapshot of one client's request to assign a function to a control, held until
        /// the assignment thread sends it.
        /// </summary>
        class PendingAssignment
        {
            readonly private int m_clientInstanceId;
            readonly private ControlId m_controlId;
            readonly private FunctionId m_functionId;
            readonly private AssignerFunctionLocation m_functionLocation;

            public PendingAssignment(int clientInstanceId, ControlId controlId, FunctionId functionId, AssignerFunctionLocation functionLocation)
            {
                m_clientInstanceId = clientInstanceId;
                m_controlId = controlId;
                m_functionId = functionId;
                m_functionLocation = functionLocation;
            }

            public int ClientInstanceId { get { return m_clientInstanceId; } }
            public ControlId ControlId { get { return m_controlId; } }
            public FunctionId FunctionId { get { return m_functionId; } }
            public AssignerFunctionLocation FunctionLocation { get { return m_functionLocation; } }
        }

        /// <summary>
        /// Pooled wrapper that pairs a batch element with the client instance id it came from, so
        /// queue actions know which subscriber to act on.
        /// </summary>
        class QueuedBatchElem : UtilsLib.MemoryPool.IMemoryPoolable
        {
            int m_clientInstanceId;
            AssignerBatchElem m_elem;

            public QueuedBatchElem()
            {}

            /// <summary>
            /// One pool shared by all three queues; HandleBatchInput takes objects from it and the
            /// queue actions return them with Free.
            /// </summary>
            static readonly UtilsLib.MemoryPool.MemoryPool<QueuedBatchElem> s_memoryPool = new UtilsLib.MemoryPool.MemoryPool<QueuedBatchElem>(true);

            public static UtilsLib.MemoryPool.MemoryPool<QueuedBatchElem> MemoryPool
            {
              get { return s_memoryPool; }
            }

            public int ClientInstanceId
            {
              get
              {
                return m_clientInstanceId;
              }
              set
              {
                m_clientInstanceId = value;
              }
            }

            public AssignerBatchElem Elem
            {
              get
              {
                return m_elem;
              }
              set
              {
                m_elem = value;
              }
            }

            #region MemoryPool.IMemoryPoolable Members

            /// <summary>
            /// Clears both fields so a pooled object does not keep the previous batch element alive
            /// or carry over the old client id.
            /// </summary>
            public void Reset()
            {
              ClientInstanceId = 0;
              Elem = null;
            }

            /// <summary>
            /// Returns this object to the pool; the caller must not touch it afterwards, because it
            /// may be handed out again.
            /// </summary>
            public void Free()
            {
              MemoryPool.Free(this);
            }

            #endregion
        }

        /// <summary>
        /// Returns null when the id is unknown; callers check this before using the result.
        /// </summary>
        AssignerSubscriberInfo FindSubscriber(int clientInstanceId)
        {
            AssignerSubscriberInfo cacheContent = null;
            lock (m_subscribers)
            {
                m_subscribers.TryGetValue(clientInstanceId, out cacheContent);
            }

            return cacheContent;
        }

        /// <summary>
        /// A duplicate id does not fail. The existing subscriber is removed first, through
        /// RemoveSubscriberInstance so that PrepareForRemoval runs, and then the new one is added.
        /// The nested lock on m_subscribers is allowed because the lock is re-entrant. Exceptions
        /// are traced, not rethrown.
        /// </summary>
        void ISupportsAssignerService.AddSubscriberInstance(AssignerServiceSubscriberInfo subscriberInfo)
        {
            try
            {
                lock (m_subscribers)
                {
                    if (m_subscribers.ContainsKey(subscriberInfo.ClientInstanceId))
                    {
                        // Remove existing instance
                        ((ISupportsAssignerService)this).RemoveSubscriberInstance(subscriberInfo.ClientInstanceId);

                        s_trace.TraceEvent
                        (
                            TraceEventType.Information,
                            0,
                            "AddSubscriberInstance removes subscriber: {0}",
                            subscriberInfo.DiagName
                        );
                    }

                    // m_subscribersCmdLevel is assigned by AddCommands during construction, so
                    // every subscriber is given the diagnostics command level.
                    m_subscribers.Add(subscriberInfo.ClientInstanceId, new AssignerSubscriberInfo(subscriberInfo, m_subscribersCmdLevel));

                    s_trace.TraceEvent
                    (
                        TraceEventType.Information,
                        0,
                        "AddSubscriberInstance adds subscriber: {0}",
                        subscriberInfo.DiagName
                    );
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent
                (
                    TraceEventType.Error,
                    0,
                    "AddSubscriberInstance {0} failed with {1}",
                    subscriberInfo.DiagName,
                    e
                );
            }
        }

        /// <summary>
        /// Unknown ids are traced as errors and otherwise ignored; exceptions are traced, not
        /// rethrown.
        /// </summary>
        void ISupportsAssignerService.RemoveSubscriberInstance(int clientInstanceId)
        {

            try
            {
                lock (m_subscribers)
                {
                    AssignerSubscriberInfo instance = FindSubscriber(clientInstanceId);
                    if (instance != null)
                    {
                        // The diagnostic name is captured before removal so the trace can still
                        // name the subscriber afterwards.
                        string diag =
                            (instance.ServiceSubscriberInfo != null)
                                ? instance.ServiceSubscriberInfo.DiagName
                                : "No Service Subscriber Info";

                        // PrepareForRemoval runs under the same per-subscriber lock that create,
                        // expire and find use, so it cannot interleave with a proxy-control change
                        // for this client.
                        lock (instance)
                        {
                            instance.PrepareForRemoval();
                        }

                        m_subscribers.Remove(clientInstanceId);

                        s_trace.TraceEvent
                        (
                            TraceEventType.Information,
                            0,
                            "RemoveSubscriberInstance removes an instance: {0} [{1}]",
                            clientInstanceId,
                            diag
                        );
                    }
                    else
                    {
                        s_trace.TraceEvent
                        (
                            TraceEventType.Error,
                            0,
                            "RemoveSubscriberInstance cannot find instance {0} to remove...",
                            clientInstanceId
                        );
                    }
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent
                (
                    TraceEventType.Error,
                    0,
                    "RemoveSubscriberInstance failed with {0}",
                    e
                );
            }
        }

        // Gets the subscriber's endpoint component type as a string
        string GetClientComponentTypeString(int clientInstanceId)
        {
            try
            {
                AssignerSubscriberInfo instance = FindSubscriber(clientInstanceId);
                if (instance != null)
                {
                    AssignerServiceSubscriberInfo subscriberInfo = instance.ServiceSubscriberInfo;
                    if (subscriberInfo != null)
                    {
                        ClientConnectionData connectionData = subscriberInfo.ConnectionData;
                        if (connectionData != null)
                        {
                            return (connectionData.EndpointType.ToString());
                        }
                        else
                        {
                            return "NoConnectionData";
                        }
                    }
                    else
                    {
                        return "NoSubscriberInfo";
                    }
                }
                else
                {
                    return "UnknownSubscriber";
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent
                (
                    TraceEventType.Error,
                    0,
                    "GetClientComponentTypeString: Failed because {0}",
                    e
                );
            }

            return "FailedToGetType";
        }

        /// <summary>
        /// Serialised by syncObject, so only one proxy control is created at a time. Returns -1
        /// when the function is unknown, the subscriber is missing or an exception occurs;
        /// otherwise it returns the lines value from the subscriber. The proxy is created under the
        /// subscriber lock, but Assign runs outside that lock.
        /// </summary>
        int ISupportsAssignerService.CreateProxyControl(int clientInstanceId, int functionHandle, FunctionId functionId)
        {
            lock (syncObject)
            {
              try
              {
                  s_trace.TraceEvent
                  (
                      TraceEventType.Verbose,
                      0,
                      "Assigner: CreateProxyControl: called for {0} FunHan: {1} Inst: {2}",
                      functionId, functionHandle, clientInstanceId
                  );

                  // The function is looked up before the subscriber, so an unknown function
                  // returns -1 without touching subscriber state.
                  AssignableFunction function = m_connectedAssigner.FindFunctionForClient(functionId);
                  if (function == null)
                  {
                      s_trace.TraceEvent
                      (
                          TraceEventType.Error,
                          0,
                          "CreateProxyControl failed to find function {0} for {1} instance {2}",
                          functionId,
                          GetClientComponentTypeString(clientInstanceId),
                          clientInstanceId
                      );

                      return -1;
                  }

                  // Stays -1 if the subscriber is not found, so that case returns "not allowed" as
                  // well.
                  int lines = -1; // Default is "not allowed"

                  AssignerSubscriberInfo instance = FindSubscriber(clientInstanceId);
                  if (instance != null)
                  {
                      ProxyAssignerControl pac;

                      lock(instance)
                      {
                          pac = instance.CreateProxyControl(functionId, functionHandle, out lines);
                      }

                      m_connectedAssigner.Assign(pac, function);
                  }
                  else
                  {
                      s_trace.TraceEvent
                      (
                          TraceEventType.Error,
                          0,
                          "Assigner: CreateProxyControl: failed to find subscriber for instance ID {0}",
                          clientInstanceId
                      );
                  }

                  s_trace.TraceEvent
                  (
                      TraceEventType.Verbose,
                      0,
                      "Assigner: CreateProxyControl: returning {0}",
                      lines
                  );

                  return lines;
              }
              catch (Exception e)
              {
                  s_trace.TraceEvent
                  (
                      TraceEventType.Error,
                      0,
                      "CreateProxyControl failed with {0}",
                      e
                  );

                  return -1;
              }
            }
        }

        /// <summary>
        /// Removal happens under the subscriber's lock; a missing subscriber or an exception is
        /// only traced.
        /// </summary>
        void ISupportsAssignerService.ExpireProxyControl(int clientInstanceId, int controlHandle, int functionHandle, FunctionId functionId)
        {
            try
            {
                AssignerSubscriberInfo instance = FindSubscriber(clientInstanceId);
                if (instance != null)
                {
                    lock(instance)
                    {
                      instance.ExpireProxyControl(controlHandle, functionHandle, functionId);
                    }
                }
                else
                {
                    s_trace.TraceEvent
                    (
                        TraceEventType.Error,
                        0,
                        "Assigner: ExpireProxyControl: failed to find subscriber for instance ID {0}",
                        clientInstanceId
                    );
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent
                (
                    TraceEventType.Error,
                    0,
                    "ExpireProxyControl failed with {0}",
                    e
                );
            }
        }

        /// <summary>
        /// Only the proxy lookup is done under the subscriber lock, and Send runs outside it, so
        /// slow input handling does not hold up create or expire calls for that client. The timing
        /// fields are written around Send for ShowServerInfo.
        /// </summary>
        void InjectProxyInput(int clientInstanceId, int controlHandle, ValueEventArgs value)
        {
            try
            {
                AssignerSubscriberInfo instance = FindSubscriber(clientInstanceId);
                if (instance != null)
                {
                    ProxyAssignerControl pac;

                    lock(instance)
                    {
                        pac = instance.FindProxyControl(controlHandle);
                    }

                    if (pac != null)
                    {
                        //State for expomentation in tools
                        m_executionStartTimestamp = Stopwatch.GetTimestamp();
                        m_currentlyExecuting = pac;

                        // Each value is stamped with the sending subscriber's surface id, cast to
                        // short, before it reaches the proxy control.
                        value.SurfaceId = (short)instance.ServiceSubscriberInfo.SurfaceId;
                        pac.Send(value);

                        //State for expomentation in tools
                        m_lastExecuted = m_currentlyExecuting;
                        // Duration is in Stopwatch timestamp ticks; ShowServerInfo converts it to
                        // milliseconds when printing.
                        m_lastExecutionDuration = Stopwatch.GetTimestamp() - m_executionStartTimestamp;
                        m_currentlyExecuting = null;
                    }
                    else
                    {
                        s_trace.TraceEvent
                        (
                            TraceEventType.Error,
                            0,
                            "InjectProxyInput: Could not find the proxy control {0}",
                            controlHandle
                        );
                    }
                }
                else
                {
                    s_trace.TraceEvent
                    (
                        TraceEventType.Error,
                        0,
                        "InjectProxyInput: Unable to find client for client instance ID {0}",
                        clientInstanceId
                    );
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent
                (
                    TraceEventType.Error,
                    0,
                    "InjectProxyInput: Failed with {0}",
                    e
                );
            }
        }

        /// <summary>
        /// Routes each batch element by type: create, expire and input elements go to their queues,
        /// while assignment requests go straight to MakeAssignmentForClient. Elements of any other
        /// type are skipped without a trace. Exceptions end the rest of the batch and are traced.
        /// </summary>
        void ISupportsAssignerService.HandleBatchInput(int clientInstanceId, AssignerBatchSend batchSend)
        {
          AssignerSubscriberInfo subscriber;

          try
          {
            subscriber = FindSubscriber(clientInstanceId);
            if (subscriber == null)
            {
              s_trace.TraceEvent
              (
                  TraceEventType.Error,
                  0,
                  "HandleBatchInput: Cannot find subscriber info for client {0}",
                  clientInstanceId
              );

              return;
            }

            // Recorded before the loop, so SINFO reports the full batch size even if later
            // elements are dropped.
            m_lastBatchSize = batchSend.Batch.Count;
            m_lastBatchRxTime = DateTime.Now;

            foreach (AssignerBatchElem elem in batchSend.Batch)
            {
              // Checked per element. Once access is withdrawn the rest of the batch is dropped,
              // but elements already queued stay queued.
              if (!subscriber.AccessAllowed)
              {
                // Client can't talk to this server any more.
                return;
              }

              if (elem is CreateProxyControlBatchElem)
              {
                QueuedBatchElem queued = QueuedBatchElem.MemoryPool.Get();
                queued.ClientInstanceId = clientInstanceId;
                queued.Elem =
                    elem as CreateProxyControlBatchElem;

                m_createProxyControlQueue.Enqueue(queued);
              }
              else if (elem is EpireProxyControlBatchElem)
              {
                QueuedBatchElem queued = QueuedBatchElem.MemoryPool.Get();
                queued.ClientInstanceId = clientInstanceId;
                queued.Elem =
                    elem as EpireProxyControlBatchElem;

                m_expireProxyControlQueue.Enqueue(queued);
              }
              else if (elem is SendProxyInputBatchElem)
              {
                // Stale checking applies only while enabled, more than InputTimeoutEnableDelayMs
                // after EnableInputTimeoutAfterDelay, and only for elements whose AddTime is
                // non-zero.
                if
                (
                    m_inputTimeoutEnabled &&
                    (Environment.TickCount - m_inputTimeoutEnabledTicks) > InputTimeoutEnableDelayMs &&
                    elem.AddTime != 0
                )
                {
                  long ticksNow = (long)EnvironmentEx.TickCount64;
                  // For example, AddTime 50000 with 51500 now gives 50000 + 1000 < 51500, so the
                  // element is stale with an age of 1500 ms. With 50800 now it would be queued.
                  if (elem.AddTime + m_staleInputTimeoutMs < ticksNow)
                  {
                    // The client appears to be stuck, so ask the service to have it
                    // resynchronise and discard the stale input.

                    AssignerBatchElem staleElem = elem;
                    long age = ticksNow - staleElem.AddTime;

                    // The complaint runs on a pool thread so the batch loop is not held up by the
                    // subscriber lock, the resynchronise call or tracing. The element is never
                    // queued either way.
                    Task.Run(
                      () =>
                      {
                        try
                        {
                          ThreadManager.AddAndSetDebugName("Stale input complaint");
                          string controlName = "Could not find control!";

                          ProxyAssignerControl proxyControl;
                          lock (subscriber)
                          {
                            proxyControl = subscriber.FindProxyControl(
                              ((SendProxyInputBatchElem)staleElem).ControlHandle);
                          }

                          if (proxyControl != null)
                          {
                            controlName = proxyControl.ToString();
                          }

                          long requestTicksNow = (long)EnvironmentEx.TickCount64;
                          long lastRequestTicks = Interlocked.Read(ref m_lastResynchroniseRequestTicks);
                          // Rate limit: the request is sent only if more than 2000 ms have passed
                          // and this task wins the compare-exchange. For example, with the last
                          // request at 10000, a task at 11500 sends nothing while one at 12500
                          // does. Of two tasks racing at 12500 only one sends.
                          if ((requestTicksNow - lastRequestTicks) > ResynchroniseRequestIntervalMs &&
                              Interlocked.CompareExchange(ref m_lastResynchroniseRequestTicks, requestTicksNow, lastRequestTicks) == lastRequestTicks)
                          {
                            m_connectedAssigner.Service.BackgroundSpecificPleaseResynchronise(
                              subscriber.ServiceSubscriberInfo);
                            s_trace.TraceEvent
                              (
                                TraceEventType.Error,
                                0,
                                "HandleBatchInput: Requesting that subscriber {0} resynchronise due to stale input.",
                                subscriber.ServiceSubscriberInfo.DiagName
                              );
                          }

                          // This discard trace is written for every stale element, whether or not
                          // a resynchronise request was sent.
                          s_trace.TraceEvent
                          (
                              TraceEventType.Error,
                              0,
                              "HandleBatchInput: Discarding stale input element for control:\"{0}\" value:[{1}] arrived after {2}mS [Add time:{3} Ticks now:{4}] Timeout:{5}",
                              controlName,
                              ((SendProxyInputBatchElem) staleElem).Value,
                              age,
                              elem.AddTime,
                              ticksNow,
                              m_staleInputTimeoutMs
                          );
                        }
                        catch (Exception e)
                        {
                          s_trace.TraceEvent
                          (
                              TraceEventType.Error,
                              0,
                              "HandleBatchInput: Got exception trying to complain about stale input: {0}",
                              e
                          );
                        }
                        finally
                        {
                          ThreadManager.ClearDebugName();
                        }
                      });

                    // Skips queuing the stale element.
                    continue;
                  }
                }

                QueuedBatchElem queued = QueuedBatchElem.MemoryPool.Get();
                queued.ClientInstanceId = clientInstanceId;
                queued.Elem =
                    elem as SendProxyInputBatchElem;

                m_proxyInputQueue.Enqueue(queued);
              }
              else if (elem is MakeAssignmentBatchElem)
              {
                // Assignment requests are not queued; they are merged into the pending dictionary
                // right away and sent later by the assignment thread.
                MakeAssignmentBatchElem assignmentElem = elem as MakeAssignmentBatchElem;

                ((ISupportsAssignerService) this).MakeAssignmentForClient
                (
                    clientInstanceId,
                    assignmentElem.ControlId,
                    assignmentElem.FunctionId,
                    assignmentElem.FunctionLocation
                );
              }
            }
          }
          catch (Exception e)
          {
            s_trace.TraceEvent
            (
                TraceEventType.Error,
                0,
                "BatchInput failed with {0}",
                e
            );
          }
        }

        /// <summary>
        /// Keyed by the control's 64-bit hash, so a newer request for the same control replaces one
        /// that has not been sent yet and only the latest goes out. The event is set after the lock
        /// is released.
        /// </summary>
        void ISupportsAssignerService.MakeAssignmentForClient(int clientInstanceId, ControlId controlId, FunctionId functionId, AssignerFunctionLocation functionLocation)
        {
            PendingAssignment pending = new PendingAssignment(clientInstanceId, controlId, functionId, functionLocation);
            lock (m_pendingAssignmentsLock)
            {
                if (m_pendingAssignments != null && m_pendingAssignments.ContainsKey(controlId.HashU64))
                {
                    m_pendingAssignments[controlId.HashU64] = pending;
                }
                else
                {
                    if (m_pendingAssignments == null)
                    {
                        m_pendingAssignments = new Dictionary<ulong, PendingAssignment>();
                    }

                    m_pendingAssignments.Add(controlId.HashU64, pending);
                }
            }

            m_assignmentsPending.Set();
        }
        #endregion

        // Send assignment messages on a thread
        void MakeAssignmentForClientThread()
        {
            // Runs until shutdown, but the shutdown flag is only checked after the event wakes the
            // thread.
            ThreadManager.Add();

            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                m_assignmentsPending.WaitOne();
                Dictionary<ulong, PendingAssignment> assignments;
                lock (m_pendingAssignmentsLock)
                {
                    // Takes the whole dictionary and leaves null, so new requests go into a fresh
                    // dictionary while this batch is sent without holding the lock.
                    assignments = m_pendingAssignments;
                    m_pendingAssignments = null;
                }

                if (assignments != null)
                {
                    foreach
                    (
                        var assignment in assignments
                    )
                    {
                        try
                        {
                            AssignerSubscriberInfo instance =
                              FindSubscriber
                              (
                                assignment.Value.ClientInstanceId
                              );

                            if (instance != null)
                            {
                                MakeAssignmentBatchElem assignmentElem =
                                    new MakeAssignmentBatchElem
                                    {
                                        ControlId = assignment.Value.ControlId,
                                        FunctionId = assignment.Value.FunctionId,
                                        FunctionLocation = assignment.Value.FunctionLocation
                                    };

                                ProxyPrepareDisplayData displayData = ProxyPrepareDisplayData.MemoryPool.Get();
                                displayData.Elem = assignmentElem;

                                // Reset comes before the enqueue so an earlier SetAssignmentMade
                                // cannot release this wait too soon. The wait then paces
                                // assignments one at a time, each for at most 1000 ms when no
                                // confirmation arrives.
                                m_assignmentMade.Reset();
                                m_connectedAssigner.EnqueueProxyPrepareDisplay(displayData);
                                m_assignmentMade.WaitOne(1000);
                            }
                            else
                            {
                                s_trace.TraceEvent
                                (
                                    TraceEventType.Error,
                                    0,
                                    "MakeAssignmentForClientThread: Unable to find client for client instance ID {0}",
                                    assignment.Value.ClientInstanceId
                                );
                            }
                        }
                        catch (Exception e)
                        {
                            s_trace.TraceEvent
                            (
                                TraceEventType.Error,
                                0,
                                "MakeAssignmentForClientThread: failed with {0}",
                                e
                            );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the assignment thread once initialisation ends; as a background thread it does
        /// not keep the process alive at exit.
        /// </summary>
        void LifetimeManagementOnEndInit(object sender, EventArgs args)
        {
            Thread thread = new Thread(MakeAssignmentForClientThread);
            thread.IsBackground = true;
            thread.Name = "Assigner Make Assignment For Client";
            thread.Start();

            ThreadManager.Add(thread);
        }

        /// <summary>
        /// Copies the element's sequence number into the value before injecting it, so the proxy
        /// control sees the sequence number from the batch. The pooled wrapper is freed only when
        /// injection completes without throwing. The exception is rethrown when the process is set
        /// to terminate on unhandled exceptions.
        /// </summary>
        void ProxyInputQueueAction(QueuedBatchElem queued)
        {
            try
            {
                ((SendProxyInputBatchElem)queued.Elem).Value.SequenceNo =
                    ((SendProxyInputBatchElem)queued.Elem).SequenceNo;

                InjectProxyInput
                (
                    queued.ClientInstanceId,
                    ((SendProxyInputBatchElem)queued.Elem).ControlHandle,
                    ((SendProxyInputBatchElem)queued.Elem).Value
                );
                queued.Free();
            }
            catch (Exception e)
            {
                s_trace.TraceEvent
                (
                    TraceEventType.Error,
                    0,
                    "ProxyInputQueueAction: Error handling proxy input {0}",
                    e
                );

                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Input is handled at Normal priority, above creation (BelowNormal) and expiry (Lowest).
        /// </summary>
        void CreateProxyInputQueue()
        {
            m_proxyInputQueue =
                new PcDataQueue<QueuedBatchElem>
                (
                    "Assigner Handle Proxy Input",
                    s_trace,
                    ProxyInputQueueAction,
                    ThreadPriority.Normal
                );
        }

        /// <summary>
        /// The lines value returned by CreateProxyControl is discarded here, because batched
        /// creation sends no reply. Exceptions are rethrown under the same process setting as
        /// input.
        /// </summary>
        void CreateProxyControlAction(QueuedBatchElem queued)
        {
            try
            {
                if (queued.Elem is CreateProxyControlBatchElem)
                {
                    CreateProxyControlBatchElem createElem =
                        queued.Elem as CreateProxyControlBatchElem;

                    ((ISupportsAssignerService)this).CreateProxyControl(queued.ClientInstanceId, createElem.FunctionHandle, createElem.FunctionId);
                }
                else
                {
                    s_trace.TraceEvent
                    (
                        TraceEventType.Error,
                        0,
                        "CreateProxyControlAction: Unexpected type of element."
                    );
                }
                queued.Free();
            }
            catch (Exception e)
            {
                s_trace.TraceEvent
                (
                    TraceEventType.Error,
                    0,
                    "CreateProxyControlAction: Error handling proxy function creation {0}",
                    e
                );

                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }

        void CreateCreateProxyControlQueue()
        {
            m_createProxyControlQueue =
                new PcDataQueue<QueuedBatchElem>
                (
                    "Assigner Create Proxy Control Queue",
                    s_trace,
                    CreateProxyControlAction,
                    ThreadPriority.BelowNormal
                );
        }

        /// <summary>
        /// Unlike the other two actions, exceptions here are only traced and never rethrown.
        /// </summary>
        void ExpireProxyControlAction(QueuedBatchElem queued)
        {
            try
            {
                if (queued.Elem is EpireProxyControlBatchElem)
                {
                    EpireProxyControlBatchElem expireElem =
                        queued.Elem as EpireProxyControlBatchElem;

                    ((ISupportsAssignerService)this).ExpireProxyControl
                    (
                        queued.ClientInstanceId,
                        expireElem.ControlHandle,
                        expireElem.FunctionHandle,
                        expireElem.FunctionId
                    );
                }
                else
                {
                    s_trace.TraceEvent
                    (
                        TraceEventType.Error,
                        0,
                        "ExpireProxyControlAction: Unexpected type of element."
                    );
                }
                queued.Free();
            }
            catch (Exception e)
            {
                s_trace.TraceEvent
                (
                    TraceEventType.Error,
                    0,
                    "HandleBatchInput: EpireProxyControl: {0}",
                    e
                );
            }
        }

        void CreateExpireProxyControlQueue()
        {
            m_expireProxyControlQueue =
                new PcDataQueue<QueuedBatchElem>
                (
                    "Assigner Expire Proxy Control Queue",
                    s_trace,
                    ExpireProxyControlAction,
                    ThreadPriority.Lowest
                );
        }

        /// <summary>
        /// Passes status messages straight to the connected assigner.
        /// </summary>
        void ISupportsAssignerService.SendStatusMessage(MsgEventArgs args)
        {
          m_connectedAssigner.ReportStatusMessage(args);
        }
        #region Constructor

        /// <summary>
        /// Delay after EnableInputTimeoutAfterDelay before stale input is discarded again. For
        /// example, enabling at tick 1000000 resumes discarding only once the tick count passes
        /// 1060000.
        /// </summary>
        const int InputTimeoutEnableDelayMs = 60000;  // ms
        /// <summary>
        /// Tick count at which input timeout was last enabled; it stays 0 until
        /// EnableInputTimeoutAfterDelay is called.
        /// </summary>
        protected int m_inputTimeoutEnabledTicks;

        /// <summary>
        /// Order matters here. The queues must exist before any batch arrives, and AddCommands sets
        /// m_subscribersCmdLevel, which AddSubscriberInstance passes to every new subscriber. The
        /// thread is started later, from the OnEndInit handler.
        /// </summary>
        public AssignerSubscriberManager(
            ConnectedAssigner connectedAssigner,
            CmdLevel cmdLevel)
        {
            m_connectedAssigner = connectedAssigner;
            m_cmdLevel = cmdLevel;
            m_staleInputTimeoutMs = 1000;

            CreateProxyInputQueue();
            CreateCreateProxyControlQueue();
            CreateExpireProxyControlQueue();

            LifetimeManagement.OnEndInit +=
                    new EventHandler(LifetimeManagementOnEndInit);

            AddCommands();
        }

        #endregion

        #region Input timeout support

        /// <summary>
        /// Released by SetAssignmentMade to end the assignment thread's wait after each enqueued
        /// assignment.
        /// </summary>
        protected readonly AutoResetEvent m_assignmentMade = new AutoResetEvent(false);
        /// <summary>
        /// True from construction, so stale input can be discarded before any call to
        /// EnableInputTimeoutAfterDelay.
        /// </summary>
        protected bool m_inputTimeoutEnabled = true;

        /// <summary>
        /// Stops stale-input discarding immediately; every input element is then queued whatever
        /// its age.
        /// </summary>
        public void DisableInputTimeout()
        {
            m_inputTimeoutEnabled = false;
        }

        /// <summary>
        /// Records the current tick count and re-enables discarding. The 60000 ms check in
        /// HandleBatchInput keeps it inactive until that delay has passed.
        /// </summary>
        public void EnableInputTimeoutAfterDelay()
        {
            m_inputTimeoutEnabledTicks = Environment.TickCount;
            m_inputTimeoutEnabled = true;
        }

        public void SetAssignmentMade()
        {
            m_assignmentMade.Set();
        }

        #endregion

        #region Server diagnostics

        /// <summary>
        /// Tick count of the last resynchronise request, read and updated only through Interlocked
        /// so the pool tasks can share it.
        /// </summary>
        long m_lastResynchroniseRequestTicks;
        /// <summary>
        /// Serialises CreateProxyControl calls.
        /// </summary>
        private readonly object syncObject = new object();
        ConnectedAssigner m_connectedAssigner;

        /// <summary>
        /// Counted under the subscribers lock.
        /// </summary>
        public int NumSubscribers()
        {
            lock (m_subscribers)
            {
                return m_subscribers.Count;
            }
        }

        CmdLevel m_cmdLevel;
        CmdLevel m_subscribersCmdLevel;

        /// <summary>
        /// Registers LPCons, SINFO and a SUBscribers level containing List. The SUBscribers level
        /// is also stored for later use by AddSubscriberInstance.
        /// </summary>
        void AddCommands()
        {
            m_cmdLevel.AddCmd(
                new PaneContext("LPCons", "[options] List PROXY controls (case sensitive). Help for options",
                    new PaneContext.XmlFileEditor(GetSubscribersByComponentType),
                    null
                ).Cmd
            );
            
            m_cmdLevel.AddCmd(new Cmd("SINFO", "Show info on what the server did last",
                new CmdDelegate(ShowServerInfo)
            ));

            m_cmdLevel.AddCmd(
                m_subscribersCmdLevel = new CmdLevel("SUBscribers", "Subscriber diagnostics.")
            );

            m_subscribersCmdLevel.AddCmd(new Cmd("List", "List all the subscribers to our service.",
                                                 new CmdDelegate(ListSubscribers)));
        }

        /// <summary>
        /// Reads the execution fields without locking, copying each into a local so a concurrent
        /// change cannot null it between the check and its use.
        /// </summary>
        void ShowServerInfo()
        {
            System.Console.WriteLine("Last Batch Size: {0}", m_lastBatchSize);
            System.Console.WriteLine("Last Batch Rx Time: {0}", m_lastBatchRxTime);

            ProxyAssignerControl currentlyExecutingCopy = m_currentlyExecuting;
            long executionStartTimestampCopy = m_executionStartTimestamp;

            if (currentlyExecutingCopy == null)
            {
                System.Console.WriteLine("No currently executing proxy control.");
            }
            else
            {
                System.Console.WriteLine("Currently executing proxy control (executing for {0}ms):",
                                         StopwatchHelperFunctions.TimestampTicksToMilliseconds(Stopwatch.GetTimestamp() - executionStartTimestampCopy));
                currentlyExecutingCopy.Show("  ");
            }

            ProxyAssignerControl lastExecutedCopy = m_lastExecuted;

            if (lastExecutedCopy == null)
            {
                System.Console.WriteLine("No last executed proxy control.");
            }
            else
            {
                System.Console.WriteLine("Last executed proxy control (execution took {0}ms):",
                                         StopwatchHelperFunctions.TimestampTicksToMilliseconds(m_lastExecutionDuration));
                lastExecutedCopy.Show("  ");
            }
        }

        /// <summary>
        /// A null or empty type array means all subscribers. The grouping keeps only the first
        /// subscriber of each endpoint type, so the result holds at most one subscriber per type.
        /// </summary>
        Dictionary<ComponentType, AssignerSubscriberInfo> GetSubscribersByComponentType(ComponentType [] componentTypes)
        {
            lock (m_subscribers)
            {
                IEnumerable<AssignerSubscriberInfo> clientsToDisplay = m_subscribers.Values.AsEnumerable();

                if ((componentTypes != null) && (componentTypes.Length > 0))
                {
                    clientsToDisplay = clientsToDisplay.Where(subscriber =>
                        componentTypes.Contains(subscriber.ServiceSubscriberInfo.ConnectionData.EndpointType));
                }

                return clientsToDisplay.GroupBy(subscriber => subscriber.ServiceSubscriberInfo.ConnectionData.EndpointType).ToDictionary(group => group.Key, group => group.First());
            }
        }

        /// <summary>
        /// Holds the subscribers lock while printing so the dictionary cannot change during
        /// enumeration; each entry is shown through its ToString.
        /// </summary>
        void ListSubscribers()
        {
            lock (m_subscribers)
            {
                System.Console.WriteLine("Remote clients who have subscribed to our service:");
                foreach (int id in m_subscribers.Keys)
                {
                    System.Console.WriteLine("  Subscriber ID {0}: {1}", id, m_subscribers[id]);
                }
            }
        }
        #endregion
    }
}
