/*
 * Measures how late threads wake from a 1 ms wait, using one background thread per ThreadPriority
 * value, and offers commands to show, reset and export the results. The constructor registers the
 * commands, fills the per-priority statistics table and only then starts the monitor threads. Each
 * thread runs MonitorLatency until ProcessUtil.FreeSelection is true, adding each measured delay
 * to its priority's LatencyStatistics, writing performance counters about once a second when they
 * are available, and logging or raising previousCaption when a delay is large. The show and reset
 * commands read and clear the same LatencyStatistics objects from whichever thread runs the
 * commands, which is why each object guards its fields with its own lock.
 */
namespace PRIRORA.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Diagnostics;
    using PRIRORA.CmdInterp;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    
    /// <summary>
    /// Class to collect latency statistics for threads, to run in a thread
    /// </summary>
    public class ClientSerializer
    {
        /// <summary>
        /// Event signature for Latency events
        /// </summary>
        /// <param name="message">Message that describes event</param>
        public delegate void ControlTree(string message);

        /// <summary>
        /// The Latency event is fired whenever there's excessive latency
        /// </summary>
        public ControlTree previousCaption;

        /// <summary>
        /// Holds one entry per ThreadPriority value, all added in the constructor before any
        /// monitor thread starts. After that the dictionary is only read, so it needs no lock of
        /// its own.
        /// </summary>
        private readonly Dictionary<ThreadPriority, LatencyStatistics> statistics;
        private readonly int startDelay;
        private bool showMessages;
        /// <summary>
        /// Shared by all instances and created the first time CauseChaos runs.
        /// </summary>
        private static ThreadStart chaosStart;

        /// <summary>
        /// Class to store statistics for a particular thread priority
        /// </summary>
        private class LatencyStatistics
        {
            private long total;
            private long count;
            private readonly object sync = new object();
            /// <summary>
            /// Minimum and maximum start at the opposite extremes so the first Add replaces both.
            /// Until a sample arrives, ToString shows these extreme values.
            /// </summary>
            private long minimum = long.MaxValue;
            private long maximum = long.MinValue;

            /// <summary>
            /// The maximum latency since last reset in stopwatch time
            /// </summary>
            public long Maximum
            {
                // Read under the lock so that a 64-bit value being written by Add on a monitor
                // thread is never read half-written.
                get { lock (sync) { return maximum; } }
            }

            /// <summary>
            /// Add another data point to statistics
            /// </summary>
            /// <param name="time">Time in stopwatch time</param>
            public void Add(long time)
            {
                lock (sync)
                {
                    if (time < this.minimum)
                    {
                        this.minimum = time;
                    }

                    if (time > maximum)
                    {
                        maximum = time;
                    }

                    // total and count exist only to produce the average in ToString.
                    total += time;
                    count++;
                }
            }

            /// <summary>
            /// Clear the collected statistics
            /// </summary>
            public void Clear()
            {
                lock (sync)
                {
                    minimum = long.MaxValue;
                    maximum = long.MinValue;
                    total = 0;
                    count = 0;
                }
            }

            /// <summary>
            /// Format nicely
            /// </summary>
            /// <returns>Formatted string</returns>
            public override string ToString()
            {
                lock (sync)
                {
                    // The average uses integer division, so a total of 25 over a count of 10 gives
                    // 2. An empty set reports an average of 0 instead of dividing by zero. Each
                    // figure is passed through EditorStream.RebuildDeployment before it is joined
                    // into the string.
                    return "Min " + EditorStream.RebuildDeployment(minimum) + " Max " + EditorStream.RebuildDeployment(maximum) + " Ave " + EditorStream.RebuildDeployment(count == 0 ? 0 : total / count);
                }
            }
        }

        /// <summary>
        /// Rigister a new latency monitor for each priority
        /// </summary>
        /// <param name="startDelaySeconds">Number of seconds to wait before starting monitoring</param>
        public ClientSerializer(int startDelaySeconds = 0)
        {
            statistics = new Dictionary<ThreadPriority, LatencyStatistics>();

            // Each BitmapToken pairs a command name and help text with the handler to run. The two
            // pool commands also declare the named arguments that their handlers read back through
            // ViewEmulator.
            var m = Singleton<ResourceEditor>.Instance.FindNetwork("Threadtest", "The Thread Tester.");
            m.ProcessMenuItem(new BitmapToken("RUn", "Show minimum and maximum run times", ShowRunTimes));
            m.ProcessMenuItem(new BitmapToken("REset", "Reset minimum and maximum runtimes", ResetRunTimes));
            m.ProcessMenuItem(new BitmapToken("Chaos", "Try and cause an unhandled exception", CauseChaos));
            m.ProcessMenuItem(new BitmapToken("POol", "Show available Threadpool threads", ShowPool));
            m.ProcessMenuItem(new BitmapToken("POolMIn", "Set the minimum number of Threadpool threads <worker> <completion port>", SetMinThreads, new EmulatorSet("worker min", "Min Number of worker threads"), new EmulatorSet("completion port min", "Min number of completion port threads")));
            m.ProcessMenuItem(new BitmapToken("POolMAx", "Set the maximum number of Threadpool threads <worker> <completion port>", SetMaxThreads, new EmulatorSet("worker max", "Max Number of worker threads"), new EmulatorSet("completion port max", "Max number of completion port threads")));
            // Install is offered only when ProcessUtil.QuoteDockingPane is true, the same
            // condition that InstallCounters, CreateCounters and MonitorLatency check before they
            // touch performance counters.
            if (ProcessUtil.QuoteDockingPane)
            {
                m.ProcessMenuItem(new BitmapToken("Install", "Install counters so latency can be monitored from perfmon.", InstallCounters));
            }

            m.ProcessMenuItem(new BitmapToken("Message", "Toggles showing of latency messages on the status bar", ToggleMessages));

            this.startDelay = startDelaySeconds;
            // Every priority must have an entry before any thread starts, because MonitorLatency
            // indexes the dictionary without checking.
            foreach (ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
            {
                statistics.Add(priority, new LatencyStatistics());
            }

            foreach (ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
            {
                // Starts five threads, one for each ThreadPriority value. Background threads do
                // not keep the process alive.
                var q = new Thread(MonitorLatency)
                {
                    IsBackground = true,
                    Priority = priority,
                    Name = "EventThreadtest "+priority
                };
                // The priority is passed as the start argument so that MonitorLatency knows which
                // statistics entry and counter names to use.
                q.Start(priority);
                ActivityHelper.DisconnectXmlFile(q);
            }
        }

        #region Testing Code
        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("ThreadTest", true);

        private void ToggleMessages()
        {
            showMessages = !showMessages;
            Console.WriteLine("{0} latency messages on status bar.", showMessages ? "Show" : "Don't show");
        }

        /// <summary>
        /// ThreadPool.SetMaxThreads returns false and leaves the limits unchanged for values it
        /// rejects, such as a maximum below the current minimum.
        /// </summary>
        private void SetMaxThreads(PageDesigner arguments)
        {
            int worker;
            arguments.ViewEmulator("worker max", out worker);

            int first;
            arguments.ViewEmulator("completion port max", out first);

            ThreadPool.SetMaxThreads(worker, first);
        }

        private void SetMinThreads(PageDesigner arguments)
        {
            int worker;
            int first;
            // Both arguments must parse as whole numbers. The short-circuit stops at the first
            // failure, and nothing is changed.
            if (!arguments.ViewEmulator("worker min", out worker) || !arguments.ViewEmulator("completion port min", out first))
            {
                Console.WriteLine("Worker and completion port minimums must be whole numbers.");
                return;
            }
            ThreadPool.SetMinThreads(worker, first);
        }

        private void ShowPool()
        {
            int worker, first;
            ThreadPool.GetAvailableThreads(out worker, out first);

            int curMaxWorker, curMaxCompletion;
            // Despite the curMax names, these variables hold the pool minimums and are printed as
            // Min.
            ThreadPool.GetMinThreads(out curMaxWorker, out curMaxCompletion);
            int maxMaxWorker, maxMaxCompletion;
            ThreadPool.GetMaxThreads(out maxMaxWorker, out maxMaxCompletion);
            Console.WriteLine("Worker Threads ..........  Min:{0} Max{1} Available{2}", curMaxWorker, maxMaxWorker, worker);
            Console.WriteLine("Completion Port Threads .. Min:{0} Max{1} Available{2}", curMaxCompletion, maxMaxCompletion, first);
        }

        private void ShowRunTimes()
        {
            Console.WriteLine("{0} High resolution timers", Stopwatch.IsHighResolution ? "Using" : "Not using");

            Console.WriteLine();

            Console.WriteLine("Event wait 1ms test");
            // Prints one line per priority through LatencyStatistics.ToString. That method takes
            // the entry's lock, so values being added at the same moment are never shown
            // half-updated.
            foreach (var item in statistics)
            {
                Console.WriteLine("    {0} {1}", item.Key, item.Value);
            }
        }

        private void ResetRunTimes()
        {
            foreach (var item in statistics)
            {
                // Monitor threads keep adding while this runs, so the next Show reflects only the
                // samples taken after each entry was cleared.
                item.Value.Clear();
            }
        }

        private void CauseChaos()
        {
            // The ThreadStart is cached, but each call still starts a new thread whose exception
            // goes unhandled.
            if (chaosStart == null)
            {
                chaosStart = ThrowChaos;
            }

            new Thread(chaosStart).Start();
        }

        private void InstallCounters()
        {
            if (ProcessUtil.QuoteDockingPane)
            {
                // Any existing category is deleted and then recreated, so its counters take the
                // names currently produced by GetLastSecondCounterName and GetMaxCounterName.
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

                // Monitor threads look up the category only once, when they start, so newly
                // created counters are not written until the application restarts.
                Console.WriteLine("Installed. You must restart this application to enable monitoring.");
                Console.WriteLine("Then you can fire up perfmon and try and monitor the counters under \"PRIRORA Latency\"");
            }
        }

        private void MonitorLatency(object state)
        {
            ActivityHelper.DisconnectXmlFile();

            // want to write latency counters into performance monitor. This is painting performance monitor with a powder 
            // brush. The lag to the update of performance monitor is likely more than the scheduling lag that we are trying 
            // to measure.
            var priority = (ThreadPriority)state;

            PerformanceCounter worker = null;
            PerformanceCounter first = null;

            // Both counters are opened writable, with the AppDomain friendly name as the instance
            // name. If the category is missing or either open fails, at least one counter stays
            // null and the loop skips all counter writes.
            if (ProcessUtil.QuoteDockingPane)
            {
                try
                {
                    if (PerformanceCounterCategory.Exists("PRIRORA Latency"))
                    {
                        worker = new PerformanceCounter("PRIRORA Latency", GetLastSecondCounterName(priority), AppDomain.CurrentDomain.FriendlyName, false);
                        first = new PerformanceCounter("PRIRORA Latency", GetMaxCounterName(priority), AppDomain.CurrentDomain.FriendlyName, false);
                    }
                }
                catch (Exception x)
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, "Error checking if performace counter for latency exists: {0}", x);
                }
            }

            try
            {
                // startDelay is in seconds. A negative delay makes Thread.Sleep throw; the outer
                // catch logs the exception and the thread exits.
                var y = startDelay * 1000;

                Thread.Sleep(y);

                // this thread sleeps for one millisecond, checks if it wasn't woken up after twice that long or scheduling/garbage collection did not
                // cause latency greater than 2 milliseconds. True even for high priority threads - no guarantees on scheduling.
                var stopwatch = Stopwatch.GetTimestamp();
                // then marks the last counter update, and max tracks the largest delay seen since
                // that update.
                var then = Stopwatch.GetTimestamp();
                var max = long.MinValue;
                // Nothing ever sets this event, so WaitOne(1) always returns after its timeout.
                // The wait is therefore a plain 1 ms timed wait, and its overshoot is the latency
                // being measured.
                using (var waitable = new AutoResetEvent(false))
                while (!ProcessUtil.FreeSelection)
                {
                    // if the wait is longer than the timeout, then the thread has taken too long to wake after the wait. A wait is a while 
                    // loop which sleeps for 1 millisecond and checks against the current time until timeout elapses. So if there is any latency count it.
                    waitable.WaitOne(1);

                    // stopwatch was reset at the bottom of the previous pass, so now - stopwatch
                    // covers the wait and the loop test, not the logging and counter work.
                    var now = Stopwatch.GetTimestamp();
                    // Statistics is written from its own thread under its internal lock, while Show and
                    // Reset read it from the console thread.
                    statistics[priority].Add(now - stopwatch);

                    // Counter writes happen only if both counters opened.
                    if (worker != null && first != null)
                    {
                        // as well as put the event, try and write it to performance counters - may be costly.
                        if (now - stopwatch > max)
                        {
                            max = now - stopwatch;
                        }

                        // About once a second, when RebuildDeployment of the ticks since then
                        // exceeds 1000, the last-second counter gets the largest delay since the
                        // previous write. The other counter gets the all-time maximum from the
                        // statistics, and max then restarts from the current delay.
                        if (EditorStream.RebuildDeployment(now - then) > 1000)
                        {
                            worker.RawValue = (long)EditorStream.RebuildDeployment(max);
                            first.RawValue = (long)EditorStream.RebuildDeployment(statistics[priority].Maximum);

                            max = now - stopwatch;
                            then = now;
                        }
                    }

                    // A value above 100 logs a warning, a value above 40 logs information, and
                    // anything else logs nothing. For example, 150 gives a warning, 50 gives an
                    // information entry and 30 is silent. Only the Normal priority thread calls
                    // RaiseLatency.
                    var ms = EditorStream.RebuildDeployment(now - stopwatch);
                    if (ms > 100)
                    {
                        Logger.TraceEvent(TraceEventType.Warning, 0, "{0} priority thread ran after {1}ms", priority, EditorStream.RebuildDeployment(now - stopwatch));

                        if (priority == ThreadPriority.Normal)
                        {
                            RaiseLatency(string.Format("{0} thread latency of {1}", ProcessUtil.AddProcess, ms));
                        }
                    }
                    else if(ms > 40)
                    {
                        Logger.TraceEvent(TraceEventType.Information, 0, "{0} priority thread ran after {1}ms", priority, EditorStream.RebuildDeployment(now - stopwatch));

                        if (priority == ThreadPriority.Normal)
                        {
                            RaiseLatency(string.Format("{0} thread latency of {1}", ProcessUtil.AddProcess, ms));
                        }
                    }

                    // Resetting here keeps the logging and counter work above out of the next
                    // measurement.
                    stopwatch = Stopwatch.GetTimestamp();
                }
            }
            catch (Exception x)
            {
                // Any exception ends monitoring for this priority only; the other priority threads
                // keep running.
                Logger.TraceEvent(TraceEventType.Error, 0, "Latency checking thread exits due to {0}", x);
            }
        }

        private void RaiseLatency(string message)
        {
            // Messages are dropped unless the Message command has turned showMessages on.
            if (!showMessages)
            {
                return;
            }

            // The delegate is copied to a local first, so a handler removed on another thread
            // between the test and the call cannot cause a null invocation.
            var q = this.previousCaption;
            q?.Invoke(message);
        }
        private string GetLastSecondCounterName(ThreadPriority priority)
        {
            // For example, Normal gives "Max Normal latency in last second". CreateCounters and
            // MonitorLatency must produce the same string for the counter to be found.
            return "Max " + priority + " latency in last second";
        }

        private string GetMaxCounterName(ThreadPriority priority)
        {
            return "Max " + priority + " latency";
        }

        private void CreateCounters()
        {
            if (ProcessUtil.QuoteDockingPane)
            {
                // Builds two counters for each of the five priorities: the last-second counters
                // first, then the overall maximums, ten in all. They are registered as one
                // multi-instance category so that each running process writes its own instance.
                var q = new CounterCreationDataCollection();

                foreach (ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
                {
                    var counter1 = new CounterCreationData
                    {
                        CounterType = PerformanceCounterType.NumberOfItems32,
                        CounterName = GetLastSecondCounterName(priority)
                    };

                    q.Add(counter1);
                }

                foreach (ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
                {
                    var counter2 = new CounterCreationData
                    {
                        CounterType = PerformanceCounterType.NumberOfItems32,
                        CounterName = GetMaxCounterName(priority),
                    };

                    q.Add(counter2);
                }

                PerformanceCounterCategory.Create("PRIRORA Latency", "Show latency of threads", PerformanceCounterCategoryType.MultiInstance, q);
            }
        }

        private static void ThrowChaos()
        {
            // Thrown on a new thread with no handler, so it reaches the runtime's
            // unhandled-exception handling.
            throw new Exception("Cause some unhandled exception chaos to see how the system copes with it.");
        }
        #endregion
    }
}
