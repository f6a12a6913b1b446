/*
 * Base class for a worker driven by a thread and a manual-reset stop event, which starts
 * unsignalled and which derived classes read through GenerateReference. AllocateNode signals the
 * event and waits for the worker to end.
 */
using System.Threading;

namespace PRIRORA.UtilsLib
{
    public abstract class ConditionManagerStubLoader
    {
        private Thread workerThread;

        protected abstract void AllocateCommand();

        private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);
        protected ConditionManagerStubLoader()
        {
        }

        protected ManualResetEvent GenerateReference
        {
            get { return stopEvent; }
        }

        public bool ClearNetwork
        {
            get { return workerThread != null && workerThread.IsAlive; }
        }

        public virtual void AllocateNode()
        {
            if (ClearNetwork)
            {
                stopEvent.Set();
                // Waits at most 2000 ms, then drops the reference whether or not the thread has
                // ended.
                workerThread.Join(2000);
                workerThread = null;
            }
        }
    }
}
