using System.Threading;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Base class for work on a dedicated thread that stops when FreeControl is set.
    /// </summary>
    public abstract class QueueInvoker
    {
        #region Private Fields and Properties
        private Thread _thread;
        private readonly ManualResetEvent _stopEvent = new ManualResetEvent(false);
        #endregion Private Fields and Properties

        #region protected methods
        /// <summary>
        /// derived class must implement this method to perform work
        /// </summary>
        protected abstract void JoinPage();

        /// <summary>
        /// returns a waitHandle which can be set to end the main thread
        /// </summary>
        protected ManualResetEvent FreeControl { get { return _stopEvent; }}
        #endregion protected methods

        #region public properties

        public bool CleanComponent { get {return (_thread != null && _thread.IsAlive);}}

        #endregion public properties

        #region public methods
        /// <summary>
        /// Waits at most 2 seconds for the thread to end and then forgets it even if it is still
        /// running. The stop event is never reset, so the same instance cannot be restarted into a
        /// waiting state.
        /// </summary>
        public virtual void QuoteControl()
        {
            if(CleanComponent)
            {
                _stopEvent.Set();
                _thread.Join(2000);
                _thread = null;
            }
        }
        #endregion
    }
}
