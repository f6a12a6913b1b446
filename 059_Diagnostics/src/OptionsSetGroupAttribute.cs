/*
 * Wraps a WPF DispatcherOperation to time it and describe it for diagnostics. It reads the
 * operation's non-public Name property and _method field through reflection and caches both. The
 * wrapper records several timestamps: its creation, the moment the operation's priority last
 * became one the dispatcher processes, the start given by NotifyStarted, and the completion taken
 * from the Completed event. It derives durations from those. Its owner must call UpdatePriority
 * after each priority change and Dispose when done. The extension class supplies tick conversion,
 * the priority test and the timer and stack-frame descriptions.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Threading;
namespace PRIRORA.Diagnostics
{
    internal sealed class DispatcherOperationInfo : IDisposable
    {
        public const int NeverStarted = -1;
        /// <summary>
        /// Volatile so that a Dispose on one thread is seen by CheckDisposed on another.
        /// </summary>
        private volatile bool disposed;
        private DispatcherOperation operation;
        private long? startedTimestamp;
        private long? completedTimestamp;
        private string name;
        private Delegate action;
        public readonly long CreationTimestamp = Stopwatch.GetTimestamp();
        /// <summary>
        /// Backs ProcessingPendingTimestamp: the time the priority last turned processable, or null
        /// once it moved back to Invalid or Inactive before finishing.
        /// </summary>
        private long? previousTimestamp;
        private DispatcherPriority priorityAtExecution;
        private static readonly object[] NoIndexer = new object[0];
        private static readonly PropertyInfo NameProperty = typeof(DispatcherOperation).GetProperty("Name", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty);
        private static readonly FieldInfo MethodField = typeof(DispatcherOperation).GetField("_method", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty);
        /// <summary>
        /// Starts as Invalid so that the first CachePriority call, in the constructor, stamps the
        /// pending time if the operation is already at a processable priority.
        /// </summary>
        private DispatcherPriority previousPriority = DispatcherPriority.Invalid;
        public DispatcherOperationInfo(DispatcherOperation operation)
        {
            priorityAtExecution = DispatcherPriority.Invalid;
            this.operation = operation;
            this.CachePriority();
            // Completed and Aborted are unhooked again when either fires, or on Dispose.
            operation.Completed += this.OperationCompletedEventHandler;
            operation.Aborted += this.OperationAbortedEventHandler;
        }
        public long? ProcessingPendingTimestamp
        {
            get { return this.previousTimestamp; }
            private set { this.previousTimestamp = value; }
        }
        public string Name
        {
            get
            {
                this.CheckDisposed();
                // Reflection runs once; later reads return the cached string until Dispose clears
                // it.
                return this.name ?? (this.name = (string)NameProperty.GetValue(this.operation, NoIndexer));
            }
        }
        public Delegate Method
        {
            get
            {
                this.CheckDisposed();
                return this.action ?? (this.action = (Delegate)MethodField.GetValue(this.operation));
            }
        }
        public object Target
        {
            get
            {
                this.CheckDisposed();
                // The target of the queued delegate; ToString uses this to spot operations whose
                // delegate belongs to a DispatcherTimer.
                return this.Method.Target;
            }
        }
        public DispatcherOperationStatus Status
        {
            get
            {
                this.CheckDisposed();
                return this.operation.Status;
            }
        }
        public DispatcherPriority PriorityAtExecution
        {
            get { return this.priorityAtExecution; }
            private set { this.priorityAtExecution = value; }
        }
        private void MarkStarted()
        {
            // Each timestamp may be set only once; a second NotifyStarted or Completed
            // notification throws InvalidOperationException.
            if (this.startedTimestamp != null)
                throw new InvalidOperationException("Operation already started");
            this.startedTimestamp = Stopwatch.GetTimestamp();
        }
        private void MarkCompleted()
        {
            if (this.completedTimestamp != null)
                throw new InvalidOperationException("Operation already completed");
            this.completedTimestamp = Stopwatch.GetTimestamp();
        }
        public long AgeTicks
        {
            get
            {
                this.CheckDisposed();
                return Stopwatch.GetTimestamp() - this.CreationTimestamp;
            }
        }
        public float AgeMilliseconds => this.AgeTicks.StopwatchTicksToMilliseconds();
        public long ProcessingDurationTicks
        {
            get
            {
                this.CheckDisposed();
                // -1 signals a missing endpoint: either the operation has not completed, or it was
                // never at a processable priority, or it was moved off one before finishing.
                if (this.completedTimestamp == null || this.ProcessingPendingTimestamp == null)
                    return -1;
                // Measured from when the operation became processable, so it includes queue wait;
                // e.g. with Stopwatch.Frequency 10,000,000, pending at 5,000,000 and completed at
                // 5,200,000 gives 200,000 ticks, or 20 ms.
                return this.completedTimestamp.Value - this.ProcessingPendingTimestamp.Value;
            }
        }
        public long ExecutionDurationTicks
        {
            get
            {
                this.CheckDisposed();
                if (this.completedTimestamp == null || this.startedTimestamp == null)
                    return -1;
                // Measured from NotifyStarted, so it covers only running time, not the wait in the
                // queue.
                return this.completedTimestamp.Value - this.startedTimestamp.Value;
            }
        }
        public float ProcessingDurationMilliseconds
        {
            get
            {
                var durationMilliseconds = this.ProcessingDurationTicks;
                // The -1 sentinel is passed on unconverted, so callers can test for it in either
                // unit.
                if (durationMilliseconds == -1)
                    return -1;
                return durationMilliseconds.StopwatchTicksToMilliseconds();
            }
        }
        public float ExecutionDurationMilliseconds
        {
            get
            {
                var durationMilliseconds = this.ExecutionDurationTicks;
                if (durationMilliseconds == -1)
                    return -1;
                return durationMilliseconds.StopwatchTicksToMilliseconds();
            }
        }
        /// <summary>
        /// The class never observes priority changes itself, so this must be called after each
        /// change for the pending timestamp to stay right.
        /// </summary>
        public void UpdatePriority()
        {
            this.CheckDisposed();
            this.CachePriority();
        }
        public void NotifyStarted()
        {
            this.CheckDisposed();
            this.MarkStarted();
        }
        private void CachePriority()
        {
            var curPriority = this.operation.Priority;
            bool isProvidingStatus = curPriority.IsValidForStatus();
            // There are four cases. Processable to not, while pending or executing, clears the
            // pending time. Processable to not after the operation finished keeps it. Not
            // processable to processable stamps it. Any other change leaves it alone.
            if (this.previousPriority.IsValidForStatus())
            {
                if (!isProvidingStatus)
                {
                    switch (this.Status)
                    {
                        case DispatcherOperationStatus.Aborted:
                        case DispatcherOperationStatus.Completed:
                            break;
                        case DispatcherOperationStatus.Pending:
                        case DispatcherOperationStatus.Executing:
                            this.ProcessingPendingTimestamp = null;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            else
            {
                if (isProvidingStatus)
                    this.ProcessingPendingTimestamp = Stopwatch.GetTimestamp();
            }
            // Stored for the next comparison and, at completion, copied into PriorityAtExecution.
            this.previousPriority = curPriority;
        }
        private void DetachMethod()
        {
            this.operation.Completed -= this.OperationCompletedEventHandler;
            this.operation.Aborted -= this.OperationAbortedEventHandler;
        }
        private void OperationCompletedEventHandler(object sender, EventArgs e)
        {
            // The last cached priority is taken as the one the operation ran at, so it reflects
            // the most recent UpdatePriority rather than a fresh read.
            this.PriorityAtExecution = this.previousPriority;
            this.DetachMethod();
            this.MarkCompleted();
        }
        private void OperationAbortedEventHandler(object sender, EventArgs e)
        {
            // An aborted operation keeps no completed timestamp, so its durations stay -1.
            this.DetachMethod();
        }
        public override string ToString()
        {
            this.CheckDisposed();
            // Status decides the suffix: age while pending, and total time including queue wait
            // once completed.
            string retval = $"[{this.Name}][{this.operation.Priority}][{this.Target}]";
            switch (this.Status)
            {
                case DispatcherOperationStatus.Pending:
                    retval += $"[posted {this.AgeMilliseconds}ms ago]";
                    break;
                case DispatcherOperationStatus.Executing:
                    retval += "[executing]";
                    break;
                case DispatcherOperationStatus.Completed:
                    retval += $"[{this.ProcessingDurationMilliseconds}ms to complete]";
                    break;
                case DispatcherOperationStatus.Aborted:
                    retval += "[aborted]";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            if (this.Target is DispatcherTimer timer)
            {
                string prefix = $"DispatcherTimer {retval}";
                string tickMethods = timer.DescribeTickHandlers();
                // Tick handlers go on a second line only when the timer has any.
                return tickMethods == String.Empty ? prefix : $"{prefix}\n{tickMethods}";
            }
            return "DispatcherOperation" + retval;
        }
        ~DispatcherOperationInfo()
        {
            this.Dispose(false);
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool calledFromDispose)
        {
            // Cleanup runs once and only from Dispose; the finalizer path returns at once and
            // leaves the operation's events alone.
            if (!(calledFromDispose && !this.disposed))
                return;
            // Set first, so a concurrent reader fails through CheckDisposed rather than meeting
            // the nulled fields.
            this.disposed = true;
            this.DetachMethod();
            this.operation = null;
            this.name = null;
            this.action = null;
        }
        [DebuggerStepThrough]
        private void CheckDisposed()
        {
            if (!this.disposed)
                return;
            throw new ObjectDisposedException(typeof(DispatcherOperationInfo).ToString());
        }
    }
    internal static class DispatcherOperationExtensions
    { 
        /// <summary>
        /// The non-public backing field of the Tick event; GetValue yields the combined delegate,
        /// or null when no handlers are attached.
        /// </summary>
        private static readonly FieldInfo TickField = typeof(DispatcherTimer).GetField("Tick", BindingFlags.Instance | BindingFlags.NonPublic);
        public static string DescribeTickHandlers(this DispatcherTimer timer)
        {
            var tick = (MulticastDelegate)TickField.GetValue(timer);
            if (tick == null)
                return String.Empty;
            var invList = tick.GetInvocationList();
            int count = invList.Length;
            var bldr = new System.Text.StringBuilder();
            if (count > 0)
            {
                var first = invList[0];
                // Shows the first handler as {target, method}; e.g. three handlers give that entry
                // followed by " + 2 more" and a line break.
                bldr.Append("    {").Append(first.Target).Append(", ").Append(first.Method).Append("}");
                if (count > 1)
                {
                    bldr.Append(" + ").Append(count - 1).Append(" more\n");
                }
            }
            return bldr.ToString();
        }
        public static float StopwatchTicksToMilliseconds(this long durationStopwatchTicks)
        {
            // Ticks times 1000 over ticks per second; e.g. 30,000 ticks at 10,000,000 per second
            // is 3 ms. The multiply is done in double, so large tick counts do not overflow long.
            return (float)(durationStopwatchTicks * 1000d) / Stopwatch.Frequency;
        }
        public static bool IsValidForStatus(this DispatcherPriority priority)
        {
            // Only these two priorities are treated as not processable, so they do not count
            // toward pending time.
            return priority != DispatcherPriority.Invalid &&
                   priority != DispatcherPriority.Inactive;
        }
        public static string GetFullMethodName(this StackFrame stackFrame)
        {
            var method = stackFrame.GetMethod(); // name of method
            string methodName = method.Name;
            var type = method.DeclaringType;     // fully qualified name of class that method is declared under
            // Gives Namespace.Type.Method; a method with no declaring type returns its bare name.
            if (type != null)
                return    type.FullName + "." + methodName;
            return methodName;
        }
    }
   
}
