/*
 * Wraps one DispatcherOperation to time its life in Stopwatch ticks: creation time in the
 * constructor, when it becomes pending as its priority changes, when it starts (BuildStore) and
 * when it completes (the operation's Completed event). The caller is expected to call
 * DisconnectTreeNode after each priority change and BuildStore exactly once when execution begins;
 * a second start or completion throws InvalidOperationException. The operation's non-public Name
 * property and _method field are read by reflection and cached. Durations are -1 while a needed
 * timestamp is missing, and the float variants pass them through ResourceService.SaveStore.
 * Dispose unsubscribes from the operation and drops references, after which most members throw
 * ObjectDisposedException.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
    internal sealed class FormType : IDisposable
    {
        public const int nameInstance = -1;
        /// <summary>
        /// Empty index-argument array for PropertyInfo.GetValue on the non-indexed Name property.
        /// </summary>
        private static readonly object[] EmptyArgs = new object[] { };
        /// <summary>
        /// Looked up once per process because the fields are static.
        /// </summary>
        private static readonly PropertyInfo NameProperty = typeof (DispatcherOperation).GetProperty("Name", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty);
        private static readonly FieldInfo MethodField = typeof (DispatcherOperation).GetField("_method", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty);

        private volatile bool disposed;
        private DispatcherOperation operation;

        private long? startTimestamp;
        private long? completedTimestamp;
        private string name;
        private Delegate method;
        /// <summary>
        /// Creation timestamp in Stopwatch ticks; ExtractProcess measures the age from it.
        /// </summary>
        public readonly long fontAvailable;
        private long? pendingTimestamp;

        private DispatcherPriority priorityAtExecution;
        /// <summary>
        /// Starting at Invalid means the first UpdatePendingState compares the initial priority
        /// against Invalid.
        /// </summary>
        private DispatcherPriority lastPriority = DispatcherPriority.Invalid;

        public FormType(DispatcherOperation operation)
        {
            fontAvailable = Stopwatch.GetTimestamp();
            // Stays Invalid unless the operation completes; OnCompleted sets the real value.
            PriorityAtExecution = DispatcherPriority.Invalid;
            this.operation = operation;
            // Runs before the event subscriptions, so an operation that is pending at creation
            // gets its pending timestamp straight away.
            UpdatePendingState();
            this.operation.Completed += OnCompleted;
            this.operation.Aborted += OnAborted;
        }

        public long? ProcessingPendingTimestamp
        {
            get { return pendingTimestamp; }
            private set { pendingTimestamp = value; }
        }

        public string NavigateForm
        {
            get
            {
                ThrowIfDisposed();
                // Read by reflection on first access and cached, so later calls do not repeat the
                // reflection.
                return name ?? (name = (string)NameProperty.GetValue(operation, EmptyArgs));
            }
        }

        public Delegate PublishActivator
        {
            get
            {
                ThrowIfDisposed();
                return method ?? (method = (Delegate)MethodField.GetValue(operation));
            }
        }

        public object BuildAspect
        {
            get
            {
                ThrowIfDisposed();
                // The delegate's Target, which is null for a static method.
                return PublishActivator.Target;
            }
        }

        public DispatcherOperationStatus CleanCommand
        {
            get
            {
                ThrowIfDisposed();
                return operation.Status;
            }
        }

        public DispatcherPriority PriorityAtExecution
        {
            get { return priorityAtExecution; }
            private set { priorityAtExecution = value; }
        }

        private void MarkStarted()
        {
            // Throws on a second call, so BuildStore must be called at most once per operation.
            if (startTimestamp != null)
                throw new InvalidOperationException("Operation already started");
            startTimestamp = Stopwatch.GetTimestamp();
        }

        private void MarkCompleted()
        {
            if (completedTimestamp != null)
                throw new InvalidOperationException("Operation already completed");
            completedTimestamp = Stopwatch.GetTimestamp();
        }

        public long ExtractProcess
        {
            get
            {
                ThrowIfDisposed();
                // Keeps growing after completion, because it always measures up to now.
                return Stopwatch.GetTimestamp() - fontAvailable;
            }
        }

        public float SearchVector
        {
            get
            {
                return ResourceService.SaveStore(ExtractProcess);
            }
        }

        public long HideIcon
        {
            get
            {
                ThrowIfDisposed();
                // Returns -1 when the operation never completed or has no pending timestamp; the
                // timestamp may have been cleared when it left the pending state.
                if (!completedTimestamp.HasValue || !ProcessingPendingTimestamp.HasValue)
                    return -1;
                // Example: pending at 1000 and completed at 4000 gives 3000 ticks.
                return completedTimestamp.Value - ProcessingPendingTimestamp.Value;
            }
        }

        public long InsertPackage
        {
            get
            {
                ThrowIfDisposed();
                // Start-to-completion time; -1 until BuildStore has run and the operation has
                // completed.
                if (!completedTimestamp.HasValue || !startTimestamp.HasValue)
                    return -1;
                return completedTimestamp.Value - startTimestamp.Value;
            }
        }

        public float DetachTextFile
        {
            get
            {
                var value = HideIcon;
                // The -1 sentinel is returned unconverted, so callers can still tell it apart from
                // a real duration.
                if (value == -1) return -1;
                return ResourceService.SaveStore(value);
            }
        }

        public float SearchOptions
        {
            get
            {
                var value = InsertPackage;
                if (value == -1) return -1;
                return ResourceService.SaveStore(value);
            }
        }

        public void DisconnectTreeNode()
        {
            ThrowIfDisposed();
            UpdatePendingState();
        }

        public void BuildStore()
        {
            ThrowIfDisposed();
            MarkStarted();
        }

        /// <summary>
        /// Acts only when pending-ness, as judged by ResourceService.ExitContext on the priority,
        /// flips between the last and current priority.
        /// </summary>
        private void UpdatePendingState()
        {
            var newPriority = operation.Priority;
            var isPending = ResourceService.ExitContext(newPriority);
            var wasPending = ResourceService.ExitContext(lastPriority);
            if (wasPending != isPending)
            {
                // Becoming pending restarts the pending clock at the current time.
                if (isPending)
                    ProcessingPendingTimestamp = Stopwatch.GetTimestamp();
                else
                {
                    // On leaving the pending state, the timestamp is kept for Completed or Aborted
                    // operations so HideIcon still has a start point; for Pending or Executing
                    // operations it is cleared.
                    switch (CleanCommand)
                    {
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
            }
            // Updated on every call, so the next call compares against the last priority seen.
            lastPriority = newPriority;
        }

        private void Unsubscribe()
        {
            operation.Completed -= OnCompleted;
            operation.Aborted -= OnAborted;
        }

        private void OnCompleted(object sender, EventArgs e)
        {
            // The priority is captured before unsubscribing; MarkCompleted throws if completion
            // was already recorded.
            PriorityAtExecution = operation.Priority;
            Unsubscribe();
            MarkCompleted();
        }

        private void OnAborted(object sender, EventArgs e)
        {
            // An abort records no completion time, so HideIcon and InsertPackage stay at -1.
            Unsubscribe();
        }

        public override string ToString()
        {
            ThrowIfDisposed();
            // The bracketed parts are name, current priority and delegate target.
            var toStr = string.Format("[{0}][{1}][{2}]", NavigateForm, operation.Priority, BuildAspect);
            switch (CleanCommand)
            {
                case DispatcherOperationStatus.Pending:
                    toStr += string.Format("[posted {0}ms ago]", SearchVector); break;
                case DispatcherOperationStatus.Executing:
                    toStr += "[executing]"; break;
                case DispatcherOperationStatus.Completed:
                    // A completed operation shows DetachTextFile, the pending-to-completion time,
                    // not the start-to-completion time.
                    toStr += string.Format("[{0}ms to complete]", DetachTextFile); break;
                case DispatcherOperationStatus.Aborted:
                    toStr += "[aborted]"; break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // When the delegate's target is a DispatcherTimer, the text is prefixed accordingly
            // and the ResourceService.ChangeCondition output is appended on its own line if
            // non-empty.
            var timer = BuildAspect as DispatcherTimer;
            if (timer != null)
            {
                var propStr = ResourceService.ChangeCondition(timer);
                return "DispatcherTimer " + toStr + (propStr == string.Empty ? string.Empty : "\n" + propStr);
            }
            return "DispatcherOperation" + toStr;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // Repeat calls return here; a first call drops the operation reference, so later
            // property reads throw ObjectDisposedException rather than a null reference.
            if (disposed) return;
            if (disposing)
            {
                // Removing handlers that OnCompleted or OnAborted already removed has no effect.
                Unsubscribe();
                operation = null;
                name = null;
                method = null;
            }

            disposed = true;
        }

        /// <summary>
        /// DebuggerStepThrough makes the debugger step over this guard.
        /// </summary>
        [DebuggerStepThrough]
        private void ThrowIfDisposed()
        {
            if (disposed)
                throw new ObjectDisposedException(typeof(FormType).ToString());
        }
    }
}
