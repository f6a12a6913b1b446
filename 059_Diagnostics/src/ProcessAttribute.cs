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
    /// Measures how long threads of each priority take to run an empty event loop,
    /// with console commands to show the results.
    /// </summary>
    public class ProcessAttribute
    {
        /// <summary>
        /// Source of sequence of warning and error messages.
        /// </summary>
        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("ThreadTest");

        /// <summary>
        /// Map of thread priority to the recorded information.
        /// </summary>
        private readonly Dictionary<ThreadPriority, StoreCollection> threadStore = new Dictionary<ThreadPriority, StoreCollection>();

        /// <summary>
        /// Do we want to see latency messages on status bar?
        /// </summary>
        private bool recordMessages;

        /// <summary>
        /// The number of seconds that must have elapsed before the thread starts
        /// recording its impressions.
        /// </summary>
        private readonly int threadOpeningDuration;

        /// <summary>
        /// For a call back from a status bar command.
        /// </summary>
        /// <param name="message">message to display</param>
        public delegate void PathConverter(string message);

        /// <summary>
        /// Receives latency messages for the status bar.
        /// </summary>
        public PathConverter recordingDatabase;

        #region ctors

        /// <summary>
        /// Starts one thread for each thread priority and reports how long it
        /// takes each thread to run an empty event loop.
        /// </summary>
        /// <param name="threadOpeningDuration">to give other threads a chance to
        /// start before.</param>
        public ProcessAttribute(int threadOpeningDuration = 0)
        {
            // Constructing the object registers its console commands, so each instance adds
            // another command set.
            DatabaseDictionary cmdSet = Singleton<CommandStream>.Instance.AddFile("Threadtest", "The Thread Tester.");

            cmdSet.ResolvePackage(new AspectResolver("RUn", "Show minimum and maximum run times", this.ShowRunTimes));
            cmdSet.ResolvePackage(new AspectResolver("REset", "Reset minimum and maximum runtimes", this.ResetRunTimes));
            cmdSet.ResolvePackage(new AspectResolver("Chaos", "Try and cause an unhandled exception", this.CauseChaos));
            cmdSet.ResolvePackage(new AspectResolver("POol", "Show available Threadpool threads", this.ShowThreadPool));
            cmdSet.ResolvePackage(new AspectResolver("POolMIn", "Set the minimum number of Threadpool threads <worker> <completion port>", this.SetMinThreads, new PackageInvoker("worker min", "Min Number of worker threads"), new PackageInvoker("completion port min", "Min number of completion port threads")));
            cmdSet.ResolvePackage(new AspectResolver("POolMAx", "Set the maximum number of Threadpool threads <worker> <completion port>", this.SetMaxThreads, new PackageInvoker("worker max", "Max Number of worker threads"), new PackageInvoker("completion port max", "Max number of completion port threads")));

            if (ProcessUtil.RegisterQueue)
            {
                cmdSet.ResolvePackage(new AspectResolver("Install", "Install counters so latency can be monitored from perfmon.", this.InstallCounters));
            }

            cmdSet.ResolvePackage(new AspectResolver("Message", "Toggles showing of latency messages on the status bar", this.ToggleMessages));

            this.threadOpeningDuration = threadOpeningDuration;

            // One background thread per ThreadPriority value, each named after and running at that
            // priority, so the results can be compared side by side.
            foreach (ThreadPriority p in Enum.GetValues(typeof(ThreadPriority)))
            {
                this.threadStore.Add(p, new StoreCollection());
            }

            foreach (ThreadPriority p in Enum.GetValues(typeof(ThreadPriority)))
            {
                // Every priority gets its store before any thread starts, so the lookup in
                // MeasureLatency always finds it.
                Thread t = new Thread(this.MeasureLatency)
                {
                    IsBackground = true,
                    Priority = p,
                    Name = "EventThreadtest " + p
                };
                t.Start(p);

                LineContext.EnableToolbar(t);
            }
        }
        #endregion

        /// <summary>
        /// Toggles showing of latency messages on the status bar
        /// </summary>
        private void ToggleMessages()
        {
            this.recordMessages = !this.recordMessages;

            Console.WriteLine("{0} latency messages on status bar.", this.recordMessages ? "Show" : "Don't show");
        }

        /// <summary>
        /// Set the maximum number of thread pool threads.
        /// </summary>
        /// <param name="command">The console command.</param>
        private void SetMaxThreads(ActivityContext command)
        {
            Int32 worker;
            // The out values come from the named parameters declared when POolMAx was registered.
            command.JoinSelection("worker max", out worker);

            Int32 completionPort;
            command.JoinSelection("completion port max", out completionPort);

            // ThreadPool.SetMaxThreads returns false without a change when a value is below the
            // current minimum or the processor count; that result is not checked.
            ThreadPool.SetMaxThreads(worker, completionPort);
        }

        /// <summary>
        /// Set the minimum number of thread pool threads.
        /// </summary>
        /// <param name="command">The console command.</param>
        private void SetMinThreads(ActivityContext command)
        {
            Int32 worker;
            command.JoinSelection("worker min", out worker);

            Int32 completionPort;
            command.JoinSelection("completion port min", out completionPort);

            // ThreadPool.SetMinThreads likewise returns false without a change when a value is
            // above the current maximum.
            ThreadPool.SetMinThreads(worker, completionPort);
        }

        /// <summary>
        /// Show available thread pool threads.
        /// </summary>
        private void ShowThreadPool()
        {
            // Display the number of available thread pool threads
            Int32 availableWorkerThreads;
            Int32 availableCompletionPortThreads;

            ThreadPool.GetAvailableThreads(out availableWorkerThreads, out availableCompletionPortThreads);

            // Display the current minimum thread pool threads
            Int32 minWorkerThreads;
            Int32 minCompletionPortThreads;

            ThreadPool.GetMinThreads(out minWorkerThreads, out minCompletionPortThreads);

            // Display the current max thread pool threads
            Int32 maxWorkerThreads;
            Int32 maxCompletionPortThreads;

            ThreadPool.GetMaxThreads(out maxWorkerThreads, out maxCompletionPortThreads);

            Console.WriteLine("Worker Threads ..........  Min:{0} Max{1} Available{2}", minWorkerThreads, maxWorkerThreads, availableWorkerThreads);
            Console.WriteLine("Completion Port Threads .. Min:{0} Max{1} Available{2}", minCompletionPortThreads, maxCompletionPortThreads, availableCompletionPortThreads);
        }

        /// <summary>
        /// Show minimum and maximum run times
        /// </summary>
        private void ShowRunTimes()
        {
            Console.WriteLine("{0} High resolution timers", Stopwatch.IsHighResolution ? "Using" : "Not using");
            Console.WriteLine();

            Console.WriteLine("Event wait 1ms test");
            foreach (KeyValuePair<ThreadPriority, StoreCollection> pair in this.threadStore)
            {
                Console.WriteLine("    {0} {1}", pair.Key.ToString().PadRight(12), pair.Value);
            }
        }

        /// <summary>
        /// Reset minimum and maximum runtimes
        /// </summary>
        private void ResetRunTimes()
        {
            foreach (KeyValuePair<ThreadPriority, StoreCollection> pair in this.threadStore)
            {
                pair.Value.Reset();
            }
        }

        /// <summary>
        /// Throws an unhandled exception on a new thread.
        /// </summary>
        private void CauseChaos()
        {
            // The exception is thrown on a plain thread with no handler, so by .NET rules it is
            // unhandled and normally ends the process.
            Thread t = new Thread(() =>
                                      {
                                          throw new Exception("Cause some unhandled exception chaos to see how the system copes with it.");
                                      });

            t.Start();
        }

        /// <summary>
        /// Producing output for Perfmon
        /// </summary>
        private void InstallCounters()
        {
            if (!ProcessUtil.RegisterQueue)
            {
                return;
            }

            // Remove any previous version of our category, then create it again.
            if (PerformanceCounterCategory.Exists("PRIRORA Latency"))
            {
                Console.WriteLine("Removing previous version of \"PRIRORA Latency\" category...");
                PerformanceCounterCategory.Delete("PRIRORA Latency");
                Console.WriteLine("Removed.");
            }

            Console.WriteLine("Installing \"PRIRORA Latency\" categroy...");
            // The category was deleted just above, so this check normally passes and the counters
            // are recreated.
            if (!PerformanceCounterCategory.Exists("PRIRORA Latency"))
            {
                this.CreateCounters();
            }

            // MeasureLatency opens its counters only when its thread starts, so threads already
            // running keep writing nothing until a restart.
            Console.WriteLine("Installed. You must restart this application to enable monitoring.");
            Console.WriteLine("Then you can fire up perfmon and try and monitor the counters under \"PRIRORA Latency\"");
        }

        /// <summary>
        /// The latency measuring threadtest
        /// </summary>
        /// <param name="o">The thread priority to use.</param>
        private void MeasureLatency(object o)
        {
            LineContext.EnableToolbar();

            ThreadPriority p = (ThreadPriority)o;

            PerformanceCounter latencyLastSecond = null;
            PerformanceCounter latencySinceStart = null;

            if (ProcessUtil.RegisterQueue)
            {
                try
                {
                    // With no category the counters stay null and only the in-memory statistics
                    // are kept.
                    if (PerformanceCounterCategory.Exists("PRIRORA Latency"))
                    {
                        // One instance per AppDomain friendly name, which matches the
                        // MultiInstance category created by CreateCounters.
                        latencyLastSecond = new PerformanceCounter("PRIRORA Latency", this.LastSecondCounterName(p), AppDomain.CurrentDomain.FriendlyName) { ReadOnly = false };
                        latencySinceStart = new PerformanceCounter("PRIRORA Latency", this.SinceStartCounterName(p), AppDomain.CurrentDomain.FriendlyName) { ReadOnly = false };
                    }
                }
                catch (Exception ex)
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, "Error checking if performace counter for latency exists: {0}", ex);
                }
            }

            try
            {
                // The delay is in seconds, so 5 waits 5000 ms before measuring starts.
                Thread.Sleep(this.threadOpeningDuration * 1000);

                long latency = Stopwatch.GetTimestamp();
                long last1SecondMeasurementTimestamp = Stopwatch.GetTimestamp();
                // MinValue makes the first reading always become the worst seen.
                long worstLatencySeenInLast1Second = Int64.MinValue;

                AutoResetEvent waiter = new AutoResetEvent(false);

                while (!PathScope.ApplicationHasBegunShuttingDown)
                {
                    // Waits 1 ms on an event that is never set, so the measured gap is the wait
                    // plus however long the thread took to be scheduled again.
                    waiter.WaitOne(1);

                    long latency2 = Stopwatch.GetTimestamp();
                    // Readings are stored in raw Stopwatch ticks; conversion happens only when
                    // they are shown or published.
                    StoreCollection storeCollection = this.threadStore[p];
                    storeCollection.Record(latency2 - latency);

                    if (latencyLastSecond != null && latencySinceStart != null)
                    {
                        if (latency2 - latency > worstLatencySeenInLast1Second)
                        {
                            worstLatencySeenInLast1Second = latency2 - latency;
                        }

                        // about once a second we reset the worst latency in last second and update
                        // what is the worst latency over application lifetime
                        if (SolutionContext.UnregisterMemory(latency2 - last1SecondMeasurementTimestamp) > 1000f)
                        {
                            // The counters are NumberOfItems32, so the published values are meant
                            // to stay within 32 bits.
                            latencyLastSecond.RawValue = (long)SolutionContext.UnregisterMemory(worstLatencySeenInLast1Second);
                            latencySinceStart.RawValue = (long)SolutionContext.UnregisterMemory(storeCollection.Max);
                            // The current reading starts the next window, so a slow gap right at
                            // the edge is not lost.
                            worstLatencySeenInLast1Second = latency2 - latency; // start a new last 1 second series
                            last1SecondMeasurementTimestamp = latency2;
                        }
                    }

                    float timeTaken = SolutionContext.UnregisterMemory(latency2 - latency);

                    // Above 100 is a warning and above 40 only information; just the Normal
                    // priority thread reports to the status bar.
                    if (timeTaken > 100f)
                    {
                        Logger.TraceEvent(TraceEventType.Warning, 0, "{0} priority thread ran after {1}ms", p, SolutionContext.UnregisterMemory(latency2 - latency));

                        if (p == ThreadPriority.Normal)
                        {
                            this.ShowMessage(string.Format("{0} thread latency of {1}", ProcessUtil.HideRegistry, timeTaken));
                        }
                    }
                    else if (timeTaken > 40f)
                    {
                        Logger.TraceEvent(TraceEventType.Information, 0, "{0} priority thread ran after {1}ms", p, SolutionContext.UnregisterMemory(latency2 - latency));
                        if (p == ThreadPriority.Normal)
                        {
                            this.ShowMessage(string.Format("{0} thread latency of {1}", ProcessUtil.HideRegistry, timeTaken));
                        }
                    }

                    // The timestamp is taken again after logging, so time spent on logging and
                    // messages is not counted as latency.
                    latency = Stopwatch.GetTimestamp();
                }
            }
            catch (Exception ex)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "Latency checking thread exits due to {0}", ex);
            }
        }

        /// <summary>
        /// Pass the message to the status bar callback, if messages are shown.
        /// </summary>
        /// <param name="message">the message</param>
        private void ShowMessage(string message)
        {
            if (!this.recordMessages)
            {
                return;
            }

            // Copied to a local so a concurrent change to the field between the null check and the
            // call cannot cause a null call.
            PathConverter callback = this.recordingDatabase;
            if (callback != null)
            {
                callback(message);
            }
        }

        /// <summary>
        /// Last second counter name.
        /// </summary>
        /// <param name="priority">the thread priority</param>
        /// <returns>the counter name</returns>
        private string LastSecondCounterName(ThreadPriority priority)
        {
            // These names must match the counters created in CreateCounters, or opening them in
            // MeasureLatency fails.
            return "Max " + priority + " latency in last second";
        }

        /// <summary>
        /// Since start counter name.
        /// </summary>
        /// <param name="priority">the thread priority</param>
        /// <returns>the counter name</returns>
        private string SinceStartCounterName(ThreadPriority priority)
        {
            return "Max " + priority + " latency";
        }

        /// <summary>
        /// Create perfmon counters
        /// </summary>
        private void CreateCounters()
        {
            if (!ProcessUtil.RegisterQueue)
            {
                return;
            }

            CounterCreationDataCollection counters = new CounterCreationDataCollection();

            foreach (ThreadPriority p in Enum.GetValues(typeof(ThreadPriority)))
            {
                CounterCreationData lastSecond = new CounterCreationData
                {
                    CounterType = PerformanceCounterType.NumberOfItems32,
                    CounterName = this.LastSecondCounterName(p)
                };

                counters.Add(lastSecond);
            }

            foreach (ThreadPriority p in Enum.GetValues(typeof(ThreadPriority)))
            {
                CounterCreationData lastSecond = new CounterCreationData
                                                     {
                                                         CounterType = PerformanceCounterType.NumberOfItems32,
                                                         CounterName = this.SinceStartCounterName(p)
                                                     };

                counters.Add(lastSecond);
            }

            // Every counter is created in one call; the category cannot be extended later without
            // deleting it.
            PerformanceCounterCategory.Create("PRIRORA Latency", "Show latency of threads", PerformanceCounterCategoryType.MultiInstance, counters);
        }

        /// <summary>
        /// Latency statistics for one thread priority.
        /// </summary>
        private class StoreCollection
        {
            /// <summary>
            /// The total latency measured
            /// </summary>
            private long totalLatency;

            /// <summary>
            /// The number of measurements taken
            /// </summary>
            private long count;

            /// <summary>
            /// The minimul latency measured
            /// </summary>
            private long min = Int64.MaxValue;

            /// <summary>
            /// The maximum latency measured since we were reset
            /// </summary>
            private long max = Int64.MinValue;

            /// <summary>
            /// Gets Max
            /// </summary>
            public long Max
            {
                // Still Int64.MinValue until the first Record after construction or Reset.
                get { return this.max; }
            }

            /// <summary>
            /// Record a latency reading.
            /// </summary>
            /// <param name="latency">the latency</param>
            public void Record(long latency)
            {
                // Records come from a single measuring thread per priority, while Reset and
                // ToString run on the console thread without locking.
                if (latency < this.min)
                {
                    this.min = latency;
                }

                if (latency > this.max)
                {
                    this.max = latency;
                }

                // no need to worry about overflow since these are typically of magnitude ~1e7 and overflow wont occur until cummulative latency is about 1e9 seconds
                // 2^63 ticks = 2^63 * 1/10,000,000 seconds = 2^63 * 0.1µs = 2^63 * 100ns, 2^40-ish s = a millennia
                this.totalLatency += latency;

                this.count++;
            }

            /// <summary>
            /// Reset min, max, count and totalLatency.
            /// </summary>
            public void Reset()
            {
                this.min = Int64.MaxValue;
                this.max = Int64.MinValue;
                this.totalLatency = 0;
                this.count = 0;
            }

            /// <summary>
            /// Overridden ToString()
            /// </summary>
            /// <returns>A string representation.</returns>
            public override string ToString()
            {
                // Also keeps the average below from dividing by zero.
                if (this.count == 0)
                {
                    return "No data";
                }

                return string.Format("Min {0,5:0.000}, ", SolutionContext.UnregisterMemory(this.min))
                       + string.Format("Max {0,9:####0.000}, ", SolutionContext.UnregisterMemory(this.max))
                       + string.Format("Ave {0,5:0.000}, ", SolutionContext.UnregisterMemory(this.totalLatency / this.count))
                       + string.Format("Count {0}", this.count);
            }
        }
    }
}
