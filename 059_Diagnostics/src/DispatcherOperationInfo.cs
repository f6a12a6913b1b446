using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
    /// <summary>A wrapper for DispatcherOperation that provides performance information.</summary>
    /// <remarks>Appropriate measures are taken not to hold any references to objects wrapped by the DispatcherOperation.</remarks>
    internal sealed class DispatcherOperationInfo : IDisposable
    {
        public DispatcherOperationInfo(DispatcherOperation operation)
        {
            // The posted time is captured before the first state update.
            PostedTimestamp = Stopwatch.GetTimestamp();
            PriorityAtExecution = DispatcherPriority.Invalid;
            this.operation = operation;
            // If the operation is already queued at a valid priority, the pending time is stamped
            // now.
            UpdateState();
            // These handlers keep this object reachable from the operation until Unsubscribe or
            // Dispose.
            this.operation.Completed += OnCompleted;
            this.operation.Aborted += OnAborted;
        }

        private static readonly object[] EmptyArgs = new object[0];
        /// <summary>
        /// These read non-public WPF members by name; if a name is absent, GetProperty or GetField
        /// returns null and Name or Method then throws.
        /// </summary>
        private static readonly PropertyInfo NameProperty = typeof(DispatcherOperation).GetProperty("Name", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty);
        private static readonly FieldInfo MethodField = typeof(DispatcherOperation).GetField("_method", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty);

        /// <summary>Timestamp at which the operation became pending, or null</summary>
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

        /// <summary>Name, if any.  This will return null unless the name was given at Invoke or BeginInvoke time.</summary>
        public string Name
        {
            get
            {
                ThrowIfDisposed();
                // The value is cached; a null result is fetched again on each read.
                return name ?? (name = (string)NameProperty.GetValue(operation, EmptyArgs));
            }
        }

        /// <summary>The posted delegate.</summary>
        public Delegate Method
        {
            get
            {
                ThrowIfDisposed();
                // The delegate is cached here, which keeps its target alive until Dispose.
                return method ?? (method = (Delegate)MethodField.GetValue(operation));
            }
        }

        /// <summary>Target of the posted delegate.</summary>
        public object Target
        {
            get
            {
                ThrowIfDisposed();
                return Method.Target;
            }
        }

        /// <summary>The current operation status.</summary>
        public DispatcherOperationStatus Status
        {
            get
            {
                ThrowIfDisposed();
                return operation.Status;
            }
        }

        /// <summary>Gets the priority at which the operation was dispatched.</summary>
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

        /// <summary>Record the timestamp at which processing began.</summary>
        private void MarkProcessingStarted()
        {
            if (processingStartedTimestamp != null)
            {
                // Each start may be recorded only once; a second call throws.
                throw new InvalidOperationException("Operation already started");
            }

            processingStartedTimestamp = Stopwatch.GetTimestamp();
        }

        /// <summary>Record the timestamp at which processing ended.</summary>
        private void MarkProcessingCompleted()
        {
            if (processingCompletedTimestamp != null)
            {
                throw new InvalidOperationException("Operation already completed");
            }

            processingCompletedTimestamp = Stopwatch.GetTimestamp();
        }

        /// <summary>The number of ticks since the operation was posted.</summary>
        public long TicksSincePosted
        {
            get
            {
                ThrowIfDisposed();
                return Stopwatch.GetTimestamp() - PostedTimestamp;
            }
        }

        /// <summary>The time in milliseconds since the operation was posted.</summary>
        public float MillisecondsSincePosted
        {
            get
            {
                return TicksSincePosted.TicksToMilliseconds();
            }
        }

        /// <summary>The number of ticks from becoming pending until the operation is complete, or -1 if it is not complete.</summary>
        public long PendingToCompletedTicks
        {
            get
            {
                ThrowIfDisposed();
                if (processingCompletedTimestamp == null || ProcessingPendingTimestamp == null)
                {
                    return -1;
                }

                // The result is in Stopwatch ticks, not TimeSpan ticks.
                return processingCompletedTimestamp.Value - ProcessingPendingTimestamp.Value;
            }
        }

        /// <summary>The number of ticks from the start of execution until the operation is complete.</summary>
        public long ExecutionTicks
        {
            get
            {
                ThrowIfDisposed();
                if (processingCompletedTimestamp == null || processingStartedTimestamp == null)
                {
                    return -1;
                }

                return processingCompletedTimestamp.Value - processingStartedTimestamp.Value;
            }
        }

        /// <summary>The time in milliseconds from becoming pending until the operation is complete, or -1 if the operation is not complete.</summary>
        public float PendingToCompletedMilliseconds
        {
            get
            {
                long ticks = PendingToCompletedTicks;
                if (ticks == -1)
                {
                    return -1;
                }

                return ticks.TicksToMilliseconds();
            }
        }

        /// <summary>The time in milliseconds from the start of execution until the operation is complete, or -1 if the operation is not complete.</summary>
        public float ExecutionMilliseconds
        {
            get
            {
                long ticks = ExecutionTicks;
                if (ticks == -1)
                {
                    return -1;
                }

                return ticks.TicksToMilliseconds();
            }
        }

        /// <summary>Advance to the latest state of the DispatcherOperation.  For accurate measurements, call this function as soon as the operation state changes (hook DispatcherObject.RequestProcessing, Completed, Aborted).</summary>
        public void Update()
        {
            ThrowIfDisposed();
            UpdateState();
        }

        /// <summary>Record that processing has begun.</summary>
        public void OnProcessingStarted()
        {
            ThrowIfDisposed();
            MarkProcessingStarted();
        }

        /// <summary>Record changes in state.</summary>
        private void UpdateState()
        {
            // A priority of Invalid or Inactive means the operation is not currently queued.
            DispatcherPriority priority = operation.Priority;
            bool isValid = priority.IsValid();
            // Going from valid to invalid means the operation left the queue.
            if (lastPriority.IsValid())
            {
                if (!isValid)
                {
                    // Status throws once disposed; UpdateState is only called from the constructor
                    // and from Update, both before disposal.
                    switch (Status)
                    {
                        case DispatcherOperationStatus.Aborted:
                        case DispatcherOperationStatus.Completed:
                            // keep last measurement
                            break;
                        case DispatcherOperationStatus.Pending:
                        case DispatcherOperationStatus.Executing:
                            // invalidate previous measurement
                            ProcessingPendingTimestamp = null;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            else if (isValid)
            {
                // Becoming valid starts the pending-time measurement.
                ProcessingPendingTimestamp = Stopwatch.GetTimestamp();
            }

            lastPriority = priority;
        }

        /// <summary>Unsubscribe from events</summary>
        private void Unsubscribe()
        {
            operation.Completed -= OnCompleted;
            operation.Aborted -= OnAborted;
        }

        /// <summary>Record processing completion</summary>
        /// <param name="sender">N/A</param>
        /// <param name="e">N/A</param>
        private void OnCompleted(object sender, EventArgs e)
        {
            PriorityAtExecution = operation.Priority;
            Unsubscribe();
            // Completion throws if raised twice; unsubscribing first means the handler cannot run
            // again.
            MarkProcessingCompleted();
        }

        /// <summary>Record abort</summary>
        /// <param name="sender">N/A</param>
        /// <param name="e">N/A</param>
        private void OnAborted(object sender, EventArgs e)
        {
            Unsubscribe();
        }

        /// <summary>Debugging helper</summary>
        /// <returns>A string describing the DispatcherOperation and its processing state.</returns>
        public override string ToString()
        {
            ThrowIfDisposed();
            string result = string.Format("[{0}][{1}][{2}]", Name, operation.Priority, Target);
            switch (Status)
            {
                case DispatcherOperationStatus.Pending:
                    result += string.Format("[posted {0}ms ago]", MillisecondsSincePosted);
                    break;
                case DispatcherOperationStatus.Executing:
                    result += "[executing]";
                    break;
                case DispatcherOperationStatus.Completed:
                    result += string.Format("[{0}ms to complete]", PendingToCompletedMilliseconds);
                    break;
                case DispatcherOperationStatus.Aborted:
                    result += "[aborted]";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            var timer = Target as DispatcherTimer;
            if (timer != null)
            {
                string description = "DispatcherTimer " + result;
                string handlers = timer.GetTickHandlers();
                // GetTickHandlers returns empty when the timer has no Tick handlers.
                if (handlers != string.Empty)
                {
                    return string.Format("{0}\n{1}", description, handlers);
                }

                return description;
            }

            return "DispatcherOperation" + result;
        }

        /// <summary>Clean up</summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>Dispose of the object</summary>
        /// <param name="disposing">True to cleanup managed resources</param>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Unsubscribe runs before operation is cleared because it needs the reference.
                    Unsubscribe();
                    operation = null;
                    name = null;
                    method = null;
                }

                disposed = true;
            }
        }

        /// <summary>Throw if the object has been disposed</summary>
        [DebuggerStepThrough]
        private void ThrowIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(typeof(DispatcherOperationInfo).ToString());
            }
        }

        /// <summary>uninitialized value for Priority</summary>
        public const int UninitializedPriority = -1;
        /// <summary>
        /// volatile lets the flag written by Dispose be seen by other threads.
        /// </summary>
        private volatile bool disposed;
        private DispatcherOperation operation;
        private long? processingStartedTimestamp;
        private long? processingCompletedTimestamp;
        private string name;
        private Delegate method;
        private long? processingPendingTimestamp;
        private DispatcherPriority priorityAtExecution;
        private DispatcherPriority lastPriority = DispatcherPriority.Invalid;
        public readonly long PostedTimestamp;
    }
}
