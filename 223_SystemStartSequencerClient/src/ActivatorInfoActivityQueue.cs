/*
 * Receives callbacks from the start sequencer service and hands each one to the thread pool, so
 * the service's call returns without waiting on the work. Most callbacks forward to one of the
 * seven delegates given to the constructor; console replies, forced collection and endpoint
 * updates are handled here directly. Each public method sets a debug name on its thread, queues a
 * task and logs any exception, and the queued task repeats the naming and logging on the pool
 * thread. Total-progress updates are chained through one shared task under a lock so they run in
 * arrival order, while every other callback runs independently and may overlap or finish in any
 * order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading.Tasks;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.SystemStartSequencerService;

namespace SystemStartSequencerClient
{
    /// <summary>
    /// WCF does not marshal these callbacks to the synchronization context captured when the proxy
    /// was opened, so they arrive on service threads even if the proxy was created on a UI thread;
    /// any delegate that touches a window has to marshal itself.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    class ActivatorInfoActivityQueue : ISystemStartSequencerCallback
    {
        /// <summary>
        /// Shared by all instances; every failure below is traced here at Error level and then
        /// swallowed.
        /// </summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("SystemStartSequencerCallbackHandler");

        /// <summary>
        /// Each delegate is invoked on a pool thread, possibly at the same time as the others, and
        /// none is checked for null; a null delegate throws inside its task and the exception is
        /// only logged.
        /// </summary>
        private readonly Action closeAction;
        private readonly Action printStackTraceAction;
        private readonly Action beginCloseAction;
        private readonly Action<int> totalStartupProgressAction;
        private readonly Action<DetailedProgressEventArgs> detailedProgressAction;
        private readonly Action bringToFrontAction;
        private readonly Action resetWindowAttributesAction;

        /// <summary>
        /// Guards progressTask so two progress callbacks arriving together cannot both read the
        /// same tail and fork the chain.
        /// </summary>
        private readonly object progressLock = new object();
        /// <summary>
        /// Tail of the progress chain; null until the first TotalStartupProgress call and then
        /// replaced by the newest link on every call, never reset.
        /// </summary>
        private Task progressTask;

        public ActivatorInfoActivityQueue(Action onClose, Action onPrintStackTrace, Action onBeginClose, Action<int> onTotalStartupProgress, Action<DetailedProgressEventArgs> onDetailedProgress, Action onBringToFront, Action onResetWindowAttributes)
        {
            closeAction = onClose;
            printStackTraceAction = onPrintStackTrace;
            beginCloseAction = onBeginClose;
            totalStartupProgressAction = onTotalStartupProgress;
            detailedProgressAction = onDetailedProgress;
            bringToFrontAction = onBringToFront;
            resetWindowAttributesAction = onResetWindowAttributes;
        }

        /// <summary>
        /// Returns as soon as the work is queued. The catch here only sees failures in naming or
        /// scheduling, because exceptions from closeAction are handled inside CloseTask.
        /// </summary>
        public void Close()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Close");
                // The returned task is not kept or awaited, so the caller cannot tell when or
                // whether closeAction finished.
                Task.Run(CloseTask);
            }
            catch (Exception e)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Close: Failed with {0}", e);
            }
            finally
            {
                // Runs on every path, including failure, pairing with the AddAndSetDebugName call
                // above.
                ThreadManager.ClearDebugName();
            }
        }

        public void PrintStacktraceToLogfile()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.PrintStackTraceToLogfile");
                Task.Run(PrintStackTraceToLogfileTask);
            }
            catch (Exception e)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "PrintStackTraceToLogfile: Failed with {0}", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Body of the queued close work. It sets the debug name again on the pool thread and logs
        /// instead of rethrowing, so the task never ends faulted.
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
                Tracer.TraceEvent(TraceEventType.Error, 0, "CloseTask: Failed with {0}", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Same pattern as CloseTask for the stack-trace delegate.
        /// </summary>
        private void PrintStackTraceToLogfileTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.PrintStackTraceToLogfile");
                printStackTraceAction();
            }
            catch (Exception e)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "PrintStackTraceToLogfileTask: Failed with {0}", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// There is no ordering between this and Close: if both arrive back to back,
        /// beginCloseAction and closeAction may run in either order or overlap.
        /// </summary>
        public void BeginClose()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.BeginClose");
                Task.Run(BeginCloseTask);
            }
            catch (Exception e)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "BeginClose: Failed with {0}", e);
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
                beginCloseAction();
            }
            catch (Exception e)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "BeginCloseTask: Failed with {0}", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// The text is written to the console on a pool thread; a null text still prints, because
        /// string concatenation treats null as empty, giving "Reply: callback from server: .".
        /// </summary>
        public void Reply(string text)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Reply");
                Task.Run(() =>
                                {
                                    try
                                    {
                                        ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Reply");
                                        Console.WriteLine("Reply: callback from server: " + text + ".");
                                    }
                                    catch (Exception e)
                                    {
                                        Tracer.TraceEvent(TraceEventType.Error, 0, "ReplyTask: Failed with {0}", e);
                                    }
                                    finally
                                    {
                                        ThreadManager.ClearDebugName();
                                    }
                                });
            }
            catch(Exception e)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Reply: Failed with {0}", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Handled here directly, not through a delegate. The duration comes from two
        /// Environment.TickCount readings, e.g. 1000 before and 1250 after gives 250ms; unchecked
        /// int subtraction keeps the result right even if the counter wraps between the readings.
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
                                                Tracer.TraceEvent(TraceEventType.Error, 0, "ForceGarbageCollectionTask: Asked to force garbage collection.");
                                                int start = Environment.TickCount;
                                                PRIRORA.Diagnostics.GarbageTest.ForceGc2("System Start Sequencer", true);
                                                Tracer.TraceEvent(TraceEventType.Error, 0, "ForceGarbageCollectionTask: Garbage collection took {0}ms", Environment.TickCount - start);
                                            }
                                            catch (Exception e)
                                            {
                                                Tracer.TraceEvent(TraceEventType.Error, 0, "ForceGarbageCollectionTask: Failed with {0}", e);
                                            }
                                            finally
                                            {
                                                ThreadManager.ClearDebugName();
                                            }
                                        });
            }
            catch (Exception e)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "ForceGarbageCollection: Failed with {0}", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        #region netpack menu items
        /// <summary>
        /// Same queue-and-log pattern as the other window commands; the trace uses the method name
        /// as a format argument instead of spelling it into the message.
        /// </summary>
        public void ResetWindowAttributes()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.ResetWindowAttributes");
                Task.Run(ResetWindowAttributesTask);
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "{0}: Failed with {1}", "ResetWindowAttributes", ex);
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
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.ResetWindowAttributes");
                resetWindowAttributesAction();
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "{0}: Failed with {1}", "ResetWindowAttributes", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
        #endregion

        /// <summary>
        /// Runs synchronously on whichever pool thread executes its link in the progress chain.
        /// Swallowing exceptions here keeps each link from ending faulted, so a failing update
        /// leaves no faulted tasks in the chain.
        /// </summary>
        private void TotalStartupProgressAsync(int progressPercent)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.TotalStartupProgressAsync");
                totalStartupProgressAction(progressPercent);
            }
            catch (Exception e)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "TotalStartupProgressAsync: Failed with {0}", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Keeps progress updates in the order they arrive. For calls with 10, 40 and 70, the first
        /// starts a new task, 40 is continued after it and 70 after 40, so
        /// totalStartupProgressAction sees 10, 40, 70 even if the first update is slow. Each lambda
        /// captures its own progressPercent, so a later call cannot change an earlier value.
        /// </summary>
        public void TotalStartupProgress(int progressPercent)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.TotalStartupProgress");
                lock (progressLock)
                {
                    if (progressTask == null)
                    {
                        progressTask = Task.Run(() => TotalStartupProgressAsync(progressPercent));
                    }
                    else
                    {
                        // TaskScheduler.Default keeps the continuation on the thread pool rather
                        // than whatever scheduler is current on this service thread; with default
                        // options the continuation runs whether the previous link completed or
                        // faulted.
                        progressTask = progressTask.ContinueWith((_) => TotalStartupProgressAsync(progressPercent), TaskScheduler.Default);
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "TotalStartupProgress: Failed with {0}", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// The received list is passed on to the network database singleton as it is, with no copy
        /// and no null check here; any exception from that call is logged inside the task.
        /// </summary>
        public void InformLocalEndpoints(List<string> localEndpoints)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.InformLocalEndpoints");
                Task.Run(() =>
                                        {
                                            try
                                            {
                                                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.InformLocalEndpoints");
                                                NetworkDatabase.Instance.InformLocalEndpoints(localEndpoints);
                                            }
                                            catch (Exception e)
                                            {
                                                Tracer.TraceEvent(TraceEventType.Error, 0, "InformLocalEndpointsTask: Failed with {0}", e);
                                            }
                                            finally
                                            {
                                                ThreadManager.ClearDebugName();
                                            }
                                        });
            }
            catch (Exception e)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "InformLocalEndpoints: Failed with {0}", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Unlike total progress these updates are not chained, so two detailed updates sent close
        /// together can reach detailedProgressAction out of order or at the same time.
        /// </summary>
        public void DetailedProgress(DetailedProgressEventArgs detailedProgressEventArgs)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.DetailedProgress");
                Task.Run(() =>
                         {
                             try
                             {
                                 ThreadManager.AddAndSetDebugName("SSSCallbackHandler.DetailedProgress");
                                 detailedProgressAction(detailedProgressEventArgs);
                             }
                             catch (Exception e)
                             {
                                 Tracer.TraceEvent(TraceEventType.Error, 0, "DetailedProgressTask: Failed with {0}", e);
                             }
                             finally
                             {
                                 ThreadManager.ClearDebugName();
                             }
                         });
            }
            catch (Exception e)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "DetailedProgress: Failed with {0}", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Fire-and-forget like the others: the service is not told whether bringToFrontAction
        /// succeeded.
        /// </summary>
        public void BringToFront()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.BringToFront");
                Task.Run(BringToFrontTask);
            }
            catch (Exception e)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "BringToFront: Failed with {0}", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Runs the delegate on the pool thread; any exception is logged and swallowed, so the
        /// queued task never faults.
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
                Tracer.TraceEvent(TraceEventType.Error, 0, "BringToFront: Failed with {0}", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
    }
}
