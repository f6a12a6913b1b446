/*
 * Receives duplex callbacks from the start sequencer service and passes each one to a delegate
 * that the owner supplied at construction. Each public callback queues its work with Task.Run and
 * returns at once, so the service's call does not wait for the client's handler. Each queued body
 * tags its thread with a debug name through ThreadManager, runs its handler, logs any exception to
 * one shared trace source, and clears the name in a finally block. Only the total-progress
 * callbacks are chained through one task under a lock, so they run one at a time in the order they
 * took the lock; all other callbacks may run at the same time as each other.
 */
namespace SystemStartSequencerClient
{
    using PRIRORA.SystemStartSequencerService;
    using System;
    using System.Diagnostics;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// With UseSynchronizationContext set to false, WCF does not post callbacks to the
    /// synchronization context that was captured when the channel opened. The work is then moved to
    /// the thread pool anyway, so every delegate runs on a pool thread and must marshal to a UI
    /// thread itself if it needs one.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    class TreeNodeDictionaryEditorSerializer : ISystemStartSequencerCallback
    {
        /// <summary>
        /// The seven delegates are stored exactly as passed. None is checked for null, so a null
        /// handler only shows up as a NullReferenceException that the matching task body catches
        /// and logs.
        /// </summary>
        private readonly Action closeAction;
        /// <summary>
        /// Guards every read and replacement of progressTask, so each progress callback sees the
        /// tail that the previous one left.
        /// </summary>
        private readonly object progressLock = new object();
        /// <summary>
        /// The last task in the progress chain; it is null until the first TotalStartupProgress
        /// call and is never set back to null.
        /// </summary>
        private Task progressTask;

        private readonly Action printStacktraceAction;
        private readonly Action beginCloseAction;
        private readonly Action<int> totalStartupProgressAction;
        private readonly Action<DetailedProgressEventArgs> detailedProgressAction;
        private readonly Action bringToFrontAction;
        private readonly Action resetWindowAttributesAction;

        public TreeNodeDictionaryEditorSerializer(Action close,
            Action printStacktrace,
            Action beginClose,
            Action<int> totalStartupProgress,
            Action<DetailedProgressEventArgs> detailedProgress,
            Action bringToFront,
            Action resetWindowAttributes)
        {
            this.closeAction = close;
            this.printStacktraceAction = printStacktrace;
            this.beginCloseAction = beginClose;
            this.totalStartupProgressAction = totalStartupProgress;
            this.detailedProgressAction = detailedProgress;
            this.bringToFrontAction = bringToFront;
            this.resetWindowAttributesAction = resetWindowAttributes;
        }

        /// <summary>
        /// Static, so all instances log under the source name "SystemStartSequencerCallbackHandler"
        /// rather than under the class name.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource traceSource = new PRIRORA.Severity.SeverityTraceSource("SystemStartSequencerCallbackHandler");

        /// <summary>
        /// Replies to a call from SSS.
        /// </summary>
        /// <param name="appName">Typically the name of the client.</param>
        public void Reply(string appName)
        {
            try
            {
                // The returned task is neither awaited nor stored, so an exception inside it would
                // go unobserved; the inner catch logs it instead. The outer catch only sees a
                // failure to queue the work.
                Task.Run(() =>
                {
                    try
                    {
                        // Reply has no delegate of its own; it only writes the received name to
                        // the console.
                        ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Reply");
                        Console.WriteLine($"Reply: callback from server: {appName}.");
                    }
                    catch (Exception e)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0,
                            $"ReplyTask: Failed with {e}");
                    }
                    finally
                    {
                        // Clearing the name in finally stops a reused pool thread from carrying
                        // this label into unrelated work.
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    $"Reply: Failed with {e}");
            }
        }


        /// <summary>
        /// Informs the client that a closedown is imminent.
        /// </summary>
        public void Close()
        {
            try
            {
                // The method group binds to the Action overload of Task.Run, so Close returns
                // before closeAction has run or even started.
                Task.Run(this.CloseTask);
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    $"Close: Failed with {e}");
            }
        }

        /// <summary>
        /// Informs the client that the server wants us to print the current stacktrace to
        /// logfile.
        /// </summary>
        public void PrintStacktraceToLogfile()
        {
            try
            {
                // Queued like Close, so the stack trace is printed from a pool thread, not from
                // the thread that took the service call.
                Task.Run(this.PrintStacktraceTask);
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    $"PrintStackTraceToLogfile: Failed with {e}");
            }
        }

        /// <summary>
        /// Informs the client that a client closedown is imminent.
        /// </summary>
        public void BeginClose()
        {
            try
            {
                // BeginClose and Close queue separate tasks, so if both arrive close together,
                // nothing orders beginCloseAction before closeAction.
                Task.Run(this.BeginCloseTask);
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    $"BeginClose: Failed with {e}");
            }
        }

        /// <summary>
        /// Asks to force a garbage collect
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
                        // Both timing messages are traced at Error level, so they appear wherever
                        // error-level tracing is enabled.
                        traceSource.TraceEvent(TraceEventType.Error, 0,
                            $"ForceGarbageCollectionTask: Asked to force garbage collection.");
                        // TickCount is in milliseconds and wraps, and the unchecked int
                        // subtraction below still gives the right interval. For example, a start
                        // of int.MaxValue - 10 and an end of int.MinValue + 5 give 16.
                        int startTime = Environment.TickCount;
                        PRIRORA.Diagnostics.GarbageTest.ForceGc2("System Start Sequencer", true);
                        traceSource.TraceEvent(TraceEventType.Error, 0,
                            $"ForceGarbageCollectionTask: Garbage collection took {Environment.TickCount - startTime}ms");
                    }
                    catch (Exception e)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0,
                            $"ForceGarbageCollectionTask: Failed with {e}");
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    $"ForceGarbageCollection: Failed with {e}");
            }
        }

        /// <summary>
        /// Despite its name, this runs synchronously. It is the body of each step in the progress
        /// chain, and because it catches everything, the handler's failures end up in the log and
        /// not in the chained tasks.
        /// </summary>
        private void TotalStartupProgressAsync(int progressPercent)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.TotalStartupProgressAsync");
                this.totalStartupProgressAction(progressPercent);
            }
            catch (Exception e)
            {
                TreeNodeDictionaryEditorSerializer.traceSource.TraceEvent(TraceEventType.Error, 0,
                    $"TotalStartupProgressAsync: Failed with {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Tells us the progress during startup.
        /// *** NOTE NOTE NOTE ***
        /// Callbacks can arrive here in the wrong order, since the threadpool serves multiple
        /// client signal-handling threads possibly for the same callback. This has nothing to do
        /// with the call deliver from SSServer, remember, the 'callbacks can arrive in the wrong
        /// order' is *after* SSServer has done it's job.
        /// *** NOTE NOTE NOTE ***
        ///
        /// </summary>
        /// <param name="progressPercent">Between 0 and 100.</param>
        public void TotalStartupProgress(int progressPercent)
        {
            try
            {
                // Reading and replacing progressTask inside one lock keeps two calls from chaining
                // onto the same tail. Example: 10, 20 and 30 take the lock in that order, 20 waits
                // for 10 and 30 waits for 20, so the handler sees 10, 20, 30. Without the lock, 20
                // and 30 could both follow 10 and run in either order.
                lock (this.progressLock)
                {
                    if (this.progressTask == null)
                    {
                        // The first call starts the chain on the pool. progressPercent is captured
                        // per call, so each step reports its own value.
                        this.progressTask = Task.Run(() => this.TotalStartupProgressAsync(progressPercent));
                    }
                    else
                    {
                        // TaskScheduler.Default puts the continuation on the pool rather than on
                        // whatever scheduler is current. No continuation options are given, so
                        // each step runs whether the previous one finished, faulted or was
                        // cancelled, and the chain never stalls.
                        this.progressTask = this.progressTask.ContinueWith((previous) => this.TotalStartupProgressAsync(progressPercent),
                            TaskScheduler.Default);
                    }
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    $"TotalStartupProgress: Failed with {e}");
            }
        }

        /// <summary>
        /// Informs the client that its local endpoints are created- and if they call a new
        /// GetAddressing() in the network database, they will get the local addresses and not the
        /// external ones. Should probably only be called if the client is stuck in a dialog (which
        /// doesn't help much since they will not get the callback in any case.
        /// </summary>
        /// <param name="localEndpoints"></param>
        public void InformLocalEndpoints(System.Collections.Generic.List<string> localEndpoints)
        {
            try
            {
                Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("SSSCallbackHandler.InformLocalEndpoints");
                        // The received list is handed on as is to the NetworkDatabase singleton,
                        // from a pool thread.
                        PRIRORA.NetworkDatabaseLib.NetworkDatabase.Instance.InformLocalEndpoints(localEndpoints);
                    }
                    catch (Exception e)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0,
                            $"InformLocalEndpointsTask: Failed with {e}");
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    $"InformLocalEndpoints: Failed with {e}");
            }
        }

        /// <summary>
        /// Informs the client about the details of the startup.
        /// </summary>
        /// <param name="detailedProgressEventArgs"></param>
        public void DetailedProgress(DetailedProgressEventArgs detailedProgressEventArgs)
        {
            try
            {
                // These are not chained like total progress, so detailed progress events can reach
                // the handler in an order other than the one the service sent.
                Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("SSSCallbackHandler.DetailedProgress");
                        this.detailedProgressAction(detailedProgressEventArgs);
                    }
                    catch (Exception e)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0,
                            $"DetailedProgressTask: Failed with {e}");
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    $"DetailedProgress: Failed with {e}");
            }
        }

        /// <summary>
        /// Informs the client that it should be showed at the front (when in the right display
        /// division)
        /// </summary>
        public void BringToFront()
        {
            try
            {
                // Queued like the others, so any window work in bringToFrontAction runs off the UI
                // thread unless the delegate marshals it.
                Task.Run(this.BringToFrontTask);
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    $"BringToFront: Failed with {e}");
            }
        }

        /// <summary>
        /// Informs the client that it should be showed at the normal place in the
        /// Postconfiguration state
        /// </summary>
        public void ResetWindowAttributes()
        {
            try
            {
                Task.Run(this.ResetWindowAttributesTask);
            }
            catch (Exception e)
            {
                // nameof yields "ResetWindowAttributes", which keeps the log prefix in step with
                // the method name if it is renamed.
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    $"{nameof(this.ResetWindowAttributes)}: Failed with {e}");
            }
        }

        /// <summary>
        /// The body queued by Close. It names the thread, runs closeAction, and logs rather than
        /// rethrows, because nothing observes the task.
        /// </summary>
        private void CloseTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Close");
                this.closeAction();
            }
            catch (Exception e)
            {
                TreeNodeDictionaryEditorSerializer.traceSource.TraceEvent(TraceEventType.Error, 0,
                    $"CloseTask: Failed with {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// The body queued by PrintStacktraceToLogfile. The stack trace is taken on this pool
        /// thread, so what gets printed depends on printStacktraceAction and not on the service's
        /// calling thread.
        /// </summary>
        private void PrintStacktraceTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.PrintStackTraceToLogfile");
                this.printStacktraceAction();
            }
            catch (Exception e)
            {
                TreeNodeDictionaryEditorSerializer.traceSource.TraceEvent(TraceEventType.Error, 0,
                    $"PrintStackTraceToLogfileTask: Failed with {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// The body queued by BeginClose, with the same name, run, log and clear pattern as the
        /// other task bodies.
        /// </summary>
        private void BeginCloseTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.BeginClose");
                this.beginCloseAction();
            }
            catch (Exception e)
            {
                TreeNodeDictionaryEditorSerializer.traceSource.TraceEvent(TraceEventType.Error, 0,
                    $"BeginCloseTask: Failed with {e}");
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
                this.bringToFrontAction();
            }
            catch (Exception e)
            {
                // This prefix is the same as the one in the queuing method's catch, so the log
                // text alone does not show whether queuing failed or the handler threw.
                TreeNodeDictionaryEditorSerializer.traceSource.TraceEvent(TraceEventType.Error, 0,
                    $"BringToFront: Failed with {e}");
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
                // Unlike the other bodies, this debug name uses the
                // "SystemStartSequencerCallbackHandler." prefix rather than "SSSCallbackHandler.".
                ThreadManager.AddAndSetDebugName("SystemStartSequencerCallbackHandler.ResetWindowAttributes");
                this.resetWindowAttributesAction();
            }
            catch (Exception e)
            {
                // The same nameof prefix as the queuing method's catch, so both failure points log
                // as "ResetWindowAttributes:".
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    $"{nameof(this.ResetWindowAttributes)}: Failed with {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
    }
}
