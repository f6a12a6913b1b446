/*
 * Monitors managed heap size and reports it as traces, events and an optional performance counter.
 * The constructor stores three byte thresholds (maximum, high and normal) and registers a
 * "Garbage" command group. It then starts two things: a self-renewing finalizer object that traces
 * collections, and a background thread. That thread polls GC.GetTotalMemory, sums freed bytes for
 * the counter and moves between normal, high and over-maximum states. These states are held in
 * categoryInstance, previousSyncObject and currentUserData and raise currentUrl, windowToken and
 * categoryAvailable. The collection counts the thread sees per generation live in the static
 * lastData, which all instances share.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Collections.Generic;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using System.Runtime;

namespace PRIRORA.Diagnostics
{
    public class PartitionTable
    {
        /// <summary>
        /// Byte sizes of 1024 cubed, 1024 squared and 1024. The constructor's parameters have the
        /// same names and hide these constants inside the constructor.
        /// </summary>
        public const long lastLine = 1073741824L;
        public const long userDataID = 1048576L;
        public const long fontID = 1024L;

        /// <summary>
        /// Static so the monitor thread and the MemorySettings finalizer, which has no
        /// PartitionTable instance, trace through the same source.
        /// </summary>
        private static readonly SeverityTraceSource timerInstance = new SeverityTraceSource("GarbageTest", SourceLevels.Information, true, false);

        /// <summary>
        /// Counter name used both when creating the category in ListNetwork and when opening the
        /// counter in RegisterTemplate, so the two must stay equal.
        /// </summary>
        private const string firstGenerator = "Mem kb freed in last second";

        /// <summary>
        /// Keeps every chunk grabbed by CopyStore reachable. Nothing in this class removes entries,
        /// so grabbed memory stays allocated while the instance lives.
        /// </summary>
        private readonly List<byte[]> keywordsList = new List<byte[]>();
        /// <summary>
        /// Memory level at the last "Memory used" trace, starting from the constructor's reading.
        /// The monitor loop traces and moves it whenever usage drifts more than 100 MB from it.
        /// </summary>
        private long parentLock;

        /// <summary>
        /// Maximum level: staying above it past the grace period raises windowToken. With the
        /// default long.MaxValue, no reading can exceed it.
        /// </summary>
        private readonly long activeTimer = long.MaxValue;
        /// <summary>
        /// High level: rising above it enters the high state and raises currentUrl.
        /// </summary>
        private readonly long activeOutput = long.MaxValue;
        /// <summary>
        /// Normal upper level: in the high state, dropping below it leaves the state and raises
        /// categoryAvailable. With the constructor's default of 0, the test mem &lt; 0 never holds,
        /// so the high state is never left.
        /// </summary>
        private readonly long currentOptions;

        /// <summary>
        /// Static handler, not an event, that ResolveMethod calls with messages about collections
        /// of generation 2 or higher from the finalizer chain.
        /// </summary>
        public static ResourceCollection containerCount;

        /// <summary>
        /// Set when windowToken is raised and not cleared anywhere in this class, so that event is
        /// raised at most once per instance.
        /// </summary>
        private bool previousSyncObject;
        /// <summary>
        /// True from the high-level warning until usage drops below the normal level. It stops
        /// repeated currentUrl events and keeps the grace-period start time from being cleared.
        /// </summary>
        private bool categoryInstance;
        /// <summary>
        /// Environment.TickCount when the high state began (or the maximum was first exceeded), else 0.
        /// </summary>
        private long currentUserData;

        public delegate void DatabaseToken(object sender, EventArgs e);
        public delegate void DeploymentConverter(object sender, EventArgs e);
        public delegate void Queue(object sender, EventArgs e);
        public delegate void ResourceCollection(string message);

        /// <summary>
        /// Fires when memory use has stayed above the maximum level (activeTimer) for longer than the grace period.
        /// </summary>
        public static event DeploymentConverter windowToken;

        /// <summary>
        /// Fires when memory use has exceeded the high usage level
        /// </summary>
        public static event DatabaseToken currentUrl;

        /// <summary>
        /// Fires when memory use has dropped back below the normal upper level
        /// </summary>
        public static event Queue categoryAvailable;

        /// <summary>
        /// Parameters are the maximum, high and normal levels in bytes. For example, (2 *
        /// PartitionTable.lastLine, PartitionTable.lastLine, PartitionTable.lastLine / 2) gives 2
        /// GB maximum, 1 GB high and 512 MB normal.
        /// </summary>
        public PartitionTable(long lastLine = long.MaxValue, long userDataID = long.MaxValue, long fontID = 0L)
        {
            activeTimer = lastLine;
            activeOutput = userDataID;
            currentOptions = fontID;

            DeploymentList garbageCommands = Singleton<ProjectTree>.Instance.UpdateCommand("Garbage", "Garbage collection tests");
            garbageCommands.EditImage(new CommandService("Show", "Show garbage collecor settings",
                new BuilderResolver(DisconnectStub)));
            // The help text lists the GCLatencyMode names produced by EditTreeNode, so the user
            // sees the accepted values.
            garbageCommands.EditImage(new CommandService("SETLatency", "Sets latency mode",
                new AssistantQueue(FormatQueue),
                new PartitionDesigner[]
                {
                    new PackageInfo("mode", "Latency mode to use (" + EditTreeNode(typeof(GCLatencyMode)) + ")", new object[0])
                }));
            garbageCommands.EditImage(new CommandService("COllect", "Force garbage collector to run",
                new AssistantQueue(ReduceMethod),
                new PartitionDesigner[]
                {
                    new PackageInfo("generation", "Generation to collect", new object[0]),
                    new PackageInfo("mode", "Mode for garbage collection (" + EditTreeNode(typeof(GCCollectionMode)) + ")", new object[0])
                }));
            // INstall is only offered when ProcessUtil.FindBuilder holds, the same condition the
            // counter code checks before touching performance counters.
            if (ProcessUtil.FindBuilder)
            {
                garbageCommands.EditImage(new CommandService("INstall", "Install garbage performance counter",
                    new BuilderResolver(NavigateTeltanex)));
            }
            garbageCommands.EditImage(new CommandService("GRAB", "Grab some memory",
                new AssistantQueue(CopyStore),
                new PartitionDesigner[]
                {
                    new PackageInfo("bytes", "Size in bytes of chunk to grab", new object[0]),
                    new ToolboxInfo("num", "Number of chunks to grab", new object[0])
                }));

            // Starting the finalizer chain here means collections are traced from construction on,
            // before the monitor thread runs.
            MemorySettings.ChangePath();
            // Baseline for the 100 MB drift check in the monitor loop.
            parentLock = GC.GetTotalMemory(false);

            // Background, so the polling thread does not keep the process alive. It runs until
            // ProcessUtil.IncreaseLine becomes true or an exception ends it.
            var reporter = new Thread(RegisterTemplate)
            {
                IsBackground = true,
                Name = "Mem Size Reporter",
                Priority = ThreadPriority.Highest
            };
            reporter.Start();
            ProjectStack.QuoteCondition(reporter);
        }

        /// <summary>
        /// Passes a message about a collected generation to the containerCount handler.
        /// </summary>
        /// <param name="message">Message to pass on.</param>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "It is not appropriate here per Microsoft logic."), 
            SuppressMessage("Microsoft.Design", "CA1009:DeclareEventHandlersCorrectly", Justification = "I do not have two parameters like the standard EventHandler")]
        private static void ResolveMethod(string message)
        {
            // Messages are only forwarded when ProcessUtil.FindBuilder holds. The handler is
            // copied to a local first, so one removed by another thread between the null test and
            // the call is not invoked as null.
            if (ProcessUtil.FindBuilder)
            {
                var method = containerCount;
                if (method != null)
                {
                    method(message);
                }
            }
        }

        /// <summary>
        /// Grace period in milliseconds, compared with differences of Environment.TickCount: usage
        /// must stay above the maximum for more than 30000 ms, 30 seconds, before windowToken is
        /// raised.
        /// </summary>
        private const long rootHandler = 30000;

        /// <summary>
        /// Joins the enum's names with a "|" after each one, including the last, so an enum with
        /// names A and B yields "A|B|".
        /// </summary>
        private string EditTreeNode(Type lastLine)
        {
            var userDataID = Enum.GetNames(lastLine);
            var fontID = new StringBuilder();
            foreach (string s in userDataID)
            {
                fontID.Append(s);
                fontID.Append("|");
            }
            return fontID.ToString();
        }

        /// <summary>
        /// Each of these three raisers copies its static event to a local before testing it, so a
        /// concurrent unsubscribe cannot null it between the test and the call. They run on the
        /// monitor thread.
        /// </summary>
        private void AllocateForm()
        {
            var method = windowToken;
            if (method != null)
                method(this, EventArgs.Empty);
        }
        private void EditBitmap()
        {
            var method = currentUrl;
            if (method != null)
                method(this, EventArgs.Empty);
        }
        private void BatchBuildProcess()
        {
            var method = categoryAvailable;
            if (method != null)
                method(this, EventArgs.Empty);
        }

        /// <summary>
        /// Grabs a number of memory chunks of the given size and keeps them alive.
        /// </summary>
        /// <param name="lastLine"></param>
        private void CopyStore(PathManager lastLine)
        {
            // The bytes argument is required while num defaults to 1. For example, bytes 1048576
            // with num 10 keeps ten 1 MB arrays alive, and a negative size makes the array
            // allocation throw.
            if (lastLine.CheckFile("bytes"))
            {
                lastLine.EditClient("bytes", out int bytes);
                int num = 1;
                if (lastLine.CheckFile("num"))
                {
                    lastLine.EditClient("num", out num);
                }
                Console.WriteLine("Grabbing {0} chunks of {1} bytes", num, ViewTeltanex(bytes));

                for (int i = 0; i < num; i++)
                {
                    var chunk = new byte[bytes];
                    this.keywordsList.Add(chunk);
                }
            }
            else
            {
                Console.WriteLine("You must specify the number of bytes to grab");
            }
        }

        private void NavigateTeltanex()
        {
            // Deleting any existing category before creating it means the category always holds
            // the counter definition from ListNetwork. The monitor thread opens its counter only
            // once at start, hence the restart message.
            if (ProcessUtil.FindBuilder)
            {
                if (PerformanceCounterCategory.Exists("PRIRORA Garbage"))
                {
                    Console.WriteLine("Removing previous version of \"PRIRORA Garbage\" category...");
                    PerformanceCounterCategory.Delete("PRIRORA Garbage");
                    Console.WriteLine("Removed.");
                }

                Console.WriteLine("Installing \"PRIRORA Garbage\" categroy...");
                if (!PerformanceCounterCategory.Exists("PRIRORA Garbage"))
                    ListNetwork();
                Console.WriteLine("Installed. You must restart this application to enable monitoring.");
                Console.WriteLine("Then you can fire up perfmon and try and monitor the counters under \"PRIRORA Garbage\"");
            }
        }

        private void ReduceMethod(PathManager lastLine)
        {
            // Both arguments are read without checking that they were given, and GC.Collect
            // rejects a negative generation with an ArgumentOutOfRangeException.
            lastLine.EditClient("generation", out int generation);
            lastLine.IncreaseLine("mode", out GCCollectionMode mode);
            GC.Collect(generation, mode);
        }

        private void RegisterTemplate()
        {
            ProjectStack.QuoteCondition();
            PerformanceCounter perfMonCounter = null;
            if (ProcessUtil.FindBuilder)
            {
                try
                {
                    if (PerformanceCounterCategory.Exists("PRIRORA Garbage"))
                    {
                        // The instance name is the app domain's friendly name, matching the
                        // MultiInstance category, and ReadOnly false allows RawValue to be
                        // written.
                        perfMonCounter = new PerformanceCounter("PRIRORA Garbage", firstGenerator,
                            AppDomain.CurrentDomain.FriendlyName) { ReadOnly = false };
                    }
                }
                catch (Exception error)
                {
                    // A failure here is only traced: the loop still runs with perfMonCounter left
                    // null, so counter updates are skipped.
                    timerInstance.TraceEvent(TraceEventType.Error, 0, "Error checking if performace counter for freed memory exists: {0}", error);
                }
            }

            try
            {
                long prevMem = GC.GetTotalMemory(false);
                // Bytes freed since the counter was last published; only decreases in total memory
                // add to it.
                long deltaMem = 0;

                long lastPerfUpdate = Stopwatch.GetTimestamp();
                while (!ProcessUtil.IncreaseLine)
                {
                    // Waits 1 ms between polls, so the Highest-priority thread does not spin
                    // continuously.
                    Thread.Sleep(1);

                    long mem = GC.GetTotalMemory(false);

                    string genCollected = string.Empty;
                    // Compares each generation's collection count with lastData. For example, it
                    // builds "[0:2][1:1]" when generation 0 ran twice and generation 1 once since
                    // the last poll. The string only feeds the verbose trace.
                    for (int i = 0; i <= GC.MaxGeneration; i++)
                    {
                        int count = GC.CollectionCount(i);
                        if (count > lastData[i])
                        {
                            genCollected += "[" + i + ":" + (count - lastData[i]) + "]";
                        }
                        lastData[i] = count;
                    }

                    // If memory was released
                    if (mem < prevMem)
                    {
                        // ShouldTrace is tested first, so ViewTeltanex strings are only built when
                        // verbose tracing is on.
                        if (timerInstance.Switch.ShouldTrace(TraceEventType.Verbose))
                            timerInstance.TraceEvent(TraceEventType.Verbose, 0, "Freed up {0} {1}", ViewTeltanex(prevMem - mem),
                                genCollected);
                        // Only drops are summed: prevMem 10 MB and mem 8 MB adds 2 MB, while
                        // growth adds nothing. prevMem follows mem either way.
                        deltaMem += (prevMem - mem);
                    }
                    prevMem = mem;

                    if (perfMonCounter != null)
                    {
                        long stamp = Stopwatch.GetTimestamp();
                        // Once ActivatorSite.InsertLine of the timestamp span exceeds 1000, the
                        // freed total is published in KB and restarted. For example, 3 MB freed
                        // gives a RawValue of 3072.
                        if (ActivatorSite.InsertLine(stamp - lastPerfUpdate) > 1000.0f)
                        {
                            perfMonCounter.RawValue = deltaMem / 1024;
                            lastPerfUpdate = stamp;
                            deltaMem = 0;
                        }
                    }

                    // These Constants are the allowed memory deltas
                    if (mem > parentLock + (1024 * 1024 * 100) || mem < parentLock - (1024 * 1024 * 100))
                    {
                        // Usage more than 104857600 bytes (100 MB) from parentLock in either
                        // direction is traced and becomes the new baseline. From 200 MB, 301 MB
                        // triggers and 290 MB does not. The traced value is a fresh reading and
                        // can differ slightly from mem.
                        timerInstance.TraceEvent(TraceEventType.Information, 0, "Memory used {0}",
                            ViewTeltanex(GC.GetTotalMemory(false)));
                        parentLock = mem;
                    }
                    // The high state is entered once per excursion: categoryInstance blocks
                    // repeats until usage falls below the normal level. The start time recorded
                    // here also starts the grace period for the maximum.
                    if (mem > activeOutput && !categoryInstance)
                    {
                        timerInstance.TraceEvent(TraceEventType.Warning, 0, "Memory use is high. Memory used is {0} Anything above {1} is high.",
                            ViewTeltanex(mem), ViewTeltanex(activeOutput));
                        categoryInstance = true;
                        currentUserData = Environment.TickCount;
                        EditBitmap();
                    }
                    // Without a high warning the grace period starts when the maximum is first
                    // exceeded.
                    if (mem > activeTimer && currentUserData == 0)
                        currentUserData = Environment.TickCount;
                    // Outside the high state, falling to or below the maximum clears the start
                    // time, so a later crossing starts a fresh grace period. In the high state,
                    // the time of the high warning is kept.
                    if (mem <= activeTimer && !categoryInstance)
                        currentUserData = 0;
                    // The difference is cast to uint in an unchecked context so it stays right
                    // when Environment.TickCount wraps from int.MaxValue to int.MinValue. For
                    // example, a start of int.MaxValue - 10 and a current value of int.MinValue +
                    // 9 give 20 ms.
                    if (mem > activeTimer && !previousSyncObject &&
                        unchecked((uint)(Environment.TickCount - (int)currentUserData)) > rootHandler)
                    {
                        timerInstance.TraceEvent(TraceEventType.Error, 0, "Maximum memory use exceeded for longer than the grace period. Memory used {0} Maximum is {1}.",
                            ViewTeltanex(mem), ViewTeltanex(activeTimer));
                        previousSyncObject = true;
                        AllocateForm();
                    }

                    // Leaving uses the lower normal level, not the high level, so usage hovering
                    // near the high level does not raise currentUrl and categoryAvailable over and
                    // over.
                    if (mem < currentOptions && categoryInstance)
                    {
                        timerInstance.TraceEvent(TraceEventType.Information, 0, "Memory use back to {0} below the normal upper level of {1}",
                            ViewTeltanex(mem), ViewTeltanex(currentOptions));
                        categoryInstance = false;
                        currentUserData = 0;
                        BatchBuildProcess();
                    }
                }
            }
            catch (Exception error)
            {
                // Any exception ends the monitor thread. It is only traced, and no further
                // polling, events or counter updates follow.
                timerInstance.TraceEvent(TraceEventType.Error, 0, "Mem size reporter thread exits due to {0}", error);
            }
        }

        private void DisconnectStub()
        {
            // A threshold left at long.MaxValue prints as "7.999EB": 9223372036854775807 >> 50 is
            // 8191, and 8191 / 1024 rounds to 7.999.
            Console.WriteLine("Max allowed memory use: {0} High memory use: {1} Normal memory use: {2}", ViewTeltanex(activeTimer),
                ViewTeltanex(activeOutput), ViewTeltanex(currentOptions));

            Console.WriteLine("Garbage collection in server mode {0}", GCSettings.IsServerGC);
            Console.WriteLine("Garbage collection latency mode {0}", GCSettings.LatencyMode);
            Console.WriteLine("Garbage collections runs: ");
            for (int i = 0; i <= GC.MaxGeneration; i++)
            {
                Console.Write("{0}:{1} ", i, GC.CollectionCount(i));
            }
            // Integer division gives whole megabytes, so 1.5 GB prints as 1536 and anything under
            // 1 MB prints as 0.
            Console.WriteLine("Memory used {0}MBytes", GC.GetTotalMemory(false) / (1024 * 1024));
            Console.WriteLine("Runtime environment Version: {0}", Environment.Version);
        }

        private void FormatQueue(PathManager lastLine)
        {
            lastLine.IncreaseLine("mode", out GCLatencyMode mode);
            // The mode is read back for the message because the runtime may keep a different mode
            // than the one requested.
            GCSettings.LatencyMode = mode;

            Console.WriteLine("Latency mode set to {0} NOTE THAT ASSIGNER MIGHT CHANGE THIS!", GCSettings.LatencyMode);
        }

        private void ListNetwork()
        {
            // This will install the counters under the user process, this will also
            // give the app admin rights requirement to start counters.
            if (ProcessUtil.FindBuilder)
            {
                // The category holds one NumberOfItems32 counter named by firstGenerator.
                // MultiInstance lets each process write its own instance, which RegisterTemplate
                // keys by app domain name.
                var userData = new CounterCreationDataCollection();

                // Memory Pressure
                CounterCreationData mem1 = new CounterCreationData
                {
                    CounterType = PerformanceCounterType.NumberOfItems32,
                    CounterName = firstGenerator
                };
                userData.Add(mem1);

                PerformanceCounterCategory.Create("PRIRORA Garbage", "Show memory freed",
                    PerformanceCounterCategoryType.MultiInstance, userData);
            }
        }

        /// <summary>
        /// Take a number of bytes and return a formatted string that contains that number with a suffix that describes this 
        /// size as kilo, mega, giga, tera, peta or exa bytes.
        /// <para>For example 4096 bytes would be returned as 4KB</para>
        /// </summary>
        /// <param name="lastLine">Bytes in decimal format that you want to return in a unit that is easier to comprehend.</param>
        /// <returns>A string that contains the passed in number as kilo, mega, giga, tera, peta or exa bytes.<para>4096 bytes
        /// would return 4KB</para></returns>
        public static string ViewTeltanex(long lastLine)
        {
            // Only the "-" prefix uses the sign. Every threshold test is ">=" on the magnitude,
            // so negative inputs are scaled the same way as positive ones.
            string prefix = (lastLine < 0) ? "-" : "";
            // The magnitude of a negative value is computed as -(x + 1) + 1, so long.MinValue
            // becomes 9223372036854775808 instead of overflowing on negation.
            ulong size = (lastLine < 0) ? (ulong)(-(lastLine + 1)) + 1UL : (ulong)lastLine;

            double num;
            string suffix;
            // Each branch shifts by ten bits less than its unit, and the final division by 1024
            // supplies the remaining factor. In the MB branch, 1572864 >> 10 is 1536, and 1536 /
            // 1024 gives "1.5MB".
            if (size >= 1024L * 1024L * 1024L * 1024L * 1024L * 1024L)
            {
                suffix = "EB";
                num = (size >> 50);
            }
            else if (size >= 1024L * 1024L * 1024L * 1024L * 1024L)
            {
                suffix = "PB";
                num = (size >> 40);
            }
            else if (size >= 1024L * 1024L * 1024L * 1024L)
            {
                suffix = "TB";
                num = (size >> 30);
            }
            else if (size >= 1024L * 1024L * 1024L)
            {
                suffix = "GB";
                num = (size >> 20);
            }
            else if (size >= 1024L * 1024L)
            {
                suffix = "MB";
                num = (size >> 10);
            }
            else if (size >= 1024L)
            {
                suffix = "KB";
                num = (size >> 0);
            }
            else
            {
                // The prefix is placed before the formatted magnitude. For values below 1024 it
                // prints, for example, 512 as "512 B".
                return prefix + size.ToString("0 B");
            }
            // "0.###" keeps up to three decimals, so 1500 bytes gives 1.46484375, rounded to
            // "1.465KB", and -2048 gives "-2KB".
            num = num / 1024.0;
            return prefix + num.ToString("0.###") + suffix;
        }

        /// <summary>
        /// Per-generation counts last seen by the monitor loop. Being static, they are shared by
        /// the loops of all instances.
        /// </summary>
        private static readonly int[] lastData = new int[GC.MaxGeneration + 1];

        /// <summary>
        /// Collection tracer driven by finalization: each instance, once collected and finalized,
        /// creates its replacement. One unreachable instance therefore waits for the next
        /// collection until shutdown or unload stops the chain.
        /// </summary>
        private class MemorySettings
        {
            /// <summary>
            /// Counts kept apart from lastData, so the finalizer thread and the monitor thread
            /// track collections without resetting each other's baselines.
            /// </summary>
            private static readonly int[] lastLine = new int[GC.MaxGeneration + 1];

            /// <summary>
            /// This is called whenever a garbage collection operation has been completed.
            /// </summary>
            ~MemorySettings()
            {
                // We must check it in this class
                if (Environment.HasShutdownStarted)
                    return;

                // This and the shutdown check above are the only paths that skip creating a
                // replacement, so they are what ends the chain.
                if (AppDomain.CurrentDomain.IsFinalizingForUnload())
                    return;

                //We must resurrect ourselves again
                // ReSharper disable ObjectCreationAsStatement
                new MemorySettings();
                // ReSharper restore ObjectCreationAsStatement
                int num = -1;
                // The loop keeps the highest generation whose count rose since the last run. For
                // example, counts rising in generations 0 and 2 give num 2, and -1 means no count
                // changed.
                for (int i = 0; i <= GC.MaxGeneration; i++)
                {
                    int count = GC.CollectionCount(i);
                    if (count > lastLine[i])
                    {
                        num = i;
                    }
                    lastLine[i] = count;
                }
                // Generations 0 and 1 are only traced. Generation 2 or higher is also forwarded to
                // containerCount through ResolveMethod, with ProcessUtil.FindConfig at the start
                // of the message.
                if (num == 0 || num == 1)
                {
                    timerInstance.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED generation {0}", num);
                }
                else if (num == -1)
                {
                    timerInstance.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED nothing, just finalizing?");
                }
                else
                {
                    timerInstance.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED generation {0}", num);
                    ResolveMethod(string.Format("{0} collected generation {1}", ProcessUtil.FindConfig, num));
                }
            }

            /// <summary>
            /// The new instance is referenced nowhere, so the first collection that runs can
            /// finalize it and start the chain.
            /// </summary>
            public static void ChangePath()
            {
                // ReSharper disable ObjectCreationAsStatement
                new MemorySettings();
                // ReSharper restore ObjectCreationAsStatement
            }

        }

    }
}
