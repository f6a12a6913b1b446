namespace PRIRORA.UtilsLib
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Threading;
	using System.Threading.Tasks;

	/// <summary>
	/// A class which batches incoming data. It is completely threadsafe, and has timeout-based flushing built-in.
	/// </summary>
	/// <typeparam name="T">The type to be batched</typeparam>    
	public class Batcher<T> : IDisposable
	{
		/// <summary>
		/// Every trace call below goes through this source without a null check, so the constructor
		/// needs a non-null instance.
		/// </summary>
		private readonly TraceSource traceSource;
		private readonly object taskLock = new object();
		/// <summary>
		/// Auto-reset, so one check by the worker both sees and clears a pending signal; many adds
		/// between checks collapse into a single signal.
		/// </summary>
		private readonly AutoResetEvent dataAddedEvent = new AutoResetEvent(false);
		private readonly object batchLock = new object();
		private readonly string processName = Process.GetCurrentProcess().ProcessName;
		/// <summary>
		/// Set to null by Dispose; a null batch marks the instance as disposed for Add and the
		/// worker.
		/// </summary>
		private List<T> batch = new List<T>();
		private string displayName = string.Empty;
		private Action<T[]> flushAction;
		public const int DefaultFlushDelay = 1000;
		private readonly int flushDelay = DefaultFlushDelay;
		/// <summary>
		/// Read and written only under taskLock, so at most one worker task is running at a time.
		/// </summary>
		private bool taskRunning;

		public Batcher(string displayName, TraceSource traceSource, Action<T[]> flushAction, int flushDelay = DefaultFlushDelay)
		{
			this.displayName = displayName;
			this.traceSource = traceSource ?? new TraceSource("Batcher", SourceLevels.Off);

			this.flushAction = flushAction;
			this.flushDelay = flushDelay;
		}

		/// <summary>
		/// Gets or sets the name of this instance. This is used to improve log messages.
		/// </summary>
		public string DisplayName
		{
			get => this.displayName;
			set => this.displayName = value;
		}

		/// <summary>
		/// Adds the specified item to the batch to be flushed.
		/// </summary>
		/// <param name="item">The item to be flushed.</param>
		/// <returns>The new size of the batch, or 0 if the instance has already been disposed.</returns>
		public int Add(T item)
		{
			int count;
			lock (this.batchLock)
			{
				if (this.batch == null)
					return 0;

				this.batch.Add(item);
				count = this.batch.Count;
			}

			this.Signal();
			return count;
		}

        public void Signal()
		{
			if (this.traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
				this.traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}: batcher setting flag", this.processName, Stopwatch.GetTimestamp());

			lock (this.taskLock)
			{
				// The event is set before the running check so a worker that is about to finish
				// still sees this item in its continuation and restarts.
				this.dataAddedEvent.Set();

				if (this.taskRunning == false)
					this.StartTask();
			}
		}

		private void StartTask()
		{
			if (this.traceSource.Switch.ShouldTrace(TraceEventType.Information))
				this.traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: starting batcher task", this.processName, Stopwatch.GetTimestamp());

			this.taskRunning = true;
			var task = Task.Factory.StartNew(
				this.TaskAction,
				TaskCreationOptions.LongRunning);

			// The continuation decides whether to restart or to clear taskRunning, so it must be
			// attached to every task started.
			task.ContinueWith(this.TaskContinuationAction);
		}

		private void TaskAction()
		{
			try
			{
				// Paired with DisconnectDialog in the finally block, so both run once on every
				// pass through the task.
				ThreadManager.AddAndSetDebugName(this.displayName + " Batcher");
				if (this.traceSource.Switch.ShouldTrace(TraceEventType.Start))
					this.traceSource.TraceEvent(TraceEventType.Start, 0, "{0} {1}: batcher task started", this.processName, Stopwatch.GetTimestamp());

				// Quiet-delay flush: the loop keeps sleeping while adds arrive, so with the
				// default 1000 ms delay a steady stream of adds postpones the flush until a whole
				// second goes by with no add.
				this.dataAddedEvent.Reset();
				do
				{
					Thread.Sleep(this.flushDelay);
				} while (this.dataAddedEvent.WaitOne(0));

				T[] items = null;
				var lockTaken = false;
				try
				{
					// The batch is swapped out under the lock, but the flush action runs outside
					// it, so Add is never blocked by a slow consumer.
					Monitor.Enter(this.batchLock, ref lockTaken);
					if (this.batch != null)
					{
						items = this.batch.ToArray();
						this.batch.Clear();
					}
				}
				finally
				{
					if (lockTaken)
						Monitor.Exit(this.batchLock);
				}

				if (items != null && items.Length > 0)
				{
					// Copied to a local because Dispose may null the field at any moment.
					var action = this.flushAction;
					action?.Invoke(items);
				}

				if (this.traceSource.Switch.ShouldTrace(TraceEventType.Stop))
					this.traceSource.TraceEvent(TraceEventType.Stop, 0, "{0} {1}: batcher task finished", this.processName, Stopwatch.GetTimestamp());
			}
			catch (Exception ex)
			{
				this.traceSource.TraceEvent(TraceEventType.Error, 0, "TaskAction: {0}", ex);
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}

		private void TaskContinuationAction(Task task)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("Batcher.TaskContinuationAction");
				this.traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: update task finished", this.processName, Stopwatch.GetTimestamp());

                lock (this.taskLock)
				{
					// An add that arrived after the quiet loop ended left the event set; its items
					// are still in the batch, so another pass is needed.
					if (this.dataAddedEvent.WaitOne(0))
					{
						if (this.traceSource.Switch.ShouldTrace(TraceEventType.Information))
							this.traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: data added since batcher task finished, so restarting task", this.processName, Stopwatch.GetTimestamp());

						this.StartTask();
					}
					else
					{
						if (this.traceSource.Switch.ShouldTrace(TraceEventType.Information))
							this.traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: all done", this.processName, Stopwatch.GetTimestamp());

						this.taskRunning = false;
						if (this.batch == null)
							this.dataAddedEvent.Dispose();
					}
				}
			}
			catch (Exception ex)
			{
				this.traceSource.TraceEvent(TraceEventType.Error, 0, "TaskContinuationAction: {0}", ex);
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}

		/// <summary>
		/// Releases unmanaged resources and performs other cleanup operations before the
		/// <see cref="Batcher{T}"/> is reclaimed by garbage collection.
		/// </summary>
		~Batcher()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Releases all resources currently used by this <see cref="Batcher{T}"/> instance.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The finalizer path does nothing, because the batch, the lock and the action are managed
		/// objects.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				lock (this.batchLock)
				{
					if (this.batch != null)
					{
						this.batch.Clear();
						this.batch = null;
					}
				}

				// Items already taken by a running task may still be handed to the action captured
				// before this line.
				this.flushAction = null;
				lock (this.taskLock)
				{
					// A running task disposes the event from its continuation once it finds the batch null.
					if (!this.taskRunning)
						this.dataAddedEvent.Dispose();
				}
			}
		}
	}
}
