/*
 * Starts the process, runs the initialisation steps in a fixed order, then parks the main thread
 * until a shutdown event arrives. Main subscribes the resume and shutdown handlers before anything
 * else, so events raised during later steps still reach them. A separate background thread runs
 * the command interpreter while Main builds the manager objects. Close requests, when registered,
 * add a progress handler and later remove it. OnShuttingDown signals the shared event, which lets
 * Main finish and return.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Globalization;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.EmbeddedUtils;
using MeterDataManager;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.UtilsLib;
using PRIRORA.SystemStartSequencerClientLib;

namespace LiveMeterDataManager
{
    class Program
    {
        /// <summary>
        /// Created unsignalled, so Main blocks until OnShuttingDown sets it; being auto-reset, each
        /// Set releases one waiter.
        /// </summary>
        private static readonly AutoResetEvent shutdownEvent = new AutoResetEvent(false);

        private static SeverityTraceSource trace;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        private static void Main(string[] args)
        {
            // Taken before any initialisation and passed to trace.UnregisterEditor once startup is
            // done.
            DateTime startTime = DateTime.Now;
            // Sets the culture for the main thread only.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");

            NodeDictionaryStubLoader.CheckMenuItem();
            NodeDictionaryStubLoader.cancelInitialized += OnResuming;
            NodeDictionaryStubLoader.keywordsCount += OnShuttingDown;
            
            Singleton<MenuAttributeRegistryTree>.Instance.InsertConfigAndTestStream();
            TelnetAndSeverityInit.InitTelnetAndSeverity("LiveMeterDataManager", ProcessUtil.IsOnAConsole || ProcessUtil.IsInDevelopmentMode, 2327, true);
            trace = new SeverityTraceSource("LiveMeterDataManager.Program", true);
            trace.JoinAspect();

            MenuSerializerStubLoader.FindMenu(false);
            Singleton<NetworkAdapters>.Instance.DetectAdapters(default(DetectionScope), Singleton<ApplicationRuntimeConfig>.Instance.ProductHardwarePlatform, null);
            NetworkDatabase.Instance.StartDiscovering(NetworkComponentType.MdmClient);

            // The BeginClose and Close callbacks are registered only when CloneDevice is true;
            // otherwise the progress handler is never attached.
            if (MenuSerializerStubLoader.CloneDevice)
                MenuSerializerStubLoader.FormatQueue.OrderLine("CLive.LiveMeterDataManager", false, OnSssClose, OnSssBeginClose);
            MenuSerializerStubLoader.ExtractQueue(10);

            // As a background thread it does not keep the process alive once Main returns.
            Thread commandInterpreterThread = new Thread(RunCommandInterpreter) { Name = "Command Interpreter", IsBackground = true };
            // QuoteOptions is called with the thread before it starts, without an argument after
            // the start, and again from inside the thread.
            StoreEventArgsStubLoader.QuoteOptions(commandInterpreterThread);
            commandInterpreterThread.Start();
            StoreEventArgsStubLoader.QuoteOptions();

            Thread.CurrentThread.Name = "Main";
            StubCollection.InsertPane();

            MemoryScopeRegistryTree meterDataManager = new MemoryScopeRegistryTree();
            // The constructed instance is not stored here.
            new ContextManagerRegistryTree(meterDataManager);

            NodeDictionaryStubLoader.HideMethod();
            AddinDictionaryStubLoader.JoinAspect();

            new NodeStack(80);
            // The second collection reclaims objects whose finalizers ran during
            // WaitForPendingFinalizers.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            // The sizes in bytes are 314572800, 262144000 and 209715200, in descending order.
            new MenuLoader(300 * 1024 * 1024, 250 * 1024 * 1024, 200 * 1024 * 1024);

            NetworkDatabase.Instance.MakeDiscoverable();
            trace.UnregisterEditor(startTime);

            MenuSerializerStubLoader.ExtractQueue(100);
            // Returns only after OnShuttingDown sets the event.
            shutdownEvent.WaitOne();
            trace.InsertPane();
        }

        private static void RunCommandInterpreter()
        {
            StoreEventArgsStubLoader.QuoteOptions();
            Singleton<DriveSerializer>.Instance.DetachDatabaseAndTestStream(null, null);
        }

        /// <summary>
        /// The SSS BeginClose request.
        /// </summary>
        private static void OnSssBeginClose()
        {
            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0,
                                    "SSS BeginClose request.");
            // From here until OnSssClose removes it, each progress event from the combiner is
            // forwarded by OnBeginShutDownProgress.
            NodeDictionaryStubLoader.OnBeginShutDownProgressCombiner.userDataID += OnBeginShutDownProgress;
            NodeDictionaryStubLoader.ExtractBuilder();
        }

        /// <summary>
        /// The SSS Close request.
        /// </summary>
        private static void OnSssClose()
        {
            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0,
                                    "SSS Close request.");
            // Removing the handler stops progress forwarding before DisposeDirectory runs.
            NodeDictionaryStubLoader.OnBeginShutDownProgressCombiner.userDataID -= OnBeginShutDownProgress;
            NodeDictionaryStubLoader.DisposeDirectory();

        }

        /// <summary>
        /// Passes only e.PercentProgress on, without checking its range.
        /// </summary>
        private static void OnBeginShutDownProgress(object sender, TemplateStubLoader e)
        {
            // Report the shutdown progress.
            MenuSerializerStubLoader.ResolveDirectory(e.PercentProgress);
        }

        private static void OnResuming(object sender, EventArgs e)
        {
            // GenerateResourceAndTestStream runs only when the process is on a console.
            if (ProcessUtil.IsOnAConsole)
            {
                Singleton<PartitionTableRegistryTree>.Instance.GenerateResourceAndTestStream();
            }
            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "Resuming.");
        }

        private static void OnShuttingDown(object sender, EventArgs e)
        {
            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "Shutting down.");
            // Releases Main from its wait.
            shutdownEvent.Set();
        }
    }
}
