/*
 * Configures and orders the start-up of the overview screen application on top of PriroraWpfApp.
 * ConfigureInitParameters adds named settings, and ConfigureInitOrder appends named init elements
 * to the base's begin, non-dispatcher, middle and dispatcher sections. The data root is built,
 * loaded, grouped and given its initial assignments in the non-dispatcher begin section. The
 * window and the dialog client are created in the dispatcher main section. Two pieces of state
 * link these steps: the instance DataRoot and the static overviewWindow, which the static dialog
 * and closing handlers read. Every step that uses the window needs CreateOverviewWindow to have
 * run first.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using PRIRORA.AssignerNetworked;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Primitives;
using PRIRORA.ModalDialogLib;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.ViewModel;
using PRIRORA.GUIUtils.Images;
using PRIRORA.MultiTouchDrivers;
using PRIRORA.AssignerLatencyManagerLib;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.RalneRen.Platform;
using PRIRORA.TalbeVik;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.TempestUtils;
using PRIRORA.ViewModel.ConsoleConfig;
using PRIRORA.ScreenConfigurationLib;

namespace OverviewScreen
{
    internal sealed class OverviewScreenApp : PriroraWpfApp
    {
        /// <summary>
        /// This field is static so that the static handlers can reach it. It stays null until
        /// CreateOverviewWindow runs, and ShowAppWindow, ApplyDataContext and OnDialogStatusChange
        /// all dereference it.
        /// </summary>
        static BuilderSettingsMethodTree overviewWindow;
        ConditionProviderMethodTree dataRoot;

        /// <summary>
        /// The type initializer runs once, before the first use of OverviewScreenApp. That sets the
        /// meter update interval to 40 ms before any instance configures its start-up.
        /// </summary>
        static OverviewScreenApp()
        {
            MeterSettings.MeterUpdateMs = 40;
        }

        /// <summary>
        /// This is null until the Build Data Root element runs. Load Data Root, Make Initial
        /// Assignments and ApplyDataContext all read it, so they must stay after that element.
        /// </summary>
        public ConditionProviderMethodTree DataRoot
        {
            get { return dataRoot; }
            private set { dataRoot = value; }
        }

        #region ConfigureInitParameters

        /// <summary>
        /// The base parameters are added first and these settings are added after them. Each key is
        /// written as an init step name, a dot and a setting name, and the value's type comes from
        /// the generic argument or is inferred from the literal.
        /// </summary>
        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();
            InitParameters.AddParameter(@"AddWpfInitSections.IsAssignerServer",
                                        true);
            InitParameters.AddParameter(
                @"AddWpfInitSections.HasTelnetAccessControl",
                true);
            InitParameters.AddParameter("InitTelnetAndSeverity.Prompt",
                                        "OverviewScreen");
            InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort",
                                        2323);
            InitParameters.AddParameter(
                "InitTelnetAndSeverity.ReadFromConsole",
                false);
            InitParameters.AddParameter<DetectionScope>(
                "DetectNetworkAdapters.DetectionScope",
                DetectionScope.Gateways);
            InitParameters.AddParameter<NetworkComponentType>(
                "StartNetworkDatabaseDiscovery.NetworkComponentType",
                NetworkComponentType.OverviewScreenMaster);
            InitParameters.AddParameter(
                @"RegisterWithSystemStartSequencer.AppName",
                "CLive.OverviewScreen");
            InitParameters.AddParameter(
                @"RegisterWithSystemStartSequencer.HasGui",
                true);
            // The three thresholds are ordered maximum above high above normal. The normal level
            // comes from the high level: 966367641 × 0.85 = 821412494.85, which the long cast
            // truncates to 821412494. Because they are constants, a change to highMemoryUse also
            // moves normalMemoryUse.
            const long maximumMemoryUse = 1181116006L;
            const long highMemoryUse = 966367641L;
            const long normalMemoryUse = (long)(highMemoryUse * 0.85);
            InitParameters.AddParameter<long>(
                @"GarbageTest.MaximumMemoryUse",
                maximumMemoryUse);
            InitParameters.AddParameter<long>(
                @"GarbageTest.HighMemoryUse",
                highMemoryUse);
            InitParameters.AddParameter<long>(
                @"GarbageTest.NormalMemoryUse",
                normalMemoryUse);
            // The three init flags are combined with a bitwise OR into one value.
            InitParameters.AddParameter(
                @"InitRalneRen.RalneRenInitFlags",
                RalneRenInitFlags.DisableSchemeExtensions |
                RalneRenInitFlags.InitPriroraMonitor |
                RalneRenInitFlags.InitProcessUtil);
        }

        #endregion

        #region ConfigureInitOrder

        /// <summary>
        /// The base order is set first. Each helper then appends to the section that its matching
        /// getter returns, using AddLast, so within a section the elements keep the order in which
        /// they are added below.
        /// </summary>
        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();
            AddBeginInitElements(GetWpfAppBeginInitSection());
            AddDispatcherBeginInitElements(GetWpfAppDispatcherBeginInitSection());
            AddNonDispatcherBeginInitElements(GetWpfAppNonDispatcherBeginInitSection());
            AddNonDispatcherMiddleInitElements(GetWpfAppNonDispatcherMiddleInitSection());
            AddDispatcherMainInitElements(GetWpfAppDispatcherMainInitSection());
        }

        #endregion

        /// <summary>
        /// Both the console master and the cable table server are set as endpoint masters, but only
        /// the cable table server is set as surface id master. The assigner view model gets its
        /// surface ids from the shared SurfaceIdProvider singleton.
        /// </summary>
        protected override void ConfigureNetworkGroupSettings(
            InitParameters parameters)
        {
            NetworkConnectionManager.Instance.SetEndpointMaster(
                NetworkComponentType.ConsoleMaster,
                NetworkComponentType.CableTableServer);
            NetworkConnectionManager.Instance.SetSurfaceIdMaster(
                NetworkComponentType.CableTableServer);
            AssignerControlViewModel.SetSurfaceIdProvider(
                Singleton<SurfaceIdProvider>.Instance);
        }

        /// <summary>
        /// Every call returns a new OverviewAssigner, whose constructor hooks assigner status
        /// messages to the status bar.
        /// </summary>
        protected override Assigner CreateAssigner(InitParameters parameters)
        {
            return new OverviewAssigner();
        }

        void AddBeginInitElements(InitSection section)
        {
            section.AddLast(CreateInitElement(@"ScreenConfiguration",
                                                       new InitElementImpl(
                                                           delegate
                                                               {
                                                                   // The object is built and then thrown away, so only
                                                                   // what its constructor does remains. The cast makes
                                                                   // null pick the string-typed constructor overload.
                                                                   new ScreenConfiguration((string)null);
                                                               })));
        }

        void AddDispatcherBeginInitElements(InitSection section)
        {
            section.AddLast(CreateInitElement(@"Bitmap Image Cache",
                                                       new InitElementImpl(
                                                           delegate
                                                               {
                                                                   // This is the only element in the dispatcher begin
                                                                   // section. It loads the video board configuration
                                                                   // image category, passing 0 as the second argument.
                                                                   BitmapImageCache.AddImagesFromSubDirs(
                                                                       BitmapImageCache.ImageCategory.VideoBoardConfiguration,
                                                                       0);
                                                               })));
        }

        void AddNonDispatcherBeginInitElements(InitSection section)
        {
            section.AddLast(CreateInitElement(@"Status Bar",
                                                       new InitElementImpl(
                                                           delegate
                                                               {
                                                                   // The status bar is the first element in this
                                                                   // section, so it is initialised before the meter,
                                                                   // function and data root elements that follow it.
                                                                   Singleton
                                                                       <StatusBar>
                                                                       .Instance
                                                                       .Initialise(
                                                                           "Overview Status Bar",
                                                                           AssignerRegularity
                                                                               .Occasional,
                                                                           0);
                                                               })));
            section.AddLast(
                CreateInitElement(@"Multi-Touch Handler",
                                  new InitElementImpl(
                                      delegate
                                          {
                                              // As with ScreenConfiguration, the handler is built
                                              // with false and no reference to it is kept.
                                              new
                                              MultiTouchHandler
                                              (false);
                                          })));
            section.AddLast(CreateInitElement(@"Meter Data Receiver",
                                                       new InitElementImpl(
                                                           delegate
                                                               {
                                                                   // The meter receiver is set up as a client before
                                                                   // the meter settings element below creates its
                                                                   // assigner controls.
                                                                   Singleton
                                                                       <MeterDataReceiver>
                                                                       .Instance
                                                                       .Init(
                                                                           MeterDataChannel
                                                                               .Client);
                                                               })));
            section.AddLast(
                CreateInitElement("Meter Settings Controls",
                                  new InitElementImpl(
                                      delegate
                                          {
                                              Singleton
                                                  <MeterSettings>.Instance
                                                  .
                                                  CreateAssignerControls();
                                          })));
            section.AddLast(CreateInitElement(
                @"Console Config Manager Client",
                new InitElementImpl(
                    delegate
                        {
                            Singleton
                                <ConsoleConfigManagerClient>.Instance
                                .Initialise();
                        })));
            section.AddLast(CreateInitElement(@"LayerManager",
                                                       new InitElementImpl(
                                                           delegate
                                                               {
                                                                   // This is a plain assignment, not an OR, so it
                                                                   // replaces any LayerManager flags already set with
                                                                   // DelayModeChange alone.
                                                                   LayerManager
                                                                       .Flags =
                                                                       LayerManagerFlags
                                                                           .DelayModeChange;
                                                               })));
            section.AddLast(CreateInitElement(
                "Create Functions",
                new InitElementImpl(
                    delegate
                        {
                            // Both functions are created before Build Data Root, so they already
                            // exist when the tree is loaded and the initial assignments are made.
                            // Neither result is stored here.
                            BankNameFunction.Create(
                                "OverviewNoPadding",
                                41,
                                true);
                            new
                            SelectionFunction(
                                "OverviewMeterExpanded",
                                0,
                                AssignerRegularity.Occasional,
                                0,
                                false,
                                true,
                                LedColourType.Off
                                );
                        })));
            // The progress reporters at 20 and 40 sit on either side of the data root steps.
            section.AddLast(
                CreateInitProgressReporter(20));
            // These steps must stay in this order: build creates DataRoot, load fills it, groups
            // are built, and then initial assignments are made. Moving one earlier would leave
            // DataRoot null or not yet loaded.
            section.AddLast(CreateInitElement(
                "Build Data Root",
                new InitElementImpl(
                    BuildDataRoot)));
            section.AddLast(
                CreateInitElement(@"Load Data Root",
                                  new InitElementImpl(LoadDataRoot)));
            section.AddLast(CreateInitElement(
                @"Function and Control Groups",
                new InitElementImpl(
                    delegate
                        {
                            // A new ComponentTreeMethodTree is created only to call BuildGroups,
                            // and then it is dropped. This step comes after Load Data Root.
                            new
                            ComponentTreeMethodTree
                            ().BuildGroups();
                        })));
            section.AddLast(
                CreateInitElement(
                    @"Make Initial Assignments",
                    new InitElementImpl(
                        MakeInitialAssignments)));
            section.AddLast(
                CreateInitProgressReporter(40));
        }

        void AddNonDispatcherMiddleInitElements(InitSection section)
        {
            // This section is not a dispatcher section, so the element only queues
            // ApplyDataContext on the application dispatcher and does not touch the window
            // directly.
            section.AddLast(CreateInitElement(@"Set DataContext",
                                                       new InitElementImpl(
                                                           SetDataContext)));
        }

        void AddDispatcherMainInitElements(InitSection section)
        {
            section.AddLast(
                CreateInitElement(@"Create Overview Window",
                                  new InitElementImpl(
                                      CreateOverviewWindow)));
            // The display is passed to DialogClient and then subscribed. From then on, each
            // Display or Hide it raises goes through OnDialogStatusChange and switches the
            // window's hit testing.
            section.AddLast(CreateInitElement(
                @"Overview Modal Dialog Display",
                new InitElementImpl(
                    delegate
                        {
                            var displayServer =
                                new
                                OverviewDialogDisplay();
                            DialogClient.CreateClient(
                                ComponentType.FrontPanel,
                                displayServer);
                            displayServer.
                                DialogStatusChange +=
                                OnDialogStatusChange;
                        })));
            // This initialises the same ConsoleConfigManagerClient singleton as the Console Config
            // Manager Client element. That element runs in the non-dispatcher begin section, while
            // this one runs in the dispatcher main section.
            section.AddLast(CreateInitElement(
                @"Console Config Manager",
                new InitElementImpl(
                    delegate
                        {
                            Singleton
                                <ConsoleConfigManagerClient
                                >.Instance
                                .Initialise();
                        })));
        }

        /// <summary>
        /// This needs CreateOverviewWindow to have run, because the static overviewWindow is
        /// dereferenced with no null check.
        /// </summary>
        protected override void ShowAppWindow(InitParameters parameters)
        {
            overviewWindow.Increase();
        }

        /// <summary>
        /// The change is queued on the application dispatcher with BeginInvoke, so it is not made
        /// on the thread that raised the event. For example, Display passes a copy of the data, so
        /// the window stops taking hits while a dialog is shown. Hide passes null, so hit testing
        /// comes back.
        /// </summary>
        static void OnDialogStatusChange(DisplayData displayData)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(
                                                           delegate
                                                               {
                                                                   overviewWindow
                                                                           .IsHitTestVisible
                                                                       =
                                                                       displayData
                                                                       == null;
                                                               }));
        }

        /// <summary>
        /// On a console, closing is always cancelled and the start sequencer is never asked.
        /// Otherwise, if the app was started by the sequencer, an exit is requested from it and
        /// this close is cancelled. In any other case the window closes normally.
        /// </summary>
        static void OnWindowClosing(object sender,
                                         CancelEventArgs e)
        {
            if (ProcessUtil.IsOnAConsole)
            {
                e.Cancel = true;
                return;
            }
            if (SystemStartSequencerClient.IsStartedUsingSss)
            {
                SystemStartSequencerClient.Instance.RequestExit();
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Each call replaces DataRoot with a new, unloaded tree, so this step must come before
        /// Load Data Root.
        /// </summary>
        void BuildDataRoot(InitParameters parameters)
        {
            DataRoot = new ConditionProviderMethodTree();
        }

        void LoadDataRoot(InitParameters parameters)
        {
            DataRoot.Load();
        }

        /// <summary>
        /// The delegate's parameter is typed as IMakesInitialAssignments. Whatever
        /// PerformTreeAction hands to it gets MakeInitialAssignments called, and that needs
        /// DataRoot to be built and loaded already.
        /// </summary>
        void MakeInitialAssignments(InitParameters parameters)
        {
            DataRoot.PerformTreeAction(
                delegate(IMakesInitialAssignments assignments)
                    {
                        assignments.MakeInitialAssignments();
                    });
        }

        void SetDataContext(InitParameters parameters)
        {
            // App.Dispatcher is used because this element runs outside the dispatcher. The call
            // returns at once, and ApplyDataContext runs later on the UI thread.
            App.Dispatcher.BeginInvoke(new Action(ApplyDataContext));
        }

        /// <summary>
        /// This runs on the dispatcher. When it executes, both overviewWindow and DataRoot must
        /// already be set, or the assignment throws or binds null.
        /// </summary>
        void ApplyDataContext()
        {
            overviewWindow.DataContext = DataRoot;
        }

        /// <summary>
        /// The closing handler is hooked before the window becomes MainWindow. The window is stored
        /// in the static field that the dialog and closing handlers and ShowAppWindow read.
        /// </summary>
        void CreateOverviewWindow(InitParameters parameters)
        {
            overviewWindow = new BuilderSettingsMethodTree();
            overviewWindow.Closing += OnWindowClosing;
            App.MainWindow = overviewWindow;
        }
    }
}
