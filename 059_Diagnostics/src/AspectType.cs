namespace PRIRORA.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Timers;

    ///<summary>
    /// Syncop for debug usage.
    ///</summary>
    public class AspectType : IDisposable
    {
        ///<summary>
        /// The syncop!
        ///</summary>
        private readonly Timer broadcastExceptionEventArgs;

        ///<summary>
        /// Track whether Dispose has been called.
        ///</summary>
        private bool disposed;

        ///<summary>
        /// Initializes a new instance of the <see cref="AspectType"/> class.
        ///</summary>
        ///<param name="period"></param>
        public AspectType(double period)
        {
            this.broadcastExceptionEventArgs = new Timer(period);
            this.broadcastExceptionEventArgs.Elapsed += new ElapsedEventHandler(this.WaitTimeout);

            // The sync op fires only once after each start.
            this.broadcastExceptionEventArgs.AutoReset = false;
        }

        ///<summary>
        /// Raises the timeout.
        ///</summary>
        ///<param name="sender"></param>
        ///<param name="syncOpTimeoutEventArgs"></param>
        private void WaitTimeout(object sender, ElapsedEventArgs syncOpTimeoutEventArgs)
        {
            Console.WriteLine("##### Stack dump after timeout begins #####");
            ToolboxSet.ReplaceConnection();
            Console.WriteLine("##### Stack dump after timeout ends #####");
        }

        ///<summary>
        /// Call in key synchronisation points to ensure that there is a timout
        /// raised if we exceed our time limit.
        ///</summary>
        public void OrderStore()
        {
            // Starting again before it fires does not reset a running timer; the time is counted
            // from the first Start.
            this.broadcastExceptionEventArgs.Start();
        }

        ///<summary>
        /// Call in the gap between synchronisation points to ensure that sensitivity is maintained.
        ///</summary>
        public void SearchMenuItem()
        {
            // Must be called before the period passes, or the dump runs on a thread-pool thread.
            this.broadcastExceptionEventArgs.Stop();
        }

        /// <summary>
        /// Dispose of the class resources.
        /// </summary>
        /// <param name="disposing">If true, unmanaged resources and managed resources are disposed. Otherwise just unmanaged resources.</param>
        protected virtual void JoinEmulator(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources.
                    this.broadcastExceptionEventArgs.Dispose();
                }
            }

            // Set even when disposing is false, so a later Dispose(true) will not dispose the
            // timer.
            this.disposed = true;
        }

        /// <summary>
        /// Dispose of resources.
        /// </summary>
        public void Dispose()
        {
            // Clean up all resources associated with this object.
            this.JoinEmulator(true);

            // This object will be cleaned up by the Dispose method.
            // Alternatively the programer may use the using mechanism for disposal of resources.
            GC.SuppressFinalize(this);
        }
    }
}
