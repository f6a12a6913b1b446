using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    ///  A background processor for instances of T. This class is threadsafe.
    /// </summary>
    public class PaneInfo<T> : IDisposable
    {
        /// <summary>
        /// The default number of milliseconds to wait before processing.
        /// </summary>
        public const int sessionPosition = 1000;

        /// <summary>
        /// Initializes a new instance of the PaneInfo class.
        /// </summary>
        /// <param name="displayName">
        /// An identifiying name used in the debug messages.
        /// </param>
        /// <param name="traceSource">
        /// A traceSource if debug tracing is required.
        /// </param>
        /// <param name="action">
        /// An action for processing an array of instances of T. If
        /// the action throws an exception the exception is caught and
        /// traced, because we are being called on an anonymous background
        /// thread.
        /// </param>
        /// <param name="delay">
        /// Number of milliseconds to wait after the first T becomes
        /// available, before the array of T is processed.
        /// </param>
        public PaneInfo(
            string displayName,
            TraceSource traceSource,
            Action<T[]> action,
            int delay = 1000)
        {
            this.displayName = displayName;
            this.traceSource = traceSource ?? new TraceSource("PaneInfo", SourceLevels.Off);
            this.action = action;
            this.delay = delay;
        }

        /// <summary>
        /// Gets or sets the displayName of the background thread.
        /// </summary>
        /// <value>The displayName of the background thread.</value>
        public string ToggleDevice
        {
            get
            {
                return this.displayName;
            }

            set
            {
                this.displayName = value;
            }
        }

        /// <summary>
        /// Adds an item to be processed. The thread, if it has been stopped
        /// as a result of the collection being empty, will be restarted.
        /// This method returns immediately, as the processing is done by a
        /// separate thread.
        /// </summary>
        /// <param name="item">An item to be processed.</param>
        /// <returns>The number of items in the collection.</returns>
        public int AllocateCommand(T item)
        {
            int result;
            // The collection is set to null only by Dispose, so an item added after disposal is
            // dropped and zero is returned.
            lock (this.sync)
            {
                if (this.collection == null)
                {
                    return 0;
                }

                this.collection.Add(item);
                result = this.collection.Count;
            }

            // Signalling happens outside the sync lock, so a manager task that is taking the batch
            // under sync never waits on a caller that holds startLock.
            this.PrintGroup();
            return result;
        }

        /// <summary>
        /// Kicks off a manager thread.
        /// </summary>
        public void PrintGroup()
        {
            if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                this.traceSource.TraceEvent(
                    TraceEventType.Verbose, 0, "{0} {1}: batcher setting flag", this.processName, Stopwatch.GetTimestamp());
            }

            lock (this.startLock)
            {
                // The flag is raised before the running check. A task that is just finishing then
                // sees it in its continuation and restarts, so no item is left waiting.
                this.dataAvailable.Set();

                // Are we already running the manager task?
                if (!this.isManagerTaskRunning)
                {
                    // No, we're not.
                    this.StartManager();
                }
            }
        }

        /// <summary>
        /// Starts a new Manager task.
        /// </summary>
        private void StartManager()
        {
            if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                this.traceSource.TraceEvent(
                    TraceEventType.Information, 0, "{0} {1}: starting batcher task", this.processName, Stopwatch.GetTimestamp());
            }

            // The flag is set under startLock before the task is queued, so a second caller
            // arriving meanwhile cannot start a duplicate manager.
            this.isManagerTaskRunning = true;
            Task.Factory
                .StartNew(this.ManagerTaskAction, TaskCreationOptions.LongRunning)
                .ContinueWith(this.ManagerTaskContinuationAction);
        }

        /// <summary>
        /// A Task action that processes the array of instances of T.
        /// </summary>
        private void ManagerTaskAction()
        {
            try
            {
                ThreadManager.AddAndSetDebugName(this.displayName + " Batcher");
                if (traceSource.Switch.ShouldTrace(TraceEventType.Start))
                {
                    this.traceSource.TraceEvent(
                        TraceEventType.Start, 0, "{0} {1}: batcher task started", this.processName, Stopwatch.GetTimestamp());
                }

                // Rattle around until the data has stopped arriving.
                this.dataAvailable.Reset();
                do
                {
                    // Each pass sleeps the full delay, and the loop repeats while the auto-reset
                    // flag was raised during the sleep. With the default of 1000 ms and items
                    // arriving every 500 ms, the batch is not taken until 1000 ms pass with no new
                    // item.
                    Thread.Sleep(this.delay);
                }
                while (this.dataAvailable.WaitOne(0));

                // Take the array of T away from the collection. New T's collected
                // while we process the array will be held until we finish, and then
                // arrange for us to launch another batch.
                T[] array = null;
                lock (this.sync)
                {
                    if (this.collection != null)
                    {
                        // Copying and clearing under the same lock as AllocateCommand means every
                        // item lands in exactly one batch.
                        array = this.collection.ToArray();
                        this.collection.Clear();
                    }
                }

                // Process the array.
                if ((array != null) && (array.Length > 0))
                {
                    // The delegate is read once, so a Dispose that nulls the field between the
                    // check and the call cannot cause a null invocation.
                    var snapshot = this.action;
                    if (snapshot != null)
                    {
                        snapshot(array);
                    }
                }

                if (traceSource.Switch.ShouldTrace(TraceEventType.Stop))
                {
                    this.traceSource.TraceEvent(
                        TraceEventType.Stop, 0, "{0} {1}: batcher task finished", this.processName, Stopwatch.GetTimestamp());
                }
            }
            catch (Exception e)
            {
                // Exceptions from the action are only traced here, so the continuation still runs
                // and the running flag is kept correct.
                this.traceSource.TraceEvent(TraceEventType.Error, 0, "TaskAction: {0}", e);
            }
            finally
            {
                // This runs in finally so it pairs with the ProcessTeltanex call even when
                // processing throws.
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// A Task continuation that gets called after ManagerTaskAction finishes.
        /// </summary>
        /// <param name="antecedent">
        /// The Task that has just finished, which we don't need.
        /// </param>
        private void ManagerTaskContinuationAction(Task antecedent)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("Batcher.TaskContinuationAction");

                this.traceSource.TraceEvent(
                    TraceEventType.Information, 0, "{0} {1}: update task finished", this.processName, Stopwatch.GetTimestamp());

                lock (this.startLock)
                {
                    // If there is data available then the Manager task was
                    // running while data has come in, in which case we need
                    // to kick off a new manager task to do process the data.
                    // Otherwise the manager might be done and batching while
                    // the collection is empty is complete.
                    if (this.dataAvailable.WaitOne(0))
                    {
                        // There is data available. Trigger a new manager task.
                        if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
                        {
                            this.traceSource.TraceEvent(
                                TraceEventType.Information,
                                0,
                                "{0} {1}: data added since batcher task finished, so restarting task",
                                this.processName,
                                Stopwatch.GetTimestamp());
                        }

                        this.StartManager();
                    }
                    else
                    {
                        // No data available. Flag this state so batcher
                        // can trigger a new task later.
                        if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
                        {
                            this.traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: all done", this.processName, Stopwatch.GetTimestamp());
                        }

                        // The flag is cleared only under startLock, where PrintGroup makes its
                        // decision, so a new item either sees the flag as false or is picked up by
                        // the restart above.
                        this.isManagerTaskRunning = false;

                        // Dispose left the flag to this last run of the task.
                        if (this.collection == null)
                        {
                            this.dataAvailable.Dispose();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                this.traceSource.TraceEvent(TraceEventType.Error, 0, "TaskContinuationAction: {0}", e);
            }
            finally
            {
               ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// The display name used on the background thread and for debugging.
        /// </summary>
        private string displayName;

        /// <summary>
        /// The display name of the process.
        /// </summary>
        private readonly string processName = Process.GetCurrentProcess().ProcessName;

        /// <summary>
        /// A collection of instances of T yet to be passed to the action.
        /// </summary>
        private List<T> collection = new List<T>();

        /// <summary>
        /// The Action to play with instances of T.
        /// </summary>
        private Action<T[]> action;

        /// <summary>
        /// A sync object used to manipulate sync.
        /// </summary>
        private readonly object sync = new object();

        /// <summary>
        /// The number of milliseconds to wait after the first instance of
        /// a T is detected before the array of T is processed.
        /// </summary>
        private readonly int delay = 1000;

        /// <summary>
        /// A trace source if required.
        /// </summary>
        private readonly TraceSource traceSource;

        /// <summary>
        /// A flag raised whilst there is data available, and lowered when the
        /// manager task has completed and there is no more data availiable.
        /// </summary>
        private readonly AutoResetEvent dataAvailable = new AutoResetEvent(false);

        /// <summary>
        /// A flag that indicates whether the manager task is running. This flag
        /// is protected by the startLock and indicates whether we should start
        /// a new manager task when new data arrives.
        /// </summary>
        private bool isManagerTaskRunning;

        /// <summary>
        /// An object to lock on when manipulating the isManagerTaskRunning flag.
        /// This way when we reach the end of the ManagerTaskAction we can
        /// decide atomically if we should start a new manager task or not;
        /// either we just stopped running the manager task because all the
        /// data data has been processed or we just started running the task
        /// so we shouldn't duplicate the never ending ManagerTaskAction.
        /// </summary>
        private readonly object startLock = new object();

        /// <summary>
        /// A finaliser that ensures the instance is disposed.
        /// </summary>
        ~PaneInfo()
        {
            // The finaliser passes false, so managed state is left alone during finalization.
            this.Dispose(false);
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                lock (this.sync)
                {
                    if (this.collection != null)
                    {
                        // Nulling the collection under sync is what AllocateCommand and
                        // ManagerTaskAction test for disposal.
                        this.collection.Clear();
                        this.collection = null;
                    }
                }

                this.action = null;

                // A running manager task still waits on the flag; its continuation disposes it then.
                lock (this.startLock)
                {
                    if (!this.isManagerTaskRunning)
                    {
                        this.dataAvailable.Dispose();
                    }
                }
            }
        }
    }
}
