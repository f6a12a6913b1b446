using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib {
	/// <summary>
	/// A processing queue based on BlockQueue, but asychronous instead of synchronous.
	/// This class implements an asynchronous work queue.
	/// Adding a new action to the queue causes it to be processed as soon as a 
	/// background thread is free to do so.
	/// </summary>
	/// <seealso href="http://msdn.microsoft.com/en-us/magazine/ee819135.aspx"/>
	/// <seealso href="http://blogs.msdn.com/b/pfxteam/archive/2010/04/04/9990342.aspx"/>
	public class PcActionQueue : IDisposable {
		/// <summary>
		/// A single background thread runs the actions one at a time, in the order they were
		/// enqueued.
		/// </summary>
		private readonly string name;
		private readonly TraceSource traceSource;
		private bool running;
		private readonly BlockingCollection<Action> queue =
			new BlockingCollection<Action>(
			new ConcurrentQueue<Action>());

		public PcActionQueue(
			string name, TraceSource traceSource,
			ThreadPriority priority = ThreadPriority.Normal) {
			this.name = name;
			this.traceSource = traceSource;
			this.running = true;
			Thread threadB;
			// As a background thread it does not keep the process alive at exit.
			var threadA = new Thread(Consume) {	// this is the same as ThreadStart(Consume) according to Intellisense
					IsBackground = true,
					Name = name,
					Priority = priority
				};
			threadB = threadA;
			threadB.Start();
			ThreadManager.Add(threadB);
		}

		/// <summary>
		/// After CompleteAdding, actions already queued still run and then the consumer loop ends.
		/// Any later Enqueue throws InvalidOperationException.
		/// </summary>
		public void Dispose() {
			running = false;
			queue.CompleteAdding();
		}

		public void EnqueueTask(Action action) {
			this.queue.Add(action);
		}

		private void Consume() {
			ThreadManager.Add();
			// The loop restarts the enumeration after an action throws, so later actions still
			// run. The exception is rethrown, ending the thread, only when
			// ProcessUtil.UnhandledExceptionsTerminateProcess is set.
			while (running && ! ProcessUtil.ApplicationIsShuttingDown) {
				try {
					// throws InvalidOperationException if GetConsumingEnumerable() after having been processed through CompleteAdding
					foreach (Action action in
						this.queue.GetConsumingEnumerable()) {
						action();
					}
				} catch (Exception e) {
					traceSource.TraceEvent(TraceEventType.Error, 0,
					                          "PcQueue Thread \"{0}\" got exception {1}", name, e);
					if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
				}
			}
		}
	}
}
