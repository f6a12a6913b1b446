using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>Holds tracing data about a single <see cref="DispatcherOperation"/> in real-time.</summary>
    internal sealed class BuilderSettings : IDisposable
    {
        /// <summary>This placeholder for the pending time indicates that the dispatcher operation was never pending.</summary>
        public const int currentFilter = -1;

        /// <summary>The operation that this object holds information about.</summary>
        DispatcherOperation operation;

        /// <summary>Indicates that the object has been disposed.</summary>
        volatile bool disposed;

        /// <summary>The timestamp of when the operation was created.</summary>
        public readonly long logSet;

        /// <summary>The timestamp of when the operation became pending, or null if it is not pending.</summary>
        private long? pendingTimestamp;

        /// <summary>The timestamp of when the operation completed, or null if this operation has not finished executing.</summary>
        private long? completedTimestamp;

        /// <summary>The priority this operation had when it completed.</summary>
        private DispatcherPriority priorityAtExecution;

        /// <summary>The last observed priority of this operation.</summary>
        private DispatcherPriority lastPriority = DispatcherPriority.Invalid;

        /// <summary>The name of this operation, cached on first access.</summary>
        private string cachedName;

        /// <summary>The delegate associated with this operation, cached on first access.</summary>
        private Delegate cachedMethod;

        /// <summary>Initializes a new instance of the <see cref="BuilderSettings"/> class.</summary>
        /// <param name="operation">The operation to measure.</param>
        public BuilderSettings(DispatcherOperation operation)
        {
            // Invalid marks an operation that never completed, and OnCompleted overwrites it with
            // the priority the operation had when it completed.
            PriorityAtExecution = DispatcherPriority.Invalid;
            this.logSet = Stopwatch.GetTimestamp();
            this.operation = operation;
            // This must run before lastPriority changes from Invalid, so that an operation posted
            // at a queued priority gets its pending timestamp now.
            UpdatePendingState();
            // Subscribing after the first pending check means completion always sees a start
            // timestamp when the operation was queued.
            this.operation.Completed += OnCompleted;
            this.operation.Aborted += OnAborted;
        }

        /// <summary>An empty argument list for reflection calls.</summary>
        private static readonly object[] NoArguments = new object[0];

        /// <summary>The non-public <see cref="DispatcherOperation"/> Name property.</summary>
        private static readonly PropertyInfo NameProperty = typeof(DispatcherOperation).GetProperty("Name", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty);

        /// <summary>The non-public <see cref="DispatcherOperation"/> delegate field.</summary>
        private static readonly FieldInfo MethodField = typeof(DispatcherOperation).GetField("_method", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty);

        /// <summary>Gets the timestamp of when the operation became pending, or null if it is not pending.</summary>
        public long? ProcessingPendingTimestamp {
            get => this.pendingTimestamp;
            private set => this.pendingTimestamp = value;
        }

        /// <summary>Gets the name of the operation, stored so that it can be read after the operation is finished.</summary>
        public string UnregisterNode
        {
            get
            {
                this.CheckDisposed();
                // The value is cached on first read so that it can still be read after the
                // operation finishes, and the same applies to the delegate below.
                return this.cachedName ?? (this.cachedName = (string)NameProperty.GetValue(this.operation, NoArguments));
            }
        }

        /// <summary>Gets the delegate of the operation, stored so that it can be read after the operation is finished.</summary>
        public Delegate DisposeVector
        {
            get
            {
                this.CheckDisposed();
                return this.cachedMethod ?? (this.cachedMethod = (Delegate)MethodField.GetValue(this.operation));
            }
        }

        /// <summary>Gets the object target of the delegate, e.g. the dispatcher timer associated with the operation.</summary>
        public object DisableDevice
        {
            get
            {
                this.CheckDisposed();
                return this.DisposeVector.Target;
            }
        }

        /// <summary>Gets the status of the operation.</summary>
        public DispatcherOperationStatus AddForm
        {
            get
            {
                this.CheckDisposed();
                return this.operation.Status;
            }
        }

        /// <summary>Gets the priority the operation had when it completed.</summary>
        public DispatcherPriority PriorityAtExecution
        {
            get => this.priorityAtExecution;
            private set => this.priorityAtExecution = value;
        }

        /// <summary>Records the time at which the operation completed.</summary>
        private void MarkCompleted()
        {
            if (this.completedTimestamp != null)
            {
                throw new InvalidOperationException("Operation already completed");
            }

            this.completedTimestamp = Stopwatch.GetTimestamp();
        }

        /// <summary>Gets the time since the operation was queued in ticks.</summary>
        public long InsertServer
        {
            get
            {
                this.CheckDisposed();
                // This counts from when this object was created, which is the moment the operation
                // was posted.
                return Stopwatch.GetTimestamp() - this.logSet;
            }
        }

        /// <summary>Gets the time since the operation was queued in milliseconds.</summary>
        public long JoinControl => ProjectResolver.SelectPartition(this.InsertServer);

        /// <summary>Gets the amount of time from pending to completion in ticks, or <see cref="currentFilter"/> if not known.</summary>
        public long GenerateServer
        {
            get
            {
                this.CheckDisposed();
                if (this.completedTimestamp == null || this.ProcessingPendingTimestamp == null)
                {
                    return currentFilter;
                }

                // The duration counts from the most recent entry into the pending state, not from
                // when the operation was created.
                return this.completedTimestamp.Value - this.ProcessingPendingTimestamp.Value;
            }
        }

        /// <summary>Gets the amount of time from pending to completion in milliseconds, or <see cref="currentFilter"/> if not known.</summary>
        public long ToggleReference
        {
            get
            {
                long time = this.GenerateServer;
                if (time == currentFilter)
                {
                    return currentFilter;
                }

                return ProjectResolver.SelectPartition(time);
            }
        }

        /// <summary>Re-checks the priority of the operation to update its pending state.</summary>
        public void UnregisterToolbox()
        {
            this.CheckDisposed();
            this.UpdatePendingState();
        }

        /// <summary>Checks the <see cref="DispatcherOperation.Priority"/> and <see cref="AddForm"/> to determine whether the operation is pending or not.</summary>
        private void UpdatePendingState()
        {
            DispatcherPriority priority = this.operation.Priority;
            // Only Invalid and Inactive count as not pending; every other priority counts as
            // queued.
            bool isPending = priority.CheckPartition();
            bool wasPending = this.lastPriority.CheckPartition();

            if (wasPending)
            {
                if (!isPending)
                {
                    // When the operation leaves the pending state, Completed and Aborted keep
                    // their timestamp for reporting, and a live operation that was moved to an
                    // inactive priority loses it.
                    switch (this.AddForm)
                    {
                        case DispatcherOperationStatus.Aborted:
                        case DispatcherOperationStatus.Completed:
                            break;
                        case DispatcherOperationStatus.Pending:
                        case DispatcherOperationStatus.Executing:
                            {
                                this.ProcessingPendingTimestamp = null;
                            }

                            break;
                        default:
                            {
                                // This guards against a status value that is not in the enum.
                                throw new ArgumentOutOfRangeException();
                            }
                    }
                }
            }
            else if (isPending)
            {
                // It was converted from invalid/inactive to pending
                this.ProcessingPendingTimestamp = Stopwatch.GetTimestamp();
            }

            this.lastPriority = priority;
        }

        /// <summary>Unsubscribe listening for the <see cref="DispatcherOperation.Completed"/> and <see cref="DispatcherOperation.Aborted"/> operations.</summary>
        private void Unsubscribe()
        {
            this.operation.Completed -= OnCompleted;
            this.operation.Aborted -= OnAborted;
        }

        /// <summary>Handles the completing of the operation.</summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Not used.</param>
        [UsedImplicitly]
        private void OnCompleted(object sender, EventArgs e)
        {
            // The priority at execution is the operation's Priority at completion, which may differ
            // from the last one seen by UpdatePendingState.
            this.PriorityAtExecution = this.operation.Priority;
            this.Unsubscribe();
            // This throws if the operation completes twice, which keeps the completion timestamp
            // from being overwritten.
            this.MarkCompleted();
        }

        /// <summary>Handles the aborting of the operation.</summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Not used.</param>
        [UsedImplicitly]
        private void OnAborted(object sender, EventArgs e)
        {
            // An aborted operation gets no completion timestamp, so its durations stay
            // currentFilter.
            this.Unsubscribe();
        }

        /// <summary>Formats the information as a human friendly string.</summary>
        /// <returns>A human friendly string.</returns>
        public override string ToString()
        {
            this.CheckDisposed();

            var sb = new System.Text.StringBuilder();
            sb.AppendFormat("[{0}][{1}][{2}]", this.UnregisterNode, this.operation.Priority, this.DisableDevice);
            switch (this.AddForm)
            {
                case DispatcherOperationStatus.Pending:
                    sb.AppendFormat("[posted {0}ms ago]", this.JoinControl);
                    break;
                case DispatcherOperationStatus.Executing:
                    sb.Append("[executing]");
                    break;
                case DispatcherOperationStatus.Completed:
                    sb.AppendFormat("[{0}ms to complete]", this.ToggleReference);
                    break;
                case DispatcherOperationStatus.Aborted:
                    sb.Append("[aborted]");
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            var timer = this.DisableDevice as DispatcherTimer;
            if (timer != null)
            {
                string become = "DispatcherTimer " + sb;

                var deployment = timer.CloneDevice();
                if (deployment != string.Empty)
                {
                    // The handler description starts with four spaces of indent and is placed on
                    // its own line under the operation summary.
                    return string.Format("{0}\n{1}", become, deployment);
                }

                return become;
            }

            return "DispatcherOperation" + sb;
        }

        /// <summary>Releases unmanaged resources held by this <see cref="BuilderSettings"/> before the <see cref="object"/>  is reclaimed by garbage collection.</summary>
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Not inheriting a base type with IDisposable.")]
        ~BuilderSettings()
        {
            this.Dispose(false);
        }

        /// <summary>Releases resources used by this <see cref="BuilderSettings"/> object.</summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Releases any resources held by the <see cref="BuilderSettings"/>.</summary>
        /// <param name="disposing">True if <see cref="BuilderSettings.Dispose()"/> was called, false if the GC finalized the object.</param>
        private void Dispose(bool disposing)
        {
            // The finalizer path does nothing, because unsubscribing would touch the operation,
            // which may already have been finalized.
            if (disposing && !this.disposed)
            {
                this.disposed = true;

                // Release the DispatcherOperation
                Unsubscribe();
                // Once the operation is cleared, every getter that calls CheckDisposed throws
                // instead of hitting a null reference.
                this.operation = null;

                // Release the cached information
                cachedName = null;
                this.cachedMethod = null;
            }
        }

        /// <summary>Throws an exception if the object is disposed.</summary>
        [DebuggerStepThrough]
        private void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(typeof(BuilderSettings).ToString());
            }
        }
    }
}
