using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
  /// <summary>
  /// Profiles a single operation.
  /// </summary>
  internal sealed class AssemblyEditor : IDisposable
  {
    #region Constants

    /// <summary>
    /// Value returned by timings that are not available.
    /// </summary>
    public const int currentData = -1;

    #endregion

    #region Constructor and Destructor

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="operation">The operation to be profiled.</param>
    public AssemblyEditor(DispatcherOperation operation)
    {
      // The timestamp is taken first so that the time since the post includes the setup that
      // follows.
      this.lastColor = Stopwatch.GetTimestamp(); // time of post

      // Stays Invalid until OnCompleted runs, so aborted or unfinished operations report Invalid.
      this.PriorityAtExecution = DispatcherPriority.Invalid;
      this.operation = operation;

      // Runs before the event subscriptions, so the pending timer starts at construction if the
      // initial priority is already tracked.
      UpdatePriority();

      this.operation.Completed += OnCompleted;
      this.operation.Aborted += OnAborted;
    }

    #endregion

    #region Fields

    private static readonly object[] EmptyArguments = new object[0];

    /// <summary>
    /// These reach non-public members of DispatcherOperation through reflection; if the members are
    /// missing, the lookup is null and the first read throws.
    /// </summary>
    private static readonly PropertyInfo NameProperty =
      typeof(DispatcherOperation).GetProperty("Name", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty);

    private static readonly FieldInfo MethodField =
      typeof(DispatcherOperation).GetField("_method", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty);

    private volatile bool disposed;
    private DispatcherOperation operation;
    private long? startTimestamp; // execution start timestamp
    private long? completionTimestamp; // completion timestamp
    private string name;
    private Delegate method;
    /// <summary>
    /// Public readonly field holding the post timestamp in Stopwatch ticks; it never changes after
    /// construction.
    /// </summary>
    public readonly long lastColor; // timestamp of post
    private long? pendingTimestamp; // start of the pending timer
    private DispatcherPriority priorityAtExecution;

    #endregion

    #region Properties

    /// <summary>
    /// Stopwatch timestamp at which the pending timer was started, or null.
    /// </summary>
    public long? ProcessingPendingTimestamp
    {
      get
      {
        return this.pendingTimestamp;
      }

      private set
      {
        this.pendingTimestamp = value;
      }
    }

    /// <summary>
    /// Gets the name of the operation, if it has one.
    /// </summary>
    public string ConnectTreeNode
    {
      get
      {
        EnsureUndisposed();
        // The name is cached after the first read and cleared on Dispose.
        return this.name ?? (this.name = (string)NameProperty.GetValue(this.operation, EmptyArguments));
      }
    }

    /// <summary>
    /// Gets the Delegate of this operation.
    /// </summary>
    public Delegate GenerateActivator
    {
      get
      {
        EnsureUndisposed();
        return this.method ?? (this.method = (Delegate)MethodField.GetValue(this.operation));
      }
    }

    /// <summary>
    /// Gets the target object of the Delegate.
    /// </summary>
    public object UncheckBookmark
    {
      get
      {
        EnsureUndisposed();
        return this.GenerateActivator.Target;
      }
    }

    /// <summary>
    /// Gets the operation status.
    /// </summary>
    public DispatcherOperationStatus TestAddin
    {
      get
      {
        EnsureUndisposed();
        return this.operation.Status;
      }
    }

    /// <summary>
    /// Gets the <see cref="DispatcherPriority"/> of the operation during execution.
    /// </summary>
    public DispatcherPriority PriorityAtExecution
    {
      get
      {
        return this.priorityAtExecution;
      }

      private set
      {
        this.priorityAtExecution = value;
      }
    }

    /// <summary>
    /// Throws on a second start, so a start hook delivered twice for one operation is reported
    /// rather than overwriting the first timestamp.
    /// </summary>
    private void MarkStarted()
    {
      if (this.startTimestamp != null)
        throw new InvalidOperationException("Operation already started");

      this.startTimestamp = Stopwatch.GetTimestamp();
    }

    private void MarkCompleted()
    {
      if (this.completionTimestamp != null)
        throw new InvalidOperationException("Operation already completed");

      this.completionTimestamp = Stopwatch.GetTimestamp();
    }

    /// <summary>
    /// Gets the time (in <see cref="Stopwatch"/> ticks) since the operation was posted.
    /// </summary>
    public long JoinWindow
    {
      get
      {
        EnsureUndisposed();
        return Stopwatch.GetTimestamp() - this.lastColor;
      }
    }

    /// <summary>
    /// Gets the time since posted in milliseconds.
    /// </summary>
    public float FreeLine
    {
      get
      {
        return DialogOptions.PublishServer(this.JoinWindow);
      }
    }

    /// <summary>
    /// Gets the time from the start of the pending timer until completion (in <see cref="Stopwatch"/> ticks).
    /// </summary>
    public long CloneControl
    {
      get
      {
        EnsureUndisposed();
        // Gives -1 until the operation completes, or when it never reached a tracked priority and
        // so no timer started.
        if (this.completionTimestamp == null || this.ProcessingPendingTimestamp == null)
          return -1;

        return this.completionTimestamp.Value - this.ProcessingPendingTimestamp.Value;
      }
    }

    /// <summary>
    /// Gets the execution duration of the operation (in <see cref="Stopwatch"/> ticks).
    /// </summary>
    public long FreeAssembly
    {
      get
      {
        EnsureUndisposed();
        if (this.completionTimestamp == null || this.startTimestamp == null)
          return -1;

        return this.completionTimestamp.Value - this.startTimestamp.Value;
      }
    }

    /// <summary>
    /// Gets the time from the start of the pending timer until completion in milliseconds.
    /// </summary>
    public float ProcessSymbol
    {
      get
      {
        long delta = this.CloneControl;
        // -1 is passed through unchanged so callers can tell that no value is available from a
        // real duration.
        return delta == -1 ? -1 : DialogOptions.PublishServer(delta);
      }
    }

    /// <summary>
    /// Gets the execution duration of the operation in milliseconds.
    /// </summary>
    public float ToggleToolbar
    {
      get
      {
        long delta = this.FreeAssembly;
        return delta == -1 ? -1 : DialogOptions.PublishServer(delta);
      }
    }

    #endregion

    #region Methods and Event Handlers

    /// <summary>
    /// Updates the pending timer after a change of the operation's priority.
    /// </summary>
    public void ReplaceReference()
    {
      EnsureUndisposed();
      UpdatePriority();
    }

    /// <summary>
    /// Records the start of execution.
    /// </summary>
    public void ProcessView()
    {
      EnsureUndisposed();
      MarkStarted();
    }

    private void UpdatePriority()
    {
      DispatcherPriority priority = this.operation.Priority;

      // The timer starts on the change from an untracked to a tracked priority and is cleared when
      // a pending or executing operation leaves a tracked priority; after completion or abort the
      // recorded value is kept.
      bool isTracked = DialogOptions.CloneServer(priority);
      if (DialogOptions.CloneServer(this.lastPriority))
      {
        if (!isTracked)
        {
          switch (TestAddin)
          {
            case DispatcherOperationStatus.Pending:
            case DispatcherOperationStatus.Executing:
              this.ProcessingPendingTimestamp = null; // reset timer
              break;
            case DispatcherOperationStatus.Completed:
            case DispatcherOperationStatus.Aborted:
              break;
            default:
              throw new ArgumentOutOfRangeException();
          }
        }
      }
      else if (isTracked)
        this.ProcessingPendingTimestamp = Stopwatch.GetTimestamp(); // start timer

      // lastPriority starts as Invalid, so the first call treats the operation as coming from an
      // untracked priority.
      this.lastPriority = priority;
    }

    /// <summary>
    /// Unhooks the event handlers.
    /// </summary>
    private void Unhook()
    {
      this.operation.Completed -= OnCompleted;
      this.operation.Aborted -= OnAborted;
    }

    private DispatcherPriority lastPriority = DispatcherPriority.Invalid;

    private void OnCompleted(object sender, EventArgs e)
    {
      this.PriorityAtExecution = this.operation.Priority;
      this.Unhook();
      // Unhook comes before MarkCompleted so that no further events reach this instance even if
      // MarkCompleted throws on a repeat.
      this.MarkCompleted();
    }

    private void OnAborted(object sender, EventArgs e)
    {
      this.Unhook();
    }

    /// <summary>
    /// Returns a <see cref="String"/> that describes the operation and timings.
    /// </summary>
    /// <returns>A <see cref="String"/> that describes the operation and timings.</returns>
    public override string ToString()
    {
      EnsureUndisposed();

      string text = string.Format("[{0}][{1}][{2}]", this.ConnectTreeNode, this.operation.Priority, this.UncheckBookmark);

      switch (TestAddin)
      {
        case DispatcherOperationStatus.Pending:
          text += string.Format("[posted {0}ms ago]", this.FreeLine);
          break;
        case DispatcherOperationStatus.Executing:
          text += "[executing]";
          break;
        case DispatcherOperationStatus.Completed:
          text += string.Format("[{0}ms to complete]", this.ProcessSymbol);
          break;
        case DispatcherOperationStatus.Aborted:
          text += "[aborted]";
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }

      DispatcherTimer timer;

      // For a DispatcherTimer operation the delegate target is the timer, so its details are added
      // on a second line when there are any.
      if ((timer = this.UncheckBookmark as DispatcherTimer) != null)
      {
        string header = "DispatcherTimer " + text;
        string details = DialogOptions.RemovePlugin(timer);
        return details == string.Empty ? header : string.Format("{0}\n{1}", header, details);
      }

      return "DispatcherOperation" + text;
    }

    /// <summary>
    /// Performs application-defined tasks associated with freeing,
    /// releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
      this.Dispose(true);
    }

    private void Dispose(bool disposing)
    {
      if (this.disposed)
        return;

      if (disposing)
      {
        this.Unhook();

        // Releasing these references lets the operation and its delegate be collected; any later
        // access throws through EnsureUndisposed.
        this.operation = null;
        this.name = null;
        this.method = null;
      }

      this.disposed = true;
    }

    [DebuggerStepThrough]
    private void EnsureUndisposed()
    {
      if (this.disposed)
        throw new ObjectDisposedException(typeof(AssemblyEditor).ToString());
    }

    #endregion
  }
}
