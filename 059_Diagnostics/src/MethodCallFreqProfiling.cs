/*
 * Two diagnostics helpers: a thread-latency tester and a timed stack dump. ContextAttribute
 * registers "Threadtest" console commands and starts one background thread per ThreadPriority
 * value. Each thread repeatedly waits 1 ms, records the elapsed Stopwatch ticks in its priority's
 * LatencyStats, publishes maxima to "PRIRORA Latency" performance counters when they exist, and
 * traces gaps whose converted value exceeds 40 or 100. The latencies dictionary is filled before
 * any thread starts, so threads only read it afterwards. ProcessTree wraps a one-shot
 * System.Timers.Timer whose Elapsed handler calls PartitionLayout.ExitXmlFile between console
 * banners announcing a stack dump.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Timers;

using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>Attempt to detect latency of threads</summary>
    public class ContextAttribute
    {
        /// <summary>
        /// Receives the warning, information and error entries written by every latency thread.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource tracer = new PRIRORA.Severity.SeverityTraceSource("ThreadTest");
        public delegate void FormStack(string message);
        /// <summary>
        /// Public callback for latency messages; RaiseMessage invokes it from the Normal-priority
        /// latency thread, so a handler runs on that thread, and nothing is delivered while it is
        /// null.
        /// </summary>
        public FormStack currentFilter;
        /// <summary>
        /// Seconds each latency thread sleeps before it starts measuring; the default 0 starts
        /// measuring at once.
        /// </summary>
        private readonly int startDelaySec;
        /// <summary>
        /// Starts false, so latency messages reach currentFilter only after the "Message" command
        /// toggles this on.
        /// </summary>
        private bool showMessages = false;

        /// <summary>
        /// Running min, max, total and count of tick gaps for one priority. Add and Reset lock the
        /// instance because the measuring thread adds while console commands reset or print.
        /// </summary>
        private class LatencyStats
        {
            private long total = 0;
            private int count = 0;
            /// <summary>
            /// The sentinels make the first Add set both bounds; for example, a first Add(500)
            /// leaves min and max both at 500.
            /// </summary>
            private long min = Int64.MaxValue;
            private long max = Int64.MinValue;
            /// <summary>
            /// Read without taking the lock; the latency thread uses it for the all-time
            /// performance counter.
            /// </summary>
            public long Max { get { return max; } }
            public void Add(long ticks)
            {
                lock (this)
                {
                    if (ticks < this.min)
                        this.min = ticks;
                    if (ticks > this.max)
                        this.max = ticks;

                    this.total += ticks;
                    this.count++;
                }
            }

            public void Reset()
            {
                lock (this)
                {
                    this.min = Int64.MaxValue;
                    this.max = Int64.MinValue;
                    this.total = 0;
                    this.count = 0;
                }
            }

            public override string ToString()
            {
                // The empty case returns early, which avoids dividing by zero and never prints the
                // Int64 sentinels.
                if (this.count == 0)
                    return "No data";
                // The average is an integer division before conversion; for example, total 25 over
                // count 10 gives 2 ticks.
                return String.Format("Min {0} Max {1} Ave {2}", OptionsOptions.RemoveImage(this.min), OptionsOptions.RemoveImage(this.max), OptionsOptions.RemoveImage(this.total / this.count));
            }
        }
        /// <summary>
        /// Holds one entry per ThreadPriority value. Entries are added only in the constructor, so
        /// later threads only look values up, and each value guards itself with its own lock.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<System.Threading.ThreadPriority, LatencyStats> latencies = new System.Collections.Generic.Dictionary<ThreadPriority, LatencyStats>();
        public ContextAttribute(int startDelaySec = 0)
        {
            // Every command is registered on the "Threadtest" docking pane before any measuring
            // thread is started.
            var toolbar = Singleton<PRIRORA.CmdInterp.StoreProvider>.Instance.EditDockingPane("Threadtest", "The Thread Tester.");
            toolbar.UnregisterNode(new XmlFileTree("RUn", "Show minimum and maximum run times", ShowRunTimes));
            toolbar.UnregisterNode(new XmlFileTree("REset", "Reset minimum and maximum runtimes", ResetRunTimes));
            toolbar.UnregisterNode(new XmlFileTree("Chaos", "Try and cause an unhandled exception", CauseChaos));
            toolbar.UnregisterNode(new XmlFileTree("POol", "Show available Threadpool threads", ShowPool));
            // The OptionsLoader names must match the keys SetMinThreads reads ("worker min",
            // "completion port min"); renaming one side alone breaks the lookup.
            toolbar.UnregisterNode(new XmlFileTree("POolMIn", "Set the minimum number of Threadpool threads <worker> <completion port>",
                SetMinThreads, new OptionsLoader("worker min", "Min Number of worker threads"),
                new OptionsLoader("completion port min", "Min number of completion port threads")));
            // These argument names are the keys SetMaxThreads reads, so both sides must change
            // together.
            toolbar.UnregisterNode(new XmlFileTree("POolMAx", "Set the maximum number of Threadpool threads <worker> <completion port>",
                SetMaxThreads, new OptionsLoader("worker max", "Max Number of worker threads"),
                new OptionsLoader("completion port max", "Max number of completion port threads")));
            // Needs to be run with admin rights
            if (ProcessUtil.AddLine)
                toolbar.UnregisterNode(new XmlFileTree("Install", "Install counters so latency can be monitored from perfmon.", InstallCounters));
            toolbar.UnregisterNode(new XmlFileTree("Message", "Toggles showing of latency messages on the status bar", this.ToggleMessages));

            this.startDelaySec = startDelaySec;
            // This loop finishes filling latencies before the next loop starts any thread, so no
            // thread can index a priority that has no entry yet.
            foreach (ThreadPriority p in Enum.GetValues(typeof(ThreadPriority)))
                this.latencies.Add(p, new LatencyStats());
            foreach (ThreadPriority p in Enum.GetValues(typeof(ThreadPriority)))
            {
                // Background threads do not keep the process alive, and the name carries the
                // priority so each thread can be told apart in a debugger or dump.
                var latencyTester
                    = new Thread(this.LatencyThread)
                    {
                        IsBackground = true,
                        Priority = p,
                        Name = "EventThreadtest " + p
                    };
                // The priority is passed as the thread state, and LatencyThread casts it back to
                // pick its stats and counters.
                latencyTester.Start(p);
                ProjectStream.CheckPartition(latencyTester);
            }
        }

        private void ToggleMessages()
        {
            // This flag is read by RaiseMessage on every later latency message.
            this.showMessages = !this.showMessages;
            Console.WriteLine("{0} latency messages on status bar.", this.showMessages ? "Show" : "Don't show");
        }
        private void SetMaxThreads(EmulatorList args)
        {
            int wt;
            // The value comes from the "worker max" argument declared when POolMAx was registered.
            args.SelectDomain("worker max", out wt);
            int cp;
            args.SelectDomain("completion port max", out cp);
            // Per the .NET ThreadPool rules, this returns false and changes nothing when a value
            // is below the processor count or below the current minimum.
            ThreadPool.SetMaxThreads(wt, cp);
        }

        private void SetMinThreads(EmulatorList args)
        {
            int wt;
            args.SelectDomain("worker min", out wt);
            int cp;
            args.SelectDomain("completion port min", out cp);
            // Per the .NET ThreadPool rules, this returns false and changes nothing when a value
            // is negative or greater than the current maximum.
            ThreadPool.SetMinThreads(wt, cp);
        }

        private void ShowPool()
        {
            int avaWorkerThreadsCount;
            int avaCportCount;
            // Available counts are the maximum minus the threads currently busy, so they can be
            // lower than Min while the pool is loaded.
            ThreadPool.GetAvailableThreads(out avaWorkerThreadsCount, out avaCportCount);
            int minWorkerThreadsCount;
            int minCportCount;
            ThreadPool.GetMinThreads(out minWorkerThreadsCount, out minCportCount);
            int maxWorkerThreadsCount;
            int maxCportCount;
            ThreadPool.GetMaxThreads(out maxWorkerThreadsCount, out maxCportCount);
            Console.WriteLine("Worker Threads ..........  Min:{0} Max{1} Available{2}", minWorkerThreadsCount, maxWorkerThreadsCount, avaWorkerThreadsCount);
            Console.WriteLine("Completion Port Threads .. Min:{0} Max{1} Available{2}", minCportCount, maxCportCount, avaCportCount);
        }

        private void ShowRunTimes()
        {
            // Stopwatch resolution sets the granularity of every recorded tick gap, so it is
            // printed first.
            Console.WriteLine("{0} High resolution timers", System.Diagnostics.Stopwatch.IsHighResolution ? "Using" : "Not using");
            Console.WriteLine();
            Console.WriteLine("Event wait 1ms test");
            foreach (var v in this.latencies)
            {
                // Each LatencyStats prints through its ToString, which gives "No data" for a
                // priority with nothing recorded since the last reset.
                Console.WriteLine("    {0} {1}", v.Key, v.Value);
            }
        }

        private void ResetRunTimes()
        {
            foreach (var v in this.latencies)
            {
                // The threads keep running, so each stats object starts collecting again from its
                // next Add.
                v.Value.Reset();
            }
        }

        private void CauseChaos()
        {
            // The exception is thrown on a new thread with no handler; by .NET default an
            // unhandled thread exception terminates the process.
            new Thread(() =>
            {
                throw new Exception("Cause some unhandled exception chaos to see how the system copes with it.");
            }).Start();
        }

        private void InstallCounters()
        {
            if (!ProcessUtil.AddLine)
                return;
            // Any existing category is deleted and then recreated through CreateCounters, so the
            // counter names match LastSecondCounterName and AllTimeCounterName as they are now.
            if (PerformanceCounterCategory.Exists("PRIRORA Latency"))
            {
                Console.WriteLine("Removing previous version of \"PRIRORA Latency\" category...");
                PerformanceCounterCategory.Delete("PRIRORA Latency");
                Console.WriteLine("Removed.");
            }
            Console.WriteLine("Installing \"PRIRORA Latency\" categroy...");
            if (!PerformanceCounterCategory.Exists("PRIRORA Latency"))
            {
                this.CreateCounters();
            }
            // Latency threads open their counters only once, at their start, so counters installed
            // now are not used until the application restarts.
            Console.WriteLine("Installed. You must restart this application to enable monitoring.");
            Console.WriteLine("Then you can fire up perfmon and try and monitor the counters under \"PRIRORA Latency\"");
        }
        
        /// <summary>
        /// Counters are opened only when ProcessUtil.AddLine holds and the category exists, with
        /// the AppDomain friendly name as the instance. If opening fails, the error is traced and
        /// both counters stay null, so measurement goes on without publishing.
        /// </summary>
        private void LatencyThread(object state)
        {
            ProjectStream.CheckPartition();
            var priority = (ThreadPriority)state;
            PerformanceCounter currentCounter = null;
            PerformanceCounter allTimeCounter = null;
            if (ProcessUtil.AddLine)
            {
                try
                {
                    if (PerformanceCounterCategory.Exists("PRIRORA Latency"))
                    {
                        currentCounter = new PerformanceCounter("PRIRORA Latency", this.LastSecondCounterName(priority), AppDomain.CurrentDomain.FriendlyName) { ReadOnly = false };
                        allTimeCounter = new PerformanceCounter("PRIRORA Latency", this.AllTimeCounterName(priority), AppDomain.CurrentDomain.FriendlyName) { ReadOnly = false };
                    }
                }
                catch (Exception e)
                {
                    tracer.CopyComponent(TraceEventType.Error, 0, "Error checking if performace counter for latency exists: {0}", e);
                }
            }
            try
            {
                // Thread.Sleep takes milliseconds, so a delay of 3 seconds becomes 3000.
                Thread.Sleep(this.startDelaySec*1000);

                // Both timestamps are raw Stopwatch ticks; they are converted only for comparison
                // and output.
                long then = Stopwatch.GetTimestamp();
                long lastLoggedTime = Stopwatch.GetTimestamp();
                // Holds the largest gap since the last counter publish; the MinValue start means
                // the first gap always replaces it.
                long maxTimesgaveToContinue = Int64.MinValue;
                // The event is never signalled, so WaitOne(1) always times out, and the measured
                // gap is the 1 ms wait plus however late the scheduler resumes this thread.
                var waitHandle = new AutoResetEvent(false);
                // The shutdown flag is checked once per iteration, so a thread stops within about
                // one wait after it is set.
                while (!ConnectionLayout.ApplicationHasBegunShuttingDown)
                {
                    waitHandle.WaitOne(1);
                    var now = Stopwatch.GetTimestamp();
                    this.latencies[priority].Add(now - then);
                    // The window maximum is tracked only when both counters opened, since only the
                    // counters use it.
                    if (currentCounter != null && allTimeCounter != null)
                    {
                        if (now - then > maxTimesgaveToContinue) maxTimesgaveToContinue = now - then;
                        if (OptionsOptions.RemoveImage(now - lastLoggedTime) >  1000) // may be a bit lower for anything lower than 1000 ms
                        {
                            // The current counter gets the window maximum; the all-time counter
                            // gets the stats maximum, which the REset command also clears.
                            currentCounter.RawValue = (long)OptionsOptions.RemoveImage(maxTimesgaveToContinue);
                            allTimeCounter.RawValue = (long)OptionsOptions.RemoveImage(this.latencies[priority].Max);
                            // The window restarts from the gap just measured instead of MinValue,
                            // so the next publish covers at least that gap.
                            maxTimesgaveToContinue = now - then;
                            lastLoggedTime = now;
                        }
                    }
                    var timeGapMs = OptionsOptions.RemoveImage(now - then);
                    // A converted gap of 150 is traced as a warning, 70 as information, and 30 not
                    // at all. Only the Normal-priority thread raises status messages, so one gap
                    // does not produce a message from every priority thread.
                    if (timeGapMs > 100)
                    {
                        tracer.CopyComponent(TraceEventType.Warning, 0, "{0} priority thread ran after {1}ms", priority, OptionsOptions.RemoveImage(now - then));
                        if (priority == ThreadPriority.Normal)
                            this.RaiseMessage(string.Format("{0} thread latency of {1}", ProcessUtil.DisposeVector, timeGapMs));
                    }
                    else if (timeGapMs > 40)
                    {
                        tracer.CopyComponent(TraceEventType.Information, 0, "{0} priority thread ran after {1}ms", priority, OptionsOptions.RemoveImage(now - then));
                        if (priority == ThreadPriority.Normal)
                            this.RaiseMessage(string.Format("{0} thread latency of {1}", ProcessUtil.DisposeVector, timeGapMs));
                    }
                    // The start time is taken after tracing and publishing, so that work is not
                    // counted in the next gap.
                    then = Stopwatch.GetTimestamp();
                }
            }
            catch (Exception ex)
            {
                // Any exception ends only this priority's thread; the others keep measuring.
                tracer.CopyComponent(TraceEventType.Error, 0, "Latency checking thread exits due to {0}", ex);
            }
        }
        private void RaiseMessage(string message)
        {
            // A message is dropped unless messages were toggled on and a callback is set.
            if (!this.showMessages)
                return;
            if (this.currentFilter != null)
                this.currentFilter(message);
        }

        private string LastSecondCounterName(ThreadPriority priority)
        {
            // CreateCounters and LatencyThread both build counter names here, which keeps them
            // identical; for Normal this gives "Max Normal latency in last second".
            return "Max " + priority.ToString() + " latency in last second";
        }

        private string AllTimeCounterName(ThreadPriority priority)
        {
            // For Highest this gives "Max Highest latency".
            return "Max " + priority.ToString() + " latency";
        }
        private void CreateCounters()
        {
            // Creating a category needs the same condition as installing, so the method does
            // nothing when it is false.
            if (!ProcessUtil.AddLine)
                return;
            var counters =  new CounterCreationDataCollection();
            // Two counters are made per priority, a last-second maximum and an all-time maximum,
            // all in one collection because a category is created with all its counters at once.
            foreach (var p in Enum.GetValues(typeof (ThreadPriority)))
            {
                var counter = new CounterCreationData { CounterType = PerformanceCounterType.NumberOfItems32, CounterName = this.LastSecondCounterName((ThreadPriority)p) };
                counters.Add(counter);
            }
            foreach (var p in Enum.GetValues(typeof (ThreadPriority)))
            {
                var counter = new CounterCreationData { CounterType = PerformanceCounterType.NumberOfItems32, CounterName = this.AllTimeCounterName((ThreadPriority)p) };
                counters.Add(counter);
            }
            // MultiInstance lets each process write its own instance, named by its AppDomain
            // friendly name, under the shared category.
            PerformanceCounterCategory.Create("PRIRORA Latency", "Show latency of threads", PerformanceCounterCategoryType.MultiInstance, counters);
        }
    }

    /// <summary>Dumps the stacks of the threads once a timeout has elapsed.
    /// </summary>
    public class ProcessTree:IDisposable
    {
        private static readonly PRIRORA.Severity.SeverityTraceSource tracer = new PRIRORA.Severity.SeverityTraceSource("TimedStackDump");
        private readonly System.Timers.Timer timer;
        private bool disposed;
        /// <summary>
        /// The timeout is the System.Timers.Timer interval in milliseconds; that constructor throws
        /// ArgumentException for values of zero or less.
        /// </summary>
        public ProcessTree(double timeout)
        {
            timer = new System.Timers.Timer(timeout);
            timer.Elapsed += this.TimerElapsed;
            // With AutoReset off, Elapsed fires at most once per Start, so each start yields at
            // most one dump.
            timer.AutoReset = false;
        }

        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            // The handler runs on a thread-pool thread. Exceptions are traced instead of escaping,
            // and CopyComponent in the finally block pairs with CloneOptions even when the dump
            // throws.
            try
            {
                ProjectStream.CloneOptions("StackDumpOnTimeout");
                Console.WriteLine("##### Stack dump after timeout begins #####");
                PartitionLayout.ExitXmlFile();
                Console.WriteLine("##### Stack dump after timeout ends #####");
            }
            catch (Exception excp)
            {
                ProcessTree.tracer.CopyComponent(TraceEventType.Error, 0, "StackDumpOnTimeout failed with {0}", excp);
            }
            finally
            {
                ProjectStream.CopyComponent();
            }
        }

        /// <summary>Start the timeout after which the stacks are dumped</summary>
        public void CloneOptions()
        {
            // Starting after an earlier elapse arms the countdown again for another single dump.
            timer.Start();
        }
        /// <summary>Stop the timer</summary>
        public void CopyComponent()
        {
            // Stopping before the timeout prevents the dump; a dump that has already begun runs to
            // its end.
            this.timer.Stop();
        }


        protected virtual void CheckPartition(bool disposing)
        {
            // The disposed flag makes a second Dispose do nothing.
            if (this.disposed) return;
            if (disposing)
            {
                this.timer.Dispose();
            }
            this.disposed = true;
        }

        public void Dispose()
        {
            this.CheckPartition(true);
            GC.SuppressFinalize(this);
        }
    }
}
