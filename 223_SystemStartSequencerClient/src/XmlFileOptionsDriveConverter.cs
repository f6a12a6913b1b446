/*
 * Receives commands that the server pushes over a WCF duplex callback channel and moves each one
 * onto a thread-pool task, so the callback returns to the service model at once. Because
 * UseSynchronizationContext is false, WCF dispatches these callbacks on pool threads rather than
 * on a captured UI context. Each public callback names its thread, queues work with Task.Run, logs
 * any exception to the trace source and clears the name in finally; the queued work names its own
 * thread again because it runs elsewhere. Most callbacks end in a delegate given to the
 * constructor, while InformLocalEndpoints goes to NetworkDatabase, ForceGarbageCollection to
 * GarbageTest and Reply only writes to the console. Total-progress values are chained so they
 * arrive in order, while the other callbacks can run concurrently and in any order.
 */
using PRIRORA.Diagnostics;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading.Tasks;
using ThreadManager = PRIRORA.UtilsLib.ThreadManager;

namespace SystemStartSequencerClient
{
    /// <summary>
    /// Class handling messages from server which sends commands to this client
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    internal class XmlFileOptionsDriveConverter : ISystemStartSequencerCallback
    {
        #region Private data
        // Trace source for logging callback handling activity with Severity.
        private static readonly PRIRORA.Severity.SeverityTraceSource traceSource = new PRIRORA.Severity.SeverityTraceSource("SystemStartSequencerCallbackHandler");
        /// <summary>
        /// The delegates given to the constructor. Each is invoked from a thread-pool task, not
        /// from the thread that received the callback, so any UI work inside them has to do its own
        /// marshalling.
        /// </summary>
        private readonly Action closeAction;
        private readonly Action printStackTraceAction;
        private readonly Action beginCloseAction;
        private readonly Action<int> totalStartupProgressAction;
        private readonly Action<DetailedProgressEventArgs> detailedProgressAction;
        private readonly Action bringToFrontAction;
        private readonly Action resetWindowAttributesAction;
        /// <summary>
        /// Guards progressTask so that reading the current tail of the progress chain and replacing
        /// it happen as one step.
        /// </summary>
        private readonly object progressLock = new object();
        /// <summary>
        /// Tail of the chain of total-progress deliveries. It is null until the first
        /// TotalStartupProgress call and is never set back to null here.
        /// </summary>
        private Task progressTask;
        #endregion Private data

        #region Constructors

        /// <summary>
        /// Set callbackhandler
        /// </summary>
        public XmlFileOptionsDriveConverter(Action close, Action printStackTrace, Action beginClose,
            Action<int> totalStartupProgress, Action<DetailedProgressEventArgs> detailedProgress,
            Action bringToFront, Action resetWindowAttributes)
        {
            // Stored without null checks. A null delegate fails only when its task runs; the
            // resulting NullReferenceException is caught and logged by that task's catch block.
            this.closeAction = close;
            this.printStackTraceAction = printStackTrace;
            this.beginCloseAction = beginClose;
            this.totalStartupProgressAction = totalStartupProgress;
            this.detailedProgressAction = detailedProgress;
            this.bringToFrontAction = bringToFront;
            resetWindowAttributesAction = resetWindowAttributes;
        }
        #endregion Constructors



        #region ISystemStartSequencerCallback Members

        /// <summary>
        /// Sends back reply for an earlier commmand from this client to the server
        /// </summary>
        /// <param name="appName">Return text holding the reply</param>
        public void Reply(string appName)
        {
            try
            {
                // Names the WCF dispatch thread only for the few statements below; finally clears
                // it even if scheduling throws.
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Reply");

                // The returned task is not kept or awaited. The outer catch sees only failures to
                // schedule it, and errors inside the lambda are handled by the inner catch.
                Task.Run(
                    () =>
                    {
                        try
                        {
                            // Set again because the lambda runs on a different pool thread from
                            // the one named above.
                            ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Reply");

                            // A null appName concatenates as empty, giving "Reply: callback from
                            // server: ." rather than an exception.
                            Console.WriteLine("Reply: callback from server: " + appName + ".");
                        }
                        catch (Exception ex)
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, $"ReplyTask: Failed with {ex}");
                        }
                        finally
                        {
                            ThreadManager.ClearDebugName();
                        }
                    });
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"Reply: Failed with {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        public void Close()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Close");

                // Fire-and-forget: Close returns to the server before closeAction has run, and
                // whether closeAction succeeds is not reported back.
                Task.Run(() => CloseTask());
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"Close: Failed with {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        public void PrintStacktraceToLogfile()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.PrintStackTraceToLogfile");

                Task.Run(() => PrintStackTraceToLogfileTask());
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"PrintStackTraceToLogfile: Failed with {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        public void BeginClose()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.BeginClose");

                // Runs independently of any Close task, so if both commands arrive close together
                // there is no guaranteed order between beginCloseAction and closeAction.
                Task.Run(() => BeginCloseTask());
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"BeginClose: Failed with {ex}");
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

                Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("SSSCallbackHandler.ForceGarbageCollection");

                        traceSource.TraceEvent(TraceEventType.Error, 0, "ForceGarbageCollectionTask: Asked to force garbage collection.");
                        // Environment.TickCount counts milliseconds in an int that wraps. In an
                        // unchecked context the later subtraction still gives the elapsed time
                        // across a wrap, for example -2147483000 minus 2147483000 yields 1296.
                        int tickCount = Environment.TickCount;
                        GarbageTest.ForceGc2("System Start Sequencer", forceFullCollection: true);
                        // Uses the format-string overload, so {0} is filled with the elapsed
                        // milliseconds.
                        traceSource.TraceEvent(TraceEventType.Error, 0, "ForceGarbageCollectionTask: Garbage collection took {0}ms", Environment.TickCount - tickCount);
                    }
                    catch (Exception ex)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, $"ForceGarbageCollectionTask: Failed with {ex}");
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"ForceGarbageCollection: Failed with {ex}");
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
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.TotalStartupProgress");
                // Without the lock, two concurrent callbacks could both see null and start two
                // unordered chains, or both continue from the same predecessor and lose one link.
                lock (progressLock)
                {
                    if (progressTask == null)
                    {
                        // The first progress value starts the chain on the pool.
                        progressTask = Task.Run(() => TotalStartupProgressAsync(progressPercent));
                    }
                    else
                    {
                        // Each new value becomes a continuation of the previous tail, so values
                        // that arrive as 10, 20, 30 reach totalStartupProgressAction as 10, then
                        // 20, then 30. ContinueWith without options runs whether the predecessor
                        // succeeded or not, and TaskScheduler.Default keeps the continuation off
                        // any UI scheduler. Each call captures its own progressPercent.
                        progressTask = progressTask.ContinueWith(_ => TotalStartupProgressAsync(progressPercent), TaskScheduler.Default);
                    }
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"TotalStartupProgress: Failed with {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Runs synchronously as one link of the progress chain. Because it catches every
        /// exception, a failing delegate call only logs and the next queued value is still
        /// delivered.
        /// </summary>
        private void TotalStartupProgressAsync(int progressPercent)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.TotalStartupProgressAsync");

                // The percentage is passed through unchanged; no range check is made here.
                totalStartupProgressAction(progressPercent);
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"TotalStartupProgressAsync: Failed with {ex}");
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

                Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("SSSCallbackHandler.InformLocalEndpoints");

                        // The list reference is handed on as received, including null; any
                        // validation is left to NetworkDatabase.
                        NetworkDatabase.Instance.InformLocalEndpoints(localEndpoints);
                    }
                    catch (Exception ex)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, $"InformLocalEndpointsTask: Failed with {ex}");
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"InformLocalEndpoints: Failed with {ex}");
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

                // Unlike total progress, detailed progress is not chained, so two quick updates
                // may reach detailedProgressAction at the same time or in reverse order.
                Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("SSSCallbackHandler.DetailedProgress");

                        detailedProgressAction(detailedProgressEventArgs);
                    }
                    catch (Exception ex)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, $"DetailedProgressTask: Failed with {ex}");
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"DetailedProgress: Failed with {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        public void BringToFront()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.BringToFront");

                Task.Run(() => BringToFrontTask());
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"BringToFront: Failed with {ex}");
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

                Task.Run(() => ResetWindowAttributesTask());
            }
            catch (Exception ex)
            {
                // nameof yields the literal "ResetWindowAttributes", so the prefix follows the
                // method if it is renamed.
                traceSource.TraceEvent(TraceEventType.Error, 0, $"{nameof(ResetWindowAttributes)}: Failed with {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        #endregion ISystemStartSequencerCallback Members

        #region Private event handlers

        /// <summary>
        /// Body of the Close task. It sets its own debug name because it runs on the pool thread
        /// picked by Task.Run, and it catches everything so the unobserved task never ends faulted.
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
                traceSource.TraceEvent(TraceEventType.Error, 0, $"CloseTask: Failed with {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Same pattern as CloseTask, with the delegate that prints the stack trace.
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
                traceSource.TraceEvent(TraceEventType.Error, 0, $"PrintStackTraceToLogfileTask: Failed with {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Same pattern as CloseTask, with the begin-close delegate.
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
                traceSource.TraceEvent(TraceEventType.Error, 0, $"BeginCloseTask: Failed with {ex}");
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
                bringToFrontAction();
            }
            catch (Exception ex)
            {
                // The trace prefix here is the same as in the public BringToFront, so both kinds
                // of failure log as "BringToFront: Failed with".
                traceSource.TraceEvent(TraceEventType.Error, 0, $"BringToFront: Failed with {ex}");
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
                // The prefix matches the public method's trace, since nameof resolves to the
                // public ResetWindowAttributes here as well.
                traceSource.TraceEvent(TraceEventType.Error, 0, $"{nameof(ResetWindowAttributes)}: Failed with {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        #endregion
    }

    /// <summary>
    /// Has no AttributeUsage, so the defaults apply: it can target any element, once per element,
    /// and is inherited.
    /// </summary>
    internal class AssemblyInfoAttribute : Attribute
    {
        /// <summary>
        /// The string argument is accepted and then discarded, so an instance carries no data
        /// beyond its presence.
        /// </summary>
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
