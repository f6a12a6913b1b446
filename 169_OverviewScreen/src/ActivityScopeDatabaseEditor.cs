/*
 * Configures and starts the overview screen application on top of PriroraWpfApp. It first adds
 * this app's init parameters, then appends named init elements to four init sections obtained from
 * the base. The non-dispatcher steps build and load the data root, build the function and control
 * groups, and make the initial assignments. A later step queues the data root as the window's
 * DataContext, and the dispatcher steps create the window and hook up the modal dialog display.
 * The static window field is shared by the show, closing and dialog-status handlers, so each of
 * them relies on the window-creating step having already run.
 */
using System;
using System.ComponentModel;
using System.Windows;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GUIUtils.Images;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.ModalDialogLib;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.MultiTouchDrivers;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.NetworkUtils;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.RalneRen;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.TalbeVik;
using PRIRORA.StatusBarLib;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.ConsoleConfig;

namespace OverviewScreen
{
    internal sealed class ActivityScopeDatabaseEditor : PriroraWpfApp
    {
        private static ImageStreamDatabaseEditor window;

        /// <summary>
        /// Runs once, before the first instance is created or any static member is used, so the 40
        /// meter update interval is in place before any init element runs.
        /// </summary>
        static ActivityScopeDatabaseEditor()
        {
            MeterSettings.METER_UPDATE_MS = 40d;
        }

        #region Properties

        /// <summary>
        /// Stays null until the Build Data Root step runs. After that it is loaded, walked for
        /// initial assignments and given to the window as its DataContext.
        /// </summary>
        public ProcessProviderDatabaseEditor DataRoot { get; private set; }

        #endregion Properties

        #region PriroraWpf Overrides

        /// <summary>
        /// Calls the base first and then adds this app's values. Each key names the init step and
        /// the parameter it configures, as in "Step.Parameter".
        /// </summary>
        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();

            InitParameters.AddParameter("AddWpfInitSections.IsAssignerServer", true);

            InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "OverviewScreen");
            InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2323);          // Assigned port to OverviewScreen is 2323 by default.
            InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", false);

            InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.AllDetectable);
            InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.OverviewScreen);

            InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.OverviewScreen");
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", true);

            // Garbage use
            const long MAXIMUM_MAIN_MEMORY = 1181116006;
            const long DEFAULT_HIGH_MEMORY_USE = 966367641;
            // The normal level is 85% of the high level: 966367641 * 0.85 = 821412494.85, which
            // the long cast truncates to 821412494. This keeps the three levels in the order
            // maximum > high > normal.
            const long DEFAULT_NORMAL_MEMORY_USE = (long)(DEFAULT_HIGH_MEMORY_USE * 0.85);

            InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", MAXIMUM_MAIN_MEMORY);
            InitParameters.AddParameter("GarbageTest.HighMemoryUse", DEFAULT_HIGH_MEMORY_USE);
            InitParameters.AddParameter("GarbageTest.NormalMemoryUse", DEFAULT_NORMAL_MEMORY_USE);

            // The flags are ORed together so that all three options are requested at once.
            InitParameters.AddParameter("InitRalneRen.RalneRenInitFlags", (RalneRenInitFlags.EnableMainLogging | RalneRenInitFlags.InitNetworkConnectionManager | RalneRenInitFlags.UseIpcForLogging));
        }

        /// <summary>
        /// The base order is configured first; each phase method then appends its elements to the
        /// section the base returns for that phase.
        /// </summary>
        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();
            ConfigureInitPhase1_SetupApp(GetWpfAppBeginInitSection());
            ConfigureInitPhase2_SetupInitElements(GetWpfAppNonDispatcherBeginInitSection());
            ConfigureInitPhase3_SetDataContext(GetWpfAppNonDispatcherMiddleInitSection());
            ConfigureInitPhase4_CreateUi(GetWpfAppDispatcherInitSection());
        }

        protected override void ConfigureNetworkGroupSettings(InitParameters parameters)
        {
            // Declares which component type acts as endpoint master for overview screen clients
            // and which supplies surface ids. The assigner view model is then given its surface id
            // provider.
            NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.OverviewScreenClient, NetworkComponentType.DspServer);
            NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.DspServer);
            AssignerControlViewModel.SetSurfaceIdProvider(Singleton<PRIRORA.FrontPanel.Shared.SurfaceIdProvider>.Instance);
        }

        /// <summary>
        /// The parameters are not used; every call returns a fresh assigner.
        /// </summary>
        protected override Assigner CreateAssigner(InitParameters parameters)
        {
            var result = new ViewDictionaryDatabaseEditor();
            return result;
        }

        #endregion PriroraWpf Overrides

        #region Init Phase 1

        private void ConfigureInitPhase1_SetupApp(InitSection initPhaseBegin)
        {
            // The created ScreenConfiguration is not kept here; it is built with a null argument.
            initPhaseBegin.AddLast(CreateInitElement("ScreenConfiguration", new InitElementImpl(p => new ScreenConfiguration(null))));
        }

        #endregion Init Phase 1

        #region Init Phase 2

        private void ConfigureInitPhase2_SetupInitElements(InitSection initPhaseNonDispatcher1)
        {
            // Registers the status bar for the overview regularity before the assigner-related
            // steps below.
            initPhaseNonDispatcher1.AddLast(CreateInitElement("Status Bar", new InitElementImpl(p => Singleton<StatusBar>.Instance.Initialise("Overview Status Bar", AssignerRegularity.Overview, 0))));
            // The handler object is created but not stored by this code.
            initPhaseNonDispatcher1.AddLast(CreateInitElement("Multi-Touch Handler", new InitElementImpl(p => new MultiTouchHandler(false))));
            initPhaseNonDispatcher1.AddLast(CreateInitElement("Meter Data Receiver", new InitElementImpl(p => Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.Overview))));
            initPhaseNonDispatcher1.AddLast(CreateInitElement("Meter Settings Controls", new InitElementImpl(p => Singleton<MeterSettings>.Instance.CreateAssignerControls())));
            initPhaseNonDispatcher1.AddLast(CreateInitElement("Console Config Manager Client", new InitElementImpl(p => Singleton<ConsoleConfigManagerClient>.Instance.Initialise())));

            // Assigner
            initPhaseNonDispatcher1.AddLast(CreateInitElement("LayerManager", new InitElementImpl(p => LayerManager.Flags = LayerManagerFlags.OverviewMode)));
            // The objects built in this lambda are not assigned to anything here.
            initPhaseNonDispatcher1.AddLast(CreateInitElement("Create Functions", new InitElementImpl(p =>
            {
                BankNameFunction.Create("OverviewNoPadding", 41, true);
                new SelectionFunction("OverviewMeterExpanded", 0, AssignerRegularity.Overview, 0, false, true, LedColourType.Default);
            })));

            // Progress
            initPhaseNonDispatcher1.AddLast(CreateInitProgressReporter(20));

            // View model
            initPhaseNonDispatcher1.AddLast(CreateInitElement("Build Data Root", new InitElementImpl(BuildDataRoot)));
            // Must stay after Build Data Root, because LoadDataRoot dereferences DataRoot. The
            // same holds for Make Initial Assignments, which must follow Load.
            initPhaseNonDispatcher1.AddLast(CreateInitElement("Load Data Root", new InitElementImpl(LoadDataRoot)));
            initPhaseNonDispatcher1.AddLast(CreateInitElement("Function and Control Groups", new InitElementImpl(p => new ProcessAttributeDatabaseEditor().BuildGroups())));
            initPhaseNonDispatcher1.AddLast(CreateInitElement("Make Initial Assignments", new InitElementImpl(MakeInitialAssignments)));
            // Progress is reported at 20 before the view-model steps and at 40 after them.
            initPhaseNonDispatcher1.AddLast(CreateInitProgressReporter(40));
        }

        #endregion Init Phase 2

        #region Init Phase 3

        private void ConfigureInitPhase3_SetDataContext(InitSection initPhaseNonDispatcher2)
        {
            // This is the only element in the middle non-dispatcher section, so it runs after all
            // the phase 2 steps have built and loaded the data root.
            initPhaseNonDispatcher2.AddLast(CreateInitElement("Set DataContext", new InitElementImpl(SetDataContext)));
        }

        #endregion Init Phase 3

        #region Init Phase 4

        private void ConfigureInitPhase4_CreateUi(InitSection initPhaseDispatcher)
        {
            // Overview images are loaded into the cache before the window is created by the next
            // element.
            initPhaseDispatcher.AddLast(CreateInitElement("Bitmap Image Cache", new InitElementImpl(p => BitmapImageCache.AddImagesFromSubDirs(BitmapImageCache.ImageDataCacheKey.Overview, 0))));
            initPhaseDispatcher.AddLast(CreateInitElement("Create Overview Window", new InitElementImpl(CreateOverviewWindow)));
            initPhaseDispatcher.AddLast(CreateInitElement("Overview Modal Dialog Display", new InitElementImpl(p =>
            {
                // The display is subscribed after the dialog client is created. Its status events
                // then toggle the window's hit testing through OnDialogStatusChange.
                RegistryProviderDatabaseEditor display = new RegistryProviderDatabaseEditor();
                DialogClient.CreateClient(ComponentType.OverviewScreen, display);
                display.DialogStatusChange += OnDialogStatusChange;
            })));
            // Initialise on the console config manager client is called here a second time, now
            // from the dispatcher section.
            initPhaseDispatcher.AddLast(CreateInitElement("Console Config Manager", new InitElementImpl(p => Singleton<ConsoleConfigManagerClient>.Instance.Initialise())));
        }

        #endregion Init Phase 4

        #region Init Steps

        /// <summary>
        /// Calls GenerateStub on the static window, so CreateOverviewWindow must already have run;
        /// otherwise window is null.
        /// </summary>
        protected override void ShowAppWindow(InitParameters parameters)
        {
            window.GenerateStub();
        }

        // Modal Dialogs.
        private static void OnDialogStatusChange(DisplayData displayData)
        {
            // Queues the change on the application dispatcher, so the window property is set on
            // the UI thread whichever thread raised the event.
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                // A non-null displayData means a dialog is showing, so input to the window is
                // blocked. Hide raises null, which makes the window hit-test visible again.
                window.IsHitTestVisible = displayData == null;
            }));
        }

        /// <summary>
        /// On a console, closing is always cancelled. Under the SystemStartSequencer, an exit is
        /// requested and this close is cancelled. In every other case the window closes normally.
        /// </summary>
        private static void OnWindowClosing(object state, CancelEventArgs e)
        {
            // Ignore on a console.
            if (ProcessUtil.IsOnAConsole)
            {
                e.Cancel = true;
                return;
            }

            // When started by the SystemStartSequencer, ask it to exit the app.
            if (SystemStartSequencerClient.IsStartedUsingSss)
            {
                SystemStartSequencerClient.Instance.RequestExit();
                e.Cancel = true;
            }
        }

        private void BuildDataRoot(InitParameters p)
        {
            DataRoot = new ProcessProviderDatabaseEditor();
        }

        private void LoadDataRoot(InitParameters p)
        {
            DataRoot.Load();
        }

        private void MakeInitialAssignments(InitParameters p)
        {
            // MakeInitialAssignments is called on the tree items that PerformTreeAction selects
            // for IMakesInitialAssignments.
            DataRoot.PerformTreeAction<IMakesInitialAssignments>(item => item.MakeInitialAssignments());
        }

        private void SetDataContext(InitParameters p)
        {
            // The assignment is only queued, so it runs when the dispatcher reaches it and reads
            // the window field at that moment.
            App.Dispatcher.BeginInvoke(new System.Action(() => { window.DataContext = DataRoot; }));
        }

        private void CreateOverviewWindow(InitParameters p)
        {
            // Stored in the static field that ShowAppWindow, OnDialogStatusChange and
            // OnWindowClosing all read.
            window = new ImageStreamDatabaseEditor();

            window.Closing += OnWindowClosing;
            // The channel bar's PerformSelection reads Application.Current.MainWindow.DataContext
            // as the data root. If App is the running Application, this assignment and
            // SetDataContext are both needed before a strip is selected.
            App.MainWindow = window;
        }
        #endregion
    }
}
