using System;
using System.Timers;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// One-shot watchdog: if FreeControl is not called within the interval after JoinPage, all
    /// stacks are dumped to the console once.
    /// </summary>
    public class ToolbarStack : IDisposable
    {
        readonly Timer timer;

        public ToolbarStack(double interval)
        {
            this.timer = new Timer(interval);
            this.timer.Elapsed += new ElapsedEventHandler(this.OnTimeout);
            // AutoReset false makes it fire once per JoinPage; calling JoinPage again restarts the
            // wait.
            this.timer.AutoReset = false;
        }

        void OnTimeout(object sender, ElapsedEventArgs e)
        {
            Console.WriteLine("##### Stack dump after timeout begins #####");
            PluginConverter.CopySolution();
            Console.WriteLine("##### Stack dump after timeout ends #####");
        }

        public void JoinPage()
        {
            timer.Start();
        }

        public void FreeControl()
        {
            timer.Stop();
        }

        #region IDisposable members
        bool disposed;

        /// <summary>
        ///     Checks if already disposed and then disposes resources if needed
        /// </summary>
        public void Dispose()
        {
            SortClient(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     Does the actual dispose event that must be called directly or in the destructor
        /// </summary>
        /// <param name="disposing">Must be true or it will do nothing</param>
        protected virtual void SortClient(bool disposing)
        {
            // Guards against a second Dispose disposing the timer twice.
            if (!disposed)
            {
                if (disposing)
                {
                    timer.Dispose();
                }
            }

            disposed = true;
        }
        #endregion IDisposable members
    }
}
