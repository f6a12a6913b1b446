/*
 * Receives callbacks from the system start sequencer service and passes each one to a delegate
 * supplied at construction, on a thread-pool task, so the service's callback call returns without
 * waiting for the handler. Every task sets a thread debug name, runs its delegate, logs any
 * exception to the shared trace source and clears the name in a finally block. Progress
 * percentages are the one ordered path: they are chained onto a single task tail under a lock, so
 * updates run one at a time in arrival order. Reply only writes to the console,
 * InformLocalEndpoints forwards to the network database, and ForceGarbageCollection triggers and
 * times a collection.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using PRIRORA.Diagnostics;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.UtilsLib;

namespace SystemStartSequencerClient
{
	/// <summary>
	/// With UseSynchronizationContext off, callbacks are not marshalled to a UI context, so each
	/// handler below can start background work directly.
	/// </summary>
	[CallbackBehavior(UseSynchronizationContext = false)]
	internal class ActivitySetConditionSet : ISystemStartSequencerCallback
	{
		private readonly Action wrapperAvailable;
		private readonly Action nextHandler;
		private readonly Action nextMessage;
		private readonly Action<int> activeOutput;
		private readonly Action<DetailedProgressEventArgs> childContainer;
		private readonly Action currentPropStore;
		private readonly Action variable;

		/// <summary>
		/// Tail of the chain of progress tasks; null until the first TotalStartupProgress call, and
		/// replaced under nameHeader on each later call.
		/// </summary>
		private Task childWindow;
		/// <summary>
		/// Lock object guarding reads and writes of childWindow.
		/// </summary>
		private readonly object nameHeader = new object();
		/// <summary>
		/// Shared by all instances; parameters and locals named wrapperLength shadow it, which is
		/// why every use is qualified with the class name.
		/// </summary>
		private static readonly SeverityTraceSource wrapperLength = new SeverityTraceSource("SystemStartSequencerCallbackHandler");

		/// <summary>
		/// Parameters are stored by position, not by name: the first goes to the Close handler, the
		/// second to PrintStacktraceToLogfile, the third to BeginClose, the Action&lt;int&gt; to
		/// progress percentages, the DetailedProgressEventArgs action to detailed progress, the
		/// sixth to BringToFront and the seventh to ResetWindowAttributes.
		/// </summary>
		public ActivitySetConditionSet(Action wrapperLength, Action wrapperAvailable, Action nextHandler, Action<int> nextMessage,
			Action<DetailedProgressEventArgs> activeOutput, Action childContainer, Action currentPropStore)
		{
			this.wrapperAvailable = wrapperLength;
			this.nextHandler = wrapperAvailable;
			this.nextMessage = nextHandler;
			this.activeOutput = nextMessage;
			this.childContainer = activeOutput;
			this.currentPropStore = childContainer;
			variable = currentPropStore;
		}

		public void Reply(string appName)
		{
			try
			{
				// The local function captures appName, so the task writes the value this call
				// received.
				Task.Run(DeleteStore);
				return;
			}
			catch (Exception ex)
			{
				ActivitySetConditionSet.wrapperLength.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("Reply: Failed with {0}", ex));
				return;
			}
			// The debug name is set inside the task because the name belongs to the pool thread
			// that runs it, not to the calling thread.
			void DeleteStore()
			{
				try
				{
					ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Reply");
					Console.WriteLine("Reply: callback from server: " + appName + ".");
				}
				catch (Exception ex2)
				{
					ActivitySetConditionSet.wrapperLength.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("ReplyTask: Failed with {0}", ex2));
				}
				finally
				{
					ThreadManager.ClearDebugName();
				}
			}
		}

		public void Close()
		{
			try
			{
				// Starts OrderActivity in the background, which calls the handler stored from the
				// first constructor argument.
				Task.Run(new Action(OrderActivity));
			}
			catch (Exception ex)
			{
				ActivitySetConditionSet.wrapperLength.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("Close: Failed with {0}", ex));
			}
		}

		public void PrintStacktraceToLogfile()
		{
			try
			{
				Task.Run(new Action(ClosePage));
			}
			catch (Exception ex)
			{
				ActivitySetConditionSet.wrapperLength.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("PrintStackTraceToLogfile: Failed with {0}", ex));
			}
		}

		public void BeginClose()
		{
			try
			{
				Task.Run(new Action(ViewDialog));
			}
			catch (Exception ex)
			{
				ActivitySetConditionSet.wrapperLength.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("BeginClose: Failed with {0}", ex));
			}
		}

		public void ForceGarbageCollection()
		{
			try
			{
				// Collection runs off the callback thread so the service is not held while it
				// completes.
				Task.Run(DeleteStore);
			}
			catch (Exception ex)
			{
				ActivitySetConditionSet.wrapperLength.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("ForceGarbageCollection: Failed with {0}", ex));
			}
			void DeleteStore()
			{
				try
				{
					ThreadManager.AddAndSetDebugName("SSSCallbackHandler.ForceGarbageCollection");
					ActivitySetConditionSet.wrapperLength.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ForceGarbageCollectionTask: Asked to force garbage collection.");
					// Elapsed time is the difference of two TickCount readings; a start of 1000
					// and an end of 1250 logs 250ms, and unchecked int subtraction keeps the
					// difference right even if the counter wraps in between.
					int tickCount = Environment.TickCount;
					GarbageTest.ForceGc2("System Start Sequencer", true);
					ActivitySetConditionSet.wrapperLength.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ForceGarbageCollectionTask: Garbage collection took {0}ms", Environment.TickCount - tickCount);
				}
				catch (Exception ex)
				{
					ActivitySetConditionSet.wrapperLength.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("ForceGarbageCollectionTask: Failed with {0}", ex));
				}
				finally
				{
					ThreadManager.ClearDebugName();
				}
			}
		}

		/// <summary>
		/// Shared body of both progress paths; the int parameter is the percentage, while the trace
		/// source is reached through the class name.
		/// </summary>
		private void SearchProject(int wrapperLength)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("SSSCallbackHandler.TotalStartupProgressAsync");
				activeOutput(wrapperLength);
			}
			catch (Exception ex)
			{
				ActivitySetConditionSet.wrapperLength.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("TotalStartupProgressAsync: Failed with {0}", ex));
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}

		public void TotalStartupProgress(int progressPercent)
		{
			try
			{
				lock (nameHeader)
				{
					// The first update starts the chain; later ones attach as continuations, so
					// update 2 starts only after update 1 has finished.
					if (childWindow == null)
					{
						childWindow = Task.Run(DeleteStore);
					}
					else
					{
						// With default continuation options the continuation runs whether the
						// previous task succeeded or failed; SearchProject catches its own
						// exceptions anyway, so one failing update does not stop later ones.
						childWindow = childWindow.ContinueWith(AttachDialog, TaskScheduler.Default);
					}
					return;
				}
			}
			catch (Exception ex)
			{
				ActivitySetConditionSet.wrapperLength.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("TotalStartupProgress: Failed with {0}", ex));
			}
			void DeleteStore()
			{
				SearchProject(progressPercent);
			}
			// The Task parameter is the finished predecessor and is ignored; the captured
			// progressPercent is what gets reported.
			void AttachDialog(Task wrapperLength)
			{
				SearchProject(progressPercent);
			}
		}

		public void InformLocalEndpoints(List<string> localEndpoints)
		{
			try
			{
				Task.Run(DeleteStore);
				return;
			}
			catch (Exception ex)
			{
				ActivitySetConditionSet.wrapperLength.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("InformLocalEndpoints: Failed with {0}", ex));
				return;
			}
			void DeleteStore()
			{
				try
				{
					ThreadManager.AddAndSetDebugName("SSSCallbackHandler.InformLocalEndpoints");
					// The captured list reference is handed over as received, so changes made to
					// it before the task runs are seen by the network database.
					NetworkDatabase.Instance.InformLocalEndpoints(localEndpoints);
				}
				catch (Exception ex2)
				{
					ActivitySetConditionSet.wrapperLength.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("InformLocalEndpointsTask: Failed with {0}", ex2));
				}
				finally
				{
					ThreadManager.ClearDebugName();
				}
			}
		}

		public void DetailedProgress(DetailedProgressEventArgs detailedProgressEventArgs)
		{
			try
			{
				Task.Run(DeleteStore);
				return;
			}
			catch (Exception ex)
			{
				ActivitySetConditionSet.wrapperLength.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("DetailedProgress: Failed with {0}", ex));
				return;
			}
			void DeleteStore()
			{
				try
				{
					ThreadManager.AddAndSetDebugName("SSSCallbackHandler.DetailedProgress");
					// The event args object is passed to the detailed-progress handler, the fifth
					// constructor argument.
					childContainer(detailedProgressEventArgs);
				}
				catch (Exception ex2)
				{
					ActivitySetConditionSet.wrapperLength.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("DetailedProgressTask: Failed with {0}", ex2));
				}
				finally
				{
					ThreadManager.ClearDebugName();
				}
			}
		}

		public void BringToFront()
		{
			try
			{
				Task.Run(new Action(AddXmlFile));
			}
			catch (Exception ex)
			{
				ActivitySetConditionSet.wrapperLength.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("BringToFront: Failed with {0}", ex));
			}
		}

		public void ResetWindowAttributes()
		{
			try
			{
				Task.Run(new Action(IncreaseConnection));
			}
			catch (Exception ex)
			{
				ActivitySetConditionSet.wrapperLength.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("{0}: Failed with {1}", "ResetWindowAttributes", ex));
			}
		}

		/// <summary>
		/// Task body for Close; any exception from the handler is logged here rather than reaching
		/// the pool.
		/// </summary>
		private void OrderActivity()
		{
			try
			{
				ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Close");
				wrapperAvailable();
			}
			catch (Exception ex)
			{
				ActivitySetConditionSet.wrapperLength.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("CloseTask: Failed with {0}", ex));
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}

		/// <summary>
		/// Task body for PrintStacktraceToLogfile, running the second constructor argument.
		/// </summary>
		private void ClosePage()
		{
			try
			{
				ThreadManager.AddAndSetDebugName("SSSCallbackHandler.PrintStackTraceToLogfile");
				nextHandler();
			}
			catch (Exception ex)
			{
				ActivitySetConditionSet.wrapperLength.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("PrintStackTraceToLogfileTask: Failed with {0}", ex));
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}

		/// <summary>
		/// Task body for BeginClose, running the third constructor argument.
		/// </summary>
		private void ViewDialog()
		{
			try
			{
				ThreadManager.AddAndSetDebugName("SSSCallbackHandler.BeginClose");
				nextMessage();
			}
			catch (Exception ex)
			{
				ActivitySetConditionSet.wrapperLength.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("BeginCloseTask: Failed with {0}", ex));
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}

		/// <summary>
		/// Task body for BringToFront, running the sixth constructor argument; its failure message
		/// matches the one in BringToFront, so the log text alone does not show which stage failed.
		/// </summary>
		private void AddXmlFile()
		{
			try
			{
				ThreadManager.AddAndSetDebugName("SSSCallbackHandler.BringToFront");
				currentPropStore();
			}
			catch (Exception ex)
			{
				ActivitySetConditionSet.wrapperLength.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("BringToFront: Failed with {0}", ex));
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}

		/// <summary>
		/// Task body for ResetWindowAttributes, running the seventh constructor argument, with a
		/// debug name using the longer handler prefix.
		/// </summary>
		private void IncreaseConnection()
		{
			try
			{
				ThreadManager.AddAndSetDebugName("SystemStartSequencerCallbackHandler.ResetWindowAttributes");
				variable();
			}
			catch (Exception ex)
			{
				ActivitySetConditionSet.wrapperLength.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("{0}: Failed with {1}", "ResetWindowAttributes", ex));
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}
	}
}
