/*
 * Starts and wires up the overview screen as a WPF application. OverviewScreenApp sets init
 * parameters, then adds named steps to the init sections it gets from its base class. Those steps
 * create the status bar, meter receiver, project client, data root and main window. The static
 * mainWindow and the DataRoot property carry state between steps, so DataRoot must be built before
 * it is loaded or used for assignments, and the window must exist before its data context is set
 * or it is shown. OverviewAssigner is the networked assigner returned by CreateAssigner, and
 * OverviewClientInit configures the project client.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using PRIRORA.AssignerLib;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.ModalDialogLib;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.AssignerNetworked;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.MultiTouchDrivers;
using PRIRORA.GUIUtils.Images;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.ViewModel.ConsoleConfig;
using PRIRORA.Severity;
using PRIRORA.NetworkUtils;
using PRIRORA.ProjectLib;
using PRIRORA.StatusBarLib;
using PRIRORA.TalbeVik;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.RalneRen.Platform;
using PRIRORA.TempestAppInit;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using System.Windows;
using PRIRORA.AssignerLatencyManagerLib;

namespace OverviewScreen
{
    internal sealed class OverviewScreenApp : TempestWpfApp
    {
        /// <summary>
        /// Static so the static handlers OnDialogStatusChange and OnMainWindowClosing can reach it;
        /// it stays null until the CreateMainWindow step runs, and ShowAppWindow, ApplyDataContext
        /// and the dialog handler all dereference it.
        /// </summary>
        private static PackageCollectionDriveConverter mainWindow;
        /// <summary>
        /// A static constructor runs once, before the first instance or static member is used, so
        /// the meter interval is set before any init step runs.
        /// </summary>
        static OverviewScreenApp()
        {
            //Set meter speed to 25 updates per second
            MeterSettings.MeterUpdateMs = 40;
        }

        public OverviewScreenApp()
        {
        }

        /// <summary>
        /// Null until the "Build Data Root" step; later steps and ApplyDataContext read it, so they
        /// must run after that step.
        /// </summary>
        public ContextTableDriveConverter DataRoot { get; private set; }

        #region Initialisation

        protected override void ConfigureInitParameters()
        {
            // The base parameters are added first, then the overview-specific entries below.
            base.ConfigureInitParameters();

            InitParameters.AddParameter("AddWpfInitSections.IsAssignerServer", true);
            InitParameters.AddParameter("AddWpfInitSections.HasTelnetAccessControl", true);
            InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "OverviewScreen");
            InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2323);
            InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", false);

            InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", PRIRORA.NetworkUtils.Platform.DetectionScope.LanOnly);
            InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.LiveOverviewScreen);
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.OverviewScreen");
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", true);

            const long maximumMemoryUse = 2899102924L;
            // Worked values: 2899102924 × 1.10 gives about 3189013216.4, and the cast to long
            // truncates this to 3189013216.
            const long highMemoryUse = (long)(maximumMemoryUse * 1.10);
            // 3189013216 × 0.85 = 2710661233.6, truncated to 2710661233. All three values are
            // compile-time constants.
            const long normalMemoryUse = (long)(highMemoryUse * 0.85);
            InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", maximumMemoryUse);
            InitParameters.AddParameter("GarbageTest.HighMemoryUse", highMemoryUse);
            InitParameters.AddParameter("GarbageTest.NormalMemoryUse", normalMemoryUse);

            InitParameters.AddParameter("InitRalneRen.RalneRenInitFlags", 
                RalneRenInitFlags.SettingsViewer | RalneRenInitFlags.PathNumMapViewer | RalneRenInitFlags.HardwareConfigurationStoreSlave | RalneRenInitFlags.ConnectivityModeViewer);
        }

        protected override void ConfigureInitOrder()
        {
            // Each helper below appends its elements to the section returned by the matching
            // GetWpfApp…Section call.
            base.ConfigureInitOrder();

            AddBeginInitElements(GetWpfAppBeginInitSection());

            AddDispatcherBeginInitElements(GetWpfAppDispatcherBeginInitSection());

            AddNonDispatcherBeginInitElements(GetWpfAppNonDispatcherBeginInitSection());

            AddNonDispatcherMiddleInitElements(GetWpfAppNonDispatcherMiddleInitSection());

            AddDispatcherMainInitElements(GetWpfAppDispatcherMainInitSection());
        }

        protected override void ConfigureNetworkGroupSettings(InitParameters parameters)
        {
            // The Rcu is made the master both for audio-server endpoints and for surface IDs.
            // The assigner view models take their surface ID from the shared provider.
            NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.LiveAudioServer, NetworkComponentType.LiveFrontPanel);
            NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.LiveFrontPanel);
            AssignerControlViewModel.SetSurfaceIdProvider(Singleton<SurfaceIdProvider>.Instance);
        }

        /// <summary>
        /// The new assigner's constructor reads both dictionary sizes from the ini file and opens
        /// its client connections.
        /// </summary>
        protected override Assigner CreateAssigner(InitParameters parameters)
        {
            return new OverviewAssigner();
        }

        private void AddBeginInitElements(InitSection section)
        {
            section.AddLast(CreateInitElement("ScreenConfiguration",
                element => {
                    // The instance is not stored, so only the constructor's side effects matter.
                    // The same holds for MultiTouchHandler, GenericStorageProjectItemDictionary
                    // and the group builder below.
                    new ScreenConfiguration("ScreenConfiguration.xml");
                }));
        }

        private void AddDispatcherBeginInitElements(InitSection section)
        {
            section.AddLast(CreateInitElement("Bitmap Image Cache",
                element =>
                {
                    BitmapImageCache.AddImagesFromSubDirs(BitmapImageCache.ImageCategory.Uncategorised, 0);
                }));
        }

        private void AddNonDispatcherBeginInitElements(InitSection section)
        {
            section.AddLast(CreateInitElement(
                "Status Bar",
                element =>
                {
                    // Added first in this section, so the status bar is initialised before the
                    // steps after it run.
                    Singleton<StatusBar>.Instance.Initialise(
                        "Overview Status Bar",
                        AssignerRegularity.PerConsole,
                        0);
                }));

            section.AddLast(CreateInitElement(
                "Multi-Touch Handler",
                element => { new MultiTouchHandler(false); }));

            section.AddLast(CreateInitElement(
                "Meter Data Receiver",
                element => { Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.Overview); }));

            section.AddLast(CreateInitElement(
                "Meter Settings Controls",
                element => TempestMeterSettingsControls.CreateAssignerControls()));

            section.AddLast(CreateInitElement(
                "Console Config Manager Client",
                element => { Singleton<ConsoleConfigManagerClient>.Instance.Initialise(); }));

            // Must stay ahead of "Generic Storage Project Items", which reads
            // Singleton<Project>.Instance.Client; InitLocalProjectClient is where InitClient is
            // called.
            section.AddLast(CreateInitElement(
                "Local Project Client",
                InitLocalProjectClient));

            section.AddLast(CreateInitElement(
                "Generic Storage Project Items",
                element =>
                {
                    new GenericStorageProjectItemDictionary(Singleton<Project>.Instance.Client, null);
                }));

            section.AddLast(CreateInitElement("LayerManager", element =>
            {
                // The flags are assigned before SetupTileLayers is called on the singleton.
                LayerManager.Flags = LayerManagerFlags.CreateInputLayer
                    | LayerManagerFlags.CreateOutputLayers
                    | LayerManagerFlags.CreateTileLayers
                    | LayerManagerFlags.CreateOverviewLayerNoPadding
                    | LayerManagerFlags.CreateLayerMetadataFunction;
                Singleton<LayerManager>.Instance.SetupTileLayers();
            }));

            section.AddLast(CreateInitElement(
                "Create Functions",
                element =>
                {
                    BankNameFunction.Create("OverviewNoPadding", 41, true);
                    new SelectionFunction("OverviewMeterExpanded",
                        0,
                        AssignerRegularity.PerConsole,
                        0);
                }));

            // Progress markers at 20 and 40 bracket the data-root and assignment steps.
            section.AddLast(CreateInitProgressReporter(20));

            // Build, then load, then group building, then initial assignments. LoadDataRoot and
            // MakeInitialAssignments dereference DataRoot, which is null until BuildDataRoot runs.
            section.AddLast(CreateInitElement(
                               "Build Data Root", BuildDataRoot));

            section.AddLast(CreateInitElement(
                "Load Data Root", LoadDataRoot));

            section.AddLast(CreateInitElement(
                "Function and Control Groups",
                element => { new IconLoaderDriveConverter().BuildGroups(); }));

            section.AddLast(CreateInitElement(
                "Make Initial Assignments", MakeInitialAssignments));
            section.AddLast(CreateInitProgressReporter(40));
        }

        private void AddNonDispatcherMiddleInitElements(InitSection section)
        {
            section.AddLast(CreateInitElement(
                "Set DataContext",
                SetDataContext));

            section.AddLast(CreateInitElement(
                "Set Project Client Ready For Load",
                element => Singleton<Project>.Instance.SetClientReadyForLoad()));

            section.AddLast(CreateInitElement(
                "Project Client Connectivity Command Handler",
                element => Singleton<Project>.Instance.CreateClientConnectivityHandler()));
        }

        private void AddDispatcherMainInitElements(InitSection section)
        {
            section.AddLast(CreateInitElement(
                "Create Overview Window",
                CreateMainWindow));

            section.AddLast(CreateInitElement(
                "Overview Modal Dialog Display",
                element =>
                {
                    // The handler is attached before DialogClient.CreateClient receives the
                    // displayer, so it is in place before the client has the displayer.
                    var displayer = new OverviewDialogDisplay();
                    displayer.DialogStatusChange += OnDialogStatusChange;
                    DialogClient.CreateClient(ComponentType.OverviewScreen, displayer);
                }));

            section.AddLast(CreateInitElement(
                "Console Config Manager",
                element => { Singleton<ConsoleConfigManagerClient>.Instance.Initialise(); }));
        }
        #endregion

        protected override void ShowAppWindow(InitParameters parameters)
        {
            // Relies on CreateMainWindow having run; with mainWindow still null this call would
            // throw.
            mainWindow.BatchBuildTeltanex();
        }

        private static void OnDialogStatusChange(DisplayData displayData)
        {
            // Queued on the application dispatcher rather than set directly, because WPF element
            // properties may only be changed on the UI thread. A non-null displayData (a dialog
            // shown) makes the window ignore hit testing; null restores it.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => 
                { mainWindow.IsHitTestVisible = displayData == null; }));
        }

        private static void OnMainWindowClosing(object sender, CancelEventArgs e)
        {
            // Three outcomes: on a console the close is always cancelled; otherwise, when started
            // by the start sequencer, an exit is requested from it and the close is cancelled; in
            // any other case the window closes.
            if (ProcessUtil.IsOnAConsole)
            {
                // Only allowed to manually close the app in a command prompt window (DEV mode).
                e.Cancel = true;
                return;
            }

            if (SystemStartSequencerClient.IsStartedUsingSss)
            {
                SystemStartSequencerClient.Instance.RequestExit();

                // Cancel all other window close requests.
                e.Cancel = true;
            }
        }

        private void InitLocalProjectClient(InitParameters parameters)
        {
            Singleton<Project>.Instance.InitClient(new OverviewClientInit());
            // Stores the client created by InitClient in ProjectClient.
            ProjectClient = Singleton<Project>.Instance.Client;
        }

        private void BuildDataRoot(InitParameters parameters)
        {
            DataRoot = new ContextTableDriveConverter();
        }

        private void LoadDataRoot(InitParameters parameters)
        {
            DataRoot.Load();
        }

        private void MakeInitialAssignments(InitParameters parameters)
        {
            // The lambda calls MakeInitialAssignments on each IMakesInitialAssignments item that
            // the data root's tree action visits.
            DataRoot.PerformTreeAction<IMakesInitialAssignments>(maker => maker.MakeInitialAssignments());
        }

        private void SetDataContext(InitParameters parameters)
        {
            // Need to do this async so that mainWindow is created first, otherwise the
            // handlers setup in mainWindow.DataContextChanged won't be run
            App.Dispatcher.BeginInvoke(new Action(ApplyDataContext), new object[]{});
        }

        private void ApplyDataContext()
        {
            // Runs on the dispatcher after the queued window creation, so mainWindow is set when
            // this executes.
            mainWindow.DataContext = DataRoot;
        }

        private void CreateMainWindow(InitParameters parameters)
        {
            mainWindow = new PackageCollectionDriveConverter();

            // Hooked before the window becomes App.MainWindow, so every close request goes through
            // OnMainWindowClosing.
            mainWindow.Closing += OnMainWindowClosing;

            App.MainWindow = mainWindow;
        }
    }

    /// <summary>
    /// A connected assigner for the overview screen. A latency manager is passed only when the
    /// process is on a console or pretending to be; otherwise null is passed. Dictionary sizes are
    /// read from the ini file at construction.
    /// </summary>
    public class OverviewAssigner : ConnectedAssigner, IReportsAssignerDictionarySizes
    {
        private readonly AssignerDictionarySizeManager dictionarySizeManager;

        public OverviewAssigner()
            : base(ServerLocation.OverviewScreen,
                   ComponentType.OverviewScreen,
                   Singleton<HostNetworkInfo>.Instance,
                   AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(),
                   AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(),
                   ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole
                       ? new PRIRORA.AssignerLatencyManagerLib.AssignerLatencyManager(AssignerLatencyMode.Normal)
                       : null,
                   true, false, true,
                   new[]
                       {
                           new ClientCreationInfo
                               {
                                   // The assigner connects as a client to the audio server on
                                   // another host and to the Rcu on this host.
                                   ServerLocation = ServerLocation.AudioServer,
                                   ServerNetworkComponentType = NetworkComponentType.LiveAudioServer
                               }, 
                           new ClientCreationInfo
                               {
                                   ServerLocation = ServerLocation.FrontPanel,
                                   ServerNetworkComponentType = NetworkComponentType.LiveFrontPanel
                               }
                       })
        {
            // The size manager is given this assigner, which implements
            // IReportsAssignerDictionarySizes through the two methods below.
            dictionarySizeManager = new AssignerDictionarySizeManager(this);

            // Use the status bar as the AssignerControl message display.
            AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());

            // Every assigner status message is forwarded unchanged to the status bar by
            // OnAssignerStatus.
            AssignerStatusEvent += OnAssignerStatus;
        }

        private static void OnAssignerStatus(object sender, MsgEventArgs e)
        {
            StatusBar.SendMessage(e);
        }

        public int GetControlDictionarySize()
        {
            // Reads the count through this object's IAssignerInternals interface; the
            // function-size method below does the same.
            return ((IAssignerInternals)this).GetControlDictionarySize();
        }

        public int GetFunctionDictionarySize()
        {
            return ((IAssignerInternals)this).GetFunctionDictionarySize();
        }
    }

    class OverviewClientInit : ClientInit
    {
        /// <summary>
        /// Registers the project client as the overview screen component, located outside the
        /// server app.
        /// </summary>
        public OverviewClientInit() : base(ComponentType.OverviewScreen, ClientLocation.OutsideServerApp)
        {
        }
        
        /// <summary>
        /// Expression-bodied, so each read returns a fresh list holding only "Misc".
        /// </summary>
        public override List<string> LoadOrderList => new List<string> { "Misc" };

        public override void DoLateInitTasks(Client client)
        {
            // The client argument is not used; the handler is attached through the project
            // singleton's Client instead.
            Singleton<Project>.Instance.Client.CommandModeChanged += 
                PRIRORA.FrontPanel.Shared.Helper.ProjectCommandModeHandler.OnCommandModeChanged;
        }
    }
}
