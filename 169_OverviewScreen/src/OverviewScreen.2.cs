/*
 * Runs the start-up and shut-down sequence of a WPF application whose main window is the overview
 * dialog. AppStartup runs on the Startup event and works in a fixed order: it sets the culture,
 * tracing and telnet, detects network adapters, starts a background command interpreter thread,
 * configures networking, touch, meter data and dialogs, and creates the window. It finishes by
 * forcing garbage collection, installing memory and resource watchers and making the node
 * discoverable. Several static handlers share s_overviewWindow, so they depend on AppStartup
 * having assigned it first. When CloneDevice is true, closing goes through the OnBeginCloseRequest
 * and OnCloseRequest callbacks registered with FormatQueue.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.EmbeddedUtils;
using FrontPanel.Shared;
using GraphicsAssigner;
using MeterDataReceiverLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.ModalDialogLib;
using ModalDialog.Network;
using PRIRORA.MultiTouchDrivers;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.RalneRen;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.StatusBarLib;
using PRIRORA.SystemStartSequencerClientLib;

namespace OverviewScreen
{
    public partial class App : Application
    {
        private static SeverityTraceSource s_trace;
        /// <summary>
        /// Assigned once in AppStartup and read by OnModalDialogChanged and MakeInitialAssignments,
        /// which dereference it without a null check.
        /// </summary>
        private static DialogRegistryTree s_overviewWindow;
        /// <summary>
        /// Taken at the very start of AppStartup and passed to s_trace.UnregisterEditor at its end,
        /// so the span covers the whole start-up.
        /// </summary>
        private static DateTime s_startTime;

        /// <summary>
        /// Raised at most once, on the window's first ContentRendered, so subscribers must attach
        /// before that first render.
        /// </summary>
        public static event InitialAssignmentsHandler OnMakeInitialAssignments;

        public delegate void InitialAssignmentsHandler();

        #region = Overrides =

        public App() : base()
        {
         
        }

        #endregion

        #region = Event Handlers =

        // Handles the Startup event on the Application base class.
        // We use the Startup event rather than override the OnStartup method so that we are sure that the base Startup logic executes first.
        private void AppStartup(object sender, StartupEventArgs e)
        {
            s_startTime = DateTime.Now;
            // This sets only the current thread's culture; threads started later, such as the
            // command interpreter thread, are not changed by this line.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");

            NodeDictionaryStubLoader.CheckMenuItem();
            // The resume and shut-down handlers are wired before any other start-up work, so they
            // are in place for the rest of AppStartup.
            NodeDictionaryStubLoader.cancelInitialized += DoResumeTasks;
            NodeDictionaryStubLoader.keywordsCount += DoShutDownTasks;
            Singleton<MenuAttributeRegistryTree>.Instance.InsertConfigAndTestStream();
            // PartitionTableRegistryTree gets this call only when CloneDevice is false; the
            // CloneDevice branch later registers the close callbacks instead.
            if (!MenuSerializerStubLoader.CloneDevice)
            {
                Singleton<PartitionTableRegistryTree>.Instance.CheckTemplateAndTestStream();
            }


            QueueSetRegistryTree.variableCountAndcancelInitialized = 40;

            // The second argument is true when running on a console or in development mode.
            TelnetAndSeverityInit.InitTelnetAndSeverity("Overview", ProcessUtil.IsOnAConsole || ProcessUtil.IsInDevelopmentMode, 2323, false);

            // The trace source is created only after telnet and severity initialisation, so none
            // of the earlier steps can write to s_trace.
            s_trace = new SeverityTraceSource("OverviewScreen.App", true);

            s_trace.JoinAspect();

            s_trace.TraceEvent(TraceEventType.Information, 0, "AppStartup called.");

            MenuSerializerStubLoader.FindMenu(true);

            // Do the base work of detecting all network adapters on this system.
            Singleton<NetworkAdapters>.Instance.DetectAdapters(DetectionScope.IncludeObsoleteAdapters, Singleton<ApplicationRuntimeConfig>.Instance.ProductHardwarePlatform, null);

            // Discovery starts here, but the node is made discoverable only at the end of
            // AppStartup, after everything else is set up.
            NetworkDatabase.Instance.StartDiscovering(NetworkComponentType.Emulator);

            // Start up the CommandInterpreter
            var commandInterpreterThread = new Thread(RunCommandInterpreter);
            commandInterpreterThread.Name = "Command Interpreter";
            // As a background thread it does not keep the process alive once the foreground
            // threads end.
            commandInterpreterThread.IsBackground = true;
            commandInterpreterThread.Start();

            // QuoteOptions is given the new thread here, then called without arguments on this
            // thread; RunCommandInterpreter makes the same argument-less call on its own thread.
            StoreEventArgsStubLoader.QuoteOptions(commandInterpreterThread);

            StoreEventArgsStubLoader.QuoteOptions();
            Thread.CurrentThread.Name = "Main";

            Diagnostics.StubCollection.InsertPane();

            NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.Router, NetworkComponentType.Console);
            NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.Console);

            // Give the assigner controls access to the surface id.
            AssignerControlViewModel.SetSurfaceIdProvider(Singleton<LineTableRegistryTree>.Instance);

            // Created now, but OpenService is called only near the end of start-up.
            var paneSerializer = new PaneSerializerRegistryTree();

            Singleton<ServerDictionaryRegistryTree>.Instance.JoinTreeNodeAndTestStream("Overview Status Bar", AssignerRegularity.Normal, 0);


            RalneRenInit.Init(RalneRenInitFlags.DoAll);

            // Start receiving touch information
            Singleton<MultiTouchHandler>.Instance.Init();

            // Start listening for meter data
            Singleton<LineQueueRegistryTree>.Instance.InsertConfigAndTestStream(StubProviderRegistryTree.Enabled);

            // The same queueInvoker is connected here and later raises categoryID, which drives
            // OnModalDialogChanged.
            var queueInvoker = new ActionHelperRegistryTree();
            AddinProviderRegistryTree.ConnectWindow(ComponentType.Emulator, queueInvoker);

            LineProviderRegistryTree.Flags = DeviceSerializerRegistryTree.CanAcceptMetering;

            ConfigureDialogs();

            if (MenuSerializerStubLoader.CloneDevice)
            {
                // OnCloseRequest and OnBeginCloseRequest are registered only in this branch, so
                // without CloneDevice neither callback is wired.
                MenuSerializerStubLoader.FormatQueue.OrderLine("CLive.OverviewScreen", true, OnCloseRequest, OnBeginCloseRequest);
            }

            // ExtractQueue is called with 20, 80 and then 100 at successive stages; the 100 call
            // is the last step of AppStartup.
            MenuSerializerStubLoader.ExtractQueue(20);

            Singleton<QueueSetRegistryTree>.Instance.UpdateDeploymentAndTestStream();

            // Fixes the right region first show blinking after overview go into meter panel
            new CommandStreamRegistryTree("OverviewMeterExpanded", 0, AssignerRegularity.Normal, 0, false, true, LedColourType.Off);

            OverviewWindowConnector.ConnectWindow();

            var s_pretimer = Stopwatch.GetTimestamp();
            s_trace.TraceEvent(TraceEventType.Information, 0, "Begin overview loading.");

            s_overviewWindow = new DialogRegistryTree();
            // Hooked before the window renders, so MakeInitialAssignments sees the first
            // ContentRendered.
            s_overviewWindow.ContentRendered += MakeInitialAssignments;
            s_overviewWindow.Closing += Window_Closing;

            // Subscribed only after s_overviewWindow exists, because the handler dereferences it.
            queueInvoker.categoryID += OnModalDialogChanged;
           
            // Long integer division truncates, so an elapsed 2.7 seconds is logged as 2; the span
            // covers only window construction and event wiring.
            s_trace.TraceEvent(TraceEventType.Information, 0, "Overview loading took {0} seconds.", ((Stopwatch.GetTimestamp() - s_pretimer) / Stopwatch.Frequency));

            MenuSerializerStubLoader.ExtractQueue(80);

            NodeDictionaryStubLoader.HideMethod();

            AddinDictionaryStubLoader.JoinAspect();

            GC.Collect();
            GC.WaitForPendingFinalizers();
            // The second collection reclaims objects whose finalizers ran during
            // WaitForPendingFinalizers.
            GC.Collect();

            // The handler is attached before the MenuLoader is constructed; the instance is not
            // kept in any variable.
            Diagnostics.MenuLoader.userDataCollection += new Diagnostics.MenuLoader.ResourceContext(SendMemoryProblemMessage);
            new Diagnostics.MenuLoader(1610612736L, 1073741824L, 858993459L);

            var resourceWatcher = new Diagnostics.NodeStack(80);
            resourceWatcher.urlList += new Diagnostics.NodeStack.NetworkStream(SendResourceProblemMessage);

            paneSerializer.OpenService();

            NetworkDatabase.Instance.MakeDiscoverable();

            s_trace.UnregisterEditor(s_startTime);

            MenuSerializerStubLoader.ExtractQueue(100);
        }

        private static void OnModalDialogChanged(FormLoaderRegistryTree dialog)
        {
            // The property is set through the dispatcher, so it runs on the UI thread whichever
            // thread raises the event; hit testing is on only when dialog is null.
            Current.Dispatcher.BeginInvoke(new Action(() => s_overviewWindow.IsHitTestVisible = dialog == null));
        }

        private static void MakeInitialAssignments(object sender, EventArgs e)
        {
            // Copying the event to a local before the null check means a subscriber detaching
            // between the check and the call cannot cause a null invocation.
            InitialAssignmentsHandler dialogAsyncHandlerWorker = OnMakeInitialAssignments;

            if (dialogAsyncHandlerWorker != null)
            {
                dialogAsyncHandlerWorker();
            }

            // Detaching here means the assignments run only for the first ContentRendered, not on
            // later re-renders.
            s_overviewWindow.ContentRendered -= MakeInitialAssignments;
        }

        private static void SendResourceProblemMessage(string message)
        {
            // Both problem handlers forward their message identically, with the same value 15.
            ServerDictionaryRegistryTree.DeployDeviceAndTestStream(new DebugErrorMsgEventArgs(message, 15));
        }

        private static void SendMemoryProblemMessage(string message)
        {
            ServerDictionaryRegistryTree.DeployDeviceAndTestStream(new DebugErrorMsgEventArgs(message, 15));
        }

        private static void ConfigureDialogs()
        {
            XmlFileLoaderRegistryTree.DisableDialogAndTestStream("OverviewNoPadding", 41, true);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (ProcessUtil.IsOnAConsole)
            {
                // On a console the close is always cancelled before the CloneDevice branch is
                // reached.
                e.Cancel = true;    // Never quit on CONSOLE.
                return;
            }

            if (MenuSerializerStubLoader.CloneDevice)
            {
                // Without CloneDevice (and off console), the close is not cancelled and proceeds
                // normally.
                MenuSerializerStubLoader.FormatQueue.DisconnectImage();
                e.Cancel = true;    // SSS will take care of shutting us down if this is actually required. Otherwise cancel this close and initiate our deferred shutdown process.
            }
        }

        // Thread Entrypoint
        private static void RunCommandInterpreter()
        {
            StoreEventArgsStubLoader.QuoteOptions();
            // Runs on the command interpreter thread after that thread's own QuoteOptions call.
            Singleton<DriveSerializer>.Instance.DetachDatabaseAndTestStream(null, null);
        }

        private static void OnBeginCloseRequest()
        {
            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "SSS BeginClose request.");
            // Progress is forwarded only between a BeginClose request and the following Close
            // request, which removes the handler; removing it without a prior BeginClose does
            // nothing.
            NodeDictionaryStubLoader.OnBeginShutDownProgressCombiner.userDataID += SendCloseProgessToSss;
            NodeDictionaryStubLoader.ExtractBuilder();
        }

        private static void OnCloseRequest()
        {
            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "SSS Close request.");
            NodeDictionaryStubLoader.OnBeginShutDownProgressCombiner.userDataID -= SendCloseProgessToSss;
            NodeDictionaryStubLoader.DisposeDirectory();
        }

        private static void SendCloseProgessToSss(object sender, TemplateStubLoader pea)
        {
            // The shut-down progress percentage is passed straight to ResolveDirectory.
            MenuSerializerStubLoader.ResolveDirectory(pea.PercentProgress);
        }

        private void DoResumeTasks(object sender, EventArgs eventArgs)
        {
            if (ProcessUtil.IsOnAConsole)
            {
                // GenerateResourceAndTestStream runs on resume only when on a console; the trace
                // line runs in every case.
                Singleton<PartitionTableRegistryTree>.Instance.GenerateResourceAndTestStream();
            }

            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "Resuming.");
        }

        private void DoShutDownTasks(object sender, EventArgs e)
        {
            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "Shutting down.");
            // BeginInvoke queues Shutdown rather than calling it, so this handler returns first;
            // Send is the highest dispatcher priority.
            Dispatcher.BeginInvoke(new Action(Shutdown), DispatcherPriority.Send, null);
        }

        #endregion
    }

    /// <summary>
    /// ConnectWindow creates a BookmarkManagerRegistryTree, calls RemoveSymbol on it and keeps no
    /// reference; AppStartup calls it just before the overview window is created.
    /// </summary>
    public static class OverviewWindowConnector
    {
        public static void ConnectWindow()
        {
            new BookmarkManagerRegistryTree().RemoveSymbol();
        }
    }
}
