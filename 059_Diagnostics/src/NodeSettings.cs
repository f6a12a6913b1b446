namespace PRIRORA.Diagnostics
{
    using System;
    using System.Diagnostics;
    using System.Timers;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Stack dump on timeout (and reset again.)
    /// </summary>
    public class NodeSettings : IDisposable
    {
        /// <summary>
        /// source of diagnostic messages.
        /// </summary>
        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("TimedStackDump");

        /// <summary>
        /// The timeout clock.
        /// </summary>
        private readonly Timer timer;

        /// <summary>
        /// Flag indicating dispose has been called already.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// ctor prepares the timeout; call <see cref="Start"/> to start counting.
        /// </summary>
        /// <param name="interval">how long to count for.</param>
        public NodeSettings(double interval)
        {
            // The interval is in milliseconds; AutoReset is false, so the dump happens at most
            // once per Start.
            this.timer = new Timer(interval);
            this.timer.Elapsed += this.TimerElapsed;
            this.timer.AutoReset = false;
        }

        /// <summary>
        /// Starts the timer Going.
        /// </summary>
        public void Start()
        {
            // Starting again after Cancel counts the full interval from the beginning.
            this.timer.Start();
        }

        /// <summary>
        /// Cancels the deathly fate headed your way (and resets.)
        /// </summary>
        public void Cancel()
        {
            this.timer.Stop();
        }

        /// <summary>
        /// Dumps the stacks when the timeout elapses.
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">not used</param>
        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // The timer callback runs on a thread-pool thread, so failures are logged and the
                // finally always balances the PublishTreeNode call.
                LineContext.PublishTreeNode("StackDumpOnTimeout");
                Console.WriteLine("##### Stack dump after timeout begins #####");
                Aspect.DisconnectClient();
                Console.WriteLine("##### Stack dump after timeout ends #####");
            }
            catch (Exception ex)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "StackDumpOnTimeout failed with {0}", ex);
            }
            finally
            {
                LineContext.PublishDialog();
            }
        }

        /// <summary>
        /// Part of implementation of <see cref="IDisposable"/>.
        /// </summary>
        /// <param name="disposing">See <see cref="IDisposable"/>.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Disposing twice does nothing; the timer is disposed only on the first call.
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.timer.Dispose();
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// Implementation of <see cref="IDisposable"/>.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);

            GC.SuppressFinalize(this);
        }
    }
}
