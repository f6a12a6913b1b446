/*
 * Drives the meters display's startup through the PriroraWpfApp init framework: it sets init
 * parameters, registers named init elements in four sections, provides the network group rules and
 * the assigner, and creates the main window. In the non-dispatcher begin section the config data
 * root is built, loaded and then marked as having its assigner groups built. Initial assignments
 * over the data root need both that mark and the window's first ContentRendered, and whichever of
 * the two comes second triggers them. The window is not shown here directly but waits for the
 * front panel.
 */
using System;
using System.Windows;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.MultiTouchDrivers;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.RalneRen.Platform;
using PRIRORA.TalbeVik;
using PRIRORA.TempestUtils;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace MetersDisplay
{
    internal sealed class MetersDisplayApp : PriroraWpfApp
    {
        static MetersDisplayApp()
        {
            // A static constructor runs before the type is first used, so the 10 ms meter update
            // value is in place before any instance exists.
            MeterSettings.MeterUpdateMs = 10;
        }

        /// <summary>
        /// Null until the "Build Data Root" element runs; later it is loaded, becomes the window's
        /// DataContext and is walked for initial assignments.
        /// </summary>
        private ConfigScopeSymbolSite dataRoot;
        private ConfigScopeSymbolSite DataRoot
        {
            get { return dataRoot; }
            set { dataRoot = value; }
        }

        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();

            InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "LiveMetersDisplay");
            InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2326);
            InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", false); // Meters Display is a GUI App

            InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", PRIRORA.NetworkUtils.Platform.DetectionScope.LanOnly);

            InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.LiveMetersDisplay);

            InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.MetersDisplay");
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", true);

            // Worked values: 350 × 1048576 = 367,001,600 bytes maximum, 300 × 1048576 =
            // 314,572,800 bytes high, and normal is 314,572,800 × 0.85 = 267,386,880 bytes (255
            // MiB), which the long cast keeps exactly.
            const long megaByte = 1048576;
            const long maximumMemoryUse = 350 * megaByte;
            const long highMemoryUse = 300 * megaByte;
            const long normalMemoryUse = (long)(highMemoryUse * 0.85);
            InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", maximumMemoryUse);
            InitParameters.AddParameter("GarbageTest.HighMemoryUse", highMemoryUse);
            InitParameters.AddParameter("GarbageTest.NormalMemoryUse", normalMemoryUse);

            // The viewer flags are combined with bitwise OR into one value.
            InitParameters.AddParameter("InitRalneRen.RalneRenInitFlags",
                RalneRenInitFlags.SettingsViewer |
                RalneRenInitFlags.CapabilitiesViewer |
                RalneRenInitFlags.PathNumMapViewer |
                RalneRenInitFlags.PhysicalModelViewer |
                RalneRenInitFlags.ConsoleNameViewer);
        }

        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();

            // The app's four sections are configured after the base order is set up.
            ConfigureBeginInitSection(GetWpfAppBeginInitSection());
            ConfigureNonDispatcherBeginInitSection(GetWpfAppNonDispatcherBeginInitSection());
            ConfigureNonDispatcherMiddleInitSection(GetWpfAppNonDispatcherMiddleInitSection());
            ConfigureDispatcherMainInitSection(GetWpfAppDispatcherMainInitSection());
        }

        /// <summary>
        /// The front panel chooses the surface's machine and gives the surface id, so this display
        /// follows the front panel's identity.
        /// </summary>
        protected override void ConfigureNetworkGroupSettings(InitParameters parameters)
        {
            var connectionManager = NetworkConnectionManager.Instance;
            connectionManager.SetEndpointMaster(NetworkComponentType.LiveControlSurface, NetworkComponentType.LiveFrontPanel);
            connectionManager.SetSurfaceIdMaster(NetworkComponentType.LiveFrontPanel);

            AssignerControlViewModel.SetSurfaceIdProvider(Singleton<SurfaceIdProvider>.Instance);
        }

        protected override Assigner CreateAssigner(InitParameters parameters)
        {
            return new MetersDisplayAssigner();
        }

        private void ConfigureBeginInitSection(InitSection section)
        {
            // The instance is not kept; the element only constructs it.
            section.AddLast(CreateInitElement("ScreenConfiguration",
                (_) => { new ScreenConfiguration(null); }));
        }

        private void ConfigureNonDispatcherBeginInitSection(InitSection section)
        {
            section.AddLast(CreateInitElement("Multi-Touch Handler",
                (_) => { new MultiTouchHandler(false); }));
            section.AddLast(CreateInitElement("Meter Data Receiver",
                (_) => { Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.MetersDisplay); }));
            // Progress reporters at 20, 40 and 80 percent mark how far init has got between
            // elements.
            section.AddLast(CreateInitProgressReporter(20));
            section.AddLast(CreateInitElement("Layer Manager",
                (_) =>
                {
                    // The flags are assigned before EnsureCreation so they are in place when the
                    // layer manager instance is made.
                    LayerManager.Flags = LayerManagerFlags.CreateFormattedLayers | LayerManagerFlags.CreateFormattedLayerForChannels |
                                         LayerManagerFlags.CreateLayerSelectionBlocks;
                    Singleton<LayerManager>.Instance.EnsureCreation();
                }));
            section.AddLast(CreateInitElement("Meter Settings Controls",
                (_) => { TempestMeterSettingsControls.CreateAssignerControls(); }));
            // These three must keep this order: LoadDataRoot dereferences the DataRoot that
            // BuildDataRoot creates, and the groups step marks the tree as ready for initial
            // assignments.
            section.AddLast(CreateInitElement("Build Data Root", BuildDataRoot));
            section.AddLast(CreateInitElement("Load Data Root", LoadDataRoot));
            section.AddLast(CreateInitElement("Function and Control Groups", BuildFunctionAndControlGroups));
            section.AddLast(CreateInitProgressReporter(40));
        }

        private void ConfigureNonDispatcherMiddleInitSection(InitSection section)
        {
            section.AddLast(CreateInitProgressReporter(80));
            // SetDataContext queues ApplyDataContext on the App's dispatcher, because the window's
            // DataContext must be set on the UI thread.
            section.AddLast(CreateInitElement("Set DataContext", SetDataContext));
        }

        private void ConfigureDispatcherMainInitSection(InitSection section)
        {
            section.AddLast(CreateInitElement("Create MetersDisplay Window", CreateMainWindow));
        }

        protected override void ShowAppWindow(InitParameters parameters)
        {
            // Showing the window is deferred: this only subscribes to the front panel's loaded
            // flag, and the window shows itself once that flag turns true.
            mainWindow.WaitForFrontPanelLoaded();
        }

        /// <summary>
        /// Static, so it is shared by every instance; CreateMainWindow sets it, and ShowAppWindow
        /// and ApplyDataContext use it.
        /// </summary>
        private static MainWindow mainWindow;
        private bool mainWindowContentRendered;
        private bool MainWindowContentRendered
        {
            get { return mainWindowContentRendered; }
            set { mainWindowContentRendered = value; }
        }

        private bool assignerGroupsBuilt;
        private bool AssignerGroupsBuilt
        {
            get { return assignerGroupsBuilt; }
            set { assignerGroupsBuilt = value; }
        }

        private void MainWindow_ContentRendered(object sender, EventArgs e)
        {
            var app = Application.Current as App;
            // If the current application is not an App, the handler returns at once and sets no
            // flag.
            if (app == null)
                return;

            // Unsubscribing makes this run only on the first rendering.
            mainWindow.ContentRendered -= MainWindow_ContentRendered;

            bool makeAssignments;
            // Setting this handler's flag and reading the other's inside one lock on the App means
            // only the second of the two handlers to run sees both true. For example, if groups
            // are built first, OnAssignerGroupsBuilt reads false and this handler later reads true
            // and makes the assignments.
            lock (app)
            {
                MainWindowContentRendered = true;
                makeAssignments = AssignerGroupsBuilt;
            }

            if (makeAssignments)
                DataRoot.PerformTreeAction<IMakesInitialAssignments>(_ => _.MakeInitialAssignments());
        }

        private void OnAssignerGroupsBuilt()
        {
            var app = Application.Current as App;
            if (app == null)
                return;

            bool makeAssignments;
            lock (app)
            {
                AssignerGroupsBuilt = true;
                makeAssignments = MainWindowContentRendered;
            }

            if (makeAssignments)
                DataRoot.PerformTreeAction<IMakesInitialAssignments>(_ => _.MakeInitialAssignments());
        }

        private void BuildDataRoot(InitParameters parameters)
        {
            DataRoot = new ConfigScopeSymbolSite();
        }

        private void LoadDataRoot(InitParameters parameters)
        {
            DataRoot.Load();
        }

        private void BuildFunctionAndControlGroups(InitParameters parameters)
        {
            MenuTypeSymbolSite.TogglePlugin(); // Must come before OnAssignerGroupsBuilt() - Defect 2236
            OnAssignerGroupsBuilt();
        }

        private void SetDataContext(InitParameters parameters)
        {
            // BeginInvoke returns at once, so this init element does not wait for the DataContext
            // to be applied.
            App.Dispatcher.BeginInvoke((Action)ApplyDataContext);
        }

        private void ApplyDataContext()
        {
            mainWindow.DataContext = DataRoot;
        }

        private void CreateMainWindow(InitParameters parameters)
        {
            // The window is stored both as the WPF application's MainWindow and in the static
            // field before the render handler is attached.
            App.MainWindow = mainWindow = new MainWindow();
            mainWindow.ContentRendered += MainWindow_ContentRendered;
        }
    }
}
