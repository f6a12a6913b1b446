/*
 * Drives startup of the meters display on top of PriroraWpfApp. It fills the init parameters,
 * appends named init elements to four sections of the base init order, and supplies the assigner.
 * Meter data setup, LayerManager setup and the data root happen in non-dispatcher sections, and
 * the window is created in the dispatcher main section. DataContext binding is queued on the UI
 * thread. Initial assignments wait for two events, the assigner groups being built and the window
 * first rendering, and run once, after whichever of them comes second.
 */
using System;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.MultiTouchDrivers;
using PRIRORA.UtilsLib;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.TalbeVik;

namespace MetersDisplay
{
    sealed class WpfApp : PriroraWpfApp
    {
        static WpfApp()
        {
            // The static constructor sets the meter update interval process-wide before any WpfApp
            // instance exists.
            MeterSettings.MeterUpdateMs = 10.0;
        }

        public WpfApp()
        { }

        /// <summary>
        /// Static and shared. It is assigned by the "Create MetersDisplay Window" element and read
        /// by the DataContext element, by ShowAppWindow and by the ContentRendered handler.
        /// </summary>
        private static MainWindow MainWindow;

        private MeterDataRoot DataRoot { get; set; }

        #region protected overrides

        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();

            InitParameters.AddParameter("InitTelnetAndSeverity.Prompt",
                                        "LiveMetersDisplay");
            InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort",
                                        2326);
            InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole",
                                        false);

            InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope",
                                        DetectionScope.DetectOnlyIPv4);

            InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType",
                                        NetworkComponentType.MetersPanel);

            InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.MetersDisplay");
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", true);

            // Byte limits: 350 MiB is 367,001,600. The high mark of 300 MiB is 314,572,800. Normal
            // is 0.85 of high, 267,386,880, which is exact, so the long cast drops nothing.
            const long maxMemory = 350 * 1024 * 1024;
            const long highMemory = 300 * 1024 * 1024;
            const long normalMemory = (long)(highMemory * 0.85);
            InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", maxMemory);
            InitParameters.AddParameter("GarbageTest.HighMemoryUse", highMemory);
            InitParameters.AddParameter("GarbageTest.NormalMemoryUse", normalMemory);
            InitParameters.AddParameter("InitRalneRen.RalneRenInitFlags", PRIRORA.RalneRen.Platform.RalneRenInitFlags.MostMsAppsFlags);
        }

        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();
            // The base order is configured first. Each helper then appends with AddLast, so its
            // elements follow those already in that section, in the order written.
            ClearImage(base.GetWpfAppBeginInitSection());
            SelectAssistant(base.GetWpfAppNonDispatcherBeginInitSection());
            OpenAction(base.GetWpfAppNonDispatcherMiddleInitSection());
            CleanDrive(base.GetWpfAppDispatcherMainInitSection());
        }

        protected override void ConfigureNetworkGroupSettings(InitParameters parameters)
        {
            // ChannelAssigner and AssemblyAssigner are registered as endpoint masters,
            // AssemblyAssigner also as surface id master.
            NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.ChannelAssigner,
                                                                NetworkComponentType.AssemblyAssigner);
            NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.AssemblyAssigner);
            AssignerControlViewModel.SetSurfaceIdProvider(Singleton<PRIRORA.FrontPanel.Shared.SurfaceIdProvider>.Instance);
        }

        protected override PRIRORA.AssignerLib.Assigner CreateAssigner(InitParameters parameters)
        {
            return new MetersDisplayAssigner();
        }

        #endregion

        #region private methods

        private void ClearImage(InitSection catalog)
        {
            catalog.AddLast(CreateInitElement(
                                "ScreenConfiguration",
                                _ => new ScreenConfiguration()));
        }

        private void SelectAssistant(InitSection select)
        {
            select.AddLast(CreateInitElement(
                               "Multi-Touch Handler",
                               _ => new MultiTouchHandler(false)));

            select.AddLast(CreateInitElement(
                               "Meter Data Receiver",
                               _ => Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.Wl)));

            // Progress markers 20, 40 and 80 are spread across the sections as the elements before
            // them finish.
            select.AddLast(CreateInitProgressReporter(20));

            select.AddLast(CreateInitElement(
                              "Layer Manager",
                              _ =>
                              {
                                  // The flags are set before EnsureCreation so that they are in
                                  // place when the singleton is created.
                                  LayerManager.Flags = LayerManagerFlags.UseTextureFill |
                                                       LayerManagerFlags.UseTransformTranslate;
                                  Singleton<LayerManager>.Instance.EnsureCreation();
                              }));

            select.AddLast(CreateInitElement(
                               "Meter Settings Controls",
                               _ => Singleton<MeterSettings>.Instance.CreateAssignerControls()));

            // Build and Load are separate, consecutive elements; Load uses the DataRoot that the
            // previous element assigned.
            select.AddLast(CreateInitElement(
                               "Build Data Root",
                               _ => DataRoot = new MeterDataRoot()));

            select.AddLast(CreateInitElement(
                               "Load Data Root",
                               _ => DataRoot.Load()));

            select.AddLast(CreateInitElement(
                               "Function and Control Groups",
                               _ =>
                               {
                                   AssignerGroupsHelper.CreateAssignerGroups();
                                   // Groups are created before MainWindowAssignerHelper marks them
                                   // built, so initial assignments never run against missing
                                   // groups.
                                   MainWindowAssignerHelper();
                               }));

            select.AddLast(CreateInitProgressReporter(40));
        }

        private void OpenAction(InitSection action)
        {
            action.AddLast(CreateInitProgressReporter(80));
            action.AddLast(CreateInitElement(
                               "Set DataContext",
                               _ => base.App.Dispatcher.BeginInvoke((Action)(() => MainWindow.DataContext = DataRoot))));
        }

        private void CleanDrive(InitSection drive)
        {
            drive.AddLast(CreateInitElement(
                               "Create MetersDisplay Window",
                               _ =>
                               {
                                   // The window becomes the application's main window and is
                                   // hooked for its first render, which is half of the
                                   // initial-assignment handshake.
                                   base.App.MainWindow = MainWindow = new MainWindow();
                                   MainWindow.ContentRendered += MainWindow_ContentRendered;
                               }));
        }

        protected override void ShowAppWindow(InitParameters parameters)
        {
            // Does not show the window; ChangeTemplate only arms the FPLoaded handler that later
            // calls Show.
            MainWindow.ChangeTemplate();
        }

        /// <summary>
        /// Handshake flags, each read and written only under a lock on the App instance.
        /// </summary>
        private bool MainWindowContentRendered { get; set; }
        private bool AssignerGroupsBuilt { get; set; }

        private void MainWindow_ContentRendered(object sender, EventArgs eventArgs)
        {
            // If the current application is not an App, nothing is recorded and assignments never
            // start from this path.
            var self = System.Windows.Application.Current as App;
            if (self != null)
            {
                // Unsubscribing keeps the handler to the first render.
                MainWindow.ContentRendered -= MainWindow_ContentRendered;
                bool assignGroups = false;
                // Setting one's own flag and reading the other's in the same lock means that when
                // these two calls race, only the later one sees both flags true. For example, if
                // groups finish first, this handler sees AssignerGroupsBuilt true and runs the
                // assignments.
                lock (self)
                {
                    MainWindowContentRendered = true;
                    assignGroups = AssignerGroupsBuilt;
                }

                if (assignGroups)
                {
                    // Runs outside the lock, so a long assignment pass does not hold the App lock.
                    DataRoot.PerformTreeAction<IMakesInitialAssignments>(x => x.MakeInitialAssignments());
                }
            }
        }

        private void MainWindowAssignerHelper()
        {
            var self = System.Windows.Application.Current as App;
            if (self != null)
            {
                bool assignGroups = false;
                lock (self)
                {
                    // Mirror of the render handler: if the window has not rendered yet, this call
                    // only records the flag and the render handler runs the assignments later.
                    AssignerGroupsBuilt = true;
                    assignGroups = MainWindowContentRendered;
                }

                if (assignGroups)
                {
                    DataRoot.PerformTreeAction<IMakesInitialAssignments>(x => x.MakeInitialAssignments());
                }
            }
        }
        #endregion
    }
}
