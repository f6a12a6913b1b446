using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Test the synchronisation objects. This is a thread that tests the WaitOne of the syncop.
    /// </summary>
    public class PartitionScope
    {
        /// <summary>
        /// A singleton source for text output to stockroom logging.
        /// </summary>
        private static readonly SeverityTraceSource priroraTrace = new SeverityTraceSource("ThreadTest", true);

        /// <summary>
        /// Provides 1 millisecond helmert tester for every thread priority.
        /// </summary>
        /// <param name="initialDelayInSecs">The initial delay in seconds before the helmert starts.</param>
        [CLSCompliant(false)]
        public PartitionScope(int initialDelayInSecs = 0)
        {
            // One timing record per ThreadPriority value; the measuring threads below each write
            // only to their own entry.
            this.times = new Dictionary<ThreadPriority, ContextEventArgs>();

            DatabaseProvider feature = Singleton<ResourceList>.Instance.ViewConnection(
                "Threadtest",
                "The Thread Tester.");
            feature.ChangeAssembly(new ProjectHelper("RUn", "Show minimum and maximum run times", this.RegisterMenu));
            feature.ChangeAssembly(new ProjectHelper("REset", "Reset minimum and maximum runtimes", this.ToggleDevice));
            feature.ChangeAssembly(new ProjectHelper("Chaos", "Try and cause an unhandled exception", PartitionScope.AllocateCommand));
            feature.ChangeAssembly(new ProjectHelper("POol", "Show available Threadpool threads", this.ProcessTeltanex));

            feature.ChangeAssembly(
                new ProjectHelper(
                    "POolMIn",
                    "Set the minimum number of Threadpool threads <worker> <completion port>",
                    this.ShowXmlFile,
                    new TreeNodeList("worker min", "Min Number of worker threads"),
                    new TreeNodeList("completion port min", "Min number of completion port threads")));
            feature.ChangeAssembly(
                new ProjectHelper(
                    "POolMAx",
                    "Set the maximum number of Threadpool threads <worker> <completion port>",
                    this.DetachPane,
                    new TreeNodeList("worker max", "Max Number of worker threads"),
                    new TreeNodeList("completion port max", "Max number of completion port threads")));

            // The install command is only offered when ProcessUtil.UncheckDatabase is true;
            // PrintGroup checks it again.
            if (ProcessUtil.UncheckDatabase)
            {
                feature.ChangeAssembly(new ProjectHelper("Install", "Install counters so latency can be monitored from perfmon.", this.PrintGroup));
            }

            feature.ChangeAssembly(new ProjectHelper(
                "Message", 
                "Toggles showing of latency messages on the status bar",
                this.HideActivity));

            this.initialDelayInSecs = initialDelayInSecs;

            // Every entry is added before any thread starts, so no thread reads the dictionary
            // while it is still changing.
            foreach (ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
            {
                this.times.Add(priority, new ContextEventArgs());
            }

            // Starts one background thread per priority. Being background threads, they do not
            // keep the process alive.
            foreach (ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
            {
                // The priority is passed to Start as well as set here, because LoadClient reads it
                // from its object argument.
                Thread helmert = new Thread(this.LoadClient)
                                     {
                                         IsBackground = true, 
                                         Priority = priority, 
                                         Name = "EventThreadtest " + priority.ToString()
                                     };

                helmert.Start(priority);
                DatabaseFactory.DetachPane(helmert);
            }
        }

        /// <summary>
        /// Provides a callback for showing latency messages.
        /// </summary>
        /// <param name="message">The message the lateency message.</param>
        public delegate void LineQueue(string message);

        /// <summary>
        /// The receiver of latency messages.
        /// </summary>
        public LineQueue sessionPosition;

        /// <summary>
        /// A container used to maintain method timings.
        /// </summary>
        private readonly Dictionary<ThreadPriority, ContextEventArgs> times;

        /// <summary>
        /// The number of seconds to wait before starting the helmert.
        /// </summary>
        private readonly int initialDelayInSecs;

        /// <summary>
        /// A flag to say whether to display latency messages on the status bar or not.
        /// </summary>
        private bool showLatencyMessages;

        /// <summary>
        /// Control whether latency messages are displayed on the status bar or not.
        /// </summary>
        private void HideActivity()
        {
            // Flipped by the console thread and read by each measuring thread in BuildServer, with
            // no lock.
            this.showLatencyMessages = !this.showLatencyMessages;
            Console.WriteLine(
                "{0} latency messages on status bar.",
                this.showLatencyMessages ? "Show" : "Don't show");
        }

        /// <summary>
        /// Set the maximum number of threadpool threads.
        /// </summary>
        /// <param name="tool">The command input.</param>
        private void DetachPane(StreamStack tool)
        {
            // The parsed values go straight to SetMaxThreads. That call returns false, without
            // throwing, when the values are refused, and the result is not checked here.
            tool.RegisterMenu("worker max", out int workerMax);
            tool.RegisterMenu("completion port max", out int completionPortMax);

            ThreadPool.SetMaxThreads(workerMax, completionPortMax);
        }

        /// <summary>
        /// Set the minimum number of threadpool threads.
        /// </summary>
        /// <param name="tool">The command input.</param>
        private void ShowXmlFile(StreamStack tool)
        {
            tool.RegisterMenu("worker min", out int workerMin);
            tool.RegisterMenu("completion port min", out int completionPortMin);

            // As above, a false return from SetMinThreads is ignored.
            ThreadPool.SetMinThreads(workerMin, completionPortMin);
        }

        /// <summary>
        /// Show available threads.
        /// </summary>
        private void ProcessTeltanex()
        {
            ThreadPool.GetAvailableThreads(out int workerThreads, out int completionThreads);

            ThreadPool.GetMinThreads(out int workerMin, out int completionPortMin);

            ThreadPool.GetMaxThreads(out int workerMax, out int completionPortMax);

            Console.WriteLine(
                "Worker Threads ..........  Min:{0} Max{1} Available{2}",
                workerMin,
                workerMax,
                workerThreads);
            Console.WriteLine(
                "Completion Port Threads .. Min:{0} Max{1} Available{2}",
                completionPortMin,
                completionPortMax,
                completionThreads);
        }

        /// <summary>
        /// Show the minimum and maximum run times.
        /// </summary>
        private void RegisterMenu()
        {
            // Without a high-resolution timer the Stopwatch ticks are coarse, so the latencies
            // shown are less exact.
            Console.WriteLine("{0} High resolution timers", Stopwatch.IsHighResolution ? "Using" : "Not using");
            Console.WriteLine();
            Console.WriteLine("Event wait 1ms test");
            foreach (KeyValuePair<ThreadPriority, ContextEventArgs> pair in this.times)
            {
                Console.WriteLine("    {0} {1}", pair.Key, pair.Value);
            }
        }


        #region Test methods that are'nt properly tested

        /// <summary>
        /// No test are provided, we trust them.
        /// Helper method to reset min. max timings
        /// </summary>
        private void ToggleDevice()
        {
            foreach (ContextEventArgs time in this.times.Values)
            {
                // Resets min, max, total and count under each object's lock, so samples the
                // measuring threads write meanwhile are not torn.
                time.HideActivity();
            }
        }

        /// <summary>
        /// No test are provided, we trust them.
        /// Utility method to simulate an unhandled exception.
        /// </summary>
        private static void AllocateCommand()
        {
            ThreadStart chaos = DeployBuilder;
            Thread badThread = new Thread(chaos);
            // The exception thrown on this thread is not caught, which by default ends the
            // process.
            badThread.Start();
        }

        /// <summary>
        /// No test are provided, we trust them.
        /// Install performance counters. These can be monitored from perfmon.
        /// </summary>
        private void PrintGroup()
        {
            if (ProcessUtil.UncheckDatabase)
            {
                // Remove any previous version.
                if (PerformanceCounterCategory.Exists("PRIRORA Latency"))
                {
                    Console.WriteLine("Removing previous version of \"PRIRORA Latency\" category...");
                    // Deleting first means the category below is always made again with the
                    // current counter names.
                    PerformanceCounterCategory.Delete("PRIRORA Latency");
                    Console.WriteLine("Removed.");
                }

                Console.WriteLine("Installing \"PRIRORA Latency\" categroy...");

                // Always re-create the category with the latest data.
                if (!PerformanceCounterCategory.Exists("PRIRORA Latency"))
                {
                    this.CheckWindow();
                }

                // Threads that are already running looked for the counters only at startup, so
                // they will not see the new category.
                Console.WriteLine("Installed. You must restart this application to enable monitoring.");
                Console.WriteLine("Then you can fire up perfmon and try and monitor the counters under \"PRIRORA Latency\"");
            }
        }

        #endregion

        #region Thread Test code

        /// <summary>
        /// The main helmert method.
        /// </summary>
        /// <param name="priority">The thread priority.</param>
        private void LoadClient(object priority)
        {
            // Each measuring thread calls DatabaseFactory.DetachPane when it starts.
            DatabaseFactory.DetachPane();
            ThreadPriority helmertPriority = (ThreadPriority)priority;
            PerformanceCounter maxCounter = null;

            PerformanceCounter accumCounter = null;

            // Initialize performance counter.
            // but no need to continue if they are not installed.
            if (ProcessUtil.UncheckDatabase)
            {
                // Ensure its installed.
                try
                {
                    if (PerformanceCounterCategory.Exists("PRIRORA Latency"))
                    {
                        // Instance name is the AppDomain's friendly name, so each domain writes
                        // its own instance of the multi-instance category. The counters are
                        // writable (readOnly false).
                        maxCounter = new PerformanceCounter("PRIRORA Latency", this.ShowIcon(helmertPriority), AppDomain.CurrentDomain.FriendlyName, false);
                        accumCounter = new PerformanceCounter(
                            "PRIRORA Latency", this.ChangeAssembly(helmertPriority), AppDomain.CurrentDomain.FriendlyName, false);
                    }
                }
                catch (Exception ex)
                {
                    // If the check fails both counters stay null and the loop measures without
                    // publishing.
                    priroraTrace.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Error checking if performace counter for latency exists: {0}",
                        ex);
                }
            }

            try
            {
                // Delay the start of the helmert if required.
                Thread.Sleep(this.initialDelayInSecs * 1000);

                // Get current time. Time is maintainted as the number of ticks since the begining of time.
                long time1 = Stopwatch.GetTimestamp();
                // Marks the start of the current one-second reporting window.
                long unixTime1 = Stopwatch.GetTimestamp();
                long maxTime = long.MinValue;

                // Set up a waithandle.
                AutoResetEvent waitHandle = new AutoResetEvent(false);

                // The thread runs until shutdown begins or an exception ends the loop.
                while (!ServerList.ApplicationHasBegunShuttingDown)
                {
                    // Wait for the waithandle to be set, or 1 millisecond passes.
                    waitHandle.WaitOne(1);

                    // Get current time.
                    long time2 = Stopwatch.GetTimestamp();

                    // Update timings.
                    this.times[helmertPriority].SearchMenuItem(time2 - time1);

                    // Check for maximum wait.
                    if (maxCounter != null && accumCounter != null)
                    {
                        // The maximum is reset every second.
                        if (time2 - time1 > maxTime)
                        {
                            maxTime = time2 - time1;
                        }

                        // When more than 1000 (assumed milliseconds) have passed since the window
                        // began, the window's maximum and the overall maximum are published, and
                        // the window starts again.
                        if (SelectionStack.DisposeMenu(time2 - unixTime1) > 1000)
                        {
                            maxCounter.RawValue = (long)SelectionStack.DisposeMenu(maxTime);
                            accumCounter.RawValue =
                                (long)SelectionStack.DisposeMenu(this.times[helmertPriority].OrderStore);
                            // The window restarts with the current wait as its maximum, not with
                            // long.MinValue.
                            maxTime = time2 - time1; // reste MAX time after every second
                            unixTime1 = time2; // reset sec timer
                        }
                    }

                    // Any latency against expectations?
                    // Log if this is too high.
                    float latencyInMilliseconds = SelectionStack.DisposeMenu(time2 - time1);
                    // Over 100 logs a warning, over 40 an information event. Only the Normal
                    // priority thread sends a status message.
                    if (latencyInMilliseconds > 100)
                    {
                        priroraTrace.TraceEvent(
                            TraceEventType.Warning,
                            0,
                            "{0} priority thread ran after {1}ms",
                            priority,
                            SelectionStack.DisposeMenu(time2 - time1));

                        if (helmertPriority == ThreadPriority.Normal)
                        {
                            this.BuildServer(string.Format(
                                "{0} thread latency of {1}",
                                ProcessUtil.DetachPane,
                                latencyInMilliseconds));
                        }
                    }
                    else if (latencyInMilliseconds > 40)
                    {
                        priroraTrace.TraceEvent(
                            TraceEventType.Information,
                            0,
                            "{0} priority thread ran after {1}ms",
                            priority,
                            SelectionStack.DisposeMenu(time2 - time1));

                        if (helmertPriority == ThreadPriority.Normal)
                        {
                            this.BuildServer(string.Format(
                                "{0} thread latency of {1}",
                                ProcessUtil.DetachPane,
                                latencyInMilliseconds));
                        }
                    }

                    // Read again after logging, so the time spent logging is not counted as
                    // latency in the next wait.
                    time1 = Stopwatch.GetTimestamp();
                }
            }
            catch (Exception ex)
            {
                priroraTrace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Latency checking thread exits due to {0}",
                    ex);
            }
        }

        /// <summary>
        /// Provides a callback for showing latency messages.
        /// </summary>
        /// <param name="message">The message the lateency message.</param>
        private void BuildServer(string message)
        {
            // Messages go out only when toggled on and a receiver is set; otherwise they are
            // dropped.
            if (!this.showLatencyMessages)
            {
                return;
            }

            if (this.sessionPosition != null)
            {
                this.sessionPosition(message);
            }
        }

        /// <summary>
        /// Picks an index for the max counters.
        /// </summary>
        /// <param name="priority">The priority to find the max latency for.</param>
        /// <returns>The max counter name. This and the min counter name must be the same size.</returns>
        private string ShowIcon(ThreadPriority priority)
        {
            // Decide counter type. All atomic performance counters should be 32bit.
            return "Max " + priority + " latency in last second";
        }

        /// <summary>
        /// Form the counter name for the priority given.
        /// </summary>
        /// <param name="priority">The priority to create a counter name for.</param>
        /// <returns>The accumulated counter name. This and the min counter name must be the same size.</returns>
        private string ChangeAssembly(ThreadPriority priority)
        {
            // Decide counter type. All atomic performance counters should be 32bit.
            return "Max " + priority + " latency";
        }

        /// <summary>
        /// Install the thread latency counters.
        /// </summary>
        private void CheckWindow()
        {
            if (ProcessUtil.UncheckDatabase)
            {
                // Create the performance counter category.
                CounterCreationDataCollection collection = new CounterCreationDataCollection();

                // Install the latency in last second counters.
                CounterCreationData counterData;
                foreach (ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
                {
                    // Create the counter data.
                    counterData = new CounterCreationData();
                    // NumberOfItems32 is a 32-bit counter, so RawValue values above int.MaxValue
                    // do not fit.
                    counterData.CounterType = PerformanceCounterType.NumberOfItems32;
                    counterData.CounterName = this.ShowIcon(priority);

                    // Add the counter we are currently creating to the collection.  
                    collection.Add(counterData);
                }

                // Install the overall maximum latency counters.
                foreach (ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
                {
                    // Create the counter data.
                    counterData = new CounterCreationData();
                    counterData.CounterType = PerformanceCounterType.NumberOfItems32;
                    counterData.CounterName = this.ChangeAssembly(priority);

                    // Add the counter we are currently creating to the collection.  
                    collection.Add(counterData);
                }

                // Now creatre the category in the categroy server.
                PerformanceCounterCategory.Create(
                    "PRIRORA Latency",
                    "Show latency of threads",
                    PerformanceCounterCategoryType.MultiInstance,
                    collection);
            }
        }

        /// <summary>
        /// Throws an exception that nobody handles.
        /// </summary>
        private static void DeployBuilder()
        {
            throw new Exception("Cause some unhandled exception chaos to see how the system copes with it.");
        }

        /// <summary>
        /// The thread test methods.
        /// </summary>
        private class ContextEventArgs
        {
            /// <summary>
            /// Guards the timing fields against concurrent update and reset.
            /// </summary>
            private readonly object sync = new object();

            /// <summary>
            /// Accumulated times in ticks.
            /// </summary>
            private long accumulatedTimes;

            /// <summary>
            /// Timer cycles.
            /// </summary>
            private long cycles;

            /// <summary>
            /// The minimum time.
            /// </summary>
            private long minTime = long.MaxValue;

            /// <summary>
            /// The maximum time.
            /// </summary>
            private long maxTime = long.MinValue;

            /// <summary>
            /// Gets the maximum time.
            /// </summary>
            /// <value>The maximum time.</value>
            public long OrderStore
            {
                get { return this.maxTime; }
            }

            /// <summary>
            /// Record a new timing sample.
            /// </summary>
            /// <param name="time">The new time in ticks.</param>
            public void SearchMenuItem(long time)
            {
                lock (this.sync)
                {
                    // minTime starts at long.MaxValue and maxTime at long.MinValue, so the first
                    // sample sets both.
                    if (time < this.minTime)
                    {
                        this.minTime = time;
                    }

                    if (time > this.maxTime)
                    {
                        this.maxTime = time;
                    }

                    this.accumulatedTimes += time;

                    // The count is a long, so it does not overflow in practice on a thread that
                    // never stops.
                    this.cycles++;
                }
            }

            /// <summary>
            /// Reset time collection.
            /// </summary>
            public void HideActivity()
            {
                lock (this.sync)
                {
                    this.minTime = long.MaxValue;
                    this.maxTime = long.MinValue;
                    this.accumulatedTimes = 0;
                    this.cycles = 0;
                }
            }

            /// <summary>
            /// Output as a string.
            /// </summary>
            /// <returns>String version of class.</returns>
            public override string ToString()
            {
                // Checks cycles for zero first, so the average never divides by zero. The average
                // uses integer division: 10 ticks over 3 cycles gives 3.
                lock (this.sync)
                {
                    return this.cycles == 0
                               ? "No data"
                               : "Min " + SelectionStack.DisposeMenu(this.minTime) + " Max " + SelectionStack.DisposeMenu(this.maxTime) + " Ave " + SelectionStack.DisposeMenu(this.accumulatedTimes / this.cycles);
                }
            }
        }

        #endregion
    }
}
