using System;
using System.Globalization;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
    {
    /// <summary>
    /// Support for the Threads and Profiler commands.
    /// </summary>
    static public class AspectStream
        {
        private sealed class ConfigEventArgs
            {
            public int userDataMap;
            internal bool CleanEditor(ClientQueue userDataMap)
                {
                // Matches on the managed thread ID, not the native ID shown in the second column.
                return userDataMap.ManagedThread.ManagedThreadId == this.userDataMap;
                }
            }
        private static class AssistantScope
            {
            [DllImport("kernel32.dll", EntryPoint = "GetThreadTimes")]
            public static extern int LoadCommand(IntPtr userDataMap, out long previousCategory,
                out long nameCollection, out long activeLine, out long lastId);
            }
        /// <summary>
        /// Default maximum stack depth before the watcher warns, restored whenever the watcher is
        /// stopped.
        /// </summary>
        private const int userDataMap = 100;

        private static readonly Timer previousCategory;
        private static Thread nameCollection;
        private static Thread activeLine;
        private static bool lastId;
        private static bool uriLength;
        private static int idToken;
        private static readonly TextWriter previousManager;

        static AspectStream()
            {
            idToken = userDataMap;
            // The timer fires SaveGroup every 1000 ms from type load, independent of whether the
            // profiler is on; SETinterval changes this period. SaveGroup is what fills
            // TimerKernelTime/TimerUserTime, so List, the profiler and the running filter all read
            // deltas over the last timer period.
            previousCategory = new Timer(new TimerCallback(SaveGroup), null, 1000, 1000);
            previousManager = Console.Out;
            }

        /// <summary>
        /// Register our CLI commands
        /// </summary>
        public static void AddOutline()
            {
            // Add our commands
            PRIRORA.CmdInterp.TreeNodeInfo definitions = PRIRORA.UtilsLib.Singleton<DeploymentCollection>.Instance.ToggleOutline(
                "Threadtest", "The Thread Tester.");
            // A command to list all the threads created through threadtest
            definitions.OrderAspect(
                new PaneEventArgs("List", "List all known threads (-r for just running threads)",
                    new ReferenceLoader(DeleteImage), new StubContext[] {
                        new EditorEventArgs('r', "running", "Show just running threads"),
                        new EditorEventArgs('c', "ctime", "Show in cumulative time order") }));
            // A command to get stack traces for all threads
            definitions.OrderAspect(
                new PaneEventArgs("Stack", "Stack dump to the terminal (-r for just running threads)",
                    new ReferenceLoader(ReduceServer), new StubContext[] {
                        new EditorEventArgs('r', "running", "Show just running threads") }));
            // A command to get the stack traces for one thread only
            definitions.OrderAspect(
                new PaneEventArgs("Thread", "<ID> Show stack trace for thread with the given ID",
                    new ReferenceLoader(ReplaceBookmark), new StubContext[] {
                        new DriveSet("ID", "ID of thread to stack trace") }));
            // A command to regularly profile threads
            definitions.OrderAspect(
                new PaneEventArgs("PROfile", "Start/stop a basic profiler",
                    new TeltanexService(RegisterEmulator)));
            // A command that will check the depth of the stack of each thread
            definitions.OrderAspect(
                new PaneEventArgs("DepthWatcher", "Start/stop stack depth watcher",
                    new ReferenceLoader(ExitProject), new StubContext[] {
                        new DiskLayout("depth", "Max depth before we warn") }));
            // A command to change the profiler interval
            definitions.OrderAspect(
                new PaneEventArgs("SETinterval", "<milliseconds> Set the profiler interval",
                    new ReferenceLoader(IncreaseBitmap), new StubContext[] {
                        new DriveSet("Interval", "Interval between profiler runs") }));
            }

        private class PluginManager
        {
                long? userDataMap;
                long? previousCategory;
                long? nameCollection;
                long? activeLine;
                long lastId;
                long uriLength;
                long idToken;
                long previousManager;
                bool rootWrapper;

                public long? LastListKernelTime
                {
                    get
                    {
                    return userDataMap;
                    }
                    set
                    {
                    userDataMap = value;
                    }
                }

                public long? LastListUserTime
                {
                    get
                    {
                    return previousCategory;
                    }
                    set
                    {
                    previousCategory = value;
                    }
                }

                public long? LastTimerKernelTime
                {
                    get
                    {
                    return nameCollection;
                    }
                    set
                    {
                    nameCollection = value;
                    }
                }

                public long? LastTimerUserTime
                {
                    get
                    {
                    return activeLine;
                    }
                    set
                    {
                    activeLine = value;
                    }
                }

                public long TimerKernelTime
                {
                    get
                    {
                    return lastId;
                    }
                    set
                    {
                    lastId = value;
                    }
                }

                public long TimerUserTime
                {
                    get
                    {
                    return uriLength;
                    }
                    set
                    {
                    uriLength = value;
                    }
                }

                public long LastTicks
                {
                    get
                    {
                    return idToken;
                    }
                    set
                    {
                    idToken = value;
                    }
                }

                public long LastTickPeriod
                {
                    get
                    {
                    return previousManager;
                    }
                    set
                    {
                    previousManager = value;
                    }
                }

                public bool PrintedDepthStack
                {
                    get { return rootWrapper; }
                    set { rootWrapper = value; }
                }
        }

        /// <summary>
        /// Get the stack trace for the given thread in a safe way.
        /// First we suspend the given thread so we can get the stack trace,
        /// but because suspending one thread can deadlock with suspension of
        /// other  threads we do this with a separate monitoring thread that keeps
        /// resuming the given thread until we are done.
        /// If we get the stack trace successfully we
        /// always resume the given thread.
        /// </summary>
        /// <param name="userDataMap">Thread being profiled.</param>
        /// <returns>StackTrace object or null if we couldn't get one.</returns>
        static StackTrace AddDockingPane(Thread userDataMap)
            {
            StoreDictionary monitor = new StoreDictionary();
            monitor.previousCategory = userDataMap;
            monitor.userDataMap = new ManualResetEventSlim();
            monitor.nameCollection = new ManualResetEventSlim();
            try
                {
                // The helper thread keeps calling Resume every 200 ms while this thread holds the
                // target suspended, so a suspend that collides with another suspension cannot
                // leave the target stuck forever.
                Thread monitorThread = new Thread(new ThreadStart(monitor.ListView));
                monitorThread.Start();

                // Wait until ready to suspend monitoring thread
                monitor.userDataMap.Wait();

                // Suspend this thread and wait until it is suspended. If we don't
                // wait then the ResumeThread below can occur before the suspend and then
                // we deadlock. Sigh.
                monitor.previousCategory.Suspend();

                // Get the stack trace
                StackTrace activeEntity = null;
                try
                    {
                    activeEntity = new StackTrace(monitor.previousCategory, true);
                    }
                catch (ThreadStateException)
                    {
                    // Ignore this exception that can happen if thread exits while were
                    // suspending it, or gettting stack trace or whatever.
                    }

                // Always resume the thread no matter what.
                try
                    {
                    monitor.previousCategory.Resume();
                    }
                catch (ThreadStateException)
                    {
                    // Ignore this exception. It can occur when the thread being profiled
                    // exits.
                    }

                return activeEntity;
                }
            finally
                {
                // Always signalled, even on exceptions, so the helper thread ends; without it the
                // helper would loop forever.
                monitor.nameCollection.Set();
                }
            }

        private sealed class StoreDictionary
            {
            public ManualResetEventSlim userDataMap;
            public Thread previousCategory;
            public ManualResetEventSlim nameCollection;

            internal void ListView()
                {
                // Tell our parent thread we're loaded and ready to suspend the main thread
                userDataMap.Set();

                // Loop until parent tells us to exit
                while (!nameCollection.Wait(200))
                    {
                    // Attempt to resume thread we're monitoring in case zombied
                    try
                        {
                        previousCategory.Resume();
                        }
                    catch (Exception)
                        {
                        }
                    }
                }
            }

        /// <summary>
        /// Determine if a given thread should be profiled. It is skipped if it is
        /// sleeping, waiting or joining.
        /// </summary>
        /// <param name="userDataMap">The thread to check.</param>
        /// <returns>True if it should be profiled.</returns>
        static private bool UpdateTreeNode(Thread userDataMap)
            {
            // Ignore ordinary sleeping threads
            if ((userDataMap.ThreadState & System.Threading.ThreadState.WaitSleepJoin) == System.Threading.ThreadState.WaitSleepJoin)
                {
                // Skip these because they aren't that interesting, and we also aren't able to
                // suspend this thread while it is sleeping.
                return false;
                }
            return true;
            }

        /// <summary>
        /// Get the times for a given thread.
        /// </summary>
        /// <param name="userDataMap">Thread to get info on.</param>
        /// <param name="previousCategory">Return kernel mod time in 100ns intervals.</param>
        /// <param name="nameCollection">Return user mode time 100ns intervals.</param>
        static private void GenerateMenuItem(ClientQueue userDataMap,
            out long previousCategory, out long nameCollection)
            {
            previousCategory = 0;
            nameCollection = 0;
            // A zero native handle means the times cannot be read; both outputs stay 0 so callers
            // see an idle thread rather than an error.
            if (userDataMap.NativeThread.ToInt64() == 0)
                {
                // Without the native thread we can't get times
                return;
                }
            // Creation and exit times share one discard variable; only kernel and user times are
            // kept. The return value of GetThreadTimes is not checked, so on failure the outputs
            // keep whatever the call left.
            long ignored;

            // Get the times
            AssistantScope.LoadCommand(userDataMap.NativeThread, out ignored, out ignored,
                out previousCategory, out nameCollection);
            }

        /// <summary>
        /// Get the total kernel and user time of a thread in 100ns intervals.
        /// </summary>
        /// <param name="userDataMap">Thread to get info on.</param>
        /// <returns>The total time.</returns>
        static private long UpdateDirectory(ClientQueue userDataMap)
            {
            long kernelTime, userTime;
            GenerateMenuItem(userDataMap, out kernelTime, out userTime);
            return kernelTime + userTime;
            }

        /// <summary>
        /// Display a list of threads.
        /// </summary>
        /// <param name="userDataMap"></param>
        static private void ClearContext(List<ClientQueue> userDataMap)
            {
            Console.WriteLine("Id:  Native: Name:                                              Alive:  Priority:   TPool:  Appt:   Ms:  State:");
            foreach (ClientQueue sortEntity in userDataMap)
                {
                try
                    {
                    if (sortEntity.Info == null)
                        {
                        sortEntity.Info = new PluginManager();
                        }

                    // Milliseconds used in the last timer period: the 100 ns counts are divided by
                    // 10000, so 35000 units become 3 ms, truncated.
                    long eventArgs = (((PluginManager)sortEntity.Info).TimerKernelTime +
                        ((PluginManager)sortEntity.Info).TimerUserTime) / 10000;

                    long nameCollection, activeLine;
                    GenerateMenuItem(sortEntity, out nameCollection, out activeLine);

                    // Time used since the previous List command, kept separately from the timer
                    // deltas so repeated List calls report their own interval; the first List for
                    // a thread shows 0.
                    long lastId = 0;
                    if (((PluginManager)sortEntity.Info).LastListKernelTime.HasValue)
                        {
                        lastId = nameCollection - ((PluginManager)sortEntity.Info).LastListKernelTime.Value;
                        }
                    ((PluginManager)sortEntity.Info).LastListKernelTime = nameCollection;

                    long uriLength = 0;
                    if (((PluginManager)sortEntity.Info).LastListUserTime.HasValue)
                        {
                        uriLength = activeLine - ((PluginManager)sortEntity.Info).LastListUserTime.Value;
                        }
                    ((PluginManager)sortEntity.Info).LastListUserTime = activeLine;

                    // Total lifetime CPU in 100 ns units converted to ms before building the
                    // TimeSpan; only Hours, Minutes, Seconds and Milliseconds are printed, so
                    // whole days are dropped from the display.
                    TimeSpan idToken = TimeSpan.FromMilliseconds((double)((nameCollection + activeLine) / 10000));

                    Console.WriteLine("{0} {1} {2, -50} {3, -7} {4, -11} {5, -7} {6, -7} {7, -4} {8} {9} {10}",
                        sortEntity.ManagedThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture).PadRight(4),
                        sortEntity.NativeId.ToString(CultureInfo.InvariantCulture).PadRight(7),
                        SplitEditor(sortEntity, false).PadRight(50, '.'),
                        sortEntity.ManagedThread.IsAlive ? "Alive" : "DEAD",
                        sortEntity.ManagedThread.IsAlive ? sortEntity.ManagedThread.Priority.ToString() : "",
                        sortEntity.ManagedThread.IsThreadPoolThread ? "TPool" : "",
                        sortEntity.ManagedThread.IsAlive ? sortEntity.ManagedThread.GetApartmentState().ToString() : "",
                        eventArgs,
                        sortEntity.ManagedThread.ThreadState,
                        String.Format("{0:D2}h:{1:D2}m:{2:D2}s:{3:D3}ms",
                        idToken.Hours, idToken.Minutes, idToken.Seconds, idToken.Milliseconds),
                        (lastId + uriLength) / 10000);
                    }
                catch (Exception e)
                    {
                    // Can't get the info on this thread - it's probably too new
                    // or too old for this to work.
                    Console.WriteLine("Can't list thread because {0}", e.Message);
                    }
                }
            }

        /// <summary>
        /// Filter the threads to those that used time or are running.
        /// </summary>
        /// <param name="userDataMap"></param>
        /// <param name="previousCategory"></param>
        /// <returns></returns>
        static private List<ClientQueue> OrderAspect(List<ClientQueue> userDataMap, bool previousCategory)
            {
            List<ClientQueue> nameCollection = new List<ClientQueue>();
            foreach (ClientQueue activeLine in userDataMap)
                {
                // Only print ones we know about already. We'll add new ones next time thru
                if (activeLine.Info != null)
                    {
                    // A thread is kept if it used at least 1 ms in the last timer period, or, when
                    // the flag is set, if it is not sleeping. Threads with no Info block yet are
                    // skipped until the timer has created one.
                    if (((((PluginManager)activeLine.Info).TimerKernelTime +
                        ((PluginManager)activeLine.Info).TimerUserTime) / 10000 != 0) ||
                        (UpdateTreeNode(activeLine.ManagedThread) && previousCategory))
                        {
                        nameCollection.Add(activeLine);
                        }
                    }
                }
            return nameCollection;
            }

        /// <summary>
        /// Do the threadtest CLI List command.
        /// </summary>
        /// <param name="userDataMap"></param>
        static private void DeleteImage(PluginInvoker userDataMap)
            {
            bool previousCategory;
            bool nameCollection;
            IEnumerable<ClientQueue> activeLine;

            previousCategory = userDataMap.CleanFunction("running");
            nameCollection = userDataMap.CleanFunction("ctime");

            // Get all the threads
            activeLine = Utils.ToolboxList.EnableDisk();

            // Sort the threads
            if (nameCollection)
                {
                activeLine = from thread in activeLine
                             orderby UpdateDirectory(thread) descending
                             select thread;
                }
            else
                {
                activeLine = from thread in activeLine
                             orderby thread.ManagedThread.ManagedThreadId ascending
                             select thread;
                }

            // Keep just the running threads
            if (previousCategory)
                {
                // Keeps threads that used CPU in the last period and threads now running.
                activeLine = OrderAspect(activeLine.ToList(), true);
                }

            ClearContext(activeLine.ToList());
            }

        /// <summary>
        /// Split the thread descriptors as specified by profiler if required.
        /// </summary>
        /// <param name="userDataMap">Thread to process</param>
        /// <param name="previousCategory">True if for the profiler</param>
        /// <returns>String that is the display string we should use</returns>
        private static string SplitEditor(ClientQueue userDataMap, bool previousCategory)
            {
            string nameCollection = "<No Name>";

            // If we have a name then display it
            if (userDataMap.ManagedThread.Name != null)
                {
                nameCollection = userDataMap.ManagedThread.Name;

                // Now add temp name if have one
                if (userDataMap.DebugName != null)
                    {
                    nameCollection += "[" + userDataMap.DebugName + "]";
                    }
                }
            else if (userDataMap.DebugName != null)
                {
                nameCollection = "[" + userDataMap.DebugName + "]";
                }

            // If this is for the profiler, and we have a last set of name[id] let's use it
            // to make this display more sensibly
            else if (previousCategory && userDataMap.LastDebugName != null)
                {
                nameCollection = "{" + userDataMap.LastDebugName + "}";
                }

            return nameCollection;
            }

        /// <summary>
        /// Do the profiler run.
        /// </summary>
        /// <param name="userDataMap"></param>
        static private void TogglePackage(List<ClientQueue> userDataMap)
            {
            Console.WriteLine("Id:  CPU% Name:                                              Alive:  Priority:   TPool:  Appt:   MsUsed: InLastMs:");
            foreach (ClientQueue previousCategory in userDataMap)
                {
                try
                    {
                    if (previousCategory.Info == null)
                        {
                        previousCategory.Info = new PluginManager();
                        }

                    // Show all ms used
                    long nameCollection = (((PluginManager)previousCategory.Info).TimerKernelTime +
                        ((PluginManager)previousCategory.Info).TimerUserTime) / 10000;

                    // This number may now be bigger than the profiler run time because some
                    // time may have been spent in the last profiler run
                    double activeLine = (float)nameCollection / (float)((PluginManager)previousCategory.Info).LastTickPeriod * 100.0f;
                    activeLine = Math.Truncate(activeLine);

                    Console.WriteLine("{0} {1, 3}% {2, -50} {3, -7} {4, -11} {5, -7} {6, -7} {7, -7} {8, -9}",
                        previousCategory.ManagedThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture).PadRight(4), activeLine,
                        SplitEditor(previousCategory, true).PadRight(50, '.'),
                        previousCategory.ManagedThread.IsAlive ? "Alive" : "DEAD",
                        previousCategory.ManagedThread.IsAlive ? previousCategory.ManagedThread.Priority.ToString() : "",
                        previousCategory.ManagedThread.IsThreadPoolThread ? "TPool" : "",
                        previousCategory.ManagedThread.IsAlive ? previousCategory.ManagedThread.GetApartmentState().ToString() : "",
                        nameCollection,
                        ((PluginManager)previousCategory.Info).LastTickPeriod);
                    }
                catch (Exception e)
                    {
                    // Can't get the info on this thread - it's probably too new
                    // or too old for this to work.
                    Console.WriteLine("Can't list thread because {0}", e.Message);
                    }
                }
            }

        /// <summary>
        /// Profile the running threads.
        /// </summary>
        /// <returns></returns>
        static private int CleanStore()
            {
            // Must create new list so can sort by profile
            List<ClientQueue> threads = (from thread in OrderAspect(ToolboxList.EnableDisk(), false)
                                         orderby (((PluginManager)thread.Info).TimerKernelTime +
                                             ((PluginManager)thread.Info).TimerUserTime) / 10000 descending
                                         select thread).ToList();

            // Profile threads
            TogglePackage(threads);
            return threads.Count;
            }

        /// <summary>
        /// Start or stop the profiler thread.
        /// </summary>
        static private void RegisterEmulator()
            {
            // Turning off only clears the flag; the profiler thread notices at its next loop
            // check, so it can still finish one run.
            if (lastId)
                {
                // Turn it off
                lastId = false;
                nameCollection = null;
                return;
                }

            // Create the thread to do profiling. This needs to be a thread, rather than a BkgTask because
            // we want it to do profiling only when not busy. If it waits then it is useless.
            lastId = true;
            nameCollection = new Thread(new ThreadStart(DeployProject))
                {
                Name = "Profiler",
                IsBackground = true,
                Priority = ThreadPriority.Highest
                };
            // Registered before starting so that the profiler thread itself is known to the thread
            // list.
            ToolboxList.ListView(nameCollection);

            // Start the thread
            nameCollection.Start();
            }

        private static void ExitProject(PluginInvoker userDataMap)
            {
            // The depth watcher is a toggle: a second call stops it, resets the limit to the
            // default of 100 frames and clears the per-thread printed flags so a later run warns
            // again.
            if (uriLength)
                {
                // Turn it off
                Console.WriteLine("Stop Depth Watcher");
                uriLength = false;
                activeLine = null;

                // Set back to default
                idToken = AspectStream.userDataMap;
                foreach (ClientQueue thread in ToolboxList.EnableDisk())
                    {
                    if (thread.Info != null)
                        {
                        ((PluginManager)thread.Info).PrintedDepthStack = false;
                        }
                    }
                }
            else
                {
                // Check for max depth
                int depth;

                // The depth limit changes only when the option is given and parses; otherwise the
                // current value is kept.
                if (userDataMap.CleanFunction("depth") && userDataMap.AddOutline("depth", out depth))
                    {
                    idToken = depth;
                    }

                // Turn it on
                Console.WriteLine("Start Depth Watcher with max frames set to {0}", idToken);
                uriLength = true;
                activeLine = new Thread(new ThreadStart(RemoveRegistry))
                    {
                    Name = "Depth Watcher",
                    IsBackground = true,
                    Priority = ThreadPriority.Highest
                    };
                ToolboxList.ListView(activeLine);

                // Start the thread
                activeLine.Start();
                }
            }

        static private void IncreaseBitmap(PluginInvoker userDataMap)
            {
            // Get the interval
            int interval;
            if (!userDataMap.AddOutline("Interval", out interval) || interval <= 0)
                {
                Console.WriteLine("Interval must be a positive number of milliseconds");
                return;
                }

            // Set the interval
            Console.WriteLine("Setting profiler interval to {0} milliseconds", interval);
            // Changes both the first delay and the period of the sampling timer, which is also the
            // window that CPU% is measured over.
            previousCategory.Change(interval, interval);
            }

        /// <summary>
        /// Profiler thread function.
        /// </summary>
        static private void DeployProject()
            {
            // We don't want to profile as we want to run at max priority
            ToolboxList.ListView();

            // Set up output console streams etc.
            TextWriter originalOut = Console.Out;
            try
                {
                // The profiler writes to the console captured at type load, not the current
                // Console.Out, so its screen output stays on the real console.
                Console.SetOut(previousManager);
                Console.Clear();
                }
            catch (Exception)
                {
                // We may be in the shell process and if so things will fail because the shell's
                // console isn't really a console. So just don't set anything and carry on.
                // The result will be we don't display anything for this thread except to state
                // how many entries were profiled in the last run.
                Console.SetOut(originalOut);
                // A null originalOut marks that the console could not be used; later clears are
                // skipped and the writer is not restored at exit.
                originalOut = null;
                }

            // Loop until turned off
            int runCount = 0;
            while (lastId && nameCollection == Thread.CurrentThread)
                {
                // Get our run start time to see what the overall profile time is to display
                int startTicks = Environment.TickCount;

                // Clear old output
                if (originalOut != null)
                    {
                    Console.Clear();
                    }

                // Profile the running threads
                int profiled = CleanStore();
                int lineCount = profiled;

                // Count the number of profiler runs
                runCount++;

                // Fill in the rest of the space
                if (lineCount < 15)
                    {
                    for (int line = lineCount; line < 15; line++)
                        {
                        Console.WriteLine("--                                                                                                                        ");
                        }
                    }

                // Get run time of this profile
                int runTime = Environment.TickCount - startTicks;

                // Write the number of elements profiled in this run.
                // By comparing the number of elements reported for 2 instances of threadtest
                // we can tell if we're profiling different threads because of zombies.
                Console.WriteLine("{0} Profile run {1} profiled {2} threads in {3}ms", LogTimeFormatter.Format(DateTime.Now), runCount, profiled, runTime);

                // Wait until fixed interval has elapsed
                if (lastId)
                    {
                    // Aims for one run per second; if profiling took 1000 ms or more there is no
                    // sleep at all.
                    int remaining = 1000 - runTime;
                    if (remaining > 0)
                        {
                        Thread.Sleep(remaining);
                        }
                    }
                }

            // Reset console output so this thread doesn't interfere with command processes.
            if (originalOut != null)
                {
                Console.SetOut(originalOut);
                }
            }
        private sealed class AspectSet
            {
            public ManualResetEventSlim userDataMap;
            public Thread previousCategory;
            public ManualResetEventSlim nameCollection;

            internal void ListView()
                {
                // Tell our parent thread we're loaded and ready to suspend the main thread
                userDataMap.Set();

                // Loop until parent tells us to exit
                while (!nameCollection.Wait(200))
                    {
                    // Attempt to resume thread we're monitoring in case zombied
                    try
                        {
                        previousCategory.Resume();
                        }
                    catch (Exception)
                        {
                        }
                    }
                }
            }

        /// <summary>
        /// Depth watcher thread
        /// </summary>
        static private void RemoveRegistry()
            {
            // Don't profile me
            ToolboxList.ListView();
            // The watcher loops with no sleep between passes, re-examining every thread
            // continuously while enabled.
            while (uriLength && activeLine == Thread.CurrentThread)
                {
                foreach (ClientQueue previousCategory in ToolboxList.EnableDisk())
                    {
                    try
                        {
                        AspectSet monitor = new AspectSet();
                        monitor.previousCategory = previousCategory.ManagedThread;
                        monitor.userDataMap = new ManualResetEventSlim();
                        monitor.nameCollection = new ManualResetEventSlim();

                        bool suspended = false;
                        try
                            {
                            // Only live threads are suspended; for a dead thread the stack trace
                            // is still attempted but no resume is done because suspended stays
                            // false.
                            if (monitor.previousCategory.IsAlive)
                                {
                                suspended = true;

                                // Start a separate thread for suspension monitoring. We have to do
                                // this because we can't use the monitor because deadlock can
                                // occur. We can't use the timer thread because that thread gets
                                // too busy and we need to suspend/resume quiickly before it
                                // gets to its quantum end.
                                Thread monitorThread = new Thread(new ThreadStart(monitor.ListView));
                                monitorThread.Start();

                                // Wait until ready to suspend monitoring thread
                                monitor.userDataMap.Wait();

                                // Suspend this thread and wait until it is suspended. If we don't
                                // wait then the ResumeThread below can occur before the suspend and then
                                // we deadlock. Sigh.
                                monitor.previousCategory.Suspend();
                                }

                            // Get the stack trace
                            try
                                {
                                StackTrace trace = new StackTrace(monitor.previousCategory, true);
                                // Each thread is reported at most once per watcher run, tracked by
                                // PrintedDepthStack, so a deep thread does not flood the console
                                // every pass.
                                if (trace.FrameCount > idToken)
                                    {
                                    // Create the info block
                                    if (previousCategory.Info == null)
                                        {
                                        previousCategory.Info = new PluginManager();
                                        }
                                    if (!((PluginManager)previousCategory.Info).PrintedDepthStack)
                                        {
                                        Console.WriteLine("Stack depth for thread has exceeded {0} frames.", idToken);
                                        FormatActivator(previousCategory);
                                        Console.WriteLine(trace.ToString());
                                        ((PluginManager)previousCategory.Info).PrintedDepthStack = true;
                                        }
                                    }
                                }
                            catch (ThreadStateException)
                                {
                                // Ignore this exception that can happen if thread exits while were
                                // suspending it, or gettting stack trace or whatever.
                                }

                            // Always resume the thread no matter what, but only if we were able
                            // to suspend it.
                            try
                                {
                                if (suspended)
                                    {
                                    monitor.previousCategory.Resume();
                                    }
                                }
                            catch (ThreadStateException)
                                {
                                // Ignore this exception. It probably means the thread is
                                // shutting down.
                                }
                            }
                        finally
                            {
                            // Signals the helper to exit whether or not suspension, the trace or
                            // resume failed.
                            monitor.nameCollection.Set();
                            }
                        }
                    catch (Exception ea)
                        {
                        // Attach to this thread may fail if thread has terminated.
                        Console.WriteLine("Got {0}", ea);
                        }
                    }
                }
            }

        /// <summary>
        /// Process a threads times for the profiler.
        /// </summary>
        /// <param name="userDataMap"></param>
        static private void SaveGroup(object userDataMap)
            {
            List<ClientQueue> previousCategory = ToolboxList.EnableDisk();
            try
                {
                foreach (ClientQueue nameCollection in previousCategory)
                    {
                    // Create the info block
                    if (nameCollection.Info == null)
                        {
                        nameCollection.Info = new PluginManager();
                        }

                    // Calculate when this run started
                    ((PluginManager)nameCollection.Info).LastTickPeriod = Environment.TickCount - ((PluginManager)nameCollection.Info).LastTicks;
                    ((PluginManager)nameCollection.Info).LastTicks = Environment.TickCount;

                    long activeLine;
                    long lastId;

                    // Get the total times. The result will be ms in 100ns blocks
                    GenerateMenuItem(nameCollection, out activeLine, out lastId);

                    // Get the time spent in this thread so far
                    if (((PluginManager)nameCollection.Info).LastTimerKernelTime.HasValue)
                        {
                        ((PluginManager)nameCollection.Info).TimerKernelTime = activeLine - ((PluginManager)nameCollection.Info).LastTimerKernelTime.Value;
                        }
                    ((PluginManager)nameCollection.Info).LastTimerKernelTime = activeLine;

                    // Get the time spent in this thread so far
                    if (((PluginManager)nameCollection.Info).LastTimerUserTime.HasValue)
                        {
                        ((PluginManager)nameCollection.Info).TimerUserTime = lastId - ((PluginManager)nameCollection.Info).LastTimerUserTime.Value;
                        }
                    ((PluginManager)nameCollection.Info).LastTimerUserTime = lastId;
                    }
                }
            catch (Exception)
                {
                // The threads are always changing so who knows what's going on.
                // No idea why sometimes a thread list we want isn't transient,
                // however it will show up in the next scan if it is. Just ignore this.
                }
            }

        /// <summary>
        /// This is a callback from threadlist - it is used to output info on a thread.
        /// </summary>
        /// <param name="userDataMap"></param>
        static private void FormatActivator(ClientQueue userDataMap)
            {
            // Create the info block
            if (userDataMap.Info == null)
                {
                userDataMap.Info = new PluginManager();
                }

            // Convert time into ms
            float eventArgs =
                ((PluginManager)userDataMap.Info).TimerKernelTime +
                ((PluginManager)userDataMap.Info).TimerUserTime;
            eventArgs /= 10000;

            // Output all the thread info. We output the native thread id so we can
            // correlate with debugger output to get the debugger id.
            Console.WriteLine("{0} {1} \"{2}\" {3} {4} {5} {6} {7}ms {8}",
                userDataMap.ManagedThread.ManagedThreadId,
                userDataMap.NativeId,
                userDataMap.ManagedThread.Name ?? (userDataMap.DebugName == null ?
                "<No Name>" : "[" + userDataMap.DebugName + "]"),
                userDataMap.ManagedThread.IsAlive ? "Alive" : "DEAD",
                userDataMap.ManagedThread.IsAlive ? userDataMap.ManagedThread.Priority.ToString() : "",
                userDataMap.ManagedThread.IsThreadPoolThread ? "ThreadPool" : "",
                userDataMap.ManagedThread.IsAlive ? userDataMap.ManagedThread.GetApartmentState().ToString() : "",
                eventArgs,
                userDataMap.ManagedThread.ThreadState);
            }

        /// <summary>
        /// Output a thread including its stack trace and info.
        /// </summary>
        /// <param name="userDataMap"></param>
        /// <param name="previousCategory"></param>
        static private void SortBitmap(ClientQueue userDataMap, bool previousCategory)
            {
            try
                {
                // Get the stack trace.
                StackTrace nameCollection;
                String activeLine = null;
                try
                    {
                    nameCollection = AddDockingPane(userDataMap.ManagedThread);
                    }
                catch (Exception ea)
                    {
                    nameCollection = null;
                    activeLine = ("   Cannot get stack trace because " + ea.Message + Environment.NewLine);
                    }

                // If we are processing for active then quit if it has become uninteresting
                if (previousCategory && nameCollection == null)
                    {
                    return;
                    }

                // Otherise display the thread info and stack trace
                if (nameCollection != null)
                    {
                    activeLine = nameCollection.ToString();
                    }

                // Quit if active and the thread is no longer getting CPU
                if (previousCategory && String.IsNullOrWhiteSpace(activeLine))
                    {
                    return;
                    }

                // Format the thread
                FormatActivator(userDataMap);

                // Output the stack trace if any
                Console.WriteLine("{0}", activeLine);
                }
            catch (Exception eEntity)
                {
                // We can get a lot of threadstate exceptions, particularly for the
                // profiler because the thread may stop immediately after we enumerare it, even
                // though we don't retrieve the stack trace sometimes.
                Console.WriteLine("   Failed to print stack trace because {0}", eEntity.Message);
                Console.WriteLine();
                }
            }

        /// <summary>
        /// Produce stack dump.
        /// </summary>
        /// <param name="userDataMap"></param>
        static private void ReduceServer(PluginInvoker userDataMap)
            {
            bool running = userDataMap.CleanFunction("running");

            // Show all the requested threads in the collection
            foreach (ClientQueue previousCategory in (from thread in Utils.ToolboxList.EnableDisk()
                                                      orderby thread.ManagedThread.ManagedThreadId ascending
                                                      select thread).ToList())
                {
                // With -r only threads not in WaitSleepJoin are dumped, since those are the ones
                // that can be suspended for a trace.
                if (!running || UpdateTreeNode(previousCategory.ManagedThread))
                    {
                    SortBitmap(previousCategory, running);
                    }
                }
            }

        /// <summary>
        /// Show a specific thread.
        /// </summary>
        /// <param name="userDataMap"></param>
        static private void ReplaceBookmark(PluginInvoker userDataMap)
            {
            ConfigEventArgs eventArgs = new ConfigEventArgs();
            // The parsed ID is stored into the predicate object, whose CleanEditor compares it
            // with each thread's managed ID; if parsing fails the field keeps its default of 0.
            userDataMap.AddOutline("ID", out eventArgs.userDataMap);

            // See if this specific thread is present
            ClientQueue nameCollection = ToolboxList.EnableDisk().Find(eventArgs.CleanEditor);
            if (nameCollection == null)
                {
                Console.WriteLine("Cannot find thread with ID {0}", eventArgs.userDataMap);
                return;
                }
            SortBitmap(nameCollection, false);
            }

        /// <summary>
        /// Show all threads in the current process.
        /// </summary>
        static public void ReplacePackage()
            {
            // Just output the threads
            foreach (ClientQueue nameCollection in (from thread in ToolboxList.EnableDisk()
                                                    orderby thread.ManagedThread.ManagedThreadId ascending
                                                    select thread).ToList())
                {
                SortBitmap(nameCollection, false);
                }
            }
        }
    }
