using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using PRIRORA.ModalDialogLib;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.MultiTouchDrivers;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.RalneRen;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.UtilsLib;
using PRIRORA.StatusBarLib;
using PRIRORA.SystemStartSequencerClientLib;

namespace OverviewScreen
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class ActionServerLayout : Application
    {
        /// <summary>
        /// Signature of the callback run once the overview window first renders.
        /// </summary>
        public delegate void SelectionScopeServerLayout();

        private static SeverityTraceSource s_trace;
        private static GroupContextServerLayout s_overviewWindow;
        private static DateTime s_startTime;

        /// <summary>
        /// Subscribers run on the first ContentRendered event only.
        /// </summary>
        public static SelectionScopeServerLayout OnMakeInitialAssignments;

        [DefaultSettingValue("False")]
        private bool AllowClosing { get; set; }

        /// <summary>
        /// Traces the request, then queues Shutdown on the dispatcher at Send priority so it runs
        /// ahead of other queued work.
        /// </summary>
        private void OnCloseRequest()
        {
            s_trace.TraceEvent(TraceEventType.Critical, 0, "SSS Close request.");
            ProcessUtil.SearchPartition();
            Dispatcher.BeginInvoke(new Action(Shutdown), System.Windows.Threading.DispatcherPriority.Send);
        }

        // ReSharper disable once InconsistentNaming
        private void AppStartup(object sender, StartupEventArgs e)
        {
            // Used by PrintStub at the end of start-up to report the total start-up time.
            s_startTime = DateTime.Now;

            // Fixes the culture for all formatting on the main thread.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");

            // Prevent menu provider trying to search for partition when loading menus - overview just wants the defaults
            MenuProviderServerLayout.SearchPartition = true;

            // Register application-specific handling for the SelectionContext singleton so that
            // suspend and resume of the system are traced.
            Singleton<PRIRORA.EmbeddedUtils.SelectionContext>.Instance.FormatProcess();
            // These handlers only trace the events; attach them before anything else so nothing is
            // missed.
            Singleton<PRIRORA.EmbeddedUtils.SelectionContext>.Instance.firstSyncObject += OnSuspending;
            Singleton<PRIRORA.EmbeddedUtils.SelectionContext>.Instance.generatorMap += OnResuming;

            if (!TreeNodeEventArgsServerLayout.CloseWindow)
            {
                Singleton<PRIRORA.Severity.ServerTableServerLayout>.Instance.HideToolbox();
            }

            // The meter slots control adaptors use a static variable for the peak hold time, thus
            // only the first screen that initialises that adaptor will use its value. Force that to be
            // the screen's value.
            MeterSlots.EmulatorContextServerLayout.firstLockAndsyncObjectCache = 40d;

            // Set up tracing and telnet first so later start-up steps can be logged; 2323 is the
            // telnet port used.
            TelnetAndSeverityInit.InitTelnetAndSeverity("Overview", ProcessUtil.IsOnAConsole || ProcessUtil.IsInDevelopmentMode, 2323, false);

            s_trace = new SeverityTraceSource("OverviewScreen.App", true);
            s_trace.DeployIcon();

            s_trace.TraceEvent(TraceEventType.Information, 0, "AppStartup called.");

            TreeNodeEventArgsServerLayout.InsertEditor(true);
            
            Singleton<NetworkAdapters>.Instance.DetectAdapters(DetectionScope.EthernetOnly,
                Singleton<ApplicationRuntimeConfig>.Instance.InstalledProductPlatform, null);

            PRIRORA.NetworkDatabaseLib.NetworkDatabase.Instance.StartDiscovering(NetworkComponentType.OverviewScreen);

            // Start the PRIRORA command interpreter
            var commandInterpreterThread = new Thread(RunCommandInterpreter)
            {
                Name = "Command Interpreter",
                IsBackground = true
            };
            // Background thread, so it does not keep the process alive on shutdown.
            commandInterpreterThread.Start();
            // Exclude the command interpreter thread from load balancing. That command interpreter is
            // running an infinite loop waiting for user input and is not intended to perform any useful work.
            ToolbarEventArgsServerLayout.UncheckMethod(commandInterpreterThread);

            // Request that the main thread is excluded from load balancing
            ToolbarEventArgsServerLayout.UncheckMethod();
            // Gives the main thread a readable name in traces.
            Thread.CurrentThread.Name = "Main";

            Diagnostics.TeltanexList.DisconnectAspect();

            PRIRORA.NetworkConnectionManagerLib.NetworkConnectionManager.Instance
                .SetEndpointMaster(NetworkComponentType.DspDll, NetworkComponentType.NetCpuCp02);

            // Created here, but its service is opened only near the end of start-up.
            var statusBarLoader = new ToolbarLoaderServerLayout();
            
            // Bring up the status bar so that diagnostic messages can be shown.
            new StatusBar.ToolboxScopeServerLayout("Overview Status Bar", AssignerRegularity.Persistent, 0);

            // Initialise common logic (e.g. multi touch detection).
            RalneRenInit.Init(RalneRenInitFlags.ScreenSelection
                | RalneRenInitFlags.ClearSoloIfNotAdStrip
                | RalneRenInitFlags.LegacyProductSupport);

            // Comes after RalneRenInit, which sets up multi-touch detection.
            Singleton<MultiTouchHandler>.Instance.Init();

            Singleton<MeterDataReceiverLib.ResourceHelperServerLayout>.Instance.FormatProcess(MeterDataChannel.A2ea05);

            var packageOptionsLoader = new PackageOptionsServerLayout();
            Singleton<AssemblyTokenServerLayout>.Instance.SearchActivator(ComponentType.OverviewScreen, packageOptionsLoader);

            // Set before the docking pane and layout are built below.
            GraphicsAssigner.DeviceServerLayout.Flags = GraphicsAssigner.ResourceInfoServerLayout.CheckStub;

            GenerateDockingPane();

            // Install the callback for window dismissal
            if (TreeNodeEventArgsServerLayout.CloseWindow)
            {
                // Routes external close requests to OnCloseRequest.
                TreeNodeEventArgsServerLayout.DisconnectEditor.RegisterQueue("CLive.OverviewScreen", true, OnCloseRequest, null);
            }

            // Loading 20% through
            TreeNodeEventArgsServerLayout.RebuildCondition(20);
            Singleton<MeterSlots.EmulatorContextServerLayout>.Instance.DisconnectLine();

            // Enable the new (metering) panel
            new GraphicsAssigner.DockingPaneScope("OverviewMeterExpanded", 0, AssignerRegularity.Persistent, 0, false, true, LedColourType.None);
            // Applies the bank layout once the metering pane exists and before the window is
            // created.
            VectorListServerLayout.EnablePane();

            var overviewLoadStartTime = Stopwatch.GetTimestamp();
            s_trace.TraceEvent(TraceEventType.Information, 0, "Begin overview loading.");

            s_overviewWindow = new GroupContextServerLayout();
            s_overviewWindow.ContentRendered += MakeInitialAssignments;
            s_overviewWindow.Closing += Window_Closing;

            packageOptionsLoader.filterInitialized += OnModalDialogChanged;
            // Integer division, so the time is logged in whole seconds; 1.9 s is logged as 1.
            s_trace.TraceEvent(TraceEventType.Information, 0, "Overview loading took {0} seconds.", (Stopwatch.GetTimestamp() - overviewLoadStartTime) / Stopwatch.Frequency);

            // Loading 80% through
            TreeNodeEventArgsServerLayout.RebuildCondition(80);

            // Restore default menu provider partition setting
            MenuProviderServerLayout.SearchPartition = false;
            // Comes after the menu partition flag is set back to false.
            ConnectionLoaderServerLayout.DeployIcon();

            // Collects twice around waiting for finalizers, so objects freed by finalizers are
            // also reclaimed before the screen goes live.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            Diagnostics.FunctionAttribute.nextLock += OnDiagnosticMessage;
            var startAttrib = new Diagnostics.FunctionAttribute(0x60000000, 0x40000000, 0x33333333);

            var registerAttrib = new Diagnostics.DomainSite(80);
            registerAttrib.nextPropStore += OnSystemStartMessage;

            // Opened after loading ends, so discovery and status traffic start only when the
            // screen is ready.
            statusBarLoader.OpenService();
            PRIRORA.NetworkDatabaseLib.NetworkDatabase.Instance.MakeDiscoverable();

            s_trace.PrintStub(s_startTime);

            TreeNodeEventArgsServerLayout.RebuildCondition(100);
        }

        /// <summary>
        /// Blocks input to the overview window while a modal dialog is shown.
        /// </summary>
        /// <param name="dialog">The dialog being shown, or null when none is.</param>
        private void OnModalDialogChanged(PaneDictionaryServerLayout dialog)
        {
            // Marshalled to the UI thread, since the event may be raised on another thread.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Touch input is blocked while any dialog is shown and allowed again once the
                // dialog is null.
                s_overviewWindow.IsHitTestVisible = dialog == null;
            }));
        }

        /// <summary>
        /// Makes the initial assignments.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void MakeInitialAssignments(object sender, EventArgs e)
        {
            if (OnMakeInitialAssignments != null)
            {
                OnMakeInitialAssignments();
            }
            // Unregister for the events
            s_overviewWindow.ContentRendered -= MakeInitialAssignments;
        }

        /// <summary>
        /// Shows a system start message on the status bar.
        /// </summary>
        /// <param name="text">The text.</param>
        private static void OnSystemStartMessage(string text)
        {
            // The 15 passed here is the same value OnDiagnosticMessage uses.
            ToolboxScopeServerLayout.QuoteReference(new DebugErrorMsgEventArgs(text, 15));
        }

        private static void OnDiagnosticMessage(string text)
        {
            ToolboxScopeServerLayout.QuoteReference(new DebugErrorMsgEventArgs(text, 15));
        }

        /// <summary>
        /// Traces that the system is suspending.
        /// </summary>
        private void OnSuspending()
        {
            s_trace.TraceEvent(TraceEventType.Critical, 0, "Suspending...");
        }

        /// <summary>
        /// Traces that the system is resuming.
        /// </summary>
        private void OnResuming()
        {
            if (ProcessUtil.IsOnAConsole)
            {
                Singleton<PRIRORA.Severity.ServerTableServerLayout>.Instance.DeleteActivity();
            }
            s_trace.TraceEvent(TraceEventType.Critical, 0, "Resuming...");
        }

        /// <summary>
        /// Generates the overview docking pane for all banks.
        /// </summary>
        private void GenerateDockingPane()
        {
            // Builds the 41 bank panes named in the layout; this count must match bankCount.
            GraphicsAssigner.MemoryDictionary.ResolveTreeNode("OverviewNoPadding", 41, true);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // When closing is managed externally and not on a console, the request is passed on
            // and the window stays open.
            if (!ProcessUtil.IsOnAConsole && TreeNodeEventArgsServerLayout.CloseWindow)
            {
                TreeNodeEventArgsServerLayout.DisconnectEditor.SaveAssembly();
                e.Cancel = true;
            }
            else
            {
                // Otherwise the window closes only if AllowClosing is true.
                if (!AllowClosing)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Fires up the command interpreter.
        /// </summary>
        private void RunCommandInterpreter()
        {
            // Called from this thread, so this thread too is excluded from load balancing.
            ToolbarEventArgsServerLayout.UncheckMethod();
            // Does not return while the interpreter runs; the thread ends only with the process.
            Singleton<PRIRORA.CmdInterp.PathConverter>.Instance.DeleteCondition(null, null);
        }
    }
}
