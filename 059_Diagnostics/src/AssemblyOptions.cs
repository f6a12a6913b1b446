/*
 * A one-shot watchdog: BatchBuildTemplate starts a countdown of the given length in milliseconds
 * and SortPlugin stops it. If the countdown is not stopped in time, OnTimeout writes begin and end
 * banners to the console around a call to XmlFileProvider.SaveDialog. Dispose releases the timer.
 */
using System;
using System.Timers;
using Timer = System.Timers.Timer;

namespace PRIRORA.Diagnostics
{
	public class AssemblyOptions : 
        IDisposable
	{

	    public AssemblyOptions( double iDeadlockInMs )
		{
			timer = new Timer( iDeadlockInMs );
			timer.Elapsed += OnTimeout;
			// With AutoReset off, Elapsed fires at most once per Start, and a later
			// BatchBuildTemplate arms it again.
			timer.AutoReset = false;
		}

		/// <summary>
		/// A System.Timers.Timer with no synchronizing object raises Elapsed on a thread-pool
		/// thread, not on the thread that called BatchBuildTemplate.
		/// </summary>
		void OnTimeout(object sender, ElapsedEventArgs e)
		{
			Console.WriteLine("##### Stack dump after timeout begins #####");
			XmlFileProvider.SaveDialog();
			Console.WriteLine("##### Stack dump after timeout ends #####");
		}

		public void BatchBuildTemplate()
		{
			timer.Start();
		}

		public void SortPlugin()
		{
			timer.Stop();
		}

        #region Destructor

        private bool disposed; // To detect redundant calls.

        /// <summary>
        /// Releases the timer.
        /// </summary>
        /// <remarks>
        /// This code added to correctly implement the disposable pattern.
        /// </remarks>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    /* Release all managed resources here */
                    timer.Dispose();
                }
            }
            disposed = true;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #endregion

        readonly Timer timer;
	}
}
