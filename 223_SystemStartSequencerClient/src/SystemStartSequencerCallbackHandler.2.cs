/*
 * Receives the calls a system start sequencer service makes back into this client over a WCF
 * duplex channel and runs each one on a thread-pool task, so the service's call returns before any
 * client work is done. The real work belongs to the actions passed to the constructor, plus a
 * console write, a forced garbage collection and a network database update. Around each piece of
 * work the handler sets and clears a thread debug name and traces any exception. Exceptions are
 * caught both where the task is started and inside the task, so none reach the service.
 * Total-progress updates are chained so they run one after another in arrival order; every other
 * callback starts its own task, with no ordering between them.
 */
namespace SystemStartSequencerClient
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using PRIRORA.Diagnostics;
    using PRIRORA.NetworkDatabaseLib;
    using PRIRORA.Severity;
    using PRIRORA.SystemStartSequencerService;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// With UseSynchronizationContext set to false, WCF does not post these callbacks to the
    /// synchronization context that was current when the channel opened, so the supplied actions
    /// cannot assume they run on a UI thread.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    internal class SystemStartSequencerCallbackHandler : PRIRORA.SystemStartSequencerService.ISystemStartSequencerCallback
    {
        /// <summary>
        /// One trace source is shared by all instances, and every message in this class is written
        /// with TraceEventType.Error and event id 0.
        /// </summary>
        private static readonly SeverityTraceSource                            trace                     = new SeverityTraceSource("SystemStartSequencerCallbackHandler");
        /// <summary>
        /// The constructor stores these actions without a null check; a null one throws only when
        /// its task invokes it, and that task's catch traces the exception.
        /// </summary>
        private readonly        Action                                         closeAction;
        private readonly        Action                                         printStacktraceAction;
        private readonly        Action                                         beginCloseAction;
        private readonly        Action<int>                                    totalStartupProgressAction;
        private readonly        Action<DetailedProgressEventArgs>              detailedProgressAction;
        private readonly        Action                                         bringToFrontAction;
        private readonly        Action                                         resetWindowAttributesAction;
        /// <summary>
        /// Tail of the chain of total-progress updates, null until the first update; it is read and
        /// replaced only while holding progressLock.
        /// </summary>
        private                 Task                                           progressTask;
        private readonly        object                                         progressLock              = new object();

        public SystemStartSequencerCallbackHandler(Action close, Action printStacktraceToLogfile, Action beginClose, Action<int> totalStartupProgress, Action<DetailedProgressEventArgs> detailedProgress, Action bringToFront, Action resetWindowAttributes)
        {
            this.closeAction = close;
            this.printStacktraceAction = printStacktraceToLogfile;
            this.beginCloseAction = beginClose;
            this.totalStartupProgressAction = totalStartupProgress;
            this.detailedProgressAction = detailedProgress;
            this.bringToFrontAction = bringToFront;
            this.resetWindowAttributesAction = resetWindowAttributes;
        }

        #region ISystemStartSequencerCallback Members

        /// <summary>
        /// Only writes the server's reply to the console, on a pool thread.
        /// </summary>
        public void Reply(string appName)
        {
            try
            {
                // Task.Run returns without waiting, so the outer catch sees only a failure to
                // start the task; exceptions thrown while the work runs are handled by the inner
                // catch.
                Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Reply");

                        Console.WriteLine("Reply: callback from server: {0}.", appName);
                    }
                    catch (Exception e)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, $"ReplyTask: Failed with {e}");
                    }
                    finally
                    {
                        // Clearing the name in finally pairs it with the set above, whether or not
                        // the work throws.
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"Reply: Failed with {e}");
            }
        }

        /// <summary>
        /// Returns before closeAction runs; CloseTask does the work and the logging on a pool
        /// thread.
        /// </summary>
        public void Close()
        {
            try
            {
                Task.Run(() => CloseTask());
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"Close: Failed with {e}");
            }
        }

        public void PrintStacktraceToLogfile()
        {
            try
            {                
                Task.Run(() => PrintStackTraceToLogfileTask());
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"PrintStackTraceToLogfile: Failed with {e}");
            }
        }

        /// <summary>
        /// The begin-close action runs on its own task, so it is not ordered against a Close that
        /// arrives around the same time.
        /// </summary>
        public void BeginClose()
        {
            try
            {
                Task.Run(() => BeginCloseTask());
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"BeginClose: Failed with {e}");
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

                                          trace.TraceEvent(TraceEventType.Error, 0, "ForceGarbageCollectionTask: Asked to force garbage collection.");
                                          // Environment.TickCount wraps, but int subtraction still
                                          // gives the elapsed time: with start = int.MaxValue - 5
                                          // and 10ms passing, the end reading is int.MinValue + 4
                                          // and the difference wraps back to 10.
                                          int start = Environment.TickCount;

                                          GarbageTest.ForceGc2("System Start Sequencer", true);

                                          trace.TraceEvent(TraceEventType.Error, 0, "ForceGarbageCollectionTask: Garbage collection took {0}ms", Environment.TickCount - start);
                                      }
                                      catch (Exception e)
                                      {
                                          trace.TraceEvent(TraceEventType.Error, 0, $"ForceGarbageCollectionTask: Failed with {e}");
                                      }
                                      finally
                                      {
                                          ThreadManager.ClearDebugName();
                                      }
                                  });
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"ForceGarbageCollection: Failed with {e}");
            }
        }

        /// <summary>
        /// Runs synchronously on whichever pool thread the progress chain gives it; the Async in
        /// its name does not mean it awaits anything.
        /// </summary>
        private void TotalStartupProgressAsync(int percentReady)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.TotalStartupProgressAsync");

                totalStartupProgressAction.Invoke(percentReady);
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"TotalStartupProgressAsync: Failed with {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Keeps updates in order by appending each one to the previous task. For updates 10, 40
        /// and 70 arriving close together, 10 starts with Task.Run, 40 continues from that task and
        /// 70 continues from the 40 continuation, so the action sees 10, 40, 70, each after the
        /// previous call has finished.
        /// </summary>
        public void TotalStartupProgress(int progressPercent)
        {
            try
            {
                // The lock makes reading and replacing progressTask one step; without it, two
                // calls could continue from the same task and run their updates in parallel or out
                // of order.
                lock (progressLock)
                {
                    if (progressTask == null)
                    {
                        progressTask = Task.Run(() => TotalStartupProgressAsync(progressPercent));
                    }
                    else
                    {
                        // ContinueWith without options runs even if the previous task faulted, and
                        // TotalStartupProgressAsync catches everything anyway.
                        // TaskScheduler.Default keeps the continuation on the thread pool instead
                        // of whatever TaskScheduler.Current is.
                        progressTask = progressTask.ContinueWith(x => TotalStartupProgressAsync(progressPercent), TaskScheduler.Default);
                    }
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"TotalStartupProgress: Failed with {e}");
            }
        }

        /// <summary>
        /// The lambda captures the list reference as received and hands it to the NetworkDatabase
        /// singleton on a pool thread.
        /// </summary>
        public void InformLocalEndpoints(List<string> localEndpoints)
        {
            try
            {
                Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("SSSCallbackHandler.InformLocalEndpoints");

                        NetworkDatabase.Instance.InformLocalEndpoints(localEndpoints);
                    }
                    catch (Exception e)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, $"InformLocalEndpointsTask: Failed with {e}");
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"InformLocalEndpoints: Failed with {e}");
            }
        }

        /// <summary>
        /// Unlike total progress, these updates are not chained, so two detailed updates may reach
        /// the action in either order or at the same time.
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

                        detailedProgressAction.Invoke(detailedProgressEventArgs);
                    }
                    catch (Exception e)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, $"DetailedProgressTask: Failed with {e}");
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"DetailedProgress: Failed with {e}");
            }
        }

        /// <summary>
        /// The bring-to-front action runs on a pool thread, so it has to get to any window thread
        /// itself.
        /// </summary>
        public void BringToFront()
        {
            try
            {
                Task.Run(() => BringToFrontTask());
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"BringToFront: Failed with {e}");
            }
        }

        /// <summary>
        /// Starts the reset on its own task and returns; its log messages use nameof, so they keep
        /// matching the method name after a rename.
        /// </summary>
        public void ResetWindowAttributes()
        {
            try
            {
                Task.Run(() => ResetWindowAttributesTask());
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(ResetWindowAttributes)}: Failed with {e}");
            }
        }

        #endregion

        /// <summary>
        /// Catching here means a throwing closeAction is traced, and the task started by Close
        /// finishes normally instead of faulted.
        /// </summary>
        private void CloseTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Close");

                closeAction();
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"CloseTask: Failed with {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Invokes the stack-trace action on the pool thread that PrintStacktraceToLogfile started,
        /// naming the thread for the duration of the call.
        /// </summary>
        private void PrintStackTraceToLogfileTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.PrintStackTraceToLogfile");

                printStacktraceAction();
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"PrintStackTraceToLogfileTask: Failed with {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Same pattern as CloseTask: name the thread, invoke beginCloseAction, trace any exception
        /// and clear the name.
        /// </summary>
        private void BeginCloseTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.BeginClose");

                beginCloseAction();
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"BeginCloseTask: Failed with {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Invokes bringToFrontAction under a thread debug name and traces any exception it throws.
        /// </summary>
        private void BringToFrontTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.BringToFront");

                bringToFrontAction();
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"BringToFront: Failed with {e}");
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
                // The name is built with nameof and evaluates to
                // "SystemStartSequencerCallbackHandler.ResetWindowAttributes".
                ThreadManager.AddAndSetDebugName($"{nameof(SystemStartSequencerCallbackHandler)}.{nameof(ResetWindowAttributes)}");

                resetWindowAttributesAction();
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(ResetWindowAttributes)}: Failed with {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
    }
}
