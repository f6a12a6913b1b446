/*
 * Inspects the threads in the list from LineContext.BuildSymbol from the console: it lists them
 * with CPU figures, dumps their stack traces, and runs an optional once-a-second profiler and a
 * stack-depth watcher. A System.Threading.Timer calls UpdateTimings, which stores per-thread CPU
 * deltas in a ThreadTimingInfo kept on each AddinType's Info. The listing, the profiler and
 * FilterActive read those deltas, so a thread's last-window CPU figures stay zero until it has
 * been through two timer ticks. Stack capture suspends the target thread while a helper thread
 * keeps resuming it, so the target is not left suspended. The profiler and watcher loops stop when
 * their flag is cleared or their thread field no longer refers to them, and each loop checks both
 * on every pass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    public static class Aspect
    {
        /// <summary>
        /// Frame count above which the depth watcher reports a thread when no depth option is
        /// given; maxDepth is reset to it whenever the watcher stops.
        /// </summary>
        private const int DefaultMaxDepth = 100;
        /// <summary>
        /// Fires UpdateTimings on a thread-pool thread; SetInterval changes its period, which sets
        /// the window that the Timer* CPU deltas cover.
        /// </summary>
        private static readonly System.Threading.Timer timingTimer;
        /// <summary>
        /// The current profiler loop thread; the loop exits when this no longer refers to it, so a
        /// restarted profiler retires the old loop without a join.
        /// </summary>
        private static Thread profilerThread;
        /// <summary>
        /// Plays the same role for DepthWatcherLoop.
        /// </summary>
        private static Thread depthWatcherThread;
        /// <summary>
        /// Read by ProfilerLoop on every pass; clearing it stops the loop after its current sleep.
        /// </summary>
        private static bool profiling;
        private static bool depthWatching;
        /// <summary>
        /// Frames a stack may have before DepthWatcherLoop reports it.
        /// </summary>
        private static int maxDepth;
        /// <summary>
        /// Console.Out as captured at type initialization; ProfilerLoop writes to it even if
        /// Console.Out has been redirected since.
        /// </summary>
        private static readonly TextWriter originalOut;
        
        static Aspect()
        {
            maxDepth = DefaultMaxDepth;
            // The first tick comes one second after type initialization and then every second, so
            // the first CPU deltas exist only after about two seconds.
            timingTimer = new System.Threading.Timer(Aspect.UpdateTimings, null, 1000, 1000);
            originalOut = Console.Out;
        }
        
        /// <summary>
        /// Hands six AspectResolver entries to the DatabaseDictionary returned by AddFile, each
        /// coupling a name and help text with one handler here. The long option names given
        /// ("running", "ctime", "depth", "ID", "Interval") must match the strings the handlers read
        /// from ActivityContext, or the handlers see the option as absent.
        /// </summary>
        public static void ReduceBuilder()
        {
            DatabaseDictionary commands = Singleton<CommandStream>.Instance.AddFile("Threadtest", "The Thread Tester.");
            commands.ResolvePackage(new AspectResolver("List", "List all known threads (-r for just running threads)", Aspect.ListThreads, new PRIRORA.CmdInterp.OptionsInvoker('r', "running", "Show just running threads"), new PRIRORA.CmdInterp.OptionsInvoker('c', "ctime", "Show in cumulative time order")));
            commands.ResolvePackage(new AspectResolver("Stack", "Stack dump to the terminal (-r for just running threads)", Aspect.DumpStacks, new PRIRORA.CmdInterp.OptionsInvoker('r', "running", "Show just running threads")));
            commands.ResolvePackage(new AspectResolver("Thread", "<ID> Show stack trace for thread with the given ID", Aspect.ShowThreadStack, new PRIRORA.CmdInterp.PackageInvoker("ID", "ID of thread to stack trace")));
            commands.ResolvePackage(new AspectResolver("PROfile", "Start/stop a basic profiler", Aspect.ToggleProfiler));
            commands.ResolvePackage(new AspectResolver("DepthWatcher", "Start/stop stack depth watcher", Aspect.ToggleDepthWatcher, new PRIRORA.CmdInterp.Activity("depth", "Max depth before we warn")));
            commands.ResolvePackage(new AspectResolver("SETinterval", "<milliseconds> Set the profiler interval", Aspect.SetInterval, new PRIRORA.CmdInterp.PackageInvoker("Interval", "Interval between profiler runs")));
        }
        
        /// <summary>
        /// Returns the thread's stack trace with file and line data, or null when the thread was
        /// not suspended at the moment the StackTrace constructor ran, since that constructor
        /// requires a suspended thread and throws ThreadStateException otherwise.
        /// </summary>
        private static StackTrace GetStackTrace(Thread thread)
        {
            var started = new ManualResetEventSlim();
            var finished = new ManualResetEventSlim();
            try
            {
                // While this method is between Suspend and Resume, this helper calls Resume every
                // 200 ms, so the target does not stay suspended if capturing the trace stalls. It
                // exits once finished is set in the finally block, and its Resume errors on a
                // thread that is not suspended are ignored.
                new Thread(() =>
                {
                    started.Set();
                    while (!finished.Wait(200))
                    {
                        try
                        {
                            thread.Resume();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }).Start();
                // Suspend only after the helper is running; otherwise nothing would be in place to
                // resume the target.
                started.Wait();
                thread.Suspend();
                StackTrace trace = null;
                try
                {
                    // Throws ThreadStateException if the helper has already resumed the thread or
                    // the thread has stopped; the method then returns null.
                    trace = new StackTrace(thread, true);
                }
                catch (ThreadStateException)
                {
                }
                try
                {
                    // The helper may have resumed the thread already, in which case this Resume
                    // throws and the exception is ignored.
                    thread.Resume();
                }
                catch (ThreadStateException)
                {
                }
                return trace;
            }
            finally
            {
                // Set on every path, including an exception from Suspend, so the helper thread
                // always ends.
                finished.Set();
            }
        }
        
        /// <summary>
        /// Treats a thread as running unless its state includes WaitSleepJoin, so a Suspended or
        /// Stopped thread counts as running.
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
        /// Fills kernel and user CPU time as 100-nanosecond counts from the Win32 GetThreadTimes
        /// call; both stay 0 when NativeThread is a zero handle. Dividing by 10000 gives
        /// milliseconds, e.g. 25,000,000 becomes 2500 ms.
        /// </summary>
        private static void GetThreadTimes(AddinType thread, out long kernelTime, out long userTime)
        {
            kernelTime = 0L;
            userTime = 0L;
            if (((IntPtr) thread.NativeThread).ToInt64() == 0L)
            {
                return;
            }
            long creationTime;
            long exitTime;
            NativeMethods.GetThreadTimes(thread.NativeThread, out creationTime, out exitTime, out kernelTime, out userTime);
        }
        
        /// <summary>
        /// Prints one row per thread with CPU ms in the last timer window, total CPU as h:m:s:ms,
        /// and CPU ms since this thread was last listed. The last value comes from LastList*
        /// snapshots that only this method updates, so the first listing of a thread shows 0. A
        /// failure on one thread prints a message and the loop moves on.
        /// </summary>
        private static void PrintThreadList(List<AddinType> threads)
        {
            Console.WriteLine("Id: Native: Name:                                                                Alive:  Priority:   TPool:  Appt:    Ms:  h:m:s:ms        Ms:  State:");
            foreach (AddinType thread in threads)
            {
                try
                {
                    if (thread.Info == null)
                    {
                        thread.Info = new ThreadTimingInfo();
                    }
                    long timerMs = (((ThreadTimingInfo) thread.Info).TimerKernelTime + ((ThreadTimingInfo) thread.Info).TimerUserTime) / 10000L;
                    long kernelTime;
                    long userTime;
                    Aspect.GetThreadTimes(thread, out kernelTime, out userTime);
                    // Example: kernel time of 30,000,000 now and 20,000,000 at the last listing,
                    // with a user delta of 5,000,000, gives (10,000,000 + 5,000,000) / 10000 =
                    // 1500 ms in the last column.
                    long kernelDelta = 0L;
                    if (((ThreadTimingInfo) thread.Info).LastListKernelTime.HasValue)
                    {
                        kernelDelta = kernelTime - ((ThreadTimingInfo) thread.Info).LastListKernelTime.Value;
                    }
                    ((ThreadTimingInfo) thread.Info).LastListKernelTime = kernelTime;
                    long userDelta = 0L;
                    if (((ThreadTimingInfo) thread.Info).LastListUserTime.HasValue)
                    {
                        userDelta = userTime - ((ThreadTimingInfo) thread.Info).LastListUserTime.Value;
                    }
                    ((ThreadTimingInfo) thread.Info).LastListUserTime = userTime;
                    // Example: kernel plus user of 36,000,000,000 is 3,600,000 ms, printed as
                    // 01:00:00:000.
                    TimeSpan total = TimeSpan.FromMilliseconds(((kernelTime + userTime) / 10000L));
                    Console.WriteLine("{0,3} {1} {2, -50} {3, -7} {4, -11} {5, -7} {6, -7} {7,4} {8} {9,6}  {10}", thread.ManagedThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture), thread.NativeId.ToString(CultureInfo.InvariantCulture).PadLeft(7), Aspect.GetThreadName(thread, false).PadRight(68, '.'), thread.ManagedThread.IsAlive ? "Alive" : "DEAD", thread.ManagedThread.IsAlive ? thread.ManagedThread.Priority.ToString() : "", thread.ManagedThread.IsThreadPoolThread ? "TPool" : "", thread.ManagedThread.IsAlive ? thread.ManagedThread.GetApartmentState().ToString() : "", timerMs, string.Format(" {0:D2}:{1:D2}:{2:D2}:{3:D3}", total.Hours, total.Minutes, total.Seconds, total.Milliseconds), (kernelDelta + userDelta) / 10000L, thread.ManagedThread.ThreadState);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Can't list thread because {0}", ex.Message);
                }
            }
        }
        
        /// <summary>
        /// Keeps threads whose Info exists and that used at least 1 ms in the last timer window,
        /// plus, when includeRunning is true, those that IsRunning accepts. A thread with null Info
        /// is dropped even if it is running, and input order is preserved.
        /// </summary>
        private static List<AddinType> FilterActive(List<AddinType> threads, bool includeRunning)
        {
            var active = new List<AddinType>();
            foreach (AddinType thread in threads)
            {
                if (thread.Info != null)
                {
                    // Integer division means 9,999 units (0.9999 ms) counts as idle. The
                    // non-short-circuit & still calls IsRunning when includeRunning is false, but
                    // the result matches &&.
                    if ((((ThreadTimingInfo) thread.Info).TimerKernelTime + ((ThreadTimingInfo) thread.Info).TimerUserTime) / 10000L != 0L || Aspect.IsRunning(thread.ManagedThread) & includeRunning)
                    {
                        active.Add(thread);
                    }
                }
            }
            return active;
        }
        
        /// <summary>
        /// Orders threads by total CPU time, highest first, with -c, and otherwise by managed
        /// thread ID. It filters after sorting, so the chosen order survives the filter.
        /// </summary>
        private static void ListThreads(ActivityContext context)
        {
            bool running = context.CloneLine("running");
            bool cumulative = context.CloneLine("ctime");
            List<AddinType> threads = LineContext.BuildSymbol();
            if (cumulative)
            {
                // OrderByDescending evaluates this key once per thread, so each thread's times are
                // read once per command.
                threads = threads.OrderByDescending(thread =>
                {
                    long kernelTime;
                    long userTime;
                    Aspect.GetThreadTimes(thread, out kernelTime, out userTime);
                    return kernelTime + userTime;
                }).ToList();
            }
            else
            {
                threads = (from thread in threads orderby thread.ManagedThread.ManagedThreadId select thread).ToList();
            }
            if (running)
            {
                threads = Aspect.FilterActive(threads, true);
            }
            Aspect.PrintThreadList(threads);
        }
        
        /// <summary>
        /// Builds the display name as 'Name[DebugName]', 'Name', or '[DebugName]'. Only when
        /// showLastDebugName is true and neither name is set does it use '{LastDebugName}';
        /// otherwise it returns '&lt;No Name&gt;'.
        /// </summary>
        private static string GetThreadName(AddinType thread, bool showLastDebugName)
        {
            string name = "<No Name>";
            if (thread.ManagedThread.Name != null)
            {
                name = thread.ManagedThread.Name;
                if (thread.DebugName != null)
                {
                    name = (name + "[" + thread.DebugName) + "]";
                }
            }
            else if (thread.DebugName != null)
            {
                name = (("[" + thread.DebugName) + "]");
            }
            else if (showLastDebugName && thread.LastDebugName != null)
            {
                name = (("{" + thread.LastDebugName) + "}");
            }
            return name;
        }
        
        /// <summary>
        /// Prints one row per thread with the CPU percentage over the last timer window, the name
        /// with the LastDebugName fallback, the state columns, the CPU ms used in that window and
        /// the window length in ms.
        /// </summary>
        private static void PrintProfile(List<AddinType> threads)
        {
            Console.WriteLine("Id:  CPU% Name:                                              Alive:  Priority:   TPool:  Appt:   MsUsed: InLastMs:");
            foreach (AddinType thread in threads)
            {
                try
                {
                    if (thread.Info == null)
                    {
                        thread.Info = new ThreadTimingInfo();
                    }
                    long usedMs = (((ThreadTimingInfo) thread.Info).TimerKernelTime + ((ThreadTimingInfo) thread.Info).TimerUserTime) / 10000L;
                    // Example: 250 ms used over a LastTickPeriod of 1000 ms gives 25%. The
                    // division is done in float, so a period of 0 yields Infinity or NaN rather
                    // than throwing.
                    double cpuPercent = (((((float) usedMs) / ((float) ((ThreadTimingInfo) thread.Info).LastTickPeriod)) * 100f));
                    cpuPercent = Math.Truncate(cpuPercent);
                    Console.WriteLine("{0} {1, 3}% {2, -50} {3, -7} {4, -11} {5, -7} {6, -7} {7, -7} {8, -9}", thread.ManagedThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture).PadRight(4), cpuPercent, Aspect.GetThreadName(thread, true).PadRight(50, '.'), thread.ManagedThread.IsAlive ? "Alive" : "DEAD", thread.ManagedThread.IsAlive ? thread.ManagedThread.Priority.ToString() : "", thread.ManagedThread.IsThreadPoolThread ? "TPool" : "", thread.ManagedThread.IsAlive ? thread.ManagedThread.GetApartmentState().ToString() : "", usedMs, ((ThreadTimingInfo) thread.Info).LastTickPeriod);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Can't list thread because {0}", ex.Message);
                }
            }
        }
        
        /// <summary>
        /// Profiles the threads that used CPU in the last timer window, busiest first, and returns
        /// how many rows were printed so the caller can pad the screen.
        /// </summary>
        private static int ProfileOnce()
        {
            var threads = LineContext.BuildSymbol();
            List<AddinType> active = (from thread in Aspect.FilterActive(threads, false) orderby (((ThreadTimingInfo) thread.Info).TimerKernelTime + ((ThreadTimingInfo) thread.Info).TimerUserTime) / 10000L descending select thread).ToList();
            Aspect.PrintProfile(active);
            return active.Count;
        }
        
        /// <summary>
        /// Stopping clears only the flag and the field; the loop notices at its next check, up to
        /// about a second later. Starting again at once creates a new loop thread, and the old one
        /// exits because profilerThread no longer refers to it.
        /// </summary>
        private static void ToggleProfiler()
        {
            if (profiling)
            {
                profiling = false;
                profilerThread = null;
            }
            else
            {
                profiling = true;
                profilerThread = new Thread(Aspect.ProfilerLoop) {Name = "Profiler", IsBackground = true, Priority = ThreadPriority.Highest};
                LineContext.EnableToolbar(profilerThread);
                profilerThread.Start();
            }
        }
        
        /// <summary>
        /// Stopping resets maxDepth to the default and clears every PrintedDepthStack, so each
        /// thread can be reported again on the next start. Starting uses the depth option when it
        /// parses; otherwise maxDepth keeps its value, which is the default after any stop.
        /// </summary>
        private static void ToggleDepthWatcher(ActivityContext context)
        {
            if (depthWatching)
            {
                Console.WriteLine("Stop Depth Watcher");
                depthWatching = false;
                depthWatcherThread = null;
                maxDepth = DefaultMaxDepth;
                foreach (AddinType thread in LineContext.BuildSymbol())
                {
                    object info = thread.Info;
                    if (info != null)
                    {
                        ((ThreadTimingInfo) info).PrintedDepthStack = false;
                    }
                }
            }
            else
            {
                if (context.CloneLine("depth"))
                {
                    int depth;
                    if (context.JoinSelection("depth", out depth))
                    {
                        maxDepth = depth;
                    }
                }
                Console.WriteLine("Start Depth Watcher with max frames set to {0}", maxDepth);
                depthWatching = true;
                depthWatcherThread = new Thread(Aspect.DepthWatcherLoop) {Name = "Depth Watcher", IsBackground = true, Priority = ThreadPriority.Highest};
                LineContext.EnableToolbar(depthWatcherThread);
                depthWatcherThread.Start();
            }
        }
        
        /// <summary>
        /// Rejects a missing, unparsable, zero or negative value. Only the UpdateTimings timer
        /// changes: ProfilerLoop still redraws about once a second, so with e.g. 5000 ms it repeats
        /// the same figures for several redraws.
        /// </summary>
        private static void SetInterval(ActivityContext context)
        {
            int interval;
            if (!context.JoinSelection("Interval", out interval) || interval <= 0)
            {
                Console.WriteLine("Interval must be a positive number of milliseconds");
                return;
            }
            Console.WriteLine("Setting profiler interval to {0} milliseconds", interval);
            timingTimer.Change(interval, interval);
        }
        
        /// <summary>
        /// Redraws the profile about once a second until it is toggled off or replaced.
        /// </summary>
        private static void ProfilerLoop()
        {
            LineContext.EnableToolbar();
            // Switches to the console writer captured at startup and clears the screen. If Clear
            // throws, for instance when output is not a console, the previous writer is restored
            // and previousOut is nulled, which turns off both the per-run Clear and the restore at
            // the end.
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
            int runs = 0;
            while (profiling && profilerThread == Thread.CurrentThread)
            {
                int start = Environment.TickCount;
                if (previousOut != null)
                {
                    Console.Clear();
                }
                int profiled = Aspect.ProfileOnce();
                int lines = profiled;
                runs++;
                // Pads the output to 15 rows so the summary line stays at the same screen row when
                // few threads are busy.
                if (lines < 15)
                {
                    for (int i = lines; i < 15; i++)
                    {
                        Console.WriteLine("--                                                                                                                        ");
                    }
                }
                int elapsed = Environment.TickCount - start;
                Console.WriteLine("{0} Profile run {1} profiled {2} threads in {3}ms", LogTimeFormatter.Format(DateTime.Now), runs, profiled, elapsed);
                if (profiling)
                {
                    // Sleeps for the rest of a 1000 ms cycle: a run taking 120 ms sleeps 880 ms,
                    // and a run taking 1000 ms or more does not sleep.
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
        /// Reports each thread whose stack exceeds maxDepth frames, printing the header and trace
        /// once per thread until the watcher is stopped.
        /// </summary>
        private static void DepthWatcherLoop()
        {
            LineContext.EnableToolbar();
            // Loops without any pause, repeatedly suspending every thread. It stops when
            // depthWatching is cleared or another watcher thread has replaced it.
            while (depthWatching && depthWatcherThread == Thread.CurrentThread)
            {
                foreach (AddinType thread in LineContext.BuildSymbol())
                {
                    try
                    {
                        Thread managed = thread.ManagedThread;
                        var started = new ManualResetEventSlim();
                        var finished = new ManualResetEventSlim();
                        bool suspended = false;
                        try
                        {
                            // Only a live thread is suspended and given a resuming helper, as in
                            // GetStackTrace. For any other thread the StackTrace constructor
                            // throws ThreadStateException, which is ignored.
                            if (managed.IsAlive)
                            {
                                suspended = true;
                                new Thread(() =>
                                {
                                    started.Set();
                                    while (!finished.Wait(200))
                                    {
                                        try
                                        {
                                            managed.Resume();
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                }).Start();
                                started.Wait();
                                managed.Suspend();
                            }
                            try
                            {
                                StackTrace trace = new StackTrace(managed, true);
                                // With maxDepth at 100, a stack of 101 frames is reported and one
                                // of exactly 100 is not.
                                if (trace.FrameCount > maxDepth)
                                {
                                    if (thread.Info == null)
                                    {
                                        thread.Info = new ThreadTimingInfo();
                                    }
                                    if (!(((ThreadTimingInfo) thread.Info).PrintedDepthStack))
                                    {
                                        Console.WriteLine("Stack depth for thread has exceeded {0} frames.", maxDepth);
                                        Aspect.PrintThreadHeader(thread);
                                        Console.WriteLine(trace.ToString());
                                        ((ThreadTimingInfo) thread.Info).PrintedDepthStack = true;
                                    }
                                }
                            }
                            catch (ThreadStateException)
                            {
                            }
                            try
                            {
                                // Resumes only a thread this pass suspended; if the helper got
                                // there first, the ThreadStateException is ignored.
                                if (suspended)
                                {
                                    managed.Resume();
                                }
                            }
                            catch (ThreadStateException)
                            {
                            }
                        }
                        finally
                        {
                            // Ends the helper even when Suspend or the trace throws.
                            finished.Set();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any other error for one thread is printed, and the sweep goes on to the
                        // next thread.
                        Console.WriteLine("Got {0}", ex);
                    }
                }
            }
        }
        
        /// <summary>
        /// For each thread, records in LastTickPeriod the ms since the previous tick, and in
        /// TimerKernelTime and TimerUserTime the CPU used since then. On a thread's first tick
        /// LastTicks is 0, so LastTickPeriod equals the raw TickCount, and the CPU deltas stay 0
        /// because no earlier snapshot exists.
        /// </summary>
        private static void UpdateTimings(object state)
        {
            List<AddinType> threads = LineContext.BuildSymbol();
            // One try covers the whole loop, so an exception silently skips the remaining threads,
            // but only for this tick.
            try
            {
                foreach (AddinType thread in threads)
                {
                    if (thread.Info == null)
                    {
                        thread.Info = new ThreadTimingInfo();
                    }
                    ((ThreadTimingInfo) thread.Info).LastTickPeriod = Environment.TickCount - ((ThreadTimingInfo) thread.Info).LastTicks;
                    ((ThreadTimingInfo) thread.Info).LastTicks = Environment.TickCount;
                    long kernelTime;
                    long userTime;
                    Aspect.GetThreadTimes(thread, out kernelTime, out userTime);
                    // Example: a snapshot of 40,000,000 followed by 42,500,000 stores 2,500,000,
                    // which readers show as 250 ms.
                    if (((ThreadTimingInfo) thread.Info).LastTimerKernelTime.HasValue)
                    {
                        ((ThreadTimingInfo) thread.Info).TimerKernelTime = kernelTime - ((ThreadTimingInfo) thread.Info).LastTimerKernelTime.Value;
                    }
                    ((ThreadTimingInfo) thread.Info).LastTimerKernelTime = kernelTime;
                    if (((ThreadTimingInfo) thread.Info).LastTimerUserTime.HasValue)
                    {
                        ((ThreadTimingInfo) thread.Info).TimerUserTime = userTime - ((ThreadTimingInfo) thread.Info).LastTimerUserTime.Value;
                    }
                    ((ThreadTimingInfo) thread.Info).LastTimerUserTime = userTime;
                }
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Prints a one-line thread summary. The name is the managed name alone when set, otherwise
        /// '[DebugName]' or '&lt;No Name&gt;'. The CPU ms keeps its fraction because the division
        /// is done in float.
        /// </summary>
        private static void PrintThreadHeader(AddinType thread)
        {
            if (thread.Info == null)
            {
                thread.Info = new ThreadTimingInfo();
            }
            float usedMs = (((ThreadTimingInfo) thread.Info).TimerKernelTime + ((ThreadTimingInfo) thread.Info).TimerUserTime) / 10000f;
            Console.WriteLine("{0} {1} \"{2}\" {3} {4} {5} {6} {7}ms {8}", thread.ManagedThread.ManagedThreadId, thread.NativeId, thread.ManagedThread.Name ?? (thread.DebugName == null ? "<No Name>" : "[" + thread.DebugName + "]"), thread.ManagedThread.IsAlive ? "Alive" : "DEAD", thread.ManagedThread.IsAlive ? thread.ManagedThread.Priority.ToString() : "", thread.ManagedThread.IsThreadPoolThread ? "ThreadPool" : "", thread.ManagedThread.IsAlive ? thread.ManagedThread.GetApartmentState().ToString() : "", usedMs, thread.ManagedThread.ThreadState);
        }
        
        /// <summary>
        /// With onlyIfAvailable set, prints nothing when no trace or error text is available.
        /// Without it, prints the header followed by the trace, the error text, or a blank line
        /// when GetStackTrace returned null.
        /// </summary>
        private static void PrintStackTrace(AddinType thread, bool onlyIfAvailable)
        {
            try
            {
                StackTrace trace;
                string text = null;
                try
                {
                    trace = Aspect.GetStackTrace(thread.ManagedThread);
                }
                catch (Exception ex)
                {
                    trace = null;
                    text = "   Cannot get stack trace because " + ex.Message + Environment.NewLine;
                }
                if (onlyIfAvailable && trace == null)
                {
                    return;
                }
                if (trace != null)
                {
                    text = trace.ToString();
                }
                if (onlyIfAvailable && string.IsNullOrWhiteSpace(text))
                {
                    return;
                }
                Aspect.PrintThreadHeader(thread);
                Console.WriteLine("{0}", text);
            }
            catch (Exception ex)
            {
                Console.WriteLine("   Failed to print stack trace because {0}", ex.Message);
                Console.WriteLine();
            }
        }
        
        /// <summary>
        /// With -r, only threads that IsRunning accepts are dumped, and those without an obtainable
        /// trace are skipped silently; otherwise every thread is printed in managed ID order.
        /// </summary>
        private static void DumpStacks(ActivityContext context)
        {
            bool running = context.CloneLine("running");
            var threads = LineContext.BuildSymbol();
            foreach (AddinType thread in (from t in threads orderby t.ManagedThread.ManagedThreadId select t).ToList())
            {
                if (!running || Aspect.IsRunning(thread.ManagedThread))
                {
                    Aspect.PrintStackTrace(thread, running);
                }
            }
        }
        
        /// <summary>
        /// Prints the stack of the first thread whose managed ID equals the ID argument, or a
        /// not-found message.
        /// </summary>
        private static void ShowThreadStack(ActivityContext context)
        {
            int id;
            context.JoinSelection("ID", out id);
            AddinType thread = LineContext.BuildSymbol().Find(t => t.ManagedThread.ManagedThreadId == id);
            if (thread == null)
            {
                Console.WriteLine("Cannot find thread with ID {0}", id);
                return;
            }
            Aspect.PrintStackTrace(thread, false);
        }
        
        /// <summary>
        /// Prints every thread's stack in managed ID order with no filtering; a thread whose trace
        /// cannot be taken still gets a header.
        /// </summary>
        public static void DisconnectClient()
        {
            var threads = LineContext.BuildSymbol();
            foreach (AddinType thread in (from t in threads orderby t.ManagedThread.ManagedThreadId select t).ToList())
            {
                Aspect.PrintStackTrace(thread, false);
            }
        }
        
        /// <summary>
        /// Per-thread figures kept in AddinType.Info, created lazily by whichever method touches
        /// the thread first. Times are 100-nanosecond counts and ticks are milliseconds.
        /// </summary>
        private class ThreadTimingInfo
        {
            /// <summary>
            /// CPU snapshot from the previous listing; null until PrintThreadList has listed the
            /// thread.
            /// </summary>
            public long? LastListKernelTime { get; set; }
            public long? LastListUserTime { get; set; }
            /// <summary>
            /// CPU snapshot from the previous timer tick; null until UpdateTimings first runs for
            /// the thread.
            /// </summary>
            public long? LastTimerKernelTime { get; set; }
            public long? LastTimerUserTime { get; set; }
            /// <summary>
            /// CPU used between the last two timer ticks.
            /// </summary>
            public long TimerKernelTime { get; set; }
            public long TimerUserTime { get; set; }
            /// <summary>
            /// Environment.TickCount at the last timer tick.
            /// </summary>
            public long LastTicks { get; set; }
            /// <summary>
            /// Milliseconds between the last two timer ticks, used as the divisor for the CPU
            /// percentage.
            /// </summary>
            public long LastTickPeriod { get; set; }
            /// <summary>
            /// Set once a thread's deep stack is printed, so the depth watcher reports that thread
            /// only once per session.
            /// </summary>
            public bool PrintedDepthStack { get; set; }
        }
        
        private static class NativeMethods
        {
            /// <summary>
            /// Win32 GetThreadTimes, with each FILETIME out value marshalled as a 64-bit long.
            /// </summary>
            [DllImport("kernel32.dll")]
            public static extern int GetThreadTimes(IntPtr thread, out long creationTime, out long exitTime, out long kernelTime, out long userTime);
        }
    }
}
