/*
 * Configures and starts the overview screen WPF application: it sets init parameters, registers
 * named init steps into ordered sections, creates the assigner and builds the main window. The
 * steps share two pieces of state. The data root is built, loaded and given its initial
 * assignments, and it is later set as the window's data context on the dispatcher. The static
 * window field is set by the window-creation step and is then read by the show, dialog and
 * data-context callbacks. Because steps in a section run in the order they are added, later steps
 * rely on objects made by earlier ones.
 */
using System;
using System.ComponentModel;
using System.Windows;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GUIUtils.Images;
using PRIRORA.ModalDialogLib;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.MultiTouchDrivers;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.ProjectLib;
using PRIRORA.StatusBarLib;
using PRIRORA.RalneRen.Platform;
using PRIRORA.TalbeVik;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.TempestAppInit;
using PRIRORA.TempestUtils;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.ConsoleConfig;

namespace OverviewScreen
{
    sealed class LineTableActivityQueue : TempestWpfApp
    {
        /// <summary>
        /// Null until the "Create Overview Window" step runs; ShowAppWindow, SaveEditor and
        /// TestMemory all dereference it, so they must not run before that step.
        /// </summary>
        static MenuInfoActivityQueue timerMap;
        BookmarkStreamActivityQueue firstUserData;

        /// <summary>
        /// Runs once before any instance exists; 40 ms between meter updates gives 25 updates per
        /// second.
        /// </summary>
        static LineTableActivityQueue()
            => MeterSettings.MeterUpdateMs = 40;

        public LineTableActivityQueue()
        {
        }

        /// <summary>
        /// Only the "Build Data Root" step sets this; until then it is null.
        /// </summary>
        public BookmarkStreamActivityQueue DataRoot
        {
            get => firstUserData;
            private set => firstUserData = value;
        }

        protected override void ConfigureInitParameters()
        {
            // The base parameters are added before the app-specific ones below.
            base.ConfigureInitParameters();

            InitParameters.AddParameter(
                "AddWpfInitSections.IsAssignerServer",
                true);
            InitParameters.AddParameter(
                "AddWpfInitSections.HasTelnetAccessControl",
                true);
            InitParameters.AddParameter(
                "InitTelnetAndSeverity.Prompt",
                "OverviewScreen");
            InitParameters.AddParameter(
                "InitTelnetAndSeverity.TelnetPort",
                2323);
            InitParameters.AddParameter(
                "InitTelnetAndSeverity.ReadFromConsole",
                false);
            // Passes the enum's zero value as the detection scope.
            InitParameters.AddParameter(
                "DetectNetworkAdapters.DetectionScope",
                default(DetectionScope));
            InitParameters.AddParameter(
                "StartNetworkDatabaseDiscovery.NetworkComponentType",
                NetworkComponentType.ConnectedSurface);
            InitParameters.AddParameter(
                "RegisterWithSystemStartSequencer.AppName",
                "CLive.OverviewScreen");
            InitParameters.AddParameter(
                "RegisterWithSystemStartSequencer.HasGui",
                true);

            // 0xA0000000 is 2,684,354,560 bytes; the high mark is 90% of it (2,415,919,104) and
            // the normal mark is 85% of the high mark, 2,053,531,238.4, which the long cast
            // truncates to 2,053,531,238.
            var maximumMemoryUse = 0xA0000000uL;
            var highMemoryUse = (long)(maximumMemoryUse * 0.9);
            var normalMemoryUse = (long)(highMemoryUse * 0.85);

            InitParameters.AddParameter(
                "GarbageTest.MaximumMemoryUse",
                (long)maximumMemoryUse);
            InitParameters.AddParameter(
                "GarbageTest.HighMemoryUse",
                (long)highMemoryUse);
            InitParameters.AddParameter(
                "GarbageTest.NormalMemoryUse",
                (long)normalMemoryUse);
            InitParameters.AddParameter(
                "InitRalneRen.RalneRenInitFlags",
                RalneRenInitFlags.CrashHandler
                    | RalneRenInitFlags.Kernel32Dll
                    | RalneRenInitFlags.Misc
                    | RalneRenInitFlags.SystemResources);
        }

        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();

            // Each helper appends its steps to one base section, so the order of AddLast calls
            // inside a helper is the order the steps run.
            PrintCommand(GetWpfAppBeginInitSection());
            SplitPackage(GetWpfAppDispatcherBeginInitSection());
            SearchConnection(GetWpfAppNonDispatcherBeginInitSection());
            ConnectFunction(GetWpfAppNonDispatcherMiddleInitSection());
            ToggleControl(GetWpfAppDispatcherMainInitSection());
        }

        protected override void ConfigureNetworkGroupSettings(InitParameters parameters)
        {
            // Registers the overview screen and key pruner component types as endpoint masters
            // with the connection manager.
            NetworkConnectionManager.Instance.SetEndpointMaster(
                NetworkComponentType.NetworkOverviewScreen,
                NetworkComponentType.KeyPruner);

            // In our network group, all Overview Screens should use the same surfaceId.
            NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.KeyPruner);

            // Assigner control view models get their surface id from the shared provider
            // singleton.
            AssignerControlViewModel.SetSurfaceIdProvider(Singleton<SurfaceIdProvider>.Instance);
        }

        /// <summary>
        /// A new assigner is built on each call, and the base uses what it returns.
        /// </summary>
        protected override Assigner CreateAssigner(InitParameters parameters)
            => new AssemblyListActivityQueue();

        void PrintCommand(InitSection queryHeader)
        {
            // The configuration object is constructed from the XML file and not kept here.
            queryHeader.AddLast(CreateInitElement("ScreenConfiguration", _ => { new PRIRORA.ScreenConfigurationLib.ScreenConfiguration("ScreenConfiguration.xml"); }));
        }

        void SplitPackage(InitSection queryHeader)
        {
            queryHeader.AddLast(CreateInitElement("Bitmap Image Cache", _ =>
            {
                BitmapImageCache.AddImagesFromSubDirs(BitmapImageCache.ImageCategory.All, 0);
            }));
        }

        void SearchConnection(InitSection queryHeader)
        {
            queryHeader.AddLast(CreateInitElement("Status Bar", _ =>
            {
                Singleton<StatusBar>.Instance.Initialise("Overview Status Bar", AssignerRegularity.Medium, 0);
            }));

            queryHeader.AddLast(CreateInitElement("Multi-Touch Handler", _ =>
            {
                new MultiTouchHandler(false);
            }));

            queryHeader.AddLast(CreateInitElement("Meter Data Receiver", _ =>
            {
                Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.Ovni);
            }));

            queryHeader.AddLast(CreateInitElement("Meter Settings Controls", _ =>
            {
                TempestMeterSettingsControls.CreateAssignerControls();
            }));

            queryHeader.AddLast(CreateInitElement("Console Config Manager Client", _ =>
            {
                Singleton<ConsoleConfigManagerClient>.Instance.Initialise();
            }));

            // Must stay ahead of "Generic Storage Project Items", which reads the project client
            // that OrderDevice initialises.
            queryHeader.AddLast(CreateInitElement("Local Project Client", OrderDevice));

            queryHeader.AddLast(CreateInitElement("Generic Storage Project Items", _ =>
            {
                new GenericStorageProjectItemDictionary(Singleton<Project>.Instance.Client, null);
            }));

            // Sets the layer manager flags by combining them, replacing any earlier value.
            queryHeader.AddLast(CreateInitElement("LayerManager", _ =>
            {
                LayerManager.Flags = LayerManagerFlags.ModalDialogSuppressesContent
                    | LayerManagerFlags.SpecificModalDialogClosed
                    | LayerManagerFlags.OverlaySuppressesContents
                    | LayerManagerFlags.RestartCleanShutdownSuppressesEventsTcn;
            }));

            queryHeader.AddLast(CreateInitElement("Create Functions", function =>
            {
                BankNameFunction.Create(
                    "OverviewNoPadding",
                    41,
                    displayOneBankIfImageNotDefined: true);

                var selectionFunction = new SelectionFunction(
                    "OverviewMeterExpanded",
                    0,
                    AssignerRegularity.Medium,
                    0);
            }));

            queryHeader.AddLast(CreateInitProgressReporter(20));

            // The next three steps depend on this one: ProcessSymbol and IncreaseStream
            // dereference DataRoot and would throw if moved before it.
            queryHeader.AddLast(CreateInitElement("Build Data Root", ResolveTreeNode));

            queryHeader.AddLast(CreateInitElement("Load Data Root", ProcessSymbol));

            queryHeader.AddLast(CreateInitElement("Function and Control Groups", _ =>
            {
                new PluginActivityQueue().BuildGroups();
            }));

            // Initial assignments run only after the data root is loaded and the function and
            // control groups are built.
            queryHeader.AddLast(CreateInitElement("Make Initial Assignments", IncreaseStream));

            queryHeader.AddLast(CreateInitProgressReporter(40));
        }

        void ConnectFunction(InitSection queryHeader)
        {
            // Only queues the data-context assignment; the actual set happens later on the
            // dispatcher.
            queryHeader.AddLast(CreateInitElement("Set DataContext", RegisterOutline));
            queryHeader.AddLast(CreateInitElement("Set Project Client Ready For Load", _ =>
            {
                Singleton<Project>.Instance.SetClientReadyForLoad();
            }));
            queryHeader.AddLast(CreateInitElement("Project Client Connectivity Command Handler", _ =>
            {
                Singleton<Project>.Instance.CreateClientConnectivityHandler();
            }));
        }

        void ToggleControl(InitSection queryHeader)
        {
            // Creates the window first in the dispatcher main section, so the dialog step below
            // runs after timerMap exists.
            queryHeader.AddLast(CreateInitElement("Create Overview Window", ReduceWindow));

            queryHeader.AddLast(CreateInitElement(
                "Overview Modal Dialog Display",
                _ =>
                {
                    var overviewModalDialogDisplay = new DeploymentContextActivityQueue();

                    DialogClient.CreateClient(ComponentType.LiveRack, overviewModalDialogDisplay);
                    // Every dialog status change goes to SaveEditor, which toggles whether the
                    // window accepts input.
                    overviewModalDialogDisplay.DialogStatusChange += SaveEditor;
                }));

            queryHeader.AddLast(CreateInitElement("Console Config Manager", _ =>
            {
                Singleton<ConsoleConfigManagerClient>.Instance.Initialise();
            }));
        }

        /// <summary>
        /// Requires the window-creation step to have run, because timerMap is null before it.
        /// </summary>
        protected override void ShowAppWindow(InitParameters parameters)
            => timerMap.FindBookmark();

        /// <summary>
        /// A non-null dialog makes the window ignore hit tests, and a null one restores them;
        /// BeginInvoke queues the change on the UI dispatcher, where WPF properties must be set.
        /// </summary>
        static void SaveEditor(DisplayData queryHeader)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => { timerMap.IsHitTestVisible = queryHeader == null; }));
        }

        /// <summary>
        /// Handles the main window's Closing event: it always blocks closing on a console, and
        /// under the start sequencer it turns the close into an exit request. Otherwise the window
        /// closes normally.
        /// </summary>
        private static void FindContext(object queryHeader, CancelEventArgs currentKeywords)
        {
            // don't allow closing if running on a console
            if (ProcessUtil.IsOnAConsole)
            {
                currentKeywords.Cancel = true;
                // Returning here means a console instance never sends an exit request to the
                // sequencer.
                return;
            }

            // only Quit from the SSS if running from SSS
            if (SystemStartSequencerClient.IsStartedUsingSss)
            {
                SystemStartSequencerClient.Instance.RequestExit();
                // The close is cancelled because shutdown goes through the sequencer's exit
                // request, not this window.
                currentKeywords.Cancel = true;
            }
        }

        /// <summary>
        /// The project client must be initialised before it is read back into ProjectClient.
        /// </summary>
        void OrderDevice(InitParameters queryHeader)
        {
            Singleton<Project>.Instance.InitClient(new TemplateContextActivityQueue());
            ProjectClient = Singleton<Project>.Instance.Client;
        }

        void ResolveTreeNode(InitParameters queryHeader)
            => DataRoot = new BookmarkStreamActivityQueue();

        void ProcessSymbol(InitParameters queryHeader)
            => DataRoot.Load();

        /// <summary>
        /// Invokes MakeInitialAssignments through the data root's tree action for the
        /// IMakesInitialAssignments type.
        /// </summary>
        void IncreaseStream(InitParameters queryHeader)
            => DataRoot.PerformTreeAction<IMakesInitialAssignments>(group => group.MakeInitialAssignments());

        void RegisterOutline(InitParameters queryHeader)
        {
            // BeginInvoke returns at once, so this step finishes before TestMemory runs on the
            // dispatcher.
            App.Dispatcher.BeginInvoke(new Action(TestMemory));
        }

        void TestMemory()
        {
            // Assumes both timerMap and DataRoot exist when the queued call runs.
            timerMap.DataContext = DataRoot;
        }

        void ReduceWindow(InitParameters queryHeader)
        {
            timerMap = new MenuInfoActivityQueue();

            // Hooks the close policy before the window becomes the application's main window.
            timerMap.Closing += FindContext;
            App.MainWindow = timerMap;
        }
    }
}
