/*
 * Starts the SmallScreen WPF front-panel process by configuring the shared TempestWpfApp init
 * pipeline. ConfigureInitParameters supplies keyed settings, and ConfigureInitOrder appends named
 * init elements to five sections defined by the base class. The order of elements carries the data
 * dependencies: the project client comes before generic storage, and the data root is built, then
 * loaded, then used for initial assignments and as the window's DataContext. The assistant is
 * built only after both the window's first render and the assigner group build have happened,
 * coordinated through two flags under a lock. Closing is intercepted so that a console or the
 * start sequencer controls shutdown.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Modifiers;
using PRIRORA.ConsoleIO;
using PRIRORA.FrontPanel.Shared;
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
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.ProjectLib;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.SmallScreen;
using PRIRORA.SmallScreen.AssignerConfig;
using PRIRORA.SmallScreen.Shared;
using PRIRORA.RalneRen.Platform;
using PRIRORA.TalbeVik;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.TempestUtils;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.ConsoleConfig;

#endregion Using Directives

namespace SmallScreen
{
    internal class SmallScreenApp : PRIRORA.TempestAppInit.TempestWpfApp
    {
        /// <summary>
        /// A static constructor runs before the first instance is created, so the meter update
        /// interval is already 40 ms when any init step of this app runs.
        /// </summary>
        static SmallScreenApp()
        {
            MeterSettings.MeterUpdateMs = 40;
        }

        public SmallScreenApp() : base()
        {
        }

        /// <summary>
        /// Set once the window has first rendered, and read together with AssignerGroupsBuilt under
        /// a lock to decide which path calls BuildAssistant.
        /// </summary>
        private bool MainWindowContentRendered { get; set; }

        /// <summary>
        /// Set right after SmallScreenGroupCreator builds the groups; it is the counterpart flag to
        /// MainWindowContentRendered.
        /// </summary>
        private bool AssignerGroupsBuilt { get; set; }

        /// <summary>
        /// Root of the data tree: created by BuildDataRoot, loaded by LoadDataRoot, walked by
        /// MakeInitialAssignments and bound as the main window's DataContext.
        /// </summary>
        private QueueSiteActivityQueue DataRoot { get; set; }
        /// <summary>
        /// Assigned by CreateAppWindow in the dispatcher main section and null before that step;
        /// ShowAppWindow and the ContentRendered handshake depend on it.
        /// </summary>
        public SmallScreenWindow s_smallScreenAppWindow { get; private set; }

        #region Base class overrides

        /// <summary>
        /// Keys take the form "Section.Parameter" and address settings for the matching base init
        /// steps; the base parameters are added first.
        /// </summary>
        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();

            this.InitParameters.AddParameter<bool>(
                "AddWpfInitSections.IsAssignerServer", true);
            this.InitParameters.AddParameter<bool>("AddWpfInitSections.HasProjectClient",
                                                   true);
            this.InitParameters.AddParameter<bool>(
                "AddWpfInitSections.HasTelnetAccessControl", true);

            // The telnet console for this process uses port 2329 with the prompt "SmallScreen" and
            // does not read from the local console.
            this.InitParameters.AddParameter<string>(
                "InitTelnetAndSeverity.Prompt", "SmallScreen");
            this.InitParameters.AddParameter<int>(
                "InitTelnetAndSeverity.TelnetPort", 2329);
            this.InitParameters.AddParameter<bool>(
                "InitTelnetAndSeverity.ReadFromConsole", false);

            this.InitParameters.AddParameter<DetectionScope>(
                "DetectNetworkAdapters.DetectionScope",
                DetectionScope.DetectApplicationNetworkAddress);

            this.InitParameters.AddParameter<NetworkComponentType>(
                "StartNetworkDatabaseDiscovery.NetworkComponentType",
                NetworkComponentType.SmallScreen);

            this.InitParameters.AddParameter<string>(
                "RegisterWithSystemStartSequencer.AppName", "CLive.SmallScreen");
            this.InitParameters.AddParameter<bool>(
                "RegisterWithSystemStartSequencer.HasGui", true);

            // Garbage-test memory thresholds, in bytes: the maximum is above the high mark, and
            // the normal mark is derived from the high mark.
            var memoryBufferMax = (long) 1836098519L;

            var memoryBufferHigh = (long) 1535450808L;

            // This is 85% of the high mark, truncated toward zero by the cast: 1535450808 × 0.85 =
            // 1305133186.8, which gives 1305133186.
            var memoryBufferNormal = (long) (memoryBufferHigh * 0.85);

            this.InitParameters.AddParameter<long>(
                "GarbageTest.MaximumMemoryUse", memoryBufferMax);

            this.InitParameters.AddParameter<long>(
                "GarbageTest.HighMemoryUse", memoryBufferHigh);

            this.InitParameters.AddParameter<long>(
                "GarbageTest.NormalMemoryUse", memoryBufferNormal);

            // Physical memory trace delta: 50 MiB
            this.InitParameters.AddParameter<long>(
                "GarbageTest.PhysicalMemoryTraceDelta", 50L * 1024 * 1024);

            // GC memory trace delta: 200 MiB
            this.InitParameters.AddParameter<long>(
                "GarbageTest.GcMemoryTraceDelta", 200L * 1024 * 1024);

            // The Sql, HdbConnection and Licensing flags are combined with bitwise OR into one
            // flags value.
            this.InitParameters.AddParameter<RalneRenInitFlags>(
                "InitRalneRen.RalneRenInitFlags", RalneRenInitFlags.Sql |
                                                    RalneRenInitFlags.HdbConnection |
                                                    RalneRenInitFlags.Licensing);
        }

        /// <summary>
        /// Each Get…Section call fetches a section from the order the base has already set up, and
        /// the matching Add… helper appends this app's elements to it; the base call runs first,
        /// before any section is fetched.
        /// </summary>
        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();
            var beginInitSection = GetWpfAppBeginInitSection();
            this.AddBeginInitElements(beginInitSection);

            var dispatcherBeginInitSection = GetWpfAppDispatcherBeginInitSection();
            this.AddDispatcherBeginInitElements(dispatcherBeginInitSection);

            var nondispatcherBeginInitSection = GetWpfAppNonDispatcherBeginInitSection();
            this.AddNonDispatcherBeginInitElements(nondispatcherBeginInitSection);

            var nondispatcherMiddleInitSection =
                GetWpfAppNonDispatcherMiddleInitSection();
            this.AddNonDispatcherMiddleInitElements(nondispatcherMiddleInitSection);

            var dispatcherMainInitSection = GetWpfAppDispatcherMainInitSection();
            this.AddDispatcherMainInitElements(dispatcherMainInitSection);
        }

        /// <summary>
        /// Overriden to use our custom layout Window
        /// </summary>
        /// <param name="parameters"></param>
        protected override void ShowAppWindow(InitParameters parameters)
        {
            // Uses the window built by CreateAppWindow. Any exception, including one raised
            // because the window does not exist yet, is traced as an error instead of being
            // thrown.
            try
            {
                s_smallScreenAppWindow.TryShowAppWindow();
            }
            catch (Exception ex)
            {
                PriroraApp.s_trace.TraceEvent(TraceEventType.Error, 0, "ShowAppWindow: Failed to show app Window: {0}", ex);
            }
        }

        protected override void ConfigureNetworkGroupSettings(InitParameters parameters)
        {
            // The Cpu component becomes master for LiveConsole endpoints and for surface IDs, and
            // the assigner control view model receives the shared SurfaceIdProvider singleton.
            NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.LiveConsole, NetworkComponentType.Cpu);
            NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.Cpu);
            AssignerControlViewModel.SetSurfaceIdProvider(Singleton<SurfaceIdProvider>.Instance);
        }

        protected override PRIRORA.AssignerLib.Assigner CreateAssigner(InitParameters parameters)
        {
            // Supplies the SmallScreen-specific Assigner subclass when the base init asks for an
            // assigner.
            return new SmallScreenAssigner();
        }

        #endregion

        #region Initialisation

        #region Init Sections

        private void AddBeginInitElements(InitSection beginSection)
        {
            // AddBefore places type registration ahead of "InitialiseAssigner", so the Dante and
            // SolraLor event args are known before the assigner initialises.
            beginSection.AddBefore("InitialiseAssigner",
                                   this.CreateInitElement(
                                       "SmallScreenApp.RegisterKnownTypes",
                                       this.RegisterKnownTypes));

            // Appended after the elements already in the begin section, so the screen
            // configuration is constructed from ScreenConfiguration.xml only after those steps.
            beginSection.AddLast(this.CreateInitElement("ScreenConfiguration",
                                                        parameters => new ScreenConfiguration("ScreenConfiguration.xml")));
        }

        private void AddDispatcherBeginInitElements(InitSection dispatcherBeginSection)
        {
            // Category names load from the Ralvodor directory before the Ralvodor bitmaps that
            // follow, because AddLast keeps call order.
            dispatcherBeginSection.AddLast(
                this.CreateInitElement(
                    "Ralvodor and Path name categories",
                    parameters => CategoryNames.Instance.Init(SystemFilePaths.RalvodorDir)));

            dispatcherBeginSection.AddLast(
                this.CreateInitElement(
                    "Ralvodor Bitmap cache", parameters => RalvodorImages.Instance.LoadRalvodorImages()));

            // Each image category is loaded from its subdirectories into BitmapImageCache as its
            // own named init step, in the order listed.
            dispatcherBeginSection.AddLast(
                this.CreateInitElement(
                    "Uncategorised Bitmap cache", parameters => BitmapImageCache.AddImagesFromSubDirs(
                        BitmapImageCache.ImageCategory.Generic)));

            dispatcherBeginSection.AddLast(
                this.CreateInitElement(
                    "Modal Dialog Bitmap cache", parameters => BitmapImageCache.AddImagesFromSubDirs(
                        BitmapImageCache.ImageCategory.ModalDialog)));

            dispatcherBeginSection.AddLast(
                this.CreateInitElement(
                    "Interop Bitmap cache", parameters => BitmapImageCache.AddImagesFromSubDirs(
                        BitmapImageCache.ImageCategory.Interop)));

            dispatcherBeginSection.AddLast(
                this.CreateInitElement(
                    "Manual Routing Bitmap cache", parameters => BitmapImageCache.AddImagesFromSubDirs(
                        BitmapImageCache.ImageCategory.ManualRouting)));

            dispatcherBeginSection.AddLast(
                this.CreateInitElement(
                    "FX Bitmap cache", parameters => BitmapImageCache.AddImagesFromSubDirs(
                        BitmapImageCache.ImageCategory.Fx, 3)));
        }

        private void AddNonDispatcherBeginInitElements(InitSection nondispatcherBeginSection)
        {
            // Elements here run in the order they are added, and later ones depend on earlier
            // ones.
            nondispatcherBeginSection.AddLast(this.CreateInitElement(
                                       "Meter Settings Controls",
                                       parameters =>
                                       {
                                           TempestMeterSettingsControls
                                               .CreateAssignerControls();
                                       }));

            nondispatcherBeginSection.AddLast(this.CreateInitElement(
                                       "Multi-Touch Handler",
                                       parameters => new MultiTouchHandler(false)));

            nondispatcherBeginSection.AddLast(this.CreateInitElement(
                                       "Meter Data Receiver",
                                       parameters => { Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.ConsolidatedChannel); }));

            // Must stay ahead of "Generic Storage Project Items", because that step reads
            // Project.Instance.Client, which this step initialises.
            nondispatcherBeginSection.AddLast(
                this.CreateInitElement(
                    "Local Project Client", this.CreateLocalProjectClient));

            nondispatcherBeginSection.AddLast(this.CreateInitElement(
                                       "Generic Storage Project Items", parameters =>
                                       {
                                           // Built with the project client and a null type list,
                                           // since default of an interface type is null; the
                                           // instance is discarded right after construction.
                                           _ = new GenericStorageProjectItemDictionary(
                                               Singleton<Project>.Instance.Client,
                                               default(IEnumerable<GenericStorageProjectItemType>));
                                       }));

            nondispatcherBeginSection.AddLast(this.CreateInitElement(
                                       "Layer Manager",
                                       parameters =>
                                       {
                                           // The static LayerManager flags are set before
                                           // EnsureCreation is called in the same step.
                                           LayerManager.Flags = LayerManagerFlags.ShowSelectedSurface |
                                                                        LayerManagerFlags.TrackPrimarySurface;

                                           Singleton<LayerManager>.Instance.EnsureCreation();
                                       }));

            nondispatcherBeginSection.AddLast(this.CreateInitElement(
                                       "MouseTouchSettings Controls",
                                       paramters =>
                                       {
                                           Singleton<MouseTouchSettingsStorage>.Instance
                                              .CreateAssignerControls();
                                       }));

            nondispatcherBeginSection.AddLast(this.CreateInitElement(
                                       "Slave Soft Key Function Groups",
                                       parameters => new SlaveSoftKeyFunctionGroups()));

            nondispatcherBeginSection.AddLast(
                this.CreateInitElement("Tile Config",
                                       parameters => new StubSerializerActivityQueue()));

            // The progress markers at 20 and 40 bracket the data-root, function and assignment
            // steps.
            nondispatcherBeginSection.AddLast(
                this.CreateInitProgressReporter(20));
            // Build, Load, Create Functions, group configuration and initial assignments keep this
            // order: Load and MakeInitialAssignments dereference the DataRoot that Build creates.
            nondispatcherBeginSection.AddLast(
                this.CreateInitElement("Build Data Root", this.BuildDataRoot));
            nondispatcherBeginSection.AddLast(
                this.CreateInitElement("Load Data Root", this.LoadDataRoot));
            nondispatcherBeginSection.AddLast(
                this.CreateInitElement(
                    "Create Functions", parameters => CreateFunctions()));
            // Completing this step sets AssignerGroupsBuilt; if the window has already rendered,
            // it also triggers BuildAssistant.
            nondispatcherBeginSection.AddLast(
                this.CreateInitElement(
                    "Function and Control Groups",
                    this.ConfigureFunctionAndControlGroups));
            nondispatcherBeginSection.AddLast(
                this.CreateInitElement("Make Initial Assignments",
                                       this.MakeInitialAssignments));
            nondispatcherBeginSection.AddLast(
                this.CreateInitProgressReporter(40));
        }

        private void AddNonDispatcherMiddleInitElements(InitSection nondispatcherMiddleSection)
        {
            // Queues the DataContext binding, then marks the project client ready for load, then
            // creates its connectivity command handler.
            nondispatcherMiddleSection.AddLast(
                this.CreateInitElement("Set DataContext", this.SetDataContext));
            nondispatcherMiddleSection.AddLast(
                this.CreateInitElement(
                    "Set Project Client Ready For Load",
                    parameters => Singleton<Project>.Instance.SetClientReadyForLoad()));
            nondispatcherMiddleSection.AddLast(
                this.CreateInitElement(
                    "Project Client Connectivity Command Handler",
                    parameters => Singleton<Project>.Instance.CreateClientConnectivityHandler()));
        }

        private void AddDispatcherMainInitElements(InitSection dispatcherMainSection)
        {
            // Creates the window first, then the modal dialog display and the console config
            // manager; ShowAppWindow uses the window created here.
            dispatcherMainSection.AddLast(
                this.CreateInitElement(
                    "Create SmallScreen Window", CreateAppWindow));
            dispatcherMainSection.AddLast(
                this.CreateInitElement(
                    "Modal Dialog Display", CreateModalDialog));
            dispatcherMainSection.AddLast(
                this.CreateInitElement(
                    "Console Config Manager",
                    parameters => Singleton<ConsoleConfigManagerClient>.Instance.Initialise()));
        }

        #endregion

        #region Init Task functions

        private void RegisterKnownTypes(InitParameters parameters)
        {
            RemoteDevicesUtil.RegisterAssignerEventArgsForDanteTypes();
            ConsoleIoUtils.RegisterAssignerEventArgsForSolraLorTypes();
        }

        /// <summary>
        /// Builds the fixed function objects during init: a ZeroFunction, the global selection
        /// groups SelectThumb, SelectMG and SelectVCA, a cue toggle with a colour-follow modifier
        /// on the tile, and a global favourite-view soft key.
        /// </summary>
        private static void CreateFunctions()
        {
            var test = new ZeroFunction();

            FunctionGroup functionGroup = new SelectionGroup(
                "SelectThumb", 12, AssignerRegularity.Global);
            functionGroup = new SelectionGroup("SelectMG", 11, AssignerRegularity.Global);

            functionGroup = new SelectionGroup("SelectVCA", 36, AssignerRegularity.Global);

            var sceneListToggleFunction = new ToggleSwitchFunction(
                "SceneListToggle", AssignerRegularity.Cue, stateNames: null);

            // The modifier wraps the toggle function, at cue regularity and at the tile location.
            var inputRouteAssignButtonManifestation = new BaseColourFollowModifier(
                new[] { sceneListToggleFunction }, "Cue Navigator Fire",
                AssignerRegularity.Cue, location: AssignerFunctionLocation.Tile);

            var testSoftKey = new SelectedSSFavouriteViewFunction(
                                            "SelectControlTileEQ", AssignerRegularity.Global);
        }

        /// <summary>
        /// Passes ScreenConfigurationClientInit, which hooks command-mode changes after late init,
        /// and then keeps the resulting client in ProjectClient.
        /// </summary>
        private void CreateLocalProjectClient(InitParameters initParameters)
        {
            Singleton<Project>.Instance.InitClient(
                new ScreenConfigurationClientInit());
            ProjectClient = Singleton<Project>.Instance.Client;
        }

        private void BuildDataRoot(InitParameters initParameters)
        {
            // Creates only the root; its contents are loaded by the next element, LoadDataRoot.
            this.DataRoot = new QueueSiteActivityQueue();
        }

        private void LoadDataRoot(InitParameters initParameters)
        {
            // Requires BuildDataRoot to have run first, because DataRoot is null until then.
            this.DataRoot.Load();
        }

        private void ConfigureFunctionAndControlGroups(InitParameters initParameters)
        {
            // Marks the groups as built immediately after building them, which may start the
            // assistant build.
            SmallScreenGroupCreator.BuildGroups();
            this.OnAssignerGroupsBuilt();
        }

        private void MakeInitialAssignments(InitParameters initParameters)
        {
            // Walks the data tree and calls MakeInitialAssignments on the items that implement
            // IMakesInitialAssignments.
            this.DataRoot.PerformTreeAction<IMakesInitialAssignments>(item => item.MakeInitialAssignments());
        }

        private void SetDataContext(InitParameters initParameters)
        {
            // WPF objects belong to the dispatcher thread and this step runs in a non-dispatcher
            // section, so the assignment is queued with BeginInvoke. The step returns before the
            // assignment runs, and App.MainWindow must be set by the time it does.
            this.App.Dispatcher.BeginInvoke(
                new Action(
                    () =>
                    {
                        this.App.MainWindow.DataContext = this.DataRoot;
                    }));
        }

        private void CreateAppWindow(InitParameters initParameters)
        {
            // Handlers are attached before the window becomes MainWindow, so its first
            // ContentRendered is caught.
            s_smallScreenAppWindow = new SmallScreenWindow();
            s_smallScreenAppWindow.ContentRendered += this.MainWindow_ContentRendered;
            s_smallScreenAppWindow.Closing += SmallScreenAppWindow_Closing;
            this.App.MainWindow = s_smallScreenAppWindow;
        }

        private void CreateModalDialog(InitParameters parameters)
        {
            // Registers a dialog client for the SmallScreen component that displays dialogs
            // through this app.
            DialogClient.CreateClient(ComponentType.SmallScreen,
                                      new SmallScreenModalDialogDisplay(this.App));
        }
        #endregion

        #region Handlers

        /// <summary>
        /// Detaches itself after the first render, records that render, and under the lock reads
        /// whether the groups are already built. Because the flag write and the read of the other
        /// flag share one lock with OnAssignerGroupsBuilt, whichever of the two finishes second
        /// sees both flags true. For example, if the groups were built first, this handler calls
        /// BuildAssistant. BuildAssistant is called outside the lock.
        /// </summary>
        private void MainWindow_ContentRendered(object sender, EventArgs e)
        {
            // If the current application is not PRIRORA.SmallScreen.App, nothing is recorded and
            // this path never builds the assistant.
            var smallScreenApp = PRIRORA.SmallScreen.App.Current as PRIRORA.SmallScreen.App;
            if (smallScreenApp != null)
            {
                smallScreenApp.MainWindow.ContentRendered -= this.MainWindow_ContentRendered;

                bool buildNow;
                lock (smallScreenApp)
                {
                    this.MainWindowContentRendered = true;
                    buildNow = this.AssignerGroupsBuilt;
                }

                if (buildNow)
                {
                    smallScreenApp.BuildAssistant();
                }
            }
        }

        /// <summary>
        /// Mirror of MainWindow_ContentRendered: sets AssignerGroupsBuilt and builds the assistant
        /// only if rendering has already happened.
        /// </summary>
        private void OnAssignerGroupsBuilt()
        {
            var smallScreenApp = PRIRORA.SmallScreen.App.Current as PRIRORA.SmallScreen.App;
            if (smallScreenApp != null)
            {
                bool buildNow;
                lock (smallScreenApp)
                {
                    this.AssignerGroupsBuilt = true;
                    buildNow = this.MainWindowContentRendered;
                }

                if (buildNow)
                {
                    smallScreenApp.BuildAssistant();
                }
            }
        }

        /// <summary>
        /// On a console, closing is always cancelled. Otherwise, under the start sequencer, closing
        /// becomes an exit request; in any other case the window closes normally.
        /// </summary>
        private static void SmallScreenAppWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (ProcessUtil.IsOnAConsole)
            {
                e.Cancel = true;
            }
            else if (SystemStartSequencerClient.IsStartedUsingSss)
            {
                // Request it from the SSS and cancel the exit (this is so the SSS can control when we do it).
                SystemStartSequencerClient.Instance.RequestExit();
                e.Cancel = true;
            }
        }
        #endregion
        #endregion
    }
}
