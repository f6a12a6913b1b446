/*
 * Configures and orders the start-up of the front panel WPF application. ConfigureInitParameters
 * fills InitParameters with dotted keys for the base class's init steps, and ConfigureInitOrder
 * adds named init elements to the sections the base class supplies: the WPF begin section, the
 * dispatcher begin section that pre-loads bitmaps, the non-dispatcher begin, mid and end sections,
 * and the dispatcher main section. The non-dispatcher thread builds assigner functions, managers
 * and the Root data model, then raises the dataRootLoaded signal once the root is loaded. The
 * dispatcher thread waits for that signal before creating the main window bound to DataRoot.
 * Static handlers then make the initial assignments on first render, handle window closing and
 * dialog opening, and copy keyboard visibility into the Keyboard.Visible function.
 */
namespace PRIRORA.FrontPanel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;

    using global::GUIFramework.ModalDialog;

    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerLib.Adaptors;
    using PRIRORA.ConfigImportExport;
    using PRIRORA.ConnectivityDiscoveryLib;
    using PRIRORA.ConsoleIO;
    using PRIRORA.ControlSurfaceInfo;
    using PRIRORA.FrontPanel.AssignerConfig;
    using PRIRORA.FrontPanel.AssignerFunctions.SoftKeysTestInterfaceHelpers;
    using PRIRORA.FrontPanel.Data;
    using PRIRORA.FrontPanel.Helper;
    using PRIRORA.FrontPanel.Shared;
    using PRIRORA.FrontPanel.Shared.Automation;
    using PRIRORA.FrontPanel.Shared.FftOverlay;
    using PRIRORA.FrontPanel.Shared.Functions;
    using PRIRORA.FrontPanel.Shared.FlipToFader;
    using PRIRORA.FrontPanel.Shared.Helper;
    using PRIRORA.FrontPanel.Shared.Query;
    using PRIRORA.FrontPanel.Shared.ScreenTopology;
    using PRIRORA.FrontPanel.TileManagement;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.GraphicsAssignerLib.Functions;
    using PRIRORA.GraphicsAssignerLib.Query;
    using PRIRORA.GraphicsAssignerLib.SoftKeys;
    using PRIRORA.GraphicsAssignerLib.Swap;
    using PRIRORA.GUICommon;
    using PRIRORA.GUIUtils;
    using PRIRORA.GUIUtils.Images;
    using PRIRORA.SolraLor.NetworkUIClient;
    using PRIRORA.MeterDataReceiverLib;
    using PRIRORA.MeterSlotsLib;
    using PRIRORA.ModalDialogLib;
    using PRIRORA.ModalDialogLib.Network;
    using PRIRORA.MultiTouchDrivers;
    using PRIRORA.NetworkAuthentication;
    using PRIRORA.NetworkConnectionManagerLib;
    using PRIRORA.NetworkDatabaseLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkUtils.Platform;
    using PRIRORA.ProjectLib;
    using PRIRORA.ScreenConfigurationLib;
    using PRIRORA.RalneRen.Platform;
    using PRIRORA.TalbeVik.HardwareMonitorLib;
    using PRIRORA.TalbeVik;
    using PRIRORA.StatusBarLib;
    using PRIRORA.SystemStartSequencerClientLib;
    using PRIRORA.TempestAppInit;
    using PRIRORA.TempestDante.JalveVik;
    using PRIRORA.TempestUtils;
    using PRIRORA.UIFramework;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UtilsLib;
    using PRIRORA.VirtualKeyboard;
    using PRIRORA.ViewModel.MenuLists;

    /// <summary>
    /// TempestWpfApp subclass that works only through the base class's hooks: it overrides
    /// parameter setup, init ordering, network group settings and assigner creation. Most of its
    /// private methods either fill one init section or are handlers attached while the main window,
    /// modal dialogs and the on-screen keyboard are set up.
    /// </summary>
    internal class FrontPanelApp : TempestWpfApp
    {
        //  how often the meters are to be updated
        //
        static FrontPanelApp()
        {
            // The static constructor runs once, before the first FrontPanelApp is constructed, so
            // the meter interval is set by then; 40 ms gives 1000 / 40 = 25 meter updates a
            // second.
            MeterSettings.MeterUpdateMs = 40;
        }

        /// <summary>
        /// Static because the static handlers ContentRenderedEventHandler, MainWindowClosing and
        /// ModalDialogCtrlOnDialogOpening all read it. It stays null until the dispatcher main
        /// element "Create Main Window" runs. Those handlers and the mid-section
        /// "ModalDialogEventHandler" element use it without a null check, so the window must exist
        /// before any of them runs.
        /// </summary>
        private static MainWindow s_mainWindow;
        /// <summary>
        /// Assigned in CreateSpecialFunctions on the non-dispatcher thread and read in
        /// OnKeyboardVisibleChanged on the dispatcher thread. The keyboard handler is attached
        /// before the dispatcher waits for dataRootLoaded, so a visibility change can arrive while
        /// this is still null; that is the case the handler's null check covers.
        /// </summary>
        private SelectionFunction m_keyboardVisibleFn;

        public FrontPanelApp()
        {
        }

        /// <summary>
        /// Set by "Build Data Root" and filled by "Load Data Root", both in the non-dispatcher
        /// begin section. It becomes the main window's DataContext only after the dataRootLoaded
        /// wait.
        /// </summary>
        internal Root DataRoot { get; private set; }

        /// <summary>
        /// Typed view of the base Assigner. The "as" cast gives null if Assigner is any other type.
        /// CreateAssigner returns a FrontPanelAssigner, and "Assigner Connectivity" dereferences
        /// this property directly, so that element needs the assigner created that way by the time
        /// it runs.
        /// </summary>
        private FrontPanelAssigner FrontPanelAssigner
        {
            get
            {
                return Assigner as FrontPanelAssigner;
            }
        }

        /// <summary>
        /// Created in the "Modal Dialog Client" element and used again in the mid-section
        /// "ModalDialogEventHandler" element. Both places cast it to DispatcherModalDialogDisplay
        /// to reach its DialogOpening and DialogStatusChange events.
        /// </summary>
        private MainScreenAppModalDialogDisplay FrontPanelModalDialogDisplay { get; set; }

        /// <summary>
        /// The base parameters are added first, then the front panel's own. Each key is a section
        /// or step name, a dot and a setting, with a value whose type suits that setting.
        /// </summary>
        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();

            //  for test mode, I use telnet rather than the console
            InitParameters.AddParameter("AddWpfInitSections.IsAssignerServer", true);
            InitParameters.AddParameter("AddWpfInitSections.HasProjectClient", true);
            InitParameters.AddParameter("AddWpfInitSections.HasTelnetAccessControl", true);
            // The control surface is put on the list of assigner clients not to wait for only when
            // the process is neither on a console nor set to pretend it is.
            if (!ProcessUtil.IsOnAConsole
                    && !ProcessUtil.PretendOnAConsole)
            {
                InitParameters.AddParameter("Assigner.DontWaitForTheseAssignerClients", new List<ServerLocation> { ServerLocation.ControlSurface });
            }

            InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "FrontPanel");
            // The telnet server listens on the standard telnet port, 23, with the prompt
            // "FrontPanel". Because ReadFromConsole is false, commands come only through telnet.
            InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 23);
            InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", false);

            InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.All);
            InitParameters.AddParameter("DetectNetworkAdapters.SaveAdapterSelectionOnDisk", true);

            InitParameters.AddParameter("DisplaySystemInformation.Required", true);

            // The front panel announces itself to network database discovery as a LiveFrontPanel.
            // The same component type is passed to the HealthDataSource created later.
            InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.LiveFrontPanel);

            // "CLive.FrontPanel" is the name used when registering with the system start
            // sequencer. HasGui marks this app as having a user interface.
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.FrontPanel");
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", true);

            // The 4 * 1024L term makes the whole product long arithmetic. In int, 4 * 1024 * 1024
            // * 1024 = 2^32 would overflow. The result is 4,294,967,296 bytes.
            const long MaximumMemoryUse = 4 * 1024L * 1024 * 1024;   //  physical memory plus paged memory
            // Dividing by 8 before multiplying by 7 stays exact because the maximum is a multiple
            // of 8: 4,294,967,296 / 8 * 7 = 3,758,096,384 bytes, seven-eighths of the maximum.
            const long HighMemoryUse = MaximumMemoryUse / 8 * 7;
            // 3,758,096,384 * 0.85 = 3,194,381,926.4, and the cast to long truncates it to
            // 3,194,381,926 bytes. The thresholds therefore rise from normal to high to maximum.
            const long NormalMemoryUse = (long)(HighMemoryUse * 0.85);

            InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", MaximumMemoryUse);
            InitParameters.AddParameter("GarbageTest.HighMemoryUse", HighMemoryUse);
            InitParameters.AddParameter("GarbageTest.NormalMemoryUse", NormalMemoryUse);
            // Trace deltas as byte counts: 100 * 1024 * 1024 = 104,857,600 for physical memory and
            // 400 * 1024 * 1024 = 419,430,400 for GC memory. The L suffix again keeps the
            // arithmetic in long.
            InitParameters.AddParameter("GarbageTest.PhysicalMemoryTraceDelta", 100 * 1024L * 1024);
            InitParameters.AddParameter("GarbageTest.GcMemoryTraceDelta", 400 * 1024L * 1024);

            //  New mechanism for setting up RalneRen initialisation flags.
            //  Based on init params rather than #defines, so we don't have to recompile to change them.
            //
            //  The viewers the start reads: settings (the cue details' frame rate), capabilities (the window's model),
            //  path number map (the layer manager's formatted layers), physical model (the screen page menus), the
            //  hardware configuration the audio server writes (the query manager's tiles) and connectivity mode (its groups).
            InitParameters.AddParameter("InitRalneRen.RalneRenInitFlags", RalneRenInitFlags.SettingsViewer
                                                                           | RalneRenInitFlags.CapabilitiesViewer
                                                                           | RalneRenInitFlags.PathNumMapViewer
                                                                           | RalneRenInitFlags.PhysicalModelViewer
                                                                           | RalneRenInitFlags.HardwareConfigurationStoreSlave
                                                                           | RalneRenInitFlags.ConnectivityModeViewer);
        }

        /// <summary>
        /// Calls the base ordering first so the named anchor elements exist. It then inserts or
        /// appends elements around those anchors: "DetectNetworkAdapters", "InitialiseAssigner",
        /// "InitRalneRen", "OpenAssignerService" and "WaitForAssignerClientsToConnect". Anchors are
        /// matched by their string names, so renaming an element elsewhere moves or breaks these
        /// insertions.
        /// </summary>
        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();

            //  do network adapter detection, potentially with dialogs, before our main network init steps
            //
            GetTempestAppBeginInitSection().AddBefore(
                "DetectNetworkAdapters",
                CreateInitElement("InitialiseHostNameUtils", InitialiseHostNameUtils));

            //  wpf app init
            //
            AddEntriesToWpfAppInitBeginSection(GetWpfAppBeginInitSection());

            //
            //  Dispatcher begin init section.  The main purpose of this when running under sss is to (asynchronously) pre-load
            //  our bitmaps.
            //
            AddEntriesToDispatcherInitBeginSection(GetWpfAppDispatcherBeginInitSection());

            //  Create an InitEventSignal/InitEventWait pair which will be used to synchronise our data root initialisation between
            //  two threads.
            //
            InitEventSignal dataRootLoadedEventSignal;
            InitEventWait dataRootLoadedEventWait;
            // The pair ties the two threads together. The signal is the final element of the
            // non-dispatcher begin section, after "Load Data Root". The wait sits in the
            // dispatcher main section just before "Create Main Window". So the window is created
            // and bound to DataRoot only once the root has been built and loaded on the other
            // thread.
            PriroraApp.CreateInitEventSignalAndWaitPair("FrontPanelApp.DataRootLoaded", out dataRootLoadedEventSignal, out dataRootLoadedEventWait);

            //  non-dispatcher thread init
            //
            AddEntriesToWpfAppNonDispatcherBeginInitSection(GetWpfAppNonDispatcherBeginInitSection(), dataRootLoadedEventSignal);
            // This section of front-panel managers is placed after the non-dispatcher begin
            // section. Its elements therefore follow that section's dataRootLoaded signal, and its
            // progress report of 40 follows the begin section's reports of 20 and 30.
            var initSection = new InitSection("FrontPanelApp.NonDispatcherInit.Begin", false);
            AddEntriesToFrontPanelAppNonDispatcherBeginInitSection(initSection);
            GetWpfAppNonDispatcherInitSection().AddAfter(GetWpfAppNonDispatcherBeginInitSection(), initSection);

            AddEntriesToNonDispatcherMidInitSection(GetWpfAppNonDispatcherMiddleInitSection());

            // The end section already holds elements named "OpenAssignerService" and
            // "WaitForAssignerClientsToConnect", which AddEntriesToNonDispatcherEndInitSection
            // uses as anchors.
            AddEntriesToNonDispatcherEndInitSection(GetWpfAppNonDispatcherEndInitSection());

            //
            //  Add entries to the dispatcher main init thread.
            //
            AddEntriesToDispatcherMainInitSection(GetWpfAppDispatcherMainInitSection(), dataRootLoadedEventWait);
        }

        /// <summary>
        /// The parameters are not read. The only setting made is the surface id provider, the
        /// SurfaceIdProvider singleton, handed to AssignerControlViewModel.
        /// </summary>
        protected override void ConfigureNetworkGroupSettings(InitParameters parameters)
        {
            AssignerControlViewModel.SetSurfaceIdProvider(Singleton<SurfaceIdProvider>.Instance);
        }

        /// <summary>
        /// Always returns a new FrontPanelAssigner, whatever the parameters. The FrontPanelAssigner
        /// property depends on this.
        /// </summary>
        protected override Assigner CreateAssigner(InitParameters parameters)
        {
            return new FrontPanelAssigner();
        }

        /// <summary>
        /// Registers assigner event-argument types from two libraries, RemoteDevicesUtil and
        /// ConsoleIoUtils. It is placed ahead of "InitialiseAssigner" in
        /// AddEntriesToWpfAppInitBeginSection.
        /// </summary>
        private void RegisterKnownTypes(InitParameters parameters)
        {
            RemoteDevicesUtil.RegisterAssignerEventArgsForDanteTypes();
            ConsoleIoUtils.RegisterAssignerEventArgsForSolraLorTypes();
        }

        private void AddEntriesToWpfAppInitBeginSection(InitSection initSection)
        {
            // Dante and SolraLor event-argument types are registered before "InitialiseAssigner" so
            // the assigner knows them when it starts.
            initSection.AddBefore(
                        "InitialiseAssigner",
                        CreateInitElement("FrontPanelApp.RegisterKnownTypes", RegisterKnownTypes));
            // Appended after every other element of the WPF begin section. The configuration is
            // built from the file name "ScreenConfiguration.xml", given without a directory.
            initSection.AddLast(
                CreateInitElement(
                    "ScreenConfiguration",
                    initParameters => new ScreenConfiguration("ScreenConfiguration.xml")));
        }

        /// <summary>
        /// When the app runs under the system start sequencer, these loads mostly pre-fill image
        /// caches. Every element is appended with AddLast, so they run in the order written.
        /// </summary>
        private void AddEntriesToDispatcherInitBeginSection(InitSection initSection)
        {
            // The second argument to AddImagesFromSubDirs differs by category (0 here, 3 for FX, 2
            // for IoSetup, 1 for channel strip) and is passed through as given.
            initSection.AddLast(
                CreateInitElement(
                    "Uncategorised Bitmap cache",
                    initParameters => BitmapImageCache.AddImagesFromSubDirs(BitmapImageCache.ImageCategory.Uncategorised, 0)));

            // Categories are initialised from the Ralvodor directory before "Ralvodor Bitmap
            // cache" loads the Ralvodor images.
            initSection.AddLast(
                CreateInitElement(
                    "Ralvodor and Path name categories",
                    initParameters =>
                    CategoryNames.Instance.Init(SystemFilePaths.RalvodorDir)));

            // Loads the predefined path names after the Ralvodor and path name categories, and
            // before the Ralvodor images.
            initSection.AddLast(
                CreateInitElement(
                    "Path name presets",
                    initParameters => PredefinedPathNames.Instance.Init()));

            initSection.AddLast(
                CreateInitElement(
                    "Ralvodor Bitmap cache",
                    initParameters => RalvodorImages.Instance.LoadRalvodorImages()));

            initSection.AddLast(
                CreateInitElement(
                    "FX Bitmap cache",
                    initParameters => BitmapImageCache.AddImagesFromSubDirs(BitmapImageCache.ImageCategory.Fx, 3)));

            initSection.AddLast(
                CreateInitElement(
                    "Automation Bitmap cache",
                    initParameters => BitmapImageCache.AddImagesFromSubDirs(BitmapImageCache.ImageCategory.Automation, 0)));

            initSection.AddLast(
                CreateInitElement(
                    "IoSetup Bitmap cache",
                    initParameters => BitmapImageCache.AddImagesFromSubDirs(BitmapImageCache.ImageCategory.IoSetup, 2)));

            initSection.AddLast(
                CreateInitElement(
                    "StatusBar Bitmap cache",
                    initParameters => BitmapImageCache.AddImagesFromSubDirs(BitmapImageCache.ImageCategory.StatusBar, 0)));

            initSection.AddLast(
                CreateInitElement(
                    "Manual Routing Bitmap cache",
                    initParameters => BitmapImageCache.AddImagesFromSubDirs(BitmapImageCache.ImageCategory.ManualRouting, 0)));

            initSection.AddLast(
                CreateInitElement(
                    "Interop Bitmap cache",
                    initParameters => BitmapImageCache.AddImagesFromSubDirs(BitmapImageCache.ImageCategory.Interop, 0)));

            initSection.AddLast(
                CreateInitElement(
                    "Modal dialog Bitmap cache",
                    initParameters => BitmapImageCache.AddImagesFromSubDirs(BitmapImageCache.ImageCategory.ModalDialog, 0)));

            initSection.AddLast(
                CreateInitElement(
                    "Button Bitmap cache",
                    initParameters => BitmapImageCache.AddImagesFromSubDirs(BitmapImageCache.ImageCategory.Buttons, 0)));

            initSection.AddLast(
                CreateInitElement(
                    "EventManager Bitmap cache",
                    initParameters => BitmapImageCache.AddImagesFromSubDirs(BitmapImageCache.ImageCategory.Events, 0)));

            initSection.AddLast(
                CreateInitElement(
                    "ExternalControl Bitmap cache",
                    initParameters => BitmapImageCache.AddImagesFromSubDirs(BitmapImageCache.ImageCategory.ExternalControl, 0)));

            initSection.AddLast(
                CreateInitElement(
                    "Channel Strip Bitmap cache",
                    initParameters => BitmapImageCache.AddImagesFromSubDirs(BitmapImageCache.ImageCategory.ChannelStrip, 1)));
        }

        /// <summary>
        /// Fills the main non-dispatcher begin section, which builds most assigner functions and
        /// managers, then builds and loads DataRoot. It ends with the signal the dispatcher thread
        /// waits on. Several elements depend on earlier ones in this list, so reordering needs
        /// care.
        /// </summary>
        private void AddEntriesToWpfAppNonDispatcherBeginInitSection(InitSection initSection, InitEventSignal dataRootLoadedEventSignal)
        {
            // Connectivity and the physical model manager are inserted ahead of
            // "InitRalneRen" by name rather than appended.
            initSection.AddBefore(
                "InitRalneRen",
                CreateInitElement(
                    "Connectivity",
                    initParams => Singleton<Connectivity>.Instance.Init()));

            initSection.AddBefore(
                "InitRalneRen",
                CreateInitElement(
                    "CreatePhysicalModelManager",
                    initParams => new PhysicalModelManager()));

            // InitClient must come first because the next line reads the client it creates. The
            // client is also stored in the base ProjectClient property.
            initSection.AddLast(
                CreateInitElement(
                    "Project Client",
                    initParams =>
                    {
                        Singleton<Project>.Instance.InitClient(new FrontPanel.Helper.FrontPanelProjectClientInit());
                        ProjectClient = Singleton<Project>.Instance.Client;
                    }));

            // Reads Singleton<Project>.Instance.Client, so it has to stay after "Project Client".
            // The mid section later marks the same client ready for load and adds its connectivity
            // handler.
            initSection.AddLast(
                CreateInitElement(
                    "Generic Storage Project Items",
                    initParams => new GenericStorageProjectItemDictionary(Singleton<Project>.Instance.Client)));

            initSection.AddLast(
                CreateInitElement(
                    "Multi-Touch Handler",
                    initParams => new MultiTouchHandler(false)));

            initSection.AddLast(
                CreateInitElement(
                    "Modal Dialog Client",
                    initParams =>
                    {
                        // The display is built from the base App object and handed to DialogClient
                        // for the FrontPanel component type. Subscribing to DialogOpening makes
                        // every dialog that opens close the keyboard and hide the status message
                        // list first.
                        FrontPanelModalDialogDisplay = new MainScreenAppModalDialogDisplay(App);
                        DialogClient.CreateClient(ComponentType.FrontPanel, FrontPanelModalDialogDisplay);
                        (FrontPanelModalDialogDisplay as DispatcherModalDialogDisplay).DialogOpening += ModalDialogCtrlOnDialogOpening;
                    }));

            // Uses the FrontPanelAssigner property, so it must run after the base class has
            // created the assigner through CreateAssigner.
            initSection.AddLast(
                CreateInitElement(
                    "Assigner Connectivity",
                    initParams => FrontPanelAssigner.InitConnectivity()));

            initSection.AddLast(
                CreateInitElement(
                    "Hardware Monitor",
                    initParams =>
                        {
                            //  Note that the hardware monitor just records that the driver
                            //  is present - we won't report it is an error it is absent,
                            //  it will be checked during application startup at the appropriate
                            //  time.
                            Singleton<HardwareMonitor>.Instance.Init();
                            // Hardware monitor messages are passed on through
                            // DisplayStatusMessagesOnStatusBar to the static
                            // StatusBar.SendMessage.
                            Singleton<HardwareMonitor>.Instance.m_messageEventHandler += DisplayStatusMessagesOnStatusBar;
                        }));

            initSection.AddLast(
                CreateInitElement(
                    "Soft Key Function Group Manager",
                    initParams => new SoftKeyFunctionGroupManager()));

            // Builds soft key proxy functions for the soft keys test interface, then one swapper
            // function.
            initSection.AddLast(
                CreateInitElement(
                    "Soft Key Test Harness Helpers",
                    initParams =>
                        {
                            //  create SoftKeyProxyAssignerfunctions 
                            //
                            var regularity = AssignerRegularity.PerConsole;
                            // Each listed group gets ten proxies with indices 1 to 10. The enum
                            // value is turned into its name when concatenated, so the first Menu
                            // proxy is "SoftKeyProxy_Menu" with index 1.
                            var arrayOfGroupsRequired = new List<SoftKeyGroupId>();
                            arrayOfGroupsRequired.Add(SoftKeyGroupId.Menu);
                            arrayOfGroupsRequired.Add(SoftKeyGroupId.MuteUser);
                            foreach (var id in arrayOfGroupsRequired)
                            {
                                for (var i = 1; i <= 10; ++i)
                                {
                                    new SoftKeyProxyAssignerfunction(new FunctionId("SoftKeyProxy_" + id, regularity, 0, i), id);
                                }
                            }
                            // ChannelViewUserKeys gets 16 proxies instead of ten. That makes 10 +
                            // 10 + 16 = 36 proxies in all, plus the single "SoftKeySwapper"
                            // function.
                            var finalKeysPerGroup = 16;
                            for (var i = 1; i <= finalKeysPerGroup; ++i)
                            {
                                new SoftKeyProxyAssignerfunction(new FunctionId("SoftKeyProxy_" + SoftKeyGroupId.ChannelViewUserKeys, regularity, 0, i), SoftKeyGroupId.ChannelViewUserKeys);
                            }

                            new SoftKeySwapperAssignerFunction(new FunctionId("SoftKeySwapper", regularity));
                        }));

            initSection.AddLast(
                CreateInitElement(
                    "Slave Soft Key Front Panel Function Groups",
                    initParams => new SlaveSoftKeyFunctionGroups()));

            initSection.AddLast(
                CreateInitElement(
                    "ScreenTopologyManager",
                    initParams => new ScreenTopologyManager()));

            initSection.AddLast(
                CreateInitElement(
                    "FrontPanelHealthDataSource",
                    initParams => new HealthDataSource(NetworkComponentType.LiveFrontPanel)));

            initSection.AddLast(
                CreateInitElement(
                    "SnmpCredentialsTransfer",
                    initParams => new SnmpCredentialsTransfer()));

            initSection.AddLast(
                CreateInitElement(
                    "Tile Setup Functions",
                    initParams => TileSetupFunctions.MakeFunctions()));

            // Sets the static LayerManager.Flags, then registers the QueryManager singleton with
            // the layer manager and sets up the tile layers.
            initSection.AddLast(
                CreateInitElement(
                    "Layer Manager",
                    initParams =>
                        {
                            // Each SystemFlags value is cast to LayerManagerFlags before the OR. A
                            // cast keeps the numeric bits, so each flag means the same thing in
                            // both enums only while their values match.
                            LayerManager.Flags = (LayerManagerFlags) SystemFlags.EnablePgmMetering 
                                                                    | (LayerManagerFlags) SystemFlags.EnablePflMetering 
                                                                    | (LayerManagerFlags) SystemFlags.EnableDstMetering 
                                                                    | (LayerManagerFlags) SystemFlags.EnablePreGainMetering 
                                                                    | (LayerManagerFlags) SystemFlags.EnableTrimMetering 
                                                                    | (LayerManagerFlags) SystemFlags.EnableOutputTypeDetection 
                                                                    | (LayerManagerFlags) SystemFlags.Default_Matrix_Output_Type_1
                                                                    | (LayerManagerFlags) SystemFlags.Default_Matrix_Output_Type_2
                                                                    | (LayerManagerFlags) SystemFlags.Default_Matrix_Output_Type_3
                                                                    | (LayerManagerFlags) SystemFlags.Default_Matrix_Output_Type_4
                                                                    | (LayerManagerFlags) SystemFlags.Default_Matrix_Output_Type_5
                                                                    | (LayerManagerFlags) SystemFlags.Default_Matrix_Output_Type_6;
                                                                    
                            Singleton<LayerManager>.Instance.RegisterQueryManager(Singleton<QueryManager>.Instance);
                            Singleton<LayerManager>.Instance.SetupTileLayers();
                        }));

            initSection.AddLast(
                CreateInitElement(
                    "MuteGroupingMasterSetupManager",
                    initParams => Singleton<MuteGroupingMasterSetupManager>.Instance.Init()));

            initSection.AddLast(
                CreateInitElement(
                    "TalkbackGroupingSetupManager",
                    initParams =>
                        {
                            new TalkbackGroupingSetupManager();
                        }));

            // Pairs the "MasterFaderSetup" name with "MasterFaderPath". The path singleton itself
            // is initialised later by "Master Fader Path"; the focus fader pair below follows the
            // same pattern.
            initSection.AddLast(
                CreateInitElement(
                    "Init Master Fader Setup Functions",
                    initParams => new SelectSwitchFunctionAssignment("MasterFaderSetup", "MasterFaderPath")));

            initSection.AddLast(
                CreateInitElement(
                    "Init Focus Fader Setup Functions",
                    initParams => new SelectSwitchFunctionAssignment("FocusFaderSetup", "FocusFaderPath")));

            // The meter data receiver is started on the FrontPanel meter channel. The meter
            // interval set in the static constructor is already in place.
            initSection.AddLast(
                CreateInitElement(
                    "Meter Data Receiver",
                    initParams => Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.FrontPanel)));

            initSection.AddLast(
                CreateInitElement(
                    "Meter Settings",
                    initParams =>
                        {
                            TempestMeterSettingsFunctions.CreateAssignerFunctions();
                            TempestMeterSettingsControls.CreateAssignerControls();
                        }));

            initSection.AddLast(
                CreateInitElement(
                    "Mouse & Touch Settings Storage",
                    initParams => Singleton<MouseTouchSettingsStorage>.Instance.CreateAssignerFunctions()));

            // Only constructs the Root. Its Load runs further down, after the special functions,
            // automation functions, fader paths and function and control groups have been created.
            initSection.AddLast(
                CreateInitElement(
                    "Build Data Root",
                    initParams => DataRoot = new Root()));

            // Progress markers rise across the sections in run order: 20 and 30 here, 40 at the
            // end of the front panel begin section, and 80 at the start of the mid section.
            initSection.AddLast(CreateInitProgressReporter(20));

            // CreateSpecialFunctions also stores the Keyboard.Visible function in
            // m_keyboardVisibleFn. Until this runs, OnKeyboardVisibleChanged does nothing.
            initSection.AddLast(
                CreateInitElement(
                    "Init Create Special Functions",
                    initParams => CreateSpecialFunctions()));

            initSection.AddLast(
                CreateInitElement(
                    "Console Configuration Import/Export",
                    initParams => new ConfigImportExportInit()));

            initSection.AddLast(
                CreateInitElement(
                    "Create Automation Generic Functions",
                    initParams => AutomationGenericFunctionManager.MakeFunctions()));

            initSection.AddLast(
                CreateInitElement(
                    "MasterSelectedPath",
                    initParams => Singleton<MasterSelectedPath>.Instance.Initialise()));

            initSection.AddLast(
                CreateInitElement(
                    "Master Fader Path",
                    initParams => Singleton<MasterFaderPath>.Instance.Initialise()));

            initSection.AddLast(
                CreateInitElement(
                    "Focus Fader Path",
                    initParams => Singleton<FocusFaderPath>.Instance.Initialise()));

            initSection.AddLast(
                CreateInitElement(
                    "Flip To Fader Manager",
                    initParams => new FlipManager()));

            initSection.AddLast(
                CreateInitElement(
                    "Rack Element Label Functions",
                    initParams => new RackElementLabelFunctions()));

            initSection.AddLast(
                CreateInitElement(
                    "FX Slots Selected Regularity Regular Function",
                    initParams => new SelectedRegularityRegularFunction("FXSlots.SelectedRegular", AssignerRegularity.PerConsole)));

            initSection.AddLast(
                CreateInitElement(
                    "Insert Rack Slot Selected Regularity Regular Function",
                    initParams => new SelectedRegularityRegularFunction("InsertSlots.SelectedRegular", AssignerRegularity.PerConsole)));

            //  create automation scene assigner functions
            //
            initSection.AddLast(
                CreateInitElement(
                    "Automation Scene Fire Functions",
                    initParams => new FireSceneFunctions()));

            //  create assigner function and control groups (this includes the soft key function groups)
            //  !must be called after creating Master and Focus Fader paths etc, since the code creates soft key funcion groups
            //  for these functions!
            //
            initSection.AddLast(
                CreateInitElement(
                    "Function and Control Groups",
                    initParams => FrontPanelGroupCreator.BuildGroups()));

            initSection.AddLast(
                CreateInitElement(
                    "Swap Manager Swap Functions",
                    initParams => Singleton<SwapManager>.Instance.CreateSwapModeFunctions()));

            initSection.AddLast(
                CreateInitElement(
                    "TempLayerVisManager",
                    initParams => Singleton<TemporaryLayerVisibilityManager>.Instance.Initialise(true, true)));

            // Runs after the function and control groups, swap functions and temporary layer
            // visibility manager exist. It comes before the final signal that releases "Create
            // Main Window".
            initSection.AddLast(
                CreateInitElement(
                    "Load Data Root",
                    initParams => DataRoot.Load()));

            initSection.AddLast(
                CreateInitElement(
                    "Status Bar",
                    initParams =>
                    {
                        // The local status bar is set up under the name "FrontPanel Status Bar".
                        // The combiner below refers to that same name at the FrontPanel location,
                        // together with four other locations, under a single "Combined Status"
                        // function.
                        Singleton<StatusBar>.Instance.Initialise("FrontPanel Status Bar", AssignerRegularity.PerConsole, 0);
                        new StatusBarCombiner(new FunctionId("Combined Status", AssignerRegularity.PerConsole),
                                              new NetworkFunctionId("AudioServer Status Bar", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer),
                                              new NetworkFunctionId("FrontPanel Status Bar", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel),
                                              new NetworkFunctionId("ControlSurface Status Bar", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.ControlSurface),
                                              new NetworkFunctionId("Overview Status Bar", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.OverviewScreen),
                                              new NetworkFunctionId("Tablet Bridge Status Bar", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.TabletBridge));
                    }));

            initSection.AddLast(
                CreateInitElement(
                    "StatusBar Reporter",
                    initParams => Singleton<StatusBarMessageReporter>.Instance.Init()));

            initSection.AddLast(
                CreateInitElement(
                    "OverviewZoomModeFunction",
                    initParams => new OverviewZoomModeFunction()));
            initSection.AddLast(CreateInitProgressReporter(30));

            // AddFinal keeps the signal after every other element of this section. The dispatcher
            // thread, blocked at dataRootLoadedEventWait, continues only once it has run.
            initSection.AddFinal(dataRootLoadedEventSignal);
        }

        /// <summary>
        /// Front-panel managers and functions that run after the main begin section and its data
        /// root signal. The section ends by reporting progress 40.
        /// </summary>
        private void AddEntriesToFrontPanelAppNonDispatcherBeginInitSection(InitSection initSection)
        {
            initSection.AddLast(
                CreateInitElement(
                "Fft Analyser Overlay Follow Select Manager",
                initParams => new FftOverlayManager()));
            initSection.AddLast(
                CreateInitElement(
                    "MatrixManager",
                    initParams => new MatrixManager()));

            initSection.AddLast(
                CreateInitElement(
                    "MonitorModeManager",
                    initParams => new MonitorModeManager()));

            initSection.AddLast(
                CreateInitElement(
                    "FocusLockModeManager",
                    initParams => new FocusLockModeManager()));

            initSection.AddLast(
                CreateInitElement(
                    "ScreenBrightnessManager",
                    initParams => new ScreenBrightnessManager()));

            initSection.AddLast(
                CreateInitElement(
                    "StoreAndRecallBrightnessControls",
                    initParams => new StoreAndRecallBrightnessControls()));

            initSection.AddLast(
                CreateInitElement(
                    "LisaMasterSelectedPathListener",
                    initParams => new LisaMasterSelectedPathListener()));

            initSection.AddLast(
                CreateInitElement(
                    "StatusBarTimeFunction",
                    initParams => new StatusBarTimeIsTimeOfDayFunction()));

            initSection.AddLast(
                CreateInitElement(
                    "Create Time Of Day Function",
                    initParams => new TimeOfDayFunction()));

            initSection.AddLast(
                CreateInitElement(
                    "Tile Configuration",
                    initParams => new TileConfig()));

            initSection.AddLast(
                CreateInitElement(
                    "Small Screen Path Selector Assigner",
                    initParams => new SmallScreenPathSelectorAssigner()));
            initSection.AddLast(CreateInitProgressReporter(40));
        }

        /// <summary>
        /// Opens by reporting progress 80. It then attaches the main window's dialog status
        /// handler, finishes project client setup and loads stored values. It ends by starting the
        /// authentication and connection manager services.
        /// </summary>
        private void AddEntriesToNonDispatcherMidInitSection(InitSection initSection)
        {
            initSection.AddLast(CreateInitProgressReporter(80));

            // Subscribes s_mainWindow.ModalDialogDisplayUpdate, so this element needs both the
            // dialog display from the begin section and the main window from the dispatcher
            // thread.
            initSection.AddLast(
                CreateInitElement(
                    "ModalDialogEventHandler",
                    initParams =>
                        {
                            (FrontPanelModalDialogDisplay as DispatcherModalDialogDisplay).DialogStatusChange +=
                                s_mainWindow.ModalDialogDisplayUpdate;
                        }));

            // The project client was created in the begin section. Here it is marked ready for
            // load and, in the next element, given its connectivity command handler.
            initSection.AddLast(
                CreateInitElement(
                    "Project Client Ready For Load",
                    initParams => Singleton<Project>.Instance.SetClientReadyForLoad()));

            initSection.AddLast(
                CreateInitElement(
                    "Project Client Connectivity Command Handler",
                    initParams => Singleton<Project>.Instance.CreateClientConnectivityHandler()));

            // Console storage values are loaded from file before user storage values.
            initSection.AddLast(
                CreateInitElement(
                    "CSGS/USGS Load",
                    initParams =>
                        {
                            ConsoleStorageGenericStorage.LoadValuesFromFile();
                            UserStorageGenericStorage.LoadValuesFromFile();
                        }));

            initSection.AddLast(
                CreateInitElement(
                    "Configure Authentication",
                    initParams => AuthenticationDatabase.Instance.StartAuthenticationService()));

            //  this InitElement must be before OpenAssignerService to prevent
            //  some clients connecting to the assigner server before the connection
            //  manager is around
            //
            initSection.AddLast(
                CreateInitElement(
                    "Configure Connection Manager",
                    initParams =>
                    {
                        // Passes false to StartConnectionService, so switching consoles is not
                        // enabled by this app.
                        var allowSwitchConsoles = false;
                        NetworkConnectionManager.Instance.StartConnectionService(allowSwitchConsoles);
                    }));
        }

        /// <summary>
        /// Both entries are placed relative to named base elements rather than appended. SolraLor
        /// and offline setup services start only after the assigner service is open, and menu lists
        /// update only after the wait for assigner clients.
        /// </summary>
        private void AddEntriesToNonDispatcherEndInitSection(InitSection initSection)
        {
            initSection.AddAfter(
                "OpenAssignerService",
                CreateInitElement(
                    "FrontPanelApp.InitSolraLor",
                    InitSolraLor));

            // With the control surface left out of the clients to wait for when off a console,
            // this update can run without it having connected.
            initSection.AddAfter(
                "WaitForAssignerClientsToConnect",
                CreateInitElement(
                    "Soft Key Update On Clients Connected",
                    initParams => Singleton<MenuListsManager>.Instance.UpdateOnAssignerClientsConnected()));
        }

        /// <summary>
        /// Runs on the dispatcher thread. Keyboard set-up happens before the data root wait, and
        /// the main window is created after it.
        /// </summary>
        private void AddEntriesToDispatcherMainInitSection(InitSection initSection, InitEventWait dataRootLoadedEventWait)
        {
            initSection.AddLast(
                CreateInitElement(
                    "KeyboardInputLanguage",
                    initParameters => new KeyboardInputLanguageFunction(AssignerRegularity.PerConsole, 0, 0)));

            initSection.AddLast(
                CreateInitElement(
                    "KeyboardWindow Init",
                    initParams =>
                    {
                        //  Do Keyboard Init here
                        KeyboardWindow.Init(null);

                        // The handler is attached through a cast of KeyboardWindow.Instance to
                        // UIElement, after KeyboardWindow.Init(null) has created that instance.
                        DependencyPropertyChangedEventHandler isVisibleChanged = OnKeyboardVisibleChanged;
                        ((UIElement)KeyboardWindow.Instance).IsVisibleChanged += isVisibleChanged;
                    }));
            // Blocks here until the non-dispatcher thread raises dataRootLoaded, so the DataRoot
            // used on the next line has been loaded.
            initSection.AddLast(dataRootLoadedEventWait);

            initSection.AddLast(
                CreateInitElement(
                    "Create Main Window",
                    initParams =>
                        {
                            // The window gets its DataContext at construction. ContentRendered
                            // triggers the initial assignments once, and Closing decides whether
                            // the window may close.
                            s_mainWindow = new MainWindow() { DataContext = DataRoot };
                            s_mainWindow.ContentRendered += ContentRenderedEventHandler;
                            s_mainWindow.Closing += MainWindowClosing;

                            // On a console the size is left to the window itself. Off a console
                            // the client area is 1280 by 1024 plus borders, and the maximum is set
                            // to the same values so the window cannot grow past it.
                            if (!ProcessUtil.IsOnAConsole)
                            {
                                var width = ScreenUtils.GetWidthWithBorders(1280);
                                var height = ScreenUtils.GetHeightWithBorders(1024);

                                s_mainWindow.Height = height;
                                s_mainWindow.Width = width;
                                s_mainWindow.MaxHeight = height;
                                s_mainWindow.MaxWidth = width;
                            }
                            
                            // The window becomes the application's main window only after its size
                            // and handlers are set.
                            App.MainWindow = s_mainWindow;
                        }));
        }

        /// <summary>
        /// Unsubscribes first, so the initial assignments run only on the first ContentRendered
        /// even if the event fires again. Front panel assignments come before channel strip
        /// assignments, and the App hook runs last. The hook is skipped if Application.Current is
        /// not an App.
        /// </summary>
        private static void ContentRenderedEventHandler(object sender, EventArgs e)
        {
            s_mainWindow.ContentRendered -= ContentRenderedEventHandler;

            FrontPanelInitialAssignments.MakeInitialAssignments();
            ChannelStripsInitialAssignments.MakeInitialAssignments();
            (Application.Current as App)?.OnMakeInitialAssignments();
         }

        /// <summary>
        /// Three cases. On a console, closing is always cancelled. Off a console and started by the
        /// system start sequencer, an exit request goes to the sequencer and the close is
        /// cancelled. Off a console and started any other way, the close goes ahead.
        /// </summary>
        private static void MainWindowClosing(object sender, CancelEventArgs e)
        {
            // If on console we cancel and do not close
            if (ProcessUtil.IsOnAConsole)
            {
                e.Cancel = true;

            }
            else
            {
                // If we were started by the SSS then we request that exit occurs through the SSS. If
                // not found we exit normally.
                if (SystemStartSequencerClient.IsStartedUsingSss)
                {
                    SystemStartSequencerClient.Instance.RequestExit();

                    // Nothing needs to be done if the SSS isn't present, exit will continue as normal.
                    // Otherwise we note that we've handled the cancel state appropriately.
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Attached to DialogOpening in the "Modal Dialog Client" element. It reads s_mainWindow
        /// directly, so it relies on the main window having been created.
        /// </summary>
        private static void ModalDialogCtrlOnDialogOpening(object sender, EventArgs eventArgs)
        {
            //  cancel any open keyboard since it will be in the way of the dialog
            //
            KeyboardWindow.CancelAnyOpenKeyboard();

            //  if there's a status message window open, close it to make
            //  sure the cancel button is accessible
            //
            if (s_mainWindow.StatusMessageListWindow.IsVisible)
            {
                s_mainWindow.StatusMessageListWindow.Hide();
            }
        }

        /// <summary>
        /// Forwards hardware monitor messages unchanged to the static StatusBar.SendMessage.
        /// </summary>
        private static void DisplayStatusMessagesOnStatusBar(object sender, MsgEventArgs messsage)
        {
            StatusBar.SendMessage(messsage);
        }

        /// <summary>
        /// Creates assigner functions that are not tied to any one manager. Only the
        /// Keyboard.Visible function is kept in a field.
        /// </summary>
        private void CreateSpecialFunctions()
        {
            // The FollowChannel and QueryFollowChannel switches use different constructor
            // overloads, with the regularity and numbers in a different order, so the arguments
            // must match the overload being called.
            new StoredSwitchFunction(
                "FollowChannel",
                0,
                AssignerRegularity.PerConsole,
                0,
                "FC",
                true);
            // FollowDetail is built over the FollowChannel switch, with the short names "FD" and
            // "Follow Detail".
            new InvertSwitch("FollowChannel", AssignerRegularity.PerConsole, 0, 0, "FollowDetail", new[] { "FD", "Follow Detail" }, true);

            new StoredSwitchFunction(
                "QueryFollowChannel",
                AssignerRegularity.PerConsole,
                0,
                0,
                new[] { "QFC", "QueryFollowChannel" },
                true);

            new SelectionFunction("FXPopup.Visible", 0, AssignerRegularity.PerConsole, 0, false, false, LedColourType.NotSet, true);
            new SelectionFunction("Matrix.Visible", 0, AssignerRegularity.PerConsole, 0, false, false, LedColourType.NotSet, true);
            new SelectionFunction("DynSetupCompOnly", 0, AssignerRegularity.PerConsole, 0);
            new SelectionFunction("DynSetupGateOnly", 0, AssignerRegularity.PerConsole, 0);
            new SelectionFunction("MeterExpanded", 0, AssignerRegularity.PerConsole, 0, false, true, LedColourType.NotSet);

            new ZeroFunction();
            new ZeroIntListFunction();

            // Builds one selection group of four named switches: SelectNone, SelectOverview,
            // SelectAutomation and SelectEffects. Only SelectNone is given the trailing true
            // argument.
            var switchGroup = new NamedSwitchSelectionGroup(NamedSwitchSelectionGroup.FunctionStorageType.None, true);
            switchGroup.AddSelectionFunction("SelectNone", AssignerRegularity.PerConsole, 0, 0, new[] { "NO" }, true);
            switchGroup.AddSelectionFunction("SelectOverview", AssignerRegularity.PerConsole, 0, 0, new[] { "OV", "External Screen: Overview" });
            switchGroup.AddSelectionFunction("SelectAutomation", AssignerRegularity.PerConsole, 0, 0, new[] { "AT", "External Screen: Automation" });
            switchGroup.AddSelectionFunction("SelectEffects", AssignerRegularity.PerConsole, 0, 0, new[] { "FX" });

            m_keyboardVisibleFn = new SelectionFunction("Keyboard.Visible", 0, AssignerRegularity.PerConsole, 0);

            // Both switches follow the AudioServer's SampleRate function. Each lists a single rate
            // and maps that rate to LedValueEventArgs.On: 48000 here, 96000 in the next one.
            new EnumToSwitch<SampleRate>(new NetworkFunctionId("SampleRate", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer), 
                "Rate48000EnumToSwitch", null, new List<SampleRate>{SampleRate.Rate48000},
                new Dictionary<SampleRate, LedValueEventArgs> { { SampleRate.Rate48000, LedValueEventArgs.On } });

            new EnumToSwitch<SampleRate>(new NetworkFunctionId("SampleRate", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer), 
                "Rate96000EnumToSwitch", null, new List<SampleRate>{SampleRate.Rate96000},
                new Dictionary<SampleRate, LedValueEventArgs> { { SampleRate.Rate96000, LedValueEventArgs.On } });
        }

        /// <summary>
        /// Runs just after "OpenAssignerService" in the non-dispatcher end section.
        /// </summary>
        private void InitSolraLor(InitParameters parameters)
        {
            // Two separate ServicesInit types are constructed, the SolraLor one from the using
            // directives and the Dante offline-setup one.
            new ServicesInit();

            new TempestDante.IODevice.OfflineSetup.NetworkUIClient.ServicesInit();
        }

        /// <summary>
        /// Reads KeyboardWindow.Instance.IsVisible rather than the event arguments, and does
        /// nothing until CreateSpecialFunctions has set the field.
        /// </summary>
        private void OnKeyboardVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (m_keyboardVisibleFn != null)
            {
                m_keyboardVisibleFn.Selected = KeyboardWindow.Instance.IsVisible;
            }
        }

        /// <summary>
        /// Inserted just before "DetectNetworkAdapters" in the TempestApp begin section, so the
        /// host name utilities are ready before adapter detection and the main network steps.
        /// </summary>
        private void InitialiseHostNameUtils(InitParameters parameters)
        {
            Singleton<HostNameUtils>.Instance.Initialise();
        }
    }
}
