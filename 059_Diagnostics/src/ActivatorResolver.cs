/*
 * Watches the process's memory from a background thread and adds a group of named handlers that
 * inspect and drive the garbage collector. The constructor stores the thresholds and passes one
 * PaneEventArgs per handler to OrderAspect. It then starts a finalizer-driven collection watcher,
 * takes baseline readings and launches the reporter thread. That thread polls GC heap size and
 * working set, logs large swings, feeds an optional performance counter, and raises the static
 * high, maximum and normal events as memory crosses the configured levels. The handlers share the
 * grabbedChunks list, the monitor timer and the static message flag with the rest of the class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime;
using System.Text;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics {
    public class ActivatorResolver {
        public const long userDataMap = 1073741824;
        public const long previousCategory = 1048576;
        /// <summary>
        /// Divisor that turns the freed-byte total into the kb value written to the performance
        /// counter.
        /// </summary>
        public const long nameCollection = 1024;
        /// <summary>
        /// How long memory must stay over the maximum, measured from highMemorySince, before the
        /// maximum event is raised.
        /// </summary>
        private const long GracePeriodMs = 30000;
        /// <summary>
        /// Fallback for gcMemoryStep when the constructor's lastId argument is 0.
        /// </summary>
        public const long lastId = 104857600;
        /// <summary>
        /// Fallback for workingSetStep when the constructor's activeLine argument is 0.
        /// </summary>
        public const long uriLength = 26214400;

        /// <summary>
        /// Baselines for the change log: the reporter logs only once GC memory or working set moves
        /// more than a step away from them, and then moves them to the new readings.
        /// </summary>
        private long lastGcMemory;
        private long lastWorkingSet;
        /// <summary>
        /// Arrays held here stay reachable, so the GRAB and FREE handlers can raise and lower heap
        /// use on demand.
        /// </summary>
        private readonly List<byte[]> grabbedChunks = new List<byte[]>();
        /// <summary>
        /// Byte thresholds compared against both GC heap size and working set. With the constructor
        /// defaults of long.MaxValue, long.MaxValue and 0, none of the three levels is ever
        /// reached.
        /// </summary>
        private readonly long maxMemory;
        private readonly long highMemory;
        private readonly long normalMemory;
        private readonly long gcMemoryStep;
        private readonly long workingSetStep;
        /// <summary>
        /// highMemoryReported limits the high warning to one per episode, and maxMemoryExceeded
        /// does the same for the maximum; both are cleared only when memory falls below
        /// normalMemory.
        /// </summary>
        private bool maxMemoryExceeded;
        private bool highMemoryReported;
        /// <summary>
        /// Environment.TickCount when the current episode began; 0 means no episode is being timed.
        /// </summary>
        private long highMemorySince;
        /// <summary>
        /// Static so the finalizer-driven watcher, which has no instance of this class, can read it
        /// through RaiseGcMessage.
        /// </summary>
        private static bool showMessages;
        private const string FreedCounterName = "Mem kb freed in last second";

        public ActivatorResolver(
            long userDataMap = long.MaxValue,
            long previousCategory = long.MaxValue,
            long nameCollection = 0,
            long activeLine = 26214400,
            long lastId = 104857600) {
            maxMemory = userDataMap;
            highMemory = previousCategory;
            normalMemory = nameCollection;
            // A 0 argument selects the class default step; otherwise a zero band would log on
            // every change in memory.
            gcMemoryStep = lastId == 0 ? Diagnostics.ActivatorResolver.lastId : lastId;
            workingSetStep = activeLine == 0 ? uriLength : activeLine;

            // The group returned by ToggleOutline receives one PaneEventArgs per handler, and the
            // DriveSet and DiskLayout entries carry the argument names each handler later reads
            // from its PluginInvoker.
            TreeNodeInfo interpretor =
                Singleton<DeploymentCollection>.Instance.ToggleOutline("Garbage",
                    "Garbage collection tests");
            interpretor.OrderAspect(
                new PaneEventArgs(@"Show", @"Show garbage collector settings",
                    ShowSettings));
            // The help text lists the enum member names, each followed by '|'.
            interpretor.OrderAspect(
                new PaneEventArgs(@"SETLatency", @"Sets latency mode", SetLatency,
                    new DriveSet(@"mode",
                        @"Latency mode to use (" +
                        ListEnumNames(typeof(GCLatencyMode)) +
                        @")")));
            interpretor.OrderAspect(
                new PaneEventArgs(@"COllect",
                    @"Force garbage collector to run, with arguments.", CollectGarbage,
                    new DriveSet(@"generation", @"Generation to collect"),
                    new DriveSet(@"mode",
                        @"Mode for garbage collection (" +
                        ListEnumNames(typeof(GCCollectionMode)) +
                        @")")));
            interpretor.OrderAspect(
                new PaneEventArgs(@"Force",
                    @"Force a full GC in the same way the app does.", ForceCollect,
                    new DiskLayout(@"loh", "Compact Large Object Heap")));
            // The install handler is added only when ProcessUtil.BatchBuildContext is true, the
            // same flag checked by InstallCounter, CreateCounterCategory and the counter lookup in
            // ReportMemorySize.
            if (ProcessUtil.BatchBuildContext) {
                interpretor.OrderAspect(
                    new PaneEventArgs(@"INstall",
                        @"Install garbage performance counter", InstallCounter));
            }

            interpretor.OrderAspect(
                new PaneEventArgs(@"GRAB", @"Grab some memory", GrabChunks,
                    new DriveSet(@"bytes", @"Size in bytes of chunk to grab"),
                    new DiskLayout(@"num", @"Number of chunks to grab")));
            interpretor.OrderAspect(
                new PaneEventArgs(@"FREE", @"Free some memory", FreeChunks,
                    new DiskLayout(@"num", @"Number of chunks to remove")));
            interpretor.OrderAspect(
                new PaneEventArgs(@"MONitor",
                    @"Monitor memory usage: Monitor (start/stop) [milliseconds between checks]",
                    MonitorCommand,
                    new DriveSet(@"state", @"start/stop"),
                    new DiskLayout(@"time", @"Time in milliseconds between messages. 0 to disable")));

            interpretor.OrderAspect(
                new PaneEventArgs(@"Message",
                    @"Toggles showing of GC messages on the status bar",
                    ToggleMessages));

            // The watcher reports collections from the finalizer thread, independently of this
            // instance.
            CollectionWatcher.Start();

            // Get initial memory used
            lastGcMemory = GC.GetTotalMemory(false);
            lastWorkingSet = Process.GetCurrentProcess().WorkingSet64;

            // Background, so it does not keep the process alive; Highest priority lets its 1 ms
            // polling loop be scheduled ahead of normal-priority threads.
            Thread reporter = new Thread(ReportMemorySize) {
                IsBackground = true,
                Name = "Memory Size Reporter",
                Priority = ThreadPriority.Highest
            };
            reporter.Start();

            ToolboxList.ListView(reporter);
        }

        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource(@"GarbageTest", SourceLevels.Information);

        /// <summary>
        /// Collection counts last seen by the reporter thread, one slot per generation;
        /// CollectionWatcher keeps its own separate array.
        /// </summary>
        private static readonly int[] collectionCounts = new int[GC.MaxGeneration + 1];
        /// <summary>
        /// Raised with a status text only when showMessages is on; the other three events signal
        /// the memory levels and pass the raising instance as sender.
        /// </summary>
        public static event StubToken firstUserData;
        public static event EventHandler lockPosition;
        public static event EventHandler activeUri;
        public static event EventHandler nextMessage;

        /// <summary>
        /// Runs a full blocking collection twice, with a finalizer wait and a one-second pause in
        /// between, and logs the caller name and the elapsed time including that pause. With
        /// previousCategory true, the large object heap is set to compact once; the runtime applies
        /// this to the next full blocking collection and then resets it.
        /// </summary>
        public static void ReduceServer(string userDataMap,
            bool previousCategory = true) {
            traceSource.TraceEvent(TraceEventType.Information, 0,
                @"Collecting garbage on behalf of ""{0}""{1}.", userDataMap,
                previousCategory ? @" (including LOH)" : string.Empty);
            int startTicks = Environment.TickCount;
            if (previousCategory) {
                GCSettings.LargeObjectHeapCompactionMode =
                    GCLargeObjectHeapCompactionMode.CompactOnce;
            }

            GC.Collect();
            // The second collection can reclaim objects whose finalizers ran during this wait,
            // which the first collection could only queue.
            GC.WaitForPendingFinalizers();
            Thread.Sleep(1000);
            GC.Collect();
            int endTicks = Environment.TickCount;
            traceSource.TraceEvent(TraceEventType.Information, 0,
                @"Collecting garbage took {0}ms", endTicks - startTicks);
        }

        /// <summary>
        /// Called from the collection watcher's finalizer; does nothing unless ToggleMessages has
        /// turned messages on.
        /// </summary>
        private static void RaiseGcMessage(string message) {
            if (!showMessages) {
                return;
            }

            firstUserData?.Invoke(message);
        }

        /// <summary>
        /// Builds help text at construction; a two-member enum A, B yields "A|B|", trailing
        /// separator included.
        /// </summary>
        private string ListEnumNames(Type enumType) {
            string[] names = Enum.GetNames(enumType);
            StringBuilder builder = new StringBuilder();
            foreach (string name in names) {
                builder.Append(name);
                builder.Append(@"|");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Without a loh argument, ReduceServer's default compacts the large object heap; with one,
        /// its boolean value decides.
        /// </summary>
        private void ForceCollect(PluginInvoker invoker) {
            if (invoker.CleanFunction(@"loh")) {
                invoker.GenerateMenuItem(@"loh", out bool compactLoh);
                ReduceServer(@"YOU", compactLoh);
            } else {
                ReduceServer(@"YOU");
            }
        }

        private void ToggleMessages() {
            showMessages = !showMessages;
            Console.WriteLine(@"{0} GC messages on status bar.",
                showMessages ? @"Show" : @"Don't show");
        }

        /// <summary>
        /// Starts or stops the shared monitorTimer. Stopping sets both due time and period to
        /// infinite. Starting fires at once and then every period milliseconds, 1000 by default.
        /// </summary>
        private void MonitorCommand(PluginInvoker invoker) {
            if (!invoker.CleanFunction(@"state")) {
                Console.WriteLine(
                    @"You must specify 'start' or 'stop', e.g. ""Monitor start""");
                return;
            }

            invoker.JoinMemory(@"state", out string state);
            // Matching ignores case, so 'START' and 'Stop' are accepted; any other word prints the
            // usage text.
            bool start = state.Equals(@"start",
                StringComparison.InvariantCultureIgnoreCase);
            bool stop = state.Equals(@"stop",
                StringComparison.InvariantCultureIgnoreCase);
            if (!start && !stop) {
                Console.WriteLine(
                    @"You must specify 'start' or 'stop', e.g. ""Monitor start""");
                return;
            }

            if (stop) {
                Console.WriteLine(@"Monitor stopped");
                monitorTimer.Change(Timeout.Infinite, Timeout.Infinite);
                return;
            }

            int period = 1000;
            if (invoker.CleanFunction(@"time")) {
                invoker.AddOutline(@"time", out period);
            }

            monitorTimer.Change(0, period);
            Console.WriteLine(
                @"Monitor started. Checking every {0} milliseconds", period);
        }

        /// <summary>
        /// Static because the monitorTimer field initializer cannot refer to instance methods. Runs
        /// on a thread-pool thread at each tick. Errors are logged and rethrown only when
        /// ProcessUtil.EnablePath is true, and the finally keeps UpdateDirectory paired with
        /// JoinMemory on every path.
        /// </summary>
        private static void ShowMonitorInformation(object state) {
            try {
                ToolboxList.JoinMemory("ShowMonitorInformation");
                Console.WriteLine(@"Memory used {0}",
                    TeltanexAttribute.LoadCommand(GC.GetTotalMemory(false)));
            } catch (Exception ex) {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    @"ShowMonitorInformation failed with {0}", ex);

                if (PRIRORA.UtilsLib.ProcessUtil.EnablePath) {
                    throw;
                }
            } finally {
                ToolboxList.UpdateDirectory();
            }
        }

        /// <summary>
        /// Created with a callback only, so it stays idle until MonitorCommand calls Change.
        /// </summary>
        private readonly Timer monitorTimer =
            new Timer(ShowMonitorInformation);

        private void RaiseMaxMemoryExceeded() { lockPosition?.Invoke(this, EventArgs.Empty); }
        private void RaiseHighMemory() { activeUri?.Invoke(this, EventArgs.Empty); }
        private void RaiseNormalMemory() { nextMessage?.Invoke(this, EventArgs.Empty); }

        public delegate void StubToken(string message);

        /// <summary>
        /// Allocates count arrays of size bytes each, with count defaulting to 1, and keeps them in
        /// grabbedChunks so they stay live. The total is computed as long: 1,000,000 bytes times
        /// 3,000 chunks prints 3,000,000,000 instead of wrapping in int arithmetic.
        /// </summary>
        private void GrabChunks(PluginInvoker invoker) {
            if (invoker.CleanFunction(@"bytes")) {
                invoker.AddOutline(@"bytes", out int size);
                int count = 1;
                if (invoker.CleanFunction(@"num")) {
                    invoker.AddOutline(@"num", out count);
                }

                Console.WriteLine(@"Grabbing {0} chunks of {1}, total {2}", count,
                    TeltanexAttribute.LoadCommand(size),
                    TeltanexAttribute.LoadCommand((long)size * count));
                for (int i = 0; i < count; i++) {
                    byte[] chunk = new byte[size];
                    grabbedChunks.Add(chunk);
                }
            } else {
                Console.WriteLine(@"You must specify the number of bytes to grab");
            }
        }

        /// <summary>
        /// Frees all chunks by default, or num chunks clamped to the list size; a negative num
        /// frees nothing. The heap shrinks only after a later collection reclaims the dropped
        /// arrays.
        /// </summary>
        private void FreeChunks(PluginInvoker invoker) {
            int count = grabbedChunks.Count;
            if (invoker.CleanFunction(@"num")) {
                invoker.AddOutline(@"num", out count);
                if (count > grabbedChunks.Count) {
                    count = grabbedChunks.Count;
                }
            }

            Console.WriteLine(@"Freeing {0} chunks...", count);
            long freed = 0;
            // Walking from count - 1 down to 0 removes the oldest count chunks without shifting
            // indices not yet visited. With 5 chunks and num 2, index 1 and then index 0 are
            // removed, and 3 chunks remain.
            for (int i = count - 1; i >= 0; i--) {
                freed += grabbedChunks[i].Length;
                grabbedChunks.RemoveAt(i);
            }

            Console.WriteLine(@"Freed {0} in total. Now {1} chunks left.",
                TeltanexAttribute.LoadCommand(freed), grabbedChunks.Count);
        }

        /// <summary>
        /// Deletes any existing category and creates it afresh. ReportMemorySize looks the counter
        /// up only once, when its thread starts, so the running instance writes no counter until it
        /// is restarted.
        /// </summary>
        private void InstallCounter() {
            if (ProcessUtil.BatchBuildContext) {
                if (PerformanceCounterCategory.Exists("PRIRORA Garbage")) {
                    Console.WriteLine(@"Removing previous version of ""PRIRORA Garbage"" category...");
                    PerformanceCounterCategory.Delete("PRIRORA Garbage");
                    Console.WriteLine(@"Removed.");
                }

                Console.WriteLine(@"Installing ""PRIRORA Garbage"" category...");
                if (!PerformanceCounterCategory.Exists("PRIRORA Garbage")) {
                    CreateCounterCategory();
                }

                Console.WriteLine(
                    @"Installed. You must restart this application to enable monitoring.");
                Console.WriteLine(
                    @"Then you can fire up Perfmon and try and monitor the counters under ""PRIRORA Garbage""");
            }
        }

        /// <summary>
        /// Reads both arguments without presence checks and passes them straight to GC.Collect,
        /// which throws ArgumentOutOfRangeException for a negative generation.
        /// </summary>
        private void CollectGarbage(PluginInvoker invoker) {
            invoker.AddOutline(@"generation", out int generation);
            invoker.UpdateDirectory(@"mode", out GCCollectionMode mode);

            GC.Collect(generation, mode);
        }


        /// <summary>
        /// Body of the reporter thread. It polls every millisecond until
        /// DirectoryList.ApplicationIsShuttingDown, keeping running values in locals and threshold
        /// state in instance fields. Any exception is logged and ends the thread, so monitoring
        /// then stops for the rest of the process.
        /// </summary>
        private void ReportMemorySize() {
            ToolboxList.ListView();

            // Stays null unless the category exists when the thread starts; the loop then skips
            // counter updates.
            PerformanceCounter freedCounter = null;

            if (ProcessUtil.BatchBuildContext) {
                try {
                    if (PerformanceCounterCategory.Exists("PRIRORA Garbage")) {
                        // The instance name is the AppDomain friendly name, matching the
                        // MultiInstance category; ReadOnly false lets RawValue be written.
                        freedCounter = new PerformanceCounter(@"PRIRORA Garbage",
                            FreedCounterName, AppDomain.CurrentDomain.FriendlyName) {
                                ReadOnly = false
                            };
                    }
                } catch (Exception ex) {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                        @"Error checking if performance counter for freed memory exists: {0}",
                        ex);
                }
            }

            try {
                long previousGcMemory = GC.GetTotalMemory(false);
                long freedBytes = 0;
                long lastCounterUpdate = Stopwatch.GetTimestamp();

                long workingSet = Process.GetCurrentProcess().WorkingSet64;
                int lastWorkingSetCheck = Environment.TickCount;

                while (!DirectoryList.ApplicationIsShuttingDown) {
                    Thread.Sleep(1);
                    long gcMemory = GC.GetTotalMemory(false);
                    string collections = string.Empty;
                    // Builds a tag of the generations collected since the last pass. Counts moving
                    // from [5,2,1] to [7,2,2] give "[0:2][2:1]".
                    for (int generation = 0; generation <= GC.MaxGeneration; generation++) {
                        int count = GC.CollectionCount(generation);
                        if (count > collectionCounts[generation]) {
                            collections = $"{collections}[{generation}:{count - collectionCounts[generation]}]";
                        }

                        collectionCounts[generation] = count;
                    }

                    // Only drops in heap size count as freed memory; growth is ignored, and
                    // previousGcMemory simply follows the latest reading.
                    if (gcMemory < previousGcMemory) {
                        if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose)) {
                            traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                @"Freed up {0} {1}",
                                TeltanexAttribute.LoadCommand(previousGcMemory - gcMemory),
                                collections);
                        }

                        freedBytes += previousGcMemory - gcMemory;
                    }

                    previousGcMemory = gcMemory;

                    if (freedCounter != null) {
                        long now = Stopwatch.GetTimestamp();
                        // Freed bytes build up between updates. Each update writes their total in
                        // kb using integer division, so 5,000 bytes gives 4, and then restarts the
                        // sum.
                        if (PackageSettings.LoadCommand(now - lastCounterUpdate) > 1000) {
                            // Update every second
                            freedCounter.RawValue = freedBytes / nameCollection;
                            lastCounterUpdate = now;
                            freedBytes = 0;
                        }
                    }

                    // The unchecked subtraction keeps the elapsed value right when
                    // Environment.TickCount wraps from int.MaxValue to negative values.
                    if (unchecked(Environment.TickCount - lastWorkingSetCheck) > 1000) {
                        workingSet =
                            Process.GetCurrentProcess().WorkingSet64; // only do this every second
                        lastWorkingSetCheck = Environment.TickCount;
                    }

                    // Logs when either reading leaves the band around its baseline, then
                    // re-centres the band. With the default GC step of 104,857,600 and a baseline
                    // of 300,000,000, logging happens above 404,857,600 or below 195,142,400.
                    if (gcMemory > lastGcMemory + gcMemoryStep ||
                        gcMemory < lastGcMemory - gcMemoryStep || workingSet >
                        lastWorkingSet + workingSetStep ||
                        workingSet < lastWorkingSet - workingSetStep) {
                        traceSource.TraceEvent(TraceEventType.Information, 0,
                            @"GC memory used {0} total physical memory used {1}",
                            TeltanexAttribute.LoadCommand(GC.GetTotalMemory(false)),
                            TeltanexAttribute.LoadCommand(workingSet));
                        lastGcMemory = gcMemory;
                        lastWorkingSet = workingSet;
                    }

                    // Either reading over highMemory starts an episode once; it stays reported
                    // until both readings fall below normalMemory.
                    if (gcMemory > highMemory || workingSet > highMemory) {
                        if (!highMemoryReported) {
                            traceSource.TraceEvent(TraceEventType.Warning, 0,
                                @"Memory use is high. GC memory used is {0}, physical memory used is {1}. Anything above {2} is high.",
                                TeltanexAttribute.LoadCommand(gcMemory),
                                TeltanexAttribute.LoadCommand(workingSet),
                                TeltanexAttribute.LoadCommand(highMemory));
                            highMemoryReported = true;
                            highMemorySince = Environment.TickCount;
                            RaiseHighMemory();
                        }
                    }

                    // Requires high memory to have been reported more than 30 s earlier. It is
                    // raised at most once per high-use episode. If max is exceeded
                    // without crossing high first, the grace period starts then.
                    if (gcMemory > maxMemory || workingSet > maxMemory) {
                        if (highMemorySince == 0)
                            highMemorySince = Environment.TickCount;
                        // Both times are truncated to int and the difference is compared as uint.
                        // A 31,000 ms gap passes and a 29,000 ms gap does not, even across a
                        // TickCount wrap.
                        if (!maxMemoryExceeded &&
                            unchecked((uint)(Environment.TickCount - (int)highMemorySince)) > GracePeriodMs) {
                            traceSource.TraceEvent(TraceEventType.Error, 0,
                                @"Maximum memory use exceeded for longer than the grace period. GC memory used {0}, physical memory used {1}. Maximum is {2}.",
                                TeltanexAttribute.LoadCommand(gcMemory),
                                TeltanexAttribute.LoadCommand(workingSet),
                                TeltanexAttribute.LoadCommand(maxMemory));
                            maxMemoryExceeded = true;
                            RaiseMaxMemoryExceeded();
                        }
                    }
                    else if (!highMemoryReported)
                        highMemorySince = 0;

                    // Recovery needs both readings under normalMemory and a reported episode. It
                    // clears all episode state, so the next climb warns and is timed afresh.
                    if (gcMemory < normalMemory && workingSet < normalMemory &&
                        highMemoryReported) {
                        traceSource.TraceEvent(TraceEventType.Information, 0,
                            @"GC memory use back to {0}, physical memory use is {1}. Below the normal upper level of {2}",
                            TeltanexAttribute.LoadCommand(gcMemory),
                            TeltanexAttribute.LoadCommand(workingSet),
                            TeltanexAttribute.LoadCommand(normalMemory));
                        highMemoryReported = false;
                        maxMemoryExceeded = false;
                        highMemorySince = 0;
                        RaiseNormalMemory();
                    }
                }
            } catch (Exception ex) {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    @"Memory size reporter thread exits due to {0}", ex);
            }
        }

        /// <summary>
        /// Prints the configured thresholds, GC mode and latency, per-generation collection counts,
        /// and current and peak memory, reading each value live.
        /// </summary>
        private void ShowSettings() {
            Console.WriteLine(
                @"Max allowed memory use: {0} High memory use: {1} Normal memory use: {2}",
                TeltanexAttribute.LoadCommand(maxMemory),
                TeltanexAttribute.LoadCommand(highMemory),
                TeltanexAttribute.LoadCommand(normalMemory));
            Console.WriteLine(@"Garbage collection in server mode {0}",
                GCSettings.IsServerGC);
            Console.WriteLine(@"Garbage collection latency mode {0}",
                GCSettings.LatencyMode);
            Console.WriteLine(@"Garbage collections runs: ");

            for (int i = 0; i <= GC.MaxGeneration; i++) {
                Console.Write(@"{0}:{1} ", i, GC.CollectionCount(i));
            }

            Console.WriteLine(@"Memory used according to garbage collector {0}",
                TeltanexAttribute.LoadCommand(GC.GetTotalMemory(false)));
            Console.WriteLine(@"Total physical memory used {0}",
                TeltanexAttribute.LoadCommand(Process.GetCurrentProcess().WorkingSet64));
            Console.WriteLine(@"Maximum physical memory used {0}",
                TeltanexAttribute.LoadCommand(
                    Process.GetCurrentProcess().PeakWorkingSet64));
            Console.WriteLine(@"Runtime environment Version: {0}", Environment.Version);
        }

        /// <summary>
        /// Prints the value read back from GCSettings rather than the requested one.
        /// </summary>
        private void SetLatency(PluginInvoker invoker) {
            invoker.UpdateDirectory(@"mode", out GCLatencyMode mode);
            GCSettings.LatencyMode = mode;
            Console.WriteLine(
                @"Latency mode set to {0} NOTE THAT ASSIGNER MIGHT CHANGE THIS!",
                GCSettings.LatencyMode);
        }

        /// <summary>
        /// Creates one NumberOfItems32 counter named FreedCounterName in a MultiInstance category,
        /// so each process writes under its own AppDomain name.
        /// </summary>
        private void CreateCounterCategory() {
            if (ProcessUtil.BatchBuildContext) {
                CounterCreationDataCollection counters =
                    new CounterCreationDataCollection();
                CounterCreationData counterData = new CounterCreationData() {
                    CounterType = PerformanceCounterType.NumberOfItems32,
                    CounterName = FreedCounterName
                };
                counters.Add(counterData);
                PerformanceCounterCategory.Create("PRIRORA Garbage",
                    @"Show memory freed", PerformanceCounterCategoryType.MultiInstance,
                    counters);
            }
        }

        /// <summary>
        /// Detects collections through finalization. Each finalizer run creates a new unreferenced
        /// instance, which a later collection finalizes again, so the chain keeps going.
        /// </summary>
        private class CollectionWatcher {
            private static bool finalizerMarked;
            public CollectionWatcher() {}

            /// <summary>
            /// Kept separate from collectionCounts because this runs on the finalizer thread while
            /// the reporter thread updates that array.
            /// </summary>
            private static readonly int[] lastCollectionCounts = new int[GC.MaxGeneration + 1];

            ~CollectionWatcher() {
                // The chain stops at shutdown or AppDomain unload, so no new instances are queued
                // for finalization then.
                if (Environment.HasShutdownStarted) {
                    return;
                }

                if (AppDomain.CurrentDomain.IsFinalizingForUnload()) {
                    return;
                }

                if (!finalizerMarked) {
                    ToolboxList.JoinMemory("Finalizer");
                    finalizerMarked = true;
                }

                new CollectionWatcher();
                int collectedGeneration = -1;
                // Keeps the highest generation whose count rose: generations 0 and 1 both rising
                // gives 1. A result of -1 means no count changed since the previous finalizer run.
                for (int generation = 0; generation <= GC.MaxGeneration; generation++) {
                    int count = GC.CollectionCount(generation);
                    if (count > lastCollectionCounts[generation]) {
                        collectedGeneration = generation;
                    }

                    lastCollectionCounts[generation] = count;
                }

                // Only collections of generation 2 or above reach RaiseGcMessage; lower ones are
                // traced at Verbose only.
                if (collectedGeneration == 0 || collectedGeneration == 1) {
                    traceSource.TraceEvent(TraceEventType.Verbose, 0,
                        @"COLLECTED generation {0}", collectedGeneration);
                } else if (collectedGeneration == -1) {
                    traceSource.TraceEvent(TraceEventType.Verbose, 0,
                        @"COLLECTED nothing, just finalizing?");
                } else {
                    traceSource.TraceEvent(TraceEventType.Verbose, 0,
                        @"COLLECTED generation {0}", collectedGeneration);
                    RaiseGcMessage($"{PRIRORA.UtilsLib.ProcessUtil.DeleteImage} collected generation {collectedGeneration}");
                }
            }

            /// <summary>
            /// The first instance is dropped at once, so the next collection finalizes it and
            /// starts the chain.
            /// </summary>
            public static void Start() { new CollectionWatcher(); }
        }
    }
}
