using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime;
using System.Text;
using PRIRORA.UtilsLib;
using System.Threading;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Functions to run diagnostics on the CLR. This class provides diagnostics
    /// to see how the Garbage collector is behaving on large objects.
    /// </summary>
    public class ProcessType
    {
        public const long childHandler = 1073741824L;
        public const long sessionPosition = 1048576L;
        public const long idInstance = 1024L;
        private const long userDataAvailable = 30000L;
        private const string containerInstance = "Mem kb freed in last second";

        private static readonly SeverityTraceSource nameHandle = new SeverityTraceSource("GarbageTest", SourceLevels.Information, true, false);
        /// <summary>
        /// One slot per generation, 0 through GC.MaxGeneration. Shared by all instances because the
        /// collection counts are process-wide.
        /// </summary>
        private static readonly int[] firstVersion = new int[GC.MaxGeneration + 1];

        private readonly List<byte[]> nameLength;
        private long namesList;
        private readonly long firstOptions;
        private readonly long activeCancel;
        private readonly long idMap;
        public static StubScope dataMap;
        private bool previousUserData;
        private bool parentWindow;
        private long activeOptions;

        /// <summary>
        /// Create a new instance. Add the controls to the GARBAGE menu and start
        /// the memory size reporter thread.
        /// </summary>
        /// <param name="childHandler">Exceeding this means a total application memory failure (memory used above this value)</param>
        /// <param name="sessionPosition">Considered high memory use (above this memory value in use)</param>
        /// <param name="idInstance">Considered normal memory use (below this memory value is use)</param>
        public ProcessType(long childHandler = 9223372036854775807L /* long.MaxValue */ ,
            long sessionPosition = 9223372036854775807L /*long.MaxValue */,
            long idInstance = 0L)
        {
            nameLength = new List<byte[]>();

            firstOptions = long.MaxValue; // disable reporting by default
            activeCancel = long.MaxValue;

            firstOptions = childHandler;
            activeCancel = sessionPosition;
            idMap = idInstance;

            AddinType garbageMenu = Singleton<ControlToken>.Instance.DisposePlugin("Garbage", "Garbage collection tests");
            garbageMenu.ToggleConnection(new Symbol("Show", "Show garbage collecor settings", CleanReference));
            garbageMenu.ToggleConnection(new Symbol("SETLatency", "Sets latency mode", NavigateActivator,
                new MenuItemResolver("mode", "Latency mode to use (" + DisconnectBookmark(typeof(GCLatencyMode)) + ")")));
            garbageMenu.ToggleConnection(new Symbol("COllect", "Force garbage collector to run", ChangeNetwork,
                new MenuItemResolver("generation", "Generation to collect"),
                new MenuItemResolver("mode", "Mode for garbage collection (" + DisconnectBookmark(typeof(GCCollectionMode)) + ")")));
            if (ProcessUtil.IsInDevelopmentMode)
            {
                garbageMenu.ToggleConnection(new Symbol("INstall", "Install garbage performance counter",
                    FormatIcon));
            }
            garbageMenu.ToggleConnection(new Symbol("GRAB", "Grab some memory", FreeNode,
                new MenuItemResolver("bytes", "Size in bytes of chunk to grab"),
                new PartitionLayout("num", "Number of chunks to grab")));

            BuilderLayout.RebuildNode();

            // The starting value for the 100 MB logging band in the reporter loop.
            namesList = GC.GetTotalMemory(false);

            var c = new System.Threading.Thread(CleanTeltanex);
            c.IsBackground = true;
            c.Name = "Mem Size Reporter";
            c.Priority = System.Threading.ThreadPriority.Highest;
            c.Start();

            Utils.ControlProviderPaneSite.DisconnectServer(c);

        }

        /// <summary>
        /// Add a string to the DEVELOPMENTMODE.
        /// </summary>
        /// <param name="childHandler">String to add</param>
        private static void IncreasePane(string childHandler)
        {
            if (!ProcessUtil.IsInDevelopmentMode) return;

            // The delegate is copied to a local so that an unsubscribe on another thread between
            // the null check and the call cannot cause a null call.
            StubScope inserted = dataMap;
            if (inserted != null)
            {
                inserted(childHandler);
            }
        }

        /// <summary>
        /// Fires when the object is above the maximum allowed grace time for memory use. Ultimately you risk
        /// the performance of the application and system if you allow this to continue for a long period.
        /// </summary>
        public static event DirectoryManager lastCategory;

        public delegate void DirectoryManager(object sender, EventArgs e);

        /// <summary>
        /// Fires when the object has a high memory use. To fix memory you can free up objects you
        /// no longer need. If you are using managed objects you can Dispose() them.
        /// </summary>
        public static event Stub syncObjectCount;

        public delegate void Stub(object sender, EventArgs e);

        /// <summary>
        /// Fires when the object has a normal memory use. Usually subscribes to the HighMemoryUse so that
        /// when the object is in HighMemoryUse you can reduce the memory then the NormalMemoryUse will fire.
        /// </summary>
        public static event PartitionDictionary handlerSet;

        public delegate void PartitionDictionary(object sender, EventArgs e);

        public delegate void StubScope(string message);

        /// <summary>
        /// Build a presentation of the names
        /// of an enum type
        /// </summary>
        /// <param name="childHandler"></param>
        /// <returns></returns>
        private string DisconnectBookmark(Type childHandler)
        {
            // Every name is followed by "|", so the text ends with a separator. For example, names
            // A and B give "A|B|".
            string[] layout = Enum.GetNames(childHandler);
            StringBuilder buffer = new StringBuilder();
            foreach (string opts in layout)
            {
                buffer.Append(opts);
                buffer.Append("|");
            }
            return buffer.ToString();
        }

        private void ExtractToolbar()
        {
            // Same local-copy pattern as IncreasePane. Handlers run on the reporter thread, not
            // the thread that subscribed.
            DirectoryManager error = lastCategory;
            if (error != null)
            {
                error(this, EventArgs.Empty);
            }
        }

        private void OrderTreeNode()
        {
            Stub error = syncObjectCount;
            if (error != null)
            {
                error(this, EventArgs.Empty);
            }
        }

        private void DisableBookmark()
        {
            PartitionDictionary error = handlerSet;
            if (error != null)
            {
                error(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Create a chunk of memory and hang it off the private heap and never free it.
        /// Usage: GRAB [bytes [num]]
        /// </summary>
        private void FreeNode(StreamStream childHandler)
        {
            if (childHandler.AttachAssistant("bytes"))
            {
                int size;
                childHandler.DisableNode("bytes", out size);
                // If "num" is not given, one chunk is grabbed.
                int copy = 1;
                if (childHandler.AttachAssistant("num"))
                {
                    childHandler.DisableNode("num", out copy);
                }
                Console.WriteLine("Grabbing {0} chunks of {1} bytes", copy, ExtractPartition(size));
                for (int i = 0; i < copy; i++)
                {
                    byte[] size2 = new byte[size];
                    // The chunks are kept in nameLength so they stay reachable for the life of
                    // this object and are never collected.
                    nameLength.Add(size2);
                }
            }
            else
            {
                Console.WriteLine("You must specify the number of bytes to grab");
                return;
            }
        }

        private void FormatIcon()
        {
            if (ProcessUtil.IsInDevelopmentMode)
            {
                // Any existing category is deleted first so that the counter definition in
                // HideMemory is always the one installed.
                if (PerformanceCounterCategory.Exists("PRIRORA Garbage"))
                {
                    Console.WriteLine("Removing previous version of \"PRIRORA Garbage\" category...");
                    PerformanceCounterCategory.Delete("PRIRORA Garbage");
                    Console.WriteLine("Removed.");
                }

                Console.WriteLine("Installing \"PRIRORA Garbage\" categroy...");
                if (!PerformanceCounterCategory.Exists("PRIRORA Garbage"))
                {
                    HideMemory();
                }
                Console.WriteLine("Installed. You must restart this application to enable monitoring.");
                Console.WriteLine("Then you can fire up perfmon and try and monitor the counters under \"PRIRORA Garbage\"");
            }
        }

        private void ChangeNetwork(StreamStream childHandler)
        {
            int size;
            childHandler.DisableNode("generation", out size);

            GCCollectionMode size2;
            // The mode is parsed from the "mode" argument as a GCCollectionMode name.
            childHandler.AttachContext<GCCollectionMode>("mode", out size2);
            // GC.Collect throws ArgumentOutOfRangeException for a negative generation. Generations
            // above GC.MaxGeneration collect all generations.
            GC.Collect(size, size2);
        }

        private void CleanTeltanex()
        {
            Utils.ControlProviderPaneSite.DisconnectServer();

            PerformanceCounter counter = null;
            // The counter is opened once, when the thread starts. A category installed later is
            // therefore only picked up after a restart.
            if (ProcessUtil.IsInDevelopmentMode)
            {
                try
                {
                    if (PerformanceCounterCategory.Exists("PRIRORA Garbage"))
                    {
                        PerformanceCounter counter2;
                        counter2 = new PerformanceCounter("PRIRORA Garbage",
                            containerInstance,
                            AppDomain.CurrentDomain.FriendlyName);
                        counter2.ReadOnly = false;
                        counter = counter2;
                    }
                }
                catch (Exception par)
                {
                    nameHandle.TraceEvent(TraceEventType.Error, 0,
                        "Error checking if performace counter for freed memory exists: {0}", par);
                }
            }
            try
            {
                long us = GC.GetTotalMemory(false);
                long averageValues = 0;
                long localList = Stopwatch.GetTimestamp();
                while (!ProcessUtil.ApplicationIsShuttingDown)
                {
                    // Polls every millisecond at highest priority so that drops in total memory
                    // are seen close to when each collection happens.
                    Thread.Sleep(1);
                    long bytes = GC.GetTotalMemory(false);
                    string chars = string.Empty;
                    // firstVersion holds the last seen count per generation. Only generations that
                    // ran since the previous poll are listed, as "[generation:runs]". For example,
                    // two gen 0 collections give "[0:2]".
                    for (int values = 0; values <= GC.MaxGeneration; values++)
                    {
                        int array = GC.CollectionCount(values);
                        if (array > firstVersion[values])
                        {
                            chars = chars + "[" + values + ":" + (array - firstVersion[values]) + "]";
                        }
                        firstVersion[values] = array;
                    }
                    // Only decreases count as freed memory. Increases just move the baseline, so
                    // the per-window total is the sum of the drops.
                    if (bytes < us)
                    {
                        if (nameHandle.Switch.ShouldTrace(TraceEventType.Verbose))
                        {
                            nameHandle.TraceEvent(TraceEventType.Verbose, 0, "Freed up {0} {1}",
                                ExtractPartition(us - bytes), chars);
                        }

                        averageValues += us - bytes;
                    }
                    us = bytes;

                    if (counter != null)
                    {
                        // The window is reset only when the counter is written. Without a counter,
                        // averageValues keeps growing and is never read.
                        long selectionRange = Stopwatch.GetTimestamp();
                        if (Utils.DeviceConverterPaneSite.LoadMenuItem(selectionRange - localList) > 1000f)
                        {
                            // Here idInstance is the class constant 1024, not the constructor
                            // parameter of that name, so the counter gets the freed bytes of the
                            // last window in whole KB. For example, 3,000,000 bytes gives 2929.
                            counter.RawValue = averageValues / idInstance;

                            localList = selectionRange;
                            averageValues = 0;
                        }
                    }

                    // The information log uses a 100 MB band around the last logged value. For
                    // example, after logging 500 MB, nothing is logged again until usage goes
                    // above 600 MB or below 400 MB.
                    if (bytes > namesList + 1024L * 1024L * 100 // 100MB
                        || bytes < namesList - 1024L * 1024L * 100)
                    {
                        nameHandle.TraceEvent(TraceEventType.Information, 0,
                            "Memory used {0}", ExtractPartition(GC.GetTotalMemory(false)));
                        namesList = bytes;
                    }


                    // parentWindow makes the high event fire once per excursion. It is re-armed
                    // only when memory falls below idMap, not below activeCancel. Between the two
                    // levels nothing fires, which gives hysteresis.
                    if (bytes > activeCancel
                        && !parentWindow)
                    {
                        nameHandle.TraceEvent(TraceEventType.Warning, 0,
                            "Memory use is high. Memory used is {0} Anything above {1} is high.",
                            ExtractPartition(bytes), ExtractPartition(activeCancel));
                        parentWindow = true;
                        activeOptions = Environment.TickCount;

                        OrderTreeNode();
                    }
                    if (bytes > firstOptions
                        && !previousUserData)
                    {
                        // Uses the tick time from when the high-memory state was entered. The
                        // maximum is only reported once memory has stayed high for
                        // userDataAvailable (30000 ms = 30 s). If the high state was never
                        // entered, the wait starts when the maximum is first exceeded.
                        if (activeOptions == 0)
                            activeOptions = Environment.TickCount;
                        if (unchecked((uint)(Environment.TickCount - (int)activeOptions)) > ProcessType.userDataAvailable)
                        {
                            nameHandle.TraceEvent(TraceEventType.Error, 0,
                                "Maximum memory use exceeded for longer than the grace period. Memory used {0} "
                                + "Maximum is {1}.",
                                ExtractPartition(bytes), ExtractPartition(firstOptions));
                            // Latched and never cleared here, so the excessive-memory event fires
                            // at most once per instance.
                            previousUserData = true;
                            ExtractToolbar();
                        }
                    }
                    else if (bytes <= firstOptions && !parentWindow)
                        activeOptions = 0;
                    // Leaving the high state also zeroes the grace-period start time.
                    if (bytes < idMap
                        && parentWindow)
                    {
                        nameHandle.TraceEvent(TraceEventType.Information, 0,
                            "Memory use back to {0} below the normal upper level of {1}",
                            ExtractPartition(bytes), ExtractPartition(idMap));
                        parentWindow = false;
                        activeOptions = 0;

                        DisableBookmark();
                    }
                }
            }
            catch (Exception ex)
            {
                nameHandle.TraceEvent(TraceEventType.Error, 0, "Mem size reporter thread exits due to {0}", ex);
            }
        }

        private void CleanReference()
        {
            Console.WriteLine("Max allowed memory use: {0} High memory use: {1} Normal memory use: {2}",
                ExtractPartition(firstOptions),
                ExtractPartition(activeCancel),
                ExtractPartition(idMap));

            Console.WriteLine("Garbage collection in server mode {0}", GCSettings.IsServerGC);
            Console.WriteLine("Garbage collection latency mode {0}", GCSettings.LatencyMode);
            Console.WriteLine("Garbage collections runs: ");
            for (int i = 0; i <= GC.MaxGeneration; i++)
            {
                Console.Write("{0}:{1} ", i, GC.CollectionCount(i));
            }
            // Integer division truncates, so anything under 1 MB prints as 0.
            Console.WriteLine("Memory used {0}MBytes", GC.GetTotalMemory(false) / (1024 * 1024));
            Console.WriteLine("Runtime environment Version: {0}", Environment.Version);
        }

        private void NavigateActivator(StreamStream childHandler)
        {
            GCLatencyMode count;
            childHandler.AttachContext<GCLatencyMode>("mode", out count);
            // The runtime may change the setting afterwards, so the value printed below is read
            // back from it.
            GCSettings.LatencyMode = count;
            Console.WriteLine("Latency mode set to {0} NOTE THAT ASSIGNER MIGHT CHANGE THIS!", GCSettings.LatencyMode);
        }

        private void HideMemory()
        {
            if (ProcessUtil.IsInDevelopmentMode)
            {
                CounterCreationDataCollection counters = new CounterCreationDataCollection();

                CounterCreationData wait = new CounterCreationData();
                wait.CounterType = PerformanceCounterType.NumberOfItems32;
                wait.CounterName = containerInstance;
                counters.Add(wait);

                // MultiInstance is needed because the reporter opens the counter with the
                // AppDomain's friendly name as the instance name.
                PerformanceCounterCategory.Create("PRIRORA Garbage", "Show memory freed",
                    PerformanceCounterCategoryType.MultiInstance, counters);
            }
        }

        /// <summary>
        /// Build a a readable expression for the specified amount of bytes
        /// </summary>
        /// <param name="childHandler">Number of bytes to make a string for</param>
        /// <returns></returns>
        public static string ExtractPartition(long childHandler)
        {
            string size = (childHandler < 0 ? "-" : "");
            long magnitude = childHandler < 0 ? -childHandler : childHandler;
            double times;
            string chars;
            // Each branch pre-shifts by ten bits less than the unit's size, and the division by
            // 1024.0 below finishes the scaling. This keeps three decimals without overflowing.
            // For example, 1536 bytes gives 1.5KB, and 3,145,728 bytes gives 3072 >> 0 / 1024 =
            // 3MB.
            if (magnitude >= 1L << 60) { chars = "EB"; times = magnitude >> 50; }
            else if (magnitude >= 1L << 50) { chars = "PB"; times = magnitude >> 40; }
            else if (magnitude >= 1L << 40) { chars = "TB"; times = magnitude >> 30; }
            else if (magnitude >= 1L << 30) { chars = "GB"; times = magnitude >> 20; }
            else if (magnitude >= 1L << 20) { chars = "MB"; times = magnitude >> 10; }
            else if (magnitude >= 1L << 10) { chars = "KB"; times = magnitude; }
            else return size + magnitude.ToString("0 B");

            times = times / 1024.0; // 1024.0 is not a typo, we want to __round__ 1024 bytes to 1KB-1023# B



            // The "0.###" format drops trailing zeros, so 1.500 prints as "1.5".
            return size + times.ToString("0.###") + chars;
        }


        /// <summary>
        /// Detects garbage collections by creating a new instance of itself when finalized
        /// </summary>
        private class BuilderLayout
        {
            /// <summary>
            /// Keep track of which collection happened to be able to display it
            /// </summary>
            static readonly int[] childHandler = new int[GC.MaxGeneration + 1];

            ~BuilderLayout()
            {
                // Skipped during process shutdown and AppDomain unload. Re-creating the object
                // then would only add finalizable garbage while the runtime is tearing down.
                if (Environment.HasShutdownStarted)
                {
                    // too late.
                    return;
                }
                if (AppDomain.CurrentDomain.IsFinalizingForUnload())
                {
                    // the AppDomain is already unloading 
                    // the GC was probably triggered by that.
                    // Creating our "self-perpetuating-memory-leak" would not be helpful!
                    return;
                }
                // The replacement object must be created on every run of the finalizer. Each
                // collection that finalizes one instance leaves a new unreachable instance for the
                // next collection, and that keeps detection going. If this returns early,
                // detection stops for good.
                new BuilderLayout();

                /* Find out which generation was collected, if any */
                int originalAreaOrder = -1;
                // This keeps its own per-generation counts, separate from the reporter thread's.
                // The two callers update at different times and must not share an array. The
                // highest generation whose count rose wins, so a gen 2 collection (which also
                // counts gen 0 and 1) reports 2.
                for (int i = 0; i <= GC.MaxGeneration; i++)
                {
                    int count = GC.CollectionCount(i);
                    if (count > childHandler[i])
                    {
                        originalAreaOrder = i;
                    }
                    childHandler[i] = count;
                }

                // Only collections above gen 1 are also sent to the development-mode listener. Gen
                // 0 and 1 are frequent enough to flood it.
                if (originalAreaOrder == 0 || originalAreaOrder == 1)
                {
                    nameHandle.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED generation {0}", originalAreaOrder);
                }
                else if (originalAreaOrder == -1)
                {
                    nameHandle.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED nothing, just finalizing?");
                }
                else
                {
                    nameHandle.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED generation {0}", originalAreaOrder);
                    IncreasePane(string.Format("{0} collected generation {1}", ProcessUtil.ExecutableName, originalAreaOrder));
                }
            }

            public static void RebuildNode()
            {
                new BuilderLayout();
            }
        }

    }
}
