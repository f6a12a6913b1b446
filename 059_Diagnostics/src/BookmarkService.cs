/*
 * Tracks the life of one WPF DispatcherOperation for profiling. The constructor stamps the
 * creation time, records the current priority and subscribes to Completed and Aborted. Callers
 * then call ReduceServer whenever the priority may have changed and ReplaceBookmark when execution
 * starts, while the Completed handler saves the last seen priority and stamps the end. Elapsed
 * spans come back as Stopwatch ticks or milliseconds, with -1 when a needed timestamp is missing.
 * Dispose unsubscribes and drops the references, after which most members throw
 * ObjectDisposedException.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
    sealed class BookmarkService : IDisposable
    {
        ///// Constants.

        public  const  int                userDataMap        = -1;  // DispatcherPriority.Invalid (Win 4.0+).

        /// <summary>
        /// Empty index array for reading a non-indexed property through PropertyInfo.GetValue.
        /// </summary>
        private static readonly object[]     NoArgs       = new object[0];
        /// <summary>
        /// Non-public DispatcherOperation members, looked up once for all instances; DeleteImage
        /// and SplitEditor read them through reflection.
        /// </summary>
        private static readonly PropertyInfo NameProperty = typeof(DispatcherOperation).GetProperty("Name", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty);
        private static readonly FieldInfo    MethodField  = typeof(DispatcherOperation).GetField("_method",   BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty);

        /// <summary>
        /// Stopwatch timestamp taken at construction, the baseline of IncreaseBitmap.
        /// </summary>
        public readonly long childCancel;

        ///// Fields.

        private volatile bool                         disposed;
        private DispatcherOperation                 operation;
        /// <summary>
        /// Null means the event has not happened yet; the span properties return -1 until both ends
        /// are set.
        /// </summary>
        private long?                               startTimestamp,   endTimestamp,
                                                    pendingTimestamp;
        private string                              name;
        private Delegate                            method;
        /// <summary>
        /// lastPriority starts as Invalid so the first UpdatePriority treats the operation as newly
        /// entering a valid priority.
        /// </summary>
        private DispatcherPriority                  priorityAtExecution, lastPriority = DispatcherPriority.Invalid;

        ///// (Con|De)structors.

        public BookmarkService(DispatcherOperation operation)
        {
            childCancel = Stopwatch.GetTimestamp();
            // Stays Invalid unless the operation completes.
            PriorityAtExecution = DispatcherPriority.Invalid;

            this.operation = operation;
            // Runs before the handlers are attached; with lastPriority still Invalid, a valid
            // current priority stamps the pending time now.
            UpdatePriority();

            this.operation.Completed += OnCompleted;
            this.operation.Aborted   += OnAborted;
        }

        /// <summary>You can process these values after async tasks finish.</summary>
        public long? ProcessingPendingTimestamp
        {
            get { return pendingTimestamp; }
            private set { pendingTimestamp = value; }
        }

        public string DeleteImage
        {
            get
            {
                ThrowIfDisposed();
                // Fetched once and cached; a null result is fetched again on the next read.
                return name ?? (name = (string)NameProperty.GetValue(operation, NoArgs));
            }
        }

        public Delegate SplitEditor
        {
            get
            {
                ThrowIfDisposed();
                return method ?? (method = (Delegate)MethodField.GetValue(operation));
            }
        }

        public object TogglePackage
        {
            get
            {
                ThrowIfDisposed();
                // The delegate's Target, which is null when the method is static.
                return SplitEditor.Target;
            }
        }

        public DispatcherOperationStatus CleanStore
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
            if(startTimestamp != null)
                throw new InvalidOperationException(@"Operation already started");

            startTimestamp = Stopwatch.GetTimestamp();
        }

        private void MarkCompleted()
        {
            if(endTimestamp != null)
                throw new InvalidOperationException(@"Operation already completed");  // I don't expect we'll ever see this, since our events are only subscribed to and unsubscribed once each.

            endTimestamp = Stopwatch.GetTimestamp();
        }

        public long  IncreaseBitmap
        {
            get { ThrowIfDisposed(); return Stopwatch.GetTimestamp() - childCancel; }
        }  // Diff since DispatcherOperation obj creation (dependent on our hook being in place before MS.Win.Threading.DispatcherOperation is constructed).

        public float DeployProject
        {
            get { return IncreaseBitmap.PublishProject(); }
        }  // Diff since DispatcherOperation creation, in milliseconds (possibly fractional).

        public long  RemoveRegistry
        {
            get
            {
                ThrowIfDisposed();
                // Ticks from the last pending stamp to the end. Because UpdatePriority clears the
                // pending stamp when the priority drops to Invalid or Inactive, this counts only
                // from the latest return to a valid priority.
                return (endTimestamp != null && ProcessingPendingTimestamp != null) ? (endTimestamp - ProcessingPendingTimestamp).Value
                                                                                  : -1L;
            }
        }

        public long  SaveGroup
        {
            get
            {
                ThrowIfDisposed();
                // Ticks from ReplaceBookmark to completion; -1 if ReplaceBookmark was never called
                // or the operation has not completed.
                return (endTimestamp != null && startTimestamp != null) ? (endTimestamp - startTimestamp).Value
                                                                      : -1L;
            }
        }

        public float FormatActivator
        {
            get
            {
                var diff = RemoveRegistry;

                // The -1 tick sentinel passes through as -1f rather than being converted.
                return diff != -1L ? diff.PublishProject()
                                   : -1f;
            }
        }

        public float SortBitmap
        {
            get
            {
                var diff = SaveGroup;

                return diff != -1L ? diff.PublishProject()
                                   : -1f;
            }
        }

        public void ReduceServer()
        {
            ThrowIfDisposed();
            UpdatePriority();
        }

        public void ReplaceBookmark()
        {
            ThrowIfDisposed();
            // A second call throws InvalidOperationException because the start stamp is already
            // set.
            MarkStarted();
        }

        private void UpdatePriority()
        {
            // Reads the operation's current priority despite the local's name. Traced cases: last
            // valid, now Invalid or Inactive, still pending or executing, so the pending stamp is
            // cleared; last not valid, now valid, so it is stamped now; both valid, so the first
            // stamp is kept. E.g. posted at Background (stamped), set to Inactive (cleared),
            // raised to Normal (stamped again).
            var prevPriority = operation.Priority;
            var prevIsInterestingPriority = prevPriority.ListView();

            if(lastPriority.ListView())  // first pass may have no valid last pri.
            {
                if(!prevIsInterestingPriority)
                    switch(CleanStore)
                    {
                        case DispatcherOperationStatus.Aborted:
                        case DispatcherOperationStatus.Completed:
                            break;

                        case DispatcherOperationStatus.Pending:
                        case DispatcherOperationStatus.Executing:
                            ProcessingPendingTimestamp = null;
                            break;

                        default:
                            // Any status outside the four known values throws.
                            throw new ArgumentOutOfRangeException();
                    }
            }
            else if(prevIsInterestingPriority)
                ProcessingPendingTimestamp = Stopwatch.GetTimestamp();

            lastPriority = prevPriority;
        }

        private void Unsubscribe()
        {
            // Both handlers are detached together, so at most one of OnCompleted and OnAborted
            // runs.
            operation.Completed -= OnCompleted;
            operation.Aborted   -= OnAborted;
        }

        // ReSharper disable InconsistentNaming
        private void OnCompleted(object sender, EventArgs e)  // DispatcherOperation finished execution.
        // ReSharper restore InconsistentNaming
        {
            // Uses the priority last seen by UpdatePriority, not one read from the operation now.
            PriorityAtExecution = lastPriority;  // Save off last priority.
            Unsubscribe();
            MarkCompleted();
        }

        // ReSharper disable InconsistentNaming
        private void OnAborted(object sender, EventArgs e)  // DispatcherOperation was terminated without executing.
        // ReSharper restore InconsistentNaming
        {
            // No end stamp is taken, so the span properties stay at -1 for an aborted operation.
            Unsubscribe();
        }

        /// <inheritdoc />
        public override string ToString()
        {
            ThrowIfDisposed();
            var operationDesc = "[" + DeleteImage + "]" +
                                "[" + operation.Priority + "]" +
                                "[" + TogglePackage + "]";

            switch(CleanStore)
            {
                case DispatcherOperationStatus.Pending:
                    // Pending shows time since creation, not since the pending stamp.
                    operationDesc += "[posted " + DeployProject + "ms ago]";
                    break;

                case DispatcherOperationStatus.Executing:
                    operationDesc += "[executing]";
                    break;

                case DispatcherOperationStatus.Completed:
                    // Shows -1ms when no pending stamp was held at completion.
                    operationDesc += "[" + FormatActivator + "ms to complete]";
                    break;

                case DispatcherOperationStatus.Aborted:
                    operationDesc += "[aborted]";
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            DispatcherTimer target;

            // When the delegate belongs to a DispatcherTimer, the text is relabelled and the
            // timer's first Tick handler is added on a second line; an empty handler description
            // adds no line.
            if((target = TogglePackage as DispatcherTimer) != null)
            {
                var targetDesc = "DispatcherTimer " + operationDesc;
                var delegateDesc = target.CleanEditor();

                return delegateDesc == string.Empty
                       ? targetDesc
                       : $"{targetDesc}\n{delegateDesc}";
            }
            return "DispatcherOperation" + operationDesc;
        }

        /// <summary>
        /// Dispose(false) does nothing, so the finalizer neither unsubscribes nor touches the
        /// operation.
        /// </summary>
        ~BookmarkService()
            { Dispose(false); }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool isDisposing)
        {
            // The disposed flag makes a second Dispose a no-op.
            if(isDisposing && !disposed)
            {
                disposed = true;

                Unsubscribe();
                operation = null;
                name = null;
                method = null;
            }
        }

        [DebuggerStepThrough]
        private void ThrowIfDisposed()
        {
            if(disposed)
                throw new ObjectDisposedException(typeof(BookmarkService).ToString());
        }
    }
}
