namespace PRIRORA.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.PerformanceData;
    using System.Threading;
    using PRIRORA.CmdInterp;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Thread tests
    /// </summary>
    public class TextFileStack
    {
        public delegate void FunctionHelper(string message);

        private static readonly SeverityTraceSource trace = new SeverityTraceSource(@"ThreadTest");

        /// <summary>
        /// Holds one entry per ThreadPriority. Each entry is added before its thread starts, so
        /// LatencyThread can index by priority without checking.
        /// </summary>
        private readonly Dictionary<ThreadPriority, Solution> latencies = new Dictionary<ThreadPriority, Solution>();

        private readonly int startDelaySeconds;

        public FunctionHelper currentCategory;

        private bool showMessages;

        private void ToggleMessages()
        {
            this.showMessages = !this.showMessages;
            Console.WriteLine(@"{0} latency messages on status bar.", this.showMessages ? @"Show" : @"Don't show");
        }

        private void SetMaxThreads(ImageType arguments)
        {
            int numWorkerThreads;
            // These names must match the PartitionSerializer names registered for POolMAx in the
            // constructor.
            arguments.ExtractNetwork(@"worker max", out numWorkerThreads);
            int completionPortThreads;
            arguments.ExtractNetwork(@"completion port max", out completionPortThreads);
            // ThreadPool.SetMaxThreads changes nothing and returns false if the values are below
            // the current minimums or the processor count. The result is not checked here.
            ThreadPool.SetMaxThreads(numWorkerThreads, completionPortThreads);
        }

        private void SetMinThreads(ImageType arguments)
        {
            int numWorkerThreads;
            arguments.ExtractNetwork(@"worker min", out numWorkerThreads);
            int completionPortThreads;
            arguments.ExtractNetwork(@"completion port min", out completionPortThreads);
            // ThreadPool.SetMinThreads changes nothing and returns false if the values exceed the
            // current maximums. The result is not checked here.
            ThreadPool.SetMinThreads(numWorkerThreads, completionPortThreads);
        }

        private void ShowPool()
        {
            int workerThreads, completionPortThreads;
            // Available is the maximum minus the threads currently in use, not the idle count.
            ThreadPool.GetAvailableThreads(out workerThreads, out completionPortThreads);
            int minWorkerThreads, minCompletionPortThreads;
            ThreadPool.GetMinThreads(out minWorkerThreads, out minCompletionPortThreads);
            int maxWorkerThreads, maxCompletionPortThreads;
            ThreadPool.GetMaxThreads(out maxWorkerThreads, out maxCompletionPortThreads);
            Console.WriteLine(@"Worker Threads ..........  Min:{0} Max{1} Available{2}", minWorkerThreads,
                maxWorkerThreads, workerThreads);
            Console.WriteLine(@"Completion Port Threads .. Min:{0} Max{1} Available{2}", minCompletionPortThreads,
                maxCompletionPortThreads, completionPortThreads);
        }

        private void ShowRunTimes()
        {
            Console.WriteLine(@"{0} High resolution timers", Stopwatch.IsHighResolution ? @"Using" : @"Not using");
            Console.WriteLine();
            Console.WriteLine(@"Event wait 1ms test");

            foreach (var priority in this.latencies)
            {
                Console.WriteLine(@"    {0} {1}", priority.Key, priority.Value);
            }
        }

        private void ResetRunTimes()
        {
            foreach (var value in this.latencies.Values)
            {
                value.Reset();
            }
        }

        private void CauseChaos()
        {
            // Run this in a thread, when it gets unhandled exception the whole process shuts down... Only way to tell we can keep on running is to restart.
            new Thread(() =>
            {
                // An exception left unhandled on a plain Thread ends the whole process, which is
                // what this command sets out to show.
                throw new Exception(@"Cause some unhandled exception chaos to see how the system copes with it.");
            }).Start();
        }

        private void InstallCounters()
        {
            // Only install if greater than 120 seconds because it's a waste otherwise. Allow greater granularity for monitoring purposes.
            if (!ProcessUtil.AddResource) return;

            // The old category is deleted first, so the recreated counter set always matches the
            // names CreateCounterCategory builds now.
            if (PerformanceCounterCategory.Exists(@"PRIRORA Latency"))
            {
                Console.WriteLine(@"Removing previous version of ""PRIRORA Latency"" category...");
                PerformanceCounterCategory.Delete(@"PRIRORA Latency");
                Console.WriteLine(@"Removed.");
            }

            Console.WriteLine(@"Installing ""PRIRORA Latency"" categroy...");

            // If not installed already, create it now. If this is installed here, it will not get removed so users can still benefit from the neat monitoring equipment even if not running Crossroads.
            if (!PerformanceCounterCategory.Exists(@"PRIRORA Latency")) this.CreateCounterCategory();

            // Counters in a newly created category only open in a process started after the
            // creation, which is why LatencyThread only finds them after a restart.
            Console.WriteLine(@"Installed. You must restart this application to enable monitoring.");
            Console.WriteLine(@"Then you can fire up perfmon and try and monitor the counters under ""PRIRORA Latency""");
        }

        public TextFileStack(int startDelaySeconds = 0)
        {
            // Register the commands in the root menu.
            //  If user types THREADTEST in the management server, it goes to the menu Threadtest.
            //   user types RUN in the management server, it will do the run command.
            var menuSite = Singleton<AspectService>.Instance.DisconnectPackage( 
                @"Threadtest", @"The Thread Tester.");
            menuSite.UnregisterActivator(
                new StoreEditor(@"RUn", @"Show minimum and maximum run times", this.ShowRunTimes))

                .UnregisterActivator(
                    new StoreEditor(@"REset", @"Reset minimum and maximum runtimes", this.ResetRunTimes))
                .UnregisterActivator(
                    new StoreEditor(@"Chaos", @"Try and cause an unhandled exception", this.CauseChaos))
                .UnregisterActivator(
                    new StoreEditor(@"POol", @"Show available Threadpool threads", this.ShowPool))
                .UnregisterActivator(
                    new StoreEditor(@"POolMIn", @"Set the minimum number of Threadpool threads <worker> <completion port>",
                        new ReferenceEventArgs(this.SetMinThreads),
                        new PartitionSerializer(@"worker min", @"Min Number of worker threads"),
                        new PartitionSerializer(@"completion port min", @"Min number of completion port threads")))
                .UnregisterActivator(
                    new StoreEditor(@"POolMAx", @"Set the maximum number of Threadpool threads <worker> <completion port>",
                        new ReferenceEventArgs(this.SetMaxThreads),
                        new PartitionSerializer(@"worker max", @"Max Number of worker threads"),
                        new PartitionSerializer(@"completion port max", @"Max number of completion port threads")));

            if (ProcessUtil.AddResource)
            {
                menuSite.UnregisterActivator(
                    new StoreEditor(@"Install", @"Install counters so latency can be monitored from perfmon.", this.InstallCounters));
            }

            menuSite.UnregisterActivator(
                new StoreEditor(@"Message", @"Toggles showing of latency messages on the status bar", this.ToggleMessages));

            this.startDelaySeconds = startDelaySeconds;

            // One background thread and one latency entry for each ThreadPriority value. There are
            // five values, from Lowest to Highest.
            foreach (ThreadPriority priority in Enum.GetValues(typeof (ThreadPriority)))
            {
                // Every entry is added before any thread starts, so no thread reads the
                // dictionary while it is still changing.
                this.latencies.Add(priority, new Solution());
            }

            foreach (ThreadPriority priority in Enum.GetValues(typeof (ThreadPriority)))
            {

                // IsBackground stops these endless loops from keeping the process alive on exit.
                var thread = new Thread(this.LatencyThread)
                {
                    IsBackground = true,
                    Priority = priority,
                    Name = @"EventThreadtest " + priority
                };

                // The priority is passed as the thread state, since all threads share the one
                // LatencyThread method.
                thread.Start(priority);

                StoreCollection.ResolveCommand(thread);
            }
        }

        private class Solution
        {
            private long total;
            private int count;
            /// <summary>
            /// min and max start at the extremes so the first Add replaces both. ToString shows "No
            /// data" while count is zero, so the sentinels are never printed.
            /// </summary>
            private long min = long.MaxValue;
            private long max = long.MinValue;

            public long Max
            {
                get
                {
                    return this.max;
                }
            }

            public void Add(long latency)
            {
                if (latency < this.min)
                {
                    this.min = latency;
                }

                if (latency > this.max)
                {
                    this.max = latency;
                }

                // total is summed in raw Stopwatch ticks and is only converted for display.
                this.total += latency;

                // Could overflow, but it would take a /long/ time, so I'm not concerned...
                this.count++;
            }

            public void Reset()
            {
                this.min = long.MaxValue;
                this.max = long.MinValue;
                this.total = 0;
                this.count = 0;
            }

            public override string ToString()
            {
                // The average uses integer division of ticks, so it is truncated before
                // conversion. For example, a total of 10 over 3 samples gives 3.
                return this.count == 0
                    ? @"No data"
                    : @"Min " + MethodOptions.ProcessVector(this.min)
                      + @" Max " + MethodOptions.ProcessVector(this.max)
                      + @" Ave " + MethodOptions.ProcessVector(this.total / this.count);
            }
        }

        /// <summary>
        /// Thread to test it.
        /// </summary>
        /// <param name="state">Thread priority.</param>
        private void LatencyThread(object state)
        {
            StoreCollection.ResolveCommand();

            var priority = (ThreadPriority) state;
            // Both counters stay null unless publishing is enabled and the category exists. The
            // loop then skips every counter update.
            PerformanceCounter counter = null, maxCounter = null;

            // Only publish if requested (which only happens if > 120 seconds
            if (ProcessUtil.AddResource)
            {
                // Try find performance counter...
                try
                {
                    // Could be the category does get created with counters but are not registered - so we check it for counter name.
                    if (PerformanceCounterCategory.Exists(@"PRIRORA Latency"))
                    {
                        // The instance name is the AppDomain friendly name, so each process writes
                        // its own instance of the multi-instance category. ReadOnly must be false
                        // to set RawValue.
                        counter = new PerformanceCounter(@"PRIRORA Latency", this.LastSecondCounterName(priority),
                            AppDomain.CurrentDomain.FriendlyName) { ReadOnly = false };
                        maxCounter = new PerformanceCounter(@"PRIRORA Latency", this.MaxCounterName(priority),
                            AppDomain.CurrentDomain.FriendlyName) { ReadOnly = false };
                    }
                }
                catch (Exception e)
                {
                    // Counter will be null. Don't need to do anything special
                    trace.TraceEvent(TraceEventType.Error, 0,
                        @"Error checking if performace counter for latency exists: {0}", e);
                }
            }

            try
            {
                // Sleep for a while, it churns out a lot of diagnostic info while starting up.
                Thread.Sleep(this.startDelaySeconds * 1000);

                // Both timestamps are Stopwatch ticks. They are only converted through
                // MethodOptions.ProcessVector before being compared or printed.
                var loopStart = Stopwatch.GetTimestamp();
                var lastSample = Stopwatch.GetTimestamp();
                // Starts at long.MinValue so the first measured latency always replaces it.
                long maxLatency = long.MinValue;

                // The event is never signalled, so WaitOne(1) is a 1 ms timed wait. The measured
                // gap is how long the thread took to be scheduled again after it.
                var enentWaiter = new AutoResetEvent(false);

                while (!ProjectToken.ApplicationHasBegunShuttingDown)
                {
                    enentWaiter.WaitOne(1);

                    // See how long it's been since we were last scheduled.
                    var timeNow = Stopwatch.GetTimestamp();
                    // The sample covers the 1 ms wait plus the rest of the previous loop pass, so
                    // it is never below the wait itself.
                    this.latencies[priority].Add(timeNow - loopStart);

                    // If have performance counters, update them too.
                    if (counter != null && maxCounter != null)
                    {
                        if (timeNow - loopStart > maxLatency) maxLatency = timeNow - loopStart;

                        // We only update them every second. This is just for assisting monitoring so no need to update them often.
                        if (MethodOptions.ProcessVector(timeNow - lastSample) > 1000.0)
                        {
                            // The last-second counter gets the highest latency since the previous
                            // publish. That value is then reset to the current sample at 738.
                            counter.RawValue = (long) MethodOptions.ProcessVector(maxLatency);
                            // The overall counter gets the all-time maximum from Solution, which
                            // only the REset command clears.
                            maxCounter.RawValue =
                                (long) MethodOptions.ProcessVector(this.latencies[priority].Max);

                            maxLatency = timeNow - loopStart;
                            lastSample = timeNow;
                        }
                    }

                    // Print out a trace message if scheduled time was greater than double threshhold.
                    var elapsed = MethodOptions.ProcessVector(timeNow - loopStart);
                    // Over 100 logs a warning and over 40 logs information. Only the Normal
                    // priority thread reports to the status bar.
                    if (elapsed > 100)
                    {
                        trace.TraceEvent(TraceEventType.Warning, 0,
                            @"{0} priority thread ran after {1}ms", priority,
                            MethodOptions.ProcessVector(timeNow - loopStart));

                        if (priority == ThreadPriority.Normal)
                        {
                            this.ShowMessage(string.Format(@"{0} thread latency of {1}", ProcessUtil.ReduceDialog, elapsed));
                        }
                    }
                    else if (elapsed > 40)
                    {
                        trace.TraceEvent(TraceEventType.Information, 0,
                            @"{0} priority thread ran after {1}ms", priority,
                            MethodOptions.ProcessVector(timeNow - loopStart));

                        if (priority == ThreadPriority.Normal)
                        {
                            this.ShowMessage(string.Format(@"{0} thread latency of {1}", ProcessUtil.ReduceDialog, elapsed));
                        }
                    }
                    // loopStart is taken after the logging, so trace and message time are not
                    // counted in the next sample.
                    loopStart = Stopwatch.GetTimestamp();
                }
            }
            catch (Exception e)
            {
                // Any exception ends this priority's thread for good. Nothing restarts it.
                trace.TraceEvent(TraceEventType.Error, 0, @"Latency checking thread exits due to {0}", e);
            }
        }

        // Print out a message on command line if profiling enabled.
        private void ShowMessage(string message)
        {
            // Nothing is shown unless messages were toggled on and a handler is attached to
            // currentCategory.
            if (this.showMessages) this.currentCategory?.Invoke(message);
        }

        private string LastSecondCounterName(ThreadPriority priority)
        {
            // LatencyThread and CreateCounterCategory both build names through these two methods,
            // so the opened names match the created ones.
            return @"Max " + priority + @" latency in last second";
        }

        private string MaxCounterName(ThreadPriority priority)
        {
            return @"Max " + priority + @" latency";
        }

        /// <summary>
        /// Create a performance counter namespace for client to monitor latency.
        /// Particularly useful for Web Service and Message Processor services.
        /// </summary>
        private void CreateCounterCategory()
        {
            if (!ProcessUtil.AddResource) return;

            //
            // PerformanceCountersCreationDataCollection includes the counters we are interested in recording.
            //
            var systemCounter = new CounterCreationDataCollection();

            // Latency for each thread
            foreach (ThreadPriority priority in Enum.GetValues(typeof (ThreadPriority)))
            {
                // NumberOfItems32 holds a 32-bit value, so RawValue set by LatencyThread is stored
                // in that range.
                var counter = new CounterCreationData
                {
                    CounterType = PerformanceCounterType.NumberOfItems32,
                    CounterName = this.LastSecondCounterName(priority)
                };
                systemCounter.Add(counter);
            }
            foreach (ThreadPriority priority in Enum.GetValues(typeof (ThreadPriority)))
            {
                var counter = new CounterCreationData
                {
                    CounterType = PerformanceCounterType.NumberOfItems32,
                    CounterName = this.MaxCounterName(priority)
                };
                systemCounter.Add(counter);
            }

            // MultiInstance lets each process write its own instance, named by its AppDomain in
            // LatencyThread.
            PerformanceCounterCategory.Create(@"PRIRORA Latency", @"Show latency of threads",
                PerformanceCounterCategoryType.MultiInstance, systemCounter);
        }
    }
}
