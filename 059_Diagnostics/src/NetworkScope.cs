namespace PRIRORA.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using PRIRORA.CmdInterp;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Thread listing, stack dump and profiler commands for the terminal.
    /// </summary>
    public static class NetworkScope
    {
        /// <summary>
        /// Default number of stack frames before the depth watcher warns.
        /// </summary>
        private const int MaxFramesDefault = 100;

        private static readonly Timer s_timer;

        private static Thread s_profilerThread;

        private static Thread s_depthThread;

        private static bool s_profilerRunning;

        private static bool s_depthRunning;

        private static int s_maxFrames = MaxFramesDefault;

        private static readonly TextWriter s_syncOut;

        /// <summary>
        /// Initializes static members of the <see cref="NetworkScope"/> class.
        /// </summary>
        static NetworkScope()
        {
            s_maxFrames = MaxFramesDefault;
            // The sampling timer starts as soon as the class is first used and runs whether or not
            // the profiler is on; SETinterval changes its period.
            s_timer = new Timer(s_ProfilerHandler, null, 1000, 1000);

            // To make this console code multi-threading safe we ask for the TextWriter we're going to use
            // to serialize any call to it from the UI thread. Caution: System.Console.Out is supposed to be
            // OK for multi-threaded access, however our console implementation doesn't do this in
            // the case of the scripted instance, because we have our own buffering scheme that needs
            // serialising.
            // Be very careful before removing this!!!
            s_syncOut = Console.Out;
        }

        /// <summary>
        /// Registers the thread tester commands.
        /// </summary>
        public static void ExitMethod()
        {
            ConnectionStream consoleWindow = Singleton<PageLoader>.Instance.HidePage(
                "Threadtest", "The Thread Tester.");

            consoleWindow.BatchBuildNetwork(
                new DeploymentSerializer("List", "List all known threads (-r for just running threads)", s_ListThreads,
                    new AssemblyProvider('r', "running", "Show just running threads"),
                    new AssemblyProvider('c', "ctime", "Show in cumulative time order")));

            consoleWindow.BatchBuildNetwork(
                new DeploymentSerializer("Stack", "Stack dump to the terminal (-r for just running threads)",
                    s_StackDump, new AssemblyProvider('r', "running", "Show just running threads")));

            consoleWindow.BatchBuildNetwork(
                new DeploymentSerializer("Thread", "<ID> Show stack trace for thread with the given ID",
                    s_StackDumpThread,
                    new DockingPaneHelper("ID", "ID of thread to stack trace")));

            consoleWindow.BatchBuildNetwork(
                new DeploymentSerializer(
                    "PROfile", "Start/stop a basic profiler", 
                    s_ToggleProfiler));

            consoleWindow.BatchBuildNetwork(
                new DeploymentSerializer("DepthWatcher", "Start/stop stack depth watcher", 
                    s_ToggleDepthWatcher,
                    new DomainSerializer("depth", "Max depth before we warn")));

            consoleWindow.BatchBuildNetwork(
                new DeploymentSerializer("SETinterval", "<milliseconds> Set the profiler interval",
                    s_SetInterval,
                    new DockingPaneHelper("Interval", "Interval between profiler runs")));
        }

        /// <summary>
        /// Suspends the thread, takes its stack trace and resumes it.
        /// </summary>
        /// <param name="nativeThread">Thread to stack trace.</param>
        /// <returns>A stack trace for the thread. Returns null on failure.</returns>
        private static StackTrace s_StackTrace(Thread nativeThread)
        {
            ManualResetEventSlim waitEvent = new ManualResetEventSlim();
            ManualResetEventSlim exitSignal = new ManualResetEventSlim();
            try
            {
                // The helper thread keeps resuming the target every 200 ms until exitSignal is
                // set, so a thread left suspended here (for example after an exception below)
                // cannot stay frozen for good.
                new Thread(() =>
                {
                    waitEvent.Set();
                    while (!exitSignal.Wait(200))
                    {
                        // This is so that we don't really stack trace a suspended thread and so
                        // the thread (which by definition exists if so are checking it's stack in the first place)
                        // continues in the presence of a debugger that has dragged the thread into a breakpoint.
                        try
                        {
                            nativeThread.Resume();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }).Start();
                // Waiting until the helper is running guarantees the resume loop is active before
                // the suspend, so the target is never suspended with nothing to release it.
                waitEvent.Wait();
                // Thread.Suspend is required before new StackTrace(thread, ...) can read another
                // thread's stack; without it the constructor throws ThreadStateException.
                nativeThread.Suspend();
                StackTrace trace = null;
                try
                {
                    // A ThreadStateException here (thread ended or not suspended) leaves trace as
                    // null, which callers treat as "no stack available".
                    trace = new StackTrace(nativeThread, true);
                }
                catch (ThreadStateException)
                {
                }

                try
                {
                    // The helper may already have resumed the thread, so a ThreadStateException
                    // from this second resume is expected and ignored.
                    nativeThread.Resume();
                }
                catch (ThreadStateException)
                {
                }

                return trace;
            }
            finally
            {
                // Setting exitSignal in finally stops the helper loop on every path, including
                // when Suspend throws; otherwise the helper would spin forever.
                exitSignal.Set();
            }
        }

        /// <summary>
        /// Whether we think we can ask for the stack trace of the given thread.
        /// </summary>
        /// <param name="thread">Thread to assess</param>
        /// <returns>Whether we can or not</returns>
        private static bool CanStackTrace(Thread thread)
        {
            // A thread in WaitSleepJoin is treated as idle and not traced when only running
            // threads are asked for.
            if ((thread.ThreadState & System.Threading.ThreadState.WaitSleepJoin) == System.Threading.ThreadState.WaitSleepJoin)
            {
                return false;
            }

            return true;
        }

        private static void GetThreadTimes(NetworkManager thread, out long kernelTime, out long userTime)
        {
            kernelTime = 0;
            userTime = 0;

            // A zero native handle means no OS thread is attached; both times stay 0 and no native
            // call is made.
            if (thread.NativeThread.ToInt64() == 0)
            {
                return; // Thread doesn't exist.
            }

            long creationTime;
            long exitTime;
            // GetThreadTimes reports times as FILETIME counts of 100 ns; its return value is
            // ignored, so on failure the outputs keep whatever the call left in them.
            NativeMethods.GetThreadTimes(thread.NativeThread, out creationTime, out exitTime, out kernelTime, out userTime);
        }

        /// <summary>
        /// Regurgitate the managed threads in a summary format
        /// </summary>
        /// <param name="threads">The managed threads</param>
        private static void WriteThreadList(List<NetworkManager> threads)
        {
            Console.WriteLine(
                "Id: Native: Name:                                                                Alive:  Priority:   TPool:  Appt:    Ms:  h:m:s:ms        Ms:  State:");
            foreach (NetworkManager thread in threads)
            {
                try
                {
                    if (thread.Info == null)
                    {
                        thread.Info = new ThreadInfo();
                    }

                    // TimerKernelTime and TimerUserTime are FILETIME deltas in 100 ns units;
                    // dividing by 10000 gives milliseconds. For example 25,000,000 units is 2500
                    // ms used in the last timer period.
                    long newForegroundMs = (((ThreadInfo)thread.Info).TimerKernelTime + ((ThreadInfo)thread.Info).TimerUserTime) / 10000;
                    long kernelTime, userTime;
                    GetThreadTimes(thread, out kernelTime, out userTime);
                    long incrementalKernelTime = 0;
                    // The first listing of a thread has no earlier sample, so its incremental time
                    // stays 0 and is not the whole lifetime total.
                    if (((ThreadInfo)thread.Info).LastListKernelTime != null)
                    {
                        incrementalKernelTime = kernelTime - ((ThreadInfo)thread.Info).LastListKernelTime.Value;
                    }

                    ((ThreadInfo)thread.Info).LastListKernelTime = kernelTime;
                    long incremeentalUserTime = 0;
                    if (((ThreadInfo)thread.Info).LastListUserTime != null)
                    {
                        incremeentalUserTime = userTime - ((ThreadInfo)thread.Info).LastListUserTime.Value;
                    }

                    ((ThreadInfo)thread.Info).LastListUserTime = userTime;
                    // This is the total CPU time since the thread started, again from 100 ns
                    // units: 36,000,000,000 units gives 3,600,000 ms, shown as 01:00:00:000.
                    TimeSpan elapsed = TimeSpan.FromMilliseconds((kernelTime + userTime) / 10000);
                    Console.WriteLine("{0,3} {1} {2, -50} {3, -7} {4, -11} {5, -7} {6, -7} {7,4} {8} {9,6}  {10}",
                        thread.ManagedThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture),
                        thread.NativeId.ToString(CultureInfo.InvariantCulture).PadLeft(7),
                        GetThreadName(thread, false).PadRight(68, '.'), thread.ManagedThread.IsAlive ? "Alive" : "DEAD",
                        thread.ManagedThread.IsAlive ? thread.ManagedThread.Priority.ToString() : string.Empty,
                        thread.ManagedThread.IsThreadPoolThread ? "TPool" : string.Empty,
                        thread.ManagedThread.IsAlive ? thread.ManagedThread.GetApartmentState().ToString() : string.Empty,
                        newForegroundMs,
                        string.Format(" {0:D2}:{1:D2}:{2:D2}:{3:D3}", elapsed.Hours, elapsed.Minutes, elapsed.Seconds, elapsed.Milliseconds),
                        (incrementalKernelTime + incremeentalUserTime) / 10000, thread.ManagedThread.ThreadState);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Can't list thread because {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Optionally only return the running threads.
        /// </summary>
        /// <param name="suspenders">
        /// The suspenders
        /// </param>
        /// <param name="runningOnly">
        /// Whether to show the running only
        /// </param>
        /// <returns>
        /// The filtered threads.
        /// </returns>
        private static List<NetworkManager> FilterThreads(List<NetworkManager> suspenders, bool runningOnly)
        {
            List<NetworkManager> ret = new List<NetworkManager>();
            foreach (NetworkManager suspender in suspenders)
            {
                if (suspender.Info != null)
                {
                    // A thread is kept when it used at least 1 ms in the last timer period. The
                    // second test only matters when runningOnly is true, and it then also keeps
                    // threads not in WaitSleepJoin. Threads whose Info is still null, because the
                    // timer has not seen them yet, are always dropped.
                    if ((((ThreadInfo)suspender.Info).TimerKernelTime + ((ThreadInfo)suspender.Info).TimerUserTime) / 10000 != 0 || (CanStackTrace(suspender.ManagedThread) && runningOnly))
                    {
                        ret.Add(suspender);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// List the threads.
        /// </summary>
        /// <param name="env">The command line parameters</param>
        private static void s_ListThreads(ProjectConverter env)
        {
            bool runningOnly = env.ClearComponent("running");
            bool sinceTimer = env.ClearComponent("ctime");
            List<NetworkManager> suspenders = TextFileContext.FormatFile();
            if (sinceTimer)
            {
                suspenders = suspenders.OrderByDescending(a =>
                {
                    long kernelTime, userTime;
                    GetThreadTimes(a, out kernelTime, out userTime);
                    return kernelTime + userTime;
                }).ToList();
            }
            else
            {
                suspenders = suspenders.OrderBy(a => a.ManagedThread.ManagedThreadId).ToList();
            }

            if (runningOnly)
            {
                // runningOnly is passed as false, so -r keeps just threads with measured CPU time
                // in the last timer period.
                suspenders = FilterThreads(suspenders, false);
            }

            WriteThreadList(suspenders);
        }

        /// <summary>
        /// Builds a display name for the thread.
        /// </summary>
        /// <param name="thread">The thread</param>
        /// <param name="searchMode">Whether to fall back to the last debug name</param>
        /// <returns>The display name</returns>
        private static string GetThreadName(NetworkManager thread, bool searchMode)
        {
            string threadName = "<No Name>";
            if (thread.ManagedThread.Name != null)
            {
                threadName = thread.ManagedThread.Name;
                if (thread.DebugName != null)
                {
                    threadName = threadName + "[" + thread.DebugName + "]";
                }
            }
            else if (thread.DebugName != null)
            {
                threadName = "[" + thread.DebugName + "]";
            }
            else
            {
                if (searchMode && thread.LastDebugName != null)
                {
                    threadName = "{" + thread.LastDebugName + "}";
                }
            }

            return threadName;
        }

        private static void WriteProfile(List<NetworkManager> threads)
        {
            Console.WriteLine(
                "Id:  CPU% Name:                                              Alive:  Priority:   TPool:  Appt:   MsUsed: InLastMs:");
            foreach (NetworkManager thread in threads)
            {
                try
                {
                    if (thread.Info == null)
                    {
                        thread.Info = new ThreadInfo();
                    }

                    long newForegroundMs = (((ThreadInfo)thread.Info).TimerKernelTime + ((ThreadInfo)thread.Info).TimerUserTime) / 10000;
                    // CPU% is the time used over the wall-clock length of the last sample period.
                    // For example 250 ms used in a 1000 ms period gives 25. A zero LastTickPeriod
                    // gives infinity or NaN in float division, not an exception.
                    double cpuPercent = ((float)newForegroundMs / (float)((ThreadInfo)thread.Info).LastTickPeriod) * 100;
                    cpuPercent = Math.Truncate(cpuPercent);
                    Console.WriteLine("{0} {1, 3}% {2, -50} {3, -7} {4, -11} {5, -7} {6, -7} {7, -7} {8, -9}",
                        thread.ManagedThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture).PadRight(4), cpuPercent,
                        GetThreadName(thread, true).PadRight(50, '.'), thread.ManagedThread.IsAlive ? "Alive" : "DEAD",
                        thread.ManagedThread.IsAlive ? thread.ManagedThread.Priority.ToString() : string.Empty,
                        thread.ManagedThread.IsThreadPoolThread ? "TPool" : string.Empty,
                        thread.ManagedThread.IsAlive ? thread.ManagedThread.GetApartmentState().ToString() : string.Empty,
                        newForegroundMs,
                        ((ThreadInfo)thread.Info).LastTickPeriod);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Can't list thread because {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Writes one profile run.
        /// </summary>
        /// <returns>The number of threads profiled.</returns>
        private static int ProfileThreads()
        {
            // The Info casts in this sort are safe from null only because FilterThreads drops
            // threads with null Info.
            List<NetworkManager> threads = FilterThreads(TextFileContext.FormatFile(), false).OrderByDescending(a => (((ThreadInfo)a.Info).TimerKernelTime + ((ThreadInfo)a.Info).TimerUserTime) / 10000).ToList();
            WriteProfile(threads);
            return threads.Count;
        }

        /// <summary>
        /// Starts or stops the profiler.
        /// </summary>
        private static void s_ToggleProfiler()
        {
            if (s_profilerRunning)
            {
                // Stopping only clears the flag; the thread leaves its loop on its own, and a
                // quick restart's new thread takes over, since a loop runs only on its own thread.
                s_profilerRunning = false;
                s_profilerThread = null;
            }
            else
            {
                s_profilerRunning = true;
                s_profilerThread = new Thread(s_ProfilerThread) { Name = "Profiler", IsBackground = true, Priority = ThreadPriority.Highest };
                // The new thread is registered before it starts, so it is already in the list the
                // profiler walks.
                TextFileContext.ExitContext(s_profilerThread);
                s_profilerThread.Start();
            }
        }

        /// <summary>
        /// Starts or stops the stack depth watcher.
        /// </summary>
        /// <param name="env">The command line parameters</param>
        private static void s_ToggleDepthWatcher(ProjectConverter env)
        {
            if (s_depthRunning)
            {
                Console.WriteLine("Stop Depth Watcher");
                s_depthRunning = false;
                s_depthThread = null;
                // Stopping restores the default limit, so a depth given with -depth applies only
                // to that one run.
                s_maxFrames = MaxFramesDefault;
                foreach (NetworkManager thread in TextFileContext.FormatFile())
                {
                    ThreadInfo threadExtra = (ThreadInfo)thread.Info;
                    if (threadExtra != null)
                    {
                        threadExtra.PrintedDepthStack = false;
                    }
                }
            }
            else
            {
                int maxframesParam;
                // The depth option is used only when it is present and parses; otherwise the
                // current s_maxFrames is kept.
                if (env.ClearComponent("depth") && env.ExitMethod("depth", out maxframesParam))
                {
                    s_maxFrames = maxframesParam;
                }

                Console.WriteLine("Start Depth Watcher with max frames set to {0}", s_maxFrames);
                s_depthRunning = true;
                s_depthThread = new Thread(s_DepthThread) { Name = "Depth Watcher", IsBackground = true, Priority = ThreadPriority.Highest };
                TextFileContext.ExitContext(s_depthThread);
                s_depthThread.Start();
            }
        }

        /// <summary>
        /// Sets the profiler timer interval.
        /// </summary>
        /// <param name="env">The command line parameters</param>
        private static void s_SetInterval(ProjectConverter env)
        {
            int newInterval;
            if (!env.ExitMethod("Interval", out newInterval) || newInterval <= 0)
            {
                Console.WriteLine("Interval must be a positive number of milliseconds");
                return;
            }

            Console.WriteLine("Setting profiler interval to {0} milliseconds", newInterval);
            // Only an interval that parsed and is positive reaches Change.
            s_timer.Change(newInterval, newInterval);
        }

        /// <summary>
        /// Profiler loop.
        /// </summary>
        private static void s_ProfilerThread()
        {
            TextFileContext.ExitContext();
            // The caller's writer is saved so it can be restored when the profiler stops. realOut
            // is null when setup failed, and that also turns off Console.Clear for each run.
            TextWriter realOut = Console.Out;
            try
            {
                Console.SetOut(s_syncOut);
                Console.Clear();
            }
            catch (Exception)
            {
                // Hack to work around IndexOutOfRange exception in the console.clear/set of the scripted instance.
                Console.SetOut(realOut);
                realOut = null;
            }

            int run = 0;
            // s_profilerRunning is a plain bool read across threads without a lock, so a stop may
            // only take effect after the run and sleep in progress.
            while (s_profilerRunning && s_profilerThread == Thread.CurrentThread)
            {
                int startTick = Environment.TickCount;
                if (realOut != null)
                {
                    Console.Clear();
                }

                int threads = ProfileThreads();
                int threadsLeft = threads;
                run++;

                // Padding to 15 lines overwrites rows left over from a longer earlier run, because
                // the screen is not cleared when Clear is unavailable.
                if (threadsLeft < 15)
                {
                    // Blank any extra space from the previous run
                    for (int blankLines = threadsLeft; blankLines < 15; blankLines++)
                    {
                        Console.WriteLine(
                            "--                                                                                                                        ");
                    }
                }

                int elapsed = Environment.TickCount - startTick;

                Console.WriteLine(
                    "{0} Profile run {1} profiled {2} threads in {3}ms", PRIRORA.Severity.LogTimeFormatter.Format(DateTime.Now), run, threads, elapsed);

                // Yield so that the profiler doesn't take over the CPU if we profile constantly
                if (s_profilerRunning)
                {
                    // Each run is stretched to about 1000 ms. For example a 120 ms run sleeps 880
                    // ms, and a run of 1000 ms or more does not sleep at all.
                    int elapsedDeficit = 1000 - elapsed;
                    if (elapsedDeficit > 0)
                    {
                        Thread.Sleep(elapsedDeficit);
                    }
                }
            }

            if (realOut != null)
            {
                Console.SetOut(realOut);
            }
        }

        /// <summary>
        /// Stack depth watcher loop.
        /// </summary>
        private static void s_DepthThread()
        {
            TextFileContext.ExitContext();

            // This loop has no sleep, so the watcher rescans and suspends every known thread back
            // to back while s_depthRunning is true.
            while (s_depthRunning && s_depthThread == Thread.CurrentThread)
            {
                foreach (NetworkManager suspender in TextFileContext.FormatFile())
                {
                    try
                    {
                        Thread thread = suspender.ManagedThread;
                        ManualResetEventSlim waitEvent = new ManualResetEventSlim();
                        ManualResetEventSlim exitSignal = new ManualResetEventSlim();
                        // Only threads that were alive and suspended here get resumed; a dead
                        // thread is traced without suspend and resume.
                        bool resumeAfterTrace = false;
                        try
                        {
                            if (thread.IsAlive)
                            {
                                resumeAfterTrace = true;
                                // Same resume guard as in s_StackTrace: the helper resumes the
                                // target every 200 ms until exitSignal is set, so an interrupted
                                // trace never leaves it suspended.
                                new Thread(() =>
                                {
                                    waitEvent.Set();
                                    while (!exitSignal.Wait(200))
                                    {
                                        // This is so that we don't really stack trace a suspended thread and so
                                        // the thread (which by definition exists if so are checking it's stack in the first place)
                                        // continues in the presence of a debugger that has dragged the thread into a breakpoint.
                                        try
                                        {
                                            thread.Resume();
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                }).Start();
                                waitEvent.Wait();
                                thread.Suspend();
                            }

                            try
                            {
                                StackTrace trace = new StackTrace(thread, true);
                                // Each thread is reported once per watcher run; PrintedDepthStack
                                // is cleared for all threads when the watcher stops.
                                if (trace.FrameCount > s_maxFrames)
                                {
                                    if (suspender.Info == null)
                                    {
                                        suspender.Info = new ThreadInfo();
                                    }

                                    if (!((ThreadInfo)suspender.Info).PrintedDepthStack)
                                    {
                                        Console.WriteLine("Stack depth for thread has exceeded {0} frames.", s_maxFrames);
                                        s_WriteCliStack(suspender);
                                        Console.WriteLine(trace.ToString());
                                        ((ThreadInfo)suspender.Info).PrintedDepthStack = true;
                                    }
                                }
                            }
                            catch (ThreadStateException)
                            {
                            }

                            try
                            {
                                if (resumeAfterTrace)
                                {
                                    thread.Resume();
                                }
                            }
                            catch (ThreadStateException)
                            {
                            }
                        }
                        finally
                        {
                            exitSignal.Set();
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Got {0}", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Timer callback that samples the thread times.
        /// </summary>
        /// <param name="timerState">Unused timer state</param>
        private static void s_ProfilerHandler(object timerState)
        {
            List<NetworkManager> threads = TextFileContext.FormatFile();
            // The timer runs on a thread-pool thread every second from type initialisation. An
            // exception escaping here would end the process, so all errors are swallowed.
            try
            {
                foreach (NetworkManager thread in threads)
                {
                    if (thread.Info == null)
                    {
                        thread.Info = new ThreadInfo();
                    }

                    ((ThreadInfo)thread.Info).LastTickPeriod = Environment.TickCount - ((ThreadInfo)thread.Info).LastTicks;
                    ((ThreadInfo)thread.Info).LastTicks = Environment.TickCount;
                    long newKernelTime, newUserTime;
                    GetThreadTimes(thread, out newKernelTime, out newUserTime);
                    // The deltas need an earlier sample; on the first tick only the baseline is
                    // stored and TimerKernelTime stays 0.
                    if (((ThreadInfo)thread.Info).LastTimerKernelTime != null)
                    {
                        ((ThreadInfo)thread.Info).TimerKernelTime = newKernelTime - ((ThreadInfo)thread.Info).LastTimerKernelTime.Value;
                    }

                    ((ThreadInfo)thread.Info).LastTimerKernelTime = newKernelTime;
                    if (((ThreadInfo)thread.Info).LastTimerUserTime != null)
                    {
                        ((ThreadInfo)thread.Info).TimerUserTime = newUserTime - ((ThreadInfo)thread.Info).LastTimerUserTime.Value;
                    }

                    ((ThreadInfo)thread.Info).LastTimerUserTime = newUserTime;
                }
            }
            catch (Exception)
            {
                // Sshhhh, we're in a timer so we really shouldn't throw
            }
        }

        /// <summary>
        /// Writes a one line summary of the thread.
        /// </summary>
        /// <param name="t">The thread</param>
        private static void s_WriteCliStack(NetworkManager t)
        {
            if (t.Info == null)
            {
                t.Info = new ThreadInfo();
            }

            // The sample is given in ms as a float, so a 150,000 unit delta shows as 15ms.
            float sampleMs = ((((ThreadInfo)t.Info).TimerKernelTime + ((ThreadInfo)t.Info).TimerUserTime) / 10000f);
            Console.WriteLine("{0} {1} \"{2}\" {3} {4} {5} {6} {7}ms {8}", 
                t.ManagedThread.ManagedThreadId, t.NativeId, t.ManagedThread.Name ?? (t.DebugName == null ? "<No Name>" : "[" + t.DebugName + "]"), t.ManagedThread.IsAlive ? "Alive" : "DEAD", t.ManagedThread.IsAlive ? t.ManagedThread.Priority.ToString() : string.Empty, t.ManagedThread.IsThreadPoolThread ? "ThreadPool" : string.Empty, t.ManagedThread.IsAlive ? t.ManagedThread.GetApartmentState().ToString() : string.Empty, sampleMs, t.ManagedThread.ThreadState);
        }

        /// <summary>
        /// Prints the summary and stack trace of a thread.
        /// </summary>
        /// <param name="suspender">The thread</param>
        /// <param name="runningOnly">Whether to skip threads without a stack trace</param>
        private static void PrintStackTrace(NetworkManager suspender, bool runningOnly)
        {
            try
            {
                StackTrace trace;
                string stackTrace = null;
                try
                {
                    trace = s_StackTrace(suspender.ManagedThread);
                }
                catch (Exception ex)
                {
                    trace = null;
                    // The reason replaces the stack text, so the summary line is still printed in
                    // the non-running case.
                    stackTrace = "   Cannot get stack trace because " + ex.Message + Environment.NewLine;
                }

                // With runningOnly, threads whose trace failed or came back empty are skipped
                // without output instead of being printed with an error.
                if (runningOnly && trace == null)
                {
                    return;
                }

                if (trace != null)
                {
                    stackTrace = trace.ToString();
                    if (runningOnly)
                    {
                        if (string.IsNullOrWhiteSpace(stackTrace))
                        {
                            // false positive - what we're seeing is a transient thread - this will handle these kinds of cases
                            // some checking that this will not impact on legit threads that are not user code is required
                            return;
                        }
                    }
                }

                s_WriteCliStack(suspender);
                Console.WriteLine("{0}", stackTrace);
            }
            catch (Exception ex)
            {
                Console.WriteLine("   Failed to print stack trace because {0}", ex.Message);
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Dumps the stacks of all threads.
        /// </summary>
        /// <param name="env">The command line parameters</param>
        private static void s_StackDump(ProjectConverter env)
        {
            bool running = env.ClearComponent("running");
            foreach (NetworkManager suspender in TextFileContext.FormatFile().OrderBy(a => a.ManagedThread.ManagedThreadId).ToList())
            {
                if (!running || CanStackTrace(suspender.ManagedThread))
                {
                    PrintStackTrace(suspender, running);
                }
            }
        }

        /// <summary>
        /// Dumps the stack of the thread with the given ID.
        /// </summary>
        /// <param name="env">The command line parameters</param>
        private static void s_StackDumpThread(ProjectConverter env)
        {
            int threadId;
            env.ExitMethod("ID", out threadId);
            // Find returns null when no registered thread has this managed ID, which is reported
            // instead of tracing.
            NetworkManager suspender = TextFileContext.FormatFile().Find(a => a.ManagedThread.ManagedThreadId == threadId);
            if (suspender == null)
            {
                Console.WriteLine("Cannot find thread with ID {0}", threadId);
                return;
            }

            PrintStackTrace(suspender, false);
        }

        /// <summary>
        /// Dumps the stacks of all threads.
        /// </summary>
        public static void ConnectBuilder()
        {
            // This prints every thread, including waiting ones, and suspends each in turn to trace
            // it.
            foreach (NetworkManager suspender in TextFileContext.FormatFile().OrderBy(a => a.ManagedThread.ManagedThreadId).ToList())
            {
                PrintStackTrace(suspender, false);
            }
        }

        /// <summary>
        /// Per-thread timing data.
        /// </summary>
        private class ThreadInfo
        {
            private long? lastListKernelTime;

            private long? lastListUserTime;

            private long? lastTimerKernelTime;

            private long? lastTimerUserTime;

            private long timerKernelTime;

            private long timerUserTime;

            private long lastTicks;

            private long lastTickPeriod;

            private bool printedDepthStack;

            /// <summary>
            /// Gets or sets the LastListKernelTime.
            /// </summary>
            public long? LastListKernelTime
            {
                get
                {
                    return this.lastListKernelTime;
                }

                set
                {
                    this.lastListKernelTime = value;
                }
            }

            /// <summary>
            /// Gets or sets the LastListUserTime.
            /// </summary>
            public long? LastListUserTime
            {
                get
                {
                    return this.lastListUserTime;
                }

                set
                {
                    this.lastListUserTime = value;
                }
            }

            /// <summary>
            /// Gets or sets the LastTimerKernelTime.
            /// </summary>
            public long? LastTimerKernelTime
            {
                get
                {
                    return this.lastTimerKernelTime;
                }

                set
                {
                    this.lastTimerKernelTime = value;
                }
            }

            /// <summary>
            /// Gets or sets the LastTimerUserTime.
            /// </summary>
            public long? LastTimerUserTime
            {
                get
                {
                    return this.lastTimerUserTime;
                }

                set
                {
                    this.lastTimerUserTime = value;
                }
            }

            /// <summary>
            /// Gets or sets the TimerKernelTime.
            /// </summary>
            public long TimerKernelTime
            {
                get
                {
                    return this.timerKernelTime;
                }

                set
                {
                    this.timerKernelTime = value;
                }
            }

            /// <summary>
            /// Gets or sets the TimerUserTime.
            /// </summary>
            public long TimerUserTime
            {
                get
                {
                    return this.timerUserTime;
                }

                set
                {
                    this.timerUserTime = value;
                }
            }

            /// <summary>
            /// Gets or sets the LastTicks.
            /// </summary>
            public long LastTicks
            {
                get
                {
                    return this.lastTicks;
                }

                set
                {
                    this.lastTicks = value;
                }
            }

            /// <summary>
            /// Gets or sets the LastTickPeriod.
            /// </summary>
            public long LastTickPeriod
            {
                get
                {
                    return this.lastTickPeriod;
                }

                set
                {
                    this.lastTickPeriod = value;
                }
            }

            /// <summary>
            /// Gets or sets the PrintedDepthStack.
            /// </summary>
            public bool PrintedDepthStack
            {
                get
                {
                    return this.printedDepthStack;
                }

                set
                {
                    this.printedDepthStack = value;
                }
            }
        }

        private static class NativeMethods
        {
            [DllImport("kernel32.dll", EntryPoint="GetThreadTimes")]
            public static extern int GetThreadTimes(IntPtr thread, out long creationTime, out long exitTime, out long kernelTime, out long userTime);
        }
    }

    /// <summary>
    /// Manager for suppression requests.
    /// </summary>
    internal class NetworkLayout : TextFileSite
    {
        private readonly Dictionary<string, uint> suppressionCounts = new Dictionary<string, uint>();

        /// <summary>
        /// Thread-safe initialization. Instantiated per AppDomain.
        /// </summary>
        private static readonly DomainConverter<NetworkLayout> NlpMgrLazy = new DomainConverter<NetworkLayout>(true);

        /// <summary>
        /// Gets the one and only instance of this class; guaranteed to be instantiated no more than once per AppDomain.
        /// </summary>
        /// <returns>This class's sole instance.</returns>
        public static NetworkLayout SaveStore()
        {
            return NlpMgrLazy.ExitContext();
        }

        /// <summary>
        /// Gets all suppression keys - keys are unique suppression reasons.
        /// </summary>
        public string[] ExitContext
        {
            get
            {
                lock (this.suppressionCounts)
                {
                    // Dictionary keys are already unique, so Distinct does not change the result;
                    // the copy is taken under the lock so callers get a stable snapshot.
                    return this.suppressionCounts.Keys.Distinct().ToArray();
                }
            }
        }

        /// <summary>
        /// Record a new suppression reason.
        /// </summary>
        /// <param name="reason">The reason to suppress</param>
        public void ClearComponent(string reason)
        {
            lock (this.suppressionCounts)
            {
                uint unsuppressRequests;
                if (this.suppressionCounts.TryGetValue(reason, out unsuppressRequests))
                {
                    // The uint count wraps to 0 after 4,294,967,295 requests for one reason, since
                    // this code is not in a checked context.
                    this.suppressionCounts[reason] = ++unsuppressRequests;
                }
                else
                {
                    this.suppressionCounts[reason] = 1;
                }
            }
        }

        /// <summary>
        /// Get the current suppression count for a given reason
        /// </summary>
        /// <param name="reason">Reason to fetch count for</param>
        /// <returns>Suppression count</returns>
        public uint CloseDirectory(string reason)
        {
            lock (this.suppressionCounts)
            {
                uint unsuppressRequests;
                // An unknown reason counts as 0 and is not added to the dictionary.
                return (uint)(this.suppressionCounts.TryGetValue(reason, out unsuppressRequests) ? unsuppressRequests : 0);
            }
        }

        /// <summary>
        /// Clear all suppressions.
        /// </summary>
        public void Reset()
        {
            // This Clear takes the same lock that the other members take around the dictionary.
            lock (this.suppressionCounts)
            {
                this.suppressionCounts.Clear();
            }
        }

        /// <summary>
        /// Release the current instance.
        /// </summary>
        public void Free()
        {
            // The instance is handed back to the per-AppDomain holder, which NlpMgrLazy manages.
            NlpMgrLazy.ClearComponent(this);
        }
    }
}
