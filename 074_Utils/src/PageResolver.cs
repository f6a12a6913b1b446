/*
 * Runs queued actions one after another, in order, on a single background thread. ExitMethod
 * enqueues an action and sets an AutoResetEvent; ConsumeLoop wakes on it and drains the queue.
 * When a maximum depth is set, actions are dropped while the queue is full, and only the first
 * drop is traced until the next complete drain. Dispose only clears running and wakes the loop,
 * which then disposes the event itself.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
	public sealed class PageResolver : IDisposable
	{
		private readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
		private readonly AutoResetEvent signal = new AutoResetEvent (false);
		private readonly object sync = new object ();
		private readonly String name;
		private          int maxDepth;
		private          bool maxDepthReported;
		private readonly TraceSource trace;
		private          bool running;

		public PageResolver (string name, TraceSource trace,
		                     ThreadPriority priority = ThreadPriority.Normal)
		{
			this.name   = name;
			this.trace = trace;
			running = true;

			// A background thread does not keep the process alive. It starts in the constructor,
			// so actions can be queued at once.
			var thread = new Thread(ConsumeLoop) {IsBackground = true, Name = name, Priority = priority};

			ThreadManager.Add(thread);

			thread.Start();
		}

		#region Implementation -------------------------------------------

		/// <summary>
		/// Zero, the default, means no limit. The new depth applies to the next enqueue.
		/// </summary>
		public void FormatFile (int depth)
		{
			maxDepth = depth;
		}

		/// <summary>
		/// Pending actions are neither waited for nor run after this; it only stops the loop and
		/// wakes it.
		/// </summary>
		public void Dispose ()
		{
			if (!running)
				return;
			running = false;
			signal.Set ();
		}

		public void ExitMethod (Action action)
		{
			if (running)
			{
				// With a depth of 100 and 100 actions waiting, the 101st action is dropped. The
				// signal is still set so the consumer keeps draining.
				if (maxDepth != 0 && queue.Count >= maxDepth)
				{
					if (!maxDepthReported)
					{
						trace.TraceEvent(TraceEventType.Error, 0, "Enqueue: Queue max depth of {0} reached.", maxDepth);
						maxDepthReported = true;
					}
				}
				else
					queue.Enqueue (action);

				// The check is made under the same lock the loop holds while disposing the signal,
				// so Set is never called on a disposed event.
				lock (sync)
					if (running)
						signal.Set ();
			}
			else
				throw new InvalidOperationException ("You can't add things to a PcQueue which has been disposed.");
		}

		private void ConsumeLoop ()
		{
			try
			{
				ThreadManager.Add();

				while (running && !LifetimeManagement.ApplicationIsShuttingDown)
				{
					// Several Sets before a wake collapse into one, which is why the inner loop
					// drains everything queued rather than running one action.
					signal.WaitOne ();

					if (running)
					{
						try
						{
							Action action;
							// If an action throws, the rest of the batch is run on the next
							// pass, which the catch block signals. This check rethrows only when ProcessUtil.UnhandledExceptionsTerminateProcess is true,
							// and that ends the thread.
							while (queue.TryDequeue (out action))
								action ();

							// Cleared only after a full drain, so an overflow after this point is
							// reported again.
							maxDepthReported = false;
						}
						catch (Exception e)
						{
							trace.TraceEvent (TraceEventType.Error, 0, "PcQueue: Consume thread \"{0}\" got exception in action: {1}", name, e);
							signal.Set ();
							if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
						}
					}
				}

				// The event is disposed only when Dispose ended the loop, not when the application
				// is shutting down.
				if (!running)
					lock (sync)
						signal.Dispose ();
			}
			catch (Exception e)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "PcQueue: Consume thread \"{0}\" got exception: {1}", name, e);
				if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
			}
		}


		#endregion --------------------------------------------------------
	}
}
