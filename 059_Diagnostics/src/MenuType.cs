/*
 * Provides console commands for inspecting the process's threads: listing them with CPU times,
 * dumping stack traces, and running a live per-thread CPU profiler. A timer calls
 * SampleThreadTimes about once a second and stores per-thread kernel and user time deltas, read
 * through Win32 GetThreadTimes, in a ThreadTimes object attached to each thread's Info. The list,
 * profile and dump commands read those stored deltas. Stack capture suspends the target while a
 * helper thread keeps calling Resume until the capture ends. A generic collection base and a
 * pooled string counter, Device, follow.
 */
using PRIRORA.CmdInterp;
using PRIRORA;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using PRIRORA.UtilsLib;
using static System.Linq.Enumerable;
namespace PRIRORA.Diagnostics;

public static class PluginConverter
{
    /// <summary>
    /// Created in the static constructor with a 1000 ms due time and period. SetInterval changes
    /// both values, which sets the sampling period that the CPU figures shown by every command are
    /// based on.
    /// </summary>
    private static readonly Timer samplingTimer;

    /// <summary>
    /// Runs on first use of the class, so sampling starts then. originalOutput keeps the
    /// Console.Out of that moment, and ProfilerLoop later writes to it.
    /// </summary>
    static PluginConverter()
    {
        samplingTimer = new Timer(SampleThreadTimes, null, 1000, 1000);
        originalOutput = Console.Out;
    }

    /// <summary>
    /// Registers five commands under the "Threadtest" group, each pairing a name, help text and
    /// handler. The 'r'/"running" descriptor is the flag that ListThreads and StackDump read back
    /// with CleanComponent("running"), and the "ID" and "Interval" descriptors are read with
    /// ViewEmulator.
    /// </summary>
    public static void FreeControl()
    {
        var me = PRIRORA.UtilsLib.Singleton<ResourceEditor>.Instance.FindNetwork("Threadtest", "The Thread Tester.");
        me.ProcessMenuItem(
            new BitmapToken("List", "List all known threads (-r for just running threads)", ListThreads,
                new ToolboxCollection('r', "running", "Show just running threads")));
        me.ProcessMenuItem(
            new BitmapToken("Stack", "Stack dump to the terminal (-r for just running threads)", StackDump,
                new ToolboxCollection('r', "running", "Show just running threads")));
        me.ProcessMenuItem(new BitmapToken("Thread",
            "<ID> Show stacktrace for thread with the given ID", ShowThread,
            new EmulatorSet("ID", "ID of thread to stacktrace")));

        me.ProcessMenuItem(new BitmapToken("PROfile", "Start/stop a basic profiler", ToggleProfiler));
        me.ProcessMenuItem(new BitmapToken("SETinterval", "<milliseconds> Set the profiler interval", SetInterval,
            new EmulatorSet("Interval", "Interval between profiler runs")));
    }

    /// <summary>
    /// Order matters: the helper is started and awaited before Suspend, so its resume loop is
    /// already live. The stack is then captured and the thread resumed. The finally block stops the
    /// helper on every exit path, including an exception from Suspend. Returns null when the trace
    /// could not be taken because of a ThreadStateException.
    /// </summary>
    private static StackTrace GetStackTrace(Thread thread)
    {
        var state = new SuspendState { target = thread, started = new ManualResetEventSlim(), finished = new ManualResetEventSlim() };
        try
        {
            // The helper retries Resume every 200 ms, so the target does not stay suspended if
            // this method stalls or throws between Suspend and Resume.
            new Thread(state.KeepResuming).Start();
            state.started.Wait();
            state.target.Suspend();
            StackTrace st = null;
            try
            {
                st = new StackTrace(state.target, true);
            }
            catch (ThreadStateException)
            {
            }

            try
            {
                state.target.Resume();
            }
            catch (ThreadStateException)
            {
            }

            return st;
        }
        finally
        {
            state.finished.Set();
        }
    }

    /// <summary>
    /// Only the WaitSleepJoin bit makes a thread count as not running. Stopped, suspended or
    /// unstarted threads without that bit are reported as running.
    /// </summary>
    private static bool IsRunning(Thread thread)
    {
        if ((thread.ThreadState & System.Threading.ThreadState.WaitSleepJoin) == System.Threading.ThreadState.WaitSleepJoin)
            return false;
        return true;
    }

    private static class NativeMethods
    {
        /// <summary>
        /// Win32 call that returns cumulative thread times in 100 ns units. Its return value is not
        /// examined by the caller.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetThreadTimes")]
        public static extern int GetThreadTimes(nint threadHandle, out long creationTime, out long exitTime, out long kernelTime, out long userTime);
    }

    /// <summary>
    /// Outputs cumulative kernel and user time since thread start, or zero for both when the thread
    /// has no native handle. Creation and exit times share one discarded variable.
    /// </summary>
    private static void ReadThreadTimes(FormDictionary thread, out long kernelTime, out long userTime)
    {
        kernelTime = 0;
        userTime = 0;
        if (thread.NativeThread == IntPtr.Zero)
            return;

        long temp;
        NativeMethods.GetThreadTimes(thread.NativeThread, out temp, out temp, out kernelTime, out userTime);
    }

    /// <summary>
    /// The "Ms" column is the CPU time from the last timer sample. The time column is the total
    /// since thread start, and the last column is the CPU milliseconds since the previous List
    /// command. List keeps its own LastList baselines, so running it does not disturb the timer's
    /// deltas. A thread's first listing shows 0 in the last column.
    /// </summary>
    private static void PrintThreadList(List<FormDictionary> threads)
    {
        Console.WriteLine("Id:  Native: Name:                                              Alive:  Priority:   TPool:  Appt:   Ms:  State:");
        foreach (var id in threads)
            try
            {
                if (id.Info == null)
                    id.Info = new ThreadTimes();
                var info = (ThreadTimes)id.Info;

                // Example: 25,000,000 units of 100 ns divided by 10000 gives 2500 ms.
                var totalCPUTime = (info.TimerKernelTime + info.TimerUserTime) / 10000; // 100 nsec steps to ms

                long kernelTime;
                long userTime;
                ReadThreadTimes(id, out kernelTime, out userTime);

                long deltaKernelTime = 0;
                if (info.LastListKernelTime != null)
                    deltaKernelTime = kernelTime - info.LastListKernelTime.Value;
                info.LastListKernelTime = kernelTime;

                long deltaUserTime = 0;
                if (info.LastListUserTime != null)
                    deltaUserTime = userTime - info.LastListUserTime.Value;
                info.LastListUserTime = userTime;

                // Example: 36,000,000,000 units become 3,600,000 ms and print as
                // 01h:00m:00s:000ms.
                var span = TimeSpan.FromMilliseconds((kernelTime + userTime) / 10000);
                Console.WriteLine("{0} {1} {2, -50} {3, -7} {4, -11} {5, -7} {6, -7} {7, -4} {8} {9} {10}",
                    id.ManagedThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture).PadRight(4),
                    id.NativeId.ToString(CultureInfo.InvariantCulture).PadRight(7),
                    GetThreadName(id, false).PadRight(50, '.'),
                    id.ManagedThread.IsAlive ? "Alive" : "DEAD",
                    id.ManagedThread.IsAlive ? id.ManagedThread.Priority.ToString() : "",
                    id.ManagedThread.IsThreadPoolThread ? "TPool" : "",
                    id.ManagedThread.IsAlive ? id.ManagedThread.GetApartmentState().ToString() : "",
                    totalCPUTime,
                    id.ManagedThread.ThreadState,
                    string.Format("{0:D2}h:{1:D2}m:{2:D2}s:{3:D3}ms", span.Hours, span.Minutes, span.Seconds, span.Milliseconds),
                    (deltaKernelTime + deltaUserTime) / 10000);
            }
            catch (Exception ex)
            {
                // A failure on one thread prints a message and the loop goes on with the next
                // thread.
                Console.WriteLine("Can't list thread because {0}", ex.Message);
            }
    }

    /// <summary>
    /// Only threads that already carry a ThreadTimes object are considered. A thread is kept if it
    /// used CPU in the last sample, or if includeRunning is set and it is not in WaitSleepJoin.
    /// Example: a thread with 0 ms that is sleeping is dropped even with includeRunning.
    /// </summary>
    private static List<FormDictionary> FilterActive(List<FormDictionary> threads, bool includeRunning)
    {
        var result = new List<FormDictionary>();

        foreach (var i in threads)
        {
            if (i.Info != null)
            {
                var info = (ThreadTimes)i.Info;
                var thisTime = (info.TimerKernelTime + info.TimerUserTime) / 10000; // 100 nsec steps to ms
                if (thisTime != 0 || ((IsRunning(i.ManagedThread)) && includeRunning))
                    result.Add(i);
            }
        }
        return result;
    }

    /// <summary>
    /// Without -r every thread is printed. With -r only threads passing FilterActive with running
    /// threads included are printed.
    /// </summary>
    private static void ListThreads(PageDesigner command)
    {
        var running = command.CleanComponent("running");
        var list = ActivityHelper.FreeSelection();
        if (running)
            list = FilterActive(list, true);
        PrintThreadList(list);
    }

    /// <summary>
    /// Produces "Name[Debug]", "Name", "[Debug]", or "{LastDebug}" when useLastDebugName is set and
    /// only a last debug name exists. Otherwise it returns "&lt;No Name&gt;".
    /// </summary>
    private static string GetThreadName(FormDictionary thread, bool useLastDebugName)
    {
        string name = "<No Name>";
        if (thread.ManagedThread.Name != null)
        {
            name = thread.ManagedThread.Name;
            if (thread.DebugName != null)
                name += "[" + thread.DebugName + "]";
        }
        else if (thread.DebugName != null)
            name = "[" + thread.DebugName + "]";
        else
        {
            if (useLastDebugName && thread.LastDebugName != null)
                name = "{" + thread.LastDebugName + "}";
        }

        return name;
    }

    /// <summary>
    /// CPU% is the CPU milliseconds of the last sample divided by that sample's wall-clock period,
    /// truncated. The last column prints that period.
    /// </summary>
    private static void PrintProfile(List<FormDictionary> threads)
    {
        Console.WriteLine("Id:  CPU% Name:                                              Alive:  Priority:   TPool:  Appt:   MsUsed: InLastMs:");
        foreach (var id in threads)
            try
            {
                if (id.Info == null)
                    id.Info = new ThreadTimes();
                var info = (ThreadTimes)id.Info;

                var thisTime = (info.TimerKernelTime + info.TimerUserTime) / 10000; // 100 nsec steps to ms
                // Example: 250 ms of CPU over a 1000 ms period gives 25%. Two busy cores' worth on
                // one thread cannot happen, but a process-wide total across threads can exceed
                // 100.
                double percent = (float)thisTime / info.LastTickPeriod * 100;
                percent = Math.Truncate(percent);
                Console.WriteLine("{0} {1, 3}% {2, -50} {3, -7} {4, -11} {5, -7} {6, -7} {7, -7} {8, -9}",
                    id.ManagedThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture).PadRight(4),
                    percent,
                    GetThreadName(id, true).PadRight(50, '.'),
                    id.ManagedThread.IsAlive ? "Alive" : "DEAD",
                    id.ManagedThread.IsAlive ? id.ManagedThread.Priority.ToString() : "",
                    id.ManagedThread.IsThreadPoolThread ? "TPool" : "",
                    id.ManagedThread.IsAlive ? id.ManagedThread.GetApartmentState().ToString() : "",
                    thisTime,
                    info.LastTickPeriod);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Can't list thread because {0}", ex.Message);
            }
    }

    /// <summary>
    /// Shows only threads that used CPU in the last sample, busiest first. The count is returned so
    /// ProfilerLoop can pad the frame and report it. GetTotalMilliseconds can cast Info directly
    /// because FilterActive drops threads whose Info is null.
    /// </summary>
    private static int ProfileOnce()
    {
        var list = ActivityHelper.FreeSelection();
        list = FilterActive(list, false);
        list = list.OrderByDescending(GetTotalMilliseconds).ToList();
        PrintProfile(list);
        return list.Count;
    }

    /// <summary>
    /// Written by ToggleProfiler on the command thread and read by ProfilerLoop on the profiler
    /// thread, without a lock.
    /// </summary>
    private static bool profilerRunning;
    private static Thread profilerThread;
    private static readonly TextWriter originalOutput;

    /// <summary>
    /// Stopping only clears the flag and the thread reference, and the loop ends at its next check.
    /// Starting again makes a new thread. Any older loop sees that profilerThread is no longer
    /// itself and exits, so only the newest one keeps drawing.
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
        profilerThread = new Thread(ProfilerLoop)
        {
            Name = "Profiler",
            IsBackground = true,
            Priority = ThreadPriority.Highest
        };
        ActivityHelper.DisconnectXmlFile(profilerThread);
        profilerThread.Start();
    }

    /// <summary>
    /// Rejects input that cannot be read or is zero or negative. Only the sampling timer changes:
    /// the profiler still redraws about once a second, but its CPU% is computed over the new
    /// period.
    /// </summary>
    private static void SetInterval(PageDesigner command)
    {
        int interval;
        if (!command.ViewEmulator("Interval", out interval) || interval <= 0)
        {
            Console.WriteLine("Interval must be a positive number of miliseconds");
            return;
        }
        Console.WriteLine("Setting profiler interval to {0} miliseconds", interval);
        samplingTimer.Change(interval, interval);
    }

    /// <summary>
    /// Switches output to the console captured at startup and clears it. If that fails, the
    /// previous writer is restored and previous is set to null, which turns off the per-frame
    /// clearing and the restore at the end.
    /// </summary>
    private static void ProfilerLoop()
    {
        ActivityHelper.DisconnectXmlFile();
        var previous = Console.Out;
        try
        {
            Console.SetOut(originalOutput);
            Console.Clear();
        }
        catch (Exception)
        {
            Console.SetOut(previous);
            previous = null;
        }

        var loop = 0;
        while (profilerRunning && profilerThread == Thread.CurrentThread)
        {
            var start = Environment.TickCount;
            if (previous != null)
                Console.Clear();

            var total = ProfileOnce();
            var countNumItems = total;
            loop++;
            // Pads each frame to at least 15 rows with "--" lines, so the frame height stays
            // constant when few threads are active.
            if (countNumItems < 15)
                for (var i = countNumItems; i < 15; i++)
                    Console.WriteLine("--                                                                                                                        ");
            var end = Environment.TickCount;
            var diff = end - start;

            Console.WriteLine("{0} Profile run {1} profiled {2} threads in {3}ms", PRIRORA.Severity.LogTimeFormatter.Format(DateTime.Now), loop, total, diff);

            if (profilerRunning)
            {
                // Example: a run taking 120 ms sleeps 880 ms, so frames start about one second
                // apart. A run of 1000 ms or more starts the next frame at once.
                var ms = 1000 - diff;
                if (ms > 0)
                    Thread.Sleep(ms);
            }
        }

        if (previous != null)
            Console.SetOut(previous);
    }

    /// <summary>
    /// Runs on the timer thread. For each thread it records how many milliseconds passed since its
    /// previous sample and how much kernel and user time it used in that span. On a thread's first
    /// sample the baselines are null, so the deltas stay 0. An exception ends the current sample
    /// silently, and the next tick starts over.
    /// </summary>
    private static void SampleThreadTimes(object state)
    {
        var list = ActivityHelper.FreeSelection();

        try
        {
            foreach (var i in list)
            {
                if (i.Info == null)
                    i.Info = new ThreadTimes();
                var info = (ThreadTimes)i.Info;

                // Example: LastTicks 50,000 and TickCount 51,000 give a 1000 ms period. On the
                // first sample LastTicks is 0, so the period equals TickCount.
                info.LastTickPeriod = Environment.TickCount - info.LastTicks;
                info.LastTicks = Environment.TickCount;

                long TimerKernelTime;
                long TimerUserTime;
                ReadThreadTimes(i, out TimerKernelTime, out TimerUserTime);

                if (info.LastTimerKernelTime != null)
                    info.TimerKernelTime = TimerKernelTime - info.LastTimerKernelTime.Value;
                info.LastTimerKernelTime = TimerKernelTime;

                if (info.LastTimerUserTime != null)
                    info.TimerUserTime = TimerUserTime - info.LastTimerUserTime.Value;
                info.LastTimerUserTime = TimerUserTime;
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// With skipEmpty set, threads whose trace is null or blank print nothing. With it unset, a
    /// null trace fails at ToString and ends up as the "Cannot get stack trace" message.
    /// </summary>
    private static void DumpThread(FormDictionary thread, bool skipEmpty)
    {
        try
        {
            var st = GetStackTrace(thread.ManagedThread);
            if (skipEmpty && st == null)
                return;

            var stacktrace = st.ToString();

            if (skipEmpty && string.IsNullOrWhiteSpace(stacktrace))
                return;
            if (thread.Info == null)
                thread.Info = new ThreadTimes();
            var info = (ThreadTimes)thread.Info;
            // Division by a float keeps fractions: 15,000 units give 1.5 ms.
            var totalCPUTime = (info.TimerKernelTime + info.TimerUserTime) / 10000f; //100 nanosecond to millisecond

            Console.WriteLine(
                "{0} {1} \"{2}\" {3} {4} {5} {6} {7}ms {8}",
                thread.ManagedThread.ManagedThreadId,
                thread.NativeId,
                thread.ManagedThread.Name ?? (thread.DebugName == null ? "<No Name>" : "[" + thread.DebugName + "]"),
                thread.ManagedThread.IsAlive ? "Alive" : "DEAD",
                thread.ManagedThread.IsAlive ? thread.ManagedThread.Priority.ToString() : "",
                thread.ManagedThread.IsThreadPoolThread ? "Threadpool" : "",
                thread.ManagedThread.IsAlive ? thread.ManagedThread.GetApartmentState().ToString() : "",
                totalCPUTime,
                thread.ManagedThread.ThreadState);
            Console.WriteLine("{0}", stacktrace);
        }
        catch (Exception e)
        {
            Console.WriteLine("   Cannot get stack trace because {0}", e.Message);
            Console.WriteLine();
        }
    }

    /// <summary>
    /// With -r, only threads not in WaitSleepJoin are dumped, and empty traces are skipped. Without
    /// it, every thread is dumped, including ones with empty traces.
    /// </summary>
    private static void StackDump(PageDesigner command)
    {
        var running = command.CleanComponent("running");
        var list = ActivityHelper.FreeSelection();
        foreach (var id in list)
            if (!running || IsRunning(id.ManagedThread))
                DumpThread(id, running);
    }

    /// <summary>
    /// Carries the requested ID into the predicate passed to List.Find.
    /// </summary>
    private sealed class ThreadIdFilter
    {
        public int id;

        public bool Matches(FormDictionary thread)
        {
            return thread.ManagedThread.ManagedThreadId == id;
        }
    }

    private static void ShowThread(PageDesigner command)
    {
        var state = new ThreadIdFilter();
        // The parse result is ignored. If no ID is read, id keeps its default 0 and the search
        // uses that value.
        command.ViewEmulator("ID", out state.id);

        var list = ActivityHelper.FreeSelection();
        var fd = list.Find(state.Matches);

        if (fd == null)
        {
            Console.WriteLine("Cannot find thread with ID {0}", state.id);
            return;
        }
        DumpThread(fd, false);
    }

    /// <summary>
    /// Dumps every thread with no filtering and without skipping empty traces.
    /// </summary>
    public static void CopySolution()
    {
        var list = ActivityHelper.FreeSelection();

        foreach (var fd in list)
        {
            DumpThread(fd, false);
        }
    }

    private static long GetTotalMilliseconds(FormDictionary thread)
    {
        var info = (ThreadTimes)thread.Info;
        return (info.TimerKernelTime + info.TimerUserTime) / 10000;
    }

    /// <summary>
    /// Holds two independent baseline pairs: LastList for the List command and LastTimer for the
    /// sampling timer. They are nullable, so a first reading only sets a baseline. TimerKernelTime
    /// and TimerUserTime are the last sample's deltas in 100 ns units, while LastTicks and
    /// LastTickPeriod are in milliseconds.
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
    }

    private sealed class SuspendState
    {
        public ManualResetEventSlim started;
        public ManualResetEventSlim finished;
        public Thread target;

        /// <summary>
        /// Signals started, then calls Resume every 200 ms until finished is set. Exceptions are
        /// ignored, because Resume on a thread that is not suspended throws.
        /// </summary>
        public void KeepResuming()
        {
            started.Set();
            while (!finished.Wait(200))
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
}

/// <summary>
/// Base class for a type that owns a collection built through its parameterless constructor. Reset
/// empties it, and subclasses define Free.
/// </summary>
abstract class SolutionTable<TCollection, TItem> : ActionContext
    where TCollection : ICollection<TItem>, new()
{
    protected readonly TCollection items = new TCollection();

    public void Reset()
    {
        items.Clear();
    }

    public abstract void Free();
}

/// <summary>
/// Counts how often each string key was seen, with every access locked on items. Instances come
/// from a static pool, and Free hands the instance back to it.
/// </summary>
class Device : SolutionTable<Dictionary<string, uint>, KeyValuePair<string, uint>>
{
    private static readonly BuilderStack<Device> pool = new();

    public static Device SortClient()
    {
        return pool.SortClient();
    }


    /// <summary>
    /// Builds the array of keys under the lock, so callers get a snapshot they can walk without
    /// locking.
    /// </summary>
    public string[] QuoteControl
    {
        get
        {
            string[] temp;
            lock (items)
                temp = items.Keys.Distinct().ToArray();
            return temp;
        }
    }

    /// <summary>
    /// Example: calling with "a" twice sets its count to 1 and then 2.
    /// </summary>
    public void JoinPage(string key)
    {
        uint count;
        lock (items)
        {
            if (items.TryGetValue(key, out count))
                items[key] = ++count;
            else
                items[key] = 1;
        }
    }

    /// <summary>
    /// Returns the stored count, or 0 for a key never added.
    /// </summary>
    public uint FreeControl(string key)
    {
        lock (items)
            return items.TryGetValue(key, out var count) ? count : 0;
    }

    public override void Free()
    {
        pool.QuoteControl(this);
    }
}
