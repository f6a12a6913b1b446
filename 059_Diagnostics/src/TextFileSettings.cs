/*
 * Provides console thread diagnostics: thread lists, stack dumps taken by briefly suspending a
 * thread, and a basic CPU profiler. A timer started in the static constructor samples each
 * thread's kernel and user times, once per second by default. It stores the per-interval deltas in
 * a ProfilingData object attached to the wrapper's Info, and the list, stack and profiler commands
 * read those deltas. RebuildStore registers the commands. The profiler runs on its own background
 * thread and redraws a table of the busiest threads about once per second until it is toggled off.
 * Times come from the Windows GetThreadTimes call in 100-nanosecond units and are divided by 10000
 * to give milliseconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    public static class TextFileSettings
    {

        private static class NativeMethods
        {
            /// <summary>
            /// Each out value is a FILETIME read as a 64-bit count of 100-nanosecond units. The
            /// kernel and user values are the thread's cumulative CPU time since it started.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GetThreadTimes")]
            public static extern int GetThreadTimes(
                IntPtr hThread,    //__in   HANDLE hThread,
                out long lpCreationTime,     //out   LPFILETIME lpCreationTime,
                out long lpExitTime,         //out   LPFILETIME lpExitTime,
                out long lpKernelTime,       //out   LPFILETIME lpKernelTime,
                out long lpUserTime);        //out   LPFILETIME lpUserTime
        }

        /// <summary>
        /// Per-thread sampling state kept in the wrapper's Info. TimerKernelTime and TimerUserTime
        /// hold the CPU time used during the last timer interval. The nullable Last* fields hold
        /// the cumulative values seen at the previous timer tick or list command, so a thread's
        /// first sample produces no delta. LastTicks is Environment.TickCount at the last tick, and
        /// LastTickPeriod is the milliseconds between the last two ticks.
        /// </summary>
        internal class ProfilingData
        {
            public long TimerKernelTime { get; set; }
            public long TimerUserTime { get; set; }

            public long? LastListKernelTime { get; set; }
            public long? LastListUserTime { get; set; }

            public long? LastTimerKernelTime { get; set; }
            public long? LastTimerUserTime { get; set; }

            public long LastTicks { get; set; }
            public long LastTickPeriod { get; set; }
            
        }

        /// <summary>
        /// Kept in a field so SetInterval can change its period; the callback runs on a thread-pool
        /// thread, so it can overlap with the commands that read the same ProfilingData.
        /// </summary>
        private static readonly Timer profileTicksTimer;
        /// <summary>
        /// The timer first fires after 1000 ms and then every 1000 ms until SetInterval changes
        /// both values.
        /// </summary>
        static TextFileSettings()
        {
            // trigger ticks handler when the profiler timer runs out
            profileTicksTimer = new Timer(ProfilerTicksHandler, null, 1000, 1000);
            // Captured once here; the profiler thread later redirects Console to this writer and
            // restores the writer it replaced when it stops.
            profileTextWriter = Console.Out;
        }

        // register the thread diagnostics commands
        public static void RebuildStore()
        {
            // Creates the Threadtest group. Each registration below pairs a command name and help
            // text with a handler, and some add either an 'r'/running option or a named argument
            // that the handler reads back from its StreamStream.
            var shlAddinType = Singleton<ControlToken>.Instance.DisposePlugin("Threadtest", "The Thread Tester.");

            shlAddinType.ToggleConnection(new Symbol("List", "List all known threads (-r for just running threads)",
                new ComponentFactory(CommandListThreads),
                new OutlineEditor('r', "running", "Show just running threads")));

            shlAddinType.ToggleConnection(new Symbol("Stack", "Stack dump to the terminal (-r for just running threads)",
                    new ComponentFactory(CommandThreadStacks),
                    new OutlineEditor('r', "running", "Show just running threads")));

            shlAddinType.ToggleConnection(new Symbol("Thread", "<ID> Show stacktrace for thread with the given ID",
                new ComponentFactory(CommandThreadStackId),
                new MenuItemResolver("ID", "ID of thread to stacktrace")));

            shlAddinType.ToggleConnection(new Symbol("PROfile", "Start/stop a basic profiler",
                    new MenuItemSite(ProfileToggle)));

            shlAddinType.ToggleConnection(new Symbol("SETinterval", "<milliseconds> Set the profiler interval",
                    new ComponentFactory(SetInterval),
                    new MenuItemResolver("Interval", "Interval between profiler runs")));
        }

        private static ManualResetEventSlim CreateEvent()
        {
            // Each event starts unset, so Wait blocks until another thread calls Set.
            return new ManualResetEventSlim(); // by default this is a NON kernal-level event
        }

        /// <summary>
        /// Runs on a helper thread for the length of one stack capture. Setting readyEvent tells
        /// SuspendThread that the helper is running. Then, every 200 ms until stopEvent is set, it
        /// calls Resume on the target, so a thread suspended by SuspendThread is released even if
        /// the capture stalls or the explicit Resume is skipped.
        /// </summary>
        private static void ResumeThread(ManualResetEventSlim readyEvent, ManualResetEventSlim stopEvent, 
            Thread thread)
        {
            readyEvent.Set();
            while (!stopEvent.Wait(200))
            {
                try
                {
                    thread.Resume();
                }
                catch (Exception)
                {
                    // the thread is not suspended or has already exited, so there's nothing to worry about
                }
            }
        }

        /// <summary>
        /// Captures a managed thread's stack by suspending it, which the StackTrace(Thread, bool)
        /// constructor requires, and then resuming it. The helper thread is started and awaited
        /// first, so its resume loop is already running before Suspend is called. The result is
        /// null when the thread cannot be walked. The finally block sets the stop event on every
        /// path, including when Suspend throws, so the helper loop always ends.
        /// </summary>
        private static System.Diagnostics.StackTrace SuspendThread(Thread managedThread)
        {
            // create the thread to do the resume
            var created = CreateEvent();
            var destroy = CreateEvent();

            try
            {
                new Thread(
                    () => ResumeThread(created, destroy, managedThread)).Start();

                // Block until the helper is running so that it can release the target if anything
                // below stalls.
                created.Wait();

                managedThread.Suspend();
                
                System.Diagnostics.StackTrace stack = null;
                try
                {
                    // Passing true requests file and line information where symbols are available.
                    stack = new System.Diagnostics.StackTrace(managedThread, true);
                }
                catch (System.Threading.ThreadStateException)
                {
                    // it's not ready yet, or it's dead!
                }
                try
                {
                    managedThread.Resume();
                }
                catch (System.Threading.ThreadStateException)
                {
                    // it's dead...so we can't resume it!
                }
                return stack;
            }
            finally
            {
                // Ends the helper's resume loop within about 200 ms.
                destroy.Set();
            }
        }

        /// <summary>
        /// Counts a thread as running unless its state includes WaitSleepJoin, so blocked, sleeping
        /// and joining threads count as not running. A thread whose state lacks that flag,
        /// including a stopped one, still counts as running.
        /// </summary>
        private static bool IsAlive(System.Threading.Thread managedThread)
        {
            if ((managedThread.ThreadState & System.Threading.ThreadState.WaitSleepJoin) ==
                System.Threading.ThreadState.WaitSleepJoin)
                return false;

            return true;
        }

        /// <summary>
        /// Returns cumulative kernel and user CPU time in 100-ns units. Both stay 0 when the
        /// wrapper has no native handle, so such threads always show zero usage.
        /// </summary>
        private static void GetThreadTimes(DomainTokenPaneSite thread, out long kernel, out long user)
        {
            kernel = 0;
            user = 0;

            if (thread.NativeThread.ToInt64() == 0)
                return;

            long creationTime;
            long exitTime;

            //Do call to windows DLL function.
            NativeMethods.GetThreadTimes(thread.NativeThread, out creationTime, out exitTime,
                out kernel, out user);
        } 

        private static void ListThreads(List<DomainTokenPaneSite> filteredThreadList)
        {
            // Prints one row per thread. Ms is the CPU time in the last timer interval, and the
            // formatted time is the thread's total CPU time. The last column is the CPU time since
            // the previous list command, which is 0 the first time a thread is listed. A failure
            // on one thread prints a message, and the loop moves on to the next thread.
            Console.WriteLine("Id:  Native: Name:                                              Alive:  Priority:   TPool:  Appt:   Ms:  State:");

            foreach (var thread in filteredThreadList)
            {
                try
                {
                    // create the profiling data on demand
                    if (thread.Info == null)
                        thread.Info = new ProfilingData();

                    // Kernel plus user time from the last timer interval, divided by 10000 to turn
                    // 100-ns units into milliseconds; for example, 250000 + 50000 gives 30 ms.
                    long ticks = (((ProfilingData) thread.Info).TimerKernelTime +
                                  ((ProfilingData) thread.Info).TimerUserTime)/10000;

                    long listKernel;
                    long listUser;

                    // The list deltas use their own Last* fields, separate from the timer's, so
                    // running the list command does not disturb the profiler's sampling.
                    GetThreadTimes(thread, out listKernel, out listUser);
                    long deltaListKernel = 0;
                    if (((ProfilingData) thread.Info).LastListKernelTime.HasValue)
                        deltaListKernel = listKernel - ((ProfilingData) thread.Info).LastListKernelTime.Value;
                    ((ProfilingData) thread.Info).LastListKernelTime = listKernel;

                    long deltaListUser = 0;
                    if (((ProfilingData) thread.Info).LastListUserTime.HasValue)
                        deltaListUser = listUser - ((ProfilingData) thread.Info).LastListUserTime.Value;
                    ((ProfilingData) thread.Info).LastListUserTime = listUser;

                    // Total CPU time is converted to whole milliseconds before the span is built;
                    // for example, 123456789 units become 12345 ms, printed as 00h:00m:12s:345ms.
                    var totalSpan = TimeSpan.FromMilliseconds((listKernel + listUser)/10000);

                    Console.WriteLine("{0} {1} {2, -50} {3, -7} {4, -11} {5, -7} {6, -7} {7, -4} {8} {9} {10}",
                        thread.ManagedThread.ManagedThreadId.ToString(System.Globalization.CultureInfo.InvariantCulture).PadRight(4),
                        thread.NativeId.ToString(System.Globalization.CultureInfo.InvariantCulture).PadRight(7),
                        FindThreadName(thread, false).PadRight(50, '.'),
                        thread.ManagedThread.IsAlive ? "Alive" : "DEAD",
                        thread.ManagedThread.IsAlive ? thread.ManagedThread.Priority.ToString() : "",
                        thread.ManagedThread.IsThreadPoolThread ? "TPool" : "",
                        thread.ManagedThread.IsAlive ? thread.ManagedThread.GetApartmentState().ToString() : "",
                        ticks,
                        thread.ManagedThread.ThreadState,
                        string.Format("{0:D2}h:{1:D2}m:{2:D2}s:{3:D3}ms", totalSpan.Hours, totalSpan.Minutes, totalSpan.Seconds, totalSpan.Milliseconds),
                        (deltaListKernel + deltaListUser)/10000
                        );
                }
                catch (Exception e)
                {
                    Console.WriteLine("Can't list thread because {0}", e.Message);
                }
            }
        }
        /// <summary>
        /// Keeps threads that already have ProfilingData and that either used CPU in the last timer
        /// interval or, when running is true, are not in WaitSleepJoin. Threads the timer has not
        /// yet seen are skipped. With running false, as both callers pass it, only threads with
        /// nonzero interval milliseconds remain; for example, 5000 units rounds down to 0 ms, so
        /// that thread is dropped.
        /// </summary>
        private static List<DomainTokenPaneSite> FilterFunc(List<DomainTokenPaneSite> threadList, bool running)
        {
            var filteredList = new List<DomainTokenPaneSite>();

            foreach (var thread in threadList)
            {
                if (thread.Info == null) continue;

                var ticks = (((ProfilingData)thread.Info).TimerKernelTime +
                  ((ProfilingData)thread.Info).TimerUserTime) / 10000;

                if (ticks != 0 || (IsAlive(thread.ManagedThread) && running))
                {
                    filteredList.Add(thread);
                }
            }

            return filteredList;
        }
        private static void CommandListThreads(StreamStream streams)
        {
            // The 'r'/running option registered in RebuildStore selects the filtered list instead
            // of every wrapper.
            bool onlyShowRunning = streams.AttachAssistant("running");

            var threadWrappers = ControlProviderPaneSite.ChangeMethod();

            if (onlyShowRunning)
                threadWrappers = FilterFunc(threadWrappers, false);

            ListThreads(threadWrappers);
        }

        /// <summary>
        /// Builds a display name. It uses the managed name, with the debug name appended in square
        /// brackets when both exist. Otherwise it uses the bracketed debug name. Otherwise, and
        /// only when last is true, it uses the last debug name in braces, and failing all of these
        /// it returns "&lt;No Name&gt;". For example, a managed name Worker with debug name IO
        /// gives Worker[IO].
        /// </summary>
        private static string FindThreadName(DomainTokenPaneSite thread, bool last)
        {
            var name = "<No Name>";

            if (thread.ManagedThread.Name != null)
            {
                name = thread.ManagedThread.Name;
                if (thread.DebugName != null)
                {
                    name += "[" + thread.DebugName + "]";
                }
            }
            else if (thread.DebugName != null)
            {
                name = "[" + thread.DebugName + "]";
            }
            else if (last && thread.LastDebugName != null)
            {
                name = "{" + thread.LastDebugName + "}";
            }
            return name;
        }
        /// <summary>
        /// Prints one row per thread, sorted by the caller. CPU% is the interval milliseconds
        /// divided by the tick period in milliseconds, times 100, truncated; for example, 250 ms in
        /// a 1000 ms period prints 25%. MsUsed is the interval CPU time, and InLastMs is the tick
        /// period that it covers.
        /// </summary>
        private static void ProfileThreads(List<DomainTokenPaneSite> filteredThreadList)
        {
            Console.WriteLine("Id:  CPU% Name:                                              Alive:  Priority:   TPool:  Appt:   MsUsed: InLastMs:");
            foreach (var thread in filteredThreadList)
            {
                try
                {
                    if (thread.Info == null) thread.Info = new ProfilingData();

                    var ticks = (((ProfilingData)thread.Info).TimerKernelTime +
                                     ((ProfilingData)thread.Info).TimerUserTime) / 10000;

                    double cpuPercent = (ticks / (float)((ProfilingData) thread.Info).LastTickPeriod)*100;
                    cpuPercent = Math.Truncate(cpuPercent);

                    Console.WriteLine("{0} {1, 3}% {2, -50} {3, -7} {4, -11} {5, -7} {6, -7} {7, -7} {8, -9}",
                        thread.ManagedThread.ManagedThreadId.ToString(System.Globalization.CultureInfo.InvariantCulture).PadRight(4),
                        cpuPercent,
                        FindThreadName(thread, true).PadRight(50, '.'),
                        thread.ManagedThread.IsAlive ? "Alive" : "DEAD",
                        thread.ManagedThread.IsAlive ? thread.ManagedThread.Priority.ToString() : "",
                        thread.ManagedThread.IsThreadPoolThread ? "TPool" : "",
                        thread.ManagedThread.IsAlive ? thread.ManagedThread.GetApartmentState().ToString() : "",
                        ticks,
                        ((ProfilingData)thread.Info).LastTickPeriod);
                } catch (Exception e)
                {
                    Console.WriteLine("Can't list thread because {0}", e.Message);
                }
            }
        }
        /// <summary>
        /// With the running option, skips threads in WaitSleepJoin and has DisplayStackTrace print
        /// nothing for threads whose stack is null or blank.
        /// </summary>
        private static void CommandThreadStacks(StreamStream streams)
        {
            bool onlyShowRunning = streams.AttachAssistant("running");

            var threadWrappers = ControlProviderPaneSite.ChangeMethod();

            foreach (var thread in threadWrappers)
            {
                if (!onlyShowRunning || IsAlive(thread.ManagedThread))
                {
                    DisplayStackTrace(thread, onlyShowRunning);
                }
            }
        }
        private static void CommandThreadStackId(StreamStream streams)
        {
            // find thread with this ID
            int threadId;
            streams.DisableNode("ID", out threadId);

            var threadWrapper = ControlProviderPaneSite.ChangeMethod();
            // Matches on the managed thread ID, the first column of the list output, not on the
            // native ID.
            var foundThread = threadWrapper.Find(thread => thread.ManagedThread.ManagedThreadId == threadId);

            if (foundThread == null)
            {
                Console.WriteLine("Cannot find thread with ID {0}", threadId);
                return;
            }

            DisplayStackTrace(foundThread, false);
        }
        /// <summary>
        /// Prints a header line with IDs, name, state and interval CPU time, followed by the stack
        /// dump. The time is computed in floating point, so 15000 units prints 1.5ms. Any exception
        /// raised while capturing or printing is reported as a message plus a blank line rather
        /// than being propagated to the command caller.
        /// </summary>
        private static void DisplayStackTrace(DomainTokenPaneSite thread, bool onlyShowRunning)
        {
            try
            {
                var stackTrace = SuspendThread(thread.ManagedThread);

                if (onlyShowRunning && stackTrace == null) 
                    return;

                var dump = stackTrace.ToString();
                if (onlyShowRunning && string.IsNullOrWhiteSpace(dump))
                    return;

                float ticks = (((ProfilingData)thread.Info).TimerKernelTime +
                              ((ProfilingData)thread.Info).TimerUserTime)/10000f;
                
                Console.WriteLine("{0} {1} \"{2}\" {3} {4} {5} {6} {7}ms {8}",
                    thread.ManagedThread.ManagedThreadId,
                    thread.NativeId,
                    thread.ManagedThread.Name ?? (thread.DebugName == null ? "<No Name>" : ("[" + thread.DebugName + "]")),
                    thread.ManagedThread.IsAlive ? "Alive" : "DEAD",
                    thread.ManagedThread.IsAlive ? thread.ManagedThread.Priority.ToString() : "",
                    thread.ManagedThread.IsThreadPoolThread ? "Threadpool" : "",
                    thread.ManagedThread.IsAlive ? thread.ManagedThread.GetApartmentState().ToString(): "",
                    ticks,
                    thread.ManagedThread.ThreadState);

                Console.WriteLine("{0}", dump);
            }
            catch (Exception e)
            {
                Console.WriteLine("   Cannot get stack trace because {0}", e.Message);
                Console.WriteLine();
            }
        }
        /// <summary>
        /// Refuses the request when the argument lookup fails or the value is not positive.
        /// Otherwise it sets both the due time and the period of the sampling timer, so the next
        /// sample comes one full new interval later. Later interval times then cover that span, and
        /// the profiler's CPU% divides by the measured LastTickPeriod accordingly.
        /// </summary>
        private static void SetInterval(StreamStream stream)
        {
            int interval;

            if (!stream.DisableNode("Interval", out interval) || interval <= 0)
            {
                Console.WriteLine("Interval must be a positive number of miliseconds");
                return;
            }

            Console.WriteLine("Setting profiler interval to {0} miliseconds", interval);
            profileTicksTimer.Change(interval, interval);
        }

        /// <summary>
        /// Timer callback. For each wrapper it records the milliseconds elapsed since the previous
        /// tick, and it replaces the interval kernel and user times with the difference between the
        /// current and previous cumulative values. On a thread's first tick, LastTicks is still 0,
        /// so the period is the whole TickCount; the interval times stay 0, and only the baselines
        /// are set. An exception ends processing of the remaining wrappers for this tick.
        /// </summary>
        private static void ProfilerTicksHandler(object state)
        {
            var tmpThreadWrapper = ControlProviderPaneSite.ChangeMethod();

            // perform simple read operations which do not block
            try
            {
                foreach (var thread in tmpThreadWrapper)
                {
                    // create profiling data on demand
                    if (thread.Info == null)
                        thread.Info = new ProfilingData();

                    ((ProfilingData)thread.Info).LastTickPeriod = Environment.TickCount - ((ProfilingData)thread.Info).LastTicks;
                    ((ProfilingData)thread.Info).LastTicks = Environment.TickCount;

                    long kernel;
                    long user;

                    GetThreadTimes(thread, out kernel, out user);
                    if (((ProfilingData)thread.Info).LastTimerKernelTime.HasValue)
                        // deduct the last kernel time
                        ((ProfilingData)thread.Info).TimerKernelTime = kernel - ((ProfilingData)thread.Info).LastTimerKernelTime.Value;
                    ((ProfilingData)thread.Info).LastTimerKernelTime = kernel;

                    if (((ProfilingData)thread.Info).LastTimerUserTime.HasValue)
                        // deduct last user time
                        ((ProfilingData)thread.Info).TimerUserTime = user - ((ProfilingData)thread.Info).LastTimerUserTime.Value;
                    ((ProfilingData)thread.Info).LastTimerUserTime = user;

                }
            }
            catch (Exception)
            {
                // we don't care if we get exceptions because it means the thread has probably now stopped
            }
        }
        private static readonly System.IO.TextWriter profileTextWriter;
        private static Thread profilerThread;
        /// <summary>
        /// Written by ProfileToggle and polled by the profiler loop once per pass; clearing it lets
        /// the loop finish.
        /// </summary>
        private static bool profilerRunning = false;

        /// <summary>
        /// Each call flips the profiler between stopped and started, so calling it twice stops the
        /// thread that the first call started.
        /// </summary>
        private static void ProfileToggle()
        {
            if (profilerRunning)
            {
                profilerRunning = false;
                // Clearing the flag stops the loop. The thread exits after its current pass and
                // sleep, and it is joined so that a new start cannot overlap it.
                profilerThread.Join();
                profilerThread = null;
            }
            else
            {
                profilerRunning = true;
                // A background thread does not keep the process alive on exit, and the highest
                // priority helps it keep drawing while other threads are busy.
                profilerThread = new Thread(ProfileThreadHandler)
                {
                    Name = "Profiler",
                    IsBackground = true,
                    Priority = ThreadPriority.Highest
                };

                Utils.ControlProviderPaneSite.DisconnectServer(profilerThread);

                profilerThread.Start();
            }
        }
        /// <summary>
        /// Profiler loop. It first redirects Console to the writer captured at startup and clears
        /// the screen. If that fails, the old writer is put back and old is set to null, which also
        /// turns off the per-pass clearing and the final restore. Each pass prints the busiest
        /// threads, pads the table with filler lines up to 15 rows, prints a summary line, and then
        /// sleeps for the rest of a 1000 ms period.
        /// </summary>
        private static void ProfileThreadHandler()
        {
            Utils.ControlProviderPaneSite.DisconnectServer();

            // redirect console output to the profiler writer
            var old = Console.Out;
            try
            {
                Console.SetOut(profileTextWriter);
                Console.Clear();
            }
            catch (Exception)
            {
                Console.SetOut(old);
                old = null;
            }

            var loopCount = 0;
            while (profilerRunning)
            {
                var profileStartTime = Environment.TickCount;

                if (old != null) 
                    Console.Clear();

                var processed = ProfileThreadHandlerCore();
                var extra = processed;

                loopCount++;
                const int maxResults = 15;

                // For example, 4 threads produce 11 filler lines; 15 or more threads produce none,
                // and every row is still printed.
                if (extra < maxResults)
                {
                    for (var extras = extra; extras < maxResults; extras++)
                    {
                        // clear the lines
                        Console.WriteLine("--                                                                                                                        ");
                    }
                }
                
                var profileEndTime = Environment.TickCount;
                var profileTotalTime = profileEndTime - profileStartTime;

                Console.WriteLine("{0} Profile run {1} profiled {2} threads in {3}ms",
                    PRIRORA.Severity.LogTimeFormatter.Format(DateTime.Now),
                    loopCount,
                    processed,
                    profileTotalTime);

                if (profilerRunning)
                {
                    // Each pass starts about 1000 ms after the previous one started; for example,
                    // a 120 ms pass sleeps for 880 ms, and a pass longer than 1000 ms does not
                    // sleep. This period is separate from the sampling timer's interval.
                    var sleepAmount = 1000 - profileTotalTime;
                    if (sleepAmount > 0)
                        Thread.Sleep(sleepAmount);
                }
            }
            
            if (old != null)
                Console.SetOut(old);
        }

        /// <summary>
        /// Dumps the stack of every wrapper without any filtering; DisplayStackTrace prints the
        /// failure message for each thread that cannot be dumped.
        /// </summary>
        public static void DisableBookmark()
        {
            var threadWrappers = ControlProviderPaneSite.ChangeMethod();

            foreach (var thread in threadWrappers)
            {
                DisplayStackTrace(thread, false);
            }
        }

        /// <summary>
        /// Sort key: the interval CPU milliseconds. It needs Info to be set, which FilterFunc
        /// ensures for every thread it returns.
        /// </summary>
        private static long FilterCore(DomainTokenPaneSite conditional)
        {
            return (((ProfilingData)conditional.Info).TimerKernelTime +
                                  ((ProfilingData)conditional.Info).TimerUserTime) / 10000;
        }

        /// <summary>
        /// One profiler pass: fetch the wrappers, keep those with nonzero interval CPU time, sort
        /// them busiest first, print them, and return the count used for padding and the summary
        /// line.
        /// </summary>
        private static int ProfileThreadHandlerCore()
        {
            // get the list
            List<DomainTokenPaneSite> threadWrappers = ControlProviderPaneSite.ChangeMethod();

            threadWrappers = FilterFunc(threadWrappers, false);

            threadWrappers = threadWrappers.OrderByDescending(FilterCore).ToList();

            ProfileThreads(threadWrappers);
            return threadWrappers.Count;
        }

    }
}
