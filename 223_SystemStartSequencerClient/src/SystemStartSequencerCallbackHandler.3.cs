/*
 * Receives the server's duplex WCF callbacks and moves each one onto a thread-pool task, so the
 * server's call returns without waiting for the client-side work. Most callbacks forward to one of
 * the delegates passed to the constructor; Reply, ForceGarbageCollection and InformLocalEndpoints
 * do their work inline in their own task. Each task sets a thread debug name first and clears it
 * in a finally block, and logs any exception instead of letting it escape. TotalStartupProgress is
 * the one callback whose tasks are chained, under a lock, so progress values are applied in the
 * order the calls reach the handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using PRIRORA.Diagnostics;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;
using NetworkUtils;

namespace SystemStartSequencerClient
{
	// This class is instantiated on the client for the contractual callback purpose
	// as a path to the server (SSS Client -> SSS Server -> SSS Client -> SSS Editor)
	[CallbackBehavior(UseSynchronizationContext = false)]
	class SystemStartSequencerCallbackHandler : ISystemStartSequencerCallback
	{
        /// <summary>
        /// Static, so every handler instance writes to the same trace source.
        /// </summary>
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("SystemStartSequencerCallbackHandler");

		// With the UseSynchronizationContext = false, we see:
		// * All these queued tasks execute on threads in the threadpool
		// * Two back to back calls (GC and TotalStartupProgress) are executed on the same preallocated thread in the threadpool
		// A custom SynchronizationContext can be used instead to ensure that all calls from the server are
		// made on the same thread (for example the same GUI thread).  A custom synchronization context was installed before.
		// However we realized that is likely a little overkill, as long as the calls from Wcf callback does not interfere with
		// graphic library. Wpf has a dispatcher while Windows Forms (used in Sss Editor) does not.

		private readonly Action closeAction;
		/// <summary>
		/// All seven delegates are assigned once in the constructor and then invoked on thread-pool
		/// threads. They can therefore run concurrently with each other, and any UI code behind
		/// them has to marshal to its own thread.
		/// </summary>
		private readonly Action printStackTraceToLogfileAction;
		private readonly Action beginCloseAction;
		private readonly Action<int> totalStartupProgressAction;
		private readonly Action<DetailedProgressEventArgs> detailedProgressAction;
		private readonly Action bringToFrontAction;
		private readonly Action resetWindowAttributesAction;

		/// <summary>
		/// Task for tracking the calls for <see cref="TotalStartupProgress"/>. Used during logoff.
		/// </summary>
		private Task totalStartupProgressTask;
		/// <summary>
		/// Guards the read-and-replace of totalStartupProgressTask. Without it, two simultaneous
		/// calls could both chain onto the same tail, and their updates would then run in either
		/// order.
		/// </summary>
		private readonly object totalStartupProgressLock = new object();

		/// <summary>
		/// The delegates are stored without null checks. A null delegate only fails later, when its
		/// task invokes it, and the catch in that task logs the error.
		/// </summary>
		public SystemStartSequencerCallbackHandler(Action close, Action printStackTraceToLogfile, Action beginClose, Action<int> totalStartupProgress, 
			Action<DetailedProgressEventArgs> detailedProgress, Action bringToFront, Action resetWindowAttributes)
		{
			closeAction = close;
			printStackTraceToLogfileAction = printStackTraceToLogfile;
			beginCloseAction = beginClose;
			totalStartupProgressAction = totalStartupProgress;
			detailedProgressAction = detailedProgress;
			bringToFrontAction = bringToFront;
			resetWindowAttributesAction = resetWindowAttributes;
		}

		public void Reply(string appName)
		{
			// This catch only sees failures to schedule the task. Exceptions thrown inside the
			// lambda stay on the task and are handled by the inner catch.
			try
			{
                Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Reply");

                        // appName is used only for this console line.
                        Console.WriteLine($"Reply: callback from server: {appName}.");
                    }
                    catch (Exception exc)
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, $"ReplyTask: Failed with {exc}");
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
			}
			catch (Exception exc)
			{
                Log.TraceEvent(TraceEventType.Error, 0, $"Reply: Failed with {exc}");
			}
		}

		public void Close()
		{
			try
			{
                // Returns as soon as the task is queued, so the server sees Close complete before
                // closeAction has run.
                Task.Run(() => CloseTask());
			}
			catch (Exception exc)
			{
                Log.TraceEvent(TraceEventType.Error, 0, $"Close: Failed with {exc}");
			}
		}

		public void PrintStacktraceToLogfile()
		{
			try
			{
                Task.Run(() => PrintStackTraceToLogfileTask());
			}
			catch (Exception exc)
			{
                Log.TraceEvent(TraceEventType.Error, 0, $"PrintStackTraceToLogfile: Failed with {exc}");
			}
		}

		public void BeginClose()
		{
			try
			{
                Task.Run(() => BeginCloseTask());
			}
			catch (Exception exc)
			{
                Log.TraceEvent(TraceEventType.Error, 0, $"BeginClose: Failed with {exc}");
			}
		}

		public void ForceGarbageCollection()
		{
			try
			{
                Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("SSSCallbackHandler.ForceGarbageCollection");

                        Log.TraceEvent(TraceEventType.Error, 0, "ForceGarbageCollectionTask: Asked to force garbage collection.");

                        // Environment.TickCount is a millisecond counter, so the difference is the
                        // elapsed time; a start of 1000 and an end of 1250 logs 250ms.
                        int start = Environment.TickCount;
                        GarbageTest.ForceGc2($"System Start Sequencer", silent: true);
                        Log.TraceEvent(TraceEventType.Error, 0, $"ForceGarbageCollectionTask: Garbage collection took {Environment.TickCount - start}ms");
                    }
                    catch (Exception exc)
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, $"ForceGarbageCollectionTask: Failed with {exc}");
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
			}
			catch (Exception exc)
			{
                Log.TraceEvent(TraceEventType.Error, 0, $"ForceGarbageCollection: Failed with {exc}");
			}
		}

		/// <summary>
		/// Runs one progress update as a link in the chain built by TotalStartupProgress. Catching
		/// here keeps a failing update from faulting its task.
		/// </summary>
		private void TotalStartupProgressAsync(int totalSycPercent)
		{
			try
			{
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.TotalStartupProgressAsync");

                totalStartupProgressAction(totalSycPercent);
			}
			catch (Exception exc)
			{
                Log.TraceEvent(TraceEventType.Error, 0, $"TotalStartupProgressAsync: Failed with {exc}");
			}
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

		/// <summary>
		/// Example: a call with 10 finds no task and starts one. A call with 20 that arrives while
		/// 10 is still running is chained behind it, so 20 is shown after 10. The field is never
		/// reset to null, so after the first call every update continues the latest tail. Order
		/// follows arrival at the lock, not the order in which the server sent the calls.
		/// </summary>
		public void TotalStartupProgress(int progressPercent)
		{
			try
			{
                lock (totalStartupProgressLock)
                {
                    // Why synchronize these calls on the first channel? Because experiments
                    // in the field has proven that these calls can arrive out of order and mess 
                    // up the value in the progress bar on the client. So we are allowing multiple 
                    // concurrent calls as long as they do not functionally interfere with each other. 
                    if (totalStartupProgressTask == null)
                    {
                        // Only the very first call takes this branch.
                        totalStartupProgressTask = Task.Run(() => TotalStartupProgressAsync(progressPercent));
                    }
                    else
                    {
                        // With no continuation options the continuation runs whether the previous
                        // task succeeded or faulted, so one failed update does not stop later
                        // ones. TaskScheduler.Default keeps the continuation on the thread pool
                        // rather than any ambient scheduler.
                        totalStartupProgressTask = totalStartupProgressTask.ContinueWith(previousTask => TotalStartupProgressAsync(progressPercent), TaskScheduler.Default);
                    }
                }
            }
			catch (Exception exc)
			{
                Log.TraceEvent(TraceEventType.Error, 0, $"TotalStartupProgress: Failed with {exc}");
			}
		}

		public void InformLocalEndpoints(List<string> localEndpoints)
		{
			try
			{
                Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("SSSCallbackHandler.InformLocalEndpoints");

                        // The list from the callback goes straight to the NetworkDatabase
                        // singleton, on a pool thread, with no copy made here.
                        NetworkDatabase.Instance.InformLocalEndpoints(localEndpoints);
                    }
                    catch (Exception exc)
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, $"InformLocalEndpointsTask: Failed with {exc}");
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
			}
			catch (Exception exc)
			{
                Log.TraceEvent(TraceEventType.Error, 0, $"InformLocalEndpoints: Failed with {exc}");
			}
		}

		/// <summary>
		/// Unlike TotalStartupProgress these tasks are not chained, so two detailed updates can run
		/// at the same time or finish in either order.
		/// </summary>
		public void DetailedProgress(DetailedProgressEventArgs detailedProgressEventArgs)
		{
			try
			{
                Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("SSSCallbackHandler.DetailedProgress");
                        detailedProgressAction(detailedProgressEventArgs);
                    }
                    catch (Exception exc)
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, $"DetailedProgressTask: Failed with {exc}");
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
			}
			catch (Exception exc)
			{
                Log.TraceEvent(TraceEventType.Error, 0, $"DetailedProgress: Failed with {exc}");
			}
		}

		public void BringToFront()
		{
			try
			{
                // Queued like Close, so the window action runs after this callback has already
                // returned to the server.
                Task.Run(() => BringToFrontTask());
            }
			catch (Exception exc)
			{
                Log.TraceEvent(TraceEventType.Error, 0, $"BringToFront: Failed with {exc}");
			}
		}

		public void ResetWindowAttributes()
		{
			try
			{
                // The log text and debug name are built from a string literal rather than nameof
                // of the method.
                Task.Run(() => ResetWindowAttributesTask());
            }
			catch (Exception exc)
			{
                Log.TraceEvent(TraceEventType.Error, 0,
                    $"{"ResetWindowAttributes"}: Failed with {exc}");
			}
		}

		#region Task Functions

		/// <summary>
		/// Each of these task functions follows the same sequence: name the thread, invoke one
		/// constructor delegate, log any exception, and clear the name even on failure.
		/// </summary>
		private void CloseTask()
		{
			try
			{
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Close");

                // Runs on a pool thread, so closeAction must not assume it runs on the thread that
                // created the window or the client.
                closeAction();
			}
			catch (Exception exc)
			{
                Log.TraceEvent(TraceEventType.Error, 0, $"CloseTask: Failed with {exc}");
			}
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

		private void PrintStackTraceToLogfileTask()
		{
			try
			{
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.PrintStackTraceToLogfile");

                // Any exception from the delegate stays inside this task and reaches neither the
                // server nor the caller of PrintStacktraceToLogfile.
                printStackTraceToLogfileAction();
			}
			catch (Exception exc)
			{
                Log.TraceEvent(TraceEventType.Error, 0, $"PrintStackTraceToLogfileTask: Failed with {exc}");
			}
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

		private void BeginCloseTask()
		{
			try
			{
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.BeginClose");

                // BeginClose and Close are queued independently, so if both arrive close together,
                // their delegates may overlap or run in either order.
                beginCloseAction();
			}
			catch (Exception exc)
			{
                Log.TraceEvent(TraceEventType.Error, 0, $"BeginCloseTask: Failed with {exc}");
			}
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

		private void BringToFrontTask()
		{
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.BringToFront");

                // Failures here are logged with the same text as a scheduling failure in
                // BringToFront.
                bringToFrontAction();
            }
            catch (Exception exc)
            {
                Log.TraceEvent(TraceEventType.Error, 0, $"BringToFront: Failed with {exc}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
		}

		private void ResetWindowAttributesTask()
		{
            try
            {
                // nameof gives "SystemStartSequencerCallbackHandler.ResetWindowAttributes", unlike
                // the "SSSCallbackHandler." prefix the other task names use.
                ThreadManager.AddAndSetDebugName(
                    $"{nameof(SystemStartSequencerCallbackHandler)}.{"ResetWindowAttributes"}");

                resetWindowAttributesAction();
            }
            catch (Exception exc)
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    $"{"ResetWindowAttributes"}: Failed with {exc}");
            }
            finally
            {
                // Cleared in finally so a pool thread reused by a later task does not keep this
                // name after a failure.
                ThreadManager.ClearDebugName();
            }
        }

		#endregion
	}
}
