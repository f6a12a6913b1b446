/*
 * Follows one DispatcherOperation from the moment it is wrapped. It records a creation timestamp,
 * a pending timestamp taken when the operation's priority starts passing RegisterPath (cleared
 * again if it stops passing while pending or executing), and a completion timestamp from the
 * Completed event. The operation's non-public Name property and _method field are read once
 * through reflection and cached. Callers invoke SaveStream after priority changes so the pending
 * timestamp follows them. Dispose unsubscribes and drops the operation, after which every member
 * that calls ThrowIfDisposed throws ObjectDisposedException.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Threading;


namespace PRIRORA.Diagnostics
{
    internal sealed class ConfigCollection : IDisposable
    {
        public const int sessionPosition = -1;
        /// <summary>
        /// Stopwatch timestamp taken in the constructor. CheckWindow measures elapsed ticks from
        /// it.
        /// </summary>
        public readonly long categoryHeader;
        volatile bool disposed;

        DispatcherOperation operation;
        /// <summary>
        /// Starts at Invalid. Each UpdatePriority compares the operation's current priority against
        /// this previous value.
        /// </summary>
        DispatcherPriority lastPriority = DispatcherPriority.Invalid;
        DispatcherPriority priorityAtExecution;
        /// <summary>
        /// A null value means the operation has not completed yet.
        /// </summary>
        long? completedTimestamp;
        /// <summary>
        /// A null value means the operation has no current qualifying priority stamp.
        /// </summary>
        long? pendingTimestamp;

        string name;
        Delegate method;

        /// <summary>
        /// Empty index-argument array for PropertyInfo.GetValue on a non-indexed property.
        /// </summary>
        static readonly object[] NoArgs = new object[0];

        /// <summary>
        /// Looked up once for the type and shared by all instances.
        /// </summary>
        static readonly PropertyInfo NameProperty
             = typeof(DispatcherOperation).GetProperty(
                "Name",
                   BindingFlags.Instance
                 | BindingFlags.NonPublic
                 | BindingFlags.GetProperty);

        static readonly FieldInfo MethodField
             = typeof(DispatcherOperation).GetField(
                "_method",
                   BindingFlags.Instance
                 | BindingFlags.NonPublic
                 | BindingFlags.GetProperty);

        public long? ProcessingPendingTimestamp
        {
            get { return pendingTimestamp; }
            private set { pendingTimestamp = value; }
        }

        public string PrintGroup
        {
            get
            {
                ThrowIfDisposed();
                // The value is cached after the first successful read. A null result is read again
                // on each call.
                return name ?? (name = (string)NameProperty.GetValue(operation, NoArgs));
            }
        }
        public Delegate LoadClient
        {
            get
            {
                ThrowIfDisposed();
                return method ?? (method = (Delegate)MethodField.GetValue(operation));
            }
        }
        public object BuildServer
        {
            get
            {
                ThrowIfDisposed();
                // Target is the instance the delegate is bound to, and it is null for static
                // methods.
                return LoadClient.Target;
            }
        }

        public DispatcherOperationStatus ShowIcon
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

        private void MarkCompleted()
        {
            // Completion can be recorded only once. A second call throws rather than overwriting
            // the first timestamp.
            if (completedTimestamp.HasValue)
                throw new InvalidOperationException("Operation already completed");
            completedTimestamp = Stopwatch.GetTimestamp();
        }

        public ConfigCollection(DispatcherOperation operation)
        {
            categoryHeader = Stopwatch.GetTimestamp();
            PriorityAtExecution = DispatcherPriority.Invalid;
            this.operation = operation;
            // UpdatePriority runs before the event subscriptions, so an operation created at a
            // qualifying priority gets its pending stamp immediately.
            UpdatePriority();
            this.operation.Completed += OnCompleted;
            this.operation.Aborted += OnAborted;
        }

        public long CheckWindow
        {
            get
            {
                ThrowIfDisposed();
                return Stopwatch.GetTimestamp() - categoryHeader;
            }
        }

        public long DeployBuilder
        {
            // The elapsed ticks are passed through JoinEmulator. ToString labels the result as ms.
            get { return CheckWindow.JoinEmulator(); }
        }

        public long BuildCondition
        {
            get
            {
                // A missing timestamp on either side gives -1. For example, a pending stamp of
                // 1,000 and a completed stamp of 51,000 give 50,000 ticks.
                ThrowIfDisposed();

                // If never started return -1
                return completedTimestamp == null || ProcessingPendingTimestamp == null
                           ? -1
                           : completedTimestamp.Value - ProcessingPendingTimestamp.Value;
            }
        }

        public long DisposeMemory
        {
            get
            {
                var ticks = BuildCondition;

                // If still pending return -1
                return ticks == -1
                           ? -1
                           : ticks.JoinEmulator();
            }
        }

        public void SaveStream()
        {
            ThrowIfDisposed();
            UpdatePriority();
        }

        /// <summary>
        /// There are three cases. If the priority moved from qualifying to non-qualifying while
        /// pending or executing, the pending stamp is cleared; finished operations keep theirs. If
        /// it moved from non-qualifying to qualifying, it is stamped now. A move between two
        /// qualifying priorities keeps the original stamp.
        /// </summary>
        private void UpdatePriority()
        {
            var priority = operation.Priority;
            var isValid = priority.RegisterPath();
            if (lastPriority.RegisterPath())
            {
                if (!isValid)
                {
                    switch (ShowIcon)
                    {
                        case DispatcherOperationStatus.Pending:
                        case DispatcherOperationStatus.Executing:
                            ProcessingPendingTimestamp = null;
                            break;
                        case DispatcherOperationStatus.Aborted:
                        case DispatcherOperationStatus.Completed:
                            break;
                        default:
                            // Any other status value is rejected.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            else if (isValid)
                ProcessingPendingTimestamp = Stopwatch.GetTimestamp();

            // The current priority is stored so the next call, and OnCompleted, see it.
            lastPriority = priority;
        }

        /// <summary>
        /// Called from both event handlers and from Dispose. Removing a handler that is already
        /// gone has no effect on a standard event.
        /// </summary>
        private void Unsubscribe()
        {
            operation.Completed -= OnCompleted;
            operation.Aborted -= OnAborted;
        }

        private void OnCompleted(object sender, EventArgs e)
        {
            // The last priority seen before completion is saved as the execution priority, before
            // the completion time is stamped.
            PriorityAtExecution = lastPriority;
            Unsubscribe();
            MarkCompleted();
        }

        private void OnAborted(object sender, EventArgs e)
        {
            Unsubscribe();
        }

        public override string ToString()
        {
            ThrowIfDisposed();
            // Output looks like "DispatcherOperation[name][Normal][target][posted 5ms ago]", with
            // the bracket after the target depending on status.
            string details = string.Format("[{0}][{1}][{2}]",
                                        PrintGroup,
                                        operation.Priority,
                                        BuildServer);
            switch (ShowIcon)
            {
                case DispatcherOperationStatus.Pending:
                    details += string.Format("[posted {0}ms ago]", DeployBuilder);
                    break;
                case DispatcherOperationStatus.Executing:
                    details += "[executing]";
                    break;
                case DispatcherOperationStatus.Completed:
                    details += string.Format("[{0}ms to complete]", DisposeMemory);
                    break;
                case DispatcherOperationStatus.Aborted:
                    details += "[aborted]";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // When the delegate's target is a DispatcherTimer, the text is labelled as a timer and
            // the timer's PublishDirectory text is appended on a second line.
            var timer = BuildServer as DispatcherTimer;
            if (timer == null)
                return "DispatcherOperation" + details;
            string text = "DispatcherTimer " + details;
            var timerDetails = timer.PublishDirectory();
            // An empty detail string keeps the result on one line.
            return timerDetails == string.Empty
                       ? text
                       : string.Format("{0}\n{1}", text, timerDetails);
        }

        ~ConfigCollection()
        {
            // Dispose(false) returns at once, so finalization does no cleanup.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing after the first.
            if (!disposing || disposed)
                return;

            disposed = true;
            Unsubscribe();
            // References are dropped so the wrapper no longer keeps the operation, its name or its
            // delegate alive.
            operation = null;
            name = null;
            method = null;
        }

        [DebuggerStepThrough]
        private void ThrowIfDisposed()
        {
            if (disposed)
                throw new ObjectDisposedException(typeof (ConfigCollection).ToString());
        }
    }
}
