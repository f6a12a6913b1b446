/*
 * Configures and starts the overview screen application on top of the PriroraWpfApp base. It
 * supplies keyed init parameters and network master settings, and it creates an OverviewAssigner
 * as the application's assigner. It then adds named steps to the base class's init sections. These
 * steps build singletons and functions, create and load the ViewModel data root, make the initial
 * assignments, create the main window and the modal dialog client, and queue the window's
 * DataContext assignment. The shared static s_mainWindow links those steps to the window, which
 * stays hidden until ShowAppWindow creates the "FPLoaded" variable that lets it show itself.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkDatabaseLib;
using System.Windows;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.GUIUtils.Images;
using PRIRORA.StatusBarLib;
using PRIRORA.ProjectLib;
using PRIRORA.RalneRen.Platform;
using System.ComponentModel;
using PRIRORA.TempestUtils;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.MultiTouchDrivers;
using PRIRORA.AssignerLib;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik;
using PRIRORA.ViewModel.ConsoleConfig;
using PRIRORA.ModalDialogLib;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GraphicsAssignerLib;

namespace OverviewScreen
{
    internal sealed class OverviewApplication : PriroraWpfApp
    {
        /// <summary>
        /// Assigned in CreateOverviewWindow and read by the queued DataContext step, ShowAppWindow
        /// and OnDialogStatusChange.
        /// </summary>
        private static MainWindow s_mainWindow;

        static OverviewApplication()
        {
            // Runs once before any instance exists, fixing the meter update interval at 40 ms,
            // that is 25 updates per second.
            MeterSettings.MeterUpdateMs = 40;
        }

        public OverviewApplication()
        {
            
        }

        /// <summary>
        /// Created by the "Build Data Root" step and filled by "Load Data Root", in that order.
        /// </summary>
        private ViewModel m_dataRoot;
        public ViewModel DataRoot {
            get { return m_dataRoot; }
            private set { m_dataRoot = value; }
        }

        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();
            // Each key names the init section that reads it, followed by the setting name.
            base.InitParameters.AddParameter<bool>("AddWpfInitSections.IsAssignerServer", true);
            base.InitParameters.AddParameter<bool>("AddWpfInitSections.HasTelnetAccessControl", true);
            base.InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "OverviewScreen");
            base.InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2323);
            base.InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", false);
            base.InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.AssignerOnly);
            base.InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.Overview);
            base.InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.OverviewScreen");
            base.InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", true);
            // The (long) cast on the first factor keeps the arithmetic 64-bit; 2 * 1024 * 1024 *
            // 1024 in int arithmetic would exceed int.MaxValue. The total is 2 GiB + 512 MiB =
            // 2684354560 bytes.
            long maximumMemoryUse = (long)2 * 1024 * 1024 * 1024 + 512 * 1024 * 1024;
            // 90% of the maximum gives 2415919104 bytes.
            long highMemoryUse = (long)(maximumMemoryUse * 0.9);
            // 85% of the high mark gives 2053531238.4, which the cast truncates to 2053531238
            // bytes.
            long normalMemoryUse = (long)(highMemoryUse * 0.85);
            base.InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", maximumMemoryUse);
            base.InitParameters.AddParameter("GarbageTest.HighMemoryUse", highMemoryUse);
            base.InitParameters.AddParameter("GarbageTest.NormalMemoryUse", normalMemoryUse);
            base.InitParameters.AddParameter("InitRalneRen.RalneRenInitFlags", RalneRenInitFlags.DontAddExitSection | RalneRenInitFlags.SetCultureForAllThreads);
        }

        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();

            //PriroraWpfApp inits us - note that this automatically adds us
            AddBeginInits(base.GetWpfAppBeginInitSection());

            //PriroraWpfApp adds section for us to add inits to - dispatcher is paused so be careful what you do in here!
            AddDispatcherBeginInits(base.GetWpfAppDispatcherBeginInitSection());

            //PriroraWpfApp adds section for us to add inits to - there's no dispatcher in here so we must ONLY use STA objects
            AddNonDispatcherBeginInits(base.GetWpfAppNonDispatcherBeginInitSection());

            //PriroraWpfApp adds section midway through above - you must only use STA objects here
            AddNonDispatcherMiddleInits(base.GetWpfAppNonDispatcherMiddleInitSection());

            //PriroraWpfApp adds section for us to add inits to - this is the dispatcher section so you must only use STA objects (it's new'ed up on the STA thread)
            AddDispatcherMainInits(base.GetWpfAppDispatcherMainInitSection());
        }
        
        protected override void ConfigureNetworkGroupSettings(InitParameters parameters) {
            NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.Switcher, NetworkComponentType.Omega);
            NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.Omega);
            // The surface id provider is a process-wide singleton handed to
            // AssignerControlViewModel.
            AssignerControlViewModel.SetSurfaceIdProvider(Singleton<SurfaceIdProvider>.Instance);
        }

        protected override Assigner CreateAssigner(InitParameters parameters)
        {
            // Supplies the assigner the base class uses for this application.
            return new OverviewAssigner();
        }

        private void AddBeginInits(InitSection section)
        {
            section.AddLast(CreateInitElement("ScreenConfiguration", parameters => new ScreenConfiguration()));
        }

        private void AddDispatcherBeginInits(InitSection section)
        {
            section.AddLast(CreateInitElement("Bitmap Image Cache", parameters => BitmapImageCache.AddImagesFromSubDirs(BitmapImageCache.ImageCategory.Indicator, 0)));
        }

        private void AddNonDispatcherBeginInits(InitSection section) {
            section.AddLast(CreateInitElement("Status Bar", parameters => Singleton<StatusBar>.Instance.Initialise("Overview Status Bar", AssignerRegularity.Occasional)));
            section.AddLast(CreateInitElement("Multi-Touch Handler", parameters => new MultiTouchHandler(false)));
            // The receiver is bound to the overview screen's meter channel.
            section.AddLast(CreateInitElement("Meter Data Receiver", parameters => { Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.OverviewScreen); }));
            section.AddLast(CreateInitElement("Meter Settings Controls", parameters => { Singleton<MeterSettings>.Instance.CreateAssignerControls(); }));
            section.AddLast(CreateInitElement("Console Config Manager Client", parameters => { Singleton<ConsoleConfigManagerClient>.Instance.Initialise(); }));
            section.AddLast(CreateInitElement("Local Project Client", parameters => LocalProjectClientInit(parameters)));
            // Depends on the preceding "Local Project Client" step, which sets
            // Project.Instance.Client.
            section.AddLast(CreateInitElement("Generic Storage Project Items", parameters => new GenericStorageProjectItemDictionary(Singleton<Project>.Instance.Client)));
            section.AddLast(CreateInitElement("LayerManager", parameters => LayerManager.Flags = LayerManagerFlags.NativeMode | LayerManagerFlags.ForceOverviewMode | LayerManagerFlags.TakeEffectImmediately));
            section.AddLast(CreateInitElement("Create Functions", parameters => CreateFunctions(parameters)));

            // Progress is reported as 20 once the setup steps above are done, and as 40 after the
            // data-root steps below.
            section.AddLast(CreateInitProgressReporter(20));
            // These four steps run in order: the ViewModel must exist before Load, and initial
            // assignments come after the function groups are built.
            section.AddLast(CreateInitElement("Build Data Root", parameters => InitialiseDataStructures(parameters)));
            section.AddLast(CreateInitElement("Load Data Root", parameters => LoadDataRoot(parameters)));
            section.AddLast(CreateInitElement("Function and Control Groups", parameters => CreateFunctionGroups(parameters)));
            section.AddLast(CreateInitElement("Make Initial Assignments", parameters => MakeInitialAssignments(parameters)));

            section.AddLast(CreateInitProgressReporter(40));
        }

        private void AddNonDispatcherMiddleInits(InitSection section)
        {
            // The assignment is queued to the UI dispatcher, and s_mainWindow is read only when
            // the queued action runs.
            section.AddLast(CreateInitElement("Set DataContext", parameters => base.App.Dispatcher.BeginInvoke(new Action(() => s_mainWindow.DataContext = DataRoot))));
        }

        private void AddDispatcherMainInits(InitSection section)
        {
            section.AddLast(CreateInitElement("Create Overview Window", parameters => CreateOverviewWindow(parameters)));
            section.AddLast(CreateInitElement("Overview Modal Dialog Display", parameters => CreateModalDialogClient(parameters)));
            section.AddLast(CreateInitElement("Console Config Manager", parameters => { Singleton<ConsoleConfigManagerClient>.Instance.Initialise(); }));
        }

        
        protected override void ShowAppWindow(InitParameters parameters)
        {
            // Instead of showing the window directly, this creates the FPLoaded variable;
            // MainWindow shows itself when that variable becomes true.
            s_mainWindow.CreateFrontPanelLoadedVariable();
        }

        private static void OnDialogStatusChange(DisplayData displayData)
        {
            // Marshalled to the UI dispatcher because IsHitTestVisible belongs to the window's
            // thread.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Input to the window is blocked while a dialog is displayed (non-null data) and
                // restored when the status returns to null.
                s_mainWindow.IsHitTestVisible = displayData == null;
            }));
        }

        private static void OnMainWindowClosing(object sender, CancelEventArgs e)
        {
            // On a console the window can never be closed this way.
            if (ProcessUtil.IsOnAConsole)
            {
                e.Cancel = true;
            }
            else
            {
                if (SystemStartSequencerClient.IsStartedUsingSss)
                {
                    // Under the start sequencer, closing becomes a request for the sequencer to
                    // end the app, and the local close is cancelled; otherwise the close proceeds.
                    SystemStartSequencerClient.Instance.RequestExit();
                    e.Cancel = true;
                }
            }
        }

        private void LocalProjectClientInit(InitParameters parameters)
        {
            Singleton<Project>.Instance.InitClient(new ClientCollection());
            // Read back after InitClient so the base class uses the same project client.
            base.ProjectClient = Singleton<Project>.Instance.Client;
        }

        private void CreateFunctions(InitParameters parameters)
        {
            BankNameFunction.Create("OverviewNoPadding", 41, true);
            new SelectionFunction("OverviewMeterExpanded", 0, AssignerRegularity.Occasional, 0, false, true, LedColourType.None, null);
        }

        private void InitialiseDataStructures(InitParameters parameters)
        {
            DataRoot = new ViewModel();
        }

        private void LoadDataRoot(InitParameters parameters)
        {
            DataRoot.Load();
        }

        private void CreateFunctionGroups(InitParameters parameters)
        {
            new OverviewFunctionGroups().BuildGroups();
        }

        private void MakeInitialAssignments(InitParameters parameters)
        {
            // Runs MakeInitialAssignments on the data root's IMakesInitialAssignments items.
            DataRoot.PerformTreeAction<IMakesInitialAssignments>(f => f.MakeInitialAssignments());
        }

        private void CreateOverviewWindow(InitParameters parameters)
        {
            s_mainWindow = new MainWindow();
            s_mainWindow.Closing += new CancelEventHandler(OnMainWindowClosing);
            // Registering it as the application's main window also makes the Closing handler apply
            // to it.
            base.App.MainWindow = s_mainWindow;
        }

        private void CreateModalDialogClient(InitParameters parameters)
        {
            OverviewModalDialogDisplay display = new OverviewModalDialogDisplay();
            DialogClient.CreateClient(ComponentType.Overview, display);
            // From here on, dialog display changes drive OnDialogStatusChange.
            display.DialogStatusChange += new DialogStatusChangeEventHandler(OnDialogStatusChange);
        }
    }
}
