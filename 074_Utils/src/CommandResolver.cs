namespace PRIRORA.UtilsLib
{
    using System.Threading;

    /// <summary>
    /// Base for a single named background thread that runs ViewTeltanex until BuildQueue is set.
    /// </summary>
    public abstract class CommandResolver
    {
        private Thread workerThread;

        private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);

        /// <summary>
        /// Implementations should watch BuildQueue and return once it is set, or ProcessToolbar
        /// gives up after its timeout.
        /// </summary>
        protected abstract void ViewTeltanex();

        protected CommandResolver()
        {
        }

        /// <summary>
        /// returns a manual reset event which is reset when the thread is started and set when it is stopped
        /// </summary>
        protected ManualResetEvent BuildQueue => this.stopEvent;

        /// <summary>
        /// returns if the thread is running
        /// </summary>
        public bool ChangeToolbox => this.workerThread != null && this.workerThread.IsAlive;

        /// <summary>
        /// Starts the internal thread running
        /// </summary>
        /// <param name="name">
        /// The thread name.
        /// </param>
        public virtual void CloneServer(string name)
        {
            // Restarting stops the previous thread first.
            if (this.ChangeToolbox)
            {
                this.ProcessToolbar();
            }

            this.workerThread = new Thread(this.ViewTeltanex) { IsBackground = true, Name = name };
            _ = this.stopEvent.Reset();
            this.workerThread.Start();
            ThreadManager.Add(this.workerThread);
            // Returns only once the new thread has started.
            while ((this.workerThread.ThreadState & ThreadState.Unstarted) != 0)
            {
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Stops the internal thread
        /// </summary>
        public virtual void ProcessToolbar()
        {
            if (this.ChangeToolbox)
            {
                _ = this.stopEvent.Set();
                // Waits at most two seconds; the reference is dropped even if the thread is still
                // running.
                _ = this.workerThread.Join(2000);
                this.workerThread = null;
            }
        }
    }
}
