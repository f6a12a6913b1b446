/*
 * Receives the sequencer service's callbacks and hands each one to a thread-pool task, so the
 * service's calling thread returns at once and never blocks on client work. Each public callback
 * tags its thread with a debug name, starts a task, and clears the name in a finally block. The
 * task tags its own thread, calls one of the delegates passed to the constructor, and logs any
 * exception through the shared trace source. Total startup progress is the one ordered path: a
 * lock and a task chain make its reports reach the delegate one at a time, in arrival order.
 * Because UseSynchronizationContext is false, WCF does not marshal these callbacks onto the GUI's
 * synchronization context, so the injected delegates run on pool threads.
 */
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading.Tasks;
using PRIRORA.Diagnostics;
using PRIRORA.NetworkDatabaseLib;

namespace SystemStartSequencerClient
{
    // Service callback to client (the controller GUI.)
    [CallbackBehavior(UseSynchronizationContext = false)]
    class DialogContextOutlineAttribute : ISystemStartSequencerCallback
    {
        /// <summary>
        /// Guards reads and writes of progressTask, so two concurrent TotalStartupProgress calls
        /// cannot both see the same tail and fork the chain.
        /// </summary>
        private readonly object progressLock = new object();
        private readonly Action closeAction;

        private readonly Action printStackTraceAction;

        private readonly Action beginCloseAction;

        private readonly Action<Int32> totalStartupProgressAction;

        private readonly Action<DetailedProgressEventArgs> detailedProgressAction;

        private readonly Action bringToFrontAction;
        private readonly Action resetWindowAttributesAction;
        /// <summary>
        /// Static, so every instance writes to the same named source; all failures below are logged
        /// here at Error level.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SystemStartSequencerCallbackHandler");
        /// <summary>
        ///     Chain of pending total startup progress reports.
        /// </summary>
        private Task progressTask;

        /// <summary>
        /// Stores the delegates with no null check; a null delegate would only show up later, as a
        /// NullReferenceException inside its task, which that task catches and logs.
        /// </summary>
        public DialogContextOutlineAttribute(
            Action close,
            Action printStackTraceToLogfile,
            Action beginClose,
            Action<Int32> totalStartupProgress,
            Action<DetailedProgressEventArgs> detailedProgress,
            Action bringToFront,
            Action resetWindowAttributes)
        {
            this.closeAction = close;
            this.printStackTraceAction = printStackTraceToLogfile;
            this.beginCloseAction = beginClose;
            this.totalStartupProgressAction = totalStartupProgress;
            this.detailedProgressAction = detailedProgress;
            this.bringToFrontAction = bringToFront;
            this.resetWindowAttributesAction = resetWindowAttributes;
        }

        /// <summary>
        /// Only writes the application name to the console, and does so on a pool thread like the
        /// other callbacks.
        /// </summary>
        public void Reply(string appName)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Reply");
                // Local function passed to Task.Run; it captures appName, so the value logged is
                // the one given to this call.
                void ReplyTask()
                {
                    try
                    {
                        // Set again because the task runs on a different thread from the one named
                        // above.
                        ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Reply");

                        Console.WriteLine("Reply: callback from server: " + appName + ".");
                    }
                    catch (Exception f)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, $"ReplyTask: Failed with {f}");
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                }
                // The try/catch around this line covers only starting the task; exceptions inside
                // ReplyTask are handled by its own catch.
                Task.Run(ReplyTask);
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"Reply: Failed with {e}");
            }
            finally
            {
                // Clears the debug name on the service's calling thread right after queueing,
                // usually before the task has even started.
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Returns before closeAction has run, so the service gets no signal of whether closing
        /// succeeded.
        /// </summary>
        public void Close()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Close");
                Task.Run(this.CloseTask);
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"Close: Failed with {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Runs on a pool thread; any exception from closeAction is logged here and never reaches
        /// the service.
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
                traceSource.TraceEvent(TraceEventType.Error, 0, $"CloseTask: Failed with {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Same queue-and-return pattern as Close, here for printStackTraceAction.
        /// </summary>
        public void PrintStacktraceToLogfile()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.PrintStackTraceToLogfile");
                Task.Run(this.PrintStackTraceToLogfileTask);
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"PrintStackTraceToLogfile: Failed with {e}");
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

                this.printStackTraceAction();
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"PrintStackTraceToLogfileTask: Failed with {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Queues beginCloseAction; it has no ordering against a later Close call, so the two tasks
        /// may run in either order.
        /// </summary>
        public void BeginClose()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.BeginClose");
                Task.Run(this.BeginCloseTask);
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"BeginClose: Failed with {e}");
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

                this.beginCloseAction();
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"BeginCloseTask: Failed with {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        public void ForceGarbageCollection()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.ForceGarbageCollection");
                // The lambda holds its own try/catch, so a failing collection is logged and does
                // not leave a faulted, unobserved task.
                Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("SSSCallbackHandler.ForceGarbageCollection");

                        traceSource.TraceEvent(TraceEventType.Error, 0, "ForceGarbageCollectionTask: Asked to force garbage collection.");
                        // Elapsed time comes from subtracting two Environment.TickCount readings,
                        // for example 1450 - 1000 = 450 ms. The int subtraction still gives the
                        // right difference across the wrap of TickCount.
                        var oldTickCount = Environment.TickCount;
                        GarbageTest.ForceGc2("System Start Sequencer", true);
                        traceSource.TraceEvent(TraceEventType.Error, 0, "ForceGarbageCollectionTask: Garbage collection took {0}ms", Environment.TickCount - oldTickCount);
                    }
                    catch (Exception e)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, $"ForceGarbageCollectionTask: Failed with {e}");
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"ForceGarbageCollection: Failed with {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// The body of each link in the progress chain. It catches everything, so no link ends
        /// faulted.
        /// </summary>
        private void TotalStartupProgressAsync(Int32 progressPercent)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.TotalStartupProgressAsync");
                this.totalStartupProgressAction(progressPercent);
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"TotalStartupProgressAsync: Failed with {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Unlike the other callbacks, reports are serialized. For calls with 10, 20 and 30, the
        /// delegate sees 10, then 20, then 30, and never two at once.
        /// </summary>
        public void TotalStartupProgress(Int32 progressPercent)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.TotalStartupProgress");
                lock (this.progressLock)
                {
                    // The first report starts the chain; progressTask is never reset to null
                    // afterwards.
                    if (this.progressTask == null)
                    {
                        // The lambda captures this call's progressPercent, so each link reports
                        // its own value and not a later one.
                        this.progressTask = Task.Run(() => this.TotalStartupProgressAsync(progressPercent));
                    }
                    else
                    {
                        // Appends a continuation that starts once the previous report has
                        // finished, whatever its outcome. TaskScheduler.Default keeps it on the
                        // thread pool and off any scheduler that is current on the calling thread.
                        this.progressTask = this.progressTask.ContinueWith(_ => this.TotalStartupProgressAsync(progressPercent), TaskScheduler.Default);
                    }
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"TotalStartupProgress: Failed with {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// The list reference itself is captured by the lambda and read later on the pool thread,
        /// so it is not copied at this point.
        /// </summary>
        public void InformLocalEndpoints(List<String> localEndpoints)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.InformLocalEndpoints");
                Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("SSSCallbackHandler.InformLocalEndpoints");
                        // Passes the endpoints to the NetworkDatabase singleton, outside the
                        // delegates injected through the constructor.
                        NetworkDatabase.Instance.InformLocalEndpoints(localEndpoints);
                    }
                    catch (Exception e)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, $"InformLocalEndpointsTask: Failed with {e}");
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"InformLocalEndpoints: Failed with {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        ///     Callback for detailed progress status information of the system start sequencer.
        /// </summary>
        /// <param name="detailedProgressEventArgs">The detailed progress event args.</param>
        public void DetailedProgress(DetailedProgressEventArgs detailedProgressEventArgs)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.DetailedProgress");
                // Each report gets its own independent task, so, unlike total progress, two
                // detailed reports may reach the delegate concurrently or out of order.
                Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("SSSCallbackHandler.DetailedProgress");
                        this.detailedProgressAction(detailedProgressEventArgs);
                    }
                    catch (Exception e)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, $"DetailedProgressTask: Failed with {e}");
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"DetailedProgress: Failed with {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Queues bringToFrontAction. Because of UseSynchronizationContext = false, the delegate
        /// runs on a pool thread and must marshal window access itself.
        /// </summary>
        public void BringToFront()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.BringToFront");
                Task.Run(this.BringToFrontTask);
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"BringToFront: Failed with {e}");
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
                traceSource.TraceEvent(TraceEventType.Error, 0, $"BringToFront: Failed with {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// The log message takes its name from nameof, so it follows a rename of this method.
        /// </summary>
        public void ResetWindowAttributes()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.ResetWindowAttributes");
                Task.Run(this.ResetWindowAttributesTask);
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"{nameof(this.ResetWindowAttributes)}: Failed with {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Also logs under the public method's name, so a failure here looks like one at the
        /// queueing step; the "Failed with" text tells the two apart only by the exception details.
        /// </summary>
        private void ResetWindowAttributesTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.ResetWindowAttributes");

                this.resetWindowAttributesAction();
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"{nameof(this.ResetWindowAttributes)}: Failed with {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
    }
}
