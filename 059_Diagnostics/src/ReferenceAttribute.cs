/*
 * Watches and exercises garbage collection and memory use. The constructor stores byte thresholds
 * and registers console commands in a "Garbage" group. Their handlers show GC settings, set the
 * latency mode, force collections, grab and free memory chunks, and start or stop a periodic
 * printout. It then starts a GcWatcher finalizer chain and a background reporter thread. Every 10
 * s the reporter samples managed and working-set memory and logs large changes. It raises the
 * static events nextQuery, firstId and nodeAvailable when use goes high, stays over the maximum
 * past a grace period, and drops back below the normal level.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime;
using System.Text;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// A class to run garbage collection and monitor memory usage.
    /// </summary>
    public class ReferenceAttribute
    {
        /// <summary>
        /// Powers of 1024: lockEnabled is 1,048,576 and currentData 1,073,741,824. windowHeader
        /// (104,857,600) and variableCount (26,214,400) are the default report deltas for managed
        /// and physical memory.
        /// </summary>
        public const long lastOptions = 1024;
        public const long lockEnabled = lastOptions * lastOptions;
        public const long currentData = lockEnabled * lastOptions;
        public const long windowHeader = 100 * lockEnabled;
        public const long variableCount = 25 * lockEnabled;

        /// <summary>
        /// Byte thresholds fixed at construction. The defaults of long.MaxValue for maxMemory and
        /// highMemory, and 0 for normalMemory, mean the reporter's high, maximum and back-to-normal
        /// checks never pass.
        /// </summary>
        private readonly long maxMemory;
        private readonly long highMemory;
        private readonly long normalMemory;
        private readonly long memoryDelta;
        private readonly long memoryDeltaPhysical;
        private const long highMemoryGracePeriod = 30 * 1000; // 30 sec grace before it's a real warning
        /// <summary>
        /// Baselines of the last logged sample; the reporter logs again only when a new sample
        /// leaves the band of plus or minus the delta around them.
        /// </summary>
        private long memoryUsed;
        private long physicalMemoryUsed;
        /// <summary>
        /// isMemoryHigh marks an open high-use episode and wasMemoryVeryHigh that its maximum event
        /// has already fired; both are cleared together once use falls below normalMemory.
        /// </summary>
        private bool wasMemoryVeryHigh;
        private bool isMemoryHigh;
        /// <summary>
        /// Holds an Environment.TickCount value, with 0 meaning that no grace timing has started.
        /// </summary>
        private long warningStartTime;
        /// <summary>
        /// Static, so the Message command toggles it for every instance and for the GcWatcher
        /// finalizer.
        /// </summary>
        private static bool showMessages;

        static readonly SeverityTraceSource ts = new SeverityTraceSource("GarbageTest", SourceLevels.Information);
        /// <summary>
        /// Per-generation collection counts seen on the reporter's previous pass; GcWatcher keeps
        /// its own array of the same name, so the two count deltas independently.
        /// </summary>
        static readonly int[] lastCollectionCount = new int[GC.MaxGeneration + 1];
        public delegate void PaneSite(string message);
        public static event PaneSite categoryCount;

        public static void ToggleToolbar(string caller, bool lohCompaction = true)
        {
            ts.TraceEvent(TraceEventType.Information, 0, "Collecting garbage on behalf of \"{0}\"{1}.",
                caller, lohCompaction ? " (including LOH)" : "");
            // CompactOnce applies to the next blocking full collection only. The first Collect
            // queues finalizable objects, WaitForPendingFinalizers runs them, and the second
            // Collect reclaims what those finalizers released. Because of the one-second sleep,
            // the logged time is always about 1000 ms or more.
            int start = Environment.TickCount;
            if (lohCompaction)
                GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            System.Threading.Thread.Sleep(1000);
            GC.Collect();
            int end = Environment.TickCount;
            ts.TraceEvent(TraceEventType.Information, 0, "Collecting garbage took {0}ms", end - start);
        }

        /// <summary>
        /// Creates a new instance with the specified parameters
        /// </summary>
        /// <param name="maxMemory">Max memory in bytes</param>
        /// <param name="highMemory">High memory in bytes</param>
        /// <param name="normalMemory">Normal memory in bytes</param>
        /// <param name="deltaPhysicalMemory">Delta in physical memory to generate status messages in bytes</param>
        /// <param name="deltaMemory">Delta in memory to generate status messages in bytes</param>
        public ReferenceAttribute(long maxMemory = long.MaxValue, long highMemory = long.MaxValue, long normalMemory = 0,
            long deltaPhysicalMemory = variableCount, long deltaMemory = windowHeader)
        {
            this.maxMemory = maxMemory;
            this.highMemory = highMemory;
            this.normalMemory = normalMemory;
            // A zero delta falls back to the default, so passing 0 does not log on nearly every
            // sample.
            this.memoryDelta = deltaMemory == 0 ? windowHeader : deltaMemory;
            this.memoryDeltaPhysical = deltaPhysicalMemory == 0 ? variableCount : deltaPhysicalMemory;

            // Handlers are registered as delegates bound to this instance, so the commands use its
            // thresholds, chunk list and monitor timer.
            EmulatorProvider group = Singleton<AddinEventArgs>.Instance.FormatDockingPane("Garbage", "Garbage collection tests");
            group.RebuildDialog(new PartitionTree("Show", "Show garbage collector settings", this.ShowSettings));
            group.RebuildDialog(new PartitionTree(name: "SETLatency", desc: "Sets latency mode", process: this.SetLatency,
                arguments: new ResourceSite[] {
                    new Project("mode", "Latency mode to use (" + this.GetEnumNames(typeof(GCLatencyMode)) + ")")
            }));
            group.RebuildDialog(new PartitionTree(name: "COllect", desc: "Force garbage collector to run, with arguments.", process: this.CollectGarbage,
                arguments: new ResourceSite[] {
                    new Project("generation", "Generation to collect"),
                    new Project("mode", "Mode for garbage collection (" + this.GetEnumNames(typeof(GCCollectionMode)) + ")")
            }));

            group.RebuildDialog(new PartitionTree(name: "Force", desc: "Force a full GC in the same way the app does.", process: this.ForceCollect,
                arguments: new ResourceSite[] {
                    new DriveList("loh", "Compact Large Object Heap"),
            }));

            group.RebuildDialog(new PartitionTree(name: "GRAB", desc: "Grab some memory", process: this.GrabMemory,
                arguments: new ResourceSite[] {
                    new Project("bytes", "Size in bytes of chunk to grab"),
                    new DriveList("num", "Number of chunks to grab")
            }));
            group.RebuildDialog(new PartitionTree(name: "FREE", desc: "Free some memory", process: this.FreeMemory,
                arguments: new ResourceSite[] {
                    new DriveList("num", "Number of chunks to remove"),
            }));
            group.RebuildDialog(new PartitionTree(name: "MONitor", desc: "Monitor memory usage: Monitor (start/stop) [milliseconds between checks]", process: this.Monitor,
                arguments: new ResourceSite[] {
                    new Project("state", "start/stop"),
                    new DriveList("time", "Time in milliseconds between messages. 0 to disable")
            }));
            group.RebuildDialog(new PartitionTree("Message", "Toggles showing of GC messages on the status bar", this.ToggleMessages));

            // The reporter is a background thread, so it does not keep the process alive; it is
            // handed to DirectoryConverter.ProcessToolbar after starting.
            GcWatcher.Start();
            this.memoryUsed = GC.GetTotalMemory(false);
            this.physicalMemoryUsed = Process.GetCurrentProcess().WorkingSet64;
            Thread reporter = new Thread(this.ReportMemorySize) { IsBackground = true, Name = "Memory Size Reporter", Priority = ThreadPriority.Highest };
            reporter.Start();
            DirectoryConverter.ProcessToolbar(reporter);
        }
        public static event EventHandler firstId;
        public static event EventHandler nextQuery;
        public static event EventHandler nodeAvailable;

        private static void ShowMessage(string message)
        {
            // Delivery needs both the showMessages switch and at least one categoryCount
            // subscriber.
            if (!showMessages)
                return;
            if (categoryCount != null)
                categoryCount(message);
        }

        private string GetEnumNames(Type enumType)
        {
            // Every name is followed by a separator, so an enum with names A and B yields "A|B|".
            string[] names = Enum.GetNames(enumType);
            StringBuilder sb = new StringBuilder();
            foreach (string name in names)
            {
                sb.Append(name);
                sb.Append("|");
            }
            return sb.ToString();
        }

        private void ForceCollect(StubLoader cmd)
        {
            // Without a "loh" argument the collection compacts the large object heap, the same as
            // ToggleToolbar's default.
            if (cmd.ViewTeltanex("loh"))
            {
                bool loh;
                cmd.HideSymbol("loh", out loh);
                ToggleToolbar("YOU", loh);
            }
            else
                ToggleToolbar("YOU", true);
        }

        private void ToggleMessages()
        {
            showMessages = !showMessages;
            Console.WriteLine("{0} GC messages on status bar.", showMessages ? "Show" : "Don't show");
        }
        private void Monitor(StubLoader cmd)
        {
            if (!cmd.ViewTeltanex("state"))
            {
                Console.WriteLine("You must specify 'start' or 'stop', e.g. \"Monitor start\"");
                return;
            }
            string state;
            cmd.BuildQueue("state", out state);
            // Case is ignored, so "START" works; any other word prints the usage line.
            bool start = state.Equals("start", StringComparison.InvariantCultureIgnoreCase);
            bool stop = state.Equals("stop", StringComparison.InvariantCultureIgnoreCase);
            if (!start && !stop)
            {
                Console.WriteLine("You must specify 'start' or 'stop', e.g. \"Monitor start\"");
                return;
            }
            if (stop)
            {
                Console.WriteLine("Monitor stopped");
                // Infinite due time and period idle the timer without disposing it, so a later
                // start reuses it.
                memMonitorTimer.Change(Timeout.Infinite, Timeout.Infinite);
                return;
            }
            // Due time 0 prints at once; the period defaults to 1000 ms, and a time of 0 makes
            // System.Threading.Timer fire only that one immediate callback.
            int time = 1000;
            if (cmd.ViewTeltanex("time"))
                cmd.OpenProject("time", out time);
            memMonitorTimer.Change(0, time);
            Console.WriteLine("Monitor started. Checking every {0} milliseconds", time);
        }
        /// <summary>
        /// Use a timer rather than a thread, to limit the use of resources...
        /// </summary>
        /// <param name="ctx"></param>
        static void ShowMonitorInformation(object ctx)
        {
            try
            {
                // Runs as a timer callback. A failure is traced and swallowed unless
                // ProcessUtil.HideEmulator is set; ChangeToolbox in finally pairs with BuildQueue
                // on every path.
                DirectoryConverter.BuildQueue("ShowMonitorInformation");
                Console.WriteLine("Memory used {0}", TreeNode.ClearLine(GC.GetTotalMemory(false)));
            }
            catch (Exception ex)
            {
                ts.TraceEvent(TraceEventType.Error, 0, "ShowMonitorInformation failed with {0}", ex);
                if (ProcessUtil.HideEmulator)
                    throw;
            }
            finally
            {
                DirectoryConverter.ChangeToolbox();
            }
        }

        private void OnMaxMemoryExceeded()
        {
            // The events are static and shared by all instances, with this instance as sender;
            // each raiser is called only from the reporter thread.
            if (firstId != null)
                firstId(this, EventArgs.Empty);
        }
        private void OnMemoryHigh()
        {
            if (nextQuery != null)
                nextQuery(this, EventArgs.Empty);
        }
        private void OnMemoryNormal()
        {
            if (nodeAvailable != null)
                nodeAvailable(this, EventArgs.Empty);
        }

        /// <summary>
        /// Holding the arrays here keeps grabbed memory reachable until FreeMemory removes them.
        /// </summary>
        private readonly List<byte[]> grabbedChunks = new List<byte[]>();

        /// <summary>
        /// Built with only a callback, so it does not fire until Monitor calls Change.
        /// </summary>
        private readonly Timer memMonitorTimer = new Timer(new TimerCallback(ShowMonitorInformation));

        private void GrabMemory(StubLoader cmd)
        {
            if (cmd.ViewTeltanex("bytes"))
            {
                int bytesize;
                cmd.OpenProject("bytes", out bytesize);
                int num = 1;
                if (cmd.ViewTeltanex("num"))
                    cmd.OpenProject("num", out num);

                // The total is computed in long: 1,000,000 bytes times 3,000 chunks is
                // 3,000,000,000, beyond int.MaxValue.
                Console.WriteLine("Grabbing {0} chunks of {1}, total {2}", num, TreeNode.ClearLine((long)bytesize), TreeNode.ClearLine((long)bytesize * num));
                for (int i = 0; i < num; i++)
                {
                    byte[] mem = new byte[bytesize];
                    grabbedChunks.Add(mem);
                }
            }
            else
                Console.WriteLine("You must specify the number of bytes to grab");
        }

        private void FreeMemory(StubLoader cmd)
        {
            // Defaults to every chunk; a larger requested count is clamped to the list size.
            int num = grabbedChunks.Count;
            if (cmd.ViewTeltanex("num"))
            {
                cmd.OpenProject("num", out num);
                if (num > grabbedChunks.Count)
                    num = grabbedChunks.Count;
            }
            Console.WriteLine("Freeing {0} chunks...", num);
            // A long, so the total holds when the freed chunks add up to more than int.MaxValue
            // bytes.
            long freedBytes = 0;
            // Walks down from num - 1 to 0, so a removal never shifts an index still to be
            // visited, and the oldest num chunks go. Example: five chunks and num 2 remove index
            // 1, then 0, keeping the three newest. A negative num removes nothing.
            for (int i = num - 1; i >= 0; i--)
            {
                freedBytes += grabbedChunks[i].Length;
                grabbedChunks.RemoveAt(i);
            }
            Console.WriteLine("Freed {0} in total. Now {1} chunks left.", TreeNode.ClearLine((long)freedBytes), grabbedChunks.Count);
        }

        private void CollectGarbage(StubLoader cmd)
        {
            int generation;
            GCCollectionMode mode;

            // Both arguments go to GC.Collect with no range check here; GC.Collect throws
            // ArgumentOutOfRangeException for a negative generation.
            cmd.OpenProject("generation", out generation);
            cmd.ChangeToolbox<GCCollectionMode>("mode", out mode);
            GC.Collect(generation, mode);
        }

        private void ReportMemorySize()
        {
            DirectoryConverter.ProcessToolbar();
            try
            {
                // Previous sample, used only for the "Freed up" trace; memoryUsed and
                // physicalMemoryUsed are the separate logging baselines.
                long lastMemoryUsed = GC.GetTotalMemory(false);
                long lastPhysicalMemoryUsed = Process.GetCurrentProcess().WorkingSet64;
                while (!DeploymentProvider.ApplicationIsShuttingDown)
                {
                    // Shutdown is noticed only after the current 10-second sleep ends.
                    Thread.Sleep(10000);
                    long mem = GC.GetTotalMemory(false);
                    String gc = String.Empty;
                    // Builds a summary of collections since the last pass, e.g. "[0:3][2:1]" when
                    // generation 0 ran three times and generation 2 once; generations with no new
                    // runs are left out.
                    for (int i = 0; i <= GC.MaxGeneration; i++)
                    {
                        int colCount = GC.CollectionCount(i);
                        if (colCount > lastCollectionCount[i])
                            gc += "[" + i + ":" + (colCount - lastCollectionCount[i]) + "]";
                        lastCollectionCount[i] = colCount;
                    }
                    // ShouldTrace is checked first, so the size text is built only when verbose
                    // tracing is on.
                    if (mem < lastMemoryUsed && ts.Switch.ShouldTrace(TraceEventType.Verbose))
                    {
                        ts.TraceEvent(TraceEventType.Verbose, 0, "Freed up {0} {1}", TreeNode.ClearLine(lastMemoryUsed - mem), gc);
                    }
                    lastMemoryUsed = mem;
                    long phyMem = Process.GetCurrentProcess().WorkingSet64;
                    // Logs when either counter leaves its band around the last logged value, then
                    // makes this sample the new baseline. Example: with a 500 MiB baseline and the
                    // 100 MiB default delta, it logs once managed memory passes 600 MiB or drops
                    // below 400 MiB.
                    if (mem > memoryUsed + memoryDelta || mem < memoryUsed - memoryDelta ||
                        phyMem > physicalMemoryUsed + memoryDeltaPhysical || phyMem < physicalMemoryUsed - memoryDeltaPhysical)
                    {
                        ts.TraceEvent(TraceEventType.Information, 0, "GC memory used {0} total physical memory used {1}",
                            TreeNode.ClearLine(GC.GetTotalMemory(false)), TreeNode.ClearLine(phyMem));
                        memoryUsed = mem;
                        physicalMemoryUsed = phyMem;
                    }
                    // Either counter above highMemory opens an episode once; nextQuery fires only
                    // on that change, and the stored tick starts the grace period.
                    if (mem > highMemory || phyMem > highMemory)
                    {
                        if (!isMemoryHigh)
                        {
                            ts.TraceEvent(TraceEventType.Warning, 0, "Memory use is high. GC memory used is {0}, physical memory used is {1}. Anything above {2} is high.",
                                TreeNode.ClearLine(mem), TreeNode.ClearLine(phyMem), TreeNode.ClearLine(highMemory));
                            isMemoryHigh = true;
                            warningStartTime = Environment.TickCount;
                            OnMemoryHigh();
                        }
                    }
                    if (mem > maxMemory || phyMem > maxMemory)
                    {
                        // Fires once per high-use episode, since wasMemoryVeryHigh is cleared when
                        // use is back to normal; the maximum must stay exceeded 30 s after the high warning
                        // began, or after the maximum was first exceeded if no high warning came.
                        if (warningStartTime == 0)
                            warningStartTime = Environment.TickCount;
                        // The tick difference is cast to uint so it stays right across TickCount
                        // wraparound: a start of int.MaxValue - 1000 and a current count of
                        // int.MinValue + 29000 give 30001, just over the 30000 ms grace period.
                        if (!wasMemoryVeryHigh
                            && unchecked((uint)(Environment.TickCount - (int)warningStartTime)) > highMemoryGracePeriod)
                        {
                            ts.TraceEvent(TraceEventType.Error, 0, "Maximum memory use exceeded for longer than the grace period. GC memory used {0}, physical memory used {1}. Maximum is {2}.",
                                TreeNode.ClearLine(mem), TreeNode.ClearLine(phyMem), TreeNode.ClearLine(maxMemory));
                            wasMemoryVeryHigh = true;
                            OnMaxMemoryExceeded();
                        }
                    }
                    else if (!isMemoryHigh)
                        warningStartTime = 0;
                    // Both counters must be below normalMemory, so values between normal and high
                    // leave the episode open. Clearing all three fields lets the next episode
                    // warn, time and raise firstId again.
                    if (mem < normalMemory && phyMem < normalMemory)
                    {
                        if (isMemoryHigh)
                        {
                            ts.TraceEvent(TraceEventType.Information, 0, "GC memory use back to {0}, physical memory use is {1}. Below the normal upper level of {2}",
                                TreeNode.ClearLine(mem), TreeNode.ClearLine(phyMem), TreeNode.ClearLine(normalMemory));
                            isMemoryHigh = false;
                            wasMemoryVeryHigh = false;
                            warningStartTime = 0;
                            OnMemoryNormal();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the thread after this trace, and no more samples or events
                // follow.
                ts.TraceEvent(TraceEventType.Error, 0, "Memory size reporter thread exits due to {0}", ex);
            }
        }

        private void ShowSettings()
        {
            // Prints the thresholds, GC mode and per-generation counts such as "0:12 1:4 2:1 ",
            // then the current managed, working-set and peak working-set sizes.
            Console.WriteLine("Max allowed memory use: {0} High memory use: {1} Normal memory use: {2}",
                TreeNode.ClearLine(maxMemory), TreeNode.ClearLine(highMemory), TreeNode.ClearLine(normalMemory));
            Console.WriteLine("Garbage collection in server mode {0}", GCSettings.IsServerGC);
            Console.WriteLine("Garbage collection latency mode {0}", GCSettings.LatencyMode);
            Console.WriteLine("Garbage collections runs: ");
            for (int i = 0; i <= GC.MaxGeneration; i++)
            {
                Console.Write("{0}:{1} ", i, GC.CollectionCount(i));
            }
            Console.WriteLine("Memory used according to garbage collector {0}", TreeNode.ClearLine(GC.GetTotalMemory(false)));
            Console.WriteLine("Total physical memory used {0}", TreeNode.ClearLine(Process.GetCurrentProcess().WorkingSet64));
            Console.WriteLine("Maximum physical memory used {0}", TreeNode.ClearLine(Process.GetCurrentProcess().PeakWorkingSet64));
            Console.WriteLine("Runtime environment Version: {0}", Environment.Version);
        }

        private void SetLatency(StubLoader cmd)
        {
            GCLatencyMode latencyMode;
            cmd.ChangeToolbox<GCLatencyMode>("mode", out latencyMode);
            GCSettings.LatencyMode = latencyMode;
            // Prints the mode read back from GCSettings rather than the parsed argument, so the
            // output shows what the runtime kept.
            Console.WriteLine("Latency mode set to {0} NOTE THAT ASSIGNER MIGHT CHANGE THIS!", GCSettings.LatencyMode);
        }

        /// <remarks>
        /// Finalizers won't necessarily be called on exit.
        /// Process must be in the foreground for them to run, and explicitly calling
        /// Environment.Exit means none are called...
        /// see http://msdn2.microsoft.com/en-us/library/ms228968.aspx
        /// </remarks>
        private class GcWatcher
        {
            public GcWatcher() { }
            /// <summary>
            /// Set after the first run, so DirectoryConverter.BuildQueue is called only once on the
            /// finalizer thread.
            /// </summary>
            private static bool finalizerThreadRegistered = false;

            private static readonly int[] lastCollectionCount = new int[GC.MaxGeneration + 1];

            ~GcWatcher()
            {
                // Returning here during shutdown or domain unload creates no successor, which ends
                // the chain.
                if (Environment.HasShutdownStarted)
                    return;
                if (AppDomain.CurrentDomain.IsFinalizingForUnload())
                    return;
                if (!finalizerThreadRegistered)
                {
                    DirectoryConverter.BuildQueue("Finalizer");
                    finalizerThreadRegistered = true;
                }
                // Allocates an unreferenced successor whose finalizer runs after a later
                // collection, so each run schedules the next. It comes before the early returns
                // below so those paths keep the chain going.
                new ReferenceAttribute.GcWatcher();
                // Ends as the highest generation whose count rose, since a higher-generation
                // collection also raises lower counts; -1 means no count changed.
                int which = -1;
                for (int i = 0; i <= GC.MaxGeneration; i++)
                {
                    int colCount = GC.CollectionCount(i);
                    if (colCount > lastCollectionCount[i])
                        which = i;
                    lastCollectionCount[i] = colCount;
                }
                // Generation 0 and 1 collections are only traced, as are runs with no new
                // collection; higher generations are also passed to ShowMessage.
                if (which == 0 || which == 1)
                {
                    ts.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED generation {0}", which);
                    return;
                }
                if (which == -1)
                {
                    ts.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED nothing, just finalizing?");
                    return;
                }
                ts.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED generation {0}", which);
                ShowMessage(string.Format("{0} collected generation {1}", ProcessUtil.ConnectTreeNode, which));
            }
            public static void Start()
            {
                // The first watcher is dropped at once; its finalizer starts the chain.
                new ReferenceAttribute.GcWatcher();
            }
        }


    }
}
