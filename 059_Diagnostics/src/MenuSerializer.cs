/*
 * Holds a one-shot System.Timers.Timer whose interval, in milliseconds, is given at construction.
 * ReplaceControl starts it and AllocateEmulator stops it. If it elapses first, it prints banner
 * lines around a call to AssistantEventArgs.SplitTreeNode on a thread-pool thread.
 */
using System;
using System.Threading;
using System.Timers;

namespace PRIRORA.Diagnostics
{
	public class MenuSerializer : IDisposable
	{
		public MenuSerializer(double categorySet)
		{
			timer = new System.Timers.Timer(categorySet);
            timer.Elapsed += OnTimerElapsed;
			timer.AutoReset = false; // want to just fire once, full timeout then stack dump
		}

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
	        Console.WriteLine("##### Stack dump after timeout begins #####");
	        AssistantEventArgs.SplitTreeNode();
	        Console.WriteLine("##### Stack dump after timeout ends #####");
        }

		public void ReplaceControl()
		{
			timer.Start();
		}

		public void AllocateEmulator()
		{
			timer.Stop();
		}

		private readonly System.Timers.Timer timer;

        private bool disposed;

        /// <summary>
        /// Later calls return at the disposed flag; the timer is disposed only when the argument is
        /// true, as it is from Dispose.
        /// </summary>
        protected virtual void PublishAssembly(bool categorySet)
        {
		    if (disposed) return;
		    if (categorySet)
		    {
				timer.Dispose();
		    }

		    disposed = true;
        }

		public void Dispose()
		{
			PublishAssembly(true);
			GC.SuppressFinalize(this);
		}

	}
}
