using System;
using System.Diagnostics;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Holds data about what a <see cref="DispatcherOperation"/> is doing and how long was spent in each state.
    /// </summary>
    internal sealed class ProjectCollection : IDisposable
    {
        /// <summary>
        /// Shared empty argument array so reading the Name property allocates nothing per call.
        /// </summary>
        static readonly object[] emptyArgs = new object[0];
        /// <summary>
        /// Name and _method are non-public WindowsBase members found by reflection; if either is
        /// absent, the field stays null and the getters that use it throw.
        /// </summary>
        static readonly System.Reflection.PropertyInfo nameProperty = typeof(DispatcherOperation).GetProperty("Name", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetProperty);
        static readonly System.Reflection.FieldInfo methodField = typeof(DispatcherOperation).GetField("_method", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetProperty);

        /// <summary>
        /// Must be created when the operation is posted, so that the posting timestamp is captured
        /// before the dispatcher starts any work on it.
        /// </summary>
        public ProjectCollection(DispatcherOperation operation)
        {
            System.Diagnostics.Debug.Assert(operation != null);

            namesList = Stopwatch.GetTimestamp();
            // Invalid means "not yet executed" until OnCompleted records the last priority seen.
            PriorityAtExecution = DispatcherPriority.Invalid;

            this.operation = operation;
            // Sets the first pending timestamp, because lastPriority starts as Invalid and a
            // posted operation at an active priority counts as a transition to active.
            UpdateProcessingState();
            // These handlers keep the operation from being collected while tracked; Unsubscribe or
            // Dispose releases them.
            this.operation.Completed += OnCompleted;
            this.operation.Aborted += OnAborted;
        }

        private DispatcherOperation operation;
        public const int handlerCount = -1;

        private DispatcherPriority lastPriority = DispatcherPriority.Invalid;

        private volatile bool disposed = false;

        /// <summary>
        /// Gets the timestamp, as reported by <see cref="Stopwatch.GetTimestamp"/>, at which the operation
        /// entered an active priority.
        /// <value>Null if the operation is not pending at an active priority. Otherwise, the timestamp</value>
        /// </summary>
        public long? ProcessingPendingTimestamp { get; private set; }

        /// <summary>
        /// Gets the name of the operation.
        /// </summary>
        public string AllocateXmlFile
        {
            get
            {
                ThrowIfDisposed();
                // The name is read once and cached; it stays null after Dispose.
                return name ?? (name = (string)nameProperty.GetValue(operation, emptyArgs));
            }
        }

        /// <summary>
        /// Gets the delegate that holds the logic for the operation.
        /// </summary>
        public Delegate ReduceGroup
        {
            get
            {
                ThrowIfDisposed();
                return method ?? (method = (Delegate)methodField.GetValue(operation));
            }
        }

        /// <summary>
        /// Gets the target on which the delegate is called.
        /// </summary>
        public object CloneForm
        {
            get
            {
                ThrowIfDisposed();
                // Null for a static delegate; the getter throws if no delegate could be read.
                return ReduceGroup.Target;
            }
        }

        /// <summary>
        /// Gets the operation's status.
        /// </summary>
        public DispatcherOperationStatus FreeNetwork
        {
            get
            {
                ThrowIfDisposed();
                return operation.Status;
            }
        }

        /// <summary>
        /// Gets the <see cref="DispatcherPriority"/> at which the operation was executed.
        /// </summary>
        /// <value>
        /// <see cref="DispatcherPriority.Invalid"/> if the operation has not yet executed.
        /// </value>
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

        private void MarkStarted()
        {
            // Start may be recorded only once; a second start for the same operation throws.
            if (startTimestamp != null)
            {
                throw new InvalidOperationException("Operation already started");
            }

            startTimestamp = Stopwatch.GetTimestamp();
        }

        private void MarkCompleted()
        {
            // Completion may be recorded only once.
            if (completedTimestamp != null)
            {
                throw new InvalidOperationException("Operation already completed");
            }

            completedTimestamp = Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// Gets the number of ticks that have passed since the operation was posted.
        /// </summary>
        /// <value>The number of ticks that have passed since the operation was posted.</value>
        public long ShowOutline
        {
            get
            {
                ThrowIfDisposed();
                // Measured from posting, not from the last move to an active priority. Example:
                // with a Frequency of 10,000,000, a difference of 5,000,000 is 0.5 s.
                return Stopwatch.GetTimestamp() - namesList;
            }
        }

        /// <summary>
        /// Gets the number of milliseconds that have passed since the operation was posted.
        /// </summary>
        public float DisposeResource
        {
            get
            {
                return SelectionToken.UncheckSymbol(ShowOutline);
            }
        }

        /// <summary>
        /// Gets the number of ticks between when the operation became pending and when it completed.
        /// </summary>
        /// <value>The number of ticks between pending and completion. -1 if the operation is still running/pending.</value>
        public long RemoveTreeNode
        {
            get
            {
                ThrowIfDisposed();
                // Returns -1 until the operation has completed and has been pending at an active
                // priority.
                if (completedTimestamp == null || ProcessingPendingTimestamp == null)
                {
                    return -1L;
                }

                // Queue wait plus run time, counted from the most recent entry into an active
                // priority, not from posting.
                return completedTimestamp.Value - ProcessingPendingTimestamp.Value;
            }
        }

        /// <summary>
        /// Gets the number of ticks between the time spent between when the operation is runs and completes execution.
        /// </summary>
        /// <value>The number of ticks spent running. -1 if the operation is still running/pending.</value>
        public long CheckBuilder
        {
            get
            {
                ThrowIfDisposed();
                if (completedTimestamp == null || startTimestamp == null)
                {
                    return -1L;
                }

                return completedTimestamp.Value - startTimestamp.Value;
            }
        }

        /// <summary>
        /// Gets the number of milliseconds between when the operation became pending and when it completed.
        /// </summary>
        /// <value>The number of milliseconds between pending and completion. -1 if the operation is still running/pending.</value>
        public float CleanTeltanex
        {
            get
            {
                var ticks = RemoveTreeNode;
                // Passes the -1 sentinel through unchanged rather than converting it to
                // milliseconds.
                if (ticks == -1L)
                {
                    return -1;
                }

                return SelectionToken.UncheckSymbol(ticks);
            }
        }

        /// <summary>
        /// Gets the number of milliseconds that were required to execute the operations.
        /// </summary>
        /// <value>The number of milliseconds spent running. -1 if the operation is still running/pending.</value>
        public float IncreaseCommand
        {
            get
            {
                var ticks = CheckBuilder;
                if (ticks == -1L)
                {
                    return -1;
                }

                return SelectionToken.UncheckSymbol(ticks);
            }
        }

        /// <summary>
        /// Updates the pending state after the operation's priority changed.
        /// </summary>
        public void ProcessEditor()
        {
            ThrowIfDisposed();
            UpdateProcessingState();
        }

        /// <summary>
        /// Records that the operation started executing.
        /// </summary>
        public void QuoteDrive()
        {
            ThrowIfDisposed();
            MarkStarted();
        }

        /// <summary>
        /// Tracks moves between active priorities (anything but Inactive and Invalid) and inactive
        /// ones, so the pending time covers only time spent eligible to run.
        /// </summary>
        private void UpdateProcessingState()
        {
            var priority = operation.Priority;
            var isActive = priority.EnableToolbar();
            if (lastPriority.EnableToolbar())
            {
                if (!isActive)
                {
                    // Once the operation has finished, the pending timestamp is kept so the
                    // completion figures stay valid.
                    switch (FreeNetwork)
                    {
                        case DispatcherOperationStatus.Aborted:
                        case DispatcherOperationStatus.Completed:
                            break;

                        case DispatcherOperationStatus.Pending:
                        case DispatcherOperationStatus.Executing:
                            // An operation moved to Inactive while still queued loses its pending
                            // time; a later move back to an active priority starts it again.
                            ProcessingPendingTimestamp = null;
                            break;

                        default:
                            // Reached only by a status value outside the four known ones.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            else
            {
                if (isActive)
                {
                    // Each move from inactive to active restarts the pending clock.
                    ProcessingPendingTimestamp = Stopwatch.GetTimestamp();
                }
            }

            lastPriority = priority;
        }

        private void Unsubscribe()
        {
            operation.Completed -= OnCompleted;
            operation.Aborted -= OnAborted;
        }

        private void OnCompleted(Object sender, EventArgs args)
        {
            // The last priority the operation was seen at is taken as its priority at execution.
            PriorityAtExecution = lastPriority;
            Unsubscribe();
            // Unsubscribe comes first so the handlers are detached even if MarkCompleted throws on
            // a repeated completion.
            MarkCompleted();
        }

        private void OnAborted(Object sender, EventArgs args)
        {
            // An aborted operation keeps no completion timestamp, so its duration properties stay
            // -1.
            Unsubscribe();
        }

        #region ToString

        /// <inheritdoc />
        public override string ToString()
        {
            ThrowIfDisposed();

            // Reads several guarded members, so calling this after Dispose throws.
            var text = string.Format("[{0}][{1}][{2}]", AllocateXmlFile, operation.Priority, CloneForm);
            switch (FreeNetwork)
            {
                case DispatcherOperationStatus.Pending:
                    text += string.Format("[posted {0}ms ago]", DisposeResource);
                    break;
                case DispatcherOperationStatus.Executing:
                    text += "[executing]";
                    break;
                case DispatcherOperationStatus.Completed:
                    // Shows -1ms if the operation completed without ever being pending at an
                    // active priority.
                    text += string.Format("[{0}ms to complete]", CleanTeltanex);
                    break;
                case DispatcherOperationStatus.Aborted:
                    text += "[aborted]";
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            // A DispatcherTimer's tick is shown with its handlers, one header line followed by the
            // handler summary.
            var timer = CloneForm as DispatcherTimer;
            if (timer != null)
            {
                var header = "DispatcherTimer " + text;
                var handlers = timer.RemoveToolbox();
                if (handlers != string.Empty)
                {
                    return string.Format("{0}\n{1}", header, handlers);
                }

                return header;
            }
            return "DispatcherOperation" + text;
        }

        #endregion ToString

        #region IDisposable

        /// <summary>
        /// Releases all resources used by the operation.
        /// </summary>
        ~ProjectCollection()
        {
            // The finalizer does nothing, because event handlers and managed references need no
            // cleanup at finalization.
            Dispose(false);
        }

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Implements IDisposable.  This cleans up <see cref="operation" />
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            // The disposed flag makes a repeated Dispose a no-op.
            if (disposing && !disposed)
            {
                disposed = true;

                Unsubscribe();
                // Drops the operation reference so its delegate and target are no longer held
                // through this object.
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
                // Every guarded member throws once disposed, because the operation reference is
                // gone.
                throw new ObjectDisposedException(typeof(ProjectCollection).ToString());
            }
        }

        #endregion IDisposable

        private long? startTimestamp;
        private long? completedTimestamp;
        private string name;
        private Delegate method;

        // Create this object as soon as the operation is constructed so that we track start time in case the Dispatcher doesn't immediately notify us
        /// <summary>
        /// Gets the time that the operation was posted measured in number of ticks.
        /// </summary>
        public readonly long namesList;

        private DispatcherPriority priorityAtExecution;
    }
}
