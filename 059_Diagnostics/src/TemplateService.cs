/*
 * Tracks one DispatcherOperation from posting to completion. Construction records a posting
 * timestamp and subscribes to the operation's Completed and Aborted events. SplitTreeNode lets the
 * owner re-run the state update that stamps when the operation last became active. Completion
 * records the finish time. Reflection reads the operation's internal name and delegate, and the
 * timestamps feed the millisecond figures shown by ToString.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics {
  internal sealed class TemplateService : IDisposable {
    public const int categorySet = -1;

    public TemplateService(DispatcherOperation operation) {
      // Taken first, so that FindMemory measures the operation's age from construction.
      previousCategory = Stopwatch.GetTimestamp();
      PriorityAtExecution = DispatcherPriority.Invalid;

      dispatcherOperation = operation;
      // Run once here, so an operation posted at an active priority gets its pending timestamp
      // immediately, because previousPriority starts as Invalid.
      UpdateInternalState();

      // These handlers are detached either when one of the events fires or in Dispose.
      dispatcherOperation.Completed += CompletedRaised;
      dispatcherOperation.Aborted += AbortedRaised;
    }// TemplateService

    public long? ProcessingPendingTimestamp {
      get { return processingPendingTimestamp; }
      private set { processingPendingTimestamp = value; }
    } // ProcessingPendingTimestamp

    public string JoinNode {
      get {
        VerifyNotDisposed();
        // Read lazily through reflection and cached; Dispose clears the cache, and the guard
        // throws before the field is read again.
        return name ?? (name = (string) NameProperty.GetValue(dispatcherOperation, EmptyArgs));
      }
    } // JoinNode

    public Delegate CleanProject {
      get {
        VerifyNotDisposed();
        return method ?? (method = (Delegate) MethodField.GetValue(dispatcherOperation));
      }
    } // CleanProject

    public object AllocateFile {
      get {
        VerifyNotDisposed();
        return CleanProject.Target;
      }
    } // AllocateFile

    public DispatcherOperationStatus FormatOptions {
      get {
        VerifyNotDisposed();
        return dispatcherOperation.Status;
      }
    } // FormatOptions

    public DispatcherPriority PriorityAtExecution {
      get { return priorityAtExecution; }
      private set { priorityAtExecution = value; }
    } // PriorityAtExecution

    private void OnComplete() {
      // Completion may be recorded only once; a second call throws.
      if (completedTimestamp.HasValue) {
        throw new InvalidOperationException("Operation already completed");
      }

      completedTimestamp = Stopwatch.GetTimestamp();
    } // OnComplete

    public long FindMemory {
      get {
        VerifyNotDisposed();
        return Stopwatch.GetTimestamp() - previousCategory;
      }
    }

    public long UncheckDrive {
      get { return FindMemory.PublishAssembly(); }
    }

    public long SelectComponent {
      get {
        VerifyNotDisposed();
        // Returns -1 when the operation has not completed or has no active-since stamp, either
        // because it never became active or because the stamp was cleared when it went inactive.
        if (completedTimestamp == null || ProcessingPendingTimestamp == null) {
          return -1;
        }

        // Ticks from the moment it last became active until completion.
        return completedTimestamp.Value - ProcessingPendingTimestamp.Value;
      }
    }

    public long EnableTextFile {
      get {
        long waitStopwatchDif = SelectComponent;
        // Keeps the -1 sentinel rather than converting it, because -1 ticks would otherwise
        // truncate to 0 ms.
        return waitStopwatchDif == -1 ? -1 : waitStopwatchDif.PublishAssembly();
      }
    }

    public void SplitTreeNode() {
      VerifyNotDisposed();
      UpdateInternalState();
    }

    private void UpdateInternalState() {
      DispatcherPriority current = dispatcherOperation.Priority;

      // Transition rules: going from inactive to active stamps the time. Going from active to
      // inactive clears the stamp while the operation is still pending or executing, but keeps it
      // once the operation is aborted or completed. Other transitions change nothing.
      bool isActive = current.NavigateWindow();
      if (previousPriority.NavigateWindow()) {
        if (!isActive) {
          switch (FormatOptions) {
            case DispatcherOperationStatus.Aborted:
            case DispatcherOperationStatus.Completed:
              break;

            case DispatcherOperationStatus.Pending:
            case DispatcherOperationStatus.Executing:
              ProcessingPendingTimestamp = null;
              break;

            default:
              throw new ArgumentOutOfRangeException();
          }
        }
      } else if (isActive) {
        ProcessingPendingTimestamp = Stopwatch.GetTimestamp();
      }

      // Remembered so that the next call can detect a transition.
      previousPriority = current;
    } // UpdateInternalState

    private void ReleaseHooks() {
      dispatcherOperation.Completed -= CompletedRaised;
      dispatcherOperation.Aborted -= AbortedRaised;
    } // ReleaseHooks

    private void CompletedRaised(object sender, EventArgs e) {
      // The last priority seen by UpdateInternalState becomes the priority recorded for execution.
      PriorityAtExecution = previousPriority;
      // Unhooking before OnComplete means the handlers are already detached even if OnComplete
      // throws.
      ReleaseHooks();

      OnComplete();
    } // CompletedRaised

    private void AbortedRaised(object sender, EventArgs e) {
      ReleaseHooks();
    } // AbortedRaised

    public override string ToString() {
      VerifyNotDisposed();
      string result = string.Format("[{0}][{1}][{2}]", JoinNode,
          dispatcherOperation.Priority, AllocateFile);
      switch (FormatOptions) {
        case DispatcherOperationStatus.Pending:
          result += string.Format("[posted {0}ms ago]", UncheckDrive);
          break;
        case DispatcherOperationStatus.Executing:
          result += "[executing]";
          break;
        case DispatcherOperationStatus.Completed:
          result += string.Format("[{0}ms to complete]", EnableTextFile);
          break;
        case DispatcherOperationStatus.Aborted:
          result += "[aborted]";
          break;

        default:
          throw new ArgumentOutOfRangeException();
      }

      // Timer operations get a distinct prefix and a second line naming their Tick handlers; that
      // line is dropped when the timer has no handlers.
      DispatcherTimer timer = AllocateFile as DispatcherTimer;
      if (timer != null) {
        string timerToString = "DispatcherTimer " + result;
        string timerTickHandlersToString = timer.ListTreeNode();
        return timerTickHandlersToString == string.Empty
                   ? timerToString
                   : string.Format("{0}\n{1}", timerToString, timerTickHandlersToString);
      }

      return "DispatcherOperation" + result;
    } // ToString

    ~TemplateService() {
      Dispose(false);
    } // Dispose

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    } // Dispose

    private void Dispose(bool disposing) {
      // The finalizer path does nothing, and repeated Dispose calls are ignored.
      if (!disposing || disposed) {
        return;
      }

      disposed = true;

      ReleaseHooks();

      // References are dropped so the operation, delegate and name can be collected; members
      // guarded by VerifyNotDisposed then throw.
      dispatcherOperation = null;
      name = null;
      method = null;
    } // Dispose

    [DebuggerStepThrough]
    private void VerifyNotDisposed() {
      if (disposed) {
        throw new ObjectDisposedException(typeof (TemplateService).ToString());
      }
    } // VerifyNotDisposed

    private static readonly object[] EmptyArgs = new object[0];
    /// <summary>
    /// Internal Name property and _method field of DispatcherOperation, each looked up once by
    /// reflection.
    /// </summary>
    private static readonly PropertyInfo NameProperty = typeof (DispatcherOperation)
        .GetProperty("Name", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty);

    private static readonly FieldInfo MethodField =
        typeof (DispatcherOperation).GetField("_method", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty);

    private volatile bool disposed;

    private DispatcherOperation dispatcherOperation;

    private long? completedTimestamp;

    private string name;
    private Delegate method;

    /// <summary>
    /// Stopwatch timestamp taken at construction, used as the posting time.
    /// </summary>
    public readonly long previousCategory;
    private long? processingPendingTimestamp;

    private DispatcherPriority priorityAtExecution;

    /// <summary>
    /// Starts as Invalid, so the first update treats the operation as coming from an inactive
    /// state.
    /// </summary>
    private DispatcherPriority previousPriority = DispatcherPriority.Invalid;
  }
}
