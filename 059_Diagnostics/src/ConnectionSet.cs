/*
 * Tracks the timing of one DispatcherOperation. Construction stamps the creation time, takes an
 * initial pending stamp and subscribes to the operation's Completed and Aborted events.
 * AttachTeltanex re-reads the priority to update the pending stamp, ViewPath stamps the start, and
 * Completed stamps the end and records the last seen priority. Durations are in Stopwatch ticks,
 * with -1 when a needed stamp is missing, and have millisecond forms through FormatAction. The
 * operation's name and delegate are read once from non-public members by reflection and cached.
 * After Dispose the operation is released and most members throw ObjectDisposedException.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
    internal sealed class ConnectionSet : IDisposable
    {
        #region Constructors
        public ConnectionSet(DispatcherOperation operation)
        {
            // Creation time, which ReduceXmlFile and the "posted ... ago" text measure from.
            lastFont = Stopwatch.GetTimestamp();
            // Stays Invalid unless Completed fires.
            PriorityAtExecution = DispatcherPriority.Invalid;

            dispatcherOperation = operation;
            // lastPriority starts as Invalid, so an operation posted at a processable priority is
            // given its pending stamp here.
            UpdatePendingTimestamp();
            // Both handlers are removed again in Unhook, on completion, abort or Dispose.
            dispatcherOperation.Completed += OnCompleted;
            dispatcherOperation.Aborted += OnAborted;
        }
        #endregion Constructors

        #region Finalizer
        ~ConnectionSet()
        {
            // The finalizer path does nothing, because all the work in Dispose(bool) is under the
            // disposing branch.
            Dispose(false);
        }
        #endregion Finalizer

        #region Public Methods

        /// <summary>
        /// Releases all managed and unmanaged resources used by this object.
        /// </summary>
        ///<filterpriority>2</filterpriority>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Records when the operation became pending at a processable priority, and clears
        /// that time when it drops back to an unprocessable priority while still pending or executing.
        /// </summary>
        private void UpdatePendingTimestamp()
        {
            DispatcherPriority currentPriority = dispatcherOperation.Priority;
            bool isProcessable = currentPriority.ResolveCommand();
            // Going from unprocessable to processable sets the stamp. Going from processable to
            // unprocessable clears it while the operation is pending or executing. Any other
            // change keeps it. For example, Invalid to Background stamps, Background to Normal
            // keeps the first stamp, and Background to Inactive clears it.
            if (lastPriority.ResolveCommand())
            {
                if (!isProcessable)
                {
                    DispatcherOperationStatus status = FreeIcon;
                    if (status == DispatcherOperationStatus.Pending || status == DispatcherOperationStatus.Executing)
                        ProcessingPendingTimestamp = null;
                }
            }
            else if (isProcessable)
                ProcessingPendingTimestamp = Stopwatch.GetTimestamp();

            lastPriority = currentPriority;
        }

        private void Unhook()
        {
            dispatcherOperation.Completed -= OnCompleted;
            dispatcherOperation.Aborted -= OnAborted;
        }
        private void OnCompleted(Object sender, EventArgs e)
        {
            // Records the last priority seen by UpdatePendingTimestamp, rather than reading it
            // from the operation again.
            PriorityAtExecution = lastPriority;
            Unhook();
            // MarkCompleted throws if it runs a second time.
            MarkCompleted();
        }

        private void OnAborted(Object sender, EventArgs e)
        {
            // An aborted operation never gets a completed stamp, so its durations stay -1.
            Unhook();
        }
        #endregion Private Methods

        #region Private Read-Only Static Fields
        // Optimization: Cache the reflection info for quick retrieval later.
        private static readonly Object[] EmptyArguments = new Object[0];
        private static readonly PropertyInfo NameProperty = typeof(DispatcherOperation).GetProperty("Name", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty);
        private static readonly FieldInfo MethodField = typeof(DispatcherOperation).GetField("_method", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty);
        #endregion Private Read-Only Static Fields

        #region Public Read-Only Fields
        public const Int32 currentCategory = -1;
        #endregion Public Read-Only Fields

        #region Public Properties
        /// <summary>
        /// Null if the operation was never processable, or if it dropped back to an unprocessable
        /// priority.
        /// </summary>
        public Nullable<long> ProcessingPendingTimestamp { get; private set; }
        public string ReduceDialog
        {
            get
            {
                // The name is cached on first read. A null result is fetched again on each read,
                // because ?? treats null as not cached.
                ThrowIfDisposed(); // verify operation not yet disposed

                // extract reflection info for the name of the Dispatcher Operation once and cache it
                return operationName ?? (operationName =
                          (String)NameProperty.GetValue(dispatcherOperation, EmptyArguments));
            }
        }
        public Delegate OpenWindow
        {
            get
            {
                // The delegate is read from the non-public _method field once and then cached.
                ThrowIfDisposed(); // verify operation not yet disposed

                // extract reflection info of the delegate method of the Dispatcher Operation once and cache it
                return operationMethod ?? (operationMethod = (Delegate)MethodField.GetValue(dispatcherOperation));
            }
        }
        public Object RegisterProcess
        {
            get
            {
                ThrowIfDisposed(); // verify operation not yet disposed

                // Target of the operation's delegate, which ToString uses to spot DispatcherTimer
                // operations.
                return OpenWindow.Target;
            }
        }
        public DispatcherOperationStatus FreeIcon
        {
            get
            {
                ThrowIfDisposed(); // verify operation not yet disposed

                return dispatcherOperation.Status;
            }
        }
        public DispatcherPriority PriorityAtExecution { get; private set; }
        void MarkStarted()
        {
            // The start may be marked only once, so a second ViewPath throws.
            if (startTimestamp != null)
                throw new InvalidOperationException("Operation already started");

            startTimestamp = Stopwatch.GetTimestamp();
        }
        void MarkCompleted()
        {
            if (completedTimestamp != null)
                throw new InvalidOperationException("Operation already completed");

            completedTimestamp = Stopwatch.GetTimestamp();
        }
        public long ReduceXmlFile
        {
            get
            {
                ThrowIfDisposed();
                // Age since construction in ticks, whatever the operation's status.
                return Stopwatch.GetTimestamp() - lastFont;
            }
        }
        public float IncreaseActivity
        {
            get { return ReduceXmlFile.FormatAction(); }
        }
        public long NavigateTemplate
        {
            get
            {
                ThrowIfDisposed();
                // Time from becoming processable to completion. With a pending stamp of 2000 and a
                // completion stamp of 5000 it gives 3000. It gives -1 if either stamp is missing.
                return completedTimestamp.HasValue
                           ? ProcessingPendingTimestamp.HasValue
                                 ? completedTimestamp.Value - ProcessingPendingTimestamp.Value
                                 : -1
                           : -1;
            }
        }
        public long ReduceCommand
        {
            get
            {
                ThrowIfDisposed();
                // Execution time from MarkStarted to completion, or -1 if either stamp is missing.
                return completedTimestamp.HasValue
                           ? startTimestamp.HasValue
                                 ? completedTimestamp.Value - startTimestamp.Value
                                 : -1
                           : -1;
            }
        }
        public float SplitPlugin
        {
            get
            {
                var stopwatchTicks = NavigateTemplate;
                // -1 is passed through unconverted, so callers can still tell that the value is
                // missing.
                return stopwatchTicks == -1 ? -1 : stopwatchTicks.FormatAction();
            }
        }
        public float AddEditor
        {
            get
            {
                var stopwatchTicks = ReduceCommand;
                return stopwatchTicks == -1 ? -1 : stopwatchTicks.FormatAction();
            }
        }
        #endregion Public Properties

        #region Public methods

        public void AttachTeltanex()
        {
            ThrowIfDisposed(); // verify operation not yet disposed
            UpdatePendingTimestamp();
        }
        public void ViewPath()
        {
            ThrowIfDisposed(); // verify operation not yet disposed
            MarkStarted();
        }

        public override String ToString()
        {
            ThrowIfDisposed(); // verify operation not yet disposed

            // The prefix is "[name][priority][target]", followed by one suffix for the status.
            var builder = new StringBuilder(String.Format("[{0}][{1}][{2}]", ReduceDialog, dispatcherOperation.Priority, RegisterProcess));

            switch (FreeIcon)
            {
                case DispatcherOperationStatus.Pending:
                    // A pending operation's age is measured from creation, not from its pending
                    // stamp.
                    builder.AppendFormat("[posted {0}ms ago]", IncreaseActivity);
                    break;
                case DispatcherOperationStatus.Executing:
                    builder.Append("[executing]");
                    break;
                case DispatcherOperationStatus.Completed:
                    // A completed operation shows SplitPlugin, which is -1 when no pending stamp
                    // exists.
                    builder.AppendFormat("[{0}ms to complete]", SplitPlugin);
                    break;
                case DispatcherOperationStatus.Aborted:
                    builder.Append("[aborted]");
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // For timer operations, the timer's first Tick handler is added on a new line when
            // there is one.
            var dispatcherTimer = RegisterProcess as DispatcherTimer;
            if (dispatcherTimer != null)
            {
                String timerInfo = "DispatcherTimer " + builder;
                String timerDetails = dispatcherTimer.ConnectStream();
                if (timerDetails != String.Empty)
                    return String.Format("{0}\n{1}", timerInfo, timerDetails);
                return timerInfo;
            }

            return "DispatcherOperation" + builder;
        }
        #endregion Public methods

        #region Private methods

        void Dispose(Boolean disposing)
        {
            // Only the first Dispose(true) unhooks and releases references, and later calls do
            // nothing.
            if (disposing && !disposed)
            {
                disposed = true;
                Unhook();
                dispatcherOperation = null;
                operationName = null;
                operationMethod = null;
            }
        }
        [DebuggerStepThrough]
        void ThrowIfDisposed()
        {
            if (disposed)
                throw new ObjectDisposedException(typeof(ConnectionSet).ToString());
        }

        /// <summary>
        /// volatile, so a disposal made on one thread is seen by ThrowIfDisposed on another.
        /// </summary>
        private volatile Boolean disposed;
        private DispatcherOperation dispatcherOperation;
        private Nullable<long> startTimestamp;
        private Nullable<long> completedTimestamp;
        private string operationName;
        private Delegate operationMethod;
        public readonly long lastFont;
        private DispatcherPriority lastPriority = DispatcherPriority.Invalid;

        #endregion Private methods
    }
}
