using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet
{
    /// <summary>
    /// The Dante runtime of the process: one thread runs the Dante event loop, and on each step
    /// the objects that registered with it submit their queued work to the Dante API, in the order
    /// of <see cref="WorkType"/>, within the time the step allows. Objects that must be disposed
    /// on the runtime thread are handed to it and disposed at the next step.
    /// </summary>
    public class DanteRuntime : SolteRen.Runtime.DanteRuntime
    {
        /// <summary>
        /// The kinds of work submitted on each step, in the order they are submitted.
        /// </summary>
        public enum WorkType
        {
            ConMonManagerClient,
            DomainHandler,
            Browser,
            ConMonClient,
            Routing
        }

        private readonly TraceSource traceSource;
        private readonly SortedDictionary<WorkType, List<Func<uint, bool>>> processWork = new SortedDictionary<WorkType, List<Func<uint, bool>>>();
        private readonly List<Func<bool>> workIsAvailable = new List<Func<bool>>();
        private readonly ConcurrentQueue<IDisposable> pendingDisposals = new ConcurrentQueue<IDisposable>();
        private readonly Stopwatch submitStopwatch = new Stopwatch();
        private Thread runtimeThread;

        public DanteRuntime(SolteRen.DapiEnvironment dapiEnvironment, TraceSource traceSource)
            : base(dapiEnvironment, traceSource)
        {
            this.traceSource = traceSource;
        }

        /// <summary>
        /// Traces the profile statistics of the process's runtime, <see cref="DanteAPI.DanteRuntime"/>.
        /// </summary>
        public static new void PrintProfileData()
        {
            DanteAPI.DanteRuntime.PrintRuntimeProfileData();
        }

        private void PrintRuntimeProfileData()
        {
            base.PrintProfileData();
        }

        /// <summary>
        /// Starts the thread that runs the Dante event loop, until the application shuts down. A
        /// second call does nothing.
        /// </summary>
        public void Start()
        {
            lock (processWork)
            {
                if (runtimeThread != null)
                {
                    return;
                }

                runtimeThread = new Thread(RunEventLoop) { Name = "Dante runtime", IsBackground = true };
            }

            ThreadManager.Add(runtimeThread);
            runtimeThread.Start();
        }

        private void RunEventLoop()
        {
            SetRuntimeThreadId(Thread.CurrentThread.ManagedThreadId);
            DanteEventLoop(() => !LifetimeManagement.ApplicationIsShuttingDown);
        }

        /// <summary>
        /// Registers work of one kind: the callback submits queued work within the time given (ms)
        /// and returns false when the rest of the step must be left to the Dante API. Several
        /// objects may register work of one kind (a process can have several ConMon clients).
        /// </summary>
        public void RegisterProcessWork(WorkType workType, Func<uint, bool> callback)
        {
            lock (processWork)
            {
                if (!processWork.TryGetValue(workType, out List<Func<uint, bool>> callbacks))
                {
                    processWork[workType] = callbacks = new List<Func<uint, bool>>();
                }
                callbacks.Add(callback);
            }
        }

        public void UnregisterProcessWork(WorkType workType)
        {
            lock (processWork)
            {
                processWork.Remove(workType);
            }
        }

        /// <summary>
        /// Unregisters the work that this callback submits, leaving other work of its kind.
        /// </summary>
        public void UnregisterProcessWork(WorkType workType, Func<uint, bool> callback)
        {
            lock (processWork)
            {
                if (processWork.TryGetValue(workType, out List<Func<uint, bool>> callbacks))
                {
                    callbacks.Remove(callback);
                }
            }
        }

        /// <summary>
        /// Registers a check the runtime makes on each step to learn whether there is work to
        /// submit.
        /// </summary>
        public void RegisterWorkIsAvailableCallback(Func<bool> callback)
        {
            lock (processWork)
            {
                workIsAvailable.Add(callback);
            }
        }

        public void UnregisterWorkIsAvailableCallback(Func<bool> callback)
        {
            lock (processWork)
            {
                workIsAvailable.Remove(callback);
            }
        }

        /// <summary>
        /// Disposes the object on the runtime thread, at the next step.
        /// </summary>
        public void DisposeOnRuntimeThread(IDisposable disposable)
        {
            pendingDisposals.Enqueue(disposable);
        }

        protected override bool RuntimeWorkIsAvailable()
        {
            Func<bool>[] checks;
            lock (processWork)
            {
                checks = workIsAvailable.ToArray();
            }

            return !pendingDisposals.IsEmpty || checks.Any(check => check());
        }

        protected override void RuntimeSubmitExternalRequests(uint allowedDurationMs)
        {
            submitStopwatch.Restart();

            while (pendingDisposals.TryDequeue(out IDisposable disposable))
            {
                try
                {
                    disposable.Dispose();
                }
                catch (Exception e)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Disposing {0} failed with {1}", disposable, e);
                }
            }

            KeyValuePair<WorkType, Func<uint, bool>>[] work;
            lock (processWork)
            {
                work = processWork.SelectMany(kind => kind.Value.Select(callback => new KeyValuePair<WorkType, Func<uint, bool>>(kind.Key, callback))).ToArray();
            }

            foreach (KeyValuePair<WorkType, Func<uint, bool>> item in work)
            {
                long elapsedMs = submitStopwatch.ElapsedMilliseconds;
                uint remainingMs = elapsedMs >= allowedDurationMs ? 0u : allowedDurationMs - (uint)elapsedMs;
                bool carryOn;
                try
                {
                    carryOn = item.Value(remainingMs);
                }
                catch (Exception e)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "{0} work failed with {1}", item.Key, e);
                    carryOn = true;
                }

                if (!carryOn)
                {
                    break;
                }
            }
        }
    }
}
