using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// (Producer Consumer Queue)  Implements Producer Consumer design pattern with a single dedicated worker thread
	/// </summary>
	/// <remarks>
	/// What does a PC Queue do?
	/// In a PC-Queue, a producer thread signals a consumer thread that there is work
	/// on a shared resource by enqueuing an object, and the consumer thread uses
	/// the data in that object to performe some operation usually without necessity
	/// of return value (output) back to the producer. PC-Queues are helpful for sharing
	/// simple work into background thread(s) like in desktop applications.
	/// </remarks>
	public class ViewHelperPaneSite : IDisposable
	{
		#region members

		private readonly string name;
		private readonly TraceSource traceSource;
		/// <summary>
		/// The ConcurrentQueue keeps tasks in FIFO order. The single worker runs them one at a time
		/// in the order they were added.
		/// </summary>
		private readonly BlockingCollection<Action> queue = new
 BlockingCollection
	<Action>(new ConcurrentQueue<Action>());

		// cleared by Dispose to stop the worker loop
		private bool isRunning;
		#endregion

		#region Ctor
		/// <summary>
		/// Create a queue
		/// </summary>
		/// <param name="name">used in tracing and as the worker thread name</param>
		/// <param name="traceSource">Used to trace exceptions if any occur in a task</param>
		/// <param name="priority">Thread priority level of the worker thread</param>
		public ViewHelperPaneSite ( string name, TraceSource traceSource,
			ThreadPriority priority = ThreadPriority.Normal )
		{
			this.name = name;
			this.traceSource = traceSource;
			isRunning = true;

			// create the new thread
			Thread worker;

			// A background thread does not keep the process alive, so tasks still queued at exit
			// may never run.
			worker
				= new
				Thread( RebuildStore )
				{ IsBackground = true, Name = name, Priority = priority };

			// start it running
			worker.Start ();

			ThreadManager.Add ( worker );
		}
		#endregion

		#region public
		/// <summary>
		/// Stops accepting tasks; the worker exits once the queued tasks have run.
		/// </summary>
		public void Dispose()
		{
			// After CompleteAdding, the consuming loop drains the remaining tasks and then ends.
			isRunning = false;
			queue.CompleteAdding ();
		}

		/// <summary>
		/// Enqueue a task to run on the worker thread
		/// </summary>
		/// <param name="task"></param>
		public void OrderDisk(Action task)
		{
			// Throws InvalidOperationException once Dispose has been called.
			queue.Add(task);
		}
		#endregion

		#region Main Loop

		private void RebuildStore()
		{
			ThreadManager.Add ();
			// A task that throws ends the foreach. This outer loop then resumes consuming the
			// remaining tasks.
			while (isRunning && !ProcessUtil.ApplicationIsShuttingDown)
			{
				try
				{
					foreach ( var task in queue.GetConsumingEnumerable () )
						task.Invoke ();
				}
				catch ( Exception ex )
				{
					traceSource.TraceEvent ( TraceEventType.Error, 0, "PcQueue Thread \"{0}\" got exception {1}",
						name, ex );
					// Rethrowing leaves the worker thread with an unhandled exception.
					if ( ProcessUtil.UnhandledExceptionsTerminateProcess )
						throw;
				}
			}
		}
		#endregion
	}
}
