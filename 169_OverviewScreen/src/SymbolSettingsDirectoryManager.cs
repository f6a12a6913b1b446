/*
 * Configures and sequences start-up of the overview screen on the PriroraWpfApp framework.
 * ConfigureInitParameters supplies named settings, and ConfigureInitOrder appends steps to the
 * framework's init sections. Those steps build, load and assign the data root, create the main
 * window, and hand the data root to the window as its DataContext. The window sits in a static
 * field that is read by instance steps and by the static dialog handler, so anything touching it
 * needs CreateOverviewWindow to have run. Dialog status arrives through a PageDirectoryManager and
 * switches whether the window accepts input.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.AssignerNetworked;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.RalneRen.Platform;
using PRIRORA.StatusBarLib;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.TempestUtils;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.TalbeVik;
using PRIRORA.AssignerLib;
using PRIRORA.GUIUtils.Images;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.ModalDialogLib;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.MultiTouchDrivers;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.ConsoleConfig;
using PRIRORA.NetworkUtils;

namespace OverviewScreen
{
    internal sealed class SymbolSettingsDirectoryManager : PriroraWpfApp
    {
        #region Private Fields

        /// <summary>
        /// Static so the static OnDialogStatusChange handler can reach it; it stays null until
        /// CreateOverviewWindow assigns it.
        /// </summary>
        private static DomainInfoDirectoryManager overviewWindow;
        private DeploymentInvokerDirectoryManager dataRoot;

        #endregion

        #region Constructor

        /// <summary>
        /// A static constructor runs once, before the first instance is created or any static
        /// member is used, so the meter interval is set before any init step runs.
        /// </summary>
        static SymbolSettingsDirectoryManager()
        {
            // 40 ms between meter updates gives 25 updates per second.
            MeterSettings.MeterUpdateMs = 40;
        }

        public SymbolSettingsDirectoryManager()
        {
            
        }

        #endregion

        #region Properties

        /// <summary>
        /// Assigned only by BuildDataRoot. LoadDataRoot, MakeInitialAssignments and
        /// ApplyDataContext dereference it, so they need that step to have run first.
        /// </summary>
        public DeploymentInvokerDirectoryManager DataRoot
        {
            get { return dataRoot; }
            private set { dataRoot = value; }
        }

        #endregion

        #region Private Methods

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
            MessageId = "OverviewScreen.SymbolSettingsDirectoryManager.CreateAssigner(TalbeVik.InitParameters)",
            Justification = "Pls refactor me.")]
        protected override void ConfigureInitParameters()
        {
            // Base parameters are added first, and the entries below are added after them.
            base.ConfigureInitParameters();
        
            // WPF ADD
            InitParameters.AddParameter<bool>("AddWpfInitSections.IsAssignerServer", true);
            InitParameters.AddParameter<bool>("AddWpfInitSections.HasTelnetAccessControl", true);
            
            // TELNET
            InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "OverviewScreen");
            InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2323); // 2 x RcpConstants.kRcpPortNumber
            InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", false);
            
            // DETECT ADAPTERS
            InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.AllDiffSubnet);
            
            // NETWORK DB
            InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.ControlApp);
            
            // SYSTEM START SEQUENCER
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.OverviewScreen");
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", true);
            
            // GARBAGE TEST
            const long kMaximumMemoryUse = 1181116006; // Maximum memory used for a 24H stress test to run
            const long kHighMemoryUse = 966367641; // High memory used for a 24H stress test to run
            // Derived at compile time: 966367641 * 0.85 = 821412494.85, and the cast truncates it
            // to 821412494. This keeps normal below high, and high below maximum.
            const long kNormalMemoryUse = (long)(kHighMemoryUse * 0.85); 
            InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", kMaximumMemoryUse);
            InitParameters.AddParameter("GarbageTest.HighMemoryUse", kHighMemoryUse);
            InitParameters.AddParameter("GarbageTest.NormalMemoryUse", kNormalMemoryUse);
            
            // INIT RALNEREN
            InitParameters.AddParameter("InitRalneRen.RalneRenInitFlags", RalneRenInitFlags.All | RalneRenInitFlags.NoLegacyAssignerNetworkMessageDispatcher);
        }
    
        /// <summary>
        /// Each Configure*Section method appends its steps after whatever the base already put in
        /// that section, so the order of AddLast calls is the order of the steps within a section.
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
        /// The parameters argument is unused; the masters and the surface id provider are fixed
        /// component types and a singleton.
        /// </summary>
        protected override void ConfigureNetworkGroupSettings(InitParameters parameters)
        {
            NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.ProcessAssignerState, NetworkComponentType.Assigner);
            NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.Assigner);
            AssignerControlViewModel.SetSurfaceIdProvider(Singleton<SurfaceIdProvider>.Instance);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
            MessageId = "0", Justification = "Checked by the caller method.")]
        protected override Assigner CreateAssigner(InitParameters parameters)
        {
            // The parameters are ignored. The network setup for the assigner lives in the
            // SymbolTreeDirectoryManager constructor.
            return new SymbolTreeDirectoryManager();
        }

        #endregion
        private void ConfigureBeginInitSection(InitSection section)
        {
            // The lambda's result is not stored here; the step only constructs the object.
            section.AddLast(this.CreateInitElement("ScreenConfiguration",
                p => new ScreenConfiguration(null)));
        }
        private void ConfigureDispatcherBeginInitSection(InitSection section)
        {
            section.AddLast(this.CreateInitElement("Bitmap Image Cache",
                p => BitmapImageCache.AddImagesFromSubDirs(BitmapImageCache.ImageCategory.OverviewScreen)));
        }
        private void ConfigureNonDispatcherBeginInitSection(InitSection section)
        {
            section.AddLast(this.CreateInitElement("Status Bar",
                p => Singleton<StatusBar>.Instance.Initialise("Overview Status Bar", AssignerRegularity.Regular_50Hz)));
            section.AddLast(this.CreateInitElement("Multi-Touch Handler",
                p => new MultiTouchHandler(false)));
            section.AddLast(this.CreateInitElement("Meter Data Receiver",
                p => Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.Teams00)));
            section.AddLast(this.CreateInitElement("Meter Settings Controls",
                p => Singleton<MeterSettings>.Instance.CreateAssignerControls()));
            section.AddLast(this.CreateInitElement("Console Config Manager Client",
                p => Singleton<ConsoleConfigManagerClient>.Instance.Initialise()));
            section.AddLast(this.CreateInitElement("LayerManager",
                p => LayerManager.Flags = LayerManagerFlags.UseSelectedBankType));
            section.AddLast(this.CreateInitElement("Create Functions",
                p =>
                {
                    BankNameFunction.Create("OverviewNoPadding", 41, true);
                    new SelectionFunction("OverviewMeterExpanded", 0, AssignerRegularity.Regular_50Hz);
                }));
            // The two progress reports bracket the data-root steps between them.
            section.AddLast(CreateInitProgressReporter(20));
            // The order Build, Load, then Make Initial Assignments must hold: the later steps
            // dereference DataRoot and would throw a NullReferenceException if it were not yet
            // built.
            section.AddLast(this.CreateInitElement("Build Data Root", new InitElementImpl(BuildDataRoot)));
            section.AddLast(this.CreateInitElement("Load Data Root", new InitElementImpl(LoadDataRoot)));
            section.AddLast(this.CreateInitElement("Function and Control Groups",
                p =>
                {
                    // The group builder is local and is dropped after BuildGroups returns.
                    var assigner = new ClientTableDirectoryManager();
                    assigner.BuildGroups();
                }));
            section.AddLast(this.CreateInitElement("Make Initial Assignments", new InitElementImpl(MakeInitialAssignments)));
            section.AddLast(CreateInitProgressReporter(40));
        }
        private void ConfigureNonDispatcherMiddleInitSection(InitSection section)
        {
            // This step sits in a non-dispatcher section, so SetDataContext only queues the real
            // work onto the dispatcher.
            section.AddLast(this.CreateInitElement("Set DataContext", new InitElementImpl(SetDataContext)));
        }
        private void ConfigureDispatcherMainInitSection(InitSection section)
        {
            // The window must exist before the dialog display step below subscribes a handler that
            // reads it, and before ShowAppWindow.
            section.AddLast(this.CreateInitElement("Create Overview Window", new InitElementImpl(CreateOverviewWindow)));
            section.AddLast(this.CreateInitElement("Overview Modal Dialog Display",
                p =>
                {
                    PageDirectoryManager display = new PageDirectoryManager();
                    // The client is created before the handler is attached. Any Display or Hide
                    // raised in between finds no subscriber, and the null-conditional invoke drops
                    // it.
                    DialogClient.CreateClient(ComponentType.Assigner, display);
                    display.DialogStatusChange += OnDialogStatusChange;
                }));
            section.AddLast(this.CreateInitElement("Console Config Manager",
                p => Singleton<ConsoleConfigManagerClient>.Instance.Initialise()));
        }

        #region ShowAppWindow

        protected override void ShowAppWindow(InitParameters parameters)
        {
            // Reads the static window, so this throws if CreateOverviewWindow has not run.
            overviewWindow.SaveComponent();
        }

        #endregion
        [SuppressMessage("Microsoft.Performance", "CC0091:UseStaticMethodCorrectly")]
        static void OnDialogStatusChange(DisplayData displayData)
        {
            // Display and Hide may be raised off the UI thread, so the change is marshalled to the
            // dispatcher. Hide passes null, which makes the window hit-testable again; a dialog
            // being shown passes non-null data, which blocks input to the window behind it.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => overviewWindow.IsHitTestVisible = displayData == null));
        }

        #region Event Handlers

        [SuppressMessage("Microsoft.Usage", "CA1806", Justification = "Do not care if IsOnAConsole call return false")]
        static void OnMainWindowClosing(object sender, CancelEventArgs e)
        {
            // On a console the window can never be closed by the user; returning skips the
            // sequencer branch.
            if (ProcessUtil.IsOnAConsole)
            {
                e.Cancel = true;
                return;
            }

            // When the System Start Sequencer started the app, the close becomes an exit request
            // to the sequencer and the window stays open. Otherwise nothing is cancelled and the
            // close proceeds.
            if (SystemStartSequencerClient.IsStartedUsingSss)
            {
                SystemStartSequencerClient.Instance.RequestExit();
                e.Cancel = true;
            }
        }
    

        #endregion
        #region IPerformsInit Implementation

        void BuildDataRoot(InitParameters parameters)
        {
            DataRoot = new DeploymentInvokerDirectoryManager();
        }

        void LoadDataRoot(InitParameters parameters)
        {
            DataRoot.Load();
        }
  
        void MakeInitialAssignments(InitParameters parameters)
        {
            // The lambda is applied through PerformTreeAction to the data-root items typed as
            // IMakesInitialAssignments.
            DataRoot.PerformTreeAction<IMakesInitialAssignments>(item => item.MakeInitialAssignments());
        }

        void SetDataContext(InitParameters parameters)
        {
            // WPF objects must be changed on the thread that owns them, so the assignment is
            // queued with BeginInvoke rather than made from this non-dispatcher step.
            App.Dispatcher.BeginInvoke(new Action(ApplyDataContext));
        }

        void ApplyDataContext()
        {
            // Runs later on the dispatcher. It needs both overviewWindow and DataRoot to be set by
            // the time the queued callback executes.
            overviewWindow.DataContext = DataRoot;
        }

        void CreateOverviewWindow(InitParameters parameters)
        {
            overviewWindow = new DomainInfoDirectoryManager();
            // The Closing handler is attached before the window becomes the main window, so no
            // close can bypass the console and sequencer checks.
            overviewWindow.Closing += OnMainWindowClosing;
            App.MainWindow = overviewWindow;
        }

        #endregion
    }
}
