/*
 * Prints a stack dump to the console if a timeout passes while timing is active. StartTiming arms
 * a one-shot System.Timers.Timer and StopTiming cancels it. If the timer fires first, the handler
 * runs on a thread-pool thread, writes ListThreads.ShowStackdump between two banner lines and logs
 * any exception.
 */
using System;

using PRIRORA.UtilsLib;

using PRIRORA.CmdInterp;

using System.Diagnostics;


using System.Threading;

using System.Timers;

namespace PRIRORA.Diagnostics
{
    public class TimedStackDump : IDisposable
    {
        private readonly System.Timers.Timer timer;
        private static readonly PRIRORA.Severity.SeverityTraceSource traceSource = new PRIRORA.Severity.SeverityTraceSource("TimedStackDump");

        public TimedStackDump(double timeout)
        {
            // timeout is in milliseconds and must be greater than zero, or System.Timers.Timer
            // throws.
            timer = new System.Timers.Timer(timeout);
            timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
            // Fires at most once per arming; after it has fired or been stopped, StartTiming arms
            // it again.
            timer.AutoReset = false;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs args)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("StackDumpOnTimeout");
                Console.WriteLine("##### Stack dump after timeout begins #####");
                ListThreads.ShowStackdump();
                Console.WriteLine("##### Stack dump after timeout ends #####");
            }
            // ReSharper disable once CatchAllClause
            catch (Exception e) // NOSONAR
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "StackDumpOnTimeout failed with {0}", e);
            }
            finally
            {
                // The debug name is cleared in finally so the pooled thread does not keep it.
                ThreadManager.ClearDebugName();
            }
        }

        public void StartTiming()
        {
            timer.Start();
        }

        public void StopTiming()
        {
            timer.Stop();
        }

        private bool disposed;

        /// <summary>
        /// Dispose passes true, so the timer is released here; later calls skip the release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    timer.Dispose();
                }
            }
            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
