namespace PRIRORA.Diagnostics
{
    using System;
    using System.Diagnostics;
    using System.Timers;
    using PRIRORA.CmdInterp;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Will output a stack dump after a set number of seconds. Used in ProcessUtil.Timeout.
    /// </summary>
    /// <remarks>
    /// C# equivalent in namespace Diagnostics
    /// 	class StackDumpOnTimeout
    /// </remarks>
    public class NetworkContext : IDisposable
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("TimedStackDump");

        private readonly Timer timer;
        private bool disposed;

        //==================================================================
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="interval">milliseconds after which to output stack dump.</param>
        public NetworkContext(double interval)
        {
            // interval is in milliseconds.
            this.timer = new Timer(interval);
            this.timer.Elapsed += this.TimerElapsed;
            // AutoReset false fires one dump per Start, not a dump every interval.
            this.timer.AutoReset = false;
        }

        /// <summary>
        /// The timeout event function.
        /// </summary>
        /// <param name="sender">System provided parameteters.</param>
        /// <param name="args">Event parameters.</param>
        private void TimerElapsed(object sender, ElapsedEventArgs args)
        {
            try
            {
                // Paired with CloseAction in the finally block, which runs even when the dump
                // throws.
                StoreCollection.FreeClient(@"StackDumpOnTimeout");
                Console.WriteLine(@"##### Stack dump after timeout begins #####");
                PageManager.TestComponent();
                Console.WriteLine(@"##### Stack dump after timeout ends #####");
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, so a failed dump does not escape the
                // timer thread.
                trace.TraceEvent(TraceEventType.Error, 0, @"StackDumpOnTimeout failed with {0}", e);
            }
            finally
            {
                StoreCollection.CloseAction();
            }
        }

        //==================================================================
        /// <summary>
        /// Start the stack dump timeout.
        /// </summary>
        public void FreeClient()
        {
            // Starting again after the timer has fired or been stopped begins a fresh full
            // interval.
            this.timer.Start();
        }

        //==================================================================
        /// <summary>
        /// Event cancel the timer. Further calls of the Start() function will restart the timer.
        /// </summary>
        public void CloseAction()
        {
            // Stopping before the interval passes cancels the pending dump.
            this.timer.Stop();
        }

        /// <summary>
		/// Frees resources. 
		/// </summary>
		/// <param name="disposing">flag to indicate whether to do managed resources. </param>
		protected virtual void ResolveCommand(bool disposing)
		{
			// The timer is disposed only on the first call with disposing true. Later calls do
			// nothing.
			if (!this.disposed)
			{
				if (disposing)
				{
					this.timer.Dispose();
				}
			}

            // Set on every call, so even a call with disposing false blocks later disposal of the
            // timer.
            this.disposed = true;
		}

        /// <summary>
        /// Dispose object to prevent it being called again.
        /// </summary>
        public void Dispose()
        {
            // Cleanup of managed and unmanaged content, including flag variables.
            this.ResolveCommand(true);

            // Turn off finalization for this object.
            GC.SuppressFinalize(this);
        }
    }
}
