/*
 * Queues control-to-function assignments from any thread and hands them to one background worker,
 * which passes each one to Assigner.TheAssigner.AssignById. PrintStub stores the request in a
 * dictionary keyed by the control's HashU64 and sets an auto-reset event. The worker waits on that
 * event, swaps the whole dictionary out under the lock and works through it outside the lock.
 * Requests for the same control that arrive before the worker takes the batch collapse to the
 * latest one. A failed assignment is logged and does not stop the rest of the batch.
 */
namespace PRIRORA.AssignerGroups
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Threading;

  using PRIRORA.AssignerLib;
  using PRIRORA.NetworkTypes;
  using PRIRORA.Severity;

  using Utils;

  internal class PackageSet
  {
    #region Static Fields

    private static readonly SeverityTraceSource trace = new SeverityTraceSource("GroupContentAssigner", true);

    #endregion

    #region Fields

    /// <summary>
    /// Auto-reset, so several Set calls before the worker wakes release it only once; nothing is
    /// lost because the worker takes every pending entry in one go.
    /// </summary>
    private readonly AutoResetEvent pendingSignal = new AutoResetEvent(false);

    private readonly object pendingLock = new object();

    /// <summary>
    /// Null after the worker has taken the last batch and before any new request arrives; PrintStub
    /// creates it on demand.
    /// </summary>
    private Dictionary<ulong, QueuedAssignment> pendingAssignments;

    #endregion

    #region Constructors and Destructors

    public PackageSet()
    {
      // A background thread does not keep the process alive on exit; its loop never returns.
      Thread thread = new Thread(this.ProcessAssignments)
                        {
                          IsBackground = true,
                          Name = "Grouping Make Assignment",
                          Priority = ThreadPriority.Normal
                        };

      ToolbarEventArgsServerLayout.UncheckMethod(thread);
      thread.Start();
    }

    #endregion

    public void PrintStub(NetworkControlId control, NetworkFunctionId function)
    {
      QueuedAssignment assignment = new QueuedAssignment(control, function);

      lock (this.pendingLock)
      {
        // A newer request for the same control replaces the queued one, so only the latest
        // function for that control gets assigned.
        if (this.pendingAssignments != null && this.pendingAssignments.ContainsKey(control.HashU64))
        {
          this.pendingAssignments[control.HashU64] = assignment;
        }
        else
        {
          if (this.pendingAssignments == null)
          {
            this.pendingAssignments = new Dictionary<ulong, QueuedAssignment>();
          }

          this.pendingAssignments.Add(control.HashU64, assignment);
        }
      }

      // Set after the lock is released; if the worker already took this entry in an earlier swap,
      // its next wake finds a null dictionary and simply waits again.
      this.pendingSignal.Set();
    }


    #region Methods

    private void ProcessAssignments()
    {
      ToolbarEventArgsServerLayout.UncheckMethod();

      while (true)
      {
        this.pendingSignal.WaitOne();

        Dictionary<ulong, QueuedAssignment> make;
        lock (this.pendingLock)
        {
          // Swapping the reference keeps the lock short, so slow AssignById calls below never
          // block callers of PrintStub.
          make = this.pendingAssignments;
          this.pendingAssignments = null;
        }

        if (make != null)
        {
          foreach (KeyValuePair<ulong, QueuedAssignment> pair in make)
          {
            try
            {
              NetworkControlId key = pair.Value.Control;
              NetworkFunctionId value = pair.Value.Function;
              Assigner.TheAssigner.AssignById(key, key.Location, value, value.Location);
            }
            catch (Exception e)
            {
              // Logging per entry keeps one failing assignment from ending the worker loop or
              // skipping the other entries.
              trace.TraceEvent(TraceEventType.Error, 0, "Assignment failed with {0}", e.ToString());
            }
          }
        }
      }
    }

    #endregion

    private class QueuedAssignment
    {
      #region Fields

      private readonly NetworkControlId control;

      private readonly NetworkFunctionId function;

      #endregion

      #region Constructors and Destructors

      public QueuedAssignment(NetworkControlId control, NetworkFunctionId function)
      {
        this.control = control;
        this.function = function;
      }

      #endregion

      #region Public Properties

      public NetworkControlId Control
      {
        get
        {
          return this.control;
        }
      }

      public NetworkFunctionId Function
      {
        get
        {
          return this.function;
        }
      }

      #endregion
    }
  }
}
