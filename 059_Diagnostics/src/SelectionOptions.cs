/*
 * Measures thread scheduling latency and exposes it through a "Threadtest" command set. The
 * constructor registers the commands, creates one EmulatorDesigner statistics bucket per
 * ThreadPriority value, then starts one background thread per priority running BatchBuildNetwork.
 * Each thread waits about 1 ms, records how long the wait really took in its bucket and traces
 * slow wake-ups. When the "PRIRORA Latency" counter category exists, the thread also writes
 * per-second maxima to it. The commands print or reset the buckets, toggle forwarding of latency
 * messages to the nameInstance delegate, tune ThreadPool limits and install the counter category.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using System.Collections.Generic;

namespace PRIRORA.Diagnostics
{
    public class SelectionOptions
    {
        #region Ctor
        /// <summary>
        /// nameInstance is a start-up delay in seconds that every measuring thread sleeps before
        /// its first sample; the default 0 starts measuring at once.
        /// </summary>
        public SelectionOptions(int nameInstance = 0)
        {
            var subCmd = Singleton<PageLoader>.Instance.HidePage("Threadtest", "The Thread Tester.");
            subCmd
                .BatchBuildNetwork(new DeploymentSerializer("RUn", "Show minimum and maximum run times", SortForm))
                .BatchBuildNetwork(new DeploymentSerializer("REset", "Reset minimum and maximum runtimes", SelectForm))
                .BatchBuildNetwork(new DeploymentSerializer("Chaos", "Try and cause an unhandled exception", ViewFunction))
                .BatchBuildNetwork(new DeploymentSerializer("POol", "Show available Threadpool threads", ExitMethod))
                .BatchBuildNetwork(new DeploymentSerializer("POolMIn", "Set the minimum number of Threadpool threads <worker> <completion port>", FormatFile,
                                new DockingPaneHelper("worker min", "Min Number of worker threads"),
                                new DockingPaneHelper("completion port min", "Min number of completion port threads")))
                .BatchBuildNetwork(new DeploymentSerializer("POolMAx", "Set the maximum number of Threadpool threads <worker> <completion port>", ViewAction,
                                new DockingPaneHelper("worker max", "Max Number of worker threads"),
                                new DockingPaneHelper("completion port max", "Max number of completion port threads")));
            // Install is registered only when ProcessUtil.ConnectTreeNode is true, the same check
            // that guards every other performance counter use in this class.
            if (ProcessUtil.ConnectTreeNode)
            {
                subCmd.BatchBuildNetwork(new DeploymentSerializer("Install", "Install counters so latency can be monitored from perfmon.", RemoveView));
            }
            subCmd.BatchBuildNetwork(new DeploymentSerializer("Message", "Toggles showing of latency messages on the status bar", CloseDirectory));

            queryMap = nameInstance;

            // Every statistics bucket is added before any thread starts, so no thread reads the
            // dictionary while it is still changing.
            foreach (ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
            {
                childOutput.Add(priority, new EmulatorDesigner());
            }

            // ThreadPriority has five values, so five threads start; the priority is passed as the
            // thread argument so BatchBuildNetwork knows its bucket, and IsBackground lets the
            // process exit without waiting for these loops.
            foreach (ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
            {
                var thd = new Thread(BatchBuildNetwork)
                {
                    IsBackground = true,
                    Priority = priority,
                    Name = $"EventThreadtest {priority}"
                };
                thd.Start(priority);
                Utils.TextFileContext.ExitContext(thd);
            }
        }
        #endregion Ctor

        #region Public Delegates (1)
        /// <summary>
        /// Receives latency text from the Normal-priority measuring thread, on that thread, when
        /// the Message toggle is on.
        /// </summary>
        public delegate void PathToken(string message);

        #endregion Public Delegates

        #region Fields (5)
        static readonly PRIRORA.Severity.SeverityTraceSource handlerHandle = new PRIRORA.Severity.SeverityTraceSource("ThreadTest");

        private readonly int queryMap;
        public PathToken nameInstance;
        /// <summary>
        /// Off by default, so nothing reaches nameInstance until Message is run once.
        /// </summary>
        private bool wrapperInstance;
        /// <summary>
        /// Filled completely in the constructor and never changed afterwards, so threads and
        /// commands only look up existing keys.
        /// </summary>
        private readonly Dictionary<ThreadPriority, EmulatorDesigner> childOutput = new Dictionary<ThreadPriority, EmulatorDesigner>();
        #endregion Fields

        #region Private Methods (16)
        void CloseDirectory()
        {
            wrapperInstance = !wrapperInstance;

            Console.WriteLine("{0} latency messages on status bar.",
                    wrapperInstance ? "Show" : "Don't show");
        }

        void ViewAction(ProjectConverter nameInstance)
        {
            nameInstance.ExitMethod("worker max", out int worker);
            nameInstance.ExitMethod("completion port max", out int cpMax);
            // ThreadPool.SetMaxThreads applies the pair together; values the runtime rejects, such
            // as a maximum below the current minimum, leave the limits unchanged.
            ThreadPool.SetMaxThreads((int)worker, (int)cpMax);
        }

        void FormatFile(ProjectConverter nameInstance)
        {
            // Both arguments must parse, otherwise a message is printed and the limits stay as
            // they are; the || short-circuits, so a bad worker value skips the second parse.
            if (!nameInstance.ExitMethod("worker min", out int worker) ||
                !nameInstance.ExitMethod("completion port min", out int cpMax))
            {
                Console.WriteLine("Worker and completion port minimums must be whole numbers.");
                return;
            }
            ThreadPool.SetMinThreads((int)worker, (int)cpMax);
        }

        void ExitMethod()
        {
            ThreadPool.GetAvailableThreads(out int worker, out int completionPort);
            ThreadPool.GetMinThreads(out int minWorker, out int minCompletionPort);
            ThreadPool.GetMaxThreads(out int maxWorker, out int maxCompletionPort);
            Console.WriteLine("Worker Threads ..........  Min:{0} Max{1} Available{2}", minWorker, maxWorker, worker);
            Console.WriteLine("Completion Port Threads .. Min:{0} Max{1} Available{2}", minCompletionPort, maxCompletionPort, completionPort);
        }

        void SortForm()
        {
            Console.WriteLine("{0} High resolution timers", Stopwatch.IsHighResolution ? "Using" : "Not using");
            Console.WriteLine();
            Console.WriteLine("Event wait 1ms test");
            // Each line is the priority padded to 12 characters and the bucket's summary, or "No
            // data" before its first sample.
            foreach (var entry in childOutput)
            {
                Console.WriteLine("    {0} {1}", entry.Key.ToString().PadRight(12), entry.Value);
            }
        }

        void SelectForm()
        {
            foreach (var entry in childOutput)
            {
                // Buckets are reset one by one, each under its own lock, so a thread sampling
                // during the loop may add a value to a bucket just after its reset.
                entry.Value.ViewAction();
            }
        }

        void ViewFunction()
        {
            // The new thread is not a background thread and has no handler, so the exception
            // reaches the process's unhandled-exception handling.
            new Thread(() => { throw new Exception("Cause some unhandled exception chaos to see how the system copes with it."); }).Start();
        }

        void RemoveView()
        {
            if (!ProcessUtil.ConnectTreeNode)
            {
                return;
            }

            // An existing category is deleted and recreated, so reinstalling replaces the old
            // counter definitions.
            if (PerformanceCounterCategory.Exists($"PRIRORA Latency"))
            {
                Console.WriteLine("Removing previous version of \"PRIRORA Latency\" category...");
                PerformanceCounterCategory.Delete($"PRIRORA Latency");
                Console.WriteLine("Removed.");
            }

            Console.WriteLine("Installing \"PRIRORA Latency\" categroy...");
            if (!PerformanceCounterCategory.Exists($"PRIRORA Latency"))
            {
                CleanCommand();
            }

            // Threads open their counters only once, at start-up, which is why a restart is needed
            // before values appear.
            Console.WriteLine("Installed. You must restart this application to enable monitoring.");
            Console.WriteLine("Then you can fire up perfmon and try and monitor the counters under \"PRIRORA Latency\"");
        }

        void BatchBuildNetwork(object nameInstance)
        {
            Utils.TextFileContext.ExitContext();
            ThreadPriority priority = (ThreadPriority)nameInstance;
            PerformanceCounter counter = null;
            PerformanceCounter counterMin = null;

            // A failed counter setup is traced and leaves both counters null, so the thread still
            // measures latency but writes no counters.
            if (ProcessUtil.ConnectTreeNode)
            {
                try
                {
                    if (PerformanceCounterCategory.Exists($"PRIRORA Latency"))
                    {
                        // The instance name is the AppDomain's friendly name, matching the
                        // multi-instance category from CleanCommand; ReadOnly false is required to
                        // set RawValue.
                        counter = new PerformanceCounter($"PRIRORA Latency", PublishActivator(priority), AppDomain.CurrentDomain.FriendlyName)
                        {
                            ReadOnly = false
                        };
                        counterMin = new PerformanceCounter($"PRIRORA Latency", BuildAspect(priority), AppDomain.CurrentDomain.FriendlyName)
                        {
                            ReadOnly = false
                        };
                    }
                }
                catch (Exception e)
                {
                    handlerHandle.TraceEvent(TraceEventType.Error, 0, "Error checking if performace counter for latency exists: {0}", e);
                }
            }

            try
            {
                Thread.Sleep(queryMap * 1000);
                long start = Stopwatch.GetTimestamp();
                long last = Stopwatch.GetTimestamp(); // last == the start time the last time the performance counters were updated
                long max = long.MinValue; // The highest latency of the last second
                // Nothing sets this event, so WaitOne(1) always runs to its 1 ms timeout, and any
                // overrun beyond that is the latency being measured.
                AutoResetEvent sleeper = new AutoResetEvent(false);
                while (!DeviceSite.ApplicationHasBegunShuttingDown)
                {
                    sleeper.WaitOne(1);

                    long actual = Stopwatch.GetTimestamp();
                    // Measured in Stopwatch ticks from start to now, covering the wait plus any
                    // delay before the thread was scheduled again.
                    childOutput[priority].CloseDirectory(actual - start);
                    if (counter != null && counterMin != null)
                    {
                        // max holds the worst latency since the last counter write and is reset to
                        // the current sample, not to long.MinValue, after each write.
                        if (actual - start > max)
                        {
                            max = actual - start;
                        }
                        // If no value has be written for the last second
                        if (OutlineEventArgs.ReplaceCondition(actual - last) > 1000)
                        {
                            // The first counter gets the window's worst latency, e.g. 15 after
                            // samples of 2, 15 and 3 ms; the second gets the bucket's all-time
                            // maximum, which only REset clears.
                            counter.RawValue = (long)OutlineEventArgs.ReplaceCondition(max);
                            counterMin.RawValue = (long)OutlineEventArgs.ReplaceCondition(childOutput[priority].ClearComponent);
                            max = actual - start;
                            last = actual;
                        }
                    }

                    var latency = OutlineEventArgs.ReplaceCondition(actual - start);
                    // Thresholds are strict: 120 ms traces a warning, 50 ms an information event,
                    // and 40 ms or less nothing.
                    if (latency > 100)
                    {
                        handlerHandle.TraceEvent(TraceEventType.Warning, 0,
                            "{0} priority thread ran after {1}ms", priority, OutlineEventArgs.ReplaceCondition(actual - start));

                        if (priority == ThreadPriority.Normal) // Don't want all threads messages listed. So just the one is sufficient.
                        {
                            NavigateForm(string.Format("{0} thread latency of {1}", ProcessUtil.NavigateForm, latency));
                        }
                    }
                    else if (latency > 40)
                    {
                        handlerHandle.TraceEvent(TraceEventType.Information, 0,
                            "{0} priority thread ran after {1}ms", priority, OutlineEventArgs.ReplaceCondition(actual - start));

                        if (priority == ThreadPriority.Normal) // Don't want all threads messages listed. So just the one is sufficient.
                        {
                            NavigateForm(string.Format("{0} thread latency of {1}", ProcessUtil.NavigateForm, latency));
                        }
                    }

                    // start is taken after tracing and messaging, so time spent reporting a slow
                    // sample is not counted in the next one.
                    start = Stopwatch.GetTimestamp();
                }
            }
            catch (Exception e)
            {
                // An exception ends only this priority's loop; the other threads keep measuring.
                handlerHandle.TraceEvent(TraceEventType.Error, 0, "Latency checking thread exits due to {0}", e);
            }
        }


        void NavigateForm(string nameInstance)
        {
            if (!wrapperInstance)
            {
                return;
            }

            this.nameInstance?.Invoke(nameInstance);
        }

        /// <summary>
        /// Counter names derive from the priority text, e.g. "Max Normal latency in last second";
        /// CleanCommand and the threads both call these helpers so the names match.
        /// </summary>
        string PublishActivator(ThreadPriority nameInstance)
        {
            return "Max " + nameInstance + " latency in last second";
        }

        string BuildAspect(ThreadPriority nameInstance)
        {
            return "Max " + nameInstance + " latency";
        }

        void CleanCommand()
        {
            if (!ProcessUtil.ConnectTreeNode)
            {
                return;
            }

            // Five priorities give ten NumberOfItems32 counters: first every last-second counter,
            // then every overall one.
            CounterCreationDataCollection Collection = new CounterCreationDataCollection();
            foreach (ThreadPriority _ in Enum.GetValues(typeof(ThreadPriority)))
            {
                CounterCreationData counter = new CounterCreationData()
                {
                    CounterType = PerformanceCounterType.NumberOfItems32,
                    CounterName = PublishActivator(_)
                };
                Collection.Add(counter);
            }

            foreach (ThreadPriority _ in Enum.GetValues(typeof(ThreadPriority)))
            {
                CounterCreationData counterMin = new CounterCreationData()
                {
                    CounterType = PerformanceCounterType.NumberOfItems32,
                    CounterName = BuildAspect(_)
                };
                Collection.Add(counterMin);
            }

            PerformanceCounterCategory.Create($"PRIRORA Latency", "Show latency of threads",
                PerformanceCounterCategoryType.MultiInstance, Collection);
        }
        #endregion Private Methods

        #region Inner classes

        /// <summary>
        /// Keeps min, max, sum and count of latency samples in Stopwatch ticks; every member takes
        /// syncLock because a measuring thread writes while console commands read or reset.
        /// </summary>
        private class EmulatorDesigner
        {
            #region Properties
            /// <summary>
            /// Gets the max.
            /// </summary>
            /// <value>The max.</value>
            public long ClearComponent
            {
                get { lock (syncLock) { return handlerHandle; } }
            }
            #endregion Properties
            #region Public Methods

            public void CloseDirectory(long nameInstance)
            {
                lock (syncLock)
                {
                    // Starting from Int64.MaxValue and Int64.MinValue means the first sample sets
                    // both min and max.
                    if (nameInstance < this.nameInstance)
                        this.nameInstance = nameInstance;

                    if (nameInstance > handlerHandle)
                        handlerHandle = nameInstance;

                    childOutput += nameInstance;
                    queryMap++;
                }
            }

            public void ViewAction()
            {
                lock (syncLock)
                {
                    nameInstance = Int64.MaxValue;
                    handlerHandle = Int64.MinValue;
                    childOutput = 0;
                    queryMap = 0;
                }
            }
            #endregion Public Methods

            #region Private Methods

            public override string ToString()
            {
                lock (syncLock)
                {
                    // A zero count returns "No data" before the average would divide by it.
                    if (queryMap == 0)
                        return "No data";

                    // The average divides the tick sum by the count in whole ticks before
                    // conversion, so it is truncated: a sum of 7 over 2 samples gives 3 ticks.
                    return string.Format("Min {0,5:0.000}, ", OutlineEventArgs.ReplaceCondition(nameInstance)) +
                            string.Format("Max {0,9:####0.000}, ", OutlineEventArgs.ReplaceCondition(handlerHandle)) +
                            string.Format("Ave {0,5:0.000}, ", OutlineEventArgs.ReplaceCondition(childOutput / queryMap)) +
                            string.Format("Count {0}", queryMap);
                }
            }
            #endregion Private Methods

            #region Fields
            private long childOutput;
            private int queryMap;
            private long nameInstance = Int64.MaxValue;
            private long handlerHandle = Int64.MinValue;
            private readonly object syncLock = new object();
            #endregion Fields
        }
        #endregion
    }
}
