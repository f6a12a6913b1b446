/*
 * Receives callbacks from the system start sequencer service through its WCF callback contract and
 * passes each one to a thread-pool task, so the service call returns right away. The owner
 * supplies seven delegates at construction. Each public callback schedules a matching worker,
 * either a private Do method or an inline lambda. The worker sets a debug name for the thread,
 * calls the delegate or library method, logs any exception through the shared static trace source
 * and then clears the name. Total startup progress is the only callback whose tasks are chained
 * under a lock, so its percentages reach the handler in arrival order. All other callbacks may run
 * concurrently and in any order.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRIRORA.Severity;
using Srv = PRIRORA.SystemStartSequencerService;

namespace SystemStartSequencerClient
{
    /// <summary>
    /// With UseSynchronizationContext off, WCF does not post callbacks to a synchronization context
    /// captured when the proxy was created, and the Task.Run calls below move the work onto pool
    /// threads as well, so the delegates never run on a UI thread.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    internal class ComponentContextMethodTree : Srv.ISystemStartSequencerCallback
    {
        /// <summary>
        /// The delegates are stored unchecked; a null one only surfaces as a NullReferenceException
        /// inside its worker, which is caught and logged.
        /// </summary>
        private readonly System.Action m_closeHandler;
        private readonly System.Action m_printStacktraceHandler;
        private readonly System.Action m_beginCloseHandler;
        private readonly System.Action<int> m_totalStartupProgressHandler;
        private readonly System.Action<Srv.DetailedProgressEventArgs> m_detailedProgressHandler;
        private readonly System.Action m_bringToFrontHandler;
        private readonly System.Action m_resetWindowAttrHandler;
        /// <summary>
        /// Static, so every instance writes to the same source; all failures go out at Error level
        /// with event id 0.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("SystemStartSequencerCallbackHandler");
        /// <summary>
        /// Guards m_totalStartupProgressTask, which always holds the tail of the progress chain
        /// once the first progress callback has arrived.
        /// </summary>
        private readonly object mLock = new object();
        private Task m_totalStartupProgressTask;
        public ComponentContextMethodTree(System.Action closeHandler, System.Action printStacktraceHandler, System.Action beginCloseHandler, System.Action<int> totalStartupProgressHandler, System.Action<Srv.DetailedProgressEventArgs> detailedProgressHandler, System.Action bringToFrontHandler, System.Action resetWindowAttrHandler)
        {
            m_closeHandler = closeHandler;
            m_printStacktraceHandler = printStacktraceHandler;
            m_beginCloseHandler = beginCloseHandler;
            m_totalStartupProgressHandler = totalStartupProgressHandler;
            m_detailedProgressHandler = detailedProgressHandler;
            m_bringToFrontHandler = bringToFrontHandler;
            m_resetWindowAttrHandler = resetWindowAttrHandler;
        }

        /// <summary>
        /// The catch here covers only a failure to schedule the task; exceptions thrown while the
        /// work runs are handled inside DoReply.
        /// </summary>
        public void Reply(string appName)
        {
            try
            {
                Task.Run(() => DoReply(appName));
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"Reply: Failed with {e}");
            }
        }

        public void Close()
        {
            try
            {
                Task.Run(DoClose);
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"Close: Failed with {e}");
            }
        }

        public void PrintStacktraceToLogfile()
        {
            try
            {
                Task.Run(DoPrintStacktraceToLogfile);
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"PrintStackTraceToLogfile: Failed with {e}");
            }
        }

        public void BeginClose()
        {
            try
            {
                Task.Run(DoBeginClose);
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"BeginClose: Failed with {e}");
            }
        }

        public void ForceGarbageCollection()
        {
            try
            {
                // The inner try sits inside the task because the outer catch has already returned
                // by the time the task body runs.
                Task.Run(()=> {
                    try
                    {
                        PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName("SSSCallbackHandler.ForceGarbageCollection");
                        s_trace.TraceEvent(TraceEventType.Error, 0, "ForceGarbageCollectionTask: Asked to force garbage collection.");
                        // TickCount counts milliseconds, and unchecked int subtraction gives the
                        // right elapsed time even across its wraparound, as long as the interval
                        // stays under about 24.9 days.
                        var t = Environment.TickCount;
                        PRIRORA.Diagnostics.GarbageTest.ForceGc2("System Start Sequencer", true);
                        s_trace.TraceEvent(TraceEventType.Error, 0, $"ForceGarbageCollectionTask: Garbage collection took {Environment.TickCount - t}ms");
                    }
                    catch (Exception e)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, $"ForceGarbageCollectionTask: Failed with {e}");
                    }
                    finally
                    {
                        // Runs in finally so the name is cleared even when the collection throws,
                        // before the pool thread is reused.
                        PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"ForceGarbageCollection: Failed with {e}");
            }
        }

        /// <summary>
        /// It swallows every exception, so each link in the progress chain ends normally and no
        /// faulted task is left unobserved.
        /// </summary>
        private void TotalStartupProgressAsync(int progressPercent)
        {
            try
            {
                PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName("SSSCallbackHandler.TotalStartupProgressAsync");

                m_totalStartupProgressHandler(progressPercent);
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"TotalStartupProgressAsync: Failed with {e}");
            }
            finally
            {
                PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Example: calls with 10, 20 and 30 arrive. The first starts a Task.Run for 10, the second
        /// chains 20 to run after it, and the third chains 30 after 20, so the handler sees 10, 20,
        /// 30 even when the calls overlap.
        /// </summary>
        public void TotalStartupProgress(int progressPercent)
        {
            try
            {
                // Reading and replacing the tail must be atomic; without the lock two parallel
                // calls could both chain to the same tail, and their handlers could then run
                // concurrently and out of order.
                lock(mLock)
                {
                    if (m_totalStartupProgressTask == null)
                    {
                        m_totalStartupProgressTask = Task.Run(
                            () => TotalStartupProgressAsync(progressPercent));
                    }
                    else
                    {
                        // ContinueWith with default options runs whatever the antecedent's
                        // outcome. Passing TaskScheduler.Default keeps the continuation on the
                        // thread pool instead of TaskScheduler.Current, which may be a custom
                        // scheduler when this is called from inside a task. The chain is never
                        // reset, so only the latest continuation stays referenced.
                        m_totalStartupProgressTask = m_totalStartupProgressTask.ContinueWith(
                            (t) => TotalStartupProgressAsync(progressPercent),
                            TaskScheduler.Default);	// just in case current one is faster...TotalStartupProgress might be called in parallel...
                    }
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"TotalStartupProgress: Failed with {e}");
            }
        }

        /// <summary>
        /// The lambda captures the list reference, not a copy, so the network database sees
        /// whatever the list holds when the task runs.
        /// </summary>
        public void InformLocalEndpoints(List<string> localEndpoints)
        {
            try
            {
                Task.Run(()=> {
                    try
                    {
                        PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName("SSSCallbackHandler.InformLocalEndpoints");
                        // Runs on a pool thread, so calls to the singleton from separate callbacks
                        // can overlap.
                        PRIRORA.NetworkDatabaseLib.NetworkDatabase.Instance.InformLocalEndpoints(localEndpoints);
                    }
                    catch (Exception e)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, $"InformLocalEndpointsTask: Failed with {e}");
                    }
                    finally
                    {
                        PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"InformLocalEndpoints: Failed with {e}");
            }
        }

        /// <summary>
        /// Unlike total progress, these tasks are not chained, so two detailed updates can reach
        /// the handler at the same time or in reverse order.
        /// </summary>
        public void DetailedProgress(Srv.DetailedProgressEventArgs detailedProgressEventArgs)
        {
            try
            {
                Task.Run(()=> {
                    try
                    {
                        PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName("SSSCallbackHandler.DetailedProgress");
                        m_detailedProgressHandler(detailedProgressEventArgs);
                    }
                    catch (Exception e)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, $"DetailedProgressTask: Failed with {e}");
                    }
                    finally
                    {
                        PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"DetailedProgress: Failed with {e}");
            }
        }

        public void BringToFront()
        {
            try
            {
                Task.Run(DoBringToFront);
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"BringToFront: Failed with {e}");
            }
        }

        public void ResetWindowAttributes()
        {
            try
            {
                Task.Run(DoResetWindowAttributes);
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(ResetWindowAttributes)}: Failed with {e}");
            }
        }

        /// <summary>
        /// The only worker that calls no delegate; it just echoes the application name to the
        /// console.
        /// </summary>
        private void DoReply(string appName)
        {
            try
            {
                PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Reply");
                Console.WriteLine($"Reply: callback from server: {appName}.");
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"ReplyTask: Failed with {e}");
            }
            finally
            {
                PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Close and BeginClose are scheduled independently, so if both arrive close together
        /// nothing guarantees that BeginClose's handler runs first.
        /// </summary>
        private void DoClose()
        {
            try
            {
                PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Close");
                m_closeHandler();
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"CloseTask: Failed with {e}");
            }
            finally
            {
                PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
            }
        }

        private void DoPrintStacktraceToLogfile()
        {
            try
            {
                PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName("SSSCallbackHandler.PrintStackTraceToLogfile");
                m_printStacktraceHandler();
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"PrintStackTraceToLogfileTask: Failed with {e}");
            }
            finally
            {
                PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
            }
        }

        private void DoBeginClose()
        {
            try
            {
                PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName("SSSCallbackHandler.BeginClose");
                m_beginCloseHandler();
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"BeginCloseTask: Failed with {e}");
            }
            finally
            {
                PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// The failure text here reuses the BringToFront prefix without the Task suffix that the
        /// other workers add.
        /// </summary>
        private void DoBringToFront()
        {
            try
            {
                PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName("SSSCallbackHandler.BringToFront");
                m_bringToFrontHandler();
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"BringToFront: Failed with {e}");
            }
            finally
            {
                PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
            }
        }

        private void DoResetWindowAttributes()
        {
            try
            {
                // This debug name starts with the full handler name, not the SSSCallbackHandler
                // prefix the other workers use, so a search by that prefix will not find it.
                PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName("SystemStartSequencerCallbackHandler.ResetWindowAttributes");
                m_resetWindowAttrHandler();
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"{nameof(ResetWindowAttributes)}: Failed with {e}");
            }
            finally
            {
                PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
            }
        }
    }
}
