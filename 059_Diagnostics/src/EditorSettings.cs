/*
 * Times one DispatcherOperation from the moment it is posted until it completes. The constructor
 * stamps the post time, subscribes to Completed and Aborted, and records the starting priority.
 * Later priority changes come in through EditBitmap: the processing clock starts when the priority
 * moves from an inactive value to an active one, and it is cleared when the priority moves back
 * while the operation is still pending or executing. OnCompleted stamps the end, so EditTreeNode
 * and AllocateForm give the time from the last activation to completion, while CheckView and
 * ResolveMethod give the time since posting. Dispose detaches the handlers and drops references,
 * and most members then throw ObjectDisposedException.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
    internal sealed class EditorSettings : IDisposable
    {
        public const int lastLine = -1;
        private static readonly object[] EmptyArgs = new object[0];
        /// <summary>
        /// Both members are non-public and read by reflection; the results are cached lazily by
        /// NavigateActivator and DeleteBuilder.
        /// </summary>
        private static readonly PropertyInfo NameProperty = typeof(DispatcherOperation).GetProperty("Name", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty);
        private static readonly FieldInfo MethodField = typeof(DispatcherOperation).GetField("_method", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty);
        private volatile bool disposed;
        private DispatcherOperation operation;
        /// <summary>
        /// Stays null until OnCompleted runs, and also stays null for aborted operations.
        /// </summary>
        private long? completedTimestamp;
        private string name;
        private Delegate method;
        /// <summary>
        /// Holds the Stopwatch timestamp of the last switch to an active priority, and is null
        /// while the operation sits at an inactive priority.
        /// </summary>
        private long? processingPendingTimestamp;
        private DispatcherPriority priorityAtExecution;
        /// <summary>
        /// Starts at Invalid, which counts as inactive, so an operation created with an active
        /// priority stamps its processing start during the first UpdatePriority.
        /// </summary>
        private DispatcherPriority lastPriority = DispatcherPriority.Invalid;
        public readonly long activeOutput;

        public EditorSettings(DispatcherOperation operation)
        {
            // Raw Stopwatch ticks taken at construction; CheckView measures from this value.
            activeOutput = Stopwatch.GetTimestamp();
            PriorityAtExecution = DispatcherPriority.Invalid;
            this.operation = operation;
            // operation must be assigned first because UpdatePriority reads its Priority and
            // Status.
            UpdatePriority();
            this.operation.Completed += new EventHandler(OnCompleted);
            this.operation.Aborted += new EventHandler(OnAborted);
        }

        public long? ProcessingPendingTimestamp
        {
            get
            {
                return processingPendingTimestamp;
            }
            private set
            {
                processingPendingTimestamp = value;
            }
        }

        public string NavigateActivator
        {
            get
            {
                ThrowIfDisposed();
                // Cached after the first read; if the property returns null, reflection runs again
                // on the next call.
                return name ?? (name = (string)NameProperty.GetValue(operation, EmptyArgs));
            }
        }

        public Delegate DeleteBuilder
        {
            get
            {
                ThrowIfDisposed();
                return method ?? (method = (Delegate)MethodField.GetValue(operation));
            }
        }

        public object ClearPackage
        {
            get
            {
                ThrowIfDisposed();
                // This is null when the delegate wraps a static method.
                return DeleteBuilder.Target;
            }
        }

        public DispatcherOperationStatus SelectDrive
        {
            get
            {
                ThrowIfDisposed();
                return operation.Status;
            }
        }

        public DispatcherPriority PriorityAtExecution
        {
            get
            {
                return priorityAtExecution;
            }
            private set
            {
                priorityAtExecution = value;
            }
        }

        private void MarkCompleted()
        {
            if (completedTimestamp.HasValue)
            {
                // A second completion for the same instance throws instead of overwriting the
                // first timestamp.
                throw new InvalidOperationException("Operation already completed");
            }
            completedTimestamp = new long?(Stopwatch.GetTimestamp());
        }

        public long CheckView
        {
            get
            {
                ThrowIfDisposed();
                // Result is in raw Stopwatch ticks, not milliseconds.
                return Stopwatch.GetTimestamp() - activeOutput;
            }
        }

        public long ResolveMethod
        {
            get
            {
                return ClientInvoker.DisposeWindow(CheckView);
            }
        }

        public long EditTreeNode
        {
            get
            {
                ThrowIfDisposed();
                // Returns -1 unless the operation both became active and completed; for example,
                // activation at 1,000,000 and completion at 1,300,000 give 300,000 ticks, which is
                // 30 ms at 10 MHz.
                if (completedTimestamp.HasValue && ProcessingPendingTimestamp.HasValue)
                {
                    return completedTimestamp.Value - ProcessingPendingTimestamp.Value;
                }
                return -1L;
            }
        }

        public long AllocateForm
        {
            get
            {
                long ticks = EditTreeNode;
                // -1 is passed through unconverted, because converting it would give 0 ms and hide
                // the "not available" case.
                if (ticks == -1)
                {
                    return -1L;
                }
                return ClientInvoker.DisposeWindow(ticks);
            }
        }

        public void EditBitmap()
        {
            ThrowIfDisposed();
            UpdatePriority();
        }

        /// <summary>
        /// There are four cases. Active to inactive while pending or executing clears the
        /// processing start. Inactive to active stamps a new start. Active to active and inactive
        /// to inactive change nothing. A status outside the four known values throws.
        /// </summary>
        private void UpdatePriority()
        {
            DispatcherPriority priority = operation.Priority;
            bool isActive = ClientInvoker.CopyAddin(priority);
            if (ClientInvoker.CopyAddin(lastPriority))
            {
                if (!isActive)
                {
                    switch (SelectDrive)
                    {
                        case DispatcherOperationStatus.Aborted:
                        case DispatcherOperationStatus.Completed:
                            break;
                        case DispatcherOperationStatus.Pending:
                        case DispatcherOperationStatus.Executing:
                            ProcessingPendingTimestamp = new long?();
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            else if (isActive)
            {
                ProcessingPendingTimestamp = new long?(Stopwatch.GetTimestamp());
            }
            // Always remembered, so the next call compares against the current priority.
            lastPriority = priority;
        }

        private void Unsubscribe()
        {
            operation.Completed -= new EventHandler(OnCompleted);
            operation.Aborted -= new EventHandler(OnAborted);
        }

        private void OnCompleted(object sender, EventArgs e)
        {
            // Captures the priority the operation had when it finished.
            PriorityAtExecution = lastPriority;
            Unsubscribe();
            MarkCompleted();
        }

        private void OnAborted(object sender, EventArgs e)
        {
            // Aborted operations are never marked completed, so EditTreeNode keeps returning -1
            // for them.
            Unsubscribe();
        }

        public override string ToString()
        {
            ThrowIfDisposed();
            // Gives text such as "[name][Normal][target]", and the status part is appended after
            // it, as in "[posted 12 ms ago]".
            string text = string.Format("[{0}][{1}][{2}]", NavigateActivator, operation.Priority, ClearPackage);
            switch (SelectDrive)
            {
                case DispatcherOperationStatus.Pending:
                    text = text + string.Format("[posted {0}ms ago]", ResolveMethod);
                    break;
                case DispatcherOperationStatus.Executing:
                    text += "[executing]";
                    break;
                case DispatcherOperationStatus.Completed:
                    text = text + string.Format("[{0}ms to complete]", AllocateForm);
                    break;
                case DispatcherOperationStatus.Aborted:
                    text += "[aborted]";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // For a timer, the handler summary from ChangePath goes on a second line only when the
            // Tick event has handlers.
            DispatcherTimer timer = ClearPackage as DispatcherTimer;
            if (timer != null)
            {
                string header = "DispatcherTimer " + text;
                string handlers = ClientInvoker.ChangePath(timer);
                if (handlers == string.Empty)
                {
                    return header;
                }
                return string.Format("{0}\n{1}", header, handlers);
            }
            return "DispatcherOperation" + text;
        }

        ~EditorSettings()
        {
            // Does nothing in practice, because Dispose(false) skips all cleanup.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Runs once: later calls see disposed set and skip the cleanup.
            if (disposing && !disposed)
            {
                disposed = true;
                // Must come before operation is cleared, because Unsubscribe dereferences it.
                Unsubscribe();
                operation = null;
                name = null;
                method = null;
            }
        }

        [DebuggerStepThrough]
        private void ThrowIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(typeof(EditorSettings).ToString());
            }
        }
    }
}
