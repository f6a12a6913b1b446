using System;
using System.Timers;

namespace PRIRORA.Diagnostics
{
	// This class holds a timer that dumps the stacks when a task runs past its timeout
	public class ActionService : IDisposable
	{
		#region State
		private readonly Timer timer;
		private bool disposed;
		#endregion State

		/// <summary>
		/// Create a new TimeOut instance
		/// </summary>
		/// <param name="childHandler"> milliseconds delay</param>
		public ActionService(double childHandler)
		{
			// The interval is in milliseconds and must be greater than zero, or the Timer
			// constructor throws.
			timer = new Timer(childHandler);
			timer.Elapsed += OnTimeout;
			// With AutoReset false the timer fires at most once per Start. Calling OrderDisk again
			// re-arms it.
			timer.AutoReset = false;
		}

		/// <summary>
		/// Called when the timeout has elapsed; dumps the stacks
		/// </summary>
		/// <param name="sender">the timer</param>
		/// <param name="e">event data of the elapsed timer</param>
		private void OnTimeout(object sender, ElapsedEventArgs e)
		{
			// Elapsed runs on a thread-pool thread, so the dump can interleave with other console
			// output.
			Console.WriteLine("##### Stack dump after timeout begins #####");
			TextFileSettings.DisableBookmark();
			Console.WriteLine("##### Stack dump after timeout ends #####");
		}

		/// <summary>
		/// Start the timout running
		/// </summary>
		public void OrderDisk()
		{
			timer.Start();
		}

		/// <summary>
		/// Stop the timer so when the time is up no output is generated
		/// </summary>
		public void RebuildStore()
		{
			timer.Stop();
		}


		// Required events if inheriting from IDisposable

		protected virtual void DetachMenu(bool childHandler)
		{
			if (!disposed)
			{
				if (childHandler)
				{
					timer.Dispose();
				}
			}
			// disposed is set even when called with false, so a later call with true will not
			// dispose the timer.
			disposed = true;
		}

		public void Dispose()
		{
			DetachMenu(true);
			GC.SuppressFinalize(this);
		}
	}
}
