/*
 * Startup for the overview WPF application. A static constructor sets the meter update interval,
 * then the overrides supply init parameters, network masters and the assigner. Named init elements
 * are appended to the base class's init sections. The data root is built, loaded and given initial
 * assignments, then queued onto the dispatcher as the window's DataContext. The static window
 * field is shared by the dialog status handler, ShowAppWindow and BuildProject, so each of them
 * relies on SortStream having created the window first.
 */
using System;
using System.ComponentModel;
using System.Windows;
using PRIRORA.GUIUtils;
using PRIRORA.ModalDialogLib;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.ProjectLib;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GUIUtils.Images;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.MultiTouchDrivers;
using PRIRORA.NetworkTypes;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.RalneRen.AppInit;
using PRIRORA.RalneRen.Platform;
using PRIRORA.TalbeVik;
using PRIRORA.StatusBarLib;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.TempestUtils;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.ConsoleConfig;

namespace OverviewScreen
{
    internal sealed class GroupSetOutlineAttribute : PriroraWpfApp
    {
        

        /// <summary>
        /// Null until SortStream runs. It is static so the static dialog and closing handlers can
        /// reach it.
        /// </summary>
        private static DiskTableOutlineAttribute parentPath;

        




        static GroupSetOutlineAttribute()
        {
            // Runs once, before the first instance is created, so the interval is in place before
            // any meter init element runs.
            MeterSettings.MeterUpdateMs = 40;
        }

        




        public GroupSetOutlineAttribute()
        {
        }

        


        /// <summary>
        /// Null until the "Build Data Root" element runs ReduceProject. SaveMenu, SplitContext and
        /// BuildProject all dereference it.
        /// </summary>
        public FunctionScopeOutlineAttribute DataRoot { get; private set; }





        #region protected members - overridable

        



        protected override void ConfigureInitParameters()
        {
            // Base parameters are added first, and the entries below follow them.
            base.ConfigureInitParameters();

            InitParameters.AddParameter("AddWpfInitSections.IsAssignerServer", true);
            InitParameters.AddParameter("AddWpfInitSections.HasTelnetAccessControl", true);

            InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "OverviewScreen");
            InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", 2323);
            InitParameters.AddParameter("InitTelnetAndSeverity.ReadFromConsole", false);

            InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.Internal);
            InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.Overview);
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.AppName", "CLive.OverviewScreen");
            InitParameters.AddParameter("RegisterWithSystemStartSequencer.HasGui", true);

            // 2560 × 1024 × 1024 = 2,684,354,560 bytes. High is 90% of that, 2,415,919,104. Normal
            // is 85% of high, 2,053,531,238.4, truncated to 2,053,531,238 by the long cast, which
            // is about 76.5% of the maximum.
            const long maxMemoryUse = 2560L * 1024 * 1024;

            const long memoryUseHigh = (long)(maxMemoryUse * 0.90);
            const long memoryUseNormal = (long)(memoryUseHigh * 0.85);

            InitParameters.AddParameter("GarbageTest.MaximumMemoryUse", maxMemoryUse);
            InitParameters.AddParameter("GarbageTest.HighMemoryUse", memoryUseHigh);
            InitParameters.AddParameter("GarbageTest.NormalMemoryUse", memoryUseNormal);

            InitParameters.AddParameter("InitRalneRen.RalneRenInitFlags", RalneRenInitFlags.UsePerformanceSystem
                | RalneRenInitFlags.UseComponentMonitor
                | RalneRenInitFlags.Use32BitOnly);
        }

        


        protected override void ConfigureInitOrder()
        {
            // The base order is set up first; each helper then appends its elements to the end of
            // the section it is given, so elements run in AddLast order within that section.
            base.ConfigureInitOrder();

            ClearImage(GetWpfAppBeginInitSection());
            UncheckView(GetWpfAppDispatcherBeginInitSection());
            SelectAssistant(GetWpfAppNonDispatcherBeginInitSection());
            OpenAction(GetWpfAppNonDispatcherMiddleInitSection());
            CleanDrive(GetWpfAppDispatcherMainInitSection());
        }

        


        protected override void ConfigureNetworkGroupSettings(InitParameters parameters)
        {
            NetworkConnectionManager.Instance.SetEndpointMaster(NetworkComponentType.Server, NetworkComponentType.RemoteControl);
            NetworkConnectionManager.Instance.SetSurfaceIdMaster(NetworkComponentType.RemoteControl);

            AssignerControlViewModel.SetSurfaceIdProvider(Singleton<SurfaceIdProvider>.Instance);
        }

        

        /// <summary>
        /// Returns the network assigner whose clients target the local server and the master remote
        /// control, matching the endpoint masters set in ConfigureNetworkGroupSettings.
        /// </summary>
        protected override Assigner CreateAssigner(InitParameters parameters)
        {
            return new ContextTypeOutlineAttribute();
        }

        #endregion

        #region private members

        
        private void ClearImage(InitSection lockCache)
        {
            lockCache.AddLast(CreateInitElement("ScreenConfiguration", initParams => new ScreenConfiguration(null)));
        }

        

        private void UncheckView(InitSection lockCache)
        {
            lockCache.AddLast(CreateInitElement("Bitmap Image Cache", initParams => BitmapImageCache.AddImagesFromSubDirs(BitmapImageCache.ImageCategory.Overview)));
        }

        

        private void SelectAssistant(InitSection lockCache)
        {
            lockCache.AddLast(CreateInitElement("Status Bar", initParams => Singleton<StatusBar>.Instance.Initialise("Overview Status Bar", AssignerRegularity.Slave)));
            lockCache.AddLast(CreateInitElement("Multi-Touch Handler", initParams => new MultiTouchHandler(false)));
            lockCache.AddLast(CreateInitElement("Meter Data Receiver", initParams => Singleton<MeterDataReceiver>.Instance.Init(MeterDataChannel.Upstream)));
            lockCache.AddLast(CreateInitElement("Meter Settings Controls", initParams => Singleton<MeterSettings>.Instance.CreateAssignerControls()));
            lockCache.AddLast(CreateInitElement("Console Config Manager Client", initParams => Singleton<ConsoleConfigManagerClient>.Instance.Initialise()));
            // This must stay before "Generic Storage Project Items", which casts the project
            // client that OrderPath initialises.
            lockCache.AddLast(CreateInitElement("Local Project Client", OrderPath));

            lockCache.AddLast(CreateInitElement("Generic Storage Project Items", initParams => new GenericStorageProjectItemDictionary((IProjectClient)Singleton<Project>.Instance.Client, null)));
            lockCache.AddLast(CreateInitElement("LayerManager", initParams => LayerManager.Flags = LayerManagerFlags.Channel | LayerManagerFlags.Bank | LayerManagerFlags.Name));
            lockCache.AddLast(CreateInitElement("Create Functions", initParams => { BankNameFunction.Create("OverviewNoPadding", 0x29, true); new SelectionFunction("OverviewMeterExpanded", 0, AssignerRegularity.Slave); }));

            // Progress reporters at 20 and 40 bracket the data root steps.
            lockCache.AddLast(CreateInitProgressReporter(20));
            // Build, load, group and assign must stay in this order. Load and assign dereference
            // DataRoot, which only exists after the build step.
            lockCache.AddLast(CreateInitElement("Build Data Root", ReduceProject));
            lockCache.AddLast(CreateInitElement("Load Data Root", SaveMenu));

            lockCache.AddLast(CreateInitElement("Function and Control Groups", initParams => new DatabaseConverterOutlineAttribute().BuildGroups()));
            lockCache.AddLast(CreateInitElement("Make Initial Assignments", SplitContext));

            lockCache.AddLast(CreateInitProgressReporter(40));
        }

        

        private void OpenAction(InitSection lockCache)
        {
            // Setting DataContext is only queued here, because this section runs off the
            // dispatcher and WPF elements must be touched on their own thread.
            lockCache.AddLast(CreateInitElement("Set DataContext", PublishPath));
        }

        

        private void CleanDrive(InitSection lockCache)
        {
            // Creates the window that ShowAppWindow and the dialog handler later dereference.
            lockCache.AddLast(CreateInitElement("Create Overview Window", SortStream));
            // The display draws nothing itself; its status changes only toggle whether the window
            // accepts input.
            lockCache.AddLast(CreateInitElement("Overview Modal Dialog Display", initParams => { var modalDialogDisplay = new SelectionFactoryOutlineAttribute(); DialogClient.CreateClient(ComponentType.Assigner, modalDialogDisplay); modalDialogDisplay.DialogStatusChange += PublishEditor; }));
            lockCache.AddLast(CreateInitElement("Console Config Manager", initParams => Singleton<ConsoleConfigManagerClient>.Instance.Initialise()));
        }

        #endregion

        #region protected members

        protected override void ShowAppWindow(InitParameters parameters)
        {
            // Dereferences parentPath, so the "Create Overview Window" element must already have
            // run.
            parentPath.ChangeTemplate();
        }

        #endregion

        #region private members

        /// <summary>
        /// Carries the display data into the dispatcher callback, because an Action takes no
        /// arguments.
        /// </summary>
        private sealed class EditorHelperOutlineAttribute
        {
            public DisplayData LockCache;

            public void ReplacePage()
            {
                // A null value, raised by Hide, re-enables hit testing; any displayed dialog
                // blocks input to the window.
                parentPath.IsHitTestVisible = LockCache == null;
            }
        }

        private static void PublishEditor(DisplayData displayData)
        {
            var helper = new EditorHelperOutlineAttribute {LockCache = displayData};
            // Queued asynchronously on the application dispatcher so the window property is set on
            // the UI thread.
            System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)helper.ReplacePage);
        }

        /// <summary>
        /// Closing is always cancelled on a console. Elsewhere, if the system start sequencer
        /// launched the app, exit is requested from it and the local close is cancelled. Otherwise
        /// the window closes normally.
        /// </summary>
        private static void ExtractDomain(object sender, CancelEventArgs e)
        {
            if (ProcessUtil.IsOnAConsole)
            {
                e.Cancel = true;
            }
            else
            {
                if (SystemStartSequencerClient.IsStartedUsingSss)
                {
                    SystemStartSequencerClient.Instance.RequestExit();
                    e.Cancel = true;
                }
            }
        }

        private void OrderPath(InitParameters initParams)
        {
            Singleton<Project>.Instance.InitClient(new QueueScopeOutlineAttribute());
            // Cached for the base class after the project client exists; later elements cast the
            // same client.
            ProjectClient = (IProjectClient)Singleton<Project>.Instance.Client;
        }

        private void ReduceProject(InitParameters initParams)
        {
            DataRoot = new FunctionScopeOutlineAttribute();
        }

        private void SaveMenu(InitParameters initParams)
        {
            DataRoot.Load();
        }

        private void SplitContext(InitParameters initParams)
        {
            // Calls MakeInitialAssignments on the IMakesInitialAssignments items that the tree
            // action visits.
            DataRoot.PerformTreeAction<IMakesInitialAssignments>(menu => menu.MakeInitialAssignments());
        }

        private void PublishPath(InitParameters initParams)
        {
            // Only queues BuildProject; the DataContext is assigned later, on the dispatcher
            // thread.
            App.Dispatcher.BeginInvoke((Action) (BuildProject));
        }

        private void BuildProject()
        {
            parentPath.DataContext = DataRoot;
        }

        private void SortStream(InitParameters initParams)
        {
            parentPath = new DiskTableOutlineAttribute();
            // Closing is hooked before the window becomes the main window, so the cancel rules
            // apply from the first close.
            parentPath.Closing += ExtractDomain;
            App.MainWindow = parentPath;
        }

        #endregion
    }
}
