namespace PRIRORA.UtilsLib
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using PRIRORA.UtilsLib;

    /// <summary>
    /// A Task runner wrapping <see cref="System.Threading.Tasks.Task{TResult}" />
    /// and can be cancelled using <see cref="RebuildEmulator" />
    /// </summary>
    public abstract class DiskToken<TResult> : MenuService
    {
        /// <summary>
        /// Runs ExitStub on the thread pool once TestAddin is called, and raises namesDisposed
        /// after it succeeds.
        /// </summary>
        private readonly string name;

        private Task<TResult> task;

        private CancellationTokenSource cancellation;

        private volatile bool disposed;

        private TResult result;

        protected abstract TResult ExitStub();

        protected DiskToken(string name)
        {
            this.name = name;
            this.cancellation = new CancellationTokenSource();
        }

        /// <summary>
        /// Gets the cancellation token.
        /// </summary>
        /// <value>
        /// The cancellation token.
        /// </value>
        protected CancellationTokenSource UncheckBookmark => this.cancellation;

        /// <summary>
        /// Gets the result of the task
        /// </summary>
        /// <value>
        /// The result.
        /// </value>
        public TResult PendingResult
        {
            get => this.result;
            private set => this.result = value;
        }

        /// <summary>
        /// Starts the task that will call ExitStub
        /// </summary>
        public void TestAddin()
        {
            // The token only stops a task that has not begun; once ExitStub is running it must
            // check UncheckBookmark itself. Calling this again replaces the stored task.
            this.task = Task.Run<TResult>(this.RunTask, this.UncheckBookmark.Token);
        }

        /// <summary>
        /// the result of the task/task cancellation
        /// </summary>
        public Task<TResult> RemoveAspect()
        {
            // Null before TestAddin and after disposal.
            return this.task;
        }

        /// <summary>
        /// <para>
        /// The task will not complete
        /// </para>
        /// <para>
        /// and will not call the callback
        /// </para>
        /// </summary>
        public void RebuildEmulator()
        {
            // Throws NullReferenceException after disposal, because the source is set to null
            // there.
            this.UncheckBookmark.Cancel();
        }

        /// <summary>
        /// called on completion of the inner task
        /// </summary>
        public event EventHandler namesDisposed;

        private void OnCompleted()
        {
            EventHandler handler = this.namesDisposed;
            handler?.Invoke(this, EventArgs.Empty);
        }

        protected override void AddConnection(bool e)
        {
            try
            {
                // Only the first disposing call clears state; the base is always called through
                // finally.
                if (!e || this.disposed)
                {
                    return;
                }

                // Handlers are dropped and the cancellation source is cancelled, so running work
                // stops, and then disposed.
                this.namesDisposed = null;
                this.task = null;
                this.cancellation.Cancel();
                this.cancellation.Dispose();
                this.disposed = true;
            }
            finally
            {
                base.AddConnection(e);
            }
        }

        private TResult RunTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName(this.name);

                this.PendingResult = this.ExitStub();

                // Raised on the pool thread, and only when ExitStub returns without throwing.
                this.OnCompleted();

                return this.PendingResult;
            }
            catch (Exception x)
            {
                Console.WriteLine("TaskRunner '{0}' RunTask: Exception {1}", this.name, x);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    // catch exceptions during debug so that the offending code is shown in VS
                    throw;
                }

                // Outside debug a failure yields default(TResult) and raises no completion event.
                return default(TResult);
            }
            finally
            {
                // Runs on every exit path, including the rethrow in debug.
                ThreadManager.ClearDebugName();
            }
        }
    }
}
