/*
 * Follows one WPF DispatcherOperation from posting to completion and reports its timings. The
 * constructor stamps PostedTimestamp, takes a first priority reading and subscribes to Completed
 * and Aborted. After that, UpdatePriority and MarkExecutionStarted are called from outside as the
 * operation moves, and the Completed handler stamps the end. ProcessingTicks and ExecutionTicks
 * subtract those Stopwatch timestamps and return -1 until both ends exist. Dispose unsubscribes
 * and drops the operation, after which most members throw ObjectDisposedException.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Threading;

using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    internal sealed class DispatcherOperationTracker : IDisposable // This class is stored in large numbers and shared across threads so save space here if possible
    {
        /// <summary>
        /// Constant used to clear the last operation, since it never gets a priority of -1
        /// </summary>
        public const int ClearedPriority = -1;

        /// <summary>
        /// volatile, so a Dispose on one thread is seen by ThrowIfDisposed on another.
        /// </summary>
        private volatile bool disposed;

        private DispatcherOperation operation;
        /// <summary>
        /// Each of these Stopwatch timestamps stays null until its event happens.
        /// </summary>
        private long? executionStartTimestamp;
        private long? completedTimestamp;
        private string name;
        private Delegate method;
        /// <summary>
        /// Stopwatch ticks taken at construction, which TicksSincePosted measures from.
        /// </summary>
        public readonly long PostedTimestamp;
        private long? processingPendingTimestamp;
        /// <summary>
        /// Stays Invalid until the Completed handler copies the operation's final priority here.
        /// </summary>
        private DispatcherPriority priorityAtExecution;

        /// <summary>
        /// The priority seen by the previous TrackPriority call; because it starts at Invalid, the
        /// constructor's call compares against that.
        /// </summary>
        private DispatcherPriority lastPriority = DispatcherPriority.Invalid;

        /// <summary>
        /// This class doesn't pass the DispatcherOperation to the client because its use is potentially dangerous.
        /// </summary>
        public DispatcherOperationTracker(DispatcherOperation operation)
        {
            PostedTimestamp = Stopwatch.GetTimestamp();
            PriorityAtExecution = DispatcherPriority.Invalid;
            this.operation = operation;

            TrackPriority();

            // Both handlers unsubscribe themselves, so each one runs at most once for this
            // tracker.
            this.operation.Completed += Operation_Completed;
            this.operation.Aborted += Operation_Aborted;
        }

        private static readonly object[] EmptyArgs = new object[0];

        /// <summary>
        /// These members are non-public, so they are read through reflection and looked up once for
        /// all instances.
        /// </summary>
        private static readonly PropertyInfo NameProperty = typeof(DispatcherOperation).GetProperty("Name", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty);
        private static readonly FieldInfo MethodField = typeof(DispatcherOperation).GetField("_method", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty);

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

        public string Name
        {
            get
            {
                ThrowIfDisposed();
                // The name is fetched once and cached until Dispose clears it.
                return name ?? (name = (string)NameProperty.GetValue(operation, EmptyArgs));
            }
        }

        public Delegate Method
        {
            get
            {
                ThrowIfDisposed();
                // The delegate is read from the private field once and cached until Dispose.
                return method ?? (method = (Delegate) MethodField.GetValue(operation));
            }
        }

        /// <summary>
        /// Get the encapsulated target through Delegate.Target.
        /// </summary>
        public object Target
        {
            get
            {
                ThrowIfDisposed();
                // For a delegate to a static method, Target is null.
                return Method.Target;
            }
        }

        public DispatcherOperationStatus Status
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

        private void StartExecution()
        {
            // Each stamp can be set only once; a second start or completion throws
            // InvalidOperationException.
            if (executionStartTimestamp != null)
                throw new InvalidOperationException("Operation already started");
            executionStartTimestamp = Stopwatch.GetTimestamp();
        }

        private void CompleteExecution()
        {
            if (completedTimestamp != null)
                throw new InvalidOperationException("Operation already completed");
            completedTimestamp = Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// Useful for taking a current snapshot, e.g. "Oh my god, how long has this one been waiting to execute?!?!"
        /// </summary>
        public long TicksSincePosted
        {
            get
            {
                ThrowIfDisposed();
                return Stopwatch.GetTimestamp() - PostedTimestamp;
            }
        }

        public float MillisecondsSincePosted
        {
            get
            {
                // Goes through TicksSincePosted, so it also throws after Dispose.
                return ConnectionEditor.ClearAssembly(TicksSincePosted);
            }
        }

        public long ProcessingTicks
        {
            get
            {
                ThrowIfDisposed();
                // The time from the executing stamp taken by TrackPriority to completion, or -1 if
                // either stamp is missing, including after that stamp has been reset to null.
                return ProcessingPendingTimestamp == null || completedTimestamp == null ? -1 : completedTimestamp.Value - ProcessingPendingTimestamp.Value;
            }
        }

        public long ExecutionTicks
        {
            get
            {
                ThrowIfDisposed();
                // The time from MarkExecutionStarted to completion, or -1 if either stamp is
                // missing.
                return executionStartTimestamp == null || completedTimestamp == null ? -1 : completedTimestamp.Value - executionStartTimestamp.Value;
            }
        }

        public float ProcessingMilliseconds
        {
            get
            {
                long ticks = ProcessingTicks;
                // -1 is passed through instead of going to ConnectionEditor.ClearAssembly, so
                // callers can still tell that no value was measured.
                return ticks == -1 ? -1 : ConnectionEditor.ClearAssembly(ticks);
            }
        }

        public float ExecutionMilliseconds
        {
            get
            {
                long ticks = ExecutionTicks;
                return ticks == -1 ? -1 : ConnectionEditor.ClearAssembly(ticks);
            }
        }

        public void UpdatePriority()
        {
            ThrowIfDisposed();
            TrackPriority();
        }

        public void MarkExecutionStarted()
        {
            ThrowIfDisposed();
            StartExecution();
        }

        // Keep track of when DispatcherOperation goes from pending to executing
        private void TrackPriority()
        {
            DispatcherPriority priority = operation.Priority;
            // executing holds ConnectionEditor.AttachPartition for the current priority, and the
            // same test on lastPriority shows what the previous call saw.
            bool executing = ConnectionEditor.AttachPartition(priority);

            if (ConnectionEditor.AttachPartition(lastPriority))
            {
                // When the result goes from true to false while the operation is still pending or
                // executing, the stamp is dropped, so ProcessingTicks reads -1 until a later call
                // stamps it again.
                if (!executing && Status != DispatcherOperationStatus.Aborted && Status != DispatcherOperationStatus.Completed)
                {
                    // When whilst we thought was executing seems to have been pulled out of pending
                    // work area and possibly even returned to pending, start measuring starvation
                    // once again.
                    switch (Status)
                    {
                        // Only Pending and Executing can reach this switch, since the check above
                        // excludes Aborted and Completed.
                        case DispatcherOperationStatus.Pending:
                        case DispatcherOperationStatus.Executing:
                            ProcessingPendingTimestamp = null;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            else
            {
                // When the result goes from false to true, the current time is stamped; for
                // example, a new priority that passes the test after an old one that failed.
                if (executing)
                {
                    // If the operation has had a chance to execute then
                    // track when it leaves the pending state.
                    ProcessingPendingTimestamp = Stopwatch.GetTimestamp();
                }
            }

            // Stored for the next comparison, whichever branch ran.
            lastPriority = priority;
        }

        private void Unsubscribe()
        {
            // Reading the field once into a local keeps the null check and both removals on the
            // same object even if Dispose clears the field in the meantime.
            DispatcherOperation op = operation;
            if (op == null)
                return;
            op.Completed -= Operation_Completed;
            op.Aborted -= Operation_Aborted;
        }

        /// <summary>
        /// Handle completed operations
        /// </summary>
        private void Operation_Completed(object sender, EventArgs args)
        {
            // The final priority is copied here so it stays available after Dispose drops the
            // operation.
            PriorityAtExecution = operation.Priority;
            Unsubscribe();
            CompleteExecution();
        }

        private void Operation_Aborted(object sender, EventArgs args)
        {
            Unsubscribe();
        }

        public override string ToString()
        {
            ThrowIfDisposed();
            // Builds "[name][priority][target]" and appends a part chosen by Status, for example
            // "[posted 12.5ms ago]" for a pending operation.
            string description = $"[{Name}][{operation.Priority}][{Target}]";
            switch (Status)
            {
                case DispatcherOperationStatus.Pending:
                    description += $"[posted {MillisecondsSincePosted}ms ago]";
                    break;
                case DispatcherOperationStatus.Executing:
                    description += "[executing]";
                    break;
                case DispatcherOperationStatus.Completed:
                    // ProcessingMilliseconds is -1 when no executing stamp was taken.
                    description += $"[{ProcessingMilliseconds}ms to complete]";
                    break;
                case DispatcherOperationStatus.Aborted:
                    description += "[aborted]";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // Operations driven by a timer get a "DispatcherTimer " prefix, followed on a new line
            // by the text from ConnectionEditor.ChangeCondition when that text is not empty.
            if (Target is DispatcherTimer timer)
            {
                const string timerPrefix = "DispatcherTimer ";
                string timerDump = ConnectionEditor.ChangeCondition(timer);
                return timerDump == string.Empty ? timerPrefix + description : $"{timerPrefix + description}\n{timerDump}";
            }
            return "DispatcherOperation" + description;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // Calls after the first one do nothing.
            if (!disposed)
            {
                if (disposing)
                {
                    // As we use the Complete event, we need to make sure that it is
                    // unsubscribed to help the GC.
                    Unsubscribe();

                    // Clearing these lets the operation and its delegate be collected even while
                    // the tracker itself is still referenced.
                    operation = null;
                    name = null;
                    method = null;
                }
                disposed = true;
            }
        }

        [DebuggerStepThrough]
        private void ThrowIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().ToString());
            }
        }
    }
}
