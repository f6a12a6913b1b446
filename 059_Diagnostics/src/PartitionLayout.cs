/*
 * Gives a console command pane for looking at threads: it lists them with CPU times, dumps stack
 * traces, runs a refreshing profiler view and watches for deep stacks. A timer started by the
 * static constructor calls UpdateThreadTimes once a second by default, storing a ThreadTimes
 * object in each ToolboxTree's Info with the kernel and user time used in the last period. The
 * list, profile and filter code reads those samples. To take a stack trace, the code suspends the
 * target thread while a helper thread keeps calling Resume until the work signals it is done. The
 * profiler and depth watcher each run on their own background thread, which keeps going while its
 * flag is set and its thread field still points to that thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    public static class PartitionLayout
    {
        private const int DefaultMaxDepth = 100;

        /// <summary>
        /// Per-thread sample state, kept in ToolboxTree.Info. The LastList pair is the baseline for
        /// deltas between list commands and the LastTimer pair for deltas between timer ticks.
        /// TimerKernelTime and TimerUserTime hold the last timer period's usage in 100 ns units.
        /// LastTicks and LastTickPeriod are Environment.TickCount values in ms.
        /// </summary>
        private class ThreadTimes
        {
            public long? LastListKernelTime { get; set; }
            public long? LastListUserTime { get; set; }
            public long? LastTimerKernelTime { get; set; }
            public long? LastTimerUserTime { get; set; }
            public long TimerKernelTime { get; set; }
            public long TimerUserTime { get; set; }
            public long LastTicks { get; set; }
            public long LastTickPeriod { get; set; }
            /// <summary>
            /// Set once the depth watcher has reported this thread, so each thread is printed at
            /// most once per watcher run.
            /// </summary>
            public bool PrintedDepthStack { get; set; }
        }

        static PartitionLayout()
        {
            maxDepth = DefaultMaxDepth;
            // The first sample is taken one second after the class is first touched, then every
            // second until SetIntervalCommand changes the period.
            intervalTimer = new Timer(UpdateThreadTimes, null, 1000, 1000);
            // Captured once, so ProfileLoop can write to this writer even if Console.Out is later
            // replaced.
            originalOut = Console.Out;
        }

        /// <summary>
        /// Creates the "Threadtest" pane and passes each of its six commands to UnregisterNode,
        /// each paired with its handler below and its option or argument description.
        /// </summary>
        public static void SelectDomain()
        {
            StoreProvider storeProvider = Singleton<StoreProvider>.Instance;
            ToolbarScope toolbarScope = storeProvider.EditDockingPane("Threadtest", "The Thread Tester.");
            toolbarScope.UnregisterNode(new XmlFileTree("List", "List all known threads (-r for just running threads)", ListCommand, new IconDictionary('r', "running", "Show just running threads")));
            toolbarScope.UnregisterNode(new XmlFileTree("Stack", "Stack dump to the terminal (-r for just running threads)", StackCommand, new IconDictionary('r', "running", "Show just running threads")));
            toolbarScope.UnregisterNode(new XmlFileTree("Thread", "<ID> Show stacktrace for thread with the given ID", ThreadCommand, new OptionsLoader("ID", "ID of thread to stacktrace")));
            toolbarScope.UnregisterNode(new XmlFileTree("PROfile", "Start/stop a basic profiler", ToggleProfiler));
            toolbarScope.UnregisterNode(new XmlFileTree("DepthWatcher", "Start/stop stack depth watcher", ToggleDepthWatcher, new PaneStack("depth", "Max depth before we warn")));
            toolbarScope.UnregisterNode(new XmlFileTree("SETinterval", "<milliseconds> Set the profiler interval", SetIntervalCommand, new OptionsLoader("Interval", "Interval between profiler runs")));
        }

        /// <summary>
        /// Helper run on its own thread while another thread is suspended. It calls Resume every
        /// 200 ms until Done is set, so the target does not stay suspended if the suspending code
        /// never reaches its own Resume.
        /// </summary>
        private sealed class ThreadResumer
        {
            public ManualResetEventSlim Ready;
            public Thread Target;
            public ManualResetEventSlim Done;

            internal void ResumeUntilDone()
            {
                Ready.Set();
                // Resume throws when the target is not suspended, which is the normal case once
                // the caller has resumed it, so exceptions are swallowed and the loop simply waits
                // again.
                while (!Done.Wait(200))
                {
                    try
                    {
                        Target.Resume();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Returns the thread's stack trace, or null when the trace throws ThreadStateException.
        /// The helper is started and Ready is awaited before Suspend, so the safety resumer is
        /// already looping when the target stops. Done is set in finally, which ends the helper
        /// whether the trace succeeds or throws.
        /// </summary>
        private static StackTrace GetStackTrace(Thread thread)
        {
            ThreadResumer resumer = new ThreadResumer();
            resumer.Target = thread;
            resumer.Ready = new ManualResetEventSlim();
            resumer.Done = new ManualResetEventSlim();
            try
            {
                Thread resumerThread = new Thread(resumer.ResumeUntilDone);
                resumerThread.Start();
                resumer.Ready.Wait();
                resumer.Target.Suspend();
                StackTrace result = null;
                try
                {
                    result = new StackTrace(resumer.Target, true);
                }
                catch (System.Threading.ThreadStateException)
                {
                }

                try
                {
                    // Resume can throw ThreadStateException if the helper already resumed the
                    // thread; that case is ignored.
                    resumer.Target.Resume();
                }
                catch (System.Threading.ThreadStateException)
                {
                }

                return result;
            }
            finally
            {
                resumer.Done.Set();
            }
        }

        /// <summary>
        /// Only the WaitSleepJoin bit is tested, so any other state, including unstarted or
        /// stopped, counts as running.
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
        /// Both outputs stay 0 when there is no native handle. Otherwise kernel32 fills them with
        /// totals since thread start in 100 ns units, and the creation and exit times are written
        /// to one discarded variable.
        /// </summary>
        private static void GetThreadTimes(ToolboxTree thread, out long kernelTime, out long userTime)
        {
            kernelTime = 0L;
            userTime = 0L;
            if (thread.NativeThread.ToInt64() == 0L)
            {
                return;
            }
            long ignored;
            NativeMethods.GetThreadTimes(thread.NativeThread, out ignored, out ignored, out kernelTime, out userTime);
        }

        /// <summary>
        /// Prints one row per thread. Ms is the CPU used in the last timer period, the time column
        /// is total CPU since start, and the last column is CPU used since the previous list. For
        /// example, totals of 250000 and 50000 give 30 ms, shown as 00h:00m:00s:030ms.
        /// </summary>
        private static void ListThreads(List<ToolboxTree> threads)
        {
            Console.WriteLine("Id:  Native: Name:                                              Alive:  Priority:   TPool:  Appt:   Ms:  State:");
            foreach (ToolboxTree current in threads)
            {
                try
                {
                    if (current.Info == null)
                    {
                        // Created here when the timer has not sampled the thread yet, so Ms shows
                        // 0.
                        current.Info = new ThreadTimes();
                    }
                    ThreadTimes times = (ThreadTimes)current.Info;
                    long msUsed = (times.TimerKernelTime + times.TimerUserTime) / 10000L;

                    long kernelTime;
                    long userTime;
                    GetThreadTimes(current, out kernelTime, out userTime);
                    long kernelDelta = 0L;
                    // On the first listing of a thread there is no baseline, so its delta is 0.
                    // The new totals become the baseline for the next list.
                    if (times.LastListKernelTime.HasValue)
                    {
                        kernelDelta = kernelTime - times.LastListKernelTime.Value;
                    }
                    times.LastListKernelTime = new long?(kernelTime);
                    long userDelta = 0L;
                    if (times.LastListUserTime.HasValue)
                    {
                        userDelta = userTime - times.LastListUserTime.Value;
                    }
                    times.LastListUserTime = new long?(userTime);
                    TimeSpan timeSpan = TimeSpan.FromMilliseconds((double)((kernelTime + userTime) / 10000L));

                    Console.WriteLine("{0} {1} {2, -50} {3, -7} {4, -11} {5, -7} {6, -7} {7, -4} {8} {9} {10}", current.ManagedThread.ManagedThreadId.ToString(System.Globalization.CultureInfo.InvariantCulture).PadRight(4), current.NativeId.ToString(System.Globalization.CultureInfo.InvariantCulture).PadRight(7), GetThreadName(current).PadRight(50, '.'), current.ManagedThread.IsAlive ? "Alive" : "DEAD", current.ManagedThread.IsAlive ? current.ManagedThread.Priority.ToString() : "", current.ManagedThread.IsThreadPoolThread ? "TPool" : "", current.ManagedThread.IsAlive ? current.ManagedThread.GetApartmentState().ToString() : "", msUsed, current.ManagedThread.ThreadState,
                        string.Format("{0:D2}h:{1:D2}m:{2:D2}s:{3:D3}ms", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds),
                    (kernelDelta + userDelta) / 10000L);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Can't list thread because {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Threads the timer has never sampled (null Info) are always dropped. The rest are kept if
        /// they used at least 1 ms in the last period after integer division, so 9999 units is
        /// dropped and 10000 is kept, or if includeRunning is set and IsRunning is true.
        /// </summary>
        private static List<ToolboxTree> FilterActive(List<ToolboxTree> threads, bool includeRunning)
        {
            List<ToolboxTree> list = new List<ToolboxTree>();
            foreach (ToolboxTree current in threads)
            {
                if (current.Info == null)
                {
                    continue;
                }
                ThreadTimes times = (ThreadTimes)current.Info;
                if ((times.TimerKernelTime + times.TimerUserTime) / 10000L != 0L || (IsRunning(current.ManagedThread) && includeRunning))
                {
                    list.Add(current);
                }
            }
            return list;
        }

        private static void ListCommand(EmulatorList args)
        {
            bool runningOnly = args.DeployAddin("running");
            List<ToolboxTree> list = ProjectStream.ToggleImage();
            if (runningOnly)
            {
                // Keeps threads that used CPU in the last sampling period and threads now running.
                list = FilterActive(list, true);
            }
            ListThreads(list);
        }

        /// <summary>
        /// Builds the display name: "Name[DebugName]", just Name, "[DebugName]", or
        /// "{LastDebugName}". LastDebugName is used only when showLastName is set and neither other
        /// name exists. Otherwise the result is "&lt;No Name&gt;".
        /// </summary>
        private static string GetThreadName(ToolboxTree thread, bool showLastName = false)
        {
            string result = "<No Name>";
            if (thread.ManagedThread.Name != null)
            {
                result = thread.ManagedThread.Name;
                if (thread.DebugName != null)
                {
                    result = result + "[" + thread.DebugName + "]";
                    return result;
                }
            }
            else if (thread.DebugName != null)
            {
                result = "[" + thread.DebugName + "]";
            }
            else if (showLastName && thread.LastDebugName != null)
            {
                result = "{" + thread.LastDebugName + "}";
            }
            return result;
        }

        /// <summary>
        /// Prints the profiler table. CPU% is last-period ms over the period length, truncated. For
        /// example, 250 ms in a 1000 ms period gives 25. The last column prints the period length
        /// itself.
        /// </summary>
        private static void PrintProfile(List<ToolboxTree> threads)
        {
            Console.WriteLine("Id:  CPU% Name:                                              Alive:  Priority:   TPool:  Appt:   MsUsed: InLastMs:");
            foreach (ToolboxTree current in threads)
            {
                try
                {
                    if (current.Info == null)
                    {
                        current.Info = new ThreadTimes();
                    }
                    ThreadTimes times = (ThreadTimes)current.Info;

                    long msUsed = (times.TimerKernelTime + times.TimerUserTime) / 10000L;
                    double cpuPercent = (float)msUsed / (float)times.LastTickPeriod * 100f;

                    cpuPercent = Math.Truncate(cpuPercent);
                    Console.WriteLine("{0} {1, 3}% {2, -50} {3, -7} {4, -11} {5, -7} {6, -7} {7, -7} {8, -9}", current.ManagedThread.ManagedThreadId.ToString(System.Globalization.CultureInfo.InvariantCulture).PadRight(4), cpuPercent, GetThreadName(current, true).PadRight(50, '.'), current.ManagedThread.IsAlive ? "Alive" : "DEAD", current.ManagedThread.IsAlive ? current.ManagedThread.Priority.ToString() : "", current.ManagedThread.IsThreadPoolThread ? "TPool" : "", current.ManagedThread.IsAlive ? current.ManagedThread.GetApartmentState().ToString() : "", msUsed, times.LastTickPeriod);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Can't list thread because {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Lists threads that used at least 1 ms in the last timer period, busiest first, and
        /// returns how many were printed so the caller can pad the screen.
        /// </summary>
        private static int ProfileOnce()
        {
            List<ToolboxTree> threads = FilterActive(ProjectStream.ToggleImage(), false).OrderByDescending((ToolboxTree a) => (((ThreadTimes)a.Info).TimerKernelTime + ((ThreadTimes)a.Info).TimerUserTime) / 10000L).ToList<ToolboxTree>();
            PrintProfile(threads);
            return threads.Count;
        }

        /// <summary>
        /// Stopping clears the flag and the field. The loop checks both, so it ends on its next
        /// pass. A quick stop and start also ends the old loop, because profileThread then points
        /// to the new thread.
        /// </summary>
        private static void ToggleProfiler()
        {
            if (profilerRunning)
            {
                profilerRunning = false;
                profileThread = null;
                return;
            }
            profilerRunning = true;
            profileThread = new Thread(ProfileLoop)
            {
                Name = "Profiler",
                IsBackground = true,
                Priority = ThreadPriority.Highest
            };

            ProjectStream.CheckPartition(profileThread);
            profileThread.Start();
        }

        /// <summary>
        /// Stopping resets maxDepth to 100 and clears every PrintedDepthStack, so the next run
        /// reports threads again. Starting applies the depth option only when it is present and
        /// parses. Otherwise the current maxDepth is kept.
        /// </summary>
        private static void ToggleDepthWatcher(EmulatorList args)
        {
            if (depthWatcherRunning)
            {
                Console.WriteLine("Stop Depth Watcher");
                depthWatcherRunning = false;
                depthWatcherThread = null;
                maxDepth = DefaultMaxDepth;
                foreach (ToolboxTree current in ProjectStream.ToggleImage())
                {
                    ThreadTimes info = (ThreadTimes)current.Info;
                    if (info != null)
                    {
                        info.PrintedDepthStack = false;
                    }
                }
                return;
            }
            int depth;
            if (args.DeployAddin("depth") && args.SelectDomain("depth", out depth))
            {
                maxDepth = depth;
            }
            Console.WriteLine("Start Depth Watcher with max frames set to {0}", maxDepth);
            depthWatcherRunning = true;
            depthWatcherThread = new Thread(DepthWatcherLoop)
            {
                Name = "Depth Watcher",
                IsBackground = true,
                Priority = ThreadPriority.Highest
            };
            ProjectStream.CheckPartition(depthWatcherThread);
            depthWatcherThread.Start();
        }

        /// <summary>
        /// Zero, negative and unparsable values are rejected. A valid value changes both the due
        /// time and the period of the sampling timer, and so the length of the period behind every
        /// per-period figure.
        /// </summary>
        private static void SetIntervalCommand(EmulatorList args)
        {
            int interval;
            if (!args.SelectDomain("Interval", out interval) || interval <= 0)
            {
                Console.WriteLine("Interval must be a positive number of miliseconds");
                return;
            }
            Console.WriteLine("Setting profiler interval to {0} miliseconds", interval);
            // The profiler display loop keeps its own 1000 ms pacing, so only the sampling period
            // changes here.
            intervalTimer.Change(interval, interval);
        }

        private static void ProfileLoop()
        {
            ProjectStream.CheckPartition();

            // If clearing the console throws, the writer is restored and previousOut becomes null.
            // That null turns off both the per-pass Clear and the final restore.
            TextWriter previousOut = Console.Out;
            try
            {
                Console.SetOut(originalOut);
                Console.Clear();
            }
            catch (Exception)
            {
                Console.SetOut(previousOut);
                previousOut = null;
            }
            int run = 0;
            while (profilerRunning && profileThread == Thread.CurrentThread)
            {
                int tickCount = Environment.TickCount;

                if (previousOut != null)
                {
                    Console.Clear();
                }

                int threadCount = ProfileOnce();
                run++;
                // Pads to 15 rows with "--" lines so the display keeps a fixed height between
                // passes.
                if (threadCount < 15)
                {
                    for (int i = threadCount; i < 15; i++)
                    {
                        Console.WriteLine("--                                                                                                                        ");
                    }
                }
                int elapsed = Environment.TickCount - tickCount;
                Console.WriteLine("{0} Profile run {1} profiled {2} threads in {3}ms", PRIRORA.Severity.LogTimeFormatter.Format(DateTime.Now), run, threadCount, elapsed);
                if (profilerRunning)
                {
                    // Paces passes one second apart. For example, a pass taking 120 ms sleeps 880
                    // ms, and a pass over 1000 ms starts the next one at once.
                    int remaining = 1000 - elapsed;
                    if (remaining > 0)
                    {
                        Thread.Sleep(remaining);
                    }
                }
            }
            if (previousOut != null)
            {
                Console.SetOut(previousOut);
            }
        }

        /// <summary>
        /// Walks every listed thread without pausing between passes. Each live thread is suspended
        /// with a ThreadResumer safety helper, its stack is traced, and it is resumed. A thread
        /// deeper than maxDepth frames is printed once per run.
        /// </summary>
        private static void DepthWatcherLoop()
        {
            ProjectStream.CheckPartition();
            while (depthWatcherRunning && depthWatcherThread == Thread.CurrentThread)
            {
                foreach (ToolboxTree current in ProjectStream.ToggleImage())
                {
                    try
                    {
                        ThreadResumer resumer = new ThreadResumer();
                        resumer.Target = current.ManagedThread;
                        resumer.Ready = new ManualResetEventSlim();
                        resumer.Done = new ManualResetEventSlim();
                        // Set only for live threads, so Resume is attempted only on threads this
                        // code suspended.
                        bool suspended = false;
                        try
                        {
                            if (resumer.Target.IsAlive)
                            {
                                suspended = true;
                                new Thread(resumer.ResumeUntilDone).Start();
                                resumer.Ready.Wait();
                                resumer.Target.Suspend();
                            }

                            try
                            {
                                StackTrace stackTrace = new StackTrace(resumer.Target, true);
                                if (stackTrace.FrameCount > maxDepth)
                                {
                                    if (current.Info == null)
                                    {
                                        current.Info = new ThreadTimes();
                                    }
                                    ThreadTimes times = (ThreadTimes)current.Info;
                                    if (!times.PrintedDepthStack)
                                    {
                                        Console.WriteLine("Stack depth for thread has exeeded {0} frames.", maxDepth);
                                        PrintThreadHeader(current);
                                        Console.WriteLine(stackTrace.ToString());
                                        times.PrintedDepthStack = true;
                                    }
                                }
                            }
                            catch (System.Threading.ThreadStateException)
                            {
                            }

                            try
                            {
                                if (suspended)
                                {
                                    resumer.Target.Resume();
                                }
                            }
                            catch (System.Threading.ThreadStateException)
                            {
                            }
                        }
                        finally
                        {
                            resumer.Done.Set();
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
        /// Timer callback. For each thread it records how long the period was and how much kernel
        /// and user time was used in it. On a thread's first sample LastTicks is 0, so the period
        /// is the whole TickCount value, and the time deltas stay 0 because no baseline exists yet.
        /// </summary>
        private static void UpdateThreadTimes(object state)
        {
            List<ToolboxTree> list = ProjectStream.ToggleImage();
            try
            {
                foreach (ToolboxTree current in list)
                {
                    if (current.Info == null)
                    {
                        current.Info = new ThreadTimes();
                    }
                    ThreadTimes times = (ThreadTimes)current.Info;

                    times.LastTickPeriod = Environment.TickCount - times.LastTicks;
                    times.LastTicks = Environment.TickCount;
                    long kernelTime;
                    long userTime;
                    GetThreadTimes(current, out kernelTime, out userTime);
                    if (times.LastTimerKernelTime.HasValue)
                    {
                        times.TimerKernelTime = kernelTime - times.LastTimerKernelTime.Value;
                    }
                    times.LastTimerKernelTime = new long?(kernelTime);
                    if (times.LastTimerUserTime.HasValue)
                    {
                        times.TimerUserTime = userTime - times.LastTimerUserTime.Value;
                    }
                    times.LastTimerUserTime = new long?(userTime);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Prints one header line: ids, quoted name, liveness, priority, pool flag, apartment,
        /// last-period CPU and state.
        /// </summary>
        private static void PrintThreadHeader(ToolboxTree thread)
        {
            if (thread.Info == null)
            {
                thread.Info = new ThreadTimes();
            }
            ThreadTimes times = (ThreadTimes)thread.Info;
            // Dividing by 10000f converts 100 ns units to ms with a fraction, so 15000 prints
            // 1.5ms. Info is created here when the timer has not sampled the thread yet.
            float ms = (times.TimerKernelTime + times.TimerUserTime) / 10000f;
            Console.WriteLine("{0} {1} \"{2}\" {3} {4} {5} {6} {7}ms {8}", thread.ManagedThread.ManagedThreadId, thread.NativeId, thread.ManagedThread.Name ?? ((thread.DebugName == null) ? "<No Name>" : ("[" + thread.DebugName + "]")), thread.ManagedThread.IsAlive ? "Alive" : "DEAD", thread.ManagedThread.IsAlive ? thread.ManagedThread.Priority.ToString() : "", thread.ManagedThread.IsThreadPoolThread ? "Threadpool" : "", thread.ManagedThread.IsAlive ? thread.ManagedThread.GetApartmentState().ToString() : "", ms, thread.ManagedThread.ThreadState);
        }

        /// <summary>
        /// With skipEmpty, threads whose trace failed, was null or was blank are left out entirely.
        /// Without it, the header is always printed, followed by the trace, the failure reason, or
        /// an empty line for a null trace.
        /// </summary>
        private static void PrintStackTrace(ToolboxTree thread, bool skipEmpty)
        {
            try
            {
                StackTrace stackTrace;
                string text = null;
                try
                {
                    stackTrace = GetStackTrace(thread.ManagedThread);
                }
                catch (Exception ex)
                {
                    stackTrace = null;
                    text = "   Cannot get stack trace because " + ex.Message + Environment.NewLine;
                }
                if (skipEmpty && stackTrace == null)
                {
                    return;
                }
                if (stackTrace != null)
                {
                    text = stackTrace.ToString();
                }
                if (skipEmpty && string.IsNullOrWhiteSpace(text))
                {
                    return;
                }
                PrintThreadHeader(thread);
                Console.WriteLine("{0}", text);
            }
            catch (Exception ex2)
            {
                Console.WriteLine("   Failed to print stack trace because {0}", ex2.Message);
                Console.WriteLine();
            }
        }

        /// <summary>
        /// The -r flag limits output to threads not in WaitSleepJoin and also skips those with no
        /// usable trace.
        /// </summary>
        private static void StackCommand(EmulatorList args)
        {
            bool runningOnly = args.DeployAddin("running");
            foreach (ToolboxTree current in ProjectStream.ToggleImage())
            {
                if (!runningOnly || IsRunning(current.ManagedThread))
                {
                    PrintStackTrace(current, runningOnly);
                }
            }
        }

        private static void ThreadCommand(EmulatorList args)
        {
            int id;
            args.SelectDomain("ID", out id);
            // Matched on ManagedThreadId. If several threads share the id, the first in the list
            // wins.
            ToolboxTree toolboxTree = ProjectStream.ToggleImage().Find((ToolboxTree a) => a.ManagedThread.ManagedThreadId == id);
            if (toolboxTree == null)
            {
                Console.WriteLine("Cannot find thread with ID {0}", id);
                return;
            }
            PrintStackTrace(toolboxTree, false);
        }

        /// <summary>
        /// Dumps every listed thread's header and stack, including those whose trace is empty or
        /// failed.
        /// </summary>
        public static void ExitXmlFile()
        {
            foreach (ToolboxTree current in ProjectStream.ToggleImage())
            {
                PrintStackTrace(current, false);
            }
        }

        /// <summary>
        /// Binds kernel32 GetThreadTimes. It returns nonzero on success, and each FILETIME output
        /// is read as one 64-bit count of 100 ns units.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("kernel32.dll", EntryPoint = "GetThreadTimes")]
            public static extern int GetThreadTimes(IntPtr thread, out long creationTime, out long exitTime, out long kernelTime, out long userTime);
        }

        private static readonly Timer intervalTimer;
        private static Thread profileThread;
        /// <summary>
        /// Identity checked by DepthWatcherLoop, as profileThread is by ProfileLoop, so a replaced
        /// or cleared field ends the loop that owns it.
        /// </summary>
        private static Thread depthWatcherThread;
        private static bool profilerRunning;
        private static bool depthWatcherRunning;
        private static int maxDepth;
        private static readonly TextWriter originalOut;
    }
}
