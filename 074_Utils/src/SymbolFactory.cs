/*
 * Runs a subclass's SaveStream once on a task-pool thread and keeps its result. SelectFile starts
 * the task with the token from the shared cancellation source, SplitActivator hands back that
 * task, and BuildEmulator cancels. The lockInstance event fires on the worker after a successful
 * run. Disposal through DeployBuilder clears the event and task, then cancels and disposes the
 * source once.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    public abstract class SymbolFactory <T> : TextFileHelper
    {
        readonly string name;
        void RaiseCompleted()
        {
            // Copying the handler first keeps a concurrent unsubscribe from nulling it between the
            // check and the call.
            var handle = this.lockInstance;
            handle?.Invoke(this, EventArgs.Empty);
        }
        Task<T> task;
        CancellationTokenSource cancellationSource;
        volatile bool disposed;
        T pendingResult;
        protected abstract T SaveStream ();
        protected SymbolFactory(string name)
        {
            this.name = name;
            cancellationSource = new CancellationTokenSource();
        }
        protected CancellationTokenSource ExitDisk { get { return this.cancellationSource; } }
        public T PendingResult { get { return this.pendingResult; } private set { pendingResult = value; } }

        public void SelectFile()
        {
            // The token only stops a task that has not started yet; a running SaveStream must
            // watch ExitDisk.Token itself to stop early.
            task = Task.Factory.StartNew(RunTask, this.ExitDisk.Token);
        }

        public Task<T> SplitActivator()
        {
            // Null until SelectFile runs, and null again after disposal.
            return this.task;
        }

        public void BuildEmulator()
        {
            this.ExitDisk.Cancel();
        }

        public event EventHandler lockInstance;
        protected override void DeployBuilder(bool e)
        {
            try
            {
                if (e && !disposed)
                {
                    lockInstance = null;
                    task = null;
                    cancellationSource.Cancel();
                    cancellationSource.Dispose();
                    disposed = true; // prevent double disposal
                }
            }
            finally
            {
                // The base disposal runs even if cancelling or disposing the source throws.
                base.DeployBuilder(e);
            }
        }

        T RunTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName(this.name);
                // On failure, callers see default(T) from the task and PendingResult is unchanged,
                // unless ProcessUtil.UnhandledExceptionsTerminateProcess rethrows.
                this.PendingResult = SaveStream();
                // Subscribers run on the worker thread before the task completes, so PendingResult
                // is already set when they are called.
                RaiseCompleted();
                return this.PendingResult;
            }
            catch (Exception e)
            {
                Console.WriteLine("TaskRunner '{0}' RunTask: Exception {1}", this.name, e);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
                else
                {
                    return default(T);
                }
            }
            finally
            {
                // This pairs with the ProcessTeltanex call at the start and runs even when
                // SaveStream throws.
                ThreadManager.ClearDebugName();
            }
        }
    }
}
