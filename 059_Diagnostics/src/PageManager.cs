/*
 * Provides console commands for inspecting the threads returned by StoreCollection.Publish:
 * listing them with CPU times, dumping stack traces, a live CPU profiler and a stack-depth
 * watcher. A static timer samples each thread's kernel and user times through GetThreadTimes and
 * stores the per-interval deltas in a ThreadStats object attached to the thread's
 * ActivityInfo.Info. The list, filter and profile code read those samples, and any method that
 * finds Info null creates an empty ThreadStats on the spot. Stack traces are taken by suspending
 * the target while a helper thread keeps trying to resume it. The profiler and depth watcher run
 * on background threads and are started and stopped through static flags.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    public static class PageManager
    {
        /// <summary>
        /// Frame count above which the depth watcher reports a thread; stopping the watcher resets
        /// maxDepth to this value.
        /// </summary>
        private const int DefaultMaxDepth = 100;
        /// <summary>
        /// GetThreadTimes reports times in 100-nanosecond units, so 10,000 of them make one
        /// millisecond.
        /// </summary>
        private const long TicksPerMillisecond = 10000;
        /// <summary>
        /// Created in the static constructor to fire every 1000 ms, starting 1 s after the class is
        /// first used; SetInterval can change the period.
        /// </summary>
        private static readonly Timer profileTimer;
        private static Thread profilerThread;
        private static Thread depthWatcherThread;
        /// <summary>
        /// The profiler loop keeps running only while this flag is true and profilerThread still
        /// refers to the loop's own thread.
        /// </summary>
        private static bool profiling;
        private static bool depthWatching;
        private static int maxDepth;
        /// <summary>
        /// Console.Out as it was when the class was initialised, so the profiler can write back to
        /// it even after output has been redirected.
        /// </summary>
        private static readonly TextWriter consoleOut;

        static PageManager()
        {
            maxDepth = DefaultMaxDepth;
            profileTimer = new Timer(OnTimer, null, 1000, 1000);
            consoleOut = Console.Out;
        }

        public static void DisposeTemplate()
        {
            // Builds a StoreEditor for each of the six commands, giving its name, help text,
            // handler and options, and passes it to UnregisterActivator on the MenuSite that
            // DisconnectPackage returns.
            MenuSite debugMenu = Singleton<AspectService>.Instance.DisconnectPackage("Threadtest", "The Thread Tester.");
            debugMenu.UnregisterActivator(new StoreEditor("List", "List all known threads (-r for just running threads)",
                ListThreads, new EditorStack('r', "running", "Show just running threads"),
                new EditorStack('c', "ctime", "Show in cumulative time order")));
            debugMenu.UnregisterActivator(new StoreEditor("Stack", "Stack dump to the terminal (-r for just running threads)",
                StackDump, new EditorStack('r', "running", "Show just running threads")));
            debugMenu.UnregisterActivator(new StoreEditor("Thread", "<ID> Show stack trace for thread with the given ID",
                ShowThread, new PartitionSerializer("ID", "ID of thread to stack trace")));
            debugMenu.UnregisterActivator(new StoreEditor("PROfile", "Start/stop a basic profiler", ToggleProfiler));
            debugMenu.UnregisterActivator(new StoreEditor("DepthWatcher", "Start/stop stack depth watcher", ToggleDepthWatcher,
                new OutlineCollection("depth", "Max depth before we warn")));
            debugMenu.UnregisterActivator(new StoreEditor("SETinterval", "<milliseconds> Set the profiler interval", SetInterval,
                new PartitionSerializer("Interval", "Interval between profiler runs")));
        }

        /// <summary>
        /// Per-thread sampling state kept in ActivityInfo.Info; the List fields serve thread
        /// listings and the Timer fields serve the periodic timer, so each keeps its own baseline.
        /// </summary>
        private class ThreadStats
        {
            /// <summary>
            /// Raw kernel time read at the previous listing; it is null until the first listing,
            /// and that first listing shows a delta of zero.
            /// </summary>
            public long? LastListKernelTime { get; set; }
            public long? LastListUserTime { get; set; }
            /// <summary>
            /// Raw kernel time read at the previous timer tick, used as the baseline for
            /// TimerKernelTime.
            /// </summary>
            public long? LastTimerKernelTime { get; set; }
            public long? LastTimerUserTime { get; set; }
            /// <summary>
            /// Kernel time used between the last two timer ticks, in 100 ns units; it stays 0 until
            /// a second tick has run.
            /// </summary>
            public long TimerKernelTime { get; set; }
            public long TimerUserTime { get; set; }
            /// <summary>
            /// Environment.TickCount in milliseconds at the last timer tick; LastTickPeriod is the
            /// gap between the last two ticks and serves as the denominator for CPU%.
            /// </summary>
            public long LastTicks { get; set; }
            public long LastTickPeriod { get; set; }
            /// <summary>
            /// Set once the depth watcher has printed this thread's stack, so each thread is
            /// reported at most once until the watcher is stopped.
            /// </summary>
            public bool PrintedDepthStack { get; set; }
        }

        /// <summary>
        /// Shared between a caller that suspends a target thread and a helper thread that keeps
        /// resuming it, so the target cannot stay suspended.
        /// </summary>
        private sealed class SuspendHelper
        {
            public ManualResetEventSlim started;
            public Thread target;
            public ManualResetEventSlim done;

            /// <summary>
            /// Signals started, then tries to resume the target every 200 ms until done is set,
            /// discarding any exception. If the caller's own Resume never runs or fails, the target
            /// is still released within about 200 ms.
            /// </summary>
            internal void KeepResuming()
            {
                started.Set();
                while (!done.Wait(200))
                {
                    try
                    {
                        target.Resume();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        // Get the stack trace for a thread which is located on a different thread.
        private static StackTrace GetStackTrace(Thread thread)
        {
            // The helper thread must be running before Suspend is called, so that the suspended
            // target has something to release it.
            var p = new SuspendHelper();
            p.target = thread;
            p.started = new ManualResetEventSlim();
            p.done = new ManualResetEventSlim();
            try
            {
                var t = new Thread(p.KeepResuming);
                t.Start();

                // Wait until the thread's been spun up
                p.started.Wait();
                p.target.Suspend();

                StackTrace stackTrace = null;
                try
                {
                    // A ThreadStateException here leaves the result null. The explicit Resume
                    // still runs, and the finally block stops the helper.
                    stackTrace = new StackTrace(p.target, true);
                }
                catch (ThreadStateException)
                {
                }
                try
                {
                    p.target.Resume();
                }
                catch (ThreadStateException)
                {
                }
                return stackTrace;
            }
            finally
            {
                // Runs on every exit path, including an exception from Suspend, so the helper
                // thread always ends.
                p.done.Set();
            }
        }

        /// <summary>
        /// A thread counts as running unless the WaitSleepJoin bit is set in its state; a suspended
        /// or stopped thread without that bit is still reported as running.
        /// </summary>
        private static bool IsRunning(Thread thread)
        {
            if ((thread.ThreadState & System.Threading.ThreadState.WaitSleepJoin) == System.Threading.ThreadState.WaitSleepJoin)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads cumulative kernel and user CPU time for the thread in 100 ns units. A zero native
        /// handle gives 0 for both without calling the API.
        /// </summary>
        private static void ReadThreadTimes(ActivityInfo activity, out long kernelTime, out long userTime)
        {
            kernelTime = 0;
            userTime = 0;
            if (activity.NativeThread.ToInt64() == 0)
            {
                return;
            }
            long creation, exit;
            NativeMethods.GetThreadTimes(activity.NativeThread, out creation, out exit, out kernelTime, out userTime);
        }

        /// <summary>
        /// Prints one row per thread. The Ms column is CPU used in the last timer interval, and the
        /// final column is CPU used since the previous listing, taken from the List fields of
        /// ThreadStats. A failure on one thread prints a message and moves on to the next.
        /// </summary>
        private static void PrintThreadList(List<ActivityInfo> activities)
        {
            Console.WriteLine("Id:  Native: Name:                                              Alive:  Priority:   TPool:  Appt:   Ms:  State:");
            foreach (var v in activities)
            {
                try
                {
                    if (v.Info == null)
                    {
                        v.Info = new ThreadStats();
                    }

                    // Kernel plus user time from the last timer interval. For example, 30,000 +
                    // 20,000 ticks divided by 10,000 gives 5 ms. Integer division drops anything
                    // under a millisecond.
                    var now = ((ThreadStats)v.Info).TimerKernelTime + ((ThreadStats)v.Info).TimerUserTime;
                    var currentKernel = now / TicksPerMillisecond;
                    long kernel, user;
                    ReadThreadTimes(v, out kernel, out user);
                    long deltaKernel = 0;
                    // The first listing only records a baseline; later listings report how much
                    // the time has grown since the previous one.
                    if (((ThreadStats)v.Info).LastListKernelTime.HasValue)
                    {
                        deltaKernel = kernel - ((ThreadStats)v.Info).LastListKernelTime.Value;
                    }
                    ((ThreadStats)v.Info).LastListKernelTime = kernel;
                    long deltaUser = 0;
                    if (((ThreadStats)v.Info).LastListUserTime.HasValue)
                    {
                        deltaUser = user - ((ThreadStats)v.Info).LastListUserTime.Value;
                    }
                    ((ThreadStats)v.Info).LastListUserTime = user;

                    // Total CPU time since the thread started. For example, 36,000,000 ticks is
                    // 3600 ms, shown as 00h:00m:03s:600ms.
                    var runningTime = TimeSpan.FromMilliseconds((kernel + user) / TicksPerMillisecond);
                    Console.WriteLine("{0} {1} {2, -50} {3, -7} {4, -11} {5, -7} {6, -7} {7, -4} {8} {9} {10}",
                        v.ManagedThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture).PadRight(4),
                        v.NativeId.ToString(CultureInfo.InvariantCulture).PadRight(7),
                        GetThreadName(v, false).PadRight(50, '.'),
                        v.ManagedThread.IsAlive ? "Alive" : "DEAD",
                        v.ManagedThread.IsAlive ? v.ManagedThread.Priority.ToString() : "",
                        v.ManagedThread.IsThreadPoolThread ? "TPool" : "",
                        v.ManagedThread.IsAlive ? v.ManagedThread.GetApartmentState().ToString() : "",
                        currentKernel,
                        v.ManagedThread.ThreadState,
                        string.Format("{0:D2}h:{1:D2}m:{2:D2}s:{3:D3}ms", runningTime.Hours, runningTime.Minutes, runningTime.Seconds, runningTime.Milliseconds),
                        (deltaKernel + deltaUser) / TicksPerMillisecond
                        );
                }
                catch (Exception e)
                {
                    Console.WriteLine("Can't list thread because {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Keeps threads that used at least 1 ms of CPU in the last timer interval, and, when
        /// includeRunning is set, threads that are not waiting. Threads whose Info has never been
        /// created are always dropped. The input order is kept.
        /// </summary>
        private static List<ActivityInfo> FilterBusy(List<ActivityInfo> activities, bool includeRunning)
        {
            var filtered = new List<ActivityInfo>();
            foreach (var v in activities)
            {
                if (v.Info != null)
                {
                    var now = ((ThreadStats)v.Info).TimerKernelTime + ((ThreadStats)v.Info).TimerUserTime;
                    var currentKernel = now / TicksPerMillisecond;
                    if ((currentKernel != 0) || (IsRunning(v.ManagedThread) && includeRunning))
                    {
                        filtered.Add(v);
                    }
                }
            }
            return filtered;
        }

        /// <summary>
        /// The -c option orders threads by descending cumulative kernel plus user time, otherwise
        /// they are ordered by managed thread ID. The -r filter runs after sorting, so the chosen
        /// order is kept.
        /// </summary>
        private static void ListThreads(ImageType args)
        {
            var running = args.AddDrive("running");
            var ctime = args.AddDrive("ctime");

            var activities = StoreCollection.Publish();
            List<ActivityInfo> list;
            if (ctime)
            {
                list = activities.OrderByDescending(v =>
                {
                    long kernel, user;
                    ReadThreadTimes(v, out kernel, out user);
                    return kernel + user;
                }).ToList();
            }
            else
            {
                list = activities.OrderBy(v => v.ManagedThread.ManagedThreadId).ToList();
            }
            if (running)
            {
                list = FilterBusy(list, true);
            }

            PrintThreadList(list);
        }

        /// <summary>
        /// Combines the managed name and the debug name: "Worker" with debug name "io" gives
        /// "Worker[io]", and a debug name alone gives "[io]". LastDebugName, in braces, is used
        /// only when requested and neither of the other names is set.
        /// </summary>
        private static string GetThreadName(ActivityInfo activity, bool useLastDebugName)
        {
            var name = "<No Name>";
            if (activity.ManagedThread.Name != null)
            {
                name = activity.ManagedThread.Name;
                if (activity.DebugName != null)
                {
                    name = name + "[" + activity.DebugName + "]";
                }
            }
            else if (activity.DebugName != null)
            {
                name = "[" + activity.DebugName + "]";
            }
            else if (useLastDebugName && activity.LastDebugName != null)
            {
                name = "{" + activity.LastDebugName + "}";
            }
            return name;
        }

        /// <summary>
        /// Prints one profiler row per thread, with CPU% derived from the last timer interval and
        /// the interval length in milliseconds.
        /// </summary>
        private static void PrintProfile(List<ActivityInfo> activities)
        {
            Console.WriteLine("Id:  CPU% Name:                                              Alive:  Priority:   TPool:  Appt:   MsUsed: InLastMs:");
            foreach (var v in activities)
            {
                try
                {
                    if (v.Info == null)
                    {
                        v.Info = new ThreadStats();
                    }

                    var now = ((ThreadStats)v.Info).TimerKernelTime + ((ThreadStats)v.Info).TimerUserTime;
                    var currentKernel = now/TicksPerMillisecond;
                    // CPU% is the milliseconds used in the last interval divided by that
                    // interval's length. For example, 250 ms over a 1000 ms period gives 25 after
                    // truncation.
                    double cpu = ((float)currentKernel/((ThreadStats)v.Info).LastTickPeriod)*100;
                    cpu = Math.Truncate(cpu);
                    Console.WriteLine("{0} {1, 3}% {2, -50} {3, -7} {4, -11} {5, -7} {6, -7} {7, -7} {8, -9}",
                        v.ManagedThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture).PadRight(4),
                        cpu,
                        GetThreadName(v, true).PadRight(50, '.'),
                        v.ManagedThread.IsAlive ? "Alive" : "DEAD",
                        v.ManagedThread.IsAlive ? v.ManagedThread.Priority.ToString() : "",
                        v.ManagedThread.IsThreadPoolThread ? "TPool" : "",
                        v.ManagedThread.IsAlive ? v.ManagedThread.GetApartmentState().ToString() : "",
                        currentKernel,
                        ((ThreadStats)v.Info).LastTickPeriod);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Can't list thread because {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Profiles only threads that used CPU in the last timer interval, busiest first, and
        /// returns how many were printed so the loop can pad the screen.
        /// </summary>
        private static int ProfileOnce()
        {
            var activities = StoreCollection.Publish();
            var filtered = FilterBusy(activities, false);
            var cpuSorted = filtered.OrderByDescending(v =>
                (((ThreadStats)v.Info).TimerKernelTime + ((ThreadStats)v.Info).TimerUserTime) / TicksPerMillisecond).ToList();
            PrintProfile(cpuSorted);
            return cpuSorted.Count();
        }

        /// <summary>
        /// Stopping only clears the flag and the field; the running loop notices on its next check
        /// and exits. Because the loop also compares profilerThread with itself, an old loop still
        /// stops if the profiler is restarted before that check.
        /// </summary>
        private static void ToggleProfiler()
        {
            if (profiling)
            {
                profiling = false;
                profilerThread = null;
                return;
            }
            profiling = true;
            profilerThread = new Thread(ProfilerLoop);
            profilerThread.Name = "Profiler";
            profilerThread.IsBackground = true;
            profilerThread.Priority = ThreadPriority.Highest;
            StoreCollection.ResolveCommand(profilerThread);
            profilerThread.Start();
        }

        /// <summary>
        /// Stopping resets the depth limit and every PrintedDepthStack flag, so the next run
        /// reports threads again. Starting uses the -depth value only when it is present and
        /// parses; otherwise it keeps the current limit, which is 100 after a stop.
        /// </summary>
        private static void ToggleDepthWatcher(ImageType args)
        {
            if (depthWatching)
            {
                Console.WriteLine("Stop Depth Watcher");
                depthWatching = false;
                depthWatcherThread = null;
                maxDepth = DefaultMaxDepth;
                foreach (var v in StoreCollection.Publish())
                {
                    if (v.Info != null)
                    {
                        ((ThreadStats)v.Info).PrintedDepthStack = false;
                    }
                }
            }
            else
            {
                int depth;
                if (args.AddDrive("depth"))
                {
                    if (args.ExtractNetwork("depth", out depth))
                    {
                        maxDepth = depth;
                    }
                }
                Console.WriteLine("Start Depth Watcher with max frames set to {0}", maxDepth);
                depthWatching = true;
                depthWatcherThread = new Thread(DepthWatcherLoop);
                depthWatcherThread.Name = "Depth Watcher";
                depthWatcherThread.IsBackground = true;
                depthWatcherThread.Priority = ThreadPriority.Highest;
                StoreCollection.ResolveCommand(depthWatcherThread);
                depthWatcherThread.Start();
            }
        }

        private static void SetInterval(ImageType args)
        {
            int interval;
            // A missing, non-numeric, zero or negative value is reported and the timer is left as it is.
            if (!args.ExtractNetwork("Interval", out interval) || interval <= 0)
            {
                Console.WriteLine("Interval must be a positive number of milliseconds");
                return;
            }
            Console.WriteLine("Setting profiler interval to {0} milliseconds", interval);
            // Sets both the first delay and the period to the new interval. CPU% stays consistent
            // because it divides by the measured LastTickPeriod rather than a fixed value.
            profileTimer.Change(interval, interval);
        }

        private static void ProfilerLoop()
        {
			// Keeps whatever writer is current, switches to the console captured at startup and
			// tries to clear it. If Clear throws, for example because output is not a real
			// console, the original writer is restored and fileWriter is set to null. A null
			// fileWriter disables clearing on each run and skips the final restore.
			StoreCollection.ResolveCommand();

			var fileWriter = Console.Out;

            try
            {
                Console.SetOut(consoleOut);
                Console.Clear();
            }
            catch (Exception)
            {
                Console.SetOut(fileWriter);
                fileWriter = null;
            }
            var run = 0;
            while (profiling && profilerThread == Thread.CurrentThread)
            {
                var startTime = System.Environment.TickCount;
                if (fileWriter != null)
                {
                    Console.Clear();
                }
                var count = ProfileOnce();
                run++;
                // Pads the output to at least 15 rows so that lines left over from a longer
                // earlier run are overwritten.
                if (count < 15)
                {
                    for (var i = count; i < 15; i++)
                    {
                        Console.WriteLine("--                                                                                                                        ");
                    }
                }
                var elapsedTime = System.Environment.TickCount - startTime;
                Console.WriteLine("{0} Profile run {1} profiled {2} threads in {3}ms", PRIRORA.Severity.LogTimeFormatter.Format(DateTime.Now), run, count, elapsedTime);
                if (profiling)
                {
                    // Aims for one run per second regardless of the timer interval. For example, a
                    // run that took 120 ms sleeps for 880 ms; a run of 1000 ms or more does not
                    // sleep.
                    var pauseTime = 1000 - elapsedTime;
                    if (pauseTime > 0)
                    {
                        Thread.Sleep(pauseTime);
                    }
                }
            }

            if (fileWriter != null)
            {
                Console.SetOut(fileWriter);
            }
        }

        /// <summary>
        /// Repeatedly sweeps all threads, sampling each one's stack with the same
        /// suspend-and-resume scheme as GetStackTrace, and prints a thread's stack the first time
        /// its frame count exceeds maxDepth. There is no pause between sweeps.
        /// </summary>
        private static void DepthWatcherLoop()
        {
            StoreCollection.ResolveCommand();

            while (depthWatching && depthWatcherThread == Thread.CurrentThread)
            {
                foreach (var v in StoreCollection.Publish())
                {
                    try
                    {
                        var check = new SuspendHelper();
                        check.target = v.ManagedThread;
                        check.started = new ManualResetEventSlim();
                        check.done = new ManualResetEventSlim();
                        // Records whether Suspend was attempted, so that Resume is called only for
                        // threads that were alive; a dead thread still gets its trace attempted
                        // without being suspended.
                        var threadOk = false;
                        try
                        {
                            if (check.target.IsAlive)
                            {
                                threadOk = true;
                                var t = new Thread(check.KeepResuming);
                                t.Start();

                                // Wait until the thread's entered our wrapper 
                                // function.  At that point we know it is
                                // spinwaiting, and that it is safe to suspend
                                // it.
                                check.started.Wait();
                                check.target.Suspend();
                            }

                            try
                            {
                                var stackTrace = new StackTrace(check.target, true);
                                if (stackTrace.FrameCount > maxDepth)
                                {
                                    if (v.Info == null)
                                    {
                                        v.Info = new ThreadStats();
                                    }
                                    if (((ThreadStats)v.Info).PrintedDepthStack == false)
                                    {
                                        Console.WriteLine("Stack depth for thread has exceeded {0} frames.", maxDepth);
                                        PrintThreadHeader(v);
                                        Console.WriteLine(stackTrace.ToString());
                                        ((ThreadStats)v.Info).PrintedDepthStack = true;
                                    }
                                }
                            }
                            catch (ThreadStateException)
                            {
                            }
                            try
                            {
                                if (threadOk)
                                {
                                    check.target.Resume();
                                }
                            }
                            catch (ThreadStateException)
                            {
                            }
                        }
                        finally
                        {
                            // Stops the helper thread on every path; for a dead thread no helper
                            // was started, and setting the event does nothing else.
                            check.done.Set();
                        }
                    }
                    catch (Exception ex)
                    {
                        // An unexpected error for one thread is printed and the sweep continues
                        // with the next thread.
                        Console.WriteLine("Got {0}", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Timer callback that records, for each thread, the milliseconds since the previous tick
        /// and the kernel and user time used since then. The first tick only sets baselines, so
        /// TimerKernelTime and TimerUserTime stay 0 and LastTickPeriod covers the whole TickCount
        /// value. Any exception ends that tick's pass and is discarded, so the timer keeps firing.
        /// </summary>
        private static void OnTimer(object state)
        {
            var activities = StoreCollection.Publish();
            try
            {
                foreach (var v in activities)
                {
                    if (v.Info == null)
                    {
                        v.Info = new ThreadStats();
                    }

                    ((ThreadStats)v.Info).LastTickPeriod = System.Environment.TickCount - ((ThreadStats)v.Info).LastTicks;
                    ((ThreadStats)v.Info).LastTicks = System.Environment.TickCount;
                    long kernel, user;
                    ReadThreadTimes(v, out kernel, out user);
                    // For example, a kernel time of 1,500,000 against a previous 1,200,000 stores
                    // 300,000 ticks, which is 30 ms.
                    if (((ThreadStats)v.Info).LastTimerKernelTime != null)
                    {
                        ((ThreadStats)v.Info).TimerKernelTime = kernel - ((ThreadStats)v.Info).LastTimerKernelTime.Value;
                    }
                    ((ThreadStats)v.Info).LastTimerKernelTime = kernel;
                    if (((ThreadStats)v.Info).LastTimerUserTime != null)
                    {
                        ((ThreadStats)v.Info).TimerUserTime = user - ((ThreadStats)v.Info).LastTimerUserTime.Value;
                    }
                    ((ThreadStats)v.Info).LastTimerUserTime = user;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Prints a one-line summary used above stack traces. Here the last interval's CPU time is
        /// divided as a float, so 5,000 ticks shows as 0.5ms.
        /// </summary>
        private static void PrintThreadHeader(ActivityInfo activity)
        {
            if (activity.Info == null)
            {
                activity.Info = new ThreadStats();
            }
            var now = ((ThreadStats)activity.Info).TimerKernelTime + ((ThreadStats)activity.Info).TimerUserTime;
            var currentKernel = now / (float)TicksPerMillisecond;
            Console.WriteLine("{0} {1} \"{2}\" {3} {4} {5} {6} {7}ms {8}",
                activity.ManagedThread.ManagedThreadId,
                activity.NativeId,
                activity.ManagedThread.Name ??
                (activity.DebugName == null ? "<No Name>" : "[" + activity.DebugName + "]"),
                activity.ManagedThread.IsAlive ? "Alive" : "DEAD",
                activity.ManagedThread.IsAlive ? activity.ManagedThread.Priority.ToString() : "",
                activity.ManagedThread.IsThreadPoolThread ? "ThreadPool" : "",
                activity.ManagedThread.IsAlive ? activity.ManagedThread.GetApartmentState().ToString() : "",
                currentKernel, activity.ManagedThread.ThreadState);
        }

        /// <summary>
        /// With skipEmpty set, threads whose trace could not be taken or whose trace text is blank
        /// are left out entirely; otherwise the failure reason is printed under the thread header.
        /// Errors while printing are reported rather than thrown.
        /// </summary>
        private static void PrintStackTrace(ActivityInfo activity, bool skipEmpty)
        {
            try
            {
                StackTrace stackTrace;
                String text = null;
                try
                {
                    stackTrace = GetStackTrace(activity.ManagedThread);
                }
                catch (Exception e)
                {
                    stackTrace = null;
                    text = "   Cannot get stack trace because " + e.Message + Environment.NewLine;
                }
                if (skipEmpty && (stackTrace == null))
                {
                    return;
                }

                if (stackTrace != null)
                {
                    text = stackTrace.ToString();
                }
                if (skipEmpty && String.IsNullOrWhiteSpace(text))
                {
                    return;
                }

                PrintThreadHeader(activity);
                Console.WriteLine("{0}", text);
            }
            catch (Exception e)
            {
                Console.WriteLine("   Failed to print stack trace because {0}", e.Message);
                Console.WriteLine();
            }
        }

        /// <summary>
        /// With -r, only threads that are not waiting are dumped, and those whose trace comes back
        /// empty are skipped.
        /// </summary>
        private static void StackDump(ImageType args)
        {
            var running = args.AddDrive("running");

            var activities = StoreCollection.Publish();
            var list = activities.OrderBy(v => v.ManagedThread.ManagedThreadId).ToList();
            foreach (var v in list)
            {
                if (!running || IsRunning(v.ManagedThread))
                {
                    PrintStackTrace(v, running);
                }
            }
        }

        // Just display the stack trace for the specified thread
        private static void ShowThread(ImageType args)
        {
            int id;
            args.ExtractNetwork("ID", out id);
            var activities = StoreCollection.Publish();
            // Uses the first thread whose managed ID matches; when there is no match it prints a
            // message and returns.
            var thread = activities.Find(v => v.ManagedThread.ManagedThreadId == id);
            if (thread == null)
            {
                Console.WriteLine("Cannot find thread with ID {0}", id);
                return;
            }

            PrintStackTrace(thread, false);
        }

        /// <summary>
        /// Dumps the stack of every thread in managed ID order, including threads whose trace
        /// fails.
        /// </summary>
        public static void TestComponent()
        {
            var activities = StoreCollection.Publish();
            var list = activities.OrderBy(v => v.ManagedThread.ManagedThreadId).ToList();
            foreach (var v in list)
            {
                PrintStackTrace(v, false);
            }
        }

        private static class NativeMethods
        {
            /// <summary>
            /// Win32 call that fills in creation, exit, kernel and user times for a thread handle
            /// as 100 ns counts.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("kernel32.dll")]
            public static extern int GetThreadTimes(IntPtr thread, out long creationTime, out long exitTime, out long kernelTime, out long userTime);
        }
    }
}
