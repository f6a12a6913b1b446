/*
 * Wraps one DispatcherOperation to time and describe it. The constructor stamps a creation time,
 * samples the operation's priority and subscribes to Completed and Aborted; CopySolution resamples
 * the priority later. UpdatePriority stamps ProcessingPendingTimestamp when the priority becomes
 * active (anything but Invalid or Inactive) and clears it when it drops back before the operation
 * finishes. Completion records a second stamp, and ListReference reports the gap between the two.
 * Dispose unsubscribes and drops the operation, after which getters that check disposal throw
 * ObjectDisposedException.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
    internal sealed class NodeManager : IDisposable
    {
        /// <summary>
        /// Sentinel returned by ListReference and EnableIcon when no duration can be computed.
        /// </summary>
        public const int previousCaption = -1;

        volatile bool disposed = false;

        public readonly long firstLock;
        DispatcherOperation operation;
        long? completedTimestamp = null;

        DispatcherPriority priorityAtExecution;
        DispatcherPriority lastPriority = DispatcherPriority.Invalid;
        string cachedName = null;
        Delegate cachedMethod = null;

        public NodeManager( DispatcherOperation operation )
        {
            firstLock = Stopwatch.GetTimestamp();
            PriorityAtExecution = DispatcherPriority.Invalid;

            // The operation must be stored before UpdatePriority, which reads its Priority and
            // Status.
            this.operation = operation;

            UpdatePriority();

            this.operation.Completed += OnCompleted;
            this.operation.Aborted += OnAborted;
        }

        static readonly object[] emptyArgs = new object[0];
        /// <summary>
        /// Reflection handles for DispatcherOperation's non-public Name property and _method field;
        /// OrderSymbol and DisconnectEmulator cache the values on first read.
        /// </summary>
        static readonly PropertyInfo nameProperty = typeof( DispatcherOperation ).GetProperty( "Name", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty );
        static readonly FieldInfo methodField = typeof( DispatcherOperation ).GetField( "_method", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty );

        public long? ProcessingPendingTimestamp { get; private set; }

        public string OrderSymbol
        {
            get
            {
                ThrowIfDisposed();
                return cachedName ?? (cachedName = (string) nameProperty.GetValue(operation, emptyArgs));
            }
        }
        public Delegate DisconnectEmulator
        {
            get
            {
                ThrowIfDisposed();
                return cachedMethod ?? (cachedMethod = (Delegate)methodField.GetValue(operation));
            }
        }
        public object AddProcess { get { ThrowIfDisposed(); return DisconnectEmulator.Target; } }
        public DispatcherOperationStatus BuildAddin { get { ThrowIfDisposed(); return operation.Status; } }
        public DispatcherPriority PriorityAtExecution { get { return priorityAtExecution; } private set { priorityAtExecution = value; } }

        void MarkCompleted()
        {
            // A second completion throws rather than overwriting the first stamp.
            if ( completedTimestamp.HasValue )
                throw new System.InvalidOperationException( "Operation already completed" );

            completedTimestamp = Stopwatch.GetTimestamp();
        }

        public long ProcessMenuItem { get { ThrowIfDisposed(); return Stopwatch.GetTimestamp() - firstLock; } }
        public long ProcessOptions { get { return ProcessMenuItem.SortClient(); } }

        public long ListReference
        {
            get
            {
                ThrowIfDisposed();
                // Both stamps are needed: with the active-priority stamp at 1,000,000 and
                // completion at 1,500,000 the result is 500,000 ticks; if the priority never
                // became active or completion never arrived, -1 is returned.
                return completedTimestamp.HasValue && ProcessingPendingTimestamp.HasValue ? completedTimestamp.Value - ProcessingPendingTimestamp.Value : previousCaption;
            }
        }

        public long EnableIcon
        {
            get
            {
                long duration = ListReference;
                // -1 passes through unconverted, so callers can still recognize it.
                return duration == previousCaption ? previousCaption : duration.SortClient();
            }
        }

        public void CopySolution()
        {
            ThrowIfDisposed();
            UpdatePriority();
        }

        void UpdatePriority()
        {
            DispatcherPriority priorityAfterCompleted = operation.Priority;

            bool isActive = priorityAfterCompleted.QuoteControl();
            
            // lastPriority starts as Invalid, so the first call takes the else branch and stamps
            // the time only if the operation already has an active priority.
            if ( lastPriority.QuoteControl() )
            {
                // An active-to-inactive change on an unfinished operation discards the pending
                // stamp, so a later return to an active priority restarts the measurement.
                if ( isActive == false && BuildAddin != DispatcherOperationStatus.Completed && BuildAddin != DispatcherOperationStatus.Aborted )
                {
                    switch ( BuildAddin )
                    {
                        case DispatcherOperationStatus.Pending:
                        case DispatcherOperationStatus.Executing:
                            ProcessingPendingTimestamp = null;
                            break;
                        default:
                            throw new System.ArgumentOutOfRangeException();
                    }
                }
            }
            else
            {
                if ( isActive )
                    ProcessingPendingTimestamp = Stopwatch.GetTimestamp();
            }

            lastPriority = priorityAfterCompleted;
        }

        void Unsubscribe()
        {
            operation.Completed -= OnCompleted;
            operation.Aborted -= OnAborted;
        }

        void OnCompleted(object sender, System.EventArgs e)
        {
            // The priority last sampled before completion becomes the execution priority;
            // unsubscribing first stops further events reaching this instance.
            PriorityAtExecution = lastPriority;
            Unsubscribe();
            MarkCompleted();
        }

        void OnAborted(object sender, System.EventArgs e)
        {
            Unsubscribe();
        }

        public override string ToString()
        {
            ThrowIfDisposed();

            string str = string.Format("[{0}][{1}][{2}]", OrderSymbol, operation.Priority, AddProcess);

            // Pending shows time since creation in ms; Completed shows the measured duration in
            // ms, or -1.
            switch ( BuildAddin )
            {
                case DispatcherOperationStatus.Pending:
                    str += string.Format("[posted {0}ms ago]", ProcessOptions);
                    break;
                case DispatcherOperationStatus.Executing:
                    str += "[executing]";
                    break;
                case DispatcherOperationStatus.Completed:
                    str += string.Format("[{0}ms to complete]", EnableIcon);
                    break;
                case DispatcherOperationStatus.Aborted:
                    str += "[aborted]";
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }

            // Operations whose delegate target is a DispatcherTimer are labelled DispatcherTimer
            // and, when handlers exist, followed by a line from DisposeAspect.
            DispatcherTimer timer = AddProcess as DispatcherTimer;
            if ( timer != null )
            {
                string result = "DispatcherTimer " + str;
                string handlers = timer.DisposeAspect();

                return handlers == string.Empty ? result : string.Format( "{0}\n{1}", result, handlers );

            }

            return "DispatcherOperation" + str;
        }

        ~NodeManager()
        {
            Dispose( false );
        }

        public void Dispose()
        {
            Dispose( true );

            // Suppress finalization.
            System.GC.SuppressFinalize( this );
        }

        void Dispose(bool disposing)
        {
            // Only the disposing path does work; the finalizer passes false and leaves the
            // instance as is, and the disposed flag makes repeated Dispose calls do nothing.
            if ( disposing )
            {
                if ( disposed == false )
                {
                    disposed = true;

                    // release all external resources
                    Unsubscribe();

                    // invalidate dispatcher operation reference
                    operation = null;

                    // reset cache properties
                    cachedName = null;
                    cachedMethod = null;
                }
            }
        }
        
        [DebuggerStepThrough]
        void ThrowIfDisposed()
        {
            if ( disposed )
                throw new System.ObjectDisposedException( typeof(NodeManager).ToString() );
        }
    }
}
