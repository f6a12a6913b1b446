/*
 * Acts as the client side of the WCF duplex callback contract ISystemStartSequencerCallback. Each
 * callback from the service is queued on the thread pool, so the service's call returns at once,
 * and the queued work runs one of the seven delegates given to the constructor, or writes to the
 * console, forces a garbage collection, or passes endpoints to the NetworkDatabase singleton.
 * Every queued body names its thread through ThreadManager, clears the name in finally, and logs
 * any exception to the shared trace source instead of letting it escape. Total startup progress is
 * the one ordered path: its updates are chained on a single task under a lock so they run in
 * arrival order, while all other callbacks may run concurrently in any order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading.Tasks;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SystemStartSequencerClient
{
    /// <summary>
    /// Callback operations are not marshalled onto the synchronization context that was current
    /// when the channel was opened, so they run on WCF threads and do not wait for that context's
    /// thread to be free.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    internal class ReferenceSiteDatabaseEditor : ISystemStartSequencerCallback
    {
      
        /// <summary>
        /// Each delegate is invoked on a thread-pool thread, never on the thread that built this
        /// object, so targets must be able to run off that thread and alongside one another.
        /// </summary>
        readonly Action closeAction;
        readonly Action printStacktraceAction;
        readonly Action beginCloseAction;
        readonly Action<int> totalStartupProgressAction;
        readonly Action<DetailedProgressEventArgs> detailedProgressAction;
        readonly Action bringToFrontAction;
        readonly Action resetWindowAttributesAction;

        /// <summary>
        /// Tail of the chain of progress updates. It stays null until the first
        /// TotalStartupProgress call, and it is only read or replaced while progressLock is held.
        /// </summary>
        Task progressTask;
        readonly object progressLock = new object();
       

        /// <summary>
        /// Parameters map by position, not by name: the first becomes the close action, the second
        /// the stack-trace action, then begin-close, total progress, detailed progress,
        /// bring-to-front and reset-window-attributes. Nothing is checked for null here; a null
        /// delegate only fails later inside its task, where the exception is caught and logged.
        /// </summary>
        public ReferenceSiteDatabaseEditor(Action outputID, Action firstLog, Action timerHandle, Action<int> namesInstance,
                                              Action<DetailedProgressEventArgs> variableHandle, Action idAvailable,
                                              Action addressAvailable)
        {
            this.closeAction = outputID;
            this.printStacktraceAction = firstLog;
            this.beginCloseAction = timerHandle;
            this.totalStartupProgressAction = namesInstance;
            this.detailedProgressAction = variableHandle;
            this.bringToFrontAction = idAvailable;
            resetWindowAttributesAction = addressAvailable;

        }

        /// <summary>
        /// Static, so every instance writes to the same trace source.
        /// </summary>
        static readonly SeverityTraceSource trace = new SeverityTraceSource("SystemStartSequencerCallbackHandler");


        public void Reply(string appName)
        {
            try
            {
                // Task.Run returns without waiting and the returned task is discarded. This catch
                // only sees a failure to schedule the work, and ReplyTask handles its own
                // exceptions.
                Task.Run(() => ReplyTask(appName));
            }
            catch (Exception exception)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Reply: Failed with {0}", exception);
            }
        }


        public void Close()
        {
            try
            {
                Task.Run(CloseTask);
            }
            catch (Exception exception)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Close: Failed with {0}", exception);
            }
        }


        public void PrintStacktraceToLogfile()
        {
            try
            {
                Task.Run(PrintStackTraceToLogfileTask);
            }
            catch (Exception exception)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "PrintStackTraceToLogfile: Failed with {0}", exception);
            }
        }


        public void BeginClose()
        {
            try
            {
                Task.Run(BeginCloseTask);
            }
            catch (Exception exception)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "BeginClose: Failed with {0}", exception);
            }
        }


        public void ForceGarbageCollection()
        {
            try
            {
                // The returned task is discarded here too, so the inner catch is the only place an
                // exception from the collection gets recorded.
                Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("SSSCallbackHandler.ForceGarbageCollection");
                        trace.TraceEvent(TraceEventType.Error, 0, "ForceGarbageCollectionTask: Asked to force garbage collection.");
                        // TickCount is in milliseconds, so the later difference is the elapsed
                        // time. For example, a start of 1000 and an end of 1250 logs 250ms.
                        // Unchecked int subtraction keeps the result right even if the counter
                        // wraps in between.
                        int tickCount = Environment.TickCount;
                        PRIRORA.Diagnostics.GarbageTest.ForceGc2("System Start Sequencer", true);
                        trace.TraceEvent(TraceEventType.Error, 0, "ForceGarbageCollectionTask: Garbage collection took {0}ms", Environment.TickCount - tickCount);
                    }
                    catch (Exception exception)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "ForceGarbageCollectionTask: Failed with {0}", exception);
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception exception)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ForceGarbageCollection: Failed with {0}", exception);
            }
        }


        //Async callbackfunktionen som körs i trådpoolen
        void TotalStartupProgressAsync(int progressPercent)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.TotalStartupProgressAsync");
                // Runs on a pool thread, either as the first task or as a continuation of the
                // previous update.
                totalStartupProgressAction(progressPercent);
            }
            catch (Exception exception)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "TotalStartupProgressAsync: Failed with {0}", exception);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }


        /// <summary>
        /// Updates arriving close together, such as 10, 20 and 30, run as 10, then 20 after 10 has
        /// finished, then 30 after 20, so the receiver never sees an older percentage after a newer
        /// one. ContinueWith runs the next step however the previous one ended, so one failed
        /// update does not stop later ones. Each lambda captures its own progressPercent.
        /// </summary>
        public void TotalStartupProgress(int progressPercent)
        {
            try
            {
                lock (progressLock)
                {
                    // The lock makes reading and replacing progressTask one step. Without it, two
                    // concurrent calls could both chain onto the same antecedent and then run in
                    // either order.
                    if (progressTask == null)
                        progressTask = Task.Run(() => TotalStartupProgressAsync(progressPercent));
                    else
                        progressTask = progressTask.ContinueWith(previous => TotalStartupProgressAsync(progressPercent), TaskScheduler.Default);
                }
            }
            catch (Exception exception)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "TotalStartupProgress: Failed with {0}", exception);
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
                        // The list passed in by the service is handed straight to the singleton
                        // from a pool thread.
                        NetworkDatabase.Instance.InformLocalEndpoints(localEndpoints);
                    }
                    catch (Exception exception)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "InformLocalEndpointsTask: Failed with {0}", exception);
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception exception)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "InformLocalEndpoints: Failed with {0}", exception);
            }
        }


        /// <summary>
        /// Unlike total progress, these updates are not chained, so two detailed updates can run at
        /// the same time or finish out of order.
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
                        // The event args object from the callback is passed unchanged to the
                        // delegate.
                        detailedProgressAction(detailedProgressEventArgs);
                    }
                    catch (Exception exception)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "DetailedProgressTask: Failed with {0}", exception);
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception exception)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "DetailedProgress: Failed with {0}", exception);
            }
        }


        public void BringToFront()
        {
            try
            {
                Task.Run(BringToFrontTask);
            }
            catch (Exception exception)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "BringToFront: Failed with {0}", exception);
            }
        }


        public void ResetWindowAttributes()
        {
            try
            {
                Task.Run(ResetWindowAttributesTask);
            }
            catch (Exception exception)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "{0}: Failed with {1}", "ResetWindowAttributes", exception);
            }
        }
        /// <summary>
        /// Only writes the application name to the console. It is the one callback body that calls
        /// no delegate.
        /// </summary>
        void ReplyTask(string appName)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Reply");
                Console.WriteLine("Reply: callback from server: " + appName + ".");
            }
            catch (Exception exception)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ReplyTask: Failed with {0}", exception);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Runs the close delegate given as the constructor's first parameter.
        /// </summary>
        void CloseTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Close");
                closeAction();
            }
            catch (Exception exception)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "CloseTask: Failed with {0}", exception);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Runs the delegate given as the constructor's second parameter.
        /// </summary>
        void PrintStackTraceToLogfileTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.PrintStackTraceToLogfile");
                printStacktraceAction();
            }
            catch (Exception exception)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "PrintStackTraceToLogfileTask: Failed with {0}", exception);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Runs the delegate given as the constructor's third parameter. BeginClose and Close are
        /// separate callbacks and this class puts no order between them.
        /// </summary>
        void BeginCloseTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.BeginClose");
                beginCloseAction();
            }
            catch (Exception exception)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "BeginCloseTask: Failed with {0}", exception);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Its log text reuses the outer method's name "BringToFront" rather than a "Task" suffix,
        /// so both failure paths log under the same label.
        /// </summary>
        void BringToFrontTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.BringToFront");
                bringToFrontAction();
            }
            catch (Exception exception)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "BringToFront: Failed with {0}", exception);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        void ResetWindowAttributesTask()
        {
            try
            {
                // This debug name uses the full handler name instead of the short
                // SSSCallbackHandler prefix used by the other bodies, so searches on thread names
                // need both forms.
                ThreadManager.AddAndSetDebugName("SystemStartSequencerCallbackHandler.ResetWindowAttributes");
                resetWindowAttributesAction();
            }
            catch (Exception exception)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "{0}: Failed with {1}", "ResetWindowAttributes", exception);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
    }
}
