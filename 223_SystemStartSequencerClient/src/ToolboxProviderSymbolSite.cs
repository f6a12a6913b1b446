/*
 * Receives callbacks from a duplex WCF service and hands each one to a thread-pool task, so the
 * incoming call returns without waiting for the client-side work. Most callbacks forward to one of
 * the delegates given to the constructor; Reply, ForceGarbageCollection and InformLocalEndpoints
 * do their work inline in the task. Total startup progress calls are chained onto one shared task
 * under a lock, so the progress delegate sees percentages in arrival order; the other callbacks
 * have no ordering among themselves. Each entry point and each task sets a thread debug name on
 * entry and clears it in finally, and exceptions are logged rather than passed back to the caller.
 */
using PRIRORA.Diagnostics;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading.Tasks;

namespace SystemStartSequencerClient
{
    /// <summary>
    /// Handler for callbacks from SSS server.
    /// Each callback is run in a task; startup progress callbacks are run in the order they arrive.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    internal class ToolboxProviderSymbolSite : ISystemStartSequencerCallback
    {
        /// <summary>
        /// Shared by all instances; every caught failure and both garbage-collection messages are
        /// written here at Error level.
        /// </summary>
        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("SystemStartSequencerCallbackHandler");
        /// <summary>
        /// Delegates are stored as given with no null check; a null one throws
        /// NullReferenceException inside its task, where the task's catch logs it.
        /// </summary>
        private readonly Action closeAction;
        private readonly Action printStackTraceAction;
        private readonly Action beginCloseAction;
        private readonly Action<int> totalStartupProgressAction;
        private readonly Action<DetailedProgressEventArgs> detailedProgressAction;
        private readonly Action bringToFrontAction;
        private readonly Action resetWindowAttributesAction;

        /// <summary>
        /// Guards progressTask so that concurrent TotalStartupProgress calls extend a single chain
        /// instead of each replacing the tail.
        /// </summary>
        private readonly object progressLock = new object();

        /// <summary>
        /// Only stores the delegates; none of them is invoked until a matching callback arrives.
        /// </summary>
        public ToolboxProviderSymbolSite(Action closeAction, Action printStackTraceAction, Action beginCloseAction,
            Action<int> totalStartupProgressAction, Action<DetailedProgressEventArgs> detailedProgressAction,
            Action bringToFrontAction, Action resetWindowAttributesAction)
        {
            this.closeAction = closeAction;
            this.printStackTraceAction = printStackTraceAction;
            this.beginCloseAction = beginCloseAction;
            this.totalStartupProgressAction = totalStartupProgressAction;
            this.detailedProgressAction = detailedProgressAction;
            this.bringToFrontAction = bringToFrontAction;
            this.resetWindowAttributesAction = resetWindowAttributesAction;
        }

        /// <summary>
        /// Callback indicating message reply from server.
        /// </summary>
        public void Reply(string appName)
        {
            // The outer try covers only queuing the task; an exception inside the task never
            // reaches this catch, which is why the task body has its own try.
            try
            {
                // Names the callback thread only while the task is queued; the finally clears it
                // right after Task.Run returns, and the task sets the same name again on its own
                // pool thread.
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Reply");

                Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Reply");
                        Console.WriteLine($"Reply: callback from server: {appName}.");
                    }
                    catch (Exception ex)
                    {
                        Logger.TraceEvent(TraceEventType.Error, 0, $"ReplyTask: Failed with {ex}");
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });              
            }
            catch (Exception ex)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, $"Reply: Failed with {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Close callback from server.
        /// </summary>
        public void Close()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Close");

                // closeAction runs on a pool thread, so the server's Close call returns before the
                // client has acted on it.
                Task.Run(() => { CloseTask(); });
            }
            catch (Exception ex)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, $"Close: Failed with {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }      
        }

        /// <summary>
        /// Print client stack trace to logfile. 
        /// </summary>
        public void PrintStacktraceToLogfile()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.PrintStackTraceToLogfile");

                Task.Run(() => { PrintStackTraceToLogfileTask(); });
            }
            catch (Exception ex)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, $"PrintStackTraceToLogfile: Failed with {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Begin close callback from server.
        /// </summary>
        public void BeginClose()
        {
            // Queued independently of Close, so if BeginClose and Close arrive back to back, their
            // delegates may run concurrently or in either order.
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.BeginClose");

                Task.Run(() => { BeginCloseTask(); });
            }
            catch (Exception ex)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, $"BeginClose: Failed with {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Force garbage collection. 
        /// </summary>
        public void ForceGarbageCollection()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.ForceGarbageCollection");

                Task.Run(() => 
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("SSSCallbackHandler.ForceGarbageCollection");

                        // The request and its duration are traced at Error level, the same level
                        // as the failures.
                        Logger.TraceEvent(TraceEventType.Error, 0, $"ForceGarbageCollectionTask: Asked to force garbage collection.");

                        // TickCount is an int millisecond counter that wraps; in the default
                        // unchecked context the subtraction still gives the right interval, e.g.
                        // start 2147483600 and end -2147483596 after wrapping gives 100.
                        int startTime = Environment.TickCount;
                        GarbageTest.ForceGc2("System Start Sequencer", true);
                        Logger.TraceEvent(TraceEventType.Error, 0, $"ForceGarbageCollectionTask: Garbage collection took {Environment.TickCount - startTime}ms");
                    }
                    catch (Exception ex)
                    {
                        Logger.TraceEvent(TraceEventType.Error, 0, $"ForceGarbageCollectionTask: Failed with {ex}");
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                }); 
            }
            catch (Exception ex)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, $"ForceGarbageCollection: Failed with {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Body of one link in the progress chain; catching here keeps a delegate failure logged
        /// instead of hidden in a faulted task, and ContinueWith with no options runs the next link
        /// either way.
        /// </summary>
        private void TotalStartupProgressAsync(int progressPercent)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.TotalStartupProgressAsync");

                totalStartupProgressAction(progressPercent);
            }
            catch (Exception ex)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, $"TotalStartupProgressAsync: Failed with {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Tail of the progress chain; null until the first progress call, then always the most
        /// recently queued link, and it is never reset.
        /// </summary>
        private Task progressTask;
        public void TotalStartupProgress(int progressPercent)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.TotalStartupProgress");

                lock (progressLock)
                {
                    // The first call starts the chain with Task.Run; each later call appends a
                    // continuation to the current tail and makes it the new tail. Calls with 10,
                    // 40 and 70 give Task.Run(10), then ContinueWith(40), then ContinueWith(70),
                    // so the delegate sees 10, 40, 70 even if handling 10 is slow.
                    if (progressTask == null)
                    {
                        progressTask = Task.Run(() => { TotalStartupProgressAsync(progressPercent); });
                    }
                    else
                    {
                        // TaskScheduler.Default puts the continuation on the thread pool instead
                        // of TaskScheduler.Current of the calling thread. The lambda captures this
                        // call's progressPercent and ignores the outcome of the previous link.
                        progressTask = progressTask.ContinueWith(task => { TotalStartupProgressAsync(progressPercent); }, TaskScheduler.Default);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, $"TotalStartupProgress: Failed with {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        public void InformLocalEndpoints(List<string> localEndpoints)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.InformLocalEndpoints");

                // Runs with no ordering relative to other callbacks, so the database may be
                // updated after later callbacks have already been handled.
                Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("SSSCallbackHandler.InformLocalEndpoints");

                        // Passes the list reference received in the callback straight to the
                        // network database singleton.
                        NetworkDatabase.Instance.InformLocalEndpoints(localEndpoints);
                    }
                    catch (Exception ex)
                    {
                        Logger.TraceEvent(TraceEventType.Error, 0, $"InformLocalEndpointsTask: Failed with {ex}");
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, $"InformLocalEndpoints: Failed with {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        public void DetailedProgress(DetailedProgressEventArgs detailedProgressEventArgs)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.DetailedProgress");

                // Unlike total progress, each detailed update gets its own Task.Run, so two
                // updates may reach the delegate concurrently or out of order.
                Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("SSSCallbackHandler.DetailedProgress");

                        detailedProgressAction(detailedProgressEventArgs);
                    }
                    catch (Exception ex)
                    {
                        Logger.TraceEvent(TraceEventType.Error, 0, $"DetailedProgressTask: Failed with {ex}");
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, $"DetailedProgress: Failed with {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Same queue-and-return pattern as Close; bringToFrontAction runs later on a pool thread.
        /// </summary>
        public void BringToFront()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.BringToFront");

                Task.Run(() => { BringToFrontTask(); });
            }
            catch (Exception ex)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, $"BringToFront: Failed with {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        public void ResetWindowAttributes()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.ResetWindowAttributes");

                Task.Run(() => { ResetWindowAttributesTask(); });
            }
            catch (Exception ex)
            {
                // nameof(this.ResetWindowAttributes) evaluates to the plain method name, so the
                // log text matches the other entry points' style.
                Logger.TraceEvent(TraceEventType.Error, 0, $"{nameof(this.ResetWindowAttributes)}: Failed with {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Pool-thread body for Close: it names its own thread, because the name set by the entry
        /// point has already been cleared on another thread, then runs the delegate and logs any
        /// exception.
        /// </summary>
        private void CloseTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Close");

                closeAction();
            }
            catch (Exception ex)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, $"CloseTask: Failed with {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Pool-thread body for PrintStacktraceToLogfile; what is written, and where, is decided
        /// entirely by printStackTraceAction.
        /// </summary>
        private void PrintStackTraceToLogfileTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.PrintStackTraceToLogfile");

                printStackTraceAction();
            }
            catch (Exception ex)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, $"PrintStackTraceToLogfileTask: Failed with {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Pool-thread body for BeginClose, following the same name, call, log and clear steps as
        /// CloseTask.
        /// </summary>
        private void BeginCloseTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.BeginClose");

                beginCloseAction();
            }
            catch (Exception ex)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, $"BeginCloseTask: Failed with {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Pool-thread body for BringToFront; its failure message uses the same prefix as the entry
        /// point's.
        /// </summary>
        private void BringToFrontTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.BringToFront");

                bringToFrontAction();
            }
            catch (Exception ex)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, $"BringToFront: Failed with {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Pool-thread body for ResetWindowAttributes; a failure is logged under the public
        /// method's name.
        /// </summary>
        private void ResetWindowAttributesTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.ResetWindowAttributes");

                resetWindowAttributesAction();
            }
            catch (Exception ex)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, $"{nameof(ResetWindowAttributes)}: Failed with {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
    }
}
