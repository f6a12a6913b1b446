/*
 * Configures and sequences the startup of the meters display process on top of PriroraWpfApp. It
 * adds init parameters for telnet, network discovery, start sequencer registration, memory
 * thresholds and RalneRen flags. It then fills four base init sections in order: screen
 * configuration, then non-dispatcher steps that set up meter, layer and data services and build
 * and load the data root, then setting the window's DataContext, and finally creating the main
 * window on the dispatcher. Initial function assignments need both the assigner groups and the
 * rendered window, so two flags under a lock let whichever of InitialFunctionAssignments and
 * mainWindow_ContentRendered runs second perform them.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.MultiTouchDrivers;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.RalneRen.Platform;
using PRIRORA.TalbeVik;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.FrontPanel.Shared;
using System;
using System.Windows;

namespace MetersDisplay
{
    internal sealed class MetersDisplayApp : PriroraWpfApp
    {
        /// <summary>
        /// A static constructor runs before any instance is made, so the 10 ms meter refresh
        /// setting is in place before init begins.
        /// </summary>
        static MetersDisplayApp()
        {
            // Sets the refresh rate of the Meters
            MeterSettings.MeterUpdateMs = 10;
        }

        private NodeLoaderEditorSerializer DataRoot
        {
            get { return dataRoot; }
            set { dataRoot = value; }
        }
        /// <summary>
        /// Created by the Build Data Root element and loaded by the element after it; any use
        /// before Build Data Root runs finds it null.
        /// </summary>
        private NodeLoaderEditorSerializer dataRoot;

        protected override void ConfigureInitParameters()
        {
            // Base parameters are added first, then this process's own values.
            base.ConfigureInitParameters();
            
            // initialized requirements for Initializing this process
            InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "LiveMetersDisplay");
            InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2326);
            InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", false);
            InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.AllMachinesOnLan);
            InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.MetersDisplay);
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.MetersDisplay");
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", true);

            // init clive garbage collection 350mb / 300mb / 255mb
            long max = 367001600;
            long high = 314572800;
            // This is 85% of high: 314572800 × 0.85 = 267386880 bytes, which is 255 MiB as the
            // comment above says; the cast drops any fraction.
            long normal = (long)(high * 0.85);

            // byte values should be less than 2. gigabytes that way we don't run into overflow issues
            InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", max);
            InitParameters.AddParameter("GarbageTest.HighMemoryUse", high);
            InitParameters.AddParameter("GarbageTest.NormalMemoryUse", normal);

            // init ralneren settings
            InitParameters.AddParameter("InitRalneRen.RalneRenInitFlags", RalneRenInitFlags.AssignerMasterReqired | RalneRenInitFlags.FilterEchoes | RalneRenInitFlags.FilterNetworkSourcedEchoes | RalneRenInitFlags.EnableNetworkUidTracking);
        }

        protected override void ConfigureInitOrder()
        {
            // Each Build or Load method appends elements to a section taken from the base class,
            // and AddLast keeps them in the order they are added within that section.
            base.ConfigureInitOrder();

            // build pre-UI
            BuildBeginningInitSection(base.GetWpfAppBeginInitSection());

            // pre-ui, non-dispatcher
            BuildNonDispatcherInitSection(base.GetWpfAppNonDispatcherBeginInitSection());

            // load before window, non-dispatcher
            LoadNonDispatcherInitSection(base.GetWpfAppNonDispatcherMiddleInitSection());

            // dispatcher load
            LoadDispatcherInitSection(base.GetWpfAppDispatcherMainInitSection());
        }

        /// <summary>
        /// Creates Network Database Endpoints
        /// </summary>
        protected override void ConfigureNetworkGroupSettings(PRIRORA.TalbeVik.InitParameters parameters)
        {
            // The parameters argument is not used; these calls change process-wide singletons.
            NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.FrontPanel, NetworkComponentType.AssignerCPU);
            NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.AssignerCPU);
            AssignerControlViewModel.SetSurfaceIdProvider(SurfaceIdProvider.Instance);
        }

        protected override PRIRORA.AssignerLib.Assigner CreateAssigner(InitParameters parameters)
        {
            // Supplies an ImageQueueEditorSerializer as this process's assigner.
            return new ImageQueueEditorSerializer();
        }

        private void BuildBeginningInitSection(InitSection beginningInitSection)
        {
            beginningInitSection.AddLast(base.CreateInitElement("ScreenConfiguration", parameters =>
            {
                // The instance is not stored; the element relies only on what the constructor
                // does.
                new ScreenConfiguration();
            }));
        }

        private void BuildNonDispatcherInitSection(InitSection nonDispatcherInitSection)
        {
            // init multitouch
            nonDispatcherInitSection.AddLast(base.CreateInitElement("Multi-Touch Handler", parameters =>
            {
                new MultiTouchHandler();
            }));


            nonDispatcherInitSection.AddLast(base.CreateInitElement("Meter Data Receiver", parameters =>
            {
                // set data recieve type, set master to cpu
                MeterDataReceiver.Instance.Init(MeterDataChannel.AssignerCPUMaster);
            }));
            
            // init progress element
            nonDispatcherInitSection.AddLast(base.CreateInitProgressReporter(20));

            nonDispatcherInitSection.AddLast(base.CreateInitElement("Layer Manager", parameters =>
            {
                // The flags are assigned before EnsureCreation, so they are in place when the
                // instance is created.
                LayerManager.Flags = LayerManagerFlags.LoadBGFonts | LayerManagerFlags.LoadBGImage | LayerManagerFlags.LoadGlowEffects;
                LayerManager.Instance.EnsureCreation();
            }));

            // meter configuration
            nonDispatcherInitSection.AddLast(base.CreateInitElement("Meter Settings Controls", parameters =>
            {
                MeterSettings.Instance.CreateAssignerControls();
            }));

            nonDispatcherInitSection.AddLast(base.CreateInitElement("Build Data Root", parameters =>
            {
                // This must run before Load Data Root and before every later use of DataRoot.
                DataRoot = new NodeLoaderEditorSerializer();
            }));

            nonDispatcherInitSection.AddLast(base.CreateInitElement("Load Data Root", parameters =>
            {
                DataRoot.Load();
            }));

            nonDispatcherInitSection.AddLast(base.CreateInitElement("Function and Control Groups", parameters =>
            {
                RegistryResolverEditorSerializer.ChangeProcess();

                // Marks the assigner groups as built; the assignments happen here only if the
                // window has already rendered.
                InitialFunctionAssignments();
            }));

            nonDispatcherInitSection.AddLast(base.CreateInitProgressReporter(40));
        }

        private void InitialFunctionAssignments()
        {
            // If Application.Current is not an App, no flag is set and no assignments are made.
            App app = System.Windows.Application.Current as App;

            if (app != null)
            {
                bool contentRendered;
                // Locking the App object makes setting this flag and reading the other one atomic
                // with respect to mainWindow_ContentRendered. For example, if the window renders
                // first, it sets MainWindowContentRendered and sees AssignerGroupsBuilt false;
                // this method then sets AssignerGroupsBuilt, sees true and makes the assignments.
                // In the reverse order the handler makes them, so exactly one side does.
                lock (app)
                {
                    AssignerGroupsBuilt = true;
                    contentRendered = MainWindowContentRendered;
                }
                if (contentRendered)
                {
                    // This runs outside the lock, so the tree walk does not hold it.
                    DataRoot.PerformTreeAction<IMakesInitialAssignments>(assigner => assigner.MakeInitialAssignments());
                }
            }
        }

        private void LoadNonDispatcherInitSection(InitSection middleInitSection)
        {
            middleInitSection.AddLast(base.CreateInitProgressReporter(80));

            middleInitSection.AddLast(base.CreateInitElement("Set DataContext", parameters =>
            {
                // FrontPanel setting datacontexts from non-dispatchers prefers to throw an exception
                base.App.Dispatcher.BeginInvoke(new System.Action(() => { s_mainWindow.DataContext = DataRoot; }));
            }));
        }

        private void LoadDispatcherInitSection(InitSection dispatcherInitSection)
        {
            dispatcherInitSection.AddLast(base.CreateInitElement("Create MetersDisplay Window", parameters =>
            {
                // The window is stored both as the application's MainWindow and in s_mainWindow,
                // which the other init steps and ShowAppWindow read.
                base.App.MainWindow = s_mainWindow = new MainWindow();
                
                // This handler is the second half of the assignment handshake described at
                // InitialFunctionAssignments.
                s_mainWindow.ContentRendered += this.mainWindow_ContentRendered;
            }));
        }

        private void mainWindow_ContentRendered(object sender, System.EventArgs e)
        {
            App app = System.Windows.Application.Current as App;

            if (app != null)
            {
                // Unsubscribing makes the handler run once, even if ContentRendered is raised
                // again.
                s_mainWindow.ContentRendered -= this.mainWindow_ContentRendered;

                bool groupsBuilt;
                lock (app)
                {
                    MainWindowContentRendered = true;
                    groupsBuilt = AssignerGroupsBuilt;
                }
                if (groupsBuilt)
                {
                    // This is the same tree action as in InitialFunctionAssignments; the lock
                    // ensures only the later of the two callers reaches it.
                    DataRoot.PerformTreeAction<IMakesInitialAssignments>(assigner => assigner.MakeInitialAssignments());
                }
            }
        }

        protected override void ShowAppWindow(PRIRORA.TalbeVik.InitParameters parameters)
        {
            // BuildView only subscribes to FPLoaded; the window is shown later, when that value
            // becomes true.
            s_mainWindow.BuildView();
        }

        /// <summary>
        /// This field is static, so the Set DataContext lambda and the instance methods share the
        /// one window created on the dispatcher.
        /// </summary>
        private static MainWindow s_mainWindow;
        /// <summary>
        /// Both handshake flags are read and written only under lock(app), in
        /// InitialFunctionAssignments and mainWindow_ContentRendered.
        /// </summary>
        private bool MainWindowContentRendered
        {
            get { return mainWindowContentRendered; }
            set { mainWindowContentRendered = value; }
        }
        private bool mainWindowContentRendered;
        private bool AssignerGroupsBuilt
        {
            get { return assignerGroupsBuilt; }
            set { assignerGroupsBuilt = value; }
        }
        private bool assignerGroupsBuilt;
    }
}
