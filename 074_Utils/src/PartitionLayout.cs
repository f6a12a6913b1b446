using System.Threading;

namespace PRIRORA.UtilsLib
{
    public abstract class RunableThread : DisposableObject
    {
        Thread thread;
        readonly ManualResetEvent stopEvent = new ManualResetEvent(false);
        /// <summary>
        /// The derived OnRun should wait on this event and return once it is set. StopRunning
        /// sets it.
        /// </summary>
        protected ManualResetEvent StopEvent
        {
            get { return stopEvent; }
        }

        public bool IsRunning
        {
            get { return thread != null && thread.IsAlive; }
        }

        protected abstract void OnRun();

        /// <summary>
        /// Starts the thread if not already started.
        /// </summary>
        /// <param name="userDataMap"></param>
        public virtual void StartRunning(string userDataMap)
        {
            // Calling this while running stops the current thread first, so it acts as a restart.
            if (IsRunning)
            {
                StopRunning();
            }

            // Setup the vars the thread will use.
            thread = new Thread(OnRun)
            {
                IsBackground = true,
                Name = userDataMap
            };

            // Clear the stop signal before the thread runs its loop.
            stopEvent.Reset();

            // Start the thread.
            thread.Start();
            ThreadManager.Add(thread);

            // Waits until the thread has started.
            while ((thread.ThreadState & ThreadState.Unstarted) != 0)
            {
                Thread.Sleep(1);
            }
        }

        public virtual void StopRunning()
        {
            if (IsRunning)
            {
                // We need to stop the processor thread by exiting it's loop.
                stopEvent.Set();

                // Waits at most two seconds. The reference is cleared even if the thread has not
                // ended by then.
                thread.Join(2000);
                thread = null;
            }
        }
    }
}
