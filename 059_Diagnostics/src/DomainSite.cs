/*
 * Measures thread scheduling latency for each ThreadPriority value. The constructor registers
 * console menu commands and starts one background thread per priority. Each thread loops on a 1 ms
 * wait and records how long it actually took to wake. Timings go into a per-priority RunTimeStats
 * entry that the menu commands print or reset. In development mode the threads also write to
 * multi-instance performance counters, which the Install command creates. Normal-priority delays
 * can be forwarded to nextPropStore while message display is toggled on. Other commands inspect or
 * resize the thread pool, or start a thread that throws.
 */
using PRIRORA.CmdInterp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Runtime;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using static PRIRORA.Severity.SeverityTraceSource;

namespace PRIRORA.Diagnostics
{
    public class DomainSite
    {

        #region Private variables

        /// <summary>
        /// Running min, max, total and count of elapsed Stopwatch ticks for one priority. Min
        /// starts at long.MaxValue and max at long.MinValue, so the first Add replaces both.
        /// </summary>
        private class RunTimeStats
        {
            /// <summary>
            /// Raw ticks, still long.MinValue until the first Add.
            /// </summary>
            public long Maximum { get { return MaxTicks; } }

            long MinTicks = long.MaxValue;
            long MaxTicks = long.MinValue;
            long Overall = 0;
            int Count = 0;

            public void Add(long elapsed)
            {
                if (elapsed < MinTicks)
                    MinTicks = elapsed;
                if (elapsed > MaxTicks)
                    MaxTicks = elapsed;

                Overall += elapsed;
                Count++;
            }

            public void Reset()
            {
                MinTicks = long.MaxValue;
                MaxTicks = long.MinValue;
                Overall = 0;
                Count = 0;
            }

            public override string ToString()
            {
                // Each tick value passes through EnablePane before printing. The average is
                // integer division of ticks, 0 with no samples: Overall 25 over Count 4 gives 6
                // ticks before conversion.
                return $"Min {AspectHelperServerLayout.EnablePane(MinTicks)} Max {AspectHelperServerLayout.EnablePane(MaxTicks)} Ave {AspectHelperServerLayout.EnablePane(Count == 0 ? 0 : Overall / Count)}";
            }
        }
        public delegate void ToolbarEventArgs(string message);
        /// <summary>
        /// Receives latency text from ShowLatencyMessage; while it is null the messages are
        /// dropped.
        /// </summary>
        public ToolbarEventArgs nextPropStore;

        /// <summary>
        /// Holds an entry for every ThreadPriority value, added in the constructor only, so
        /// measuring threads just index existing entries.
        /// </summary>
        private readonly Dictionary<ThreadPriority, RunTimeStats> stats = new Dictionary<ThreadPriority, RunTimeStats>();
        /// <summary>
        /// Seconds each measuring thread sleeps before its first measurement.
        /// </summary>
        private readonly int startDelaySeconds;

        private bool showLatencyMessages = false;
        /// <summary>
        /// Static and created lazily, so every CauseChaos call reuses one delegate.
        /// </summary>
        private static ThreadStart chaosThreadStart;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ThreadTest", true);

        #endregion


        #region Constructor

        /// <summary>
        /// The parameter is the start delay in seconds and is unrelated to the field of the same
        /// name. The measuring threads start before the constructor returns.
        /// </summary>
        public DomainSite(int nextPropStore = 0)
        {

            // Adds a "Threadtest" menu on the shared PathConverter instance; each item gets a
            // name, a help text and the method it runs.
            PRIRORA.CmdInterp.PartitionSerializer topMenu = PRIRORA.UtilsLib.Singleton<PathConverter>.Instance.OrderStream("Threadtest", "The Thread Tester.");

            topMenu.CheckMenuItem(new TreeNodeSerializer("RUn", "Show minimum and maximum run times", () => ShowRunTimes()));
            topMenu.CheckMenuItem(new TreeNodeSerializer("REset", "Reset minimum and maximum runtimes", () => ResetRunTimes()));
            topMenu.CheckMenuItem(new TreeNodeSerializer("Chaos", "Try and cause an unhandled exception", () => CauseChaos()));



            topMenu.CheckMenuItem(new TreeNodeSerializer("POol", "Show available Threadpool threads", () => ShowThreadPool()));

            // The two TextFileManager arguments are later read back by these exact names in
            // SetPoolMinimum; POolMAx below works the same way.
            topMenu.CheckMenuItem(new TreeNodeSerializer(
                    "POolMIn",
                    "Set the minimum number of Threadpool threads <worker> <completion port>",
                    new MethodAttribute((v) => SetPoolMinimum(v)),
                    new TextFileManager("worker min", "Min Number of worker threads"),
                    new TextFileManager("completion port min", "Min number of completion port threads")
                )
            );

            topMenu.CheckMenuItem(new TreeNodeSerializer(
                "POolMAx",
                "Set the maximum number of Threadpool threads <worker> <completion port>",
                new MethodAttribute((v) => SetPoolMaximum(v)),
                new TextFileManager("worker max", "Max Number of worker threads"),
                new TextFileManager("completion port max", "Max number of completion port threads")
                )
                );


            // Install is only offered in development mode, and InstallCounters checks the mode
            // again.
            if (ProcessUtil.IsInDevelopmentMode)
            {
                topMenu.CheckMenuItem(new TreeNodeSerializer("Install", "Install counters so latency can be monitored from perfmon.", () => InstallCounters()));
            }

            topMenu.CheckMenuItem(new TreeNodeSerializer("Message", "Toggles showing of latency messages on the status bar", () => ToggleLatencyMessages()));


            // Stored before any thread starts, because MeasureLatency reads it right after it
            // starts.
            startDelaySeconds = nextPropStore;

            // One stats entry and one background thread per ThreadPriority value. The dictionary
            // is filled before any thread starts, so no thread reads it while it is still changing.
            foreach (ThreadPriority tp in Enum.GetValues(typeof(ThreadPriority)))
            {
                stats.Add(tp, new RunTimeStats());
            }

            foreach (ThreadPriority tp in Enum.GetValues(typeof(ThreadPriority)))
            {

                // Priority is set before Start, so even the first wait runs at that priority.
                // IsBackground lets the process exit while these endless loops are still running.
                Thread thread = new Thread(new ParameterizedThreadStart(MeasureLatency)) { IsBackground = true, Priority = tp, Name = "EventThreadtest " + tp };
                thread.Start(tp);
                ToolbarEventArgsServerLayout.UncheckMethod(thread);
            }
        }



        #endregion


        private void ToggleLatencyMessages()
        {
            showLatencyMessages = !showLatencyMessages;

            Console.WriteLine("{0} latency messages on status bar.", showLatencyMessages ? "Show" : "Don't show");
        }


        /// <summary>
        /// Reads both limits by argument name. ThreadPool.SetMaxThreads returns false and keeps the
        /// old limits when it refuses the values, for example values below the current minimum.
        /// </summary>
        private void SetPoolMaximum(DriveInfo arguments)
        {
            arguments.ExitActivator("worker max", out int maxworker);
            arguments.ExitActivator("completion port max", out int maxac);

            ThreadPool.SetMaxThreads(maxworker, maxac);
        }

        private void SetPoolMinimum(DriveInfo arguments)
        {
            arguments.ExitActivator("worker min", out int minworker);
            arguments.ExitActivator("completion port min", out int minac);

            ThreadPool.SetMinThreads(minworker, minac);
        }

        /// <summary>
        /// Available counts are the maximum minus threads currently busy, so Max minus Available
        /// shows current use.
        /// </summary>
        private void ShowThreadPool()
        {
            ThreadPool.GetAvailableThreads(out int workerAvailable, out int portAvailable);

            ThreadPool.GetMinThreads(out int minWorker, out int minCompletionPort);

            ThreadPool.GetMaxThreads(out int maxWorker, out int maxCompletionPort);

            Console.WriteLine("Worker Threads ..........  Min:{0} Max{1} Available{2}", minWorker, maxWorker, workerAvailable);
            Console.WriteLine("Completion Port Threads .. Min:{0} Max{1} Available{2}", minCompletionPort, maxCompletionPort, portAvailable);
        }


        private void ShowRunTimes()
        {
            Console.WriteLine("{0} High resolution timers", Stopwatch.IsHighResolution ? "Using" : "Not using");
            Console.WriteLine();
            Console.WriteLine("Event wait 1ms test");

            // Lists priorities in dictionary order; a priority whose thread has not yet measured
            // shows the min and max start values.
            foreach (var priority in stats)
            {
                Console.WriteLine("    {0} {1}", priority.Key, priority.Value);
            }
        }

        private void ResetRunTimes()
        {
            foreach (var priority in stats)
            {
                priority.Value.Reset();
            }
        }

        /// <summary>
        /// Each call starts a new foreground thread whose exception nothing catches. By default in
        /// .NET, an unhandled exception ends the whole process.
        /// </summary>
        private void CauseChaos()
        {
            if (chaosThreadStart == null) chaosThreadStart = new ThreadStart(ThrowUnhandledException);
            new Thread(chaosThreadStart).Start();
        }


        /// <summary>
        /// Deletes and recreates the category so its counters match CreateCounters. Measuring
        /// threads open counters only when they start, hence the restart message.
        /// </summary>
        private void InstallCounters()
        {
            if (ProcessUtil.IsInDevelopmentMode)
            {
                if (PerformanceCounterCategory.Exists("PRIRORA Latency"))
                {
                    Console.WriteLine("Removing previous version of \"PRIRORA Latency\" category...");
                    PerformanceCounterCategory.Delete("PRIRORA Latency");
                    Console.WriteLine("Removed.");
                }

                Console.WriteLine("Installing \"PRIRORA Latency\" categroy...");
                if (!PerformanceCounterCategory.Exists("PRIRORA Latency"))
                {
                    CreateCounters();
                }
                Console.WriteLine("Installed. You must restart this application to enable monitoring.");
                Console.WriteLine("Then you can fire up perfmon and try and monitor the counters under \"PRIRORA Latency\"");
            }
        }


        /// <summary>
        /// Body of one measuring thread; state is the ThreadPriority boxed by Thread.Start.
        /// </summary>
        private void MeasureLatency(object state)
        {
            ToolbarEventArgsServerLayout.UncheckMethod();

            ThreadPriority priority = (ThreadPriority)state;
            // Both stay null outside development mode, when the category is missing, or when
            // opening fails, and that turns off counter updates in the loop.
            PerformanceCounter lastSecondCounter = null, maxCounter = null;

            if (ProcessUtil.IsInDevelopmentMode)
            {
                try
                {
                    if (PerformanceCounterCategory.Exists("PRIRORA Latency"))
                    {
                        // Each app domain writes its own instance, named by its friendly name;
                        // ReadOnly false is what allows RawValue to be set.
                        lastSecondCounter = new PerformanceCounter("PRIRORA Latency", LastSecondCounterName(priority), AppDomain.CurrentDomain.FriendlyName) { ReadOnly = false };
                        maxCounter = new PerformanceCounter("PRIRORA Latency", MaxCounterName(priority), AppDomain.CurrentDomain.FriendlyName) { ReadOnly = false };
                    }
                }
                catch (Exception e)
                {
                    // A failure here only loses the counters; the measurement loop below still
                    // runs.
                    trace.TraceEvent(TraceEventType.Error, 0, "Error checking if performace counter for latency exists: {0}", e);
                }
            }

            try
            {
                Thread.Sleep(startDelaySeconds * 1000);


                // Stopwatch timestamps are in Stopwatch.Frequency units, not DateTime ticks.
                long lastRun = Stopwatch.GetTimestamp(), lastDisplay = Stopwatch.GetTimestamp();

                // Worst gap within the current counter window of just over 1000 EnablePane units.
                long currentMax = long.MinValue;

                // The event is local and never set, so WaitOne(1) always times out and serves as a
                // 1 ms sleep.
                AutoResetEvent t = new AutoResetEvent(false);
                while (!ProcessUtil.ApplicationIsShuttingDown)
                {
                    t.WaitOne(1);

                    long now = Stopwatch.GetTimestamp();

                    // lastRun is taken at the end of the previous pass, so the gap covers only the
                    // wait plus the delay in waking, not the tracing below.
                    stats[priority].Add(now - lastRun);


                    if (lastSecondCounter != null && maxCounter != null)
                    {
                        if (now - lastRun > currentMax) currentMax = now - lastRun;
                        // Once more than 1000 EnablePane units have passed since the last publish,
                        // both counters are written and a new window begins.
                        if (AspectHelperServerLayout.EnablePane(now - lastDisplay) > 1000)
                        {
                            lastSecondCounter.RawValue = (long)AspectHelperServerLayout.EnablePane(currentMax);           //The max latency in the last second
                            maxCounter.RawValue = (long)AspectHelperServerLayout.EnablePane(stats[priority].Maximum); //Maximum latency since we last started
                            // Seeds the new window with the current gap instead of long.MinValue,
                            // so the next window's maximum is never below a real sample.
                            currentMax = now - lastRun;
                            lastDisplay = now;
                        }
                    }

                    // Thresholds are in EnablePane units: 150 logs only a warning and 55 only
                    // information, because of the else-if; 40 or less logs nothing.
                    float latency = AspectHelperServerLayout.EnablePane(now - lastRun);
                    if (latency > 100)
                    {
                        trace.TraceEvent(TraceEventType.Warning, 0, "{0} priority thread ran after {1}ms", priority, AspectHelperServerLayout.EnablePane(now - lastRun));
                        if (priority == ThreadPriority.Normal)
                        {
                            ShowLatencyMessage($"{ProcessUtil.ExecutableName} thread latency of {latency}"); //Only display latency for normal threads since they are likely our processing threads that we want to monitor.
                        }
                    }
                    else if (latency > 40)
                    {
                        trace.TraceEvent(TraceEventType.Information, 0, "{0} priority thread ran after {1}ms", priority, AspectHelperServerLayout.EnablePane(now - lastRun));
                        if (priority == ThreadPriority.Normal)
                        {
                            ShowLatencyMessage($"{ProcessUtil.ExecutableName} thread latency of {latency}"); //Only display latency for normal threads since they are likely our processing threads that we want to monitor.
                        }
                    }

                    // Taken after logging and messaging, so their cost is not counted in the next
                    // gap.
                    lastRun = Stopwatch.GetTimestamp();
                }
            }
            catch (Exception e)
            {
                // Any exception ends only this priority's loop; the other threads keep measuring.
                trace.TraceEvent(TraceEventType.Error, 0, "Latency checking thread exits due to {0}", e);
            }
            finally
            {
                // Runs on shutdown or on failure; null counters are skipped.
                lastSecondCounter?.Dispose();
                maxCounter?.Dispose();
            }
        }

        /// <summary>
        /// A message goes out only when display is toggled on and a handler is attached.
        /// </summary>
        private void ShowLatencyMessage(string message)
        {
            if (!showLatencyMessages) return;
            nextPropStore?.Invoke(message);
        }


        /// <summary>
        /// These names must match between CreateCounters and MeasureLatency; for Normal this gives
        /// "Max Normal latency in last second".
        /// </summary>
        private string LastSecondCounterName(ThreadPriority priority) => "Max " + priority + " latency in last second";

        private string MaxCounterName(ThreadPriority priority) => "Max " + priority + " latency";

        /// <summary>
        /// Builds two counters per priority: the one-second window maximum and the all-time
        /// maximum. MultiInstance lets each app domain publish its own instance under the same
        /// names.
        /// </summary>
        private void CreateCounters()
        {
            if (ProcessUtil.IsInDevelopmentMode)
            {
                CounterCreationDataCollection ccd = new CounterCreationDataCollection();

                // Create the counters. 
                foreach (var v in Enum.GetValues(typeof(ThreadPriority)))
                {
                    CounterCreationData latency = new CounterCreationData
                    {
                        CounterType = PerformanceCounterType.NumberOfItems32,
                        CounterName = LastSecondCounterName((ThreadPriority)v)
                    };
                    ccd.Add(latency);
                }

                foreach (var v in Enum.GetValues(typeof(ThreadPriority)))
                {
                    CounterCreationData Maxlatency = new CounterCreationData
                    {
                        CounterType = PerformanceCounterType.NumberOfItems32,
                        CounterName = MaxCounterName((ThreadPriority)v)
                    };
                    ccd.Add(Maxlatency);
                }
                // Create the category. 
                PerformanceCounterCategory.Create("PRIRORA Latency", "Show latency of threads", PerformanceCounterCategoryType.MultiInstance, ccd);
            }
        }



        /// <summary>
        /// Static, so the shared chaos delegate holds no reference to a DomainSite.
        /// </summary>
        private static void ThrowUnhandledException()
        {
            throw new Exception("Cause some unhandled exception chaos to see how the system copes with it.");
        }
    }
}
