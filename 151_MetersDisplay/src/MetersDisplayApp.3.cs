/*
 * Runs the meters display through the PriroraWpfApp initialization sequence. It first sets init
 * parameters such as the telnet prompt and port, the network component type, memory thresholds and
 * the enabled subsystems, then appends steps to four init sections. Non-dispatcher steps create
 * the touch, meter data and layer services, build and load the data root and register function
 * groups; a dispatcher step creates the main window, and a middle step queues the data root as its
 * DataContext. Initial assignments need both the window's first render and the group registration,
 * whichever happens last. ShowAppWindow defers showing the window until the front panel reports it
 * has loaded.
 */
using System;
using System.Windows;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.MultiTouchDrivers;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.RalneRen;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.TalbeVik;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace MetersDisplay
{
    /// <summary>
    /// Runs the meters display through its initialization sequence.
    /// </summary>
    internal sealed class MetersDisplayApp : PriroraWpfApp
    {
        private MetersDisplayDataRoot m_DataRoot;
        /// <summary>
        /// Null until CreateMainWindow runs; ShowAppWindow and ApplyDataContext dereference it
        /// without a check.
        /// </summary>
        private static MainWindow s_MainWindow;
        /// <summary>
        /// This flag and the next are touched only under a lock on the App instance. The handler
        /// that takes the lock second sees both set, so the initial assignments run once after both
        /// events have happened.
        /// </summary>
        private bool m_MainWindowContentRendered;
        private bool m_AssignerGroupsBuilt;

        static MetersDisplayApp()
        {
            // The static constructor runs before the class is first used, so the 10 ms meter
            // update interval is set before any init step.
            MeterSettings.METER_UPDATE_MS = 10d;
        }

        private MetersDisplayDataRoot DataRoot
        {
            get { return m_DataRoot; }
            set { m_DataRoot = value; }
        }

        private bool MainWindowContentRendered
        {
            get { return m_MainWindowContentRendered; }
            set { m_MainWindowContentRendered = value; }
        }

        private bool AssignerGroupsBuilt
        {
            get { return m_AssignerGroupsBuilt; }
            set { m_AssignerGroupsBuilt = value; }
        }

        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();
            InitParameters.AddParameter<string>("InitTelnetAndSeverity.Prompt", "LiveMetersDisplay");
            InitParameters.AddParameter<int>("InitTelnetAndSeverity.TelnetPort", 2326);
            InitParameters.AddParameter<bool>("InitTelnetAndSeverity.ReadFromConsole", false);
            InitParameters.AddParameter<DetectionScope>("DetectNetworkAdapters.DetectionScope", DetectionScope.All);
            InitParameters.AddParameter<NetworkComponentType>("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.MetersDisplay);
            InitParameters.AddParameter<string>("RegisterWithSystemStartSequencer.AppName", "CLive.MetersDisplay");
            InitParameters.AddParameter<bool>("RegisterWithSystemStartSequencer.HasGui", true);

            // Thresholds are in bytes: 350 MiB maximum and 300 MiB high, with normal at 85% of
            // high, so 314572800 * 0.85 = 267386880 bytes (255 MiB) after the cast to long.
            long maximumMemoryUse = 350L * 1024 * 1024;
            long highMemoryUse = 300L * 1024 * 1024;
            long normalMemoryUse = (long)(highMemoryUse * 0.85);
            InitParameters.AddParameter<long>("GarbageTest.MaximumMemoryUse", maximumMemoryUse);
            InitParameters.AddParameter<long>("GarbageTest.HighMemoryUse", highMemoryUse);
            InitParameters.AddParameter<long>("GarbageTest.NormalMemoryUse", normalMemoryUse);

            // The bitwise OR enables four subsystems at once.
            InitParameters.AddParameter<RalneRenInitFlags>(
                "InitRalneRen.RalneRenInitFlags",
                RalneRenInitFlags.Network | RalneRenInitFlags.Assigner | RalneRenInitFlags.Severity | RalneRenInitFlags.Wpf);
        }

        protected override void ConfigureInitOrder()
        {
            // The base order is configured first, and the app's own steps are then appended to the
            // end of each section.
            base.ConfigureInitOrder();
            AddBeginInitElements(GetWpfAppBeginInitSection());
            AddNonDispatcherBeginInitElements(GetWpfAppNonDispatcherBeginInitSection());
            AddNonDispatcherMiddleInitElements(GetWpfAppNonDispatcherMiddleInitSection());
            AddDispatcherInitElements(GetWpfAppDispatcherInitSection());
        }

        protected override void ConfigureNetworkGroupSettings(InitParameters parameters)
        {
            NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.Engine, NetworkComponentType.FrontPanel);
            NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.FrontPanel);
            AssignerControlViewModel.SetSurfaceIdProvider(Singleton<SurfaceIdProvider>.Instance);
        }

        protected override Assigner CreateAssigner(InitParameters parameters)
        {
            return new MetersDisplayAssigner();
        }

        private void AddBeginInitElements(InitSection section)
        {
            // The cast resolves which ScreenConfiguration constructor receives the null, picking
            // the one that takes a string.
            section.AddLast(CreateInitElement("ScreenConfiguration",
                new InitElementImpl(p => new ScreenConfiguration((string)null))));
        }

        private void AddNonDispatcherBeginInitElements(InitSection section)
        {
            section.AddLast(CreateInitElement("Multi-Touch Handler",
                new InitElementImpl(p => new MultiTouchHandler(false))));
            section.AddLast(CreateInitElement("Meter Data Receiver",
                new InitElementImpl(p => Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.Display))));
            // Progress reporters are interleaved at 20, 40 and 80, rising as the sequence
            // advances.
            section.AddLast(CreateInitProgressReporter(20));
            section.AddLast(CreateInitElement("Layer Manager", new InitElementImpl(p =>
            {
                LayerManager.Flags = LayerManagerFlags.GuiLayer | LayerManagerFlags.MeterLayer | LayerManagerFlags.TouchLayer;
                Singleton<LayerManager>.Instance.EnsureCreation();
            })));
            section.AddLast(CreateInitElement("Meter Settings Controls",
                new InitElementImpl(p => Singleton<MeterSettings>.Instance.CreateAssignerControls())));
            // These three steps must stay in this order. LoadDataRoot dereferences the root built
            // just before it, and RegisterGroups may run the initial assignments over the loaded
            // tree.
            section.AddLast(CreateInitElement("Build Data Root", new InitElementImpl(BuildDataRoot)));
            section.AddLast(CreateInitElement("Load Data Root", new InitElementImpl(LoadDataRoot)));
            section.AddLast(CreateInitElement("Function and Control Groups", new InitElementImpl(RegisterGroups)));
            section.AddLast(CreateInitProgressReporter(40));
        }

        private void AddNonDispatcherMiddleInitElements(InitSection section)
        {
            section.AddLast(CreateInitProgressReporter(80));
            section.AddLast(CreateInitElement("Set DataContext", new InitElementImpl(SetDataContext)));
        }

        private void AddDispatcherInitElements(InitSection section)
        {
            section.AddLast(CreateInitElement("Create MetersDisplay Window", new InitElementImpl(CreateMainWindow)));
        }

        protected override void ShowAppWindow(InitParameters parameters)
        {
            // Only hooks the FPLoaded variable; the window, hidden on load, stays hidden until
            // that value turns true.
            s_MainWindow.ShowOnFrontPanelLoaded();
        }

        /// <summary>
        /// Makes the initial assignments once both the main window has rendered and the assigner groups are built.
        /// </summary>
        private void MainWindow_ContentRendered(object sender, EventArgs e)
        {
            // The App instance is the lock shared with OnAssignerGroupsBuilt; if Current is not an
            // App, the handler does nothing.
            var app = Application.Current as App;
            if (app == null)
            {
                return;
            }

            // Detaching on the first call makes this a one-shot handler.
            s_MainWindow.ContentRendered -= MainWindow_ContentRendered;

            bool assignerGroupsBuilt;
            lock (app)
            {
                MainWindowContentRendered = true;
                assignerGroupsBuilt = AssignerGroupsBuilt;
            }

            if (assignerGroupsBuilt)
            {
                // Runs outside the lock. It walks the data tree and calls MakeInitialAssignments
                // on every node that implements IMakesInitialAssignments.
                DataRoot.PerformTreeAction<IMakesInitialAssignments>(item => item.MakeInitialAssignments());
            }
        }

        /// <summary>
        /// Mirror of MainWindow_ContentRendered, called from RegisterGroups on the init thread
        /// rather than the GUI thread.
        /// </summary>
        private void OnAssignerGroupsBuilt()
        {
            var app = Application.Current as App;
            if (app == null)
            {
                return;
            }

            bool contentRendered;
            lock (app)
            {
                AssignerGroupsBuilt = true;
                contentRendered = MainWindowContentRendered;
            }

            // Example: if the window rendered first, that handler set its flag, found the groups
            // not yet built and skipped the assignments, so they run here instead.
            if (contentRendered)
            {
                DataRoot.PerformTreeAction<IMakesInitialAssignments>(item => item.MakeInitialAssignments());
            }
        }

        private void BuildDataRoot(InitParameters parameters)
        {
            DataRoot = new MetersDisplayDataRoot();
        }

        private void LoadDataRoot(InitParameters parameters)
        {
            DataRoot.Load();
        }

        private void RegisterGroups(InitParameters parameters)
        {
            FunctionGroupRegistration.RegisterTreeNode();
            OnAssignerGroupsBuilt();
        }

        private void SetDataContext(InitParameters parameters)
        {
            // This step runs off the dispatcher, so the DataContext assignment is queued onto the
            // GUI thread and the step returns without waiting for it.
            base.App.Dispatcher.BeginInvoke(new Action(ApplyDataContext));
        }

        private void ApplyDataContext()
        {
            s_MainWindow.DataContext = DataRoot;
        }

        private void CreateMainWindow(InitParameters parameters)
        {
            // The render handler is attached straight after creation so it is in place before the
            // window's first render.
            base.App.MainWindow = s_MainWindow = new MainWindow();
            s_MainWindow.ContentRendered += MainWindow_ContentRendered;
        }
    }
}
