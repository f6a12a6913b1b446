/*
 * Startup definition for the live meters display application: it fills in init parameters, then
 * extends the base init sections with ordered elements that start multi-touch, meter data
 * reception, the layer manager, meter settings controls and the assigner groups, reporting
 * progress at 20, 40 and 80, and finally creates and shows the main window in the dispatcher
 * section. Two flags, one set when the groups are built and one when the window first renders, are
 * updated and checked together under a lock so that App.JoinDirectory is called once, by whichever
 * event happens last.
 */
using System;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using System.Windows;
using PRIRORA.UIFramework.Assigner;
namespace MetersDisplay
{
    class LiveMetersDisplayApp : PriroraWpfApp
    {
        static LiveMetersDisplayApp()
        {
            // A static constructor runs once before the first instance is created, so the meter
            // update period is already 10 before any init section executes.
            PRIRORA.MeterSlotsLib.MeterSettings.METER_UPDATE_MS = 10;
        }
        public LiveMetersDisplayApp() : base() {}
        private bool MainWindowContentRendered { get; set; }
        private bool AssignerGroupsBuilt { get; set; }
        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();
            InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "LiveMetersDisplay");
            InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2326);
            InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", false);

            InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", PRIRORA.NetworkUtils.DetectionScope.System);
            InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", PRIRORA.NetworkDatabaseLib.NetworkComponentType.FrontPanel);
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.MetersDisplay");
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", true);
            // The L suffix makes each product a long; 350 * 1024 * 1024 gives 367,001,600 bytes,
            // with 300 and 250 MiB as the high and normal levels.
            InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", 350 * 1024 * 1024L);
            InitParameters.AddParameter("GarbageTest.HighMemoryUse", 300 * 1024 * 1024L);
            InitParameters.AddParameter("GarbageTest.NormalMemoryUse", 250 * 1024 * 1024L);
            // The flags are combined with bitwise OR so all three features are requested in one
            // parameter.
            InitParameters.AddParameter("InitRalneRen.RalneRenInitFlags", PRIRORA.RalneRen.RalneRenInitFlags.NotifyIconUpdater | PRIRORA.RalneRen.RalneRenInitFlags.SystemStartSequencerRegistration | PRIRORA.RalneRen.RalneRenInitFlags.NetworkConnectionManager);
        }

        protected override void ConfigureInitOrder()
        {
            // The base order is configured first, and the app's elements are then appended to the
            // sections it supplies.
            base.ConfigureInitOrder();
            ConfigureBeginInitSection(GetWpfAppNonDispatcherBeginInitSection());
            ConfigureMiddleInitSection(GetWpfAppNonDispatcherMiddleInitSection());
            ConfigureDispatcherInitSection(GetWpfAppDispatcherInitSection());
        }
        protected override void ConfigureNetworkGroupSettings(InitParameters parameters)
        {
            PRIRORA.NetworkConnectionManagerLib.NetworkConnectionManager.Instance.SetEndpointMaster(PRIRORA.NetworkDatabaseLib.NetworkComponentType.Controller, PRIRORA.NetworkDatabaseLib.NetworkComponentType.Assigner);
            PRIRORA.NetworkConnectionManagerLib.NetworkConnectionManager.Instance.SetSurfaceIdMaster(PRIRORA.NetworkDatabaseLib.NetworkComponentType.Assigner);
            AssignerControlViewModel.SetSurfaceIdProvider(Singleton<PRIRORA.FrontPanel.Shared.SurfaceIdProvider>.Instance);
        }
        protected override PRIRORA.AssignerLib.Assigner CreateAssigner(InitParameters parameters)
        {
            // Supplies MetersDisplayAssigner as the assigner the base app creates.
            return new MetersDisplayAssigner();
        }
        private void ConfigureBeginInitSection(InitSection section)
        {
            section.AddLast(CreateInitElement("Multi-Touch Handler", (p) => new PRIRORA.MultiTouchDrivers.MultiTouchHandler(false)));            
            section.AddLast(CreateInitElement("Meter Data Receiver", (p) => Singleton<PRIRORA.MeterDataReceiverLib.MeterDataReceiver>.Instance.Init(PRIRORA.MeterDataReceiverLib.MeterDataChannel.LiveSystem)));            
            section.AddLast(CreateInitProgressReporter(20));
            section.AddLast(CreateInitElement("Layer Manager", (p) =>
            {
                PRIRORA.GraphicsAssignerLib.LayerManager.Flags = PRIRORA.GraphicsAssignerLib.LayerManagerFlags.AllowLargePrerenderVideo | PRIRORA.GraphicsAssignerLib.LayerManagerFlags.UseSimpleGraphics;
                Singleton<PRIRORA.GraphicsAssignerLib.LayerManager>.Instance.EnsureCreation();
            }));
            section.AddLast(CreateInitElement("Meter Settings Controls", (p) => Singleton<PRIRORA.MeterSlotsLib.MeterSettings>.Instance.CreateAssignerControls()));
            // Runs after the meter settings controls are created; its completion is one of the two
            // conditions for joining the directory.
            section.AddLast(CreateInitElement("Function and Control Groups", BuildAssignerGroups));
            section.AddLast(CreateInitProgressReporter(40));
        }
        private void ConfigureMiddleInitSection(InitSection section)
        {            
            section.AddLast(CreateInitProgressReporter(80));
        }
        private void ConfigureDispatcherInitSection(InitSection section)
        {
            // Order matters: ShowMainWindow reads App.MainWindow, which CreateMainWindow sets, and
            // the ContentRendered handler is attached before the window is shown so the first
            // render is caught.
            section.AddLast(CreateInitElement("Create MetersDisplay Window", CreateMainWindow));
            section.AddLast(CreateInitElement("Show MetersDisplay Window", ShowMainWindow));
        }

        private void MainWindow_ContentRendered(object sender, EventArgs e)
        {
            if (Application.Current is App app)
            {
                // Unsubscribing means only the first render counts.
                app.MainWindow.ContentRendered -= MainWindow_ContentRendered;
                bool allConditionsTrue;
                // Setting its own flag and reading the other inside one lock means that, of this
                // handler and OnAssignerGroupsBuilt, only the one running second sees both true;
                // for example, if the groups were built first, this call finds AssignerGroupsBuilt
                // true and joins.
                lock (app)
                {
                    MainWindowContentRendered = true;
                    allConditionsTrue = AssignerGroupsBuilt;
                }
                if (allConditionsTrue)
                    app.JoinDirectory();
            }
        }
        private void OnAssignerGroupsBuilt()
        {
            if (Application.Current is App app)
            {
                bool allConditionsTrue;
                // Mirror of MainWindow_ContentRendered, locking the same app object so the two
                // flag updates cannot interleave.
                lock (app)
                {
                    AssignerGroupsBuilt = true;
                    allConditionsTrue = MainWindowContentRendered;
                }
                if (allConditionsTrue)
                    app.JoinDirectory();
            }
        }

		private void BuildAssignerGroups(InitParameters parameters)
        {
            ViewScopeMemoryResolver.ProcessIcon();
            OnAssignerGroupsBuilt();
        }
        private void CreateMainWindow(InitParameters parameters)
        {
            App.MainWindow = new MainWindow();
            App.MainWindow.ContentRendered += MainWindow_ContentRendered;
        }
        private void ShowMainWindow(InitParameters parameters)
        {
            App.MainWindow.Show();
        }
    }
}
