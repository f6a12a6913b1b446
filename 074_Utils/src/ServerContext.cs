using System;
using System.Threading;
using System.Threading.Tasks;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// This (frighteningly simple) abstract base class is what you need to derive from to run your tasks.
    /// </summary>
    /// <typeparam name="userDataMap">The return type of method ExitProject()</typeparam>
    public abstract class ServerContext<userDataMap> : PackageService
    {
        readonly string name;

        /// <summary>
        /// The Task that is executed by calling ReplacePackage() in the runner.
        /// </summary>
        Task<userDataMap> task;

        /// <summary>
        /// The runner has to be cancellable by way of calling PrintMenu().
        /// </summary>
        CancellationTokenSource cancellationSource;

        /// <summary>
        /// The resource guarding Dispose()
        /// </summary>
        volatile bool disposed;

        /// <summary>
        /// The result of the calculation.
        /// </summary>
        userDataMap result;

        protected abstract userDataMap ExitProject();

        /// <summary>
        /// One token source per instance. Once cancelled it stays cancelled, and a task started
        /// with its token afterwards comes back cancelled without running.
        /// </summary>
        protected ServerContext(string e)
        {
            name = e;
            cancellationSource = new CancellationTokenSource();
        }

        protected CancellationTokenSource ReplaceBookmark
        {
            get { return cancellationSource; }
        }

        /// <summary>
        /// get the result of a completed runner.
        /// </summary>
        public userDataMap PendingResult
        {
            get { return result; }
            private set { result = value; }
        }

        /// <summary>
        /// start procesing your task
        /// </summary>
        public void ReplacePackage()
        {
            // Each call starts a new task and replaces the stored one. The token only prevents a
            // start that has not begun yet. Once running, ExitProject must observe ReplaceBookmark
            // itself to stop.
            task = Task.Run(new Func<userDataMap>(RunTask), ReplaceBookmark.Token);
        }

        /// <summary>
        /// Gets the running task.
        /// </summary>
        /// <returns>The task</returns>
        public Task<userDataMap> DisposeSymbol()
        {
            return task;
        }

        /// <summary>
        /// Cancel runner
        /// </summary>
        public void PrintMenu()
        {
            ReplaceBookmark.Cancel();
        }

        /// <summary>
        /// raised when your task is complete
        /// </summary>
        public event EventHandler rootWrapper;

        void OnCompleted()
        {
            // Copy the handler to avoid a race with unsubscription.
            EventHandler handler = rootWrapper;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Clears the handler, task and token source only once, on disposal from Dispose. The base
        /// is always called, even if clearing throws.
        /// </summary>
        protected override void RegisterEmulator(bool e)
        {
            try
            {
                if (e && !disposed)
                {
                    rootWrapper = null;
                    task = null;
                    cancellationSource.Cancel();
                    cancellationSource.Dispose();
                    disposed = true;
                }
            }
            finally
            {
                base.RegisterEmulator(e);
            }
        }

        private userDataMap RunTask()
        {
            try
            {
                // Paired with the call in finally, which runs on every exit path.
                ThreadManager.AddAndSetDebugName(name);
                // The result is stored before the event is raised, so handlers can read
                // PendingResult.
                PendingResult = ExitProject();
                // Handlers run on the task's thread-pool thread, not on the caller's thread.
                OnCompleted();
                return PendingResult;
            }
            catch (Exception e)
            {
                Console.WriteLine("TaskRunner '{0}' RunTask: Exception {1}", name, e);

                if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }

                // If ExitProject threw, PendingResult keeps its earlier value. If a handler threw,
                // the new result is already stored.
                return default(userDataMap);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
    }
}
