using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ServiceModel;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.UtilsLib;

namespace SystemStartSequencerClient
{
    /// <summary>
    /// Handles streams of information that originate from callback requests of the system start sequencer server.
    /// </summary>
    /// <remarks>
    /// Callbacks have to fast return and to not block otherwise the server's mutex that is just protecting
    /// the binary search tree in which the callbacks are stored may block. It is even better to delegate
    /// the handling to a separate lightweight thread trying to do absolutely nothing in the callback class.
    /// </remarks>
    [CallbackBehavior(UseSynchronizationContext = false)]
    class WindowScopeDirectoryManager : ISystemStartSequencerCallback
    {
        /// <summary>
        /// Shared by all instances; every failure in this class is reported through it.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource traceSource =
            new PRIRORA.Severity.SeverityTraceSource("SystemStartSequencerCallbackHandler");

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="closeHandler">Delegate the handling of the system shutdown request.</param>
        /// <param name="printStackTraceHandler">Delegate the handling of the print stack trace to logfile request.</param>
        /// <param name="beginCloseHandler">Delegate the handling of the begin close request.</param>
        /// <param name="totalStartupProgressHandler">Delegate the handling of the total startup progress request.</param>
        /// <param name="detailedProgressHandler">Delegate the handling of the detailed progress request.</param>
        /// <param name="bringToFrontHandler">Delegate the handling of the bring to front request.</param>
        /// <param name="resetWindowAttributesHandler">Delegate the handling of the reset window attributes request.</param>
        public WindowScopeDirectoryManager(
            Action closeHandler,
            Action printStackTraceHandler,
            Action beginCloseHandler,
            Action<int> totalStartupProgressHandler,
            Action<DetailedProgressEventArgs> detailedProgressHandler,
            Action bringToFrontHandler,
            Action resetWindowAttributesHandler)
        {
            // Handlers are stored without null checks; a null one surfaces only as an exception
            // logged from its task.
            this.closeHandler = closeHandler;
            this.printStackTraceHandler = printStackTraceHandler;
            this.beginCloseHandler = beginCloseHandler;
            this.totalStartupProgressHandler = totalStartupProgressHandler;
            this.detailedProgressHandler = detailedProgressHandler;
            this.bringToFrontHandler = bringToFrontHandler;
            this.resetWindowAttributesHandler = resetWindowAttributesHandler;
        }

        /// <summary>
        /// Total startup progress set by the system start sequencer service or an empty task.
        /// </summary>
        private Task totalStartupProgressTask;

        /// <summary>
        /// The reference to the object to lock.
        /// </summary>
        private readonly System.Object totalStartupProgressTaskLock = new System.Object();

        #region Interface ISystemStartSequencerCallback

        /// <summary>
        /// Handles the reply from the system start sequencer service.
        /// </summary>
        /// <param name="reply">Reply text sent by the server.</param>
        public void Reply(string reply)
        {
            try
            {
                // Only the server-side text is written to the console; the callback itself returns
                // as soon as the task is queued.
                Task.Run(() =>
                    {
                        try
                        {
                            // Names the pool thread for diagnostics; the finally below clears it
                            // because pool threads are reused by unrelated work.
                            ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Reply");

                            Console.WriteLine("Reply: callback from server: " + reply + ".");
                        }
                        catch (Exception exception)
                        {
                            // Exceptions inside the task are logged here, since nothing observes
                            // this task and a fault would otherwise go unnoticed.
                            traceSource.TraceEvent(TraceEventType.Error, 0, String.Format("ReplyTask: Failed with {0}", exception));
                        }
                        finally
                        {
                            ThreadManager.ClearDebugName();
                        }
                    });
            }
            catch (Exception exception)
            {
                // Guards only the scheduling of the task, so the callback never throws back to the
                // server.
                traceSource.TraceEvent(TraceEventType.Error, 0, String.Format("Reply: Failed with {0}", exception));
            }
        }

        /// <summary>
        /// Handles the close request for the system start sequencer client. Asynchronous, do not use this to
        /// get signalled when the close has been completed.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Spawns a new thread to allow for an immediate return from this callback is essential
        /// since callbacks must not block to prevent the server from hanging.
        /// </para>
        /// </remarks>
        public void Close()
        {
            try
            {
                // The callback returns before the handler runs, so callers learn nothing about
                // completion of the close from this call.
                Task.Run(() => CloseTask());
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, String.Format("Close: Failed with {0}", exception));
            }
        }

        /// <summary>
        /// Handles the print stack trace to logfile request for the sequencer client.
        /// </summary>
        /// <remarks>
        /// Spawns a new thread to allow for an immediate return from this callback is essential
        /// since callbacks must not block to prevent the server from hanging.
        /// </remarks>
        public void PrintStacktraceToLogfile()
        {
            try
            {
                // Queued so the dump is taken on a pool thread while the callback returns at once.
                Task.Run(() => PrintStackTraceToLogfileTask());
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, String.Format("PrintStackTraceToLogfile: Failed with {0}", exception));
            }
        }

        /// <summary>
        /// Handles the begin close request for the system start sequencer client. Asynchronous, do not use this
        /// to get signalled when the close has been completed.
        /// </summary>
        /// <remarks>
        /// Spawns a new thread to allow for an immediate return from this callback is essential
        /// since callbacks must not block to prevent the server from hanging.
        /// </remarks>
        public void BeginClose()
        {
            try
            {
                // Like Close, completion of the begin-close handler is not reported back to the
                // server.
                Task.Run(() => BeginCloseTask());
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, String.Format("BeginClose: Failed with {0}", exception));
            }
        }

        /// <summary>
        /// Handles the force garbage collection request.
        /// </summary>
        public void ForceGarbageCollection()
        {
            try
            {
                Task.Run(() =>
                    {
                        try
                        {
                            ThreadManager.AddAndSetDebugName("SSSCallbackHandler.ForceGarbageCollection");

                            // Logged at Error level so the request and its duration appear even
                            // when lower severities are filtered out.
                            traceSource.TraceEvent(TraceEventType.Error, 0, "ForceGarbageCollectionTask: Asked to force garbage collection.");
                            // TickCount is a signed millisecond counter that wraps; the
                            // subtraction below still yields the elapsed time across one wrap
                            // because int arithmetic is unchecked by default.
                            int tickCount = Environment.TickCount;
                            
                            PRIRORA.Diagnostics.GarbageTest.ForceGc2(
                                "System Start Sequencer",
                                true);
                            // Elapsed milliseconds, e.g. start 1000 and end 1250 give 250.
                            int delta = Environment.TickCount - tickCount;
                            traceSource.TraceEvent(TraceEventType.Error, 0, "ForceGarbageCollectionTask: Garbage collection took {0}ms", delta);
                        }
                        catch (Exception exception)
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, String.Format("ForceGarbageCollectionTask: Failed with {0}", exception));
                        }
                        finally
                        {
                            ThreadManager.ClearDebugName();
                        }
                    });
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, String.Format("ForceGarbageCollection: Failed with {0}", exception));
            }
        }

        /// <summary>
        /// Handles the total startup progress request.
        /// </summary>
        /// <remarks>
        /// Spawns a new thread to allow for an immediate return from this callback is essential
        /// since callbacks must not block to prevent the server from hanging.
        /// </remarks>
        /// <param name="progressPercent">Progress in percent.</param>
        public void TotalStartupProgress(int progressPercent)
        {
            try
            {
                // Summarize all total startup progress tasks invoked by multiple instances of the SystemStartSequencerService.

                lock (totalStartupProgressTaskLock)
                {
                    // The first progress notification starts the chain; every later one is queued
                    // behind the previous task so handlers run one at a time in arrival order,
                    // e.g. 10, 40, 100 are reported as 10, 40, 100 even if the thread pool would
                    // otherwise reorder them.
                    if (totalStartupProgressTask == null)
                    {
                        // progressPercent is captured per call, so each queued task reports the
                        // value it was created with rather than the latest one.
                        totalStartupProgressTask = Task.Run(() => TotalStartupProgressTask(progressPercent));
                    }
                    else
                    {
                        // ContinueWith runs regardless of how the antecedent finished, so a
                        // failing handler never stalls later progress values;
                        // TaskScheduler.Default keeps the continuation off any ambient scheduler.
                        // The field always holds the tail of the chain, so it must be read and
                        // replaced under the lock or two callbacks could attach to the same
                        // antecedent and lose ordering.
                        totalStartupProgressTask = totalStartupProgressTask.ContinueWith((Task antecedent) => TotalStartupProgressTask(progressPercent),
                                                                                    TaskScheduler.Default);
                    }
                }
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, String.Format("TotalStartupProgress: Failed with {0}", exception));
            }
        }

        /// <summary>
        /// Handles the local endpoints request.
        /// </summary>
        /// <remarks>
        /// Spawns a new thread to allow for an immediate return from this callback is essential
        /// since callbacks must not block to prevent the server from hanging.
        /// </remarks>
        /// <param name="localEndpoints">List of local endpoints.</param>
        public void InformLocalEndpoints(List<string> localEndpoints)
        {
            try
            {
                Task.Run(() =>
                    {
                        try
                        {
                            ThreadManager.AddAndSetDebugName("SSSCallbackHandler.InformLocalEndpoints");

                            // The list reference is passed on as received; the task runs after the
                            // callback has returned.
                            PRIRORA.NetworkDatabaseLib.NetworkDatabase.Instance.InformLocalEndpoints(
                                localEndpoints);
                        }
                        catch (Exception exception)
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, String.Format("InformLocalEndpointsTask: Failed with {0}", exception));
                        }
                        finally
                        {
                            ThreadManager.ClearDebugName();
                        }
                    });
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, String.Format("InformLocalEndpoints: Failed with {0}", exception));
            }
        }

        /// <summary>
        /// Handles the detailed progress request.
        /// </summary>
        /// <remarks>
        /// Spawns a new thread to allow for an immediate return from this callback is essential
        /// since callbacks must not block to prevent the server from hanging.
        /// </remarks>
        /// <param name="detailedProgressEventArgs">Details of the progress.</param>
        public void DetailedProgress(DetailedProgressEventArgs detailedProgressEventArgs)
        {
            try
            {
                Task.Run(() =>
                    {
                        try
                        {
                            ThreadManager.AddAndSetDebugName("SSSCallbackHandler.DetailedProgress");

                            // The event args are handed to the handler on a pool thread, so the
                            // handler must not assume it runs on the thread that received the
                            // callback.
                            detailedProgressHandler(detailedProgressEventArgs);
                        }
                        catch (Exception exception)
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, String.Format("DetailedProgressTask: Failed with {0}", exception));
                        }
                        finally
                        {
                            ThreadManager.ClearDebugName();
                        }
                    });
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, String.Format("DetailedProgress: Failed with {0}", exception));
            }
        }

        /// <summary>
        /// Handles the bring to front request for the sequencer client.
        /// </summary>
        /// <remarks>
        /// Spawns a new thread to allow for an immediate return from this callback is essential
        /// since callbacks must not block to prevent the server from hanging.
        /// </remarks>
        public void BringToFront()
        {
            try
            {
                // Window handling is queued like the other requests; a handler that needs a UI
                // thread has to marshal there itself, since UseSynchronizationContext is false.
                Task.Run(() => BringToFrontTask());
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, String.Format("BringToFront: Failed with {0}", exception));
            }
        }

        /// <summary>
        /// Handles the reset window attributes request for the system start sequencer client.
        /// </summary>
        public void ResetWindowAttributes()
        {
            try
            {
                // Returns immediately; failures are only logged by ResetWindowAttributesTask.
                Task.Run(() => ResetWindowAttributesTask());
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, String.Format("{0}: Failed with {1}", "ResetWindowAttributes", exception));
            }
        }

        #endregion // Interface ISystemStartSequencerCallback

        #region Tasks

        /// <summary>
        /// Handles the shutdown request. 
        /// </summary>
        private void CloseTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Close");

                // Any exception from the handler is logged and swallowed, so a failing close
                // handler does not fault the task.
                closeHandler();
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, String.Format("CloseTask: Failed with {0}", exception));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Handles the print stack trace to logfile request. 
        /// </summary>
        private void PrintStackTraceToLogfileTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.PrintStackTraceToLogfile");

                // Runs on the pool thread that was named just above, so the dump includes this
                // thread under that name.
                printStackTraceHandler();
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, String.Format("PrintStackTraceToLogfileTask: Failed with {0}", exception));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Handles the begin close request. 
        /// </summary>
        private void BeginCloseTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.BeginClose");

                // Runs independently of CloseTask; with both requests queued, their handlers may
                // overlap or run in either order.
                beginCloseHandler();
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, String.Format("BeginCloseTask: Failed with {0}", exception));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Handles the bring to front request.
        /// </summary>
        private void BringToFrontTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.BringToFront");

                // The log text below reuses the callback name "BringToFront", so both scheduling
                // and handler failures appear under it.
                bringToFrontHandler();
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, String.Format("BringToFront: Failed with {0}", exception));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Handles the reset window attributes request.
        /// </summary>
        private void ResetWindowAttributesTask()
        {
            try
            {
                // The debug name here uses the long class-style prefix, unlike the
                // "SSSCallbackHandler" prefix elsewhere, which matters when filtering thread
                // names.
                ThreadManager.AddAndSetDebugName("SystemStartSequencerCallbackHandler.ResetWindowAttributes");

                resetWindowAttributesHandler();
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, String.Format("{0}: Failed with {1}", "ResetWindowAttributes", exception));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Handles the total startup progress request. 
        /// </summary>
        /// <param name="progressPercent">Progress in percent.</param>
        private void TotalStartupProgressTask(int progressPercent)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.TotalStartupProgressAsync");

                // Each call waits for the previous one through the continuation chain, so a slow
                // handler delays all later progress values rather than dropping them.
                totalStartupProgressHandler(progressPercent);
            }
            catch (Exception exception)
            {
                // Swallowing the exception keeps the task completed normally, which the
                // continuation chain relies on for predictable behaviour.
                traceSource.TraceEvent(TraceEventType.Error, 0, String.Format("TotalStartupProgressAsync: Failed with {0}", exception));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        #endregion // Tasks

        #region Delegates

        /// <summary>
        /// Set once in the constructor and read from pool threads, which readonly makes safe to
        /// share without locking.
        /// </summary>
        readonly Action closeHandler;
        readonly Action printStackTraceHandler;
        readonly Action beginCloseHandler;
        readonly Action<int> totalStartupProgressHandler;
        readonly Action<DetailedProgressEventArgs> detailedProgressHandler;
        readonly Action bringToFrontHandler;
        readonly Action resetWindowAttributesHandler;

        #endregion // Delegates
    }
}
