/*
 * Provides console commands for inspecting the process's threads: listing them with CPU times,
 * dumping stack traces, showing a profiler view that refreshes about once a second, and watching
 * for deep stacks. A timer started in the static constructor samples each thread's kernel and user
 * time through the Windows GetThreadTimes call. It stores the per-period deltas in a ThreadTiming
 * object kept in each ReferenceLayout's Info, which the list, profile and depth code read and
 * create when missing. Stack traces are taken by suspending the target while a helper thread calls
 * Resume every 200 ms until capture finishes. The profiler and depth watcher run on background
 * threads that stop once their running flag is cleared or their thread field no longer points at
 * them. LineSet, a separate pooled class, keeps locked per-key counts of strings.
 */
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using PRIRORA.Severity;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Holds all thread-diagnostic state in static fields, so the commands, the sampling timer and
    /// the two watcher threads share one set of flags and one depth limit.
    /// </summary>
    public static class DeploymentTable
    {
        /// <summary>
        /// Frame count above which the depth watcher reports a stack; maxDepth returns to this
        /// value whenever the watcher is stopped.
        /// </summary>
        private const int DefaultMaxDepth = 100;

        /// <summary>
        /// Fires SampleThreadTimes from type initialisation onward, whether or not the profiler
        /// runs; SetInterval changes its period, which is also the window behind every per-period
        /// CPU figure.
        /// </summary>
        private static readonly Timer sampleTimer;

        /// <summary>
        /// Current profiler thread; ProfilerLoop keeps going only while this still refers to
        /// itself, so clearing or replacing it ends an older loop on its next check.
        /// </summary>
        private static Thread profilerThread;

        /// <summary>
        /// Same ownership rule as profilerThread, checked by DepthWatcherLoop on each sweep.
        /// </summary>
        private static Thread depthWatcherThread;

        private static bool profilerRunning;

        private static bool depthWatcherRunning;

        /// <summary>
        /// Frame limit for the depth watcher; taken from the "depth" option when starting and reset
        /// to the default on stop.
        /// </summary>
        private static int maxDepth;

        /// <summary>
        /// Console writer captured at type initialisation; the profiler writes through it even if
        /// Console.Out has been redirected since.
        /// </summary>
        private static readonly TextWriter originalOut;

        /// <summary>
        /// Sets the default depth, starts sampling with a one-second due time and period, and
        /// records the console writer that the profiler later switches to.
        /// </summary>
        static DeploymentTable()
        {
            DeploymentTable.maxDepth = DeploymentTable.DefaultMaxDepth;
            DeploymentTable.sampleTimer = new Timer(new TimerCallback(DeploymentTable.SampleThreadTimes), null, 1000, 1000);
            DeploymentTable.originalOut = System.Console.Out;
        }

        /// <summary>
        /// Registers the Threadtest commands on the module returned by FormatDockingPane; each
        /// PartitionTree pairs a command name and help text with its handler and options, such as
        /// the 'r' and 'c' flags that ListCommand reads back by their long names.
        /// </summary>
        public static void OpenProject()
        {
            EmulatorProvider module = Singleton<AddinEventArgs>.Instance.FormatDockingPane("Threadtest", "The Thread Tester.");
            module.RebuildDialog(new PartitionTree("List", "List all known threads (-r for just running threads)", new ConfigProvider(DeploymentTable.ListCommand), new ResourceSite[]
            {
                new PluginScope('r', "running", "Show just running threads", new object[0]),
                new PluginScope('c', "ctime", "Show in cumulative time order", new object[0])
            }));
            module.RebuildDialog(new PartitionTree("Stack", "Stack dump to the terminal (-r for just running threads)", new ConfigProvider(DeploymentTable.StackCommand), new ResourceSite[]
            {
                new PluginScope('r', "running", "Show just running threads", new object[0])
            }));
            module.RebuildDialog(new PartitionTree("Thread", "<ID> Show stack trace for thread with the given ID", new ConfigProvider(DeploymentTable.ThreadCommand), new ResourceSite[]
            {
                new Project("ID", "ID of thread to stack trace", new object[0])
            }));
            // Profile takes no options, so it is wired through ActionTree to a parameterless
            // toggle instead of a ConfigProvider handler.
            module.RebuildDialog(new PartitionTree("PROfile", "Start/stop a basic profiler", new ActionTree(DeploymentTable.ToggleProfiler)));
            module.RebuildDialog(new PartitionTree("DepthWatcher", "Start/stop stack depth watcher", new ConfigProvider(DeploymentTable.ToggleDepthWatcher), new ResourceSite[]
            {
                new DriveList("depth", "Max depth before we warn", new object[0])
            }));
            module.RebuildDialog(new PartitionTree("SETinterval", "<milliseconds> Set the profiler interval", new ConfigProvider(DeploymentTable.SetInterval), new ResourceSite[]
            {
                new Project("Interval", "Interval between profiler runs", new object[0])
            }));
        }

        /// <summary>
        /// Once started it signals the caller, then every 200 ms until done is set it calls Resume
        /// on the target, discarding any exception such as when the thread is not suspended. A
        /// capture that takes longer than 200 ms therefore has its target resumed under it.
        /// </summary>
        private static void ResumeUntilDone(Thread thread, ManualResetEventSlim started, ManualResetEventSlim done)
        {
            started.Set();
            while (!done.Wait(200))
            {
                try
                {
                    thread.Resume();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Suspends the thread just long enough to build a StackTrace with file and line info,
        /// returning null when the thread's state rejects the capture. The helper is started and
        /// confirmed running before Suspend, and done is set in finally so the helper exits even if
        /// Suspend or the capture throws.
        /// </summary>
        private static StackTrace CaptureStackTrace(Thread thread)
        {
            ManualResetEventSlim started = new ManualResetEventSlim();
            ManualResetEventSlim done = new ManualResetEventSlim();
            StackTrace result;
            try
            {
                new Thread(() => DeploymentTable.ResumeUntilDone(thread, started, done)).Start();
                started.Wait();
                // StackTrace(Thread, bool) needs the target suspended; if Suspend throws, for
                // example on a thread that is not alive, the exception passes through to
                // PrintStack.
                thread.Suspend();
                StackTrace stackTrace = null;
                try
                {
                    stackTrace = new StackTrace(thread, true);
                }
                catch (ThreadStateException)
                {
                }
                // The helper may already have resumed the thread, in which case this Resume throws
                // ThreadStateException and is ignored.
                try
                {
                    thread.Resume();
                }
                catch (ThreadStateException)
                {
                }
                result = stackTrace;
            }
            finally
            {
                done.Set();
            }
            return result;
        }

        /// <summary>
        /// Treats a thread as running whenever its state lacks the WaitSleepJoin flag, so
        /// suspended, unstarted or stopped threads also pass.
        /// </summary>
        private static bool IsRunning(Thread thread)
        {
            return (thread.ThreadState & System.Threading.ThreadState.WaitSleepJoin) != System.Threading.ThreadState.WaitSleepJoin;
        }

        /// <summary>
        /// Reads cumulative kernel and user CPU time in 100-nanosecond units; both stay 0 when the
        /// native handle is zero, and the creation and exit times are discarded into one variable.
        /// </summary>
        private static void GetThreadTimes(ReferenceLayout thread, out long kernelTime, out long userTime)
        {
            kernelTime = 0L;
            userTime = 0L;
            if (thread.NativeThread.ToInt64() == 0L)
            {
                return;
            }
            long unused;
            DeploymentTable.NativeMethods.GetThreadTimes(thread.NativeThread, out unused, out unused, out kernelTime, out userTime);
        }

        /// <summary>
        /// Prints one row per thread: CPU ms in the last timer period, total CPU as h:m:s:ms, and
        /// CPU ms since this method last listed that thread, tracked through the LastList fields
        /// apart from the timer's baselines. A failure on one thread prints a message and moves on.
        /// </summary>
        private static void PrintThreadList(List<ReferenceLayout> threads)
        {
            System.Console.WriteLine("Id: Native: Name:                                                                Alive:  Priority:   TPool:  Appt:    Ms:  h:m:s:ms        Ms:  State:");
            foreach (ReferenceLayout current in threads)
            {
                try
                {
                    if (current.Info == null)
                    {
                        current.Info = new DeploymentTable.ThreadTiming();
                    }
                    // Dividing 100-ns units by 10,000 gives milliseconds; for example a timer
                    // delta of 2,500,000 units shows as 250.
                    long usedMilliseconds = (((DeploymentTable.ThreadTiming)current.Info).TimerKernelTime + ((DeploymentTable.ThreadTiming)current.Info).TimerUserTime) / 10000L;
                    long kernelTime;
                    long userTime;
                    DeploymentTable.GetThreadTimes(current, out kernelTime, out userTime);
                    long kernelDelta = 0L;
                    // The first listing of a thread has no baseline, so its since-last-list column
                    // is 0; the new baseline is stored for the next call.
                    if (((DeploymentTable.ThreadTiming)current.Info).LastListKernelTime.HasValue)
                    {
                        kernelDelta = kernelTime - ((DeploymentTable.ThreadTiming)current.Info).LastListKernelTime.Value;
                    }
                    ((DeploymentTable.ThreadTiming)current.Info).LastListKernelTime = new long?(kernelTime);
                    long userDelta = 0L;
                    if (((DeploymentTable.ThreadTiming)current.Info).LastListUserTime.HasValue)
                    {
                        userDelta = userTime - ((DeploymentTable.ThreadTiming)current.Info).LastListUserTime.Value;
                    }
                    ((DeploymentTable.ThreadTiming)current.Info).LastListUserTime = new long?(userTime);
                    // Integer division drops sub-millisecond parts before formatting, e.g.
                    // 37,254,000 units becomes 3725 ms and prints as " 00:00:03:725";
                    // TimeSpan.Hours leaves out whole days.
                    TimeSpan timeSpan = TimeSpan.FromMilliseconds((double)((kernelTime + userTime) / 10000L));
                    System.Console.WriteLine("{0,3} {1} {2, -50} {3, -7} {4, -11} {5, -7} {6, -7} {7,4} {8} {9,6}  {10}", new object[]
                    {
                        current.ManagedThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture),
                        current.NativeId.ToString(CultureInfo.InvariantCulture).PadLeft(7),
                        DeploymentTable.GetDisplayName(current, false).PadRight(68, '.'),
                        current.ManagedThread.IsAlive ? "Alive" : "DEAD",
                        current.ManagedThread.IsAlive ? current.ManagedThread.Priority.ToString() : "",
                        current.ManagedThread.IsThreadPoolThread ? "TPool" : "",
                        current.ManagedThread.IsAlive ? current.ManagedThread.GetApartmentState().ToString() : "",
                        usedMilliseconds,
                        string.Format(" {0:D2}:{1:D2}:{2:D2}:{3:D3}", new object[]
                        {
                            timeSpan.Hours,
                            timeSpan.Minutes,
                            timeSpan.Seconds,
                            timeSpan.Milliseconds
                        }),
                        (kernelDelta + userDelta) / 10000L,
                        current.ManagedThread.ThreadState
                    });
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("Can't list thread because {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Keeps threads that have timing info and used at least 1 ms in the last timer period,
        /// plus, when includeRunning is set, threads IsRunning accepts. A thread whose Info is
        /// still null is dropped even if running, which lets callers cast Info afterwards; 9,999
        /// units rounds down to 0 ms and counts as idle.
        /// </summary>
        private static List<ReferenceLayout> FilterBusy(List<ReferenceLayout> threads, bool includeRunning)
        {
            List<ReferenceLayout> list = new List<ReferenceLayout>();
            foreach (ReferenceLayout current in threads)
            {
                if (current.Info != null && ((((DeploymentTable.ThreadTiming)current.Info).TimerKernelTime + ((DeploymentTable.ThreadTiming)current.Info).TimerUserTime) / 10000L != 0L || (DeploymentTable.IsRunning(current.ManagedThread) & includeRunning)))
                {
                    list.Add(current);
                }
            }
            return list;
        }

        /// <summary>
        /// Sorts first and filters second, since FilterBusy keeps the input order.
        /// </summary>
        private static void ListCommand(PRIRORA.CmdInterp.StubLoader command)
        {
            bool runningOnly = command.ViewTeltanex("running");
            bool byTime = command.ViewTeltanex("ctime");
            List<ReferenceLayout> list = DirectoryConverter.ToggleDrive();
            // The ctime order uses live cumulative CPU time read fresh for each thread, not the
            // per-period figures.
            if (byTime)
            {
                list = list.OrderByDescending(thread =>
                {
                    long kernelTime;
                    long userTime;
                    DeploymentTable.GetThreadTimes(thread, out kernelTime, out userTime);
                    return kernelTime + userTime;
                }).ToList<ReferenceLayout>();
            }
            else
            {
                list = list.OrderBy(thread => thread.ManagedThread.ManagedThreadId).ToList<ReferenceLayout>();
            }
            if (runningOnly)
            {
                // Keeps threads that used CPU in the last timer period and threads now running.
                list = DeploymentTable.FilterBusy(list, true);
            }
            DeploymentTable.PrintThreadList(list);
        }

        /// <summary>
        /// Chooses the label: Name plus "[DebugName]" when both exist, e.g. "Worker[io]";
        /// "[DebugName]" alone without a Name; otherwise "{LastDebugName}" only when
        /// includeLastDebugName is true, else "&lt;No Name&gt;". A Name without DebugName is
        /// returned as is.
        /// </summary>
        private static string GetDisplayName(ReferenceLayout thread, bool includeLastDebugName)
        {
            string text = "<No Name>";
            if (thread.ManagedThread.Name != null)
            {
                text = thread.ManagedThread.Name;
                if (thread.DebugName != null)
                {
                    text = text + "[" + thread.DebugName + "]";
                }
            }
            else
            {
                if (thread.DebugName != null)
                {
                    text = "[" + thread.DebugName + "]";
                }
                else
                {
                    if (includeLastDebugName && thread.LastDebugName != null)
                    {
                        text = "{" + thread.LastDebugName + "}";
                    }
                }
            }
            return text;
        }

        /// <summary>
        /// CPU% is the thread's CPU ms in the last timer period over that period's length in ms,
        /// e.g. 250 over 1000 gives 25, truncated toward zero.
        /// </summary>
        private static void PrintProfile(List<ReferenceLayout> threads)
        {
            System.Console.WriteLine("Id:  CPU% Name:                                              Alive:  Priority:   TPool:  Appt:   MsUsed: InLastMs:");
            foreach (ReferenceLayout current in threads)
            {
                try
                {
                    if (current.Info == null)
                    {
                        current.Info = new DeploymentTable.ThreadTiming();
                    }
                    long usedMilliseconds = (((DeploymentTable.ThreadTiming)current.Info).TimerKernelTime + ((DeploymentTable.ThreadTiming)current.Info).TimerUserTime) / 10000L;
                    // The ratio is computed in float, so a period of 0 yields infinity or NaN
                    // instead of throwing.
                    double cpuPercent = (float)usedMilliseconds / (float)((DeploymentTable.ThreadTiming)current.Info).LastTickPeriod * 100f;
                    cpuPercent = Math.Truncate(cpuPercent);
                    System.Console.WriteLine("{0} {1, 3}% {2, -50} {3, -7} {4, -11} {5, -7} {6, -7} {7, -7} {8, -9}", new object[]
                    {
                        current.ManagedThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture).PadRight(4),
                        cpuPercent,
                        DeploymentTable.GetDisplayName(current, true).PadRight(50, '.'),
                        current.ManagedThread.IsAlive ? "Alive" : "DEAD",
                        current.ManagedThread.IsAlive ? current.ManagedThread.Priority.ToString() : "",
                        current.ManagedThread.IsThreadPoolThread ? "TPool" : "",
                        current.ManagedThread.IsAlive ? current.ManagedThread.GetApartmentState().ToString() : "",
                        usedMilliseconds,
                        ((DeploymentTable.ThreadTiming)current.Info).LastTickPeriod
                    });
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("Can't list thread because {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Builds one profiler frame from threads that used at least 1 ms in the last timer period,
        /// busiest first; the sort can cast Info because FilterBusy has already dropped threads
        /// without it. The count returned lets ProfilerLoop pad short lists.
        /// </summary>
        private static int ProfileOnce()
        {
            List<ReferenceLayout> list = DeploymentTable.FilterBusy(DirectoryConverter.ToggleDrive(), false).OrderByDescending(thread => (((DeploymentTable.ThreadTiming)thread.Info).TimerKernelTime + ((DeploymentTable.ThreadTiming)thread.Info).TimerUserTime) / 10000L).ToList<ReferenceLayout>();
            DeploymentTable.PrintProfile(list);
            return list.Count;
        }

        /// <summary>
        /// Stopping only clears the flag and the reference; the loop notices on its next check,
        /// after its current sleep of up to a second. Starting makes a new highest-priority
        /// background thread, which does not keep the process alive.
        /// </summary>
        private static void ToggleProfiler()
        {
            if (DeploymentTable.profilerRunning)
            {
                DeploymentTable.profilerRunning = false;
                DeploymentTable.profilerThread = null;
                return;
            }
            DeploymentTable.profilerRunning = true;
            DeploymentTable.profilerThread = new Thread(new ThreadStart(DeploymentTable.ProfilerLoop))
            {
                Name = "Profiler",
                IsBackground = true,
                Priority = ThreadPriority.Highest
            };
            DirectoryConverter.ProcessToolbar(DeploymentTable.profilerThread);
            DeploymentTable.profilerThread.Start();
        }

        /// <summary>
        /// Stopping also resets the depth limit and clears every thread's PrintedDepthStack so a
        /// later run reports deep stacks again. Starting takes the "depth" option only when it is
        /// present and parses; otherwise the default of 100 stands.
        /// </summary>
        private static void ToggleDepthWatcher(PRIRORA.CmdInterp.StubLoader command)
        {
            if (DeploymentTable.depthWatcherRunning)
            {
                System.Console.WriteLine("Stop Depth Watcher");
                DeploymentTable.depthWatcherRunning = false;
                DeploymentTable.depthWatcherThread = null;
                DeploymentTable.maxDepth = DeploymentTable.DefaultMaxDepth;
                foreach (ReferenceLayout thread in DirectoryConverter.ToggleDrive())
                {
                    object info = thread.Info;
                    if (info != null)
                    {
                        ((DeploymentTable.ThreadTiming)info).PrintedDepthStack = false;
                    }
                }
                return;
            }
            int depth;
            if (command.ViewTeltanex("depth") && command.OpenProject("depth", out depth))
            {
                DeploymentTable.maxDepth = depth;
            }
            System.Console.WriteLine("Start Depth Watcher with max frames set to {0}", DeploymentTable.maxDepth);
            DeploymentTable.depthWatcherRunning = true;
            DeploymentTable.depthWatcherThread = new Thread(new ThreadStart(DeploymentTable.DepthWatcherLoop))
            {
                Name = "Depth Watcher",
                IsBackground = true,
                Priority = ThreadPriority.Highest
            };
            DirectoryConverter.ProcessToolbar(DeploymentTable.depthWatcherThread);
            DeploymentTable.depthWatcherThread.Start();
        }

        /// <summary>
        /// Changes both the due time and the period of the sampling timer, so all per-period CPU
        /// figures use the new window; the profiler's one-second redraw pace is unaffected. Zero,
        /// negative or unparsed values are refused.
        /// </summary>
        private static void SetInterval(PRIRORA.CmdInterp.StubLoader command)
        {
            int interval;
            if (!command.OpenProject("Interval", out interval) || interval <= 0)
            {
                System.Console.WriteLine("Interval must be a positive number of milliseconds");
                return;
            }
            System.Console.WriteLine("Setting profiler interval to {0} milliseconds", interval);
            DeploymentTable.sampleTimer.Change(interval, interval);
        }

        /// <summary>
        /// Redraws the profile about once a second while this thread is still the owning profiler
        /// thread. It writes through originalOut and clears the screen before each frame; if the
        /// first clear throws, it restores the previous writer and nulls previousOut, which turns
        /// off per-frame clearing and the final restore.
        /// </summary>
        private static void ProfilerLoop()
        {
            DirectoryConverter.ProcessToolbar();
            System.IO.TextWriter previousOut = System.Console.Out;
            try
            {
                System.Console.SetOut(DeploymentTable.originalOut);
                System.Console.Clear();
            }
            catch (Exception)
            {
                System.Console.SetOut(previousOut);
                previousOut = null;
            }
            int runCount = 0;
            while (DeploymentTable.profilerRunning && DeploymentTable.profilerThread == Thread.CurrentThread)
            {
                int tickCount = Environment.TickCount;
                if (previousOut != null)
                {
                    System.Console.Clear();
                }
                int profiled = DeploymentTable.ProfileOnce();
                // Frames shorter than 15 lines are padded with dashed rows so each redraw fills
                // the same block, e.g. 4 threads adds 11 rows.
                int lines = profiled;
                runCount++;
                if (lines < 15)
                {
                    for (int i = lines; i < 15; i++)
                    {
                        System.Console.WriteLine("--                                                                                                                        ");
                    }
                }
                int elapsed = Environment.TickCount - tickCount;
                System.Console.WriteLine("{0} Profile run {1} profiled {2} threads in {3}ms", new object[]
                {
                    LogTimeFormatter.Format(DateTime.Now),
                    runCount,
                    profiled,
                    elapsed
                });
                // Sleeps the rest of a one-second frame, e.g. 120 ms of work leaves 880 ms; a
                // frame over a second starts the next at once, and a stop that arrived during the
                // frame skips the sleep.
                if (DeploymentTable.profilerRunning)
                {
                    int remaining = 1000 - elapsed;
                    if (remaining > 0)
                    {
                        Thread.Sleep(remaining);
                    }
                }
            }
            if (previousOut != null)
            {
                System.Console.SetOut(previousOut);
            }
        }

        /// <summary>
        /// Sweeps every thread again and again with no pause between sweeps, suspending each live
        /// one, reading its stack and resuming it through the same helper scheme as
        /// CaptureStackTrace. A stack deeper than maxDepth is printed once per thread, guarded by
        /// PrintedDepthStack until the watcher is stopped.
        /// </summary>
        private static void DepthWatcherLoop()
        {
            DirectoryConverter.ProcessToolbar();
            while (DeploymentTable.depthWatcherRunning && DeploymentTable.depthWatcherThread == Thread.CurrentThread)
            {
                foreach (ReferenceLayout current in DirectoryConverter.ToggleDrive())
                {
                    try
                    {
                        Thread thread = current.ManagedThread;
                        ManualResetEventSlim started = new ManualResetEventSlim();
                        ManualResetEventSlim done = new ManualResetEventSlim();
                        // Only a thread that was alive gets suspended, so only that one is
                        // resumed; for a dead thread the StackTrace constructor's
                        // ThreadStateException is ignored.
                        bool suspended = false;
                        try
                        {
                            if (thread.IsAlive)
                            {
                                suspended = true;
                                new Thread(() => DeploymentTable.ResumeUntilDone(thread, started, done)).Start();
                                started.Wait();
                                thread.Suspend();
                            }
                            try
                            {
                                StackTrace stackTrace = new StackTrace(thread, true);
                                if (stackTrace.FrameCount > DeploymentTable.maxDepth)
                                {
                                    if (current.Info == null)
                                    {
                                        current.Info = new DeploymentTable.ThreadTiming();
                                    }
                                    if (!((DeploymentTable.ThreadTiming)current.Info).PrintedDepthStack)
                                    {
                                        System.Console.WriteLine("Stack depth for thread has exceeded {0} frames.", DeploymentTable.maxDepth);
                                        DeploymentTable.PrintThreadSummary(current);
                                        System.Console.WriteLine(stackTrace.ToString());
                                        ((DeploymentTable.ThreadTiming)current.Info).PrintedDepthStack = true;
                                    }
                                }
                            }
                            catch (ThreadStateException)
                            {
                            }
                            try
                            {
                                if (suspended)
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
                            // Setting done in finally ends the resume helper even when Suspend or
                            // the capture throws; such errors reach the outer catch, are printed,
                            // and the sweep goes on with the next thread.
                            done.Set();
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine("Got {0}", ex);
                    }
                }
            }
        }

        /// <summary>
        /// For each thread it records the milliseconds since its previous tick and the kernel and
        /// user CPU used since then, in 100-ns units. A thread's first tick only stores baselines,
        /// leaving the deltas at 0, and its period is measured from a LastTicks of 0; any exception
        /// abandons the rest of that sample.
        /// </summary>
        private static void SampleThreadTimes(object state)
        {
            List<ReferenceLayout> list = DirectoryConverter.ToggleDrive();
            try
            {
                foreach (ReferenceLayout current in list)
                {
                    if (current.Info == null)
                    {
                        current.Info = new DeploymentTable.ThreadTiming();
                    }
                    ((DeploymentTable.ThreadTiming)current.Info).LastTickPeriod = Environment.TickCount - ((DeploymentTable.ThreadTiming)current.Info).LastTicks;
                    ((DeploymentTable.ThreadTiming)current.Info).LastTicks = Environment.TickCount;
                    long kernelTime;
                    long userTime;
                    DeploymentTable.GetThreadTimes(current, out kernelTime, out userTime);
                    // Example: a kernel baseline of 1,000,000 and a reading of 3,500,000 store
                    // 2,500,000, shown elsewhere as 250 ms.
                    if (((DeploymentTable.ThreadTiming)current.Info).LastTimerKernelTime.HasValue)
                    {
                        ((DeploymentTable.ThreadTiming)current.Info).TimerKernelTime = kernelTime - ((DeploymentTable.ThreadTiming)current.Info).LastTimerKernelTime.Value;
                    }
                    ((DeploymentTable.ThreadTiming)current.Info).LastTimerKernelTime = new long?(kernelTime);
                    if (((DeploymentTable.ThreadTiming)current.Info).LastTimerUserTime.HasValue)
                    {
                        ((DeploymentTable.ThreadTiming)current.Info).TimerUserTime = userTime - ((DeploymentTable.ThreadTiming)current.Info).LastTimerUserTime.Value;
                    }
                    ((DeploymentTable.ThreadTiming)current.Info).LastTimerUserTime = new long?(userTime);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Prints the one-line summary used before stack dumps and deep-stack reports; CPU ms is
        /// divided in float, so 12,345 units shows as 1.2345. A Name hides any DebugName here,
        /// unlike GetDisplayName.
        /// </summary>
        private static void PrintThreadSummary(ReferenceLayout thread)
        {
            if (thread.Info == null)
            {
                thread.Info = new DeploymentTable.ThreadTiming();
            }
            float usedMilliseconds = (float)(((DeploymentTable.ThreadTiming)thread.Info).TimerKernelTime + ((DeploymentTable.ThreadTiming)thread.Info).TimerUserTime) / 10000f;
            System.Console.WriteLine("{0} {1} \"{2}\" {3} {4} {5} {6} {7}ms {8}", new object[]
            {
                thread.ManagedThread.ManagedThreadId,
                thread.NativeId,
                thread.ManagedThread.Name ?? ((thread.DebugName == null) ? "<No Name>" : ("[" + thread.DebugName + "]")),
                thread.ManagedThread.IsAlive ? "Alive" : "DEAD",
                thread.ManagedThread.IsAlive ? thread.ManagedThread.Priority.ToString() : "",
                thread.ManagedThread.IsThreadPoolThread ? "ThreadPool" : "",
                thread.ManagedThread.IsAlive ? thread.ManagedThread.GetApartmentState().ToString() : "",
                usedMilliseconds,
                thread.ManagedThread.ThreadState
            });
        }

        /// <summary>
        /// Prints a thread's summary and stack, or the reason capture failed. With runningOnly,
        /// threads whose capture failed or returned null, or whose trace text is blank, are skipped
        /// silently; any later error prints a message and a blank line.
        /// </summary>
        private static void PrintStack(ReferenceLayout thread, bool runningOnly)
        {
            try
            {
                StackTrace stackTrace;
                string text = null;
                try
                {
                    stackTrace = DeploymentTable.CaptureStackTrace(thread.ManagedThread);
                }
                catch (Exception ex)
                {
                    stackTrace = null;
                    text = "   Cannot get stack trace because " + ex.Message + System.Environment.NewLine;
                }
                if (runningOnly && stackTrace == null)
                {
                    return;
                }
                if (stackTrace != null)
                {
                    text = stackTrace.ToString();
                }
                if (runningOnly && string.IsNullOrWhiteSpace(text))
                {
                    return;
                }
                DeploymentTable.PrintThreadSummary(thread);
                System.Console.WriteLine("{0}", text);
            }
            catch (Exception ex2)
            {
                System.Console.WriteLine("   Failed to print stack trace because {0}", ex2.Message);
                System.Console.WriteLine();
            }
        }

        /// <summary>
        /// Dumps stacks in managed-ID order; with -r only threads IsRunning accepts are passed on,
        /// and PrintStack then also drops empty results.
        /// </summary>
        private static void StackCommand(PRIRORA.CmdInterp.StubLoader command)
        {
            bool runningOnly = command.ViewTeltanex("running");
            foreach (ReferenceLayout current in DirectoryConverter.ToggleDrive().OrderBy(thread => thread.ManagedThread.ManagedThreadId).ToList<ReferenceLayout>())
            {
                if (!runningOnly || DeploymentTable.IsRunning(current.ManagedThread))
                {
                    DeploymentTable.PrintStack(current, runningOnly);
                }
            }
        }

        /// <summary>
        /// Looks the thread up by managed ID; the result of OpenProject is not checked, so the
        /// search uses whatever value it wrote to id. A failed capture still prints its reason.
        /// </summary>
        private static void ThreadCommand(PRIRORA.CmdInterp.StubLoader command)
        {
            int id;
            command.OpenProject("ID", out id);
            ReferenceLayout referenceLayout = DirectoryConverter.ToggleDrive().Find(thread => thread.ManagedThread.ManagedThreadId == id);
            if (referenceLayout == null)
            {
                System.Console.WriteLine("Cannot find thread with ID {0}", id);
                return;
            }
            DeploymentTable.PrintStack(referenceLayout, false);
        }

        /// <summary>
        /// Prints summary and stack for every thread in managed-ID order, including those whose
        /// capture fails.
        /// </summary>
        public static void SplitClient()
        {
            foreach (ReferenceLayout current in DirectoryConverter.ToggleDrive().OrderBy(thread => thread.ManagedThread.ManagedThreadId).ToList<ReferenceLayout>())
            {
                DeploymentTable.PrintStack(current, false);
            }
        }

        /// <summary>
        /// Per-thread record kept in ReferenceLayout.Info and created by whichever method touches
        /// the thread first. It holds two separate sets of baselines: LastList* for List's
        /// since-last-call column, and LastTimer* for the timer, whose deltas land in
        /// TimerKernelTime and TimerUserTime; all CPU values are 100-ns units.
        /// </summary>
        private class ThreadTiming
        {
            /// <summary>
            /// Null until the first List call for this thread, which is how PrintThreadList tells
            /// there is no baseline yet.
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
            /// Null until the first timer tick, so that tick leaves TimerKernelTime at 0.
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
            /// Environment.TickCount at the previous timer tick; starts at 0.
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
            /// Milliseconds between the last two timer ticks; the denominator of the profiler's
            /// CPU%.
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
            /// Set once a deep stack has been printed for this thread; cleared only when the depth
            /// watcher stops.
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

            private long? lastListKernelTime;
            private long? lastListUserTime;
            private long? lastTimerKernelTime;
            private long? lastTimerUserTime;
            private long timerKernelTime;
            private long timerUserTime;
            private long lastTicks;
            private long lastTickPeriod;
            private bool printedDepthStack;
        }

        private static class NativeMethods
        {
            /// <summary>
            /// GetThreadTimes returns nonzero on success and writes FILETIME values, read here as
            /// 64-bit counts of 100-ns intervals.
            /// </summary>
            [DllImport("kernel32.dll", EntryPoint = "GetThreadTimes")]
            public static extern int GetThreadTimes(IntPtr thread, out long creationTime, out long exitTime, out long kernelTime, out long userTime);
        }
    }

    /// <summary>
    /// Counts how often each string key was recorded, guarding the dictionary with a lock on it;
    /// instances are taken from and returned to one static pool.
    /// </summary>
    internal class LineSet : DeviceSet
    {
        /// <summary>
        /// Maps each key to its count; a key appears only after its first ViewTeltanex call.
        /// </summary>
        private readonly Dictionary<string, uint> counts = new Dictionary<string, uint>();

        private static readonly ViewStream<LineSet> pool = new ViewStream<LineSet>(true);

        /// <summary>
        /// Returns an array of keys copied under the lock, so later additions do not change it.
        /// </summary>
        public string[] ProcessToolbar
        {
            get
            {
                string[] array;
                lock (this.counts)
                {
                    array = this.counts.Keys.Distinct<string>().ToArray<string>();
                }
                return array;
            }
        }

        /// <summary>
        /// Adds one to the key's count, starting new keys at 1.
        /// </summary>
        public void ViewTeltanex(string key)
        {
            lock (this.counts)
            {
                uint count;
                if (this.counts.TryGetValue(key, out count))
                {
                    count = (this.counts[key] = count + 1u);
                }
                else
                {
                    this.counts[key] = 1u;
                }
            }
        }

        /// <summary>
        /// Returns the key's count, or 0 for a key never recorded.
        /// </summary>
        public uint BuildQueue(string key)
        {
            uint result;
            lock (this.counts)
            {
                uint count;
                if (this.counts.TryGetValue(key, out count))
                {
                    result = count;
                }
                else
                {
                    result = 0u;
                }
            }
            return result;
        }

        /// <summary>
        /// Empties all counts so the instance starts fresh.
        /// </summary>
        public void Reset()
        {
            this.counts.Clear();
        }

        /// <summary>
        /// Hands this instance back to the shared pool through the pool's ViewTeltanex method.
        /// </summary>
        public void Free()
        {
            LineSet.pool.ViewTeltanex(this);
        }

        /// <summary>
        /// Takes an instance from the shared pool through the pool's ProcessToolbar method.
        /// </summary>
        public static LineSet CloneServer()
        {
            return LineSet.pool.ProcessToolbar();
        }
    }
}
