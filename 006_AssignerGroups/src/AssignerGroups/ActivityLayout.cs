/*
 * Queues requests to assign a control to a function and carries them out on a background thread.
 * SelectDockingPane stores the newest request for each control in a dictionary under pendingLock,
 * then signals an auto-reset event. The worker thread, started by the constructor, wakes on that
 * signal and takes the whole dictionary, leaving null in its place. It then calls the assigner for
 * each entry outside the lock. A later request for a control that is still waiting replaces the
 * earlier one, so only the newest is applied.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using ControlId = PRIRORA.AssignerLib.NetworkControlId;



namespace PRIRORA.AssignerGroups
{
  sealed class ActivityLayout : IDisposable
  {
    /// <summary>
    /// Null while nothing is waiting; it is created by the first queued request and handed whole to
    /// the worker, which resets it to null.
    /// </summary>
    Dictionary<ControlId, AssignmentRequest> pendingAssignments;


    /// <summary>
    /// Auto-reset, so several Set calls before the worker wakes cause one wake-up; that single pass
    /// still sees every queued entry because the whole dictionary is taken.
    /// </summary>
    readonly AutoResetEvent assignmentSignal = new AutoResetEvent(false);
    readonly object pendingLock = new object();


    public ActivityLayout()
    {
      // A background thread, so it does not keep the process alive at exit.
      Thread thread = new Thread(ProcessAssignments)
      {
        IsBackground = true,
        Name = "Grouping Make Assignment",
        Priority = ThreadPriority.Normal,
      };
      ThreadManager.Add(thread);
      thread.Start();
    }

    static readonly SeverityTraceSource trace = new SeverityTraceSource("GroupContentAssigner");



    public void SelectDockingPane(ControlId controlId, NetworkFunctionId functionId)
    {
      AssignmentRequest pair = new AssignmentRequest(controlId, functionId);
      lock(this.pendingLock)
      {
        // Replacing the entry keeps one request per control: calls for control A with F1 and then
        // F2, made before the worker drains, leave only A→F2 to be assigned.
        if(this.pendingAssignments != null && this.pendingAssignments.ContainsKey(controlId))
          this.pendingAssignments[controlId] = pair;
        else
        {
          if(this.pendingAssignments == null)
            this.pendingAssignments = new Dictionary<ControlId, AssignmentRequest>();
          this.pendingAssignments.Add(controlId, pair);
        }
      }
      // Set is called outside the lock; if the worker is mid-pass, the event stays signalled, so
      // its next WaitOne returns at once and picks up the new dictionary.
      this.assignmentSignal.Set();
    }

    void ProcessAssignments()
    {
      ThreadManager.Add((string)null);
      // The shutdown flag is only checked after a wake-up, so the loop ends after the first signal
      // once shutdown has begun.
      while(!LifetimeManagement.ApplicationHasBegunShuttingDown)
      {
        this.assignmentSignal.WaitOne();
        Dictionary<ControlId, AssignmentRequest> obj;
        lock(this.pendingLock)
        {
          // The swap is the only step under the lock, so slow assigner calls never block callers
          // queuing new requests.
          obj = this.pendingAssignments;
          this.pendingAssignments = null;
        }
        if(obj != null)
        {
          foreach(KeyValuePair<ControlId, AssignmentRequest> keyValuePair in obj)
          {
            try
            {
              ControlId controlId = keyValuePair.Value.ControlId;
              NetworkFunctionId functionId = keyValuePair.Value.FunctionId;
              Assigner.TheAssigner.AssignById(controlId, controlId.Location, functionId, functionId.Location);
            }
            catch(Exception ex)
            {
              trace.TraceEvent(TraceEventType.Error, 0, "Assignment failed with {0}", ex);
              // A failure is traced and the remaining entries still run, unless the process is set
              // to terminate on unhandled exceptions; then the rethrow leaves the worker thread.
              if(ProcessUtil.UnhandledExceptionsTerminateProcess)
                throw;
            }
          }
        }
      }
    }

    public void Dispose()
    {
      if(this.assignmentSignal != null)
        this.assignmentSignal.Dispose();
    }



    /// <summary>
    /// Immutable record of one queued request; its control id also serves as the dictionary key.
    /// </summary>
    class AssignmentRequest
    {
      readonly NetworkControlId controlId;

      readonly NetworkFunctionId functionId;


      public AssignmentRequest(NetworkControlId controlId, NetworkFunctionId functionId)
      {
        this.controlId = controlId;
        this.functionId = functionId;
      }

      public NetworkControlId ControlId { get { return controlId; } }

      public NetworkFunctionId FunctionId { get { return functionId; } }
    }
  }
}
