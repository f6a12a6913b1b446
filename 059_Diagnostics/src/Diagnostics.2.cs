/*
 * Provides a console thread inspector that lists threads, dumps their stack traces and runs a live
 * top-style CPU profiler. SortPlugin registers the command handlers, and each handler fetches the
 * current thread list from CommandTableAspectToken.SaveStub. A background Timer created in the
 * static constructor samples every thread's kernel and user time once per period and stores the
 * deltas in a ThreadTimeInfo attached to the thread's Info slot. The list, stack and profile
 * commands read those per-tick figures, so activity filters and CPU percentages only become
 * meaningful after the timer has sampled a thread at least twice. The last two classes are a
 * pooled, lock-guarded name counter built on a generic container base.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics {
    /// <summary>
    /// Additional (internal) commands for debugging/diagnostics
    /// </summary>
    public static class XmlFileProvider {
        
        /// <summary>
        /// Default sampling and redraw period in milliseconds; SETinterval changes only the timer's
        /// period, while ProfilerLoop keeps pacing its redraws from this constant.
        /// </summary>
        private const int ProfileIntervalMS = 1000;
        /// <summary>
        /// Created once and never disposed, so the sampling callback keeps firing for the life of
        /// the process.
        /// </summary>
        private static readonly Timer timer;
        private static Thread profilerThread;
        /// <summary>
        /// Read by ProfilerLoop on every pass; clearing it is how ToggleProfiler asks the loop to
        /// finish.
        /// </summary>
        private static bool profiling;

        /// <summary>
        /// The interpreter might not own the console if we're running from a
        /// script, so we grab the stdout handle when we're loaded to make sure
        /// we always write to the right place.
        /// </summary>
        private static readonly TextWriter consoleOut;

        #region Initialization

        /// <summary>
        /// The static constructor runs once before the class is first used, so sampling starts one
        /// period after that first use and the console writer is captured at the same moment.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
        static XmlFileProvider() {
            // The first callback fires after ProfileIntervalMS and then repeats every
            // ProfileIntervalMS, until SetIntervalCommand changes both values.
            timer = new Timer(TimerTick, null, ProfileIntervalMS, ProfileIntervalMS);
            consoleOut = Console.Out;
        }

        public static void SortPlugin() {
            // Registers five commands under one group; the handlers later read the flag and
            // argument names given here ("running", "ID", "Interval"), so those strings must stay
            // in step with the handler code.
            DatabaseSite commands = PRIRORA.UtilsLib.Singleton<DatabaseScope>.Instance.AddSolution("Threadtest",
                "The Thread Tester.");

            commands.SelectIcon(new ToolbarOptions("List", "List all known threads (-r for just running threads)",
                ListCommand, new ComponentHelper('r', "running", "Show just running threads")));
            commands.SelectIcon(new ToolbarOptions("Stack", "Stack dump to the terminal (-r for just running threads)",
                StackCommand, new ComponentHelper('r', "running", "Show just running threads")));
            commands.SelectIcon(new ToolbarOptions("Thread", "<ID> Show stacktrace for thread with the given ID",
                ThreadCommand, new StubInfo("ID", "ID of thread to stacktrace")));

            commands.SelectIcon(new ToolbarOptions("PROfile", "Start/stop a basic profiler",
                ToggleProfiler));
            commands.SelectIcon(new ToolbarOptions("SETinterval", "<milliseconds> Set the profiler interval",
                SetIntervalCommand, new StubInfo("Interval", "Interval between profiler runs")));
        }

        #endregion

        #region Stack Trace stuff

        /// <summary>
        /// Grab the stack trace from another thread, applying a timeout in case it's deadlocked
        /// </summary>
        private static StackTrace GetStackTrace(Thread thread) {
            // The two events coordinate a watchdog thread: "started" makes sure it is running
            // before the target is suspended, and "done" tells it to stop.
            ManualResetEventSlim started = new ManualResetEventSlim();
            ManualResetEventSlim done = new ManualResetEventSlim();

            try {
                // The watchdog calls Resume on the target every 200 ms until "done" is set, so a
                // target left suspended, for example because capturing its trace hangs, is
                // released instead of staying frozen.
                new Thread(delegate() {
                    started.Set();
                    while (!done.Wait(200))
                        try {
                            thread.Resume();
                        } catch (Exception) {
                        }
                }).Start();
                // Suspending only after the watchdog has signalled keeps the target from being
                // suspended while nothing is there to resume it.
                started.Wait();

                thread.Suspend();
                StackTrace value = null;
                try {
                    // This StackTrace constructor needs the target suspended; if the watchdog has
                    // already resumed it, the ThreadStateException is swallowed and null is
                    // returned.
                    value = new StackTrace(thread, true);
                } catch (ThreadStateException) {
                }
                try {
                    // Resume may throw if the watchdog got there first; either way the target ends
                    // up running.
                    thread.Resume();
                } catch (ThreadStateException) {
                }
                return value;
            } finally {
                // Runs on every exit path, including exceptions from Suspend, so the watchdog loop
                // ends within about 200 ms.
                done.Set(); // Kill thread if it's still alive
            }
        }

        /// <summary>
        /// Determines if a given thread is not waiting, sleeping or joining
        /// </summary>
        private static bool IsRunning(Thread thread) {
            // WaitSleepJoin is one bit of the ThreadState flags, so masking it tests only that
            // bit; a thread that is sleeping and also suspend-requested still counts as not
            // running.
            return (thread.ThreadState & System.Threading.ThreadState.WaitSleepJoin) != System.Threading.ThreadState.WaitSleepJoin;
        }

        #endregion

        #region Thread list stuff

        /// <summary>
        /// Per-thread sampling state kept in the token's Info slot. The List fields let
        /// PrintThreadList show CPU used since the previous listing, and the Timer fields let
        /// TimerTick compute per-tick deltas. TimerKernelTime and TimerUserTime hold those deltas
        /// in 100-nanosecond units. LastTicks and LastTickPeriod are Environment.TickCount
        /// milliseconds.
        /// </summary>
        private class ThreadTimeInfo {
            public long? LastListKernelTime { get; set; }
            public long? LastListUserTime { get; set; }

            public long? LastTimerKernelTime { get; set; }
            public long? LastTimerUserTime { get; set; }

            public long TimerKernelTime { get; set; }
            public long TimerUserTime { get; set; }

            public long LastTicks { get; set; }
            public long LastTickPeriod { get; set; }
        }

        /// <summary>
        /// Win32 call that reports a thread's cumulative kernel and user CPU time as FILETIME
        /// counts of 100-nanosecond units; dividing by 10000 converts them to milliseconds.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern int GetThreadTimes(IntPtr threadHandle, out long
            creationTime, out long exitTime, out long kernelTime, out long userTime);

        /// <summary>
        /// Yields cumulative CPU time in 100-nanosecond units, or zeros for a thread without a
        /// native handle; the API's return code is not checked.
        /// </summary>
        private static void ReadThreadTimes(XmlFileEditorAspectToken thread,
            out long kernelTime, out long userTime) {
            kernelTime = 0;
            userTime = 0;

            // A zero handle means there is no OS thread to query, so both outputs stay 0 and the
            // caller sees no CPU use.
            if (thread.NativeThread.ToInt64() == 0) // If OS has not created the thread yet
                return;

            long dummy;

            GetThreadTimes(thread.NativeThread, out dummy, out dummy, out kernelTime, out userTime);
        }

        /// <summary>
        /// Prints one row per thread. A try/catch around each row means one failing thread only
        /// prints an error line, and the rest are still listed.
        /// </summary>
        private static void PrintThreadList(List<XmlFileEditorAspectToken> threads) {
            
            
            Console.WriteLine("Id:  Native: Name:                                              Alive:  Priority:   TPool:  Appt:   Ms:  State:");
            foreach (XmlFileEditorAspectToken thread in threads)
                try {
                    if (thread.Info == null)
                        thread.Info = new ThreadTimeInfo();

                    // Adds the last timer interval's kernel and user deltas and converts them to
                    // milliseconds for the "Ms:" column, e.g. 1,200,000 + 300,000 units = 150 ms.
                    long timerKernelTime = ((ThreadTimeInfo)thread.Info).TimerKernelTime
                        + ((ThreadTimeInfo)thread.Info).TimerUserTime;

                    timerKernelTime /= 10000;

                    long kernelTime, userTime;

                    ReadThreadTimes(thread, out kernelTime, out userTime);

                    long timerDeltaKernel = 0;
                    // The first listing of a thread has no previous value, so its since-last-list
                    // delta is 0; later listings show CPU used between two List commands.
                    if (((ThreadTimeInfo)thread.Info).LastListKernelTime != null)
                        timerDeltaKernel = kernelTime - ((ThreadTimeInfo)thread.Info).LastListKernelTime.Value;
                    ((ThreadTimeInfo)thread.Info).LastListKernelTime = kernelTime;

                    long timerDeltaUser = 0;
                    if (((ThreadTimeInfo)thread.Info).LastListUserTime != null)
                        timerDeltaUser = userTime - ((ThreadTimeInfo)thread.Info).LastListUserTime.Value;
                    ((ThreadTimeInfo)thread.Info).LastListUserTime = userTime;

                    
                    
                    // Total CPU time since thread start. For example, 123,456,789 units become
                    // 12,345 ms and print as 00h:00m:12s:345ms; TimeSpan.Hours drops whole days.
                    TimeSpan times = TimeSpan.FromMilliseconds((kernelTime + userTime) / 10000);
                    
                    Console.WriteLine(
                        "{0} {1} {2, -50} {3, -7} {4, -11} {5, -7} {6, -7} {7, -4} {8} {9} {10}",
                        thread.ManagedThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture).PadRight(4),
                        thread.NativeId.ToString(CultureInfo.InvariantCulture).PadRight(7),
                        GetThreadName(thread, false).PadRight(50, '.'),
                        thread.ManagedThread.IsAlive ? "Alive" : "DEAD",
                        thread.ManagedThread.IsAlive ? thread.ManagedThread.Priority.ToString() : "",
                        thread.ManagedThread.IsThreadPoolThread ? "TPool" : "",
                        thread.ManagedThread.IsAlive ? thread.ManagedThread.GetApartmentState().ToString() : "",
                        timerKernelTime,
                        thread.ManagedThread.ThreadState,
                        string.Format("{0:D2}h:{1:D2}m:{2:D2}s:{3:D3}ms", times.Hours, times.Minutes,
                            times.Seconds, times.Milliseconds),
                        (timerDeltaKernel + timerDeltaUser) / 10000);
                } catch (Exception ex) {
                    // Thread state can change while a row is being printed, such as the apartment
                    // query on a thread that has just ended; the error is reported in place of
                    // that row.
                    Console.WriteLine("Can't list thread because {0}", ex.Message);
                }
        }

        /// <summary>
        /// Threads whose Info is still null have never been sampled by TimerTick and are always
        /// dropped. Threads with any CPU time in the last timer interval are kept. With
        /// includeRunning, threads that are currently not waiting are also kept.
        /// </summary>
        private static List<XmlFileEditorAspectToken> FilterActiveThreads(List<XmlFileEditorAspectToken> threads, bool includeRunning) {
            /* Keep only the threads that have been active during the last timer event,
             * plus the _currently_ running threads if the flag has been set */
            List<XmlFileEditorAspectToken> active = new List<XmlFileEditorAspectToken>();
            foreach (XmlFileEditorAspectToken element in threads) {
                if (element.Info != null) {
                    long timerKernelTime = ((ThreadTimeInfo)element.Info).TimerKernelTime
                        + ((ThreadTimeInfo)element.Info).TimerUserTime;
                    // Integer division means a thread with under 10,000 units (1 ms) in the
                    // interval counts as idle.
                    timerKernelTime /= 10000;

                    if (timerKernelTime != 0
                        || (IsRunning(element.ManagedThread) && includeRunning)) {
                        active.Add(element);
                    }
                }
            }

            return active;
        }

        #endregion

        /// <summary>
        /// Without -r every thread is printed; with -r only threads that were busy in the last tick
        /// or are running now are printed.
        /// </summary>
        private static void ListCommand(PluginTable args) {
            bool running = args.UncheckAction("running");
            List<XmlFileEditorAspectToken> threads = CommandTableAspectToken.SaveStub();

            if (running) {
                threads = FilterActiveThreads(threads, true);
            }

            PrintThreadList(threads);
        }

        /// <summary>
        /// Builds the display name. Name "Worker" with DebugName "db" gives "Worker[db]", no Name
        /// with DebugName gives "[db]", and with neither, showLastDebugName yields "{last}" when
        /// LastDebugName is set. Every other case gives "&lt;No Name&gt;".
        /// </summary>
        private static string GetThreadName(XmlFileEditorAspectToken thread, bool showLastDebugName) {
            string name = "<No Name>";
            if (thread.ManagedThread.Name != null) {
                name = thread.ManagedThread.Name;
                if (thread.DebugName != null)
                    name = name + "[" + thread.DebugName + "]";
            } else {
                if (thread.DebugName != null)
                    name = "[" + thread.DebugName + "]";
                else {
                    if (showLastDebugName && thread.LastDebugName != null)
                        name = "{" + thread.LastDebugName + "}";
                }
            }
            return name;
        }

        /// <summary>
        /// Prints the profiler table. "MsUsed:" is CPU milliseconds in the last timer interval and
        /// "InLastMs:" is that interval's measured length.
        /// </summary>
        private static void PrintProfile(List<XmlFileEditorAspectToken> threads) {
            Console.WriteLine("Id:  CPU% Name:                                              Alive:  Priority:   TPool:  Appt:   MsUsed: InLastMs:");
            foreach (XmlFileEditorAspectToken element in threads)
                try {
                    if (element.Info == null)
                        element.Info = new ThreadTimeInfo();

                    long timerKernelTime = ((ThreadTimeInfo)element.Info).TimerKernelTime
                        + ((ThreadTimeInfo)element.Info).TimerUserTime;
                    timerKernelTime /= 10000;

                    // CPU share of the last interval. For example, 250 ms used over a 1000 ms
                    // period gives 25%, truncated rather than rounded. A LastTickPeriod of 0 makes
                    // the float division yield infinity or NaN rather than throw.
                    double cpuperc = (float)(timerKernelTime)
                        / (float)(((ThreadTimeInfo)element.Info).LastTickPeriod) * 100;
                    cpuperc = Math.Truncate(cpuperc);

                    Console.WriteLine(
                        "{0} {1, 3}% {2, -50} {3, -7} {4, -11} {5, -7} {6, -7} {7, -7} {8, -9}",
                        element.ManagedThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture).PadRight(4),
                        cpuperc,
                        GetThreadName(element, true).PadRight(50, '.'),
                        element.ManagedThread.IsAlive ? "Alive" : "DEAD",
                        element.ManagedThread.IsAlive ? element.ManagedThread.Priority.ToString() : "",
                        element.ManagedThread.IsThreadPoolThread ? "TPool" : "",
                        element.ManagedThread.IsAlive ? element.ManagedThread.GetApartmentState().ToString() : "",
                        timerKernelTime,
                        ((ThreadTimeInfo)element.Info).LastTickPeriod);
                } catch (Exception ex) {
                    Console.WriteLine("Can't list thread because {0}", ex.Message);
                }
        }

        /// <summary>
        /// Only threads that used at least 1 ms in the last tick are shown, busiest first. The
        /// count is returned so ProfilerLoop can pad the screen.
        /// </summary>
        private static int ProfileThreads() {
            
            List<XmlFileEditorAspectToken> threads = CommandTableAspectToken.SaveStub();

            threads = FilterActiveThreads(threads, false);

            // The sort key repeats the MsUsed figure, so the table order matches the printed
            // column.
            threads = threads.OrderByDescending(t =>
                (((ThreadTimeInfo)t.Info).TimerKernelTime
                + ((ThreadTimeInfo)t.Info).TimerUserTime) / 10000).ToList();

            PrintProfile(threads);

            return threads.Count;
        }

        /// <summary>
        /// Start or stop stat profiler
        /// </summary>
        private static void ToggleProfiler() {
            // Stopping only clears the flags; the running loop notices on its next pass, after its
            // current sleep, and then restores the console.
            if (profiling) {
                profiling = false;
                profilerThread = null;
            } else {
                profiling = true;
                // A high-priority background thread does the redrawing, so it keeps up under load
                // and does not keep the process alive.
                profilerThread = new Thread(ProfilerLoop) {
                    Name = "Profiler",
                    IsBackground = true,
                    Priority = ThreadPriority.Highest
                };
                CommandTableAspectToken.ExitXmlFile(profilerThread);
                profilerThread.Start();
            }
        }

        private static void SetIntervalCommand(PluginTable args) {
            int interval;

            // Zero or negative values are rejected, because Timer.Change treats 0 as "fire
            // immediately once" and -1 as "disable".
            if (!args.ShowDevice("Interval", out interval) || interval <= 0) {
                Console.WriteLine("Interval must be a positive number of milliseconds");
                return;
            }
            Console.WriteLine("Setting profiler interval to {0} miliseconds", interval);

            // Changes both the due time and the period, so the next sample comes one new interval
            // from now.
            timer.Change(interval, interval);
        }

        private static void ProfilerLoop() {
            CommandTableAspectToken.ExitXmlFile();
            
            
            // Output is forced to the writer captured at class load, so the live view reaches the
            // real console even when Console.Out has been redirected since.
            TextWriter previousOut = Console.Out;
            try {
                Console.SetOut(consoleOut);
                Console.Clear();
            } catch (Exception) {
                // If clearing fails, for example when output is not a console window, the original
                // writer is put back. previousOut is then nulled, which turns off per-frame
                // clearing and the final restore.
                Console.SetOut(previousOut);
                previousOut = null;
            }

            int runCount = 0;

            // Checking both the flag and the thread identity makes an older loop exit when a quick
            // stop and start has replaced profilerThread with a new thread.
            while (profiling && profilerThread == Thread.CurrentThread) {
                int startTick = Environment.TickCount;
                if (previousOut != null)
                    Console.Clear();
                int threadCount = ProfileThreads();

                int shown = threadCount;
                ++runCount;
                // Pads the table to 15 rows so the footer stays on the same screen line. For
                // example, 4 profiled threads get 11 filler rows.
                if (shown < 15) {
                    for (int i = shown; i < 15; i++)
                        Console.WriteLine("--                                                                                                                        ");
                }

                int endTick = Environment.TickCount;
                int elapsed = endTick - startTick;
                Console.WriteLine("{0} Profile run {1} profiled {2} threads in {3}ms", LogTimeFormatter.Format(DateTime.Now), runCount, threadCount, elapsed);
                if (profiling) {
                    // Subtracts the time the frame took from the fixed period; a 120 ms frame
                    // sleeps 880 ms, and a frame over 1000 ms does not sleep at all.
                    int sleepTime = ProfileIntervalMS - elapsed;
                    if (sleepTime > 0)
                        Thread.Sleep(sleepTime);
                }
            }

            if (previousOut != null)
                Console.SetOut(previousOut);
        }

        /// <summary>
        /// Timer callback on a thread-pool thread. For each thread it records the wall-clock period
        /// since its last sample and the CPU used in that period. The first sample only stores
        /// baselines, so TimerKernelTime and TimerUserTime stay 0 until the second tick.
        /// </summary>
        private static void TimerTick(object state) {
            List<XmlFileEditorAspectToken> threads = CommandTableAspectToken.SaveStub();

            try {
                foreach (XmlFileEditorAspectToken element in threads) {
                    if (element.Info == null)
                        element.Info = new ThreadTimeInfo();
                    
                    ((ThreadTimeInfo)element.Info).LastTickPeriod = Environment.TickCount - ((ThreadTimeInfo)element.Info).LastTicks;
                    ((ThreadTimeInfo)element.Info).LastTicks = Environment.TickCount;

                    long kernelTime, userTime;
                    ReadThreadTimes(element, out kernelTime, out userTime);

                    // Example: kernel time sampled at 5,000,000 and then 7,500,000 units stores a
                    // delta of 2,500,000 units, which is 250 ms.
                    if (((ThreadTimeInfo)element.Info).LastTimerKernelTime != null)
                        ((ThreadTimeInfo)element.Info).TimerKernelTime = kernelTime - ((ThreadTimeInfo)element.Info).LastTimerKernelTime.Value;
                    ((ThreadTimeInfo)element.Info).LastTimerKernelTime = kernelTime;

                    if (((ThreadTimeInfo)element.Info).LastTimerUserTime != null)
                        ((ThreadTimeInfo)element.Info).TimerUserTime = userTime - ((ThreadTimeInfo)element.Info).LastTimerUserTime.Value;
                    ((ThreadTimeInfo)element.Info).LastTimerUserTime = userTime;
                }
            } catch (Exception) { // Can fail if thread count changes mid-search
            }
        }

        /// <summary>
        /// With skipIdle, threads whose trace could not be taken or is blank print nothing. Without
        /// it, every thread gets a header and trace, or the error line from the catch.
        /// </summary>
        private static void PrintStackTrace(XmlFileEditorAspectToken thread, bool skipIdle) {
            try {
                StackTrace trace = GetStackTrace(thread.ManagedThread);
                if (skipIdle && trace == null) // Skip insignificant threads when running silent	
                    return;
                string text = trace.ToString();
                if (skipIdle && string.IsNullOrWhiteSpace(text)) // Skip useless stacktraces
                    return;

                // Info is null for a thread the timer has not sampled yet; it is created here.
                if (thread.Info == null)
                    thread.Info = new ThreadTimeInfo();
                // Summed in raw 100-nanosecond units; the float division in the format arguments
                // prints fractional milliseconds such as 12.5ms.
                long timerKernelTime = ((ThreadTimeInfo)thread.Info).TimerKernelTime + ((ThreadTimeInfo)thread.Info).TimerUserTime;
                
                Console.WriteLine(
                    "{0} {1} \"{2}\" {3} {4} {5} {6} {7}ms {8}",
                    thread.ManagedThread.ManagedThreadId, thread.NativeId,
                    thread.ManagedThread.Name ?? (thread.DebugName == null ? "<No Name>" : "[" + thread.DebugName + "]"),
                    thread.ManagedThread.IsAlive ? "Alive" : "DEAD",
                    thread.ManagedThread.IsAlive ? thread.ManagedThread.Priority.ToString() : "",
                    thread.ManagedThread.IsThreadPoolThread ? "Threadpool" : "",
                    thread.ManagedThread.IsAlive ? thread.ManagedThread.GetApartmentState().ToString() : "",
                    timerKernelTime / 10000f,
                    thread.ManagedThread.ThreadState);
                Console.WriteLine("{0}", text);
            } catch (Exception ex) { // if Thread.Suspend() throws, just skip
                Console.WriteLine("   Cannot get stack trace because {0}", ex.Message);
                Console.WriteLine();
            }
        }

        /// <summary>
        /// With -r, only threads not in WaitSleepJoin are dumped, and idle or empty traces are
        /// skipped as well.
        /// </summary>
        private static void StackCommand(PluginTable args) {
            bool running = args.UncheckAction("running"); // Skip static or inactive threads when running flag is set
            List<XmlFileEditorAspectToken> threads = CommandTableAspectToken.SaveStub();

            foreach (XmlFileEditorAspectToken thread in threads) {
                if (!running || IsRunning(thread.ManagedThread))
                    PrintStackTrace(thread, running);
            }
        }

        /// <summary>
        /// Show stack trace for the thread with the given ID
        /// </summary>
        private static void ThreadCommand(PluginTable args) {
            int id;
            // The parse result is not checked; whatever ends up in id is looked up, and a miss
            // prints "Cannot find thread".
            args.ShowDevice("ID", out id);

            List<XmlFileEditorAspectToken> threads = CommandTableAspectToken.SaveStub();
            // Matches on the managed thread ID shown in the first column of the List output, not
            // on the native ID.
            XmlFileEditorAspectToken selection = threads.Find(delegate(XmlFileEditorAspectToken thread) {
                return thread.ManagedThread.ManagedThreadId == id;
            });
            if (selection == null) {
                Console.WriteLine("Cannot find thread with ID {0}", id);
                return;
            }
            PrintStackTrace(selection, false);
        }

        #region non-Plugin code

        /// <summary>
        /// Info must already hold a ThreadTimeInfo; if it is null, reading the properties throws
        /// NullReferenceException.
        /// </summary>
        private static long GetTimerMilliseconds(XmlFileEditorAspectToken thread) {
            return (((ThreadTimeInfo)thread.Info).TimerKernelTime + ((ThreadTimeInfo)thread.Info).TimerUserTime) / 10000;
        }

        /// <summary>
        /// Show all threads and their stack traces. Used for debugging deadlocks.
        /// </summary>
        public static void SaveDialog() {
            // Dumps every thread with skipIdle off, so idle and waiting threads, which matter when
            // looking for deadlocks, are included.
            List<XmlFileEditorAspectToken> threads = CommandTableAspectToken.SaveStub();
            foreach (XmlFileEditorAspectToken thread in threads) {
                PrintStackTrace(thread, false);
            }
        }

        #endregion
    }

    /// <summary>
    /// Utility class to store commonly used container types.
    /// </summary>
    /// <typeparam name="TContainer">the outermost container type</typeparam>
    /// <typeparam name="TItem">the innermost container type</typeparam>
    internal abstract class FileDesigner<TContainer, TItem> : SymbolFactoryAspectToken
        where TContainer : ICollection<TItem>, new() {

        /// <summary>
        /// Construct a new container type
        /// </summary>
        protected FileDesigner() {
            // The new() constraint lets the base class create the container itself, so it is never
            // null for subclasses.
            this.container = new TContainer();
        }

        /// <summary>
        /// Empty the object container.
        /// </summary>
        public void Reset() {
            // Clear does not take the lock that DomainHelper's members use.
            this.container.Clear();
        }

        /// <summary>
        /// Subclasses implement this to give the instance back to wherever it came from;
        /// DomainHelper returns it to its pool.
        /// </summary>
        public abstract void Free();

        /// <summary>
        /// DomainHelper also uses this object as its lock, so every access to the counts goes
        /// through the same monitor.
        /// </summary>
        protected readonly TContainer container;
    }
    
    /// <summary>
    /// Counts how many times each named object has been touched
    /// </summary>
    internal class DomainHelper
        : FileDesigner<Dictionary<string, uint>, KeyValuePair<string, uint>> {
        /// <summary>
        /// One pool shared by all DomainHelper instances; DetachView takes from it and Free gives
        /// back to it.
        /// </summary>
        private static readonly ResourceListAspectToken<DomainHelper> pool
            = new ResourceListAspectToken<DomainHelper>();

        /// <summary>
        /// Grab a DomainHelper object from a global object pool.
        /// </summary>
        public static DomainHelper DetachView() {
            return pool.ReduceSelection();
        }

        public string[] EnableAspect
        {
            get
            {
                // Returns a fresh array under the lock, so callers can enumerate it while other
                // threads keep counting.
                lock (container)
                    return container.Keys.Distinct().ToArray();
            }
        }

        /// <summary>
        /// Increase object count/add the object to our set of touched objects
        /// </summary>
        /// <param name="name">Name of the object</param>
        public void UpdatePath(string name) {
            uint value;
            lock (container) {
                // A new name starts at 1 and a known name is incremented. At uint.MaxValue the
                // increment wraps to 0, unless the project compiles in checked mode. A null name
                // throws ArgumentNullException from the Dictionary.
                if (container.TryGetValue(name, out value))
                    container[name] = ++value;
                else
                    container[name] = 1;
            }
        }

        /// <summary>
        /// Find how many times an object has been touched
        /// </summary>
        public uint JoinXmlFile(string name) {
            uint value;
            lock (container) {
                // A name that was never touched reports 0 rather than throwing.
                return container.TryGetValue(name, out value) ? value : 0;
            }
        }

        public override void Free() {
            // Existing counts are not cleared here; call Reset first if the next user of the
            // pooled instance should start empty.
            pool.PublishClient(this);
        }
    }
}
