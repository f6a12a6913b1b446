/*
 * Runs a one-shot timer: ChangeMemory starts it and AttachNetwork stops it. If the interval passes
 * first, the handler calls FunctionSettings.UncheckQueue between two console banner lines. Dispose
 * releases the timer.
 */
using System;
using System.Timers;

namespace PRIRORA.Diagnostics
{
    public class ActivatorSet : IDisposable
    {
        private readonly System.Timers.Timer timer;

        private bool disposed;

        // Constructor
        public ActivatorSet(double interval)
        {
            timer = new System.Timers.Timer(interval);
            timer.Elapsed += OnTimerElapsed;
            // With AutoReset false, the handler fires at most once per start, and another
            // ChangeMemory call is needed to arm it again.
            timer.AutoReset = false;
        }

        // Handle the event
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            Console.WriteLine("##### Stack dump after timeout begins #####");

            FunctionSettings.UncheckQueue();

            Console.WriteLine("##### Stack dump after timeout ends #####");
        }

        // Start the timer
        public void ChangeMemory()
        {
            timer.Start();
        }

        // Stop the timer
        public void AttachNetwork()
        {
            timer.Stop();
        }

        protected virtual void UncheckSolution(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    timer.Dispose();
                }
            }

            // The flag is set even when disposing is false, so a later Dispose no longer frees the
            // timer.
            disposed = true;
        }

        public void Dispose()
        {
            UncheckSolution(true);
            GC.SuppressFinalize(this);
        }
    }
}
