/*
 * Adds a Threadtest command group for listing threads, dumping stacks, tracing one thread and
 * running a console profiler, all built on per-thread CPU samples. A timer created in the static
 * constructor runs SampleThreadTimes, every second by default. Each pass stores kernel and user
 * time deltas in a ThreadTimes object kept in each thread's Info slot. The list, filter and
 * profile methods only read those deltas, and most of them create an empty ThreadTimes when a
 * thread has not been sampled yet. Stack traces are taken by briefly suspending the target while a
 * helper thread keeps resuming it. The profiler runs on its own background thread and redraws the
 * console about once a second until it is toggled off.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;

namespace PRIRORA.Diagnostics
{
    public static class AssistantEventArgs
    {
        /// <summary>
        /// Per-thread CPU bookkeeping in 100-nanosecond units. The LastList pair is the baseline
        /// for deltas between list commands, and the LastTimer pair is the baseline for the
        /// sampling timer. The Timer pair holds the CPU used during the last sample interval.
        /// LastTicks and LastTickPeriod hold the tick count and the wall-clock milliseconds between
        /// the last two samples.
        /// </summary>
        private sealed class ThreadTimes
        {
            /// <summary>
            /// These stay null until the first reading, so the first delta is reported as zero
            /// rather than as the thread's whole lifetime.
            /// </summary>
            private long? lastListKernelTime;
            private long? lastListUserTime;
            private long? lastTimerKernelTime;
            private long? lastTimerUserTime;
            private long timerKernelTime;
            private long timerUserTime;
            private long lastTicks;
            private long lastTickPeriod;

            public ThreadTimes()
            {
            }

            public long? LastListKernelTime { get => lastListKernelTime; set => lastListKernelTime = value; }
            public long? LastListUserTime { get => lastListUserTime; set => lastListUserTime = value; }
            public long? LastTimerKernelTime { get => lastTimerKernelTime; set => lastTimerKernelTime = value; }
            public long? LastTimerUserTime { get => lastTimerUserTime; set => lastTimerUserTime = value; }
            public long TimerKernelTime { get => timerKernelTime; set => timerKernelTime = value; }
            public long TimerUserTime { get => timerUserTime; set => timerUserTime = value; }
            public long LastTicks { get => lastTicks; set => lastTicks = value; }
            public long LastTickPeriod { get => lastTickPeriod; set => lastTickPeriod = value; }
        }
        private static class NativeMethods
        {
            /// <summary>
            /// Fills kernel and user time as 100-nanosecond counts, which is why callers divide by
            /// 10000 to get milliseconds.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GetThreadTimes")]
            public static extern int GetThreadTimes(IntPtr thread, out Int64 creationTime, out Int64 exitTime, out Int64 kernelTime, out Int64 userTime);
        }

        /// <summary>
        /// Sampling starts as soon as the type is first used, with a 1000 ms first delay and
        /// period. The console writer captured here stays the profiler's output even if Console.Out
        /// is redirected later.
        /// </summary>
        static AssistantEventArgs()
        {
            sampleTimer = new Timer(SampleThreadTimes, null, 1000, 1000);
            profilerOutput = System.Console.Out;
        }

        /// <summary>
        /// Registers the Threadtest command with five subcommands. List and Stack get the same
        /// running option, and Thread and SETinterval each take one named argument.
        /// </summary>
        public static void AllocateEmulator()
        {
            LineAttribute command = PRIRORA.UtilsLib.Singleton<PRIRORA.CmdInterp.DeploymentFactory>.Instance.ResolveToolbar("Threadtest", "The Thread Tester.");
            command.ConnectFunction(new OptionsSet("List", "List all known threads (-r for just running threads)", ListThreads,
                new DriveTree('r', "running", "Show just running threads")));
            command.ConnectFunction(new OptionsSet("Stack", "Stack dump to the terminal (-r for just running threads)", StackDump,
                new DriveTree('r', "running", "Show just running threads")));
            command.ConnectFunction(new OptionsSet("Thread", "<ID> Show stacktrace for thread with the given ID", ShowThread,
                new ContextScope("ID", "ID of thread to stacktrace")));
            command.ConnectFunction(new OptionsSet("PROfile", "Start/stop a basic profiler", ToggleProfiler));
            command.ConnectFunction(new OptionsSet("SETinterval", "<milliseconds> Set the profiler interval", SetInterval,
                new ContextScope("Interval", "Interval between profiler runs")));
        }

        /// <summary>
        /// Shared state between GetStackTrace and its helper thread: started signals that the
        /// helper loop is running, and finished tells it to stop.
        /// </summary>
        private class SuspendHelper
        {
            public ManualResetEventSlim started;
            public ManualResetEventSlim finished;
            public Thread thread;

            /// <summary>
            /// Runs on the helper thread and resumes the target every 200 ms until finished is set,
            /// so a thread suspended by GetStackTrace is resumed again even if the capture stalls.
            /// Exceptions from Resume, for example when the thread is not suspended, are ignored.
            /// </summary>
            public void KeepResuming()
            {
                started.Set();
                while (!finished.Wait(200))
                {
                    try { thread.Resume(); }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Returns the target's stack trace with file and line information, or null when the thread
        /// state does not allow one. The order matters: the helper is confirmed running before
        /// Suspend, the trace is taken while the thread is suspended, and finished is set in
        /// finally so the helper stops on every path.
        /// </summary>
        private static StackTrace GetStackTrace(Thread thread)
        {
            SuspendHelper info = new SuspendHelper();
            info.thread = thread;
            info.started = new ManualResetEventSlim();
            info.finished = new ManualResetEventSlim();
            try
            {
                new Thread(info.KeepResuming).Start();
                // Wait until the helper loop runs, so the resume safety net is in place before the
                // thread is suspended.
                info.started.Wait();
                info.thread.Suspend();

                StackTrace ret = null;
                try
                {
                    ret = new StackTrace(info.thread, true);
                }
                catch (ThreadStateException) { }

                // Resume directly; if the helper has already resumed the thread, the resulting
                // ThreadStateException is ignored.
                try { info.thread.Resume(); }
                catch (ThreadStateException) { }

                return ret;
            }
            finally
            {
                info.finished.Set();
            }
        }

        /// <summary>
        /// Only WaitSleepJoin counts as not running; every other state, including Stopped or
        /// Suspended, returns true. For example, Background|WaitSleepJoin gives false and
        /// Background alone gives true.
        /// </summary>
        private static bool IsRunning(Thread thread)
        {
            if ((thread.ThreadState & System.Threading.ThreadState.WaitSleepJoin) == System.Threading.ThreadState.WaitSleepJoin)
                return false;

            return true;
        }

        /// <summary>
        /// Both times are zero when the thread has no native handle. Otherwise they come from
        /// GetThreadTimes in 100-nanosecond units, and the creation and exit times are discarded.
        /// </summary>
        private static void ReadThreadTimes(Utils.PluginScope info, out long kernelTime, out long userTime)
        {
            kernelTime = 0;
            userTime = 0;

            if (info.NativeThread.ToInt64() == 0)
                return;

            long dummy;
            NativeMethods.GetThreadTimes(info.NativeThread, out dummy, out dummy, out kernelTime, out userTime);
        }

        /// <summary>
        /// Prints one row per thread. The Ms column is CPU used in the last timer interval, the
        /// formatted time is total CPU since the thread started, and the last column is CPU used
        /// since the previous listing. A failure on one thread is printed and the loop moves on.
        /// </summary>
        private static void PrintThreadList(List<Utils.PluginScope> threads)
        {
            System.Console.WriteLine(
                "Id:  Native: Name:                                              Alive:  Priority:   TPool:  Appt:   Ms:  State:");
            foreach (Utils.PluginScope eInfo in threads)
            {
                try
                {
                    if (eInfo.Info == null)
                        eInfo.Info = new ThreadTimes();

                    long ms = (((ThreadTimes)eInfo.Info).TimerKernelTime + ((ThreadTimes)eInfo.Info).TimerUserTime) / 10000;

                    long kernelTime, userTime;
                    ReadThreadTimes(eInfo, out kernelTime, out userTime);
                    // The delta since the last listing is zero on a thread's first listing,
                    // because no baseline exists yet; the baseline is then updated for the next
                    // call.
                    long lr = 0;
                    if (((ThreadTimes)eInfo.Info).LastListKernelTime.HasValue)
                        lr = kernelTime - ((ThreadTimes)eInfo.Info).LastListKernelTime.Value;
                    ((ThreadTimes)eInfo.Info).LastListKernelTime = kernelTime;

                    long uar = 0;
                    if (((ThreadTimes)eInfo.Info).LastListUserTime.HasValue)
                        uar = userTime - ((ThreadTimes)eInfo.Info).LastListUserTime.Value;
                    ((ThreadTimes)eInfo.Info).LastListUserTime = userTime;

                    // Example: kernel 50,000,000 plus user 30,000,000 units is 8000 ms, printed as
                    // 00h:00m:08s:000ms. The hours field does not include whole days.
                    TimeSpan timeUsed = TimeSpan.FromMilliseconds((kernelTime + userTime) / 10000);

                    System.Console.WriteLine("{0} {1} {2, -50} {3, -7} {4, -11} {5, -7} {6, -7} {7, -4} {8} {9} {10}",
                        eInfo.ManagedThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture).PadRight(4),
                        eInfo.NativeId.ToString(CultureInfo.InvariantCulture).PadRight(7),
                        GetThreadName(eInfo, false).PadRight(50, '.'),
                        eInfo.ManagedThread.IsAlive ? "Alive" : "DEAD",
                        eInfo.ManagedThread.IsAlive ? eInfo.ManagedThread.Priority.ToString() : "",
                        eInfo.ManagedThread.IsThreadPoolThread ? "TPool" : "",
                        eInfo.ManagedThread.IsAlive ? eInfo.ManagedThread.GetApartmentState().ToString() : "",
                        ms,
                        eInfo.ManagedThread.ThreadState,
                        string.Format("{0:D2}h:{1:D2}m:{2:D2}s:{3:D3}ms",
                            timeUsed.Hours, timeUsed.Minutes, timeUsed.Seconds, timeUsed.Milliseconds),
                        (lr + uar) / 10000);
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Can't list thread because {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Drops threads that were never sampled (Info null) and keeps those with non-zero CPU in
        /// the last sample. When includeRunning is true it also keeps threads IsRunning reports as
        /// running, even with zero CPU. Example: a Running thread with 0 ms is kept by List with
        /// the running flag but dropped by the profiler, which passes false.
        /// </summary>
        private static List<Utils.PluginScope> FilterBusy(List<Utils.PluginScope> threads, bool includeRunning)
        {
            List<Utils.PluginScope> ret = new List<Utils.PluginScope>();

            foreach (Utils.PluginScope eInfo in threads)
            {
                if (eInfo.Info == null)
                    continue;

                long ms = (((ThreadTimes)eInfo.Info).TimerKernelTime + ((ThreadTimes)eInfo.Info).TimerUserTime) / 10000;
                if (ms != 0 || (IsRunning(eInfo.ManagedThread) && includeRunning != false))
                    ret.Add(eInfo);
            }

            return ret;
        }

        /// <summary>
        /// With the running flag set, only threads that used CPU in the last sample or are not in
        /// WaitSleepJoin are listed.
        /// </summary>
        private static void ListThreads(CommandTree context)
        {
            bool running = context.CleanForm("running");
            List<Utils.PluginScope> tpe = Utils.ConfigService.UncheckActivity();

            if (running)
                tpe = FilterBusy(tpe, true);

            PrintThreadList(tpe);
        }

        /// <summary>
        /// Builds the display name. When a Name exists it is used, with [DebugName] appended if
        /// that exists too. Without a Name, [DebugName] is used alone. {LastDebugName} is used only
        /// when requested and neither of the others exists; otherwise the result is &lt;No
        /// Name&gt;. Example: Name Worker with DebugName Job gives Worker[Job].
        /// </summary>
        private static string GetThreadName(Utils.PluginScope info, bool useLastDebugName)
        {
            string name = "<No Name>";

            if (info.ManagedThread.Name != null)
            {
                name = info.ManagedThread.Name;
                if (info.DebugName != null)
                    name = name + "[" + info.DebugName + "]";
            }
            else if (info.DebugName != null)
            {
                name = "[" + info.DebugName + "]";
            }
            else
                if (useLastDebugName && info.LastDebugName != null)
                    name = "{" + info.LastDebugName + "}";

            return name;
        }

        /// <summary>
        /// CPU% is the CPU ms from the last sample divided by the wall-clock ms of that sample
        /// period, times 100 and truncated. For example, 250 ms over a 1000 ms period prints 25%.
        /// </summary>
        private static void PrintProfile(List<Utils.PluginScope> threads)
        {
            System.Console.WriteLine(
                "Id:  CPU% Name:                                              Alive:  Priority:   TPool:  Appt:   MsUsed: InLastMs:");
            foreach (Utils.PluginScope eInfo in threads)
            {
                try
                {
                    if (eInfo.Info == null)
                        eInfo.Info = new ThreadTimes();

                    long ms = (((ThreadTimes)eInfo.Info).TimerKernelTime + ((ThreadTimes)eInfo.Info).TimerUserTime) / 10000;
                    double percentCpu = ((float)ms / (float)((ThreadTimes)eInfo.Info).LastTickPeriod) * 100f;
                    percentCpu = Math.Truncate(percentCpu);

                    System.Console.WriteLine("{0} {1, 3}% {2, -50} {3, -7} {4, -11} {5, -7} {6, -7} {7, -7} {8, -9}",
                        eInfo.ManagedThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture).PadRight(4),
                        percentCpu,
                        GetThreadName(eInfo, true).PadRight(50, '.'),
                        eInfo.ManagedThread.IsAlive ? "Alive" : "DEAD",
                        eInfo.ManagedThread.IsAlive ? eInfo.ManagedThread.Priority.ToString() : "",
                        eInfo.ManagedThread.IsThreadPoolThread ? "TPool" : "",
                        eInfo.ManagedThread.IsAlive ? eInfo.ManagedThread.GetApartmentState().ToString() : "",
                        ms,
                        ((ThreadTimes)eInfo.Info).LastTickPeriod);
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Can't list thread because {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Keeps only threads with CPU in the last sample, sorts them by that CPU in descending
        /// order, prints them and returns how many were printed. The cast in the sort is valid
        /// because FilterBusy has already removed threads whose Info is null.
        /// </summary>
        private static int ProfileThreads()
        {
            List<Utils.PluginScope> all = Utils.ConfigService.UncheckActivity();
            all = FilterBusy(all, false);

            all = all.OrderByDescending(s => (((ThreadTimes)s.Info).TimerKernelTime + ((ThreadTimes)s.Info).TimerUserTime) / 10000).ToList();

            PrintProfile(all);

            return all.Count;
        }

        /// <summary>
        /// Stopping only clears the flag and the thread reference; the running loop exits on its
        /// next check and restores the console writer. Because the loop also compares
        /// profilerThread with itself, an old loop that is still sleeping exits after a quick stop
        /// and start instead of running beside the new one.
        /// </summary>
        private static void ToggleProfiler()
        {
            if (profilerRunning)
            {
                profilerRunning = false;
                profilerThread = null;
                return;
            }

            profilerRunning = true;
            profilerThread = new Thread(ProfilerLoop);
            profilerThread.Name = "Profiler";
            profilerThread.IsBackground = true;
            profilerThread.Priority = ThreadPriority.Highest;
            Utils.ConfigService.UncheckDomain(profilerThread);
            profilerThread.Start();
        }

        /// <summary>
        /// Changes only the sampling timer period, which sets the window the Ms and CPU% figures
        /// cover; the profiler loop keeps its own 1000 ms pace. Zero, negative or unparsable values
        /// are rejected with a message.
        /// </summary>
        private static void SetInterval(CommandTree context)
        {
            int ms;
	        if (!context.ViewOptions("Interval", out ms) || ms <= 0)
	        {
	            System.Console.WriteLine(@"Interval must be a positive number of milliseconds");
	            return;
	        }
	        System.Console.WriteLine(@"Setting profiler interval to {0} miliseconds", ms);
	        sampleTimer.Change(ms, ms);
        }

        /// <summary>
        /// Shared by ToggleProfiler and ProfilerLoop; the loop runs only while this is true and
        /// profilerThread is the loop's own thread.
        /// </summary>
        private static bool profilerRunning = false;
        static Thread profilerThread;
        private static Timer sampleTimer;
        private static readonly TextWriter profilerOutput;

        /// <summary>
        /// Redirects the console to the writer captured at type initialization and clears the
        /// screen. If that fails, the previous writer is put back and consoleWriter is set to null,
        /// which turns off per-frame clearing and the final restore.
        /// </summary>
        private static void ProfilerLoop()
        {
            Utils.ConfigService.UncheckDomain();
            TextWriter consoleWriter = System.Console.Out;
            try
            {
                System.Console.SetOut(profilerOutput);
                System.Console.Clear();
            }
            catch (Exception)
            {
                System.Console.SetOut(consoleWriter);
                consoleWriter = null;
            }

            int runs = 0;
            while (profilerRunning && profilerThread == Thread.CurrentThread)
            {
                int start = Environment.TickCount;

                if (consoleWriter != null)
                    System.Console.Clear();

                int n = ProfileThreads();
                // Pads the frame to at least 15 rows with dash lines, so it keeps a steady height
                // when few threads are busy.
                for (int i = n; i < 15; i++)
                {
                    System.Console.WriteLine("--                                                                                                                        ");
                }

                int end = Environment.TickCount;
                // Environment.TickCount wraps, but the int subtraction still gives the elapsed
                // milliseconds across a wrap.
                int ms = end - start;
                runs++;

                System.Console.WriteLine("{0} Profile run {1} profiled {2} threads in {3}ms", LogTimeFormatter.Format(DateTime.Now), runs, n, ms);

                if (profilerRunning) // Just to skip the delay if the stop flag has been set
                {
                    // Sleeps out the rest of a one-second frame. A run of 120 ms sleeps 880 ms,
                    // while a run of 1000 ms or more starts the next frame at once.
                    int delay = 1000 - ms;
                    if (delay > 0)
                        Thread.Sleep(delay);
                }
            }

            if (consoleWriter != null)
                System.Console.SetOut(consoleWriter);
        }

        /// <summary>
        /// Timer callback that turns cumulative thread times into per-interval deltas. On a
        /// thread's first sample LastTicks is 0, so LastTickPeriod becomes the whole TickCount, and
        /// the Timer times stay 0 because there is no baseline yet. Any exception ends the pass
        /// silently, leaving later threads unsampled until the next tick.
        /// </summary>
        private static void SampleThreadTimes(object state)
        {
            List<Utils.PluginScope> tpe = Utils.ConfigService.UncheckActivity();

            try
            {
                foreach (Utils.PluginScope eInfo in tpe)
                {
                    if (eInfo.Info == null)
                        eInfo.Info = new ThreadTimes();

                    ((ThreadTimes)eInfo.Info).LastTickPeriod = Environment.TickCount - ((ThreadTimes)eInfo.Info).LastTicks;
                    ((ThreadTimes)eInfo.Info).LastTicks = Environment.TickCount;

                    long kernelTime, userTime;
                    ReadThreadTimes(eInfo, out kernelTime, out userTime);
                    if (((ThreadTimes)eInfo.Info).LastTimerKernelTime != null)
                        ((ThreadTimes)eInfo.Info).TimerKernelTime = kernelTime - ((ThreadTimes)eInfo.Info).LastTimerKernelTime.Value;
                    ((ThreadTimes)eInfo.Info).LastTimerKernelTime = kernelTime;

                    if (((ThreadTimes)eInfo.Info).LastTimerUserTime != null)
                        ((ThreadTimes)eInfo.Info).TimerUserTime = userTime - ((ThreadTimes)eInfo.Info).LastTimerUserTime.Value;
                    ((ThreadTimes)eInfo.Info).LastTimerUserTime = userTime;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Prints a header with the ids, name, state and last-sample CPU, followed by the stack.
        /// With skipEmpty set, threads whose trace is null or blank print nothing. Without it, a
        /// null trace fails on ToString and the catch prints the reason instead.
        /// </summary>
        private static void PrintThreadStack(Utils.PluginScope info, bool skipEmpty)
        {
            try
            {
                StackTrace stackTrace = GetStackTrace(info.ManagedThread);
                if (skipEmpty && stackTrace == null)
                    return;

                string stackInfo = stackTrace.ToString();
                if (skipEmpty && string.IsNullOrWhiteSpace(stackInfo))
                    return;

                // Info is null if no sample has run yet; it is created here.
                if (info.Info == null)
                    info.Info = new ThreadTimes();
                // Dividing by 10000f keeps the fraction, so 12,345 units prints as 1.2345ms.
                float ms = (((ThreadTimes)info.Info).TimerKernelTime + ((ThreadTimes)info.Info).TimerUserTime) / 10000f;
                System.Console.WriteLine("{0} {1} \"{2}\" {3} {4} {5} {6} {7}ms {8}",
                    info.ManagedThread.ManagedThreadId,
                    info.NativeId,
                    info.ManagedThread.Name ?? (info.DebugName == null ? "<No Name>" : "[" + info.DebugName + "]"),
                    info.ManagedThread.IsAlive ? "Alive" : "DEAD",
                    info.ManagedThread.IsAlive ? info.ManagedThread.Priority.ToString() : "",
                    info.ManagedThread.IsThreadPoolThread ? "Threadpool" : "",
                    info.ManagedThread.IsAlive ? info.ManagedThread.GetApartmentState().ToString() : "",
                    ms,
                    info.ManagedThread.ThreadState);

                System.Console.WriteLine("{0}", stackInfo);
            }
            catch (Exception e)
            {
                System.Console.WriteLine("   Cannot get stack trace because {0}", e.Message);
                System.Console.WriteLine();
            }
        }

        /// <summary>
        /// With the running flag, only threads IsRunning reports as running are dumped, and empty
        /// traces are skipped.
        /// </summary>
        private static void StackDump(CommandTree context)
        {
            bool running = context.CleanForm("running");
            List<Utils.PluginScope> tpe = Utils.ConfigService.UncheckActivity();
            foreach (Utils.PluginScope eInfo in tpe)
            {
                if (!running || IsRunning(eInfo.ManagedThread))
                    PrintThreadStack(eInfo, running);
            }
        }

        /// <summary>
        /// Looks up the thread by managed id in the current thread list and prints its stack, or
        /// prints a message when no thread has that id.
        /// </summary>
        private static void ShowThread(CommandTree context)
        {
            int id;
            context.ViewOptions("ID", out id);
            List<Utils.PluginScope> tpe = Utils.ConfigService.UncheckActivity();
            Utils.PluginScope eInfo = tpe.Find(s => s.ManagedThread.ManagedThreadId == id);
            if (eInfo == null)
            {
                System.Console.WriteLine("Cannot find thread with ID {0}", id);
                return;
            }

            PrintThreadStack(eInfo, false);
        }

        /// <summary>
        /// Dumps the stack of every known thread without filtering; GetStackTrace suspends each
        /// thread briefly in turn.
        /// </summary>
        public static void SplitTreeNode()
        {
            List<Utils.PluginScope> tpe = Utils.ConfigService.UncheckActivity();
            foreach (Utils.PluginScope eInfo in tpe)
            {
                PrintThreadStack(eInfo, false);
            }
        }

        /// <summary>
        /// Uses the same last-sample CPU formula as the other methods; Info must already hold a
        /// ThreadTimes, because a null value would throw here.
        /// </summary>
        private static long GetMsUsed(Utils.PluginScope info)
        {
            return (((ThreadTimes)info.Info).TimerKernelTime + ((ThreadTimes)info.Info).TimerUserTime) / 10000;
        }
    }
}
