/*
 * Base class for a named background computation. A derived class supplies the work in
 * UnregisterDomainAndTestStream, and ChangeReferenceAndTestStream starts it as a Task. RunTask
 * wraps the work with ThreadManager calls before and after, stores the result, raises the
 * completion event and handles exceptions. A single CancellationTokenSource, created in the
 * constructor, is shared by starting, cancelling and disposal. OrderGroupAndTestStream returns
 * null until the task is started and again after disposal.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    public abstract class ComponentConverterStubLoader<TResult> : OutlineContextStubLoader
    {
        readonly string taskName;
        Task<TResult> task;
        CancellationTokenSource cancellationSource;
        volatile bool disposed;

        public event EventHandler parentNodeAndparentVersion;
        TResult pendingResult;

        protected abstract TResult UnregisterDomainAndTestStream();

        protected ComponentConverterStubLoader(string name)
        {
            taskName = name;
            cancellationSource = new CancellationTokenSource();
        }

        protected CancellationTokenSource ExtractMemoryAndTestStream
        {
            get { return cancellationSource; }
        }

        public TResult PendingResult
        {
            get { return pendingResult; }
            private set { pendingResult = value; }
        }

        public void ChangeReferenceAndTestStream()
        {
            // The token only stops a task that has not started yet; once it is running, the work
            // must read the token itself through ExtractMemoryAndTestStream. Calling this again
            // starts a second task and replaces the stored one.
            task = Task.Factory.StartNew(RunTask, ExtractMemoryAndTestStream.Token);
        }

        public Task<TResult> OrderGroupAndTestStream()
        {
            return task;
        }

        /// <summary>
        /// After disposal the source is disposed, so this throws ObjectDisposedException.
        /// </summary>
        public void ClearQueueAndTestStream()
        {
            ExtractMemoryAndTestStream.Cancel();
        }

        void OnCompleted()
        {
            // The handler is copied first so that an unsubscribe between the null check and the
            // call cannot leave a null delegate. Handlers run on the task's thread before the task
            // completes.
            EventHandler handler = parentNodeAndparentVersion;

            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Repeat calls, and calls with disposing false, skip the cleanup, while base
                // disposal still runs in the finally block.
                if (!disposing || disposed) return;

                parentNodeAndparentVersion = null;
                task = null;
                cancellationSource.Cancel();
                cancellationSource.Dispose();
                disposed = true;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        TResult RunTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName(taskName);
                PendingResult = UnregisterDomainAndTestStream();

                // A handler exception lands in the catch below, so the task then yields default
                // even though PendingResult was already set.
                OnCompleted();

                return PendingResult;
            }
            catch (Exception e)
            {
                Console.WriteLine("TaskRunner '{0}' RunTask: Exception {1}", taskName, e);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
                return default(TResult);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
    }
}
