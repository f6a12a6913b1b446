/*
 * Configures and starts the meters display application on a startup framework base class. It sets
 * init parameters, places startup steps in begin, middle and dispatcher sections, sets network
 * mastership and supplies the assigner. The begin section brings up touch, meter data, layers and
 * meter settings before it builds the assigner groups; the dispatcher section creates and then
 * shows the main window. Two flags, guarded by a lock on the application object, record whether
 * the groups are built and whether the window has first rendered. Whichever of these happens
 * second raises the application's make-initial-assignments event.
 */
namespace MetersDisplay {
    using System;
    using System.Windows;

    internal class ReferenceFactoryActivityService : PRIRORA.RalneRen.AppInit.PriroraWpfApp {
        /// <summary>
        /// This flag and the next one are read and written only inside lock on the application
        /// object, in the two handshake methods.
        /// </summary>
        private bool m_mainWindowContentRendered;
        private bool m_assignerGroupsBuilt;

        static  ReferenceFactoryActivityService() {
            // The static constructor runs before the first instance is created, so the meter
            // update interval is already 10.0 when any init step runs.
            PRIRORA.MeterSlotsLib.MeterSettings.METER_UPDATE_MS = 10.0;
        }

        public ReferenceFactoryActivityService() {
            // this is only here as a placeholder so that we can attach documentation to it
        }

        bool MainWindowContentRendered { get { return this.m_mainWindowContentRendered; } set { this.m_mainWindowContentRendered = value; } }

        bool AssignerGroupsBuilt { get { return this.m_assignerGroupsBuilt; } set { this.m_assignerGroupsBuilt = value; } }

        protected override  void ConfigureInitParameters() {
            base.ConfigureInitParameters();

            base.InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "LiveMetersDisplay");
            base.InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2326);
            base.InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", false);

            base.InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", PRIRORA.NetworkUtils.DetectionScope.DesignatedMultiCastAdapter);

            base.InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", 
                PRIRORA.NetworkDatabaseLib.NetworkComponentType.MetersDisplay);

            base.InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.MetersDisplay");
            base.InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", true);
            // Each product is computed as an int and fits (350 * 1024 * 1024 = 367,001,600), then
            // is widened to long. The thresholds rise from 250 MiB for normal use to 300 MiB for
            // high use and 350 MiB as the maximum.
            base.InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", (long) (350 * 1024 * 1024));
            base.InitParameters.AddParameter("GarbageTest.HighMemoryUse", (long) (300 * 1024 * 1024));
            base.InitParameters.AddParameter("GarbageTest.NormalMemoryUse", (long) (250 * 1024 * 1024));

            // The three init flags are combined with bitwise OR, so all of them apply together.
            base.InitParameters.AddParameter("InitRalneRen.RalneRenInitFlags",
                PRIRORA.RalneRen.RalneRenInitFlags.CreateAssignerAndConfigureFromMultiCast |
                PRIRORA.RalneRen.RalneRenInitFlags.CreatePartnersByAssignerProperties |
                PRIRORA.RalneRen.RalneRenInitFlags.FileVersionAssignment);
        }

        protected override  void ConfigureInitOrder() {
            base.ConfigureInitOrder();
            // The custom sections are filled after base.ConfigureInitOrder has run, using the
            // section objects that the base class returns.
            this.ConfigureBeginInitSection(base.GetWpfAppNonDispatcherBeginInitSection());
            this.ConfigureMiddleInitSection(base.GetWpfAppNonDispatcherMiddleInitSection());
            this.ConfigureDispatcherInitSection(base.GetWpfAppDispatcherInitSection());
        }

        protected override  void ConfigureNetworkGroupSettings(PRIRORA.TalbeVik.InitParameters parameters) {
            // Makes Amethyst the endpoint master for MetersPanel components and the surface ID
            // master, then gives the assigner control view model the shared SurfaceIdProvider.
            PRIRORA.NetworkConnectionManagerLib.NetworkConnectionManager.Instance.SetEndpointMaster(PRIRORA.NetworkDatabaseLib.NetworkComponentType.MetersPanel, PRIRORA.NetworkDatabaseLib.NetworkComponentType.Amethyst);
            PRIRORA.NetworkConnectionManagerLib.NetworkConnectionManager.Instance.SetSurfaceIdMaster(
                PRIRORA.NetworkDatabaseLib.NetworkComponentType.Amethyst);
            PRIRORA.UIFramework.Assigner.AssignerControlViewModel.SetSurfaceIdProvider(
                PRIRORA.UtilsLib.Singleton<PRIRORA.FrontPanel.Shared.SurfaceIdProvider>.Instance);
        }

        protected override PRIRORA.AssignerLib.Assigner CreateAssigner(PRIRORA.TalbeVik.InitParameters parameters) {
            return new EmulatorSettingsActivityService();
        }

        private void ConfigureBeginInitSection(PRIRORA.TalbeVik.InitSection section) {
            section.AddLast(base.CreateInitElement("Multi-Touch Handler", parameters => {
                new PRIRORA.MultiTouchDrivers.MultiTouchHandler(false);
            }));

            section.AddLast(base.CreateInitElement("Meter Data Receiver", parameters => {
                PRIRORA.UtilsLib.Singleton<PRIRORA.MeterDataReceiverLib.MeterDataReceiver>.Instance.Init(
                    PRIRORA.MeterDataReceiverLib.MeterDataChannel.Amethyst);
            }));

            // The progress reporters at 20, 40 and 80 mark points along startup; 20 is reported
            // after the touch and meter data steps.
            section.AddLast(base.CreateInitProgressReporter(20));

            section.AddLast(base.CreateInitElement("Layer Manager", parameters => {
                PRIRORA.GraphicsAssignerLib.LayerManager.Flags = 
                    PRIRORA.GraphicsAssignerLib.LayerManagerFlags.ShowWindow 
                    | PRIRORA.GraphicsAssignerLib.LayerManagerFlags.CreateGraphicsMaterialLayers 
                    | PRIRORA.GraphicsAssignerLib.LayerManagerFlags.ShowGraphicsMaterial;
                // The flags are set before EnsureCreation so that the layer manager is created
                // with them.
                PRIRORA.UtilsLib.Singleton<PRIRORA.GraphicsAssignerLib.LayerManager>.Instance.EnsureCreation();
            }));

            section.AddLast(base.CreateInitElement("Meter Settings Controls", parameters => {
                PRIRORA.UtilsLib.Singleton<PRIRORA.MeterSlotsLib.MeterSettings>.Instance.CreateAssignerControls();
            }));


            // Group building runs after the meter settings controls are created, and its
            // completion feeds the render handshake.
            section.AddLast(base.CreateInitElement("Function and Control Groups", new PRIRORA.TalbeVik.InitElementImpl(this.BuildAssignerGroups)));

            section.AddLast(base.CreateInitProgressReporter(40));
        }

        private void ConfigureMiddleInitSection(PRIRORA.TalbeVik.InitSection section) {
            section.AddLast(base.CreateInitProgressReporter(80));
        }

        private void ConfigureDispatcherInitSection(PRIRORA.TalbeVik.InitSection section) {
            // The window is created before it is shown, so its ContentRendered handler is attached
            // before the first render.
            section.AddLast(base.CreateInitElement("Create MetersDisplay Window", new PRIRORA.TalbeVik.InitElementImpl(this.CreateMainWindow)));

            section.AddLast(base.CreateInitElement("Show MetersDisplay Window", new PRIRORA.TalbeVik.InitElementImpl(this.ShowMainWindow)));
        }

        private void MainWindow_ContentRendered(object sender, EventArgs e) {
            // If the current application is some other type, nothing happens and the rendered flag
            // stays unset.
            OutlineSiteActivityService liveMetersDisplayApp = System.Windows.Application.Current as OutlineSiteActivityService;

            if (null != liveMetersDisplayApp) {
                // Detaching the handler makes only the first render count.
                liveMetersDisplayApp.MainWindow.ContentRendered -= new EventHandler(this.MainWindow_ContentRendered);

                bool makeNetworkAssignments;
                // This lock pairs with the one in OnAssignerGroupsBuilt, so the second of the two
                // callers sees both flags true. Example: if the groups are built first, that call
                // sets AssignerGroupsBuilt, reads MainWindowContentRendered as false and does not
                // raise; the later render sets its own flag, reads true and raises the event.
                lock (liveMetersDisplayApp) {
                    this.MainWindowContentRendered = true;
                    makeNetworkAssignments = this.AssignerGroupsBuilt;
                }

                if (makeNetworkAssignments) {
                    // The event is raised outside the lock, so subscriber work does not hold it.
                    liveMetersDisplayApp.RaiseMakeInitialAssignments();
                }
            }
        }

        private void OnAssignerGroupsBuilt() {
            OutlineSiteActivityService liveMetersDisplayApp = System.Windows.Application.Current as OutlineSiteActivityService;

            if (null != liveMetersDisplayApp) {
                bool makeNetworkAssignments;
                // This mirrors MainWindow_ContentRendered: set this flag, read the other, and
                // raise the event only if the window has already rendered.
                lock (liveMetersDisplayApp) {
                    this.AssignerGroupsBuilt = true;
                    makeNetworkAssignments = this.MainWindowContentRendered;
                }

                if (makeNetworkAssignments) {
                    liveMetersDisplayApp.RaiseMakeInitialAssignments();
                }
            }
        }

        private void BuildAssignerGroups(PRIRORA.TalbeVik.InitParameters parameters) {
            // The built flag is set only after BuildMemory returns, so the assignments cannot
            // start before the groups exist.
            MemoryFactoryActivityService.BuildMemory();
            this.OnAssignerGroupsBuilt();
        }

        private void CreateMainWindow(PRIRORA.TalbeVik.InitParameters parameters) {
            // The window's constructor subscribes to OnMakeInitialAssignments, so that
            // subscription exists before either handshake path can raise the event.
            base.App.MainWindow = new StreamEditorActivityService();
            base.App.MainWindow.ContentRendered += new EventHandler(this.MainWindow_ContentRendered);
        }

        private void ShowMainWindow(PRIRORA.TalbeVik.InitParameters parameters) {
            base.App.MainWindow.Show();
        }
    }
}
