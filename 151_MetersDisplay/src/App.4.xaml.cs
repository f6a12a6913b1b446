/*
 * Starts the meters display process, with AppStartup running on the UI thread. It subscribes
 * DoResumeTasks and DoShutDownTasks to two NodeDictionaryStubLoader events, sets up tracing,
 * network discovery, touch input and a background command-interpreter thread, and registers the
 * assigner groups. It then creates and shows MainWindow and finishes with memory setup and making
 * the node discoverable. The window's first ContentRendered raises the static
 * OnMakeInitialAssignments event, which MainWindow subscribes to in its constructor. When
 * CloneDevice is true, close requests reach OnSssBeginClose and OnSssClose, and close progress is
 * forwarded through SendCloseProgessToSss.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using AssignerGroups;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.EmbeddedUtils;
using FrontPanel.Shared;
using GraphicsAssigner;
using MeterDataReceiverLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.MultiTouchDrivers;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.RalneRen;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.SystemStartSequencerClientLib;

namespace MetersDisplay
{
    // ReSharper disable once RedundantExtendsListEntry
    public partial class App : Application
    {
        private static MainWindow s_mainWindow;
        private static SeverityTraceSource s_trace;

        /// <summary>
        /// Captured at the very start of AppStartup and passed to UnregisterEditor at its end, so
        /// it spans the whole startup.
        /// </summary>
        private static DateTime s_startTime;

        private void AppStartup(object sender, StartupEventArgs e)
        {
            s_startTime = DateTime.Now;
            // Only the calling UI thread's culture changes; threads created later, such as the
            // command interpreter, are not changed by this assignment.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");

            NodeDictionaryStubLoader.CheckMenuItem();

            // Subscribed before the rest of startup, so a notification raised at any later point
            // already reaches DoResumeTasks or DoShutDownTasks.
            NodeDictionaryStubLoader.cancelInitialized += DoResumeTasks;
            NodeDictionaryStubLoader.keywordsCount += DoShutDownTasks;

            Singleton<MenuAttributeRegistryTree>.Instance.InsertConfigAndTestStream();

            if (!MenuSerializerStubLoader.CloneDevice)
            {
                Singleton<PRIRORA.Severity.PartitionTableRegistryTree>.Instance.CheckTemplateAndTestStream();
            }

            QueueSetRegistryTree.variableCountAndcancelInitialized = 10;

            TelnetAndSeverityInit.InitTelnetAndSeverity(
                "MetersDisplay", 
                ProcessUtil.IsOnAConsole || ProcessUtil.IsInDevelopmentMode,
                2326,
                false);
            s_trace = new SeverityTraceSource("MetersDisplay.App", true);
            s_trace.JoinAspect();
            s_trace.TraceEvent(TraceEventType.Information, 0, "AppStartup called.");

            MenuSerializerStubLoader.FindMenu(true);

            Singleton<NetworkAdapters>.Instance.DetectAdapters(DetectionScope.ApplicationScope, Singleton<ApplicationRuntimeConfig>.Instance.ProductHardwarePlatform);

            NetworkDatabase.Instance.StartDiscovering(NetworkComponentType.MetersDisplay);

            const string cmdInterpThreadName = "Command Interpreter";
            // A background thread does not keep the process alive once the foreground threads end;
            // it is started before being handed to QuoteOptions.
            var cmdInterpThread = new Thread(RunCommandInterpreter)
            {
                Name = cmdInterpThreadName,
                IsBackground = true,
            };
            cmdInterpThread.Start();
            StoreEventArgsStubLoader.QuoteOptions(cmdInterpThread);
            StoreEventArgsStubLoader.QuoteOptions();
            Thread.CurrentThread.Name = "Main";

            StubCollection.InsertPane();

            // Set the master structure that defines the methods of discovery for endpoint and surfaceID connection IDs.
            NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.CCMonitoringConfiguration, NetworkComponentType.ExternalControlEndpoint);
            NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.ExternalControlEndpoint);

            AssignerControlViewModel.SetSurfaceIdProvider(Singleton<LineTableRegistryTree>.Instance);

            // The instance is not kept; only its construction matters here, and the same holds for
            // NodeStack and MenuLoader below.
            new ConfigEventArgsRegistryTree();

            Singleton<MultiTouchHandler>.Instance.Init();

            RalneRenInit.Init(RalneRenInitFlags.InitGui);

            Singleton<LineQueueRegistryTree>.Instance.InsertConfigAndTestStream(StubProviderRegistryTree.DriveOptions);

            LineProviderRegistryTree.Flags =
                DeviceSerializerRegistryTree.AppearDelayUsesMouseMovement |
                DeviceSerializerRegistryTree.RemainOpenUntilMouseMove |
                DeviceSerializerRegistryTree.CapOnWidthAndHeight;
            Singleton<LineProviderRegistryTree>.Instance.ReplaceCommandAndTestStream();

            if (MenuSerializerStubLoader.CloneDevice)
            {
                // The close callbacks are attached only in the CloneDevice case; otherwise this
                // process registers neither of them here.
                MenuSerializerStubLoader.FormatQueue.OrderLine("CLive.MetersDisplay", true, OnSssClose, OnSssBeginClose);
            }
            // ExtractQueue receives 20 here, 80 after the window is shown and 100 as the last
            // step, in rising order.
            MenuSerializerStubLoader.ExtractQueue(20);

            Singleton<QueueSetRegistryTree>.Instance.UpdateDeploymentAndTestStream();

            // Runs before MainWindow is constructed, so MetersAssignerGroupProvider has been set
            // up before MainWindow refers to its groups by name.
            AssignerGroupService.RegisterGroups();

            var initialStart = Stopwatch.GetTimestamp();
            s_trace.TraceEvent(TraceEventType.Information, 0, "Begin meters display loading.");
            
            s_mainWindow = new MainWindow();
            // ContentRendered comes after the first render, later than Show returning, so initial
            // assignments wait until the content has been drawn.
            s_mainWindow.ContentRendered += MakeInitialAssignments;
            Current.MainWindow = s_mainWindow;
            s_mainWindow.Show();
            // Integer division of the tick difference by Stopwatch.Frequency truncates to whole
            // seconds: 2.7 seconds of construction and Show logs 2, and under one second logs 0.
            s_trace.TraceEvent(TraceEventType.Information, 0, "Meters display loading took {0} seconds.", (Stopwatch.GetTimestamp() - initialStart) / Stopwatch.Frequency);

            MenuSerializerStubLoader.ExtractQueue(80);
            NodeDictionaryStubLoader.HideMethod();
            AddinDictionaryStubLoader.JoinAspect();

            new NodeStack(80);
            // Collect, wait, collect lets objects whose finalizers have just run be reclaimed by
            // the second collection.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            // The arguments are long values in descending order: 350 × 1024 × 1024 = 367,001,600,
            // then 314,572,800 and 262,144,000.
            new MenuLoader(
                350L * 1024 * 1024, 
                300L * 1024 * 1024,
                250L * 1024 * 1024);

            NetworkDatabase.Instance.MakeDiscoverable();
            s_trace.UnregisterEditor(s_startTime);

            MenuSerializerStubLoader.ExtractQueue(100);
        }

        public delegate void InitialAssignmentsHandler();
        public static event InitialAssignmentsHandler OnMakeInitialAssignments;

        private void MakeInitialAssignments(object sender, EventArgs e)
        {
            // Copying the event to a local means a handler removed on another thread between the
            // null check and the call cannot cause a NullReferenceException.
            InitialAssignmentsHandler initialAssignmentsHandler = OnMakeInitialAssignments;
            initialAssignmentsHandler?.Invoke();

            // Detaching after the invoke makes this run for the first ContentRendered only.
            s_mainWindow.ContentRendered -= MakeInitialAssignments;
        }

        private void RunCommandInterpreter()
        {
            StoreEventArgsStubLoader.QuoteOptions();
            Singleton<DriveSerializer>.Instance.DetachDatabaseAndTestStream();
        }

        private static void OnSssBeginClose()
        {
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "SSS BeginClose request.");
            // The progress handler is attached before ExtractBuilder runs so progress reported
            // during it is forwarded; each BeginClose adds one subscription and each Close removes
            // one.
            NodeDictionaryStubLoader.OnBeginShutDownProgressCombiner.userDataID += SendCloseProgessToSss;
            NodeDictionaryStubLoader.ExtractBuilder();
        }

        private static void OnSssClose()
        {
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "SSS Close request.");
            NodeDictionaryStubLoader.OnBeginShutDownProgressCombiner.userDataID -= SendCloseProgessToSss;
            NodeDictionaryStubLoader.DisposeDirectory();
        }

        private static void SendCloseProgessToSss(object sender, TemplateStubLoader pea)
        {
            MenuSerializerStubLoader.ResolveDirectory(pea.PercentProgress);
        }

        private void DoResumeTasks(object sender, EventArgs eventArgs)
        {
            if (ProcessUtil.IsOnAConsole)
            {
                Singleton<PRIRORA.Severity.PartitionTableRegistryTree>.Instance.GenerateResourceAndTestStream();
            }
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "Resuming.");
        }

        private void DoShutDownTasks(object sender, EventArgs e)
        {
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "Shutting down.");

            // BeginInvoke queues Shutdown on the application's dispatcher at Send, the highest
            // priority, and returns at once, so shutdown runs on the UI thread whichever thread
            // raised the event.
            Dispatcher.BeginInvoke(new Action(Shutdown), DispatcherPriority.Send);
        }
    }
}
