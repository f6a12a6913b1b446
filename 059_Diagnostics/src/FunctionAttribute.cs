/*
 * Watches this process's managed memory and exposes garbage-collector controls as console
 * commands. The constructor registers the "Garbage" commands, starts the finalizer-based
 * collection detector and launches a background thread that samples GC.GetTotalMemory about every
 * millisecond. That thread logs large swings and freed memory, optionally feeds a performance
 * counter, and moves through high, over-limit and back-to-normal states, raising a static event at
 * each step. The three thresholds are fixed at construction, and the byte counts in all output
 * pass through ClearMenu.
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

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Instance fields hold the thresholds and monitoring state that the reporter thread reads and
    /// writes; the events and the status-bar hook are static, so subscribers see every instance.
    /// </summary>
    public class FunctionAttribute
    {
        /// <summary>
        /// Shared by the reporter thread and the finalizer detector; verbose messages appear only
        /// if this source's switch allows Verbose.
        /// </summary>
        private static readonly SeverityTraceSource filterInitialized =
            new SeverityTraceSource("GarbageTest", SourceLevels.Information, true, false);

        /// <summary>
        /// Receives status-bar text from ShowXmlFile, which forwards only while the Message command
        /// has switched forwarding on.
        /// </summary>
        public delegate void OutlineSerializer(string message);

        public delegate void ControlService(object sender, EventArgs e);

        public delegate void QueueDesigner(object sender, EventArgs e);

        public delegate void NetworkSite(object sender, EventArgs e);

        /// <summary>
        /// Grace period in milliseconds that memory must stay above the maximum before the
        /// over-limit event is raised.
        /// </summary>
        private const long wrapperDisposed = 30 * 1000; // 30 seconds.
        /// <summary>
        /// Counter name used both when the category is created and when the reporter thread opens
        /// the counter, so the two must match.
        /// </summary>
        private const string firstName = "Mem kb freed in last second";
        /// <summary>
        /// Chunks allocated by the GRAB command; keeping them here keeps them reachable for as long
        /// as this instance lives.
        /// </summary>
        private readonly List<byte[]> firstKeywords;
        /// <summary>
        /// Memory figure at the last "Memory used" log; a new log line is written only after memory
        /// moves more than 100 MB away from it.
        /// </summary>
        private long outputLength;
        /// <summary>
        /// Maximum allowed memory; the constructor always overwrites this initializer.
        /// </summary>
        private readonly long handlerDisposed = Int64.MaxValue;
        /// <summary>
        /// High-use threshold; the constructor always overwrites this initializer.
        /// </summary>
        private readonly long lastUri = Int64.MaxValue;
        /// <summary>
        /// Normal upper level; memory must fall below it to end a high-use episode.
        /// </summary>
        private readonly long idHandle;
        /// <summary>
        /// These unit constants also set the unit boundaries in ClearMenu.
        /// </summary>
        public const long nextPropStore = 1024L*1024*1024; // A gigabyte.

        public static OutlineSerializer nextLock;

        /// <summary>
        /// Set once the over-limit event has fired in the current episode, so it fires only once
        /// per episode.
        /// </summary>
        private bool syncObjectAvailable;
        /// <summary>
        /// Set while a high-use episode is active, so that the high warning fires only once per
        /// episode.
        /// </summary>
        private bool userDataToken;
        /// <summary>
        /// Environment.TickCount when the current episode began, or 0 when none is being timed.
        /// </summary>
        private long lastReason;
        private readonly Timer lastWrapper;

        public const long syncObjectCache = 1024L*1024; // A megabyte.
        public const long activeManager = 1024L; // A kilobyte.

        /// <summary>
        /// The parameter names shadow the unit constants, so inside this constructor they refer to
        /// the arguments. The defaults put the maximum and high thresholds at Int64.MaxValue, which
        /// can never be exceeded, and the normal level at 0, which memory can never fall below.
        /// </summary>
        public FunctionAttribute(long nextPropStore = Int64.MaxValue, long syncObjectCache = Int64.MaxValue,
            long activeManager = 0)
        {
            firstKeywords = new List<byte[]>();
            handlerDisposed = nextPropStore;
            lastUri = syncObjectCache;
            idHandle = activeManager;
            // Created without a schedule; it stays idle until the MONitor command calls Change.
            lastWrapper = new Timer(ExitPlugin);
            PartitionSerializer lastReason =
                Singleton<PathConverter>.Instance.OrderStream("Garbage", "Garbage collection tests");
            lastReason.CheckMenuItem(new TreeNodeSerializer("Show", "Show garbage collecor settings", FormatDialog));
            lastReason.CheckMenuItem(new TreeNodeSerializer("SETLatency", "Sets latency mode", DisconnectEditor,
                new TextFileManager("mode",
                    "Latency mode to use (" + EditDrive(typeof (GCLatencyMode)) + ")")));
            lastReason.CheckMenuItem(new TreeNodeSerializer("COllect", "Force garbage collector to run", DisposeWindow,
                new TextFileManager("generation", "Generation to collect"),
                new TextFileManager("mode", "Mode for garbage collection (" + EditDrive(typeof (GCCollectionMode)) + ")")));
            if (ProcessUtil.IsInDevelopmentMode)
                lastReason.CheckMenuItem(new TreeNodeSerializer("INstall", "Install garbage performance counter",
                    DeployAspect));
            lastReason.CheckMenuItem(new TreeNodeSerializer("GRAB", "Grab some memory", ProcessTextFile,
                new TextFileManager("bytes", "Size in bytes of chunk to grab"),
                new XmlFileStream("num", "Number of chunks to grab")));
            lastReason.CheckMenuItem(new TreeNodeSerializer("MONitor",
                "Monitor memory uusage: Monitor (start/stop) [milliseconds between checks]", CloseFunction,
                new TextFileManager("state", "start/stop"),
                new XmlFileStream("time", "Time in milliseconds between messages. 0 to disable")));
            lastReason.CheckMenuItem(new TreeNodeSerializer("Message", "Toggles showing of GC messages on the status bar",
                AttachContext));
            // Starts the finalizer chain that reports each garbage collection as it happens.
            AssistantEditor.LoadPage();

            // Baseline for the 100 MB swing check in the reporter loop.
            outputLength = GC.GetTotalMemory(false);

            // Background thread, so it does not keep the process alive; its loop also ends when
            // ProcessUtil reports shutdown.
            Thread threadHandler = new Thread(RemoveResource) {
                IsBackground = true,
                Name = "Mem Size Reporter",
                Priority = ThreadPriority.Highest
            };
            threadHandler.Start();
            ToolbarEventArgsServerLayout.UncheckMethod(threadHandler);
        }


        public static event ControlService line;

        public static event QueueDesigner queryInstance;

        public static event NetworkSite namesInstance;

        private static bool querySet;

        /// <summary>
        /// The parameter is the message text; it is dropped unless forwarding is on and a handler
        /// is assigned.
        /// </summary>
        private static void ShowXmlFile(string nextPropStore)
        {
            if (!querySet) return;
            if (nextLock != null) nextLock.Invoke(nextPropStore);
        }

        /// <summary>
        /// Joins the enum's names with "|", leaving a trailing separator; for GCCollectionMode this
        /// gives "Default|Forced|Optimized|".
        /// </summary>
        private string EditDrive(Type nextPropStore)
        {
            string[] lastSpan = Enum.GetNames(nextPropStore);
            StringBuilder writeXmlFile = new StringBuilder();
            foreach (var name in lastSpan)
            {
                writeXmlFile.Append(name);
                writeXmlFile.Append("|");
            }
            return writeXmlFile.ToString();
        }

        private void AttachContext()
        {
            // Toggles the static flag that ShowXmlFile checks, so the setting covers all
            // instances.
            querySet = !querySet;
            Console.WriteLine("{0} GC messages on status bar.", querySet ? "Show" : "Don't show");
        }

        /// <summary>
        /// Handles MONitor. "start" and "stop" are matched case-insensitively, and any other value
        /// only prints the usage text. A stop sets both timer times to Infinite. A start uses due
        /// time 0, so the first report prints at once, and then repeats every "time" milliseconds
        /// (1000 if omitted). A time of 0 makes the timer fire once and not repeat.
        /// </summary>
        private void CloseFunction(DriveInfo nextPropStore)
        {
            if (!nextPropStore.QuoteReference("state"))
            {
                Console.WriteLine("You must specify 'start' or 'stop', e.g. \"Monitor start\"");
                return;
            }
            string lastDrive;
            nextPropStore.UncheckMethod("state", out lastDrive);
            bool DisconnectUri = lastDrive.Equals("start", StringComparison.InvariantCultureIgnoreCase);
            bool ConnectionPackPlugin = lastDrive.Equals("stop", StringComparison.InvariantCultureIgnoreCase);
            if (!DisconnectUri && !ConnectionPackPlugin)
            {
                Console.WriteLine("You must specify 'start' or 'stop', e.g. \"Monitor start\"");
                return;
            }
            if (ConnectionPackPlugin)
            {
                Console.WriteLine("Monitor stopped");
                lastWrapper.Change(Timeout.Infinite, Timeout.Infinite);
                return;
            }
            var module = 1000;
            if (nextPropStore.QuoteReference("time")) nextPropStore.ExitActivator("time", out module);
            lastWrapper.Change(0, module);
            Console.WriteLine("Monitor started. Checking every {0} milliseconds", module);
        }

        private static void ExitPlugin(object nextPropStore)
        {
            // Integer division by one megabyte rounds down, so 5,500,000 bytes prints as 5.
            Console.WriteLine("Memory used {0}MBytes", GC.GetTotalMemory(false)/syncObjectCache);
        }

        /// <summary>
        /// Raised when memory has stayed above the maximum longer than the grace period.
        /// </summary>
        private void BatchBuildIcon()
        {
            if (line != null) line.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised when memory first goes above the high threshold.
        /// </summary>
        private void ChangeGroup()
        {
            if (queryInstance != null) queryInstance.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised when memory drops below the normal level after a high-use episode.
        /// </summary>
        private void QuoteAddin()
        {
            if (namesInstance != null) namesInstance.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handles GRAB. "bytes" is required and "num" defaults to 1; with bytes=1048576 and num=3,
        /// three separate 1 MB arrays are added to the list and stay held.
        /// </summary>
        private void ProcessTextFile(DriveInfo nextPropStore)
        {
            if (nextPropStore.QuoteReference("bytes"))
            {
                int docItems;
                nextPropStore.ExitActivator("bytes", out docItems);
                var traceText = 1;
                if (nextPropStore.QuoteReference("num")) nextPropStore.ExitActivator("num", out traceText);
                Console.WriteLine("Grabbing {0} chunks of {1} bytes", traceText, ClearMenu(docItems));
                for (var nextItemPack = 0; nextItemPack < traceText; nextItemPack++)
                {
                    var configList = new byte[docItems];
                    firstKeywords.Add(configList);
                }
            }
            else Console.WriteLine("You must specify the number of bytes to grab");
        }

        /// <summary>
        /// Recreates the counter category from scratch, deleting any existing one first. A restart
        /// is needed because the reporter thread looks up the counter only once, when it starts.
        /// </summary>
        private void DeployAspect()
        {
            if (ProcessUtil.IsInDevelopmentMode)
            {
                if (PerformanceCounterCategory.Exists("PRIRORA Garbage"))
                {
                    Console.WriteLine("Removing previous version of \"PRIRORA Garbage\" category...");
                    PerformanceCounterCategory.Delete("PRIRORA Garbage");
                    Console.WriteLine("Removed.");
                }
                Console.WriteLine("Installing \"PRIRORA Garbage\" categroy...");
                // After the deletion above, this check normally succeeds, so the category is
                // created.
                if (!PerformanceCounterCategory.Exists("PRIRORA Garbage"))
                {
                    // Counter not found. Create it.
                    GenerateOutline();
                }
                Console.WriteLine("Installed. You must restart this application to enable monitoring.");
                Console.WriteLine(
                    "Then you can fire up perfmon and try and monitor the counters under \"PRIRORA Garbage\"");
            }
        }

        /// <summary>
        /// Handles COllect and passes the generation and mode to GC.Collect.
        /// </summary>
        private void DisposeWindow(DriveInfo nextPropStore)
        {
            int nextDoc;
            nextPropStore.ExitActivator("generation", out nextDoc);
            GCCollectionMode SetNamespace;
            nextPropStore.GenerateDockingPane("mode", out SetNamespace);
            GC.Collect(nextDoc, SetNamespace);
        }

        /// <summary>
        /// Loops until shutdown; any exception ends the loop and is traced, after which monitoring
        /// stops for this instance.
        /// </summary>
        private void RemoveResource() {
            // Make sure this thread has a real low priority.
            ToolbarEventArgsServerLayout.UncheckMethod();
            // Stays null unless development mode is on and the category exists, and every counter
            // update below is skipped while it is null.
            PerformanceCounter ApplyOptions = null;
            if (ProcessUtil.IsInDevelopmentMode) {
                try {
                    if (PerformanceCounterCategory.Exists("PRIRORA Garbage")) {
                        PerformanceCounter NavigateView;
                        // The instance name is the app domain's friendly name, which fits the
                        // multi-instance category created by GenerateOutline.
                        NavigateView = new PerformanceCounter("PRIRORA Garbage", firstName,
                            AppDomain.CurrentDomain.FriendlyName);
                        {
                            // Must be writable so that RawValue can be set below.
                            NavigateView.ReadOnly = false;
                        }
                        ApplyOptions = NavigateView;
                    }
                }
                catch (Exception ex) {
                    filterInitialized.TraceEvent(TraceEventType.Error, 0,
                        "Error checking if performace counter for freed memory exists: {0}", ex);
                }
            }
            try {
                // Previous sample, used to detect drops in memory.
                var docType = GC.GetTotalMemory(false);
                // Bytes freed since the counter was last written.
                long IDocumentTypeProvider = 0;
                var memoryMonitor = Stopwatch.GetTimestamp();
                while (!ProcessUtil.ApplicationIsShuttingDown) {
                    Thread.Sleep(1);
                    var fileExt = GC.GetTotalMemory(false);
                    var tabIndex = string.Empty;
                    // Builds entries such as "[0:2]" for each generation whose collection count
                    // rose since the last pass; timerInstance is static, so instances share these
                    // baselines.
                    for (var indexMatch = 0; indexMatch <= GC.MaxGeneration; indexMatch++) {
                        var selectedTab = GC.CollectionCount(indexMatch);
                        if (selectedTab > timerInstance[indexMatch])
                            tabIndex += "[" + indexMatch + ":" + (selectedTab - timerInstance[indexMatch]) + "]";
                        timerInstance[indexMatch] = selectedTab;
                    }
                    // Only drops are counted as freed memory, so growth between samples adds
                    // nothing.
                    if (fileExt < docType) {
                        if (filterInitialized.Switch.ShouldTrace(TraceEventType.Verbose))
                            filterInitialized.TraceEvent(TraceEventType.Verbose, 0, "Freed up {0} {1}",
                                ClearMenu(docType - fileExt), tabIndex);
                        IDocumentTypeProvider += docType - fileExt;
                    }
                    docType = fileExt;
                    if (ApplyOptions != null) {
                        long showScope;
                        showScope = Stopwatch.GetTimestamp();
                        // Once the helper's result for the elapsed timestamp difference passes
                        // 1000, the freed total is published in kilobytes and the window restarts.
                        if (AspectHelperServerLayout.EnablePane(showScope - memoryMonitor) > 1000f) {
                            ApplyOptions.RawValue = IDocumentTypeProvider/activeManager;
                            memoryMonitor = showScope;
                            IDocumentTypeProvider = 0;
                        }
                    }

                    // Logs only after a swing of more than 100 MB either way from the last logged
                    // value, which keeps the 1 ms loop from flooding the trace.
                    if (fileExt > outputLength + 100 * syncObjectCache ||
                        fileExt < outputLength - 100 * syncObjectCache) {
                        filterInitialized.TraceEvent(TraceEventType.Information, 0, "Memory used {0}",
                            ClearMenu(GC.GetTotalMemory(false)));
                        outputLength = fileExt;
                    }

                    // Starts a high-use episode: the warning fires once, and its start time also
                    // begins the grace period for the over-limit check.
                    if (fileExt > lastUri && !userDataToken) {
                        filterInitialized.TraceEvent(TraceEventType.Warning, 0,
                            "Memory use is high. Memory used is {0} Anything above {1} is high.",
                            ClearMenu(fileExt), ClearMenu(lastUri));
                        userDataToken = true;
                        lastReason = Environment.TickCount;
                        ChangeGroup();
                    }

                    // The over-limit event needs the high-use episode to have begun at least 30 s
                    // earlier; without a high warning the grace period starts when the maximum is
                    // first exceeded. syncObjectAvailable is cleared when use is back to normal, so
                    // this event fires at most once per high-use episode.
                    if (fileExt > handlerDisposed && lastReason == 0)
                        lastReason = Environment.TickCount;
                    if (fileExt <= handlerDisposed && !userDataToken)
                        lastReason = 0;
                    if (fileExt > handlerDisposed && !syncObjectAvailable &&
                        unchecked((uint)(Environment.TickCount - (int)lastReason)) > wrapperDisposed) {
                        filterInitialized.TraceEvent(TraceEventType.Error, 0,
                            "Maximum memory use exceeded for longer than the grace period. Memory used {0} Maximum is {1}.",
                            ClearMenu(fileExt), ClearMenu(handlerDisposed));
                        syncObjectAvailable = true;
                        BatchBuildIcon();
                    }

                    // Clears all episode state, which allows the high warning and the over-limit
                    // event to fire again in a later episode.
                    if (fileExt < idHandle && userDataToken) {
                        // Everything is normal.
                        filterInitialized.TraceEvent(TraceEventType.Information, 0,
                            "Memory use back to {0} below the normal upper level of {1}", ClearMenu(fileExt),
                            ClearMenu(idHandle));
                        userDataToken = false;
                        syncObjectAvailable = false;
                        lastReason = 0;
                        QuoteAddin();
                    }
                }
            }
            catch (Exception ex) {
                filterInitialized.TraceEvent(TraceEventType.Error, 0,
                    "Mem size reporter thread exits due to {0}",
                    ex);
            }
        }

        /// <summary>
        /// Handles Show and prints the thresholds, the GC settings, the per-generation collection
        /// counts and current memory.
        /// </summary>
        private void FormatDialog()
        {
            Console.WriteLine("Max allowed memory use: {0} High memory use: {1} Normal memory use: {2}",
                ClearMenu(handlerDisposed), ClearMenu(lastUri), ClearMenu(idHandle));
            Console.WriteLine("Garbage collection in server mode {0}", GCSettings.IsServerGC);
            Console.WriteLine("Garbage collection latency mode {0}", GCSettings.LatencyMode);
            Console.WriteLine("Garbage collections runs: ");
            for (var nextIndex = 0; nextIndex <= GC.MaxGeneration; nextIndex++)
                Console.Write("{0}:{1} ", nextIndex, GC.CollectionCount(nextIndex));
            Console.WriteLine("Memory used {0}MBytes", GC.GetTotalMemory(false)/syncObjectCache);
            Console.WriteLine("Runtime environment Version: {0}", Environment.Version);
        }

        /// <summary>
        /// Handles SETLatency. The mode printed is read back from GCSettings, so it shows what the
        /// runtime actually kept.
        /// </summary>
        private void DisconnectEditor(DriveInfo nextPropStore)
        {
            GCLatencyMode DisconnectStyle;
            nextPropStore.GenerateDockingPane("mode", out DisconnectStyle);
            GCSettings.LatencyMode = DisconnectStyle;
            Console.WriteLine("Latency mode set to {0} NOTE THAT ASSIGNER MIGHT CHANGE THIS!", GCSettings.LatencyMode);
        }

        /// <summary>
        /// Creates a multi-instance category holding one NumberOfItems32 counter, so that each app
        /// domain writes its own instance.
        /// </summary>
        private void GenerateOutline()
        {
            if (ProcessUtil.IsInDevelopmentMode)
            {
                var lastValue = new CounterCreationDataCollection();

                // Add the counter.
                lastValue.Add(new CounterCreationData {
                    CounterType = PerformanceCounterType.NumberOfItems32,
                    CounterName = firstName
                });

                PerformanceCounterCategory
                    .Create("PRIRORA Garbage", "Show memory freed", PerformanceCounterCategoryType.MultiInstance, lastValue);
            }
        }

        /// <summary>
        /// Last-seen collection count for each generation, used by the reporter loop; it holds
        /// MaxGeneration+1 entries so that index MaxGeneration is valid.
        /// </summary>
        private static readonly int[] timerInstance = new int[GC.MaxGeneration + 1];

        /// <summary>
        /// Detects collections by resurrection: each instance is unreachable at once, and its
        /// finalizer creates a fresh one, so one finalizer runs after each collection that reclaims
        /// the current instance.
        /// </summary>
        private class AssistantEditor
        {
            public AssistantEditor()
            {
            }

            /// <summary>
            /// Separate from timerInstance, so the detector and the reporter thread keep
            /// independent baselines.
            /// </summary>
            private static readonly int[] SETOPTIONS = new int[GC.MaxGeneration + 1];

            ~AssistantEditor()
            { // The destructor.
                if (Environment.HasShutdownStarted)
                {
                    // Additional memory pressure in a finalizer may prevent the system from shutting down; avoid it.
                    return;
                }
                if (AppDomain.CurrentDomain.IsFinalizingForUnload())
                {
                    // Additional memory pressure in a finalizer may prevent an appdomain from unloading in a timely fashion; avoid it
                    return;
                }
                // Keeps the chain going; the early returns above end it during shutdown or unload.
                new AssistantEditor();
                // Okay we've been recreated - so a garbage collection must have occured.
                // Was it a gen 0 or gen 1?
                var writeItemsParametersSqlCore = -1;
                // Keeps the highest generation whose count rose, so counts going from {10,3,1} to
                // {12,4,2} give 2, while {11,3,1} gives 0.
                for (var itemExpression = 0; itemExpression <= GC.MaxGeneration; itemExpression++)
                {
                    var multiLevel = GC.CollectionCount(itemExpression);
                    if (multiLevel > SETOPTIONS[itemExpression]) writeItemsParametersSqlCore = itemExpression;
                    SETOPTIONS[itemExpression] = multiLevel;
                }

                // 0 - cos most collections occur here.
                // 1 - because this is the first alternative from a gen 0 collection - as a gen 0 collection runs then the gc.collectioncount goes from
                // gen0 -> 0, gen1 -> 1, gen2 -> 0(!)
                // Don't show this as it occurs between collections of higher generations.
                if (writeItemsParametersSqlCore == 0 || writeItemsParametersSqlCore == 1)
                {
                    filterInitialized.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED generation {0}",
                        writeItemsParametersSqlCore);
                    return; // let the zero one run again.
                }
                if (writeItemsParametersSqlCore == -1)
                {
                    // Just finalizing.
                    filterInitialized.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED nothing, just finalizing?");
                    return;
                }
                // Reached only for generation 2 and higher, which are the only ones also sent to
                // the status bar.
                filterInitialized.TraceEvent(TraceEventType.Verbose, 0, "COLLECTED generation {0}",
                    writeItemsParametersSqlCore);

                // If this is a higher level than 0 - show it on the status bar.
                ShowXmlFile(String.Format("{0} collected generation {1}", ProcessUtil.ExecutableName,
                    writeItemsParametersSqlCore));
            }

            public static void LoadPage()
            {
                new AssistantEditor();
            }
        }

        /// <summary>
        /// Formats a byte count. Each branch shifts by ten bits less than its unit's exponent and
        /// then divides by 1024, which keeps up to three decimals; 1,572,864 becomes 1536 and then
        /// "1.5MB", -2048 becomes "-2KB", and 500 becomes "500 B".
        /// </summary>
        public static string ClearMenu(long nextPropStore)
        {
            var lastDoc = nextPropStore < 0 ? "-" : "";
            // A negative count is scaled by its magnitude, with the sign put in front.
            if (nextPropStore < 0)
                nextPropStore = nextPropStore == long.MinValue ? long.MaxValue : -nextPropStore;
            double doubleTree;
            string fileLength;

            if (nextPropStore >= 0x1000000000000000)
            {
                fileLength = "EB";
                doubleTree = (nextPropStore >> 50);
            }
            else if (nextPropStore >= 0x4000000000000)
            {
                fileLength = "PB";
                doubleTree = (nextPropStore >> 40);
            }
            else if (nextPropStore >= 0x10000000000)
            {
                fileLength = "TB";
                doubleTree = (nextPropStore >> 30);
            }
            else if (nextPropStore >= FunctionAttribute.nextPropStore)
            {
                fileLength = "GB";
                doubleTree = (nextPropStore >> 20);
            }
            else if (nextPropStore >= syncObjectCache)
            {
                fileLength = "MB";
                doubleTree = (nextPropStore >> 10);
            }
            else if (nextPropStore >= activeManager)
            {
                fileLength = "KB";
                // For kilobytes no shift is needed, since the division by 1024 below already gives
                // the value in KB.
                doubleTree = nextPropStore;
            }
            else
            {
                // Values below 1 KB are printed as whole bytes.
                return lastDoc + nextPropStore.ToString("0 B");
            }

            doubleTree /= 1024;
            return lastDoc + doubleTree.ToString("0.###") + fileLength;
        }
    }
}
