using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
  /// Track an individual DispatcherOperation instance with its DispatcherPriority.
  /// Track the elapsed time in the state it's currently in.  Also track additional stopwatch time points and compute diffs.
  ///
  /// Note - this is a class and not a struct because we want to capture the whole system, not copies of it,
  /// and various timer ticks (etc.) are both reading and writing DispatcherOperation fields.
  internal sealed class DispatcherOperationTracker: IDisposable
  {
    /// <summary> Represents an undefined timestamp. </summary>
    public const int UndefinedTimestamp = -1;

    /// <summary> Tracks whether Dispose has been called. </summary>
    volatile bool isDisposed;

    /// <summary> DispatcherOperation being tracked. </summary>
    DispatcherOperation operation;

    /// <summary> Time when execution started. </summary>
    System.Nullable<long> startTimestamp;

    /// <summary> Time when switched to DispatcherOperationStatus.Completed. </summary>
    System.Nullable<long> endTimestamp;

    /// <summary>
    /// Cached method name, read through reflection because DispatcherOperation doesn't expose this.
    /// </summary>
    System.String methodName;

    /// <summary>
    /// Cached method, read through reflection because DispatcherOperation doesn't expose this.
    /// </summary>
    Delegate method;

    /// <summary> Time when the DispatcherOperation was posted. </summary>
    public readonly long PostedTimestamp;

    /// <summary> Time when the operation became pending at an active priority. </summary>
    System.Nullable<long> pendingTimestamp;

    /// <summary> Current priority. This is Invalid until RecordStatusTime has been called once. </summary>
    DispatcherPriority currentPriority = DispatcherPriority.Invalid;

    /// <summary> DispatcherOperation priority when it completed. </summary>
    DispatcherPriority priorityAtExecution;

    /// <summary>
    /// Reflection access to the non-public name and method of a DispatcherOperation.
    /// </summary>
    static readonly object[] NoIndex = new object[0];
    static readonly PropertyInfo NameProperty = typeof (DispatcherOperation).GetProperty("Name", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty);
    static readonly FieldInfo MethodField         = typeof(DispatcherOperation).GetField("_method", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty);

    /// <summary> Time when the operation became pending at an active priority. </summary>
    public long? ProcessingPendingTimestamp
    {
      get { return pendingTimestamp; }
      private set { pendingTimestamp = value; }
    }

    /// <summary> Method name. </summary>
    public string MethodName
    {
      get
      {
        // Deliberately not accessing the data (or lazy-loading it) until after CheckStubNotDisposed is called
        CheckStubNotDisposed();
        // NonPublic reflection read; the result is cached after the first access.
        return methodName ?? (methodName = (System.String) NameProperty.GetValue(operation, NoIndex));
      }
    }

    /// <summary> Method. </summary>
    public Delegate Method
    {
      get
      {
        // Deliberately not accessing the data (or lazy-loading it) until after CheckStubNotDisposed is called
        CheckStubNotDisposed();
        return method ?? (method = (Delegate) MethodField.GetValue(operation));
      }
    }

    /// <summary> Method target. </summary>
    public object Target
    {
      get
      {
        // Deliberately using Method, to be consistent with the use of method name
        CheckStubNotDisposed();
        return Method.Target;
      }
    }

    /// <summary> Current status. </summary>
    public DispatcherOperationStatus Status
    {
      get
      {
        CheckStubNotDisposed();
        return operation.Status;
      }
    }

    /// <summary> DispatcherOperation priority when it completed. </summary>
    public DispatcherPriority PriorityAtExecution
    {
      get { return priorityAtExecution; }
      private set { priorityAtExecution = value; }
    }

    /// <summary>
    /// Records start time as the status becomes DispatcherOperationStatus.Executing.
    /// </summary>
    void RecordStartTime()
    {
      if (startTimestamp != null)
        throw new InvalidOperationException("Operation already started");

      startTimestamp = Stopwatch.GetTimestamp();
    }

    /// <summary>
    /// Records end time as the status becomes DispatcherOperationStatus.Completed.
    /// </summary>
    void RecordEndTime()
    {
      if (endTimestamp != null)
        throw new InvalidOperationException("Operation already completed");

      endTimestamp = Stopwatch.GetTimestamp();
    }

    /// <summary>Stopwatch ticks since the operation was posted.</summary>
    public long ElapsedTicks
    {
      get
      {
        CheckStubNotDisposed();
        return Stopwatch.GetTimestamp() - PostedTimestamp;
      }
    }

    /// <summary>Milliseconds since the operation was posted.</summary>
    public float ElapsedMilliseconds
    {
      get { return ElapsedTicks.StopwatchTicksToMilliseconds(); }
    }

    /// <summary>
    /// How long it spends in the queue for execution before execution.
    /// This will continue to grow while an operation sits queued behind a long running operation.
    /// Returns -1 if the operation is not in the relevant state.
    /// </summary>
    public long PendingTicks
    {
      get
      {
        CheckStubNotDisposed();
        // This is the time from becoming pending at an active priority to completion, so it
        // includes the execution time too.
        return endTimestamp == null || ProcessingPendingTimestamp == null ? -1 : endTimestamp.Value - ProcessingPendingTimestamp.Value;
      }
    }

    /// <summary>
    /// How long the operation takes to execute from the moment it's dequeued. 
    /// Returns -1 if the operation isn't complete.
    /// </summary>
    public long ExecutionTicks
    {
      get
      {
        CheckStubNotDisposed();
        return endTimestamp == null || startTimestamp == null ? -1 : endTimestamp.Value - startTimestamp.Value;
      }
    }

    /// <summary>
    /// How long it spends in the queue for execution before execution, in milliseconds.
    /// Returns -1 if the operation is not in the relevant state.
    /// </summary>
    public float PendingMilliseconds
    {
      get
      {
        var stopwatchTicks = PendingTicks;
        return stopwatchTicks == -1 ? -1 : stopwatchTicks.StopwatchTicksToMilliseconds();
      }
    }

    /// <summary>
    /// How long the operation takes to execute from the moment it's dequeued, in milliseconds.
    /// Returns -1 if the operation isn't complete.
    /// </summary>
    public float ExecutionMilliseconds
    {
      get
      {
        var stopwatchTicks = ExecutionTicks;
        return stopwatchTicks == -1 ? -1 : stopwatchTicks.StopwatchTicksToMilliseconds();
      }
    }

    public void NotifyPriorityChanged()
    {
      CheckStubNotDisposed();
      RecordStatusTime();
    }

    public void NotifyExecuting()
    {
      CheckStubNotDisposed();
      RecordStartTime();
    }

    /// <summary>Updates the status time as the priority changes</summary>
    void RecordStatusTime()
    {
      var newPriority = operation.Priority;

      var newIsActive = newPriority.IsActive();

      // Moving from active to inactive drops the pending start; moving from inactive to active
      // starts it again, so inactive time is not counted.
      if (currentPriority.IsActive())
      {
        if (!newIsActive)
        {
          switch (Status)
          {
            case DispatcherOperationStatus.Aborted:
            case DispatcherOperationStatus.Completed:
              break;
            case DispatcherOperationStatus.Pending:
            case DispatcherOperationStatus.Executing:
              ProcessingPendingTimestamp = null;
              break;
            default:
              // Any status other than the four listed ones throws here.
              throw new System.ArgumentOutOfRangeException();
          }
        }
      }
      else if (newIsActive)
      {
        ProcessingPendingTimestamp = Stopwatch.GetTimestamp();
      }

      currentPriority = newPriority;
    }

    void Unsubscribe()
    {
      operation.Completed -= OnCompleted;
      operation.Aborted -= OnAborted;
    }

    void OnCompleted(object sender, System.EventArgs e)
    {
      PriorityAtExecution = operation.Priority;

      Unsubscribe();

      // Throws if Completed is delivered twice.
      RecordEndTime();
    }

    void OnAborted(object sender, System.EventArgs e)
    {
      Unsubscribe();
    }

    /// <returns> Info about DispatcherOperation priority and tick handler info if the DispatcherOperation was a DispatcherTimer. </returns>
    public override System.String ToString()
    {
      CheckStubNotDisposed();

      var format = System.String.Format("[{0}][{1}][{2}]", MethodName, operation.Priority, Target);

      switch (Status)
      {
        case DispatcherOperationStatus.Pending:
          format += System.String.Format("[posted {0}ms ago]", ElapsedMilliseconds);
          break;
        case DispatcherOperationStatus.Executing:
          format += "[executing]";
          break;
        case DispatcherOperationStatus.Completed:
          // This prints the pending time, which includes execution as well as queue wait.
          format += System.String.Format("[{0}ms to complete]", PendingMilliseconds);
          break;
        case DispatcherOperationStatus.Aborted:
          format += "[aborted]";
          break;
        default:
          throw new System.ArgumentOutOfRangeException();
      }

      DispatcherTimer timer;

      if ((timer = Target as DispatcherTimer) != null)
      {
        var prefixAndFormat = "DispatcherTimer " + format;
        var stackInfo       = timer.GetTickHandlerInfo();

        // GetTickHandlerInfo returns an empty string when the timer has no tick handlers.
        return stackInfo  != System.String.Empty
                ? System.String.Format("{0}\n{1}", prefixAndFormat, stackInfo)
                : prefixAndFormat;
      }

      return "DispatcherOperation" + format;
    }

    ~DispatcherOperationTracker()
    {
      Dispose(false);
    }

    /// <summary>
    /// public Dispose method that does dispose logic and GC.SuppressFinalize.  
    /// Disposing is idempotent and thread-safe.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    void Dispose(bool disposing)
    {
      // This should be idempotent and thread-safe
      if (disposing)
      {
        lock (this)
        {
          if (isDisposed)
            return;

          // The flag is set before unsubscribing, so a second call returns early.
          isDisposed = true;

          Unsubscribe();

          operation = null;
          methodName = null;
          method = null;
        }
      }
    }

    /// <summary> Makes sure Dispose has not yet been called. </summary>
    [DebuggerStepThrough]
    private void CheckStubNotDisposed()
    {
      if (isDisposed)
        throw new ObjectDisposedException(typeof(DispatcherOperationTracker).ToString());
    }

    /// <summary> Constructs the tracker.  Registers to receive DispatcherOperation completion and abort events. </summary>
    public DispatcherOperationTracker(DispatcherOperation operation)
    {
      PostedTimestamp = Stopwatch.GetTimestamp();

      // Stays Invalid when the operation is aborted or never completes.
      PriorityAtExecution = DispatcherPriority.Invalid;

      this.operation = operation;

      // Called before subscribing so the starting priority and any pending start time are recorded
      // first.
      RecordStatusTime();

      this.operation.Completed += OnCompleted;
      this.operation.Aborted += OnAborted;
    }
  }
}
