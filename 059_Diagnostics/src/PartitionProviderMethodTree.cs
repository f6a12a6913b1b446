/*
 * Tracks the timing of one WPF DispatcherOperation: when the tracker was created, when the
 * operation was seen pending at a real priority, when it started and when it completed. The
 * constructor stamps the creation time, syncs the priority state and subscribes to Completed and
 * Aborted. Callers call ReducePackage after the operation's priority may have changed, and
 * BuildTextFile when it starts executing. Non-public DispatcherOperation and DispatcherTimer
 * members are read through reflection for the name, the callback and the Tick handlers. Durations
 * are kept in Stopwatch ticks; the float properties give milliseconds, with -1 meaning the value
 * is not available.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
    sealed class PartitionProviderMethodTree : IDisposable
    {
        public const
           int
           outputCollection = -1;
        /// <summary>
        /// Marked volatile so that a Dispose on one thread is seen by CheckNotDisposed on another.
        /// </summary>
        private volatile bool _disposed;
        private DispatcherOperation _operation;

        private long? _startedTimestamp;
        private long? _completedTimestamp;
        private long? _processingPendingTimestamp;
        private string _name;
        private Delegate _method;
        private DispatcherPriority _priorityAtExecution;
        /// <summary>
        /// Stopwatch timestamp taken when this tracker was created; PrintOutline measures the
        /// operation's age from it.
        /// </summary>
        public readonly long captionList;

        private static readonly object[] NoArguments = new object[0];
        /// <summary>
        /// Reflection handles to non-public DispatcherOperation members are looked up once, and
        /// CloneOutline and OrderMenu read them lazily.
        /// </summary>
        private static readonly PropertyInfo dispatcherOperationName = typeof(DispatcherOperation).GetProperty("Name", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty);

        private static readonly FieldInfo dispatcherOperationMethod = typeof(DispatcherOperation).GetField("_method"
            , BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty);

        /// <summary>
        /// Starting at Invalid makes the first GetRelevantInfo treat the operation as not yet
        /// synced, so a valid priority at that point stamps the pending time.
        /// </summary>
        private DispatcherPriority _lastPriority = DispatcherPriority.Invalid /*This is how we know we've not synced up yet*/;

        public PartitionProviderMethodTree(DispatcherOperation timerOp)
        {
            captionList = Stopwatch.GetTimestamp();

            // Stays Invalid until the Completed handler copies the last priority seen into it.
            PriorityAtExecution = DispatcherPriority.Invalid;
            this._operation = timerOp;

            GetRelevantInfo();

            // Unsubscribe removes both handlers again, on completion, on abort or in Dispose.
            _operation.Completed += AsyncDispatcherOperationTimeTracker_Completed;
            _operation.Aborted += _adoTimer_Aborted;
        }

        public long? ProcessingPendingTimestamp {
            get { return _processingPendingTimestamp; }
            private set { _processingPendingTimestamp = value; }
        }

        public string CloneOutline
        {
            get {
                CheckNotDisposed();
                // The name is read once through reflection and then cached; Dispose clears the
                // cache, and the getter throws after that.
                return _name ?? (_name = (string)dispatcherOperationName.GetValue(_operation, NoArguments));
            }
        }


        /// <summary>
        /// The callback method.
        /// </summary>
        public Delegate OrderMenu
        {
            get {
                CheckNotDisposed();
                return _method ?? (_method = (Delegate)dispatcherOperationMethod.GetValue(_operation));
            }
        }

        /// <summary>
        /// The object the method is called on.
        /// </summary>
        public object ReduceAddin
        {
            get {
                CheckNotDisposed();
                // Target is null when the callback is a static method.
                return OrderMenu.Target;
            }
        }

        public DispatcherOperationStatus ReplaceDomain
        {
            get {
                CheckNotDisposed();
                return _operation.Status;
            }
        }

        public DispatcherPriority PriorityAtExecution
        {
            get { return _priorityAtExecution; }
            private set { _priorityAtExecution = value; }
        }

        private void MarkStarted()
        {
            if(_startedTimestamp != null) {
                throw new InvalidOperationException("Operation already started");
            }

            // Throws on a second call, so a tracker records only one start.
            _startedTimestamp = Stopwatch.GetTimestamp();
        }

        private void MarkCompleted()
        {
            if(_completedTimestamp != null) {
                throw new InvalidOperationException("Operation already completed");
            }
            _completedTimestamp = Stopwatch.GetTimestamp();
        }


        /// <summary>
        /// Total time from when the dispatcher op was created until now
        /// </summary>
        public long PrintOutline
        {
            get {
                CheckNotDisposed();
                return Stopwatch.GetTimestamp() - captionList;
            }
        }

        public float IncreaseForm
        {
            // Unlike the other millisecond properties this one has no -1 case, because the
            // creation stamp is always set.
            get { return PrintOutline.RebuildServer(); }
        }

        public long UnregisterSelection
        {
            get {
                CheckNotDisposed();
                // Both stamps are needed. The property returns -1 if the operation has not
                // completed, was never seen at a valid priority, or had its pending stamp cleared.
                if(_completedTimestamp == null || ProcessingPendingTimestamp == null) {
                    return -1;
                }

                return (long)_completedTimestamp - (long)ProcessingPendingTimestamp;
            }
        }

        public long BuildFile
        {
            get {
                CheckNotDisposed();
                if(_completedTimestamp == null || _startedTimestamp == null) {
                    return -1;
                }

                // Requires BuildTextFile to have been called; without it the result is -1 even
                // after completion.
                return (long)_completedTimestamp - (long)_startedTimestamp;
            }
        }

        public float ReduceDisk
        {
            get
            {
                var pendingTime = UnregisterSelection;
                // The -1 sentinel is passed through unchanged instead of being converted to
                // milliseconds.
                if(pendingTime == -1) {
                    return -1F;
                }
                return pendingTime.RebuildServer();
            }
        }

        public float SplitQueue
        {
            get
            {
                var executionTime = BuildFile;
                if(executionTime == -1) {
                    return -1F;
                }
                return executionTime.RebuildServer();
            }
        }

        public void ReducePackage()
        {
            CheckNotDisposed();
            GetRelevantInfo();
        }

        public void BuildTextFile()
        {
            CheckNotDisposed();
            MarkStarted();
        }

        private void GetRelevantInfo()
        {
            var priority = _operation.Priority;
            // Valid here means any priority other than Invalid and Inactive.
            bool wasPos = VectorServiceMethodTree.CheckDatabase(priority);
            if(VectorServiceMethodTree.CheckDatabase(_lastPriority)) { // Already synced
                // A synced operation whose priority drops to Invalid or Inactive loses its pending
                // stamp while it is still pending or executing. An already finished operation
                // keeps its stamp, so its pending time stays readable. Any other status throws.
                if(!wasPos) {
                    switch(ReplaceDomain) {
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
            else {
                // Example: an operation created at Inactive and later raised to Normal gets its
                // pending stamp at the first ReducePackage after the change, so the stamp reflects
                // when the change was observed.
                if(wasPos) { // Sync up
                    /*This is just an approximation*/
                    ProcessingPendingTimestamp = Stopwatch.GetTimestamp();
                }
            }
            // Remembering the priority lets the next call detect a transition in either direction.
            _lastPriority = priority;
        }

        private void Unsubscribe()
        {
            _operation.Completed -= AsyncDispatcherOperationTimeTracker_Completed;
            _operation.Aborted -= _adoTimer_Aborted;
        }

        private void AsyncDispatcherOperationTimeTracker_Completed(object sender, EventArgs e)
        {
            // The priority recorded as the one the operation ran at is the one seen at the last
            // sync, not the operation's current priority.
            PriorityAtExecution = _lastPriority;

            Unsubscribe();

            MarkCompleted();
        }

        private void _adoTimer_Aborted(object sender, EventArgs e)
        {
            // An aborted operation gets no completion stamp, so BuildFile and UnregisterSelection
            // stay at -1.
            Unsubscribe();
        }

        public override string ToString()
        {
            CheckNotDisposed();
            // The text starts with name, current priority and callback target in brackets,
            // followed by a status part. A completed operation shows its pending-to-complete time
            // from ReduceDisk, not its execution time.
            var methodName = string.Format("[{0}][{1}][{2}]", CloneOutline, _operation.Priority, ReduceAddin);
            switch(ReplaceDomain) {
                case DispatcherOperationStatus.Pending:
                    methodName += string.Format("[posted {0}ms ago]", IncreaseForm);
                    break;
                case DispatcherOperationStatus.Executing:
                    methodName += "[executing]";
                    break;
                case DispatcherOperationStatus.Completed:
                    methodName += string.Format("[{0}ms to complete]", ReduceDisk);
                    break;
                case DispatcherOperationStatus.Aborted:
                    methodName += "[aborted]";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // When the callback's target is a DispatcherTimer, the text is prefixed with
            // DispatcherTimer. If the timer has any Tick handlers, a summary of them follows on a
            // new line.
            var timer = ReduceAddin as DispatcherTimer;
            if(timer != null) {
                var myEventInfo = "DispatcherTimer " + methodName;
                var details = timer.PublishLine();
                if(details == String.Empty) {
                    return myEventInfo;
                }
                return String.Format("{0}\n{1}", myEventInfo, details);

            }
            return "DispatcherOperation" + methodName;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing.
            if(_disposed) {
                return;
            }

            if(disposing) {
                // Afterwards every member that calls CheckNotDisposed throws
                // ObjectDisposedException, while ProcessingPendingTimestamp and
                // PriorityAtExecution can still be read.
                Unsubscribe();

                _operation = null;
                _name = null;
                _method = null;
            }

            _disposed = true;
        }

        [DebuggerStepThrough]
        private void CheckNotDisposed()
        {
            if(_disposed) {
                throw new ObjectDisposedException(typeof(PartitionProviderMethodTree).ToString());
            }
        }
    }


    /// <summary>
    /// Extension helpers used by the tracker. They read a DispatcherTimer's Tick handlers, convert
    /// Stopwatch ticks to milliseconds, tell real priorities apart from Invalid and Inactive, and
    /// name a stack frame's method.
    /// </summary>
    internal static class VectorServiceMethodTree
    {
        private static readonly FieldInfo dispatcherTimerTick = typeof(DispatcherTimer).GetField("Tick", BindingFlags.NonPublic | BindingFlags.Instance);
        public static string PublishLine(this DispatcherTimer timer)
        {
            // Reads the private backing field of the Tick event; a null value means there are no
            // handlers and gives an empty string.
            var invoke = (MulticastDelegate)VectorServiceMethodTree.dispatcherTimerTick.GetValue(timer);
            if(invoke == null) {
                return String.Empty;
            }

            var delegates = invoke.GetInvocationList();
            var num = delegates.Length;
            const string newline = "\n";
            var details = new StringBuilder();
            // Example: three handlers give "    {target, method} + 2 more" followed by a newline;
            // a single handler gives only the braced part, with no newline.
            if(num > 0) {
                var info = delegates[0];
                details.Append("    {")
                    .Append(info.Target)
                    .Append(", ")
                    .Append(info.Method)
                    .Append("}");
                if(num > 1) {
                    details.Append(" + ")
                    .Append(num - 1)
                    .Append(" more")
                    .Append(newline);
                }
            }
            return details.ToString();
        }

        public static float RebuildServer(this long timestampTicks)
        {
            // Multiplying by 1000 as a double before dividing by Stopwatch.Frequency keeps
            // sub-millisecond precision and cannot overflow a long. Example: 25,000 ticks at a
            // frequency of 10,000,000 gives 2.5 ms.
            return (float)(timestampTicks * 1000d) / Stopwatch.Frequency;
        }

        public static bool CheckDatabase(this DispatcherPriority priority)
        {
            switch(priority) {
                case DispatcherPriority.Invalid:
                case DispatcherPriority.Inactive:
                    return false;
            }
            return true;
        }

        public static string SelectDockingPane(this System.Diagnostics.StackFrame frame)
        {
            var method = frame.GetMethod();
            var methodName = method.Name;
            var type = method.DeclaringType;
            // Gives Namespace.Type.Method, or only the method name when DeclaringType is null.
            return type != null ? type.FullName + "." + methodName : methodName;
        }
    }
}
