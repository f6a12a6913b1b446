using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime;
using System.Text;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Threading;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// A class to provoke and monitor garbage collections.
    /// </summary>
    public class Activator
    {
        private static readonly SeverityTraceSource activeData = new SeverityTraceSource("GarbageTest", SourceLevels.Information, true, false);

        private const string queryAvailable = "Mem kb freed in last second";

        // variables for determining gc statistics
        private readonly List<byte[]> keywordsDisposed = new List<byte[]>();
        private long parentData;
        private readonly long currentValues = long.MaxValue;
        private readonly long firstLock = long.MaxValue;
        private readonly long namesInstance = 0;

        // see http://msdn2.microsoft.com/en-us/library/system.gc.collectioncount.aspx
        private static readonly int[] lineDisposed = new int[GC.MaxGeneration + 1];

        /// <summary>
        /// Handler for the <see cref="previousUri"/> event
        /// </summary>
        public delegate void ConnectionTree(object sender, EventArgs e);

        /// <summary>
        /// Memory use is too high
        /// </summary>
        public static event ConnectionTree previousUri;

        /// <summary>
        /// Handler for the <see cref="propStoreAvailable"/> event
        /// </summary>
        public delegate void VectorToken(object sender, EventArgs e);

        /// <summary>
        /// Memory use is high
        /// </summary>
        public static event VectorToken propStoreAvailable;

        /// <summary>
        /// Handler for the <see cref="addressEnabled"/> event
        /// </summary>
        public delegate void EmulatorToken(object sender, EventArgs e);

        /// <summary>
        /// Memory use has returned to normal
        /// </summary>
        public static event EmulatorToken addressEnabled;

        /// <summary>
        /// Delegate for logging collection messages
        /// </summary>
        /// <param name="message"></param>
        public delegate void DialogCollection(string message);
        
        /// <summary>
        /// Attach to here to be told about gc messages
        /// </summary>
        public static DialogCollection colorToken;
        
        private bool valuesCount = false;
        // Used to signal to the tester that  max mem usage has been exceeded for long enough
        private bool generatorDisposed = false;
        // Used to signal to the tester that  mem usage is  high range
        private long previousFilter = 0;
        // Time that last high mem warning was given
        public const long previousCaption = 1024 * 1024 * 1024;
        // 1 GBytes
        public const long url = 1024 * 1024;
        // 1Mbyte see http://physics.nist.gov/cuu/Units/binary.html for reason
        public const long wrapperMap = 1024;
        // when is now too early to check for freed up memory? Should be less that repeat period for GC repeat timer.
        private const long firstOutput = 30000;

        /// <summary>
        /// Monitor timer, created without a due time so it stays idle until the Monitor command
        /// starts it.
        /// </summary>
        private readonly System.Threading.Timer parentPropStore;

        /// <summary>
        /// Set to true to pass messages from the GC on to <see cref="colorToken"/>
        /// </summary>
        private static bool valuesInitialized = false;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="previousCaption">Max allowed memory used</param>
        /// <param name="url">High memory used</param>
        /// <param name="wrapperMap">Normal usage</param>
        public Activator(long previousCaption = long.MaxValue, long url = long.MaxValue, long wrapperMap = 0)
        {
            parentPropStore = new System.Threading.Timer(ConnectOutline);

            // Defaults make the maximum and high levels unreachable and the normal level zero, so
            // no memory events fire unless limits are passed.
            currentValues = previousCaption;
            firstLock = url;
            namesInstance = wrapperMap;

            // Add menu items
            var strip = Singleton<ResourceEditor>.Instance.FindNetwork("Garbage", "Garbage collection tests");
            strip.ProcessMenuItem(new BitmapToken("Show", "Show garbage collecor settings", ShowMethod));
            strip.ProcessMenuItem(new BitmapToken("SETLatency", "Sets latency mode", QuoteDockingPane,
                new EmulatorSet("mode", "Latency mode to use (" + CopySolution(typeof(GCLatencyMode)) + ")")));
            strip.ProcessMenuItem(new BitmapToken("COllect", "Force garbage collector to run", PublishDisk,
                new EmulatorSet("generation", "Generation to collect"),
                new EmulatorSet("mode", "Mode for garbage collection (" + CopySolution(typeof(GCCollectionMode)) + ")")));
            if (ProcessUtil.QuoteDockingPane)
                strip.ProcessMenuItem(new BitmapToken("INstall", "Install garbage performance counter", BatchBuildControl));

            strip.ProcessMenuItem(new BitmapToken("GRAB", "Grab some memory", ToggleQueue,
                new EmulatorSet("bytes", "Size in bytes of chunk to grab"),
                new StreamManager("num", "Number of chunks to grab")));

            strip.ProcessMenuItem(new BitmapToken("MONitor", "Monitor memory uusage: Monitor (start/stop) [milliseconds between checks]", ViewSolution,
                new EmulatorSet("state", "start/stop"),
                new StreamManager("time", "Time in milliseconds between messages. 0 to disable")));

            strip.ProcessMenuItem(new BitmapToken("Message", "Toggles showing of GC messages on the status bar", OrderActivator));

            // Setup the GC class to tell us when a GC collection has occured - see http://msdn2.microsoft.com/en-gb/library/system.gc.collectioncount.aspx
            BitmapInfo.DisposeAspect();
            // Initialize mem size reports
            parentData = GC.GetTotalMemory(false);
            // Launch the mem size reporter thread
            var loggerLog = new Thread(IncreaseDisk)
            {
                IsBackground = true,
                Name = "Mem Size Reporter",
                Priority = ThreadPriority.Highest
            };
            loggerLog.Start();
            ActivityHelper.DisconnectXmlFile(loggerLog);
        }

        private static void EnableIcon(string previousCaption)
        {
            // Status bar messages are off until the Message command toggles them on.
            if (!valuesInitialized)
                return;
            // Copied to a local so a listener removed on another thread between the check and the
            // call is not invoked through null.
            var delayDialog = colorToken;
            if (delayDialog != null)
                delayDialog(previousCaption);
        }

        private string CopySolution(Type previousCaption)
        {
            string[] relatedVersion = Enum.GetNames(previousCaption);
            var pc = new StringBuilder();
            foreach (string member in relatedVersion)
            {
                pc.Append(member);
                // Leaves a trailing "|" after the last name.
                pc.Append("|");
            }
            return pc.ToString();
        }

        private void OrderActivator()
        {
            valuesInitialized = !valuesInitialized;
            Console.WriteLine("{0} GC messages on status bar.", valuesInitialized ? "Show" : "Don't show");
        }

        private void ViewSolution(PageDesigner previousCaption)
        {
            if (!previousCaption.CleanComponent("state"))
            {
                // No params?
                Console.WriteLine("You must specify 'start' or 'stop', e.g. \"Monitor start\"");
                return;
            }
            string state;
            previousCaption.DisconnectXmlFile("state", out state);
            bool start = state.Equals("start", StringComparison.InvariantCultureIgnoreCase);
            bool stop = state.Equals("stop", StringComparison.InvariantCultureIgnoreCase);
            if (!start && !stop)
            {
                // Show usage
                Console.WriteLine("You must specify 'start' or 'stop', e.g. \"Monitor start\"");
                return;
            }
            if (stop)
            {
                Console.WriteLine("Monitor stopped");
                // Infinite due time and period stop the timer without firing the callback again.
                parentPropStore.Change(Timeout.Infinite, Timeout.Infinite);
                return;
            }
            // Start
            int milliseconds = 1000;
            if (previousCaption.CleanComponent("time"))
                previousCaption.ViewEmulator("time", out milliseconds);
            // Fires at once, then every given milliseconds. A time of 0 gives a single report.
            parentPropStore.Change(0, milliseconds);
            Console.WriteLine("Monitor started. Checking every {0} milliseconds", milliseconds);

        }

        private static void ConnectOutline(object previousCaption)
        {
            Console.WriteLine("Memory used {0}MBytes", GC.GetTotalMemory(false) / url);
        }

        /// <summary>
        /// Tell programs to reduce memory usage
        /// </summary>
        private void UnregisterReference()
        {
            var provider = previousUri;
            if (provider != null)
                provider(this, EventArgs.Empty);
        }

        /// <summary>
        /// Tell programs to free caches etc thay are not essential
        /// </summary>
        private void UncheckActivity()
        {
            var pathPropStore = propStoreAvailable;
            if (pathPropStore != null)
                pathPropStore(this, EventArgs.Empty);
        }

        /// <summary>
        /// Tell programs that they can resume ordinary use
        /// </summary>
        private void TestServer()
        {
            var extendLog = addressEnabled;
            if (extendLog != null)
                extendLog(this, EventArgs.Empty);
        }

        /// <param name="previousCaption">How many bytes to grab</param>
        private void ToggleQueue(PageDesigner previousCaption)
        {
            if (previousCaption.CleanComponent("bytes"))
            {
                int bytesInDirectory;
                previousCaption.ViewEmulator("bytes", out bytesInDirectory);
                // One chunk unless num is given.
                int chunkTable = 1;
                if (previousCaption.CleanComponent("num"))
                    previousCaption.ViewEmulator("num", out chunkTable);
                Console.WriteLine("Grabbing {0} chunks of {1} bytes",chunkTable ,EditView(bytesInDirectory));
                // Allocate
                for (int i = 0; i < chunkTable; i++)
                {
                    var instanceCache = new byte[bytesInDirectory];
                    // Kept in the list so the chunks stay reachable; they are never released, so
                    // repeated grabs only add memory.
                    keywordsDisposed.Add(instanceCache); // Add to the list to make sure its not released to the GC
                }
                return;
            }
            Console.WriteLine("You must specify the number of bytes to grab");
        }

        private void BatchBuildControl()
        {
            if (ProcessUtil.QuoteDockingPane)
            {
                if (PerformanceCounterCategory.Exists("PRIRORA Garbage"))
                {
                    Console.WriteLine("Removing previous version of \"PRIRORA Garbage\" category...");
                    // Deleting first means the category is always recreated with the current
                    // counter definition.
                    PerformanceCounterCategory.Delete("PRIRORA Garbage");
                    Console.WriteLine("Removed.");
                }
                Console.WriteLine("Installing \"PRIRORA Garbage\" categroy...");
                if (!PerformanceCounterCategory.Exists("PRIRORA Garbage"))
                    UnregisterPartition();
                // The reporter thread looks up the category only once at start, so a running
                // instance will not pick up a new one.
                Console.WriteLine("Installed. You must restart this application to enable monitoring.");
                Console.WriteLine("Then you can fire up perfmon and try and monitor the counters under \"PRIRORA Garbage\"");
            }
        }

        private void PublishDisk(PageDesigner previousCaption)
        {
            int evaluationModel;
            previousCaption.ViewEmulator("generation", out evaluationModel);
            GCCollectionMode dataLayer;
            previousCaption.SortTemplate("mode", out dataLayer);
            // Force GC
            GC.Collect(evaluationModel, dataLayer);
        }

        /// <summary>
        /// This thread works out memites freed and reports the time between reports of memory freed
        /// </summary>
        private void IncreaseDisk()
        {
            // Reports on freed memory amounts every second or so if anything changes. Good for spotting if GC not managing to get all memory
            ActivityHelper.DisconnectXmlFile();
            PerformanceCounter proofConsole = null;
            if (ProcessUtil.QuoteDockingPane)
                try
                {
                    if (PerformanceCounterCategory.Exists("PRIRORA Garbage"))
                    {
                        // Instance name is the app domain's friendly name, matching the
                        // multi-instance category so several processes can report side by side.
                        PerformanceCounter packetTable = new PerformanceCounter("PRIRORA Garbage", queryAvailable, AppDomain.CurrentDomain.FriendlyName);
                        // Writable so RawValue can be set below.
                        packetTable.ReadOnly = false;
                        proofConsole = packetTable;
                    }
                }
                catch (Exception configInspector)
                {
                    activeData.TraceEvent(TraceEventType.Error, 0, "Error checking if performace counter for freed memory exists: {0}", configInspector);
                }
            try
            {
                long serverSource = GC.GetTotalMemory(false);
                long versionService = 0;
                long startTime = Stopwatch.GetTimestamp();
                // A lock(this) or other sync primitive is not used since we don't really care if the app is aborted while this thread is running
                while (!ProcessUtil.FreeSelection)
                {
                    // One millisecond sleep keeps this highest-priority loop from spinning a core
                    // while still catching most collections.
                    Thread.Sleep(1);
                    long sourceLoad = GC.GetTotalMemory(false);
                    string copyRegister = string.Empty;
                    for (int i = 0; i <= GC.MaxGeneration; i++)
                    {
                        // Spot GC?
                        var numberOfMembers = GC.CollectionCount(i);
                        // Compares with the counts seen on the previous pass, so each bracket
                        // holds generation and the number of collections since then. For example
                        // "[0:2]" means two gen 0 collections.
                        if (numberOfMembers > lineDisposed[i])
                            copyRegister = copyRegister + "[" + i + ":" + (numberOfMembers - lineDisposed[i]) + "]";
                        // Stored every pass so the next pass only reports new collections. The
                        // array is static, so it is shared by every instance.
                        lineDisposed[i] = numberOfMembers;
                    }
                    // Only drops in total memory count as freed; growth is ignored, so
                    // versionService sums frees only.
                    if (sourceLoad < serverSource)
                    {
                        if (activeData.Switch.ShouldTrace(TraceEventType.Verbose))
                            activeData.TraceEvent(TraceEventType.Verbose, 0, "Freed up {0} {1}", EditView(serverSource - sourceLoad),copyRegister);
                        versionService += serverSource - sourceLoad;
                    }
                    serverSource = sourceLoad;
                    if (proofConsole != null)
                    {
                        // Last possible moment to record this info
                        long sinkStart = Stopwatch.GetTimestamp();
                        // Is now a good time?
                        if (EditorStream.RebuildDeployment(sinkStart - startTime) > 1000)
                        {
                            // Report memory freed over the last report period
                            proofConsole.RawValue = versionService / wrapperMap; // in kbytes, because we are averaging, i.e. av kB/sec
                            // Reset perf count timezero
                            startTime = sinkStart;
                            versionService = 0;
                        }
                    }
                    // See if we need to report on mem usage
                    if (sourceLoad > parentData + 100 * url || sourceLoad < parentData - 100 * url)
                    {
                        activeData.TraceEvent(TraceEventType.Information, 0, "Memory used {0}", EditView(GC.GetTotalMemory(false)));
                        parentData = sourceLoad;
                    }

                    // Is memory use too high?
                    if (sourceLoad > firstLock && !generatorDisposed)
                    {
                        activeData.TraceEvent(TraceEventType.Warning, 0, "Memory use is high. Memory used is {0} Anything above {1} is high.", EditView(sourceLoad), EditView(firstLock));
                        generatorDisposed = true;
                        previousFilter = Environment.TickCount;
                        // Ask everyone to free up any non-essential resources
                        UncheckActivity();
                    }

                    // Too high? Maybe just before system destabilizes and crashes?
                    // Give the app some time to start doing this; without a high warning the
                    // grace period starts when the maximum is first exceeded
                    if (sourceLoad > currentValues && previousFilter == 0)
                        previousFilter = Environment.TickCount;
                    if (sourceLoad <= currentValues && !generatorDisposed)
                        previousFilter = 0;
                    if (sourceLoad > currentValues && !valuesCount && unchecked((uint)(Environment.TickCount - (int)previousFilter)) > firstOutput)
                    {
                        activeData.TraceEvent(TraceEventType.Error, 0, "Maximum memory use exceeded for longer than the grace period. Memory used {0} Maximum is {1}.", EditView(sourceLoad), EditView(currentValues));
                        valuesCount = true;
                        // Ask everyone to reduce memory footprint
                        UnregisterReference();
                    }

                    // Check to see if memory use back to normal
                    if (sourceLoad < namesInstance && generatorDisposed)
                    {
                        activeData.TraceEvent(TraceEventType.Information, 0, "Memory use back to {0} below the normal upper level of {1}", EditView(sourceLoad), EditView(namesInstance));
                        generatorDisposed = false;
                        valuesCount = false;
                        // Resetting the warning time lets a later maximum check time its grace
                        // period afresh.
                        previousFilter = 0;

                        // Inform apps that they can resume normal activity
                        TestServer();
                    }
                }
            }
            catch (Exception addMask)
            {
                activeData.TraceEvent(TraceEventType.Error, 0, "Mem size reporter thread exits due to {0}", addMask);
            }
        }

        private void ShowMethod()
        {
            Console.WriteLine("Max allowed memory use: {0} High memory use: {1} Normal memory use: {2}", EditView(currentValues), EditView(firstLock), EditView(namesInstance));
            Console.WriteLine("Garbage collection in server mode {0}", GCSettings.IsServerGC);
            Console.WriteLine("Garbage collection latency mode {0}", GCSettings.LatencyMode);
            Console.WriteLine("Garbage collections runs: ");
            for (int i = 0; i <= GC.MaxGeneration; i++)
                Console.Write("{0}:{1} ", i, GC.CollectionCount(i));
            Console.WriteLine("Memory used {0}MBytes", GC.GetTotalMemory(false) / url);
            Console.WriteLine("Runtime environment Version: {0}", Environment.Version);
        }

        private void QuoteDockingPane(PageDesigner previousCaption)
        {
            GCLatencyMode signalPath;
            previousCaption.SortTemplate<GCLatencyMode>("mode", out signalPath);
            // The runtime may not keep the requested mode, so the value is read back and printed.
            GCSettings.LatencyMode = signalPath;
            // Probably won't be the one I've set since the assembler is prone to doing its own thing
            Console.WriteLine("Latency mode set to {0} NOTE THAT ASSIGNER MIGHT CHANGE THIS!", GCSettings.LatencyMode);
        }

        private void UnregisterPartition()
        {
            if (ProcessUtil.QuoteDockingPane)
            {
                // Set up performance counter for other apps to monitor
                var proxyDocument = new CounterCreationDataCollection();
                // Fiddle with mem available so that registering GC clas can report mem freed
                var reviewPage = new CounterCreationData
                {
                    CounterType = PerformanceCounterType.NumberOfItems32,
                    CounterName = queryAvailable
                };
                proxyDocument.Add(reviewPage);

                PerformanceCounterCategory.Create
                    ("PRIRORA Garbage",
                        "Show memory freed",
                        PerformanceCounterCategoryType.MultiInstance,
                        proxyDocument);
            }
        }

        /// <summary>
        /// Works out a KB/MB/GB/TB descriptive string used for memory use
        /// </summary>
        /// <param name="previousCaption">the value to work with</param>
        /// <returns>a string like 0.###KB</returns>
        public static string EditView(long previousCaption)
        {
            string contentRequest = previousCaption < 0 ? "-" : "";
            long magnitude = previousCaption == long.MinValue ? long.MaxValue : Math.Abs(previousCaption);
            double simulationStore;
            string signaler;

            // Thresholds run from largest to smallest, so the first match picks the unit. Negative
            // values are scaled by their magnitude.
            if (magnitude >= 0x1000000000000000) // This is a bit pointless since mem size is currently in limited to int32 (~=2GB)
            {
            	signaler = ("EB");
            	// Shifting by 50 and then dividing by 1024 below gives units of 2^60 bytes. Each
            	// branch shifts by 10 less than the unit's power of two, because the shared
            	// division at the end supplies the last factor of 1024.
            	simulationStore = (magnitude >> 50);
            }
            else if (magnitude >= 0x4000000000000)
            {
            	signaler = ("PB");
            	simulationStore = (magnitude >> 40);
            }
            else if (magnitude >= 0x10000000000)
            {
            	signaler = ("TB");
            	simulationStore = (magnitude >> 30);
            }
            else if (magnitude >= Activator.previousCaption)
            {
            	signaler = ("GB");
            	simulationStore = (magnitude >> 20);
            }
            else if (magnitude >= url)
            {
            	signaler = ("MB");
            	simulationStore = (magnitude >> 10);
            }
            else if (magnitude >= wrapperMap)
            {
            	signaler = ("KB");
            	// For kilobytes no shift is needed; the final division by 1024 alone converts. For
            	// example 1536 becomes 1.5KB.
            	simulationStore = magnitude;
            }
            else
                return magnitude.ToString(contentRequest + "0 B"); // Show bytes

            simulationStore /= 1024d;
            return contentRequest + simulationStore.ToString("0.###") + signaler;
        }

        class BitmapInfo
        {
            private static readonly int[] previousCaption = new int[GC.MaxGeneration + 1];

            /// <summary>
            /// Finalizer-driven collection detector. Each instance is left unreferenced, so the
            /// collector finalizes it after a collection and this method runs on the finalizer
            /// thread.
            /// </summary>
            ~BitmapInfo()
            {
                // During process shutdown every finalizable object gets finalized; creating a new
                // instance here would keep the chain going while the runtime is trying to stop.
                if (Environment.HasShutdownStarted)
                    return;

                // Same reason for an app domain unload: stop re-arming so the domain can finish
                // unloading.
                if (AppDomain.CurrentDomain.IsFinalizingForUnload())
                    return;

                // Prepare for next GC
                new BitmapInfo();
                // Ends as the highest generation whose count rose since the last finalization, or
                // -1 if none did. For example counts moving from [10,3,1] to [12,4,1] give 1.
                int collected = -1;
                for (int gen = 0; gen <= GC.MaxGeneration; gen++)
                {
                    var c = GC.CollectionCount(gen);
                    if (c > previousCaption[gen])
                        collected = gen;
                    previousCaption[gen] = c;
                }
                // Generation 0 and 1 collections are only traced; only higher generations are
                // passed on to the status bar message delegate.
                if (collected == 0 || collected == 1)
                    activeData.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED generation {0}", collected);
                else if (collected == -1)
                    activeData.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED nothing, just finalizing?");
                else
                {
                    activeData.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED generation {0}", collected);
                    Activator.EnableIcon(string.Format("{0} collected generation {1}", ProcessUtil.AddProcess, collected));
                }
            }

            /// <summary>
            /// Registers for garbage collection notifiations
            /// </summary>
            public static void DisposeAspect()
            {
                // The instance is never stored, so it becomes collectable at once and its
                // finalizer marks the next collection.
                new BitmapInfo();
            }
        }
    }
}
