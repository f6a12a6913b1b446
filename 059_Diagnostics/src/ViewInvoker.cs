/*
 * Runs a one-shot timer that fires once the given timeout passes after Start. When it fires, it
 * writes a begin banner, calls StubCollection.SelectMenu and writes an end banner, all on the
 * timer's thread. Stop cancels a pending run, and Dispose releases the timer. A MemoryLoader
 * interface with Reset and LastResetTime is declared alongside.
 */
using System;
using System.Timers;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Dumps the stacks after a timeout.
    /// </summary>
    public class ViewInvoker : IDisposable
    {
        private readonly Timer timer;
        private bool disposed = false;

        public ViewInvoker(double millisecondsTimeout)
        {
            this.timer = new Timer(millisecondsTimeout);
            this.timer.Elapsed += this.Timer_Elapsed;
            // With AutoReset false the dump fires once per Start, and calling Start again arms it
            // anew.
            this.timer.AutoReset = false;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Console.WriteLine("##### Stack dump after timeout begins #####");
            StubCollection.SelectMenu();
            Console.WriteLine("##### Stack dump after timeout ends #####");
        }

        public void Start()
        {
            this.timer.Start();
        }

        public void Stop()
        {
            this.timer.Stop();
        }

        // Protected implementation of Dispose pattern. 
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes every Dispose call after the first do nothing.
            if (this.disposed)
            {
                return; 
            }

            if (disposing)
            {
                this.timer.Dispose();
            }

            this.disposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
    /// <summary>
/// Local Utility to simplify at uses scopes.
/// </summary>
public interface MemoryLoader
{
            void Reset();
DateTime LastResetTime
{get;}

}
}
