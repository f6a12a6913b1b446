/*
 * Receives callbacks from a WCF service through ISystemStartSequencerCallback and hands each one
 * to a thread-pool task, so the callback returns to the service at once. Each public callback
 * schedules a private worker with Task.Run. The worker names its thread through ThreadManager,
 * does the work, traces any exception and clears the name in a finally block. Most workers invoke
 * a delegate given to the constructor, while InformLocalEndpoints, ForceGarbageCollection and
 * Reply call NetworkDatabase, GarbageTest and the console instead. Only total startup progress is
 * chained under a lock so updates run one at a time in arrival order; every other callback's task
 * may run concurrently with, and in any order relative to, the rest.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading.Tasks;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.Severity;
using PRIRORA.Diagnostics;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.UtilsLib;

namespace PRIRORA.SystemStartSequencerClientLib
{
    /// <summary>
    /// With UseSynchronizationContext set to false, WCF does not route callbacks through the
    /// context captured when the channel opened, and every delegate below is invoked on a
    /// thread-pool thread, so any UI work it does must marshal itself.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    internal class SystemStartSequencerCallbackHandler : ISystemStartSequencerCallback
    {
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("SystemStartSequencerCallbackHandler");
        /// <summary>
        /// Guards _totalStartupProgressTask so two concurrent progress callbacks cannot both read
        /// the same tail and lose one link of the chain.
        /// </summary>
        private readonly object _lockObj = new object();
        private readonly Action _onClose;
        private readonly Action _onPrintStacktraceToLogfile;
        private readonly Action _onBeginClose;
        /// <summary>
        /// Invoked only from TotalStartupProgressAsync, so calls to it arrive one at a time, in the
        /// order the lock was taken.
        /// </summary>
        private readonly Action<int> _totalStartProgress; 
        private readonly Action<DetailedProgressEventArgs> _detailedProgress; 
        private readonly Action _bringToFront;
        private readonly Action _onResetWindowAttributes;
        /// <summary>
        /// Tail of the progress chain: null until the first progress callback, then replaced by
        /// each new continuation and never reset.
        /// </summary>
        private Task _totalStartupProgressTask;

        /// <summary>
        /// No argument is checked for null; a null delegate only shows up later as a
        /// NullReferenceException that the matching worker catches and traces.
        /// </summary>
        public SystemStartSequencerCallbackHandler(
            Action onClose, 
            Action onPrintStacktraceToLogfile, 
            Action onBeginClose, 
            Action<int> totalStartupProgress, 
            Action<DetailedProgressEventArgs> detailedProgress, 
            Action bringToFront,
            Action onResetWindowAttributes)
        {
            _onClose = onClose;
            _onPrintStacktraceToLogfile = onPrintStacktraceToLogfile;
            _onBeginClose = onBeginClose;
            _totalStartProgress = totalStartupProgress;
            _detailedProgress = detailedProgress;
            _bringToFront = bringToFront;
            _onResetWindowAttributes = onResetWindowAttributes;
        }

        #region Implementation of ISystemStartSequencerCallback

        /// <summary>
        /// The catch here only covers a failure to schedule the task; the task is not awaited, so
        /// errors inside it are caught and traced by the worker itself.
        /// </summary>
        public void Reply(String appName)
        {
            try
            {
                Task.Run(() => ReplyToCallbackFromServer(appName));
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"Reply: Failed with {exception}");
            }
        }

        public void Close()
        {
            try
            {
                Task.Run(() => CloseTask());
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"Close: Failed with {exception}");
            }
        }

        public void PrintStacktraceToLogfile()
        {
            try
            {
                Task.Run(() => PrintStackTraceToLogfileTask());
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"PrintStackTraceToLogfile: Failed with {exception}");
            }
        }

        public void BeginClose()
        {
            try
            {
                Task.Run(() => BeginCloseTask());
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"BeginClose: Failed with {exception}");
            }
        }

        public void ForceGarbageCollection()
        {
            try
            {
                Task.Run(() => ForceGarbageCollectionTask());
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"ForceGarbageCollection: Failed with {exception}");
            }
        }

        /// <summary>
        /// Runs as one link of the chain built in TotalStartupProgress, so each invocation finishes
        /// before the next percent value is handed on.
        /// </summary>
        private void TotalStartupProgressAsync(int progress)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.TotalStartupProgressAsync");
                _totalStartProgress.Invoke(progress);
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"TotalStartupProgressAsync: Failed with {exception}");
            }
            finally
            {
                // Clearing in finally stops the pool thread from keeping this debug name when it
                // is later reused for unrelated work, even if the delegate threw.
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Example: calls with 10, 40 and 70 arrive in that order. The first finds no task and
        /// starts Task.Run for 10, the second chains a continuation for 40 onto it, and the third
        /// chains 70 onto that, so the delegate sees 10, 40, 70. Each lambda captures its own
        /// progressPercent, so no call overwrites another's value.
        /// </summary>
        public void TotalStartupProgress(int progressPercent)
        {
            try
            {
                lock (_lockObj)
                {
                    if (_totalStartupProgressTask == null)
                    {
                        _totalStartupProgressTask = Task.Run(() => TotalStartupProgressAsync(progressPercent));
                    }
                    else
                    {
                        // Passing TaskScheduler.Default keeps the continuation on the thread pool
                        // instead of whatever TaskScheduler.Current is when the callback runs. No
                        // continuation options are given, so the next link runs even if the
                        // previous one faulted, and the worker's own catch keeps links from
                        // faulting in the first place.
                        _totalStartupProgressTask =_totalStartupProgressTask.ContinueWith(task => TotalStartupProgressAsync(progressPercent), TaskScheduler.Default);
                    }
                }
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"TotalStartupProgress: Failed with {exception}");
            }
        }

        public void InformLocalEndpoints(List<String> localEndpoints)
        {
            try
            {
                Task.Run(() => InformLocalEndpointsTask(localEndpoints));
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"InformLocalEndpoints: Failed with {exception}");
            }
        }

        /// <summary>
        /// Unlike total progress, these updates are not chained, so two detailed progress events
        /// sent close together can reach the delegate in either order.
        /// </summary>
        public void DetailedProgress(DetailedProgressEventArgs detailedProgressEventArgs)
        {
            try
            {
                Task.Run(() => DetailedProgressTask(detailedProgressEventArgs));
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"DetailedProgress: Failed with {exception}");
            }
        }

        public void BringToFront()
        {
            try
            {
                Task.Run(() => BringToFrontTask());
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"BringToFront: Failed with {exception}");
            }
            
        }

        public void ResetWindowAttributes()
        {
            try
            {
                Task.Run(() => ResetWindowAttributesTask());
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"{nameof(ResetWindowAttributes)}: Failed with {exception}");
            }
        }

        #endregion

        /// <summary>
        /// Only writes the server's message to the console; nothing else in the class depends on
        /// this reply.
        /// </summary>
        private void ReplyToCallbackFromServer(String message)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Reply");
                Console.WriteLine($"Reply: callback from server: {message}.");
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"ReplyTask: Failed with {exception}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        private void CloseTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.Close");
                // Close and BeginClose run as separate, unordered tasks, so if the service sends
                // both, the order of _onBeginClose and _onClose is not guaranteed.
                _onClose.Invoke();
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"CloseTask: Failed with {exception}");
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
                _onPrintStacktraceToLogfile.Invoke();
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"PrintStackTraceToLogfileTask: Failed with {exception}");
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
                _onBeginClose.Invoke();
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"BeginCloseTask: Failed with {exception}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        private void InformLocalEndpointsTask(List<String> localEndpoints)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.InformLocalEndpoints");
                // Forwards the list to the NetworkDatabase singleton rather than to a constructor
                // delegate, so this callback works without any setup from the owner.
                NetworkDatabase.Instance.InformLocalEndpoints(localEndpoints);
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"InformLocalEndpointsTask: Failed with {exception}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        private void ForceGarbageCollectionTask()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.ForceGarbageCollection");
                TraceSource.TraceEvent(TraceEventType.Error, 0, "ForceGarbageCollectionTask: Asked to force garbage collection.");
                // Environment.TickCount is a millisecond count in an int, and the unchecked
                // subtraction below still gives the right elapsed time across a wraparound. For
                // example, t0 = 1000 and a later reading of 1250 trace 250ms.
                int t0 = Environment.TickCount;
                // The collection runs synchronously on this pool thread, so the elapsed time
                // measured around it covers the whole forced collection.
                GarbageTest.ForceGc2($"System Start Sequencer", true);
                TraceSource.TraceEvent(TraceEventType.Error, 0, "ForceGarbageCollectionTask: Garbage collection took {0}ms", Environment.TickCount - t0);
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"ForceGarbageCollectionTask: Failed with {exception}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        private void DetailedProgressTask(DetailedProgressEventArgs args)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SSSCallbackHandler.DetailedProgress");
                // The same args instance is handed straight through to the delegate on the pool
                // thread.
                _detailedProgress.Invoke(args);
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"DetailedProgressTask: Failed with {exception}");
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
                // Runs on a pool thread like every other worker, so whatever _bringToFront does to
                // a window must reach the window's own thread itself.
                _bringToFront.Invoke();
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"BringToFront: Failed with {exception}");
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
                // Built with nameof, this debug name reads
                // SystemStartSequencerCallbackHandler.ResetWindowAttributes, while the other
                // workers use the shorter SSSCallbackHandler prefix, which matters when searching
                // thread names.
                ThreadManager.AddAndSetDebugName($"{nameof(SystemStartSequencerCallbackHandler)}.{nameof(ResetWindowAttributes)}");
                _onResetWindowAttributes.Invoke();
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"{nameof(ResetWindowAttributes)}: Failed with {exception}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
    }
}
