/*
 * Startup is forwarded from the WPF Application subclass to a MetersDisplayWpfApp, which extends
 * TempestWpfApp by supplying init parameters, network master settings, an assigner and four init
 * sections of named init elements. The sections build screen configuration, touch handling, meter
 * data reception, the layer manager, meter controls and the data root, and they create the main
 * window. The window's DataContext is the data root. Initial assignments need two conditions: the
 * window's content has rendered and the assigner groups are built. Two flags, guarded by a lock on
 * the Application object, let whichever of these events happens second run the assignments.
 */
using System;
using System.Windows;
using PRIRORA.TempestAppInit;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.MultiTouchDrivers;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.RalneRen.Platform;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.NetworkDatabaseLib;





namespace MetersDisplay
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class MenuItemOptionsActivityQueue : System.Windows.Application
    {
        /// <summary>
        /// Created with the Application object, so one MetersDisplayWpfApp exists per application
        /// instance and receives its startup event.
        /// </summary>
        private readonly MetersDisplayWpfApp metersDisplayApp = new MetersDisplayWpfApp();
        private MetersDisplayWpfApp MetersDisplayApp { get { return metersDisplayApp; } }

        private void AppStartup(object sender, StartupEventArgs args)
        {
            MetersDisplayApp.AppStartup(this, sender, args);
        }
    }

    sealed class MetersDisplayWpfApp : TempestWpfApp
    {
        static MetersDisplayWpfApp()
        {
            // A static constructor runs once, before the first instance is created, so the meter
            // update interval is set before any init section runs.
            MeterSettings.MeterUpdateMs = 10.0;
        }

        /// <summary>
        /// Set by the "Build Data Root" element and loaded by the element queued right after it, so
        /// Load always follows construction. Later handlers also read it.
        /// </summary>
        private AddinDictionaryActivityQueue dataRoot;
        private AddinDictionaryActivityQueue DataRoot { get { return dataRoot; } set { dataRoot = value; } }

        /// <summary>
        /// Static so that the dispatcher-section element that creates the window, the DataContext
        /// element and the ContentRendered handler all share one reference.
        /// </summary>
        private static FunctionAttributeActivityQueue mainWindow;


        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();

            InitParameters.AddParameter<string>("InitTelnetAndSeverity.Prompt", "LiveMetersDisplay");
            InitParameters.AddParameter<int>("InitTelnetAndSeverity.TelnetPort", 2326);
            InitParameters.AddParameter<bool>("InitTelnetAndSeverity.ReadFromConsole", false);

            InitParameters.AddParameter<DetectionScope>("DetectNetworkAdapters.DetectionScope", DetectionScope.PhysicalOnly);

            InitParameters.AddParameter<NetworkComponentType>("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.PC);

            InitParameters.AddParameter<string>("RegisterWithSystemStartSequencer.AppName", "CLive.MetersDisplay");
            InitParameters.AddParameter<bool>("RegisterWithSystemStartSequencer.HasGui", true);

            long initialMemory = 367001600;
            long tglmemory = 314572800;
            // Normal use is 85% of the high mark, truncated by the cast: 314572800 * 0.85 =
            // 267386880.
            var normalMemory = (long)(tglmemory * 0.85);

            InitParameters.AddParameter<long>("GarbageTest.MaximumMemoryUse", initialMemory);
            InitParameters.AddParameter<long>("GarbageTest.HighMemoryUse", tglmemory);
            InitParameters.AddParameter<long>("GarbageTest.NormalMemoryUse", normalMemory);

            InitParameters.AddParameter<RalneRenInitFlags>("InitRalneRen.RalneRenInitFlags",
                RalneRenInitFlags.Init_AppDomains
                | RalneRenInitFlags.Init_CrashHandling
                | RalneRenInitFlags.Init_LogPath
                | RalneRenInitFlags.Init_ConfigPath);
        }

        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();

            wpfAppBeginInitSection(GetWpfAppBeginInitSection());

            wpfAppNonDispatcherBeginInitSection(GetWpfAppNonDispatcherBeginInitSection());
            wpfAppNonDispatcherMiddleInitSection(GetWpfAppNonDispatcherMiddleInitSection());
            wpfAppDispatcherMainInitSection(GetWpfAppDispatcherMainInitSection());

        }


        protected override void ConfigureNetworkGroupSettings(InitParameters parameters)
        {
            // The PEP component is made master for both FrontPanel endpoints and surface IDs. The
            // assigner control view model then gets its surface ID provider from the shared
            // singleton.
            NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.FrontPanel, NetworkComponentType.PEP);
            NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.PEP);
            AssignerControlViewModel.SetSurfaceIdProvider(Singleton<SurfaceIdProvider>.Instance);
        }

        protected override PRIRORA.AssignerLib.Assigner CreateAssigner(InitParameters parameters)
        {
            return new BuilderAttributeActivityQueue();
        }

        private void wpfAppBeginInitSection(InitSection section)
        {
            section.AddLast(CreateInitElement("ScreenConfiguration", p => new ScreenConfiguration("ScreenConfiguration.xml")));
        }

        private void wpfAppNonDispatcherBeginInitSection(InitSection section)
        {
            section.AddLast(CreateInitElement("Multi-Touch Handler", p => new MultiTouchHandler(false)));

            section.AddLast(CreateInitElement("Meter Data Receiver", p => Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.ApplicationNoQueue)));

            section.AddLast(CreateInitProgressReporter(20));

            section.AddLast(CreateInitElement("Layer Manager", p => { LayerManager.Flags = LayerManagerFlags.Isolated | LayerManagerFlags.InitialHidden | LayerManagerFlags.Tag0Assigner; Singleton<LayerManager>.Instance.EnsureCreation(); }));

            section.AddLast(CreateInitElement("Meter Settings Controls", p => TempestMeterSettingsControls.CreateAssignerControls()));

            section.AddLast(CreateInitElement("Build Data Root", p => this.DataRoot = new AddinDictionaryActivityQueue()));
            section.AddLast(CreateInitElement("Load Data Root", p => this.DataRoot.Load()));
            // Publishes the deployment and then marks the assigner groups as built. If the window
            // has already rendered, this also runs the initial assignments.
            section.AddLast(CreateInitElement("Function and Control Groups", performMakeInitialAssignments));
            section.AddLast(CreateInitProgressReporter(40));

        }

        private void wpfAppNonDispatcherMiddleInitSection(InitSection section)
        {
            section.AddLast(CreateInitProgressReporter(80));
            // The assignment is queued on the application's dispatcher because DataContext is a
            // dependency property and can only be set on the UI thread. The queued action
            // dereferences mainWindow, so the window must exist by the time it runs.
            section.AddLast(CreateInitElement("Set DataContext", p => this.App.Dispatcher.BeginInvoke(new Action(() => mainWindow.DataContext = DataRoot))));
        }

        private void wpfAppDispatcherMainInitSection(InitSection section)
        {
            // Registers the window as the application's MainWindow and subscribes to its first
            // render, which is one of the two conditions for initial assignments.
            section.AddLast(CreateInitElement("Create MetersDisplay Window", p => { this.App.MainWindow = mainWindow = new FunctionAttributeActivityQueue(); mainWindow.ContentRendered += MainWindow_ContentRendered; }));
        }

        protected override void ShowAppWindow(InitParameters parameters)
        {
            // Does not show the window directly. FindBookmark arms the FPLoaded variable, and the
            // window is shown when that variable becomes true.
            mainWindow.FindBookmark();
        }
        /// <summary>
        /// This flag and the next are read and written only inside a lock on the Application
        /// object. Of the two handlers, exactly the later one sees the other's flag set.
        /// </summary>
        private bool MainWindowContentRendered { get; set; }
        private bool AssignerGroupsBuilt { get; set; }

        private void MainWindow_ContentRendered(object sender, System.EventArgs e)
        {
            var app = System.Windows.Application.Current as MenuItemOptionsActivityQueue;
            if (app != null)
            {
                // Unsubscribing makes this handler run at most once for the window.
                mainWindow.ContentRendered -= MainWindow_ContentRendered;
                bool assignerGroupsBuilt;
                // The flag is set and the other flag is read in one locked step. The assignments
                // themselves run outside the lock.
                lock (app)
                {
                    MainWindowContentRendered = true;
                    assignerGroupsBuilt = AssignerGroupsBuilt;
                }
                if (assignerGroupsBuilt)
                {
                    // Runs MakeInitialAssignments on every IMakesInitialAssignments node in the
                    // data root tree.
                    DataRoot.PerformTreeAction<IMakesInitialAssignments>(ep => ep.MakeInitialAssignments());
                }
            }
        }

        private void assignerGroups_AssignerGroupsBuilt()
        {
            var app = System.Windows.Application.Current as MenuItemOptionsActivityQueue;
            if (app != null)
            {
                bool isContentRendered;
                lock (app)
                {
                    // This mirrors the ContentRendered handler: if rendering has already happened,
                    // the assignments run here instead.
                    AssignerGroupsBuilt = true;
                    isContentRendered = MainWindowContentRendered;
                }
                if (isContentRendered)
                {
                    DataRoot.PerformTreeAction<IMakesInitialAssignments>(ep => ep.MakeInitialAssignments());
                }
            }
        }

        private void performMakeInitialAssignments(InitParameters parameters)
        {
            ToolbarInfoActivityQueue.PublishDeployment();
            assignerGroups_AssignerGroupsBuilt();
        }
    }
}
