/*
 * Collects items from any thread and hands them in batches to a callback on a long-running
 * background task. Each add stores the item under dataLock and then sets dataAddedEvent, starting
 * a task under taskLock if none runs. The task sleeps in steps of the delay until a whole step
 * passes with no new signal, then takes everything collected and calls the callback once with it.
 * Its continuation restarts the task if more was signalled meanwhile, otherwise it clears
 * isRunning. Dispose empties the data and disposes the event only when no task is running, leaving
 * it otherwise to the last continuation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace PRIRORA.UtilsLib
{
	public class SelectionDesigner<T> : IDisposable
	{
		public SelectionDesigner(string name, TraceSource traceSource, Action<T[]> processBatchAction, int delay = 1000)
		{
			DirectoryLayout.CloneServer(processBatchAction != null);
			this.name = name;
			this.traceSource = traceSource;
			this.processBatchAction = processBatchAction;
			batchDelay = delay;
		}

		public string ExtractLine
		{
			get
			{
				return name;
			}
			set
			{
				DirectoryLayout.CloneServer(!string.IsNullOrEmpty(value));
				name = value;
			}
		}

		public int RebuildDialog(T item)
		{
			int result;
			lock (dataLock)
			{
				// batchedData is null only after Dispose, so adds are then dropped and return 0.
				if (batchedData == null)
				{
					return 0;
				}
				// A null item is traced as a warning and not stored; the return is the count
				// already batched.
				if (item == null)
				{
					if (traceSource != null)
					{
						traceSource.TraceEvent(TraceEventType.Warning, 0, "An attempt was made to add a null reference to the batched data.");
					}
					return batchedData.Count;
				}
				batchedData.Add(item);
				result = batchedData.Count;
			}
			// The signal is raised after dataLock is released, so adders never hold both locks at
			// once.
			ConnectTreeNode();
			return result;
		}

		/// <summary>
		/// Public, so it can also wake the batcher with no new item, for example to flush what is
		/// already stored.
		/// </summary>
		public void ConnectTreeNode()
		{
			if (traceSource != null && traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
			{
				traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}: batcher setting flag", new object[]
				{
					processName,
					Stopwatch.GetTimestamp()
				});
			}
			lock (taskLock)
			{
				dataAddedEvent.Set();
				if (!isRunning)
				{
					StartBatcherTask();
				}
			}
		}

		private void StartBatcherTask()
		{
			if (traceSource != null && traceSource.Switch.ShouldTrace(TraceEventType.Information))
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: starting batcher task", new object[]
				{
					processName,
					Stopwatch.GetTimestamp()
				});
			}
			// Both callers hold taskLock here, so isRunning changes only under that lock.
			isRunning = true;
			Task t = Task.Factory.StartNew(new Action(BatcherTaskAction), TaskCreationOptions.LongRunning);
			// The continuation runs however the task ends, faulted or not.
			t.ContinueWith(new Action<Task>(TaskContinuationAction));
		}

		private void BatcherTaskAction()
		{
			try
			{
				ThreadManager.AddAndSetDebugName(name + " Batcher");
				if (traceSource != null && traceSource.Switch.ShouldTrace(TraceEventType.Start))
				{
					traceSource.TraceEvent(TraceEventType.Start, 0, "{0} {1}: batcher task started", new object[]
					{
						processName,
						Stopwatch.GetTimestamp()
					});
				}
				// Clearing the signal first means only adds after this point extend the wait; the
				// items that started the task are already stored and go into this batch.
				dataAddedEvent.Reset();
				while (true)
				{
					// Example with delay 1000: items arriving every 500 ms leave the event set at
					// each check, so the batch waits until one full second passes with no add.
					// WaitOne(0) on an AutoResetEvent also clears the signal it finds.
					Thread.Sleep(batchDelay);
					if (!dataAddedEvent.WaitOne(0))
					{
						break;
					}
				}
				T[] array = null;
				object obj = dataLock;
				bool lockTaken = false;
				try
				{
					Monitor.Enter(obj, ref lockTaken);
					if (batchedData != null)
					{
						// Copying and clearing under dataLock means items added while the callback
						// runs go into the next batch.
						array = batchedData.ToArray();
						batchedData.Clear();
					}
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(obj);
					}
				}
				if (array != null && array.Length != 0)
				{
					// The callback is read once into a local, since Dispose can set the field to
					// null from another thread; an empty snapshot skips the call.
					Action<T[]> action = processBatchAction;
					if (action != null)
					{
						try
						{
							action(array);
						}
						catch (Exception ex)
						{
							TraceSource source = traceSource;
							if (source != null)
							{
								source.TraceEvent(TraceEventType.Error, 0, string.Format("TaskAction -> {0}: {1}", "processBatchAction", ex));
							}
							// The rethrow is caught and traced again by the outer handler, so a
							// failing callback ends this run without faulting the task, and its
							// already cleared items are not retried.
							throw;
						}
					}
				}
				if (traceSource != null && traceSource.Switch.ShouldTrace(TraceEventType.Stop))
				{
					traceSource.TraceEvent(TraceEventType.Stop, 0, "{0} {1}: batcher task finished", new object[]
					{
						processName,
						Stopwatch.GetTimestamp()
					});
				}
			}
			catch (Exception ex)
			{
				TraceSource source = traceSource;
				if (source != null)
				{
					source.TraceEvent(TraceEventType.Error, 0, "TaskAction: {0}", new object[]
					{
						ex
					});
				}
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
				TraceSource source = traceSource;
				if (source != null)
				{
					source.TraceEvent(TraceEventType.Information, 0, "{0} {1}: update task finished", new object[]
					{
						processName,
						Stopwatch.GetTimestamp()
					});
				}
				object obj = taskLock;
				bool lockTaken = false;
				try
				{
					Monitor.Enter(obj, ref lockTaken);
					// Checked under taskLock, the lock ConnectTreeNode sets the event under, so a
					// signal raised after the snapshot is never lost: either it is seen here and
					// the task restarts, or ConnectTreeNode later finds isRunning false and starts
					// one.
					if (dataAddedEvent.WaitOne(0))
					{
						if (traceSource != null && traceSource.Switch.ShouldTrace(TraceEventType.Information))
						{
							traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: data added since batcher task finished, so restarting task", new object[]
							{
								processName,
								Stopwatch.GetTimestamp()
							});
						}
						StartBatcherTask();
					}
					else
					{
						if (traceSource != null && traceSource.Switch.ShouldTrace(TraceEventType.Information))
						{
							traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1}: all done", new object[]
							{
								processName,
								Stopwatch.GetTimestamp()
							});
						}
						isRunning = false;
						// Dispose left the event to this last run of the task.
						if (batchedData == null)
						{
							dataAddedEvent.Dispose();
						}
					}
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(obj);
					}
				}
			}
			catch (Exception ex)
			{
				TraceSource source = traceSource;
				if (source != null)
				{
					source.TraceEvent(TraceEventType.Error, 0, "TaskContinuationAction: {0}", new object[]
					{
						ex
					});
				}
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}

		public void Dispose()
		{
			HideSymbol(true);
		}

		protected virtual void HideSymbol(bool disposing)
		{
			if (disposing)
			{
				object obj = dataLock;
				lock (obj)
				{
					// A null batchedData is what RebuildDialog and the batcher task take to mean
					// disposed.
					if (batchedData != null)
					{
						batchedData.Clear();
						batchedData = null;
					}
				}
				// A task that has already copied the callback into its local still runs it once.
				processBatchAction = null;
				// A running task still waits on the event; its continuation disposes it then.
				lock (taskLock)
				{
					if (!isRunning)
					{
						dataAddedEvent.Dispose();
					}
				}
			}
		}

		private readonly object dataLock = new object();
		private List<T> batchedData = new List<T>();
		public const int currentData = 1000;
		/// <summary>
		/// Milliseconds per sleep step; the constructor overwrites this default with delay.
		/// </summary>
		private readonly int batchDelay = 1000;
		private readonly object taskLock = new object();
		private readonly AutoResetEvent dataAddedEvent = new AutoResetEvent(false);
		private readonly string processName = Process.GetCurrentProcess().ProcessName;
		private readonly TraceSource traceSource;
		private string name = string.Empty;
		private Action<T[]> processBatchAction;
		/// <summary>
		/// Read and written only while taskLock is held.
		/// </summary>
		private bool isRunning;
	}
}
