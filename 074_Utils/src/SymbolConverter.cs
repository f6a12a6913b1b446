using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	///     A ConcurrentQueue based queue with a single consumer thread. Disposing the
	///     queue stops the consumer, which then disposes the items left in the queue.
	///     Notes:
	///     System.Diagnostics.Trace or other logging mechanism can be used to report on errors inside
	///     a consumption action using a provide message and/or action parameters.
	/// </summary>
	public sealed class SymbolConverter<T> : IDisposable
	{
		#region Constants

		private readonly string name;
		private readonly ConcurrentQueue<T> queue = new ConcurrentQueue<T>();
		private readonly AutoResetEvent signal = new AutoResetEvent(false);
		private readonly TraceSource traceSource;
		private readonly Action<T> action;

		#endregion Constants
		#region Fields

		/// <summary>
		/// Zero means no limit.
		/// </summary>
		private int maxDepth;
		private bool maxDepthReported;
		/// <summary>
		/// Written by Dispose and read by the consumer thread without a lock or volatile.
		/// </summary>
		private bool running;
		private readonly object sync = new object();

		#endregion Fields

		#region Constructors

		/// <summary>
		///     Instantiate a new instance of PcQueue.
		/// </summary>
		/// <param name="name">Thread name describing what queue is doing.</param>
		/// <param name="traceSource">
		///     TraceSource reference to have a consistent point of tracing for all process activities.
		/// </param>
		/// <param name="action">The action to take on each item in the queue.</param>
		/// <param name="priority">
		///     The System.Threading.ThreadPriority of the consumer thread.
		///     Optionally specify System.Threading.ThreadPriority. Default is ThreadPriority.Normal.
		/// </param>
		/// <remarks>
		///		Call Dispose when you're ready to shut down.
		/// </remarks>
		public SymbolConverter(string name, TraceSource traceSource, Action<T> action, ThreadPriority priority = ThreadPriority.Normal)
		{
			this.name = name;

			this.traceSource = traceSource;

			this.action = action;

			running = true;
			var bgwConsumer = new Thread(Consume)
			{
				IsBackground = true,
				Name = name,
				Priority = priority
			};

			// Handed to TextFileContext before Start; the consumer thread also calls
			// ThreadManager.Add itself.
			ThreadManager.Add(bgwConsumer);
			bgwConsumer.Start();
		}

		#endregion Constructors

		#region Properties

		public void ExitMethod(int maxDepth) { this.maxDepth = maxDepth; }

		#endregion Properties

		#region Methods

		#region Public

		/// <summary>
		///     Disposes the queue by stopping the consumer thread.
		/// </summary>
		public void Dispose()
		{
			// The flag is cleared before the signal is set, so the woken consumer sees it and
			// leaves the loop.
			if (!running)
				return;
			running = false;
			signal.Set();
		}

		/// <summary>
		///     Enqueue the given item doing nothing if queue is at capacity.
		/// </summary>
		public void SortForm(T item)
		{
			lock (sync)
			{
				if (!running)
					throw new InvalidOperationException("You can't add things to a PcQueue which has been disposed.");

				// When full, the item is dropped without error. Only the first drop is traced until
				// the consumer next empties the queue.
				if ((maxDepth != 0) && (queue.Count >= maxDepth))
				{
					if (!maxDepthReported)
					{
						traceSource.TraceEvent(TraceEventType.Error, 0, $"Enqueue: Queue max depth of {maxDepth} reached.");
						maxDepthReported = true;
					}
				}
				else
				{
					queue.Enqueue(item);
				}

				// Signalled even when the item was dropped, so the consumer still drains what is
				// there.
				signal.Set();
			}
		}
		#endregion Public

		#region Private

		private void Consume()
		{
			try
			{
				ThreadManager.Add();

				while (running && !LifetimeManagement.ApplicationIsShuttingDown)
				{
					// AutoResetEvent merges several Sets into one wake-up, so the inner loop
					// drains everything queued.
					signal.WaitOne(); // Wait for notification
									// Consume the queue

					if (running)
					{
						try
						{
							while (queue.TryDequeue(out T e))
							{
								// An exception stops this drain; the remaining items are run on
								// the next pass, which the catch block signals.
								action(e);
							}

							// Resets after a full drain, so the next overflow is reported again.
							maxDepthReported = false;

						}
						catch (Exception ex)
						{
							traceSource.TraceEvent(TraceEventType.Error, 0, "PcDataQueue: Consume thread \"{0}\" got exception in action: {1}",
								name, ex);
							signal.Set();

							if (ProcessUtil.UnhandledExceptionsTerminateProcess)
							{
								throw;
							}
						}
					}
				}

				// Dispose any remaining items if we're shutting down
				if (!running)
				{
					lock (sync)
					{
						// Items left at shutdown are disposed, not processed.
						while (queue.TryDequeue(out T e))
						{
							if (e is IDisposable dsp)
								dsp.Dispose();
						}

						// Not reached when the loop ended because the application was shutting down,
						// so the event stays undisposed in that case.
						signal.Dispose(); // No more use allowed
					}
				}
			}
			catch (Exception ex)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "PcQueue: Consume thread \"{0}\" got exception: {1}", name, ex);

				if (ProcessUtil.UnhandledExceptionsTerminateProcess)
				{
					throw;
				}
			}
		}

		#endregion Private

		#endregion Methods
	}
}
