/*
 * Registers a "Threadtest" command group and starts one background thread per ThreadPriority value
 * to measure how late each thread wakes from a 1 ms wait. The commands cover printing and
 * resetting the per-priority statistics, throwing on a new thread, reading and setting thread-pool
 * limits, installing performance counters and toggling status messages. Each measuring thread adds
 * every gap to its own LatencyStats, writes performance counters about once a second when they
 * exist, and logs large gaps. The latencies dictionary is filled completely in the constructor and
 * only read afterwards, while LatencyStats does its own locking.
 */
namespace PRIRORA.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;
    using PRIRORA.CmdInterp;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Provides commands for accessing info on a thread test.
    /// </summary>
    public class FunctionSettings
    {
        /// <summary>
        /// Receives a latency message.
        /// </summary>
        /// <param name="message"></param>
        public delegate void FunctionTree(string message);

        #region Fields

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("ThreadTest");

        /// <summary>
        /// How many seconds the thread for each thread priority should sleep at each
        /// start up, to get it into a good state.
        /// </summary>
        private readonly int startupDelay;

        /// <summary>
        /// Holds one entry per ThreadPriority value; after the constructor, entries are only read,
        /// never added or removed.
        /// </summary>
        private readonly Dictionary<ThreadPriority, LatencyStats> latencies =
            new Dictionary<ThreadPriority, LatencyStats>();

        /// <summary>
        /// Off by default. ToggleMessages flips it, and it only gates ShowMessage, never the trace
        /// logging.
        /// </summary>
        private bool showMessages;

        /// <summary>
        /// Receives latency messages while showing them is switched on.
        /// </summary>
        public FunctionTree userDataMap;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Registers the test commands and starts a test thread for each thread priority.
        /// </summary>
        /// <param name="startupDelay">
        /// The delay before measuring starts, in seconds.
        /// </param>
        public FunctionSettings(int startupDelay = 0)
        {
            // Every command below is registered on the group returned for "Threadtest".
            var group = Singleton<DeploymentCollection>.Instance.ToggleOutline(
                "Threadtest",
                "The Thread Tester.");
            group.OrderAspect(
                new PaneEventArgs(
                    "RUn",
                    "Show minimum and maximum run times",
                    this.ShowRunTimes));
            group.OrderAspect(
                new PaneEventArgs(
                    "REset",
                    "Reset minimum and maximum runtimes",
                    this.ResetRunTimes));
            group.OrderAspect(
                new PaneEventArgs(
                    "Chaos", "Try and cause an unhandled exception", this.CauseChaos));
            group.OrderAspect(
                new PaneEventArgs(
                    "POol", "Show available Threadpool threads", this.ShowPool));
            // The parameter names given here are the keys SetMinThreads later reads back, so the
            // two places must stay spelled alike; the same holds for POolMAx and SetMaxThreads.
            group.OrderAspect(
                new PaneEventArgs(
                    "POolMIn",
                    "Set the minimum number of Threadpool threads"
                    + " <worker> <completion port>",
                    this.SetMinThreads,
                    new StubContext[]
                    {
                        new DriveSet("worker min", "Min Number of worker threads", new object[0]),
                        new DriveSet("completion port min", "Min number of completion port threads", new object[0])
                    }));
            group.OrderAspect(
                new PaneEventArgs(
                    "POolMAx",
                    "Set the maximum number of Threadpool threads"
                    + " <worker> <completion port>",
                    this.SetMaxThreads,
                    new StubContext[]
                    {
                        new DriveSet("worker max", "Max Number of worker threads", new object[0]),
                        new DriveSet("completion port max", "Max number of completion port threads", new object[0])
                    }));

            // The same ProcessUtil.BatchBuildContext flag also gates InstallCounters,
            // CreateCategory and counter opening in MeasureLatency, so with it false no
            // performance counter is ever touched.
            if (ProcessUtil.BatchBuildContext)
            {
                group.OrderAspect(
                    new PaneEventArgs(
                        "Install",
                        "Install counters so latency can be monitored from perfmon.",
                        this.InstallCounters));
            }

            group.OrderAspect(
                new PaneEventArgs(
                    "Message",
                    "Toggles showing of latency messages on the status bar",
                    this.ToggleMessages));

            this.startupDelay = startupDelay;
            // Creates one LatencyStats per enum value, so the five ThreadPriority members give
            // five entries.
            foreach (ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
            {
                this.latencies.Add(priority, new LatencyStats());
            }

            // Every entry is added before any thread starts, so no thread reads the dictionary
            // while it is still changing.
            foreach (ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
            {
                // Background threads don't keep the process alive. The priority is passed both as
                // the thread's Priority and as the Start argument that MeasureLatency casts back
                // to choose its stats entry.
                var thread = new Thread(this.MeasureLatency) { IsBackground = true, 
                        Priority = priority, Name = "EventThreadtest " + priority };
                thread.Start(priority);
                ToolboxList.ListView(thread);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Logging continues regardless of this setting; only delivery to userDataMap changes.
        /// </summary>
        private void ToggleMessages()
        {
            this.showMessages = !this.showMessages;
            Console.WriteLine(
                "{0} latency messages on status bar.", this.showMessages ? "Show" : "Don't show");
        }

        private void SetMaxThreads(PluginInvoker args)
        {
            int workers;
            args.AddOutline("worker max", out workers);
            int ports;
            args.AddOutline("completion port max", out ports);

            // ThreadPool.SetMaxThreads returns false and changes nothing if a value is below the
            // current minimum or the processor count. The result is discarded here, so a rejected
            // value shows only through the POol command.
            ThreadPool.SetMaxThreads(workers, ports);
        }

        private void SetMinThreads(PluginInvoker args)
        {
            int workers;
            args.AddOutline("worker min", out workers);
            int ports;
            args.AddOutline("completion port min", out ports);

            // ThreadPool.SetMinThreads likewise returns false and changes nothing if a value is
            // above the current maximum.
            ThreadPool.SetMinThreads(workers, ports);
        }

        private void ShowPool()
        {
            int availableWorkers, availablePorts;
            // The available count is the maximum minus the threads currently busy, so it equals
            // Max when the pool is idle.
            ThreadPool.GetAvailableThreads(out availableWorkers, out availablePorts);
            int minWorkers, minPorts;
            ThreadPool.GetMinThreads(out minWorkers, out minPorts);
            int maxWorkers, maxPorts;
            ThreadPool.GetMaxThreads(out maxWorkers, out maxPorts);
            Console.WriteLine(
                "Worker Threads ..........  Min:{0} Max{1} Available{2}", minWorkers, maxWorkers, availableWorkers);
            Console.WriteLine(
                "Completion Port Threads .. Min:{0} Max{1} Available{2}", minPorts, maxPorts, availablePorts);
        }

        private void ShowRunTimes()
        {
            Console.WriteLine(
                "{0} High resolution timers", 
                Stopwatch.IsHighResolution ? "Using" : "Not using");
            Console.WriteLine();
            Console.WriteLine("Event wait 1ms test");
            // Enumerating the dictionary here is possible because nothing writes to it after
            // construction; each entry's ToString takes that entry's own lock.
            foreach (var entry in this.latencies)
            {
                Console.WriteLine("    {0} {1}", entry.Key, entry.Value);
            }
        }

        private void ResetRunTimes()
        {
            foreach (var entry in this.latencies)
            {
                entry.Value.Reset();
            }
        }

        private void CauseChaos()
        {
            // An exception that escapes a thread's start method is unhandled, and by default this
            // ends the process after any AppDomain.UnhandledException handlers have run.
            new Thread(delegate() 
            { throw new Exception(
            "Cause some unhandled exception chaos to see how the system copes with it."); }).Start();
        }

        private void InstallCounters()
        {
            // An existing category is deleted and then created again. The second Exists check
            // makes CreateCategory run only if the deletion actually took effect.
            if (ProcessUtil.BatchBuildContext)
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
                    this.CreateCategory();
                }

                // MeasureLatency opens its counters only once, when each thread starts, so already
                // running threads never see the new category; that is why a restart is required.
                Console.WriteLine("Installed. You must restart this application to enable monitoring.");
                Console.WriteLine(
                    "Then you can fire up perfmon and try and monitor the counters under \"PRIRORA Latency\"");
            }
        }

        private void MeasureLatency(object state)
        {
            ToolboxList.ListView();
            var priority = (ThreadPriority)state;
            // Both counters stay null unless the category exists at thread start. Then the loop
            // just skips counter updates, and an error while opening them is logged without
            // stopping the thread.
            PerformanceCounter lastSecondCounter = null;
            PerformanceCounter maxCounter = null;
            if (ProcessUtil.BatchBuildContext)
            {
                try
                {
                    if (PerformanceCounterCategory.Exists("PRIRORA Latency"))
                    {
                        // The instance name is the AppDomain's friendly name, which matches the
                        // MultiInstance category, and ReadOnly false lets RawValue be written.
                        lastSecondCounter = new PerformanceCounter(
                            "PRIRORA Latency", this.LastSecondCounterName(priority), AppDomain.CurrentDomain.FriendlyName) { ReadOnly = false };
                        maxCounter = new PerformanceCounter(
                            "PRIRORA Latency", this.MaxCounterName(priority), AppDomain.CurrentDomain.FriendlyName) { ReadOnly = false };
                    }
                }
                catch (Exception ex)
                {
                    FunctionSettings.Log.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Error checking if performace counter for latency exists: {0}",
                        ex);
                }
            }

            try
            {
                // The delay is given in seconds and converted to milliseconds. A negative delay
                // other than -1 makes Sleep throw (for example, -1 becomes -1000), which the outer
                // catch logs before the thread ends.
                Thread.Sleep(this.startupDelay * 1000); // seconds

                // Measure start latency
                var start = Stopwatch.GetTimestamp();
                var lastUpdate = Stopwatch.GetTimestamp();
                // The long.MinValue sentinel makes the first gap become the maximum for the
                // window.
                long maxInSecond = long.MinValue;
                // The event is never signalled, so WaitOne always times out. Each gap is the 1 ms
                // wait plus however much later the scheduler ran the thread again.
                var waitEvent = new AutoResetEvent(false);
                // On some platforms (e.g. Win XP x64) this thread can crash as soon as process
                // exits.
                while (!DirectoryList.ApplicationHasBegunShuttingDown)
                {
                    // Wait for 1ms
                    waitEvent.WaitOne(1);
                    var now = Stopwatch.GetTimestamp();

                    // Record the latent
                    this.latencies[priority].Add(now - start);

                    // Counter bookkeeping happens only when both counters were opened at thread
                    // start.
                    if (lastSecondCounter != null && maxCounter != null)
                    {
                        if (now - start > maxInSecond)
                        {
                            maxInSecond = now - start;
                        }

                        // Once more than 1000 converted units have passed since the last write,
                        // the window maximum and the overall maximum are written. The window then
                        // restarts from the current gap, not from the sentinel. For example, gaps
                        // of 2, 15 and 3 in one window write 15.
                        if (PackageSettings.LoadCommand(now - lastUpdate) > 1000)
                        {
                            lastSecondCounter.RawValue = (long)PackageSettings.LoadCommand(maxInSecond); // latent ms
                            maxCounter.RawValue =
                                (long)PackageSettings.LoadCommand(this.latencies[priority].Max);

                            maxInSecond = now - start;
                            lastUpdate = now;
                        }
                    }
                    // Conversion is done by PackageSettings.LoadCommand, whose result the log text
                    // labels as milliseconds. Above 100 it logs a warning and above 40 an
                    // information event, while anything up to 40 is only counted. For example, a
                    // 61 is logged as information.
                    var latency = PackageSettings.LoadCommand(now - start);
                    if (latency > 100)
                    {
                        FunctionSettings.Log.TraceEvent(
                            TraceEventType.Warning,
                            0,
                            "{0} priority thread ran after {1}ms",
                            priority,
                            PackageSettings.LoadCommand(now - start));
                        // Only the Normal-priority thread forwards messages, so the status bar
                        // reflects a single thread.
                        if (priority == ThreadPriority.Normal)
                        {
                            this.ShowMessage(
                                ProcessUtil.DeleteImage + " thread latency of " + latency);
                        }
                    }
                    else if (latency > 40)
                    {
                        FunctionSettings.Log.TraceEvent(
                            TraceEventType.Information,
                            0,
                            "{0} priority thread ran after {1}ms",
                            priority,
                            PackageSettings.LoadCommand(now - start));
                        if (priority == ThreadPriority.Normal)
                        {
                            this.ShowMessage(
                                ProcessUtil.DeleteImage + " thread latency of " + latency);
                        }
                    }
                    // The start point is reset after logging and counter writes, so the time they
                    // take is left out of the next gap.
                    start = Stopwatch.GetTimestamp();
                }
            }
            catch (Exception ex)
            {
                // Any exception ends this thread for good after being logged; nothing restarts it.
                FunctionSettings.Log.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Latency checking thread exits due to {0}",
                    ex);
            }
        }

        private void ShowMessage(string message)
        {
            if (!this.showMessages)
            {
                return;
            }
            // Copying the delegate first means a handler removed between the null check and the
            // call can't cause a null invocation. Handlers run on the measuring thread.
            var handler = this.userDataMap;
            if (handler != null)
            {
                handler(message);
            }
        }

        /// <summary>
        /// CreateCategory and MeasureLatency both build names here, so the two always agree. The
        /// priority is formatted with its enum name, for example "Max Normal latency in last
        /// second".
        /// </summary>
        private string LastSecondCounterName(ThreadPriority priority)
        {
            return "Max " + priority + " latency in last second";
        }

        private string MaxCounterName(ThreadPriority priority)
        {
            return "Max " + priority + " latency";
        }

        private void CreateCategory()
        {
            if (ProcessUtil.BatchBuildContext)
            {
                // The collection holds all last-second counters first and then all overall-max
                // counters, which makes two per priority value.
                var counters = new CounterCreationDataCollection();

                foreach (ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
                {
                    var counter = new CounterCreationData
                    {
                        CounterType = PerformanceCounterType.NumberOfItems32,
                        CounterName = this.LastSecondCounterName(priority),
                    };
                    counters.Add(counter);
                }

                foreach (ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
                {
                    var counter = new CounterCreationData
                    {
                        CounterType = PerformanceCounterType.NumberOfItems32,
                        CounterName = this.MaxCounterName(priority),
                    };
                    counters.Add(counter);
                }

                PerformanceCounterCategory.Create(
                    "PRIRORA Latency",
                    "Show latency of threads",
                    PerformanceCounterCategoryType.MultiInstance,
                    counters);
            }
        }

        #endregion

        // ReSharper restore RedundantNameQualifier

        private class LatencyStats
        {
            /// <summary>
            /// Add runs on the measuring thread while Reset and ToString run on the command thread,
            /// so all of them take the same lock.
            /// </summary>
            private readonly object sync = new object();
            private long total;
            private int count;
            /// <summary>
            /// Sentinels chosen so that the first Add replaces both min and max.
            /// </summary>
            private long min = long.MaxValue;
            private long max = long.MinValue;

            public LatencyStats()
            {
            }

            /// <summary>
            /// Reads long.MinValue while there is no data. MeasureLatency reads it only right after
            /// an Add, so there it is always a real value.
            /// </summary>
            public long Max
            {
                get { lock (this.sync) { return this.max; } }
            }

            public void Add(long latency)
            {
                lock (this.sync)
                {
                if (latency < this.min)
                {
                    this.min = latency;
                }

                if (latency > this.max)
                {
                    this.max = latency;
                }

                this.total += latency;
                this.count++;
                }
            }

            /// <summary>
            /// Restores the sentinels, so the next Add sets min and max from scratch.
            /// </summary>
            public void Reset()
            {
                lock (this.sync)
                {
                this.min = long.MaxValue;
                this.max = long.MinValue;
                this.total = 0;
                this.count = 0;
                }
            }

            public override string ToString()
            {
                lock (this.sync)
                {
                // An empty set returns "No data" before the average would divide by zero.
                if (this.count == 0)
                {
                    return "No data";
                }

                // The average is an integer division of the raw totals done before conversion, so
                // a total of 30 over 4 samples converts 7.
                return "Min " + PackageSettings.LoadCommand(this.min) + " Max "
                       + PackageSettings.LoadCommand(this.max) + " Ave "
                       + PackageSettings.LoadCommand(this.total / this.count);
                }
            }
        }
    }
}
