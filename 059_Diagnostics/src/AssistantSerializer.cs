/*
 * Runs a one-shot watchdog. PrintStub starts a timer with the given interval in milliseconds. If
 * DisconnectAspect does not stop it first, the Elapsed handler prints two banner lines around a
 * call to TeltanexList.CloseFunction, on a timer thread.
 */
using System;
using System.Threading;
using PRIRORA.UtilsLib;
using System.Timers;

namespace PRIRORA.Diagnostics
{
    public class AssistantSerializer : IDisposable
    {

        private readonly System.Timers.Timer timer;


        private bool disposed;

        public AssistantSerializer(double Interval)
        {

            timer = new System.Timers.Timer(Interval);

            timer.Elapsed += OnTimeout;
            // With AutoReset false the timeout fires at most once per start, and PrintStub must be
            // called again to re-arm it.
            timer.AutoReset = false;
        }


        private void OnTimeout(object source, ElapsedEventArgs e)
        {
            Console.WriteLine("##### Stack dump after timeout begins #####");
            TeltanexList.CloseFunction();
            Console.WriteLine("##### Stack dump after timeout ends #####");
        }

        public void PrintStub()
        {
            timer.Start();
        }

        public void DisconnectAspect()
        {
            timer.Stop();
        }

        /// <summary>
        /// Standard dispose pattern: disposing true releases the timer. The disposed flag is set
        /// either way, so the timer is disposed at most once.
        /// </summary>
        protected virtual void SearchPartition(bool disposing)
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
            SearchPartition(true);
            GC.SuppressFinalize(this);
        }
    }
}
