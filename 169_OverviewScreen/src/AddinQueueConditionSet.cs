/*
 * Configures and starts the overview screen application on the PriroraWpfApp framework. It sets
 * init parameters, then appends its own steps to four init sections supplied by the base class.
 * The data root is built, loaded and used for initial assignments in the non-dispatcher section.
 * It is later queued to the dispatcher to become the window's DataContext. The static
 * overviewWindow is shared by window creation, ApplyDataContext, ShowAppWindow and the dialog
 * callbacks, so any step that reads it relies on CreateOverviewWindow having run by the time it
 * executes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared;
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
    internal sealed class AddinQueueConditionSet : PriroraWpfApp
    {        
        #region -
        #region Data
        /// <summary>
        /// Static so the static dialog and closing handlers can reach the single window created in
        /// CreateOverviewWindow; it is null until then.
        /// </summary>
        private static MenuCollectionConditionSet overviewWindow;
        #endregion

        #region CTOR
        static AddinQueueConditionSet()
        {
            // Runs once, before any member of this class is first used, so the 40 ms meter update
            // interval (25 updates per second) is in place before init starts.
            MeterSettings.METER_UPDATE_MS = 40;
        }
        #endregion
        #endregion

        #region Properties
        public DriveLoaderConditionSet DataRoot { get; private set; }
        #endregion

        #region Public methods
        protected override void ConfigureInitParameters()
        {
            // Base parameters are added first; the entries below follow them.
            base.ConfigureInitParameters();

            InitParameters.AddParameter("AddWpfInitSections.IsAssignerServer", true);
            InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "OverviewScreen");
            InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2323);
            InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", false);
            InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.IoAndInternalNetwork);
            InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.OverviewScreen);
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.OverviewScreen");
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", true);

            // Configure the garbage collector. Values in bytes.
            const long maxMemUse = (long)(1024L*1024*1024*1.1); // 1.1 GB
            const long highMemUse = (long)(1024L*1024*1024*0.9); // 0.9 GB
            // Truncated to whole bytes: 1.1 GB is 1181116006 and 0.9 GB is 966367641, so normal
            // use is 966367641 * 0.85 = 821412494.85, stored as 821412494.
            long normalMemUse = (long)(highMemUse*0.85); // 85% of the high memory use

            InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", maxMemUse);
            InitParameters.AddParameter("GarbageTest.HighMemoryUse", highMemUse);
            InitParameters.AddParameter("GarbageTest.NormalMemoryUse", normalMemUse); 
            
            // Keeps every LogAll bit except EnableTraceLogging, which the complement mask clears.
            InitParameters.AddParameter("InitRalneRen.RalneRenInitFlags", RalneRenInitFlags.LogAll & ~RalneRenInitFlags.EnableTraceLogging);
        }

        protected override void ConfigureInitOrder()
        {
            // Each section comes from the base, and this app's elements are appended to it with
            // AddLast, so they follow whatever the base already placed there.
            base.ConfigureInitOrder();

            AddBeginInitElements(GetWpfAppBeginInitSection());
            AddNonDispatcherBeginInitElements(GetWpfAppNonDispatcherBeginInitSection());
            AddNonDispatcherMiddleInitElements(GetWpfAppNonDispatcherMiddleInitSection());
            AddDispatcherInitElements(GetWpfAppDispatcherInitSection());
        }

        protected override void ConfigureNetworkGroupSettings(InitParameters parameters)
        {
            // Makes DesktopUi and SurfaceControl the endpoint masters and SurfaceControl the
            // surface id master for this component's network group.
            NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.DesktopUi, NetworkComponentType.SurfaceControl);
            NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.SurfaceControl);

            AssignerControlViewModel.SetSurfaceIdProvider(Singleton<SurfaceIdProvider>.Instance);
        }

        protected override Assigner CreateAssigner(InitParameters parameters)
        {
            // The returned assigner is a TemplateTypeConditionSet, whose status handler forwards
            // messages to the status bar.
            return new TemplateTypeConditionSet();
        }                
        #endregion

        #region App Startup Functions
        private void AddBeginInitElements(InitSection section)
        {
            section.AddLast(CreateInitElement("ScreenConfiguration", InitScreenConfiguration));            
        }

        private void AddNonDispatcherBeginInitElements(InitSection section)
        {
            // Create multi touch instances
            section.AddLast(CreateInitElement("Status Bar", InitStatusBar));
            // Appended in this order. BuildDataRoot must stay before LoadDataRoot and
            // MakeInitialAssignments, because both of them dereference DataRoot.
            section.AddLast(CreateInitElement("Multi-Touch Handler", InitMultiTouchHandler));

            // Setup Meter required utilities
            section.AddLast(CreateInitElement("Meter Data Receiver", InitMeterDataReceiver));
            section.AddLast(CreateInitElement("Meter Settings Controls", InitMeterSettingsControls));

            // Init Console Configuration
            section.AddLast(CreateInitElement("Console Config Manager Client", InitConsoleConfigManagerClient));

            // Layer stuff
            section.AddLast(CreateInitElement("LayerManager", InitLayerManager));

            // Create all BankName and Selection Functions required for the Overview Screen
            section.AddLast(CreateInitElement("Create Functions", CreateFunctions));

            // Reports progress 20 once the functions are created and 40 at the end of this
            // section.
            section.AddLast(CreateInitProgressReporter(20));

            // Create the DataRoot.
            section.AddLast(CreateInitElement("Build Data Root", BuildDataRoot));

            // Load from current application state
            section.AddLast(CreateInitElement("Load Data Root", LoadDataRoot));    

            // Load all Control Groups and find Channels for each.
            section.AddLast(CreateInitElement("Function and Control Groups", BuildFunctionAndControlGroups));

            // Make initial assignments for all scribbles and soft functions
            section.AddLast(CreateInitElement("Make Initial Assignments", MakeInitialAssignments));

            section.AddLast(CreateInitProgressReporter(40));
        }

        private void AddNonDispatcherMiddleInitElements(InitSection section)
        {
            // Set DataContext (has to be done from the ui thread)
            section.AddLast(CreateInitElement("Set DataContext", SetDataContext));
        }

        private void AddDispatcherInitElements(InitSection section)
        {
            section.AddLast(CreateInitElement("Bitmap Image Cache", InitBitmapImageCache));           

            // Create and setup Main Window        
            section.AddLast(CreateInitElement("Create Overview Window", CreateOverviewWindow));

            // Create ModalDialogs      
            section.AddLast(CreateInitElement("Overview Modal Dialog Display", CreateModalDialogDisplay));

            // Load configuration            
            section.AddLast(CreateInitElement("Console Config Manager", LoadConsoleConfiguration));
        }
        #endregion

        #region Protected methods
        protected override void ShowAppWindow(InitParameters parameters)
        {
            // Shows the window through JoinAddin; this depends on CreateOverviewWindow having set
            // overviewWindow.
            overviewWindow.JoinAddin();
        }       
        #endregion

        #region Private methods
        private static void OnDialogStatusChange(DisplayData displayData)
        {            
            // The dialog event may be raised off the UI thread, and IsHitTestVisible is a WPF
            // property that must be set on the dispatcher thread, so the update is queued.
            Application.Current.Dispatcher.BeginInvoke(
                new Action(() => UpdateHitTestVisibility(displayData)));         
        }

        private static void UpdateHitTestVisibility(DisplayData displayData)
        {
            // Hide sends null, so the window takes input only while no dialog is shown; any
            // Display call makes it ignore hit tests.
            overviewWindow.IsHitTestVisible = displayData == null;
        }

        private static void OnOverviewWindowClosing(object sender, CancelEventArgs args)
        {
            // On a console the window can never be closed. Under the start sequencer the exit is
            // requested there and the local close is cancelled. Otherwise the close proceeds.
            if (ProcessUtil.IsOnAConsole)
            {
                args.Cancel = true;
            }
            else if (SystemStartSequencerClient.IsStartedUsingSss)
            {                    
                SystemStartSequencerClient.Instance.RequestExit();
                args.Cancel = true;
            }        
        }

        private static void InitScreenConfiguration(InitParameters parameters)
        {            
            // The new instance is not stored; only its construction happens here.
            new ScreenConfiguration(null);
        }

        private static void InitStatusBar(InitParameters parameters)
        {
            Singleton<StatusBar>.Instance.Initialise("Overview Status Bar", AssignerRegularity.Normal, 0);
        }

        private static void InitMultiTouchHandler(InitParameters parameters)
        {
            new MultiTouchHandler(false);
        }

        private static void InitMeterDataReceiver(InitParameters parameters)
        {
            Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.Primary);
        }

        private static void InitMeterSettingsControls(InitParameters parameters)
        {
            Singleton<MeterSettings>.Instance.CreateAssignerControls();
        }

        private static void InitConsoleConfigManagerClient(InitParameters parameters)
        {
            Singleton<ConsoleConfigManagerClient>.Instance.Initialise();
        }

        private static void InitLayerManager(InitParameters parameters)
        {
            LayerManager.Flags = LayerManagerFlags.Meter;
        }

        private static void CreateFunctions(InitParameters parameters)
        {
            BankNameFunction.Create("OverviewNoPadding", 41, true);
            new SelectionFunction("OverviewMeterExpanded", 0, AssignerRegularity.Normal, 0, false, true, LedColourType.None);
        }

        private void BuildDataRoot(InitParameters parameters)
        {
            DataRoot = new DriveLoaderConditionSet();
        }

        private void LoadDataRoot(InitParameters parameters)
        {
            DataRoot.Load();
        }

        private static void BuildFunctionAndControlGroups(InitParameters parameters)
        {
            // The loader is created only to call BuildGroups and is not kept.
            new ReferenceLoaderConditionSet().BuildGroups();
        }

        private void MakeInitialAssignments(InitParameters parameters)
        {
            // Calls MakeInitialAssignments on each IMakesInitialAssignments item that
            // PerformTreeAction reaches in DataRoot, which must already be built and loaded.
            DataRoot.PerformTreeAction<IMakesInitialAssignments>(x => x.MakeInitialAssignments());
        }

        private void SetDataContext(InitParameters parameters)
        {
            // This step runs in a non-dispatcher section, so the assignment is queued to the app
            // dispatcher rather than done here.
            App.Dispatcher.BeginInvoke(new Action(ApplyDataContext));
        }

        private void ApplyDataContext()
        {
            // Set the main window's datacontext
            overviewWindow.DataContext = DataRoot;
        }

        private static void InitBitmapImageCache(InitParameters parameters)
        {
            BitmapImageCache.AddImagesFromSubDirs(BitmapImageCache.ImageDataCacheKey.Overview, 0);
        }

        private void CreateOverviewWindow(InitParameters parameters)
        {
            // Create the overview and set it as the main window.
            // It needs to be 'the' main window for the wpf manager to become active.
            overviewWindow = new MenuCollectionConditionSet();
            // The closing handler is attached before the window becomes MainWindow, so every later
            // close attempt goes through OnOverviewWindowClosing.
            overviewWindow.Closing += OnOverviewWindowClosing;
            App.MainWindow = overviewWindow;            
        }

        private static void CreateModalDialogDisplay(InitParameters parameters)
        {
            var display = new WindowOptionsConditionSet();
            // The display is registered as the client's dialog display for the OverviewScreen
            // component; its status events then drive UpdateHitTestVisibility.
            DialogClient.CreateClient(ComponentType.OverviewScreen, display);
            display.DialogStatusChange += OnDialogStatusChange;
        }

        private static void LoadConsoleConfiguration(InitParameters parameters)
        {
            // Calls the same Initialise as InitConsoleConfigManagerClient, this time from the
            // dispatcher section.
            Singleton<ConsoleConfigManagerClient>.Instance.Initialise();
        }
        #endregion
    }
}
