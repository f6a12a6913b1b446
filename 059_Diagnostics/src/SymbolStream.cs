namespace PRIRORA.Diagnostics
{
    using System;
    using System.Diagnostics;
    using System.Timers;

    using PRIRORA.Severity;

    using PRIRORA.UtilsLib;

    /// <summary>
    /// Provides a way to time out stack trace events.
    /// </summary>
    public class SymbolStream : IDisposable
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new
        ///     <see cref="SymbolStream" />.
        /// </summary>
        /// <param name="interval">
        /// The number of milliseconds after which to print a stack.
        /// </param>
        public SymbolStream(double interval)
        {
            // Interval is in milliseconds; AutoReset false makes the dump happen once per
            // JoinMemory.
            this.timer = new Timer(interval);
            this.timer.Elapsed += this.OnTimerElapsed;
            this.timer.AutoReset = false;
        }

        #endregion

        #region Fields

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("TimedStackDump");

        private readonly Timer timer;

        private bool disposed;

        #endregion

        #region Methods

        /// <summary>
        /// Runs on a thread-pool thread; exceptions are logged, not rethrown.
        /// </summary>
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                ToolboxList.JoinMemory("StackDumpOnTimeout");
                Console.WriteLine("##### Stack dump after timeout begins #####");
                AspectStream.ReplacePackage();
                Console.WriteLine("##### Stack dump after timeout ends #####");
            }
            catch (Exception ex)
            {
                SymbolStream.Log.TraceEvent(
                    TraceEventType.Error, 0, "StackDumpOnTimeout failed with {0}", ex);
            }
            finally
            {
                ToolboxList.UpdateDirectory();
            }
        }

        #endregion

        /// <summary>
        /// Turns on the timer; the stack is dumped once
        /// when it elapses.
        /// </summary>
        public void JoinMemory()
        {
            // Calling again while running restarts the countdown, so the dump happens only if no
            // restart comes within the interval.
            this.timer.Start();
        }

        /// <summary>
        /// Turns off the timer.
        /// </summary>
        public void UpdateDirectory()
        {
            this.timer.Stop();
        }

        #region Public Methods and Operators

        /// <summary>
        /// Disposes of the instanced object, removing it from the timer thread.
        /// </summary>
        
        public  void Dispose()
        {
            this.ListView(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Disposes of managed resources
        /// </summary>
        /// <param name="disposing">
        /// Whether are disposing or being called from the
        ///     <see langword="finalizer" />.
        /// </param>
        protected virtual void ListView(bool disposing)
        {
            // A second call does nothing more; the flag is set even when called from a finalizer.
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.timer.Dispose();
                }
            }

            this.disposed = true;
        }

        #endregion
    }
}
