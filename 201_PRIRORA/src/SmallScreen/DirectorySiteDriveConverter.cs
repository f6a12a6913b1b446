/*
 * Sets up the SmallScreen application on top of TempestWpfApp. It fills in the init parameters,
 * then adds named init elements to the base class's init sections, so start-up runs as an ordered
 * list of steps. The non-dispatcher begin section creates the project client, builds and loads the
 * PartitionCollectionDriveConverter data root, builds the function and control groups, and walks
 * the data root for initial assignments. The dispatcher main section creates the SmallScreenWindow
 * and makes it the MainWindow. DataRoot becomes the window's DataContext, and two flags shared
 * under a lock make App.MakeInitialAssignments fire once both the window has rendered and the
 * assigner groups exist.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Modifiers;
using PRIRORA.ConsoleIO;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.GraphicsAssignerLib.SoftKeys;
using PRIRORA.GUICommon;
using PRIRORA.GUIUtils;
using PRIRORA.GUIUtils.Images;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.MultiTouchDrivers;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.SmallScreen;
using PRIRORA.SmallScreen.AssignerConfig;
using PRIRORA.SmallScreen.Shared;
using PRIRORA.RalneRen.Platform;
using PRIRORA.TalbeVik;
using PRIRORA.TempestAppInit;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.TempestUtils;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.ConsoleConfig;

namespace SmallScreen
{
    /// <summary>
    /// App.xaml.cs keeps one instance of this class and forwards its Startup event to it, passing
    /// itself in.
    /// </summary>
    internal class SmallScreenApp : TempestWpfApp
    {
        /// <summary>
        /// A static constructor runs once before the type is first used, so the meter update
        /// interval is in place before any instance starts initialisation.
        /// </summary>
        static SmallScreenApp()
        {
            MeterSettings.MeterUpdateMs = 40;
        }

        #region Properties

        /// <summary>
        /// Set on the window's thread when the main window first renders. It is read together with
        /// AssignerGroupsBuilt under a lock on the App instance.
        /// </summary>
        private bool MainWindowContentRendered { get; set; }

        /// <summary>
        /// Set once BuildFunctionAndControlGroups has run. Paired with MainWindowContentRendered so
        /// that whichever event arrives second triggers App.MakeInitialAssignments.
        /// </summary>
        private bool AssignerGroupsBuilt { get; set; }

        /// <summary>
        /// Null until the Build Data Root step. Loaded by the next step, then walked for initial
        /// assignments and used as the main window's DataContext.
        /// </summary>
        private PartitionCollectionDriveConverter DataRoot { get; set; }


        /// <summary>
        /// Provides access to the top level window of the app, that is, <see cref="SmallScreenWindow"/>.
        /// </summary>
        public SmallScreenWindow s_smallScreenAppWindow { get; private set; }

        #endregion

        #region Implementation of TempestWpfApp

        protected override void ConfigureInitParameters()
        {
            // Base parameters are added first, then the SmallScreen values below.
            base.ConfigureInitParameters();

            InitParameters.AddParameter("AddWpfInitSections.IsAssignerServer", true);
            InitParameters.AddParameter("AddWpfInitSections.HasProjectClient", true);
            InitParameters.AddParameter("AddWpfInitSections.HasTelnetAccessControl", true);

            InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "SmallScreen");
            InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2329);
            InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", false);

            InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", PRIRORA.NetworkUtils.Platform.DetectionScope.LanOnly);

            InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.LiveSmallScreen);

            InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", @"CLive.SmallScreen");
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", true);


            long maximumMemoryUse = 2050846883;
            long highMemoryUse = 1750199173;
            // Normal use is 85% of high use, and the long cast drops the fraction: 1750199173 *
            // 0.85 = 1487669297.05 becomes 1487669297.
            long normalMemoryUse = (long)(highMemoryUse * 0.85);

            InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", maximumMemoryUse);
            InitParameters.AddParameter("GarbageTest.HighMemoryUse", highMemoryUse);
            InitParameters.AddParameter("GarbageTest.NormalMemoryUse", normalMemoryUse);
            // 50L * 1024 * 1024 = 52,428,800 and 200L * 1024 * 1024 = 209,715,200. The L suffix
            // keeps the products in 64-bit arithmetic.
            InitParameters.AddParameter("GarbageTest.PhysicalMemoryTraceDelta", 50L * 1024 * 1024);
            InitParameters.AddParameter("GarbageTest.GcMemoryTraceDelta", 200L * 1024 * 1024);
            InitParameters.AddParameter("InitRalneRen.RalneRenInitFlags", RalneRenInitFlags.SettingsViewer | RalneRenInitFlags.CapabilitiesViewer | RalneRenInitFlags.PathNumMapViewer);

        }

        /// <summary>
        /// The base order is configured first, then each SmallScreen section is handed to its own
        /// configure method, which appends or inserts named init elements into it.
        /// </summary>
        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();

            ConfigureBeginInitSection(GetWpfAppBeginInitSection());
            ConfigureDispatcherBeginInitSection(GetWpfAppDispatcherBeginInitSection());
            ConfigureNonDispatcherBeginInitSection(GetWpfAppNonDispatcherBeginInitSection());
            ConfigureNonDispatcherMiddleInitSection(GetWpfAppNonDispatcherMiddleInitSection());
            ConfigureDispatcherMainInitSection(GetWpfAppDispatcherMainInitSection());
        }

        /// <summary>
        /// s_smallScreenAppWindow is only set by CreateSmallScreenWindow. Any exception from
        /// showing it, including one from a null window, is traced as an error instead of
        /// propagating.
        /// </summary>
        protected override void ShowAppWindow(InitParameters parameters)
        {
            try
            {
                s_smallScreenAppWindow.TryShowAppWindow();
            }
            catch (Exception e)
            {
                PriroraApp.s_trace.TraceEvent(TraceEventType.Error, 0, "ShowAppWindow: Failed to show app Window: {0}", e);
            }
        }

        /// <summary>
        /// The control surface and front panel are made endpoint masters, and the front panel is
        /// made surface-id master. The assigner control view model takes its surface ids from the
        /// front panel's SurfaceIdProvider singleton.
        /// </summary>
        protected override void ConfigureNetworkGroupSettings(InitParameters parameters)
        {
            NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.LiveControlSurface,
                                                                NetworkComponentType.LiveFrontPanel);
            NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.LiveFrontPanel);
            AssignerControlViewModel.SetSurfaceIdProvider(Singleton<PRIRORA.FrontPanel.Shared.SurfaceIdProvider>.Instance);
        }

        protected override Assigner CreateAssigner(InitParameters parameters)
        {
            // Called by the base class. A new SmallScreenAssigner is returned on each call.
            return new SmallScreenAssigner();
        }

        // Template Methods

        private void RegisterKnownTypes(InitParameters parameters)
        {
            RemoteDevicesUtil.RegisterAssignerEventArgsForDanteTypes();

            ConsoleIoUtils.RegisterAssignerEventArgsForSolraLorTypes();
        }

        private void ConfigureBeginInitSection(InitSection section)
        {
            // Registered before InitialiseAssigner so the Dante and SolraLor event argument types are
            // known when the assigner is set up.
            section.AddBefore("InitialiseAssigner",
                CreateInitElement("SmallScreenApp.RegisterKnownTypes", RegisterKnownTypes));

            // AddLast at this point places the screen configuration after every element already in
            // the section, including those added by the base class.
            section.AddLast(CreateInitElement("ScreenConfiguration",
                parameters => new ScreenConfiguration("ScreenConfiguration.xml")));
        }

        private void ConfigureDispatcherBeginInitSection(InitSection section)
        {
            section.AddLast(CreateInitElement("Ralvodor and Path name categories",
                parameters => CategoryNames.Instance.Init(SystemFilePaths.RalvodorDir)));

            section.AddLast(CreateInitElement("Ralvodor Bitmap cache",
                parameters => RalvodorImages.Instance.LoadRalvodorImages()));

            section.AddLast(CreateInitElement("Uncategorised Bitmap cache",
                parameters => BitmapImageCache.AddImagesFromSubDirs(BitmapImageCache.ImageCategory.Uncategorised, 0)));

            section.AddLast(CreateInitElement("Modal Dialog Bitmap cache",
                parameters => BitmapImageCache.AddImagesFromSubDirs(BitmapImageCache.ImageCategory.ModalDialog, 0)));

            section.AddLast(CreateInitElement("Interop Bitmap cache",
                parameters => BitmapImageCache.AddImagesFromSubDirs(BitmapImageCache.ImageCategory.Interop, 0)));

            section.AddLast(CreateInitElement("Manual Routing Bitmap cache",
                parameters => BitmapImageCache.AddImagesFromSubDirs(BitmapImageCache.ImageCategory.ManualRouting, 0)));

            section.AddLast(CreateInitElement("FX Bitmap cache",
                parameters => BitmapImageCache.AddImagesFromSubDirs(BitmapImageCache.ImageCategory.Fx, 3)));
        }

        private void ConfigureNonDispatcherBeginInitSection(InitSection section)
        {
            section.AddLast(CreateInitElement("Meter Settings Controls",
                parameters => TempestMeterSettingsControls.CreateAssignerControls()));

            section.AddLast(CreateInitElement("Multi-Touch Handler",
                parameters => new MultiTouchHandler(false)));

            section.AddLast(CreateInitElement("Meter Data Receiver",
                parameters => Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.SmallScreen)));

            // Must stay before Generic Storage Project Items, which reads
            // Singleton<Project>.Instance.Client that this step initialises.
            section.AddLast(CreateInitElement("Local Project Client", InitLocalProjectClient));

            section.AddLast(CreateInitElement("Generic Storage Project Items",
                parameters => new GenericStorageProjectItemDictionary(Singleton<Project>.Instance.Client, null)));

            section.AddLast(CreateInitElement("Layer Manager", parameters =>
            {
                // The flags are a static setting, so they are assigned before EnsureCreation
                // creates the layer manager.
                LayerManager.Flags = LayerManagerFlags.CreateFormattedLayers | LayerManagerFlags.CreateFormattedLayerForChannels |
                                     LayerManagerFlags.CreateOverviewLayer;
                Singleton<LayerManager>.Instance.EnsureCreation();
            }));

            section.AddLast(CreateInitElement("MouseTouchSettings Controls", parameters => Singleton<MouseTouchSettingsStorage>.Instance.CreateAssignerControls()));

            section.AddLast(CreateInitElement("Slave Soft Key Function Groups",
                parameters => new SlaveSoftKeyFunctionGroups()));

            section.AddLast(CreateInitElement("Tile Config",
                parameters => new ProjectLoaderDriveConverter()));

            section.AddLast(CreateInitProgressReporter(20));



            // Order matters here: DataRoot is created, then loaded, and only later walked by Make
            // Initial Assignments. Moving either later step above Build Data Root would
            // dereference a null DataRoot.
            section.AddLast(CreateInitElement("Build Data Root", BuildDataRoot));
            section.AddLast(CreateInitElement("Load Data Root", LoadDataRoot));

            section.AddLast(CreateInitElement("Create Functions",
                parameters => CreateFunctions()));

            // This step also sets AssignerGroupsBuilt, which raises App.MakeInitialAssignments at
            // once if the window has already rendered.
            section.AddLast(CreateInitElement("Function and Control Groups", BuildFunctionAndControlGroups));

            // Runs the data root's own IMakesInitialAssignments items. This is separate from
            // App.MakeInitialAssignments, which only raises the static OnMakeInitialAssignments
            // event.
            section.AddLast(CreateInitElement("Make Initial Assignments", MakeInitialAssignments));

            section.AddLast(CreateInitProgressReporter(40));
        }

        private void ConfigureNonDispatcherMiddleInitSection(InitSection section)
        {
            // Only queues the DataContext assignment on the dispatcher; ApplyDataContext performs
            // it later.
            section.AddLast(CreateInitElement("Set DataContext", SetDataContext));

            section.AddLast(CreateInitElement("Set Project Client Ready For Load",
                parameters => Singleton<Project>.Instance.SetClientReadyForLoad()));

            section.AddLast(CreateInitElement("Project Client Connectivity Command Handler",
                parameters => Singleton<Project>.Instance.CreateClientConnectivityHandler()));
        }

        private void ConfigureDispatcherMainInitSection(InitSection section)
        {
            // Creates the window, hooks its ContentRendered and Closing handlers, and makes it
            // App.MainWindow.
            section.AddLast(CreateInitElement("Create SmallScreen Window", CreateSmallScreenWindow));

            section.AddLast(CreateInitElement("Modal Dialog Display", CreateModalDialogDisplay));

            section.AddLast(CreateInitElement("Console Config Manager",
                parameters => Singleton<ConsoleConfigManagerClient>.Instance.Initialise()));
        }

        /// <summary>
        /// Constructs the SmallScreen selection groups, toggle, modifier and favourite-view
        /// function. No reference to them is held here once the method returns.
        /// </summary>
        private static void CreateFunctions()
        {
            var allSelected = new ZeroFunction();
            var sceneList = new SelectionGroup("SelectThumb", 12,
                                                  AssignerRegularity.PerConsole, 0, null, LedColourType.NotSet);

            var musicGroup = new SelectionGroup("SelectMG", 11,
                AssignerRegularity.PerConsole, 0, null, LedColourType.NotSet);

            var vcaGroup = new SelectionGroup("SelectVCA", 36,
                                              AssignerRegularity.PerConsole, 0, null, LedColourType.NotSet);
            var sceneListToggle = new PRIRORA.AssignerLib.ToggleSwitchFunction("SceneListToggle", AssignerRegularity.PerConsole, 0, 0);
            // The colour-follow modifier takes sceneListToggle in a one-element array, so the
            // toggle must be constructed first.
            var cueListFire = new BaseColourFollowModifier(new[] { sceneListToggle }, "Cue Navigator Fire",
                                                           AssignerRegularity.PerConsole, 0, 0,
                                                           AssignerFunctionLocation.AudioServer);

            var selectControlTileEq = new SelectedSSFavouriteViewFunction("SelectControlTileEQ", AssignerRegularity.PerConsole, 0, 0);
        }

        #endregion

        #region Methods that implement behaviours extracted from the class hierarchy

        /// <summary>
        /// Does nothing unless Application.Current is an App. It unhooks itself from MainWindow,
        /// which CreateSmallScreenWindow set to the window it was hooked on, so it runs once even
        /// if ContentRendered fires again. Its flag write and read share one lock with
        /// OnAssignerGroupsBuilt. Whichever of the two runs second sees both flags true and raises
        /// App.MakeInitialAssignments; the first sees the other flag false and does nothing.
        /// </summary>
        private void OnMainWindowContentRendered(object sender, EventArgs e)
        {
            var app = System.Windows.Application.Current as App;
            if (app != null)
            {
                app.MainWindow.ContentRendered -= OnMainWindowContentRendered;
                bool isBuilt;

                lock (app)
                {
                    MainWindowContentRendered = true;
                    isBuilt = AssignerGroupsBuilt;
                }

                if (isBuilt)
                {
                    // Raised outside the lock, so event subscribers do not run while the lock on
                    // app is held.
                    app.MakeInitialAssignments();
                }
            }
        }

        /// <summary>
        /// Mirror of OnMainWindowContentRendered for the assigner side. It runs on whatever thread
        /// executes the Function and Control Groups step.
        /// </summary>
        private void OnAssignerGroupsBuilt()
        {
            var app = System.Windows.Application.Current as App;
            if (app != null)
            {
                bool contentRendered;
                lock (app)
                {
                    AssignerGroupsBuilt = true;
                    contentRendered = MainWindowContentRendered;
                }

                if (contentRendered)
                {
                    app.MakeInitialAssignments();
                }
            }
        }

        /// <summary>
        /// On a console, closing is always cancelled. Otherwise, if the app was started by the
        /// system start sequencer, exit is requested through the sequencer and this close is
        /// cancelled. In any other case the window closes normally.
        /// </summary>
        private static void OnMainWindowClosing(object sender, CancelEventArgs e)
        {
            if (ProcessUtil.IsOnAConsole)
            {
                e.Cancel = true;
            }
            else
            {
                if (PRIRORA.SystemStartSequencerClientLib.SystemStartSequencerClient.IsStartedUsingSss)
                {
                    PRIRORA.SystemStartSequencerClientLib.SystemStartSequencerClient.Instance.RequestExit();
                    e.Cancel = true;
                }
            }
        }

        private void InitLocalProjectClient(InitParameters parameters)
        {
            // The client is initialised with a screen-configuration init object, then stored in
            // ProjectClient.
            Singleton<Project>.Instance.InitClient(new ScreenConfigurationClientInit());
            ProjectClient = Singleton<Project>.Instance.Client;
        }

        private void BuildDataRoot(InitParameters parameters)
        {
            DataRoot = new PartitionCollectionDriveConverter();
        }

        private void LoadDataRoot(InitParameters parameters)
        {
            DataRoot.Load();
        }

        private void BuildFunctionAndControlGroups(InitParameters parameters)
        {
            SmallScreenGroupCreator.BuildGroups();

            OnAssignerGroupsBuilt();
        }

        private void MakeInitialAssignments(InitParameters parameters)
        {
            // PerformTreeAction applies MakeInitialAssignments to the IMakesInitialAssignments
            // items of the data-root tree.
            DataRoot.PerformTreeAction<IMakesInitialAssignments>(item => item.MakeInitialAssignments());
        }

        private void SetDataContext(InitParameters parameters)
        {
            // BeginInvoke queues ApplyDataContext on the App dispatcher and returns at once, so
            // the window property is set on the dispatcher's thread rather than the calling one.
            App.Dispatcher.BeginInvoke((Action)ApplyDataContext);
        }

        private void ApplyDataContext()
        {
            App.MainWindow.DataContext = DataRoot;
        }

        private void CreateSmallScreenWindow(InitParameters parameters)
        {
            s_smallScreenAppWindow = new SmallScreenWindow();
            s_smallScreenAppWindow.ContentRendered += OnMainWindowContentRendered;
            s_smallScreenAppWindow.Closing += OnMainWindowClosing;

            // Making this the MainWindow is what lets OnMainWindowContentRendered reach and unhook
            // the same window through app.MainWindow.
            App.MainWindow = s_smallScreenAppWindow;
        }

        private void CreateModalDialogDisplay(InitParameters parameters)
        {
            // Registers a SmallScreen modal dialog display, built around App, as the dialog client
            // for ComponentType.SmallScreen.
            DialogClient.CreateClient(ComponentType.SmallScreen, new SmallScreenModalDialogDisplay(App));
        }

        #endregion
    }
}
