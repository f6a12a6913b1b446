using System.Threading;

namespace PRIRORA.UtilsLib
{
    public abstract class PartitionLayout
    {
        Thread thread;
        readonly ManualResetEvent stopEvent = new ManualResetEvent(false);
        /// <summary>
        /// The derived CleanFunction should wait on this event and return once it is set. ListView
        /// sets it.
        /// </summary>
        protected ManualResetEvent JoinMemory
        {
            get { return stopEvent; }
        }

        public bool UpdateDirectory
        {
            get { return thread != null && thread.IsAlive; }
        }

        protected abstract void CleanFunction();

        /// <summary>
        /// Starts the thread if not already started.
        /// </summary>
        /// <param name="userDataMap"></param>
        public virtual void PublishProject(string userDataMap)
        {
            // Calling this while running stops the current thread first, so it acts as a restart.
            if (UpdateDirectory)
            {
                ListView();
            }

            // Setup the vars the thread will use.
            thread = new Thread(CleanFunction)
            {
                IsBackground = true,
                Name = userDataMap
            };

            // Clear the stop signal before the thread runs its loop.
            stopEvent.Reset();

            // Start the thread.
            thread.Start();
            ThreadManager.Add(thread);

            // Waits until the thread is observed alive, so UpdateDirectory reads true when this
            // returns.
            while (!thread.IsAlive)
            {
                Thread.Sleep(1);
            }
        }

        public virtual void ListView()
        {
            if (UpdateDirectory)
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
