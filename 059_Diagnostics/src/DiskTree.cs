/*
 * Arms a one-shot timer; if it is not stopped before the interval passes, it prints banner lines
 * around a call to QueueCollection.EditBitmap. BatchBuildActivator starts it, DisposeAction
 * cancels it, and Dispose releases it.
 */
using System;
using System.Timers;
using Console=System.Console;

namespace PRIRORA.Diagnostics {
    public class DiskTree : IDisposable
    {
        private readonly Timer timer;
        
        public DiskTree(double timeInterval)
        {
            timer = new Timer(timeInterval);
            timer.Elapsed += OnTimerElapsed;
            // With AutoReset off, the handler runs at most once per start, and calling
            // BatchBuildActivator again rearms it.
            timer.AutoReset = false;
        }
        
        /// <summary>
        /// No SynchronizingObject is set, so this runs on a thread-pool thread.
        /// </summary>
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            Console.WriteLine("##### Stack dump after timeout begins #####");
            QueueCollection.EditBitmap();
            Console.WriteLine("##### Stack dump after timeout ends #####");
        }
        
        public void BatchBuildActivator()
        {
            timer.Start();
        }

        public void DisposeAction()
        {
            timer.Stop();
        }

        #region IDisposable
        private bool disposed;
        
        protected virtual void DisposeWindow(bool disposing)
        {
            if (!disposed)
            {
                // The timer is released only on explicit disposal.
                if (disposing)
                {
                    ((IDisposable)(this.timer)).Dispose();
                }
            }
            // Let us consider this disposed.
            disposed = true;
        }
        
        public void Dispose()
        {
            DisposeWindow(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
